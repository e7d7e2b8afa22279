using System.Diagnostics;
using System.IO.Pipes;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RalraVel.Tests;

/// <summary>
/// The jobs, each through one OperationManager as Main drives it, against the stand-in Proxmox VE
/// host (stubs/pve), and once through the built program on its named pipe.
/// </summary>
public class JobTests : IDisposable
{
    readonly string _dir = Directory.CreateTempSubdirectory("ralravel").FullName;
    readonly StringWriter _client = new StringWriter();
    readonly OperationManager _manager = new OperationManager();

    /// <summary>
    /// GlobalVars and PipeManager.Client are static, which is why the assembly turns off parallel
    /// test runs and each test resets them here.
    /// </summary>
    public JobTests()
    {
        GlobalVars.log = new Log(Path.Combine(_dir, "agent.log"));
        GlobalVars.CloseProgram = false;
        GlobalVars.aborted = false;
        // Cleared so that a version from an earlier test's login cannot carry over.
        GlobalVars.HostVersion = null;
        PipeManager.Client = _client;
    }

    public void Dispose()
    {
        PipeManager.Client = null;
        GlobalVars.aborted = false;
        GlobalVars.CloseProgram = false;
        Directory.Delete(_dir, true);
    }

    string Do(string line) => _manager.DoOperation(line);
    /// <summary>
    /// RemoveEmptyEntries drops the empty piece after the final newline.
    /// </summary>
    string[] Sent() => _client.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries);
    static string LogValue(string file, string section, string key) => new IniFile(file, true).IniReadValue(section, key, null);

    [Fact]
    public void OpBeforeLogin_GetsLoginError_EvenDoClose()
    {
        Assert.Equal("{\"command\":\"response\",\"op\":\"GLSNode\",\"result\":\"0\",\"errorcode\":\"2\"}", Do("{\"op\":\"GLSNode\"}"));
        Assert.Equal("{\"command\":\"response\",\"op\":\"DoClose\",\"result\":\"0\",\"errorcode\":\"2\"}", Do("{\"op\":\"DoClose\"}"));
        // DoClose before login is refused and does not end the program.
        Assert.False(GlobalVars.CloseProgram);
    }

    [Fact]
    public void LineWithoutOp_GetsOperationError_AndNonJsonNoReply()
    {
        // Valid JSON without op gets errorcode 1 with an empty op, while text that is not JSON
        // gets no reply at all.
        Assert.Equal("{\"command\":\"response\",\"op\":\"\",\"result\":\"0\",\"errorcode\":\"1\"}", Do("{\"debug\":\"0\"}"));
        Assert.Null(Do("not json"));
    }

    [Fact]
    public void DoLogin_FieldMissing_GetsParametersError()
    {
        Assert.Equal("{\"command\":\"response\",\"op\":\"DoLogin\",\"result\":\"0\",\"errorcode\":\"6\"}",
            Do("{\"op\":\"DoLogin\",\"host\":\"127.0.0.1\",\"port\":\"8006\",\"username\":\"root\"}"));
        // A missing password fails before any INFOSTATUS is sent.
        Assert.Empty(Sent());
    }

    [Fact]
    public void DoLogin_NothingListening_GetsLoginError()
    {
        // Port 0 makes the system pick a free port. Stopping the listener leaves that port closed,
        // unless another process grabs it in the meantime.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();

        string reply = Do("{\"op\":\"DoLogin\",\"host\":\"127.0.0.1\",\"port\":\"" + port + "\",\"username\":\"root\",\"password\":\"secret\"}");

        // The error text comes from the refused connection; the pattern accepts either case of its
        // first letter.
        Assert.Matches("^\\{\"command\":\"response\",\"op\":\"DoLogin\",\"result\":\"0\",\"error\":\".*[Rr]efused.*\",\"errorcode\":\"3\"\\}$", reply);
        // Only status 0 is sent; status 1 follows only a successful connection.
        Assert.Equal(new[] { "{\"command\":\"INFOSTATUS\",\"op\":\"DoLogin\",\"status\":\"0\"}" }, Sent());
        Assert.Equal("Failure", LogValue(GlobalVars.log.GetFileName, "Status", "Result"));
    }

    [Fact]
    public void DoLogin_WrongPasswordThenRight_ThenDoClose_EndsProgram()
    {
        // A rejected password gives errorcode 3 and leaves the session not logged in.
        Assert.Equal("{\"command\":\"response\",\"op\":\"DoLogin\",\"result\":\"0\",\"error\":\"401 authentication failure\",\"errorcode\":\"3\"}", Do(Pve.Login("wrong")));
        Assert.Equal("{\"command\":\"response\",\"op\":\"GVerHost\",\"result\":\"0\",\"errorcode\":\"2\"}", Do("{\"op\":\"GVerHost\"}"));

        Assert.Equal("{\"command\":\"response\",\"op\":\"DoLogin\",\"result\":\"1\",\"data\":{\"version\":\"8.2.4.faa83925\"}}", Do(Pve.Login()));
        Assert.EndsWith("{\"command\":\"INFOSTATUS\",\"op\":\"DoLogin\",\"status\":\"1\"}", _client.ToString().Trim());
        Assert.Equal("{\"command\":\"response\",\"op\":\"GVerHost\",\"result\":\"1\",\"data\":{\"version\":\"8.2.4.faa83925\"}}", Do("{\"op\":\"GVerHost\"}"));

        // A DoClose after login returns no reply and only sets CloseProgram.
        Assert.Null(Do("{\"op\":\"DoClose\"}"));
        Assert.True(GlobalVars.CloseProgram);
    }

    [Fact]
    public void Abort_MakesNextJobReplyAborted_AndLogsIt()
    {
        Do(Pve.Login());
        // Abort itself gets no reply.
        Assert.Null(Do("{\"op\":\"Abort\"}"));

        // The flag stays set until cleared, so any job now answers aborted.
        Assert.Equal("{\"command\":\"response\",\"op\":\"GLSCluster\",\"result\":\"0\",\"aborted\":\"1\"}", Do("{\"op\":\"GLSCluster\"}"));
        Assert.Equal("Aborted", LogValue(GlobalVars.log.GetFileName, "Status", "Result"));

        GlobalVars.aborted = false;   // as Main does before the next command
        // This reply puts its keys in another order (result, op, command), and StartsWith depends
        // on that order.
        Assert.StartsWith("{\"result\":\"1\",\"op\":\"GLSCluster\",\"command\":\"response\",\"data\":[{\"type\":\"node\",\"id\":\"node/pve\",\"name\":\"pve\"", Do("{\"op\":\"GLSCluster\"}"));
    }

    [Fact]
    public void Backup_WithNetworkCredentialsOffWindows_GetsNetworkAuthError()
    {
        // [..^1] drops the closing brace so the Network object can be appended.
        Do(Pve.Login()[..^1] + ",\"Network\":{\"username\":\"backup\",\"password\":\"pw\"}}");

        string reply = Do("{\"op\":\"BKVM\",\"path\":\"" + _dir + "\",\"vmid\":\"100\",\"node\":\"pve\",\"type\":\"F\",\"max_copies\":\"2\"}");

        Assert.Equal("{\"command\":\"response\",\"op\":\"BKVM\",\"result\":\"0\",\"errorcode\":\"21\"}", reply);
        // The job is refused before the VM's folder is created.
        Assert.False(Directory.Exists(Path.Combine(_dir, "100")));
    }

    [Fact]
    public void GLSNode_ListsTheHostsNodes()
    {
        Do(Pve.Login());
        Assert.StartsWith("{\"result\":\"1\",\"op\":\"GLSNode\",\"command\":\"response\",\"data\":[{\"node\":\"pve\",\"id\":\"node/pve\",\"type\":\"node\",\"status\":\"online\"", Do("{\"op\":\"GLSNode\"}"));
        // The status 4 line is the last thing written to the pipe.
        Assert.EndsWith("{\"command\":\"INFOSTATUS\",\"op\":\"GLSNode\",\"status\":\"4\"}", _client.ToString().Trim());
    }

    [Fact]
    public void GLSVMDET_SendsOneLinePerVm_ThenEnd_OrTheOneVmAsked()
    {
        Do(Pve.Login());
        _client.GetStringBuilder().Clear();
        // With no vm, each VM goes out as its own line, and the returned reply only marks the end.
        Assert.Equal("{\"command\":\"response\",\"op\":\"GLSVMDET\",\"result\":\"1\",\"node\":\"pve\",\"data\":{\"END\":\"1\"}}", Do("{\"op\":\"GLSVMDET\",\"node\":\"pve\"}"));
        string[] lines = Sent();
        Assert.Equal("{\"command\":\"INFOSTATUS\",\"op\":\"GLSVMDET\",\"status\":\"5\",\"node\":\"pve\"}", lines[0]);
        Assert.StartsWith("{\"command\":\"response\",\"op\":\"GLSVMDET\",\"result\":\"1\",\"node\":\"pve\",\"vm\":\"100\",\"data\":{\"vmid\":\"100\",\"name\":\"web01\",\"status\":\"running\"", lines[1]);
        Assert.Contains(",\"config\":{\"node\":\"pve\",\"name\":\"web01\",\"ostype\":\"l26\",", lines[1]);
        // The cdrom drive is listed here even though a backup skips it.
        Assert.Contains(",\"disks\":[{\"disktype\":\"VIRTIO\",\"info\":\"vmstore:100/vm-100-disk-3.qcow2,size=16M\"},{\"disktype\":\"IDE\",\"info\":\"local:iso/debian-12.7.0-amd64-netinst.iso,media=cdrom,size=1M\"}," +
            "{\"disktype\":\"SATA\",\"info\":\"local-zfs:vm-100-disk-2,size=12M\"},{\"disktype\":\"SCSI\",\"info\":\"local-lvm:vm-100-disk-0,iothread=1,size=8M\"},{\"disktype\":\"SCSI\",\"info\":\"lvm-thick:vm-100-disk-1,iothread=1,size=4M\"}]}}", lines[1]);
        Assert.Contains("\"vm\":\"101\",\"data\":{\"vmid\":\"101\",\"name\":\"db01\"", lines[2]);
        Assert.Contains("\"vm\":\"102\",\"data\":{\"vmid\":\"102\",\"name\":\"test01\",\"status\":\"stopped\"", lines[3]);

        // One VM (not the first of the list): its line only, no END.
        _client.GetStringBuilder().Clear();
        // For one VM nothing is returned; the pipe gets its status line and its VM line.
        Assert.Null(Do("{\"op\":\"GLSVMDET\",\"node\":\"pve\",\"vm\":\"102\"}"));
        lines = Sent();
        Assert.Equal(2, lines.Length);
        Assert.Contains("\"disks\":[{\"disktype\":\"SATA\",\"info\":\"vmstore:102/vm-102-disk-1.raw,size=4M\"},{\"disktype\":\"SCSI\",\"info\":\"local-zfs:vm-102-disk-0,size=8M\"}]}}", lines[1]);
    }

    [Fact]
    public void GVM_AddsEachDisksVolumeAndStorageType()
    {
        Do(Pve.Login());
        _client.GetStringBuilder().Clear();
        Assert.Null(Do("{\"op\":\"GVM\",\"node\":\"pve\",\"vm\":\"100\"}"));
        // [0] is the INFOSTATUS line.
        string line = Sent()[1];
        Assert.StartsWith("{\"command\":\"response\",\"op\":\"GVM\",\"result\":\"1\",\"node\":\"pve\",\"vm\":\"100\",", line);
        string root = Pve.Root;
        // size=16M becomes 16 * 1048576 = 16777216 bytes.
        Assert.Contains("{\"StorageType\":\"dir\",\"disktype\":\"VIRTIO\",\"info\":\"vmstore:100/vm-100-disk-3.qcow2,size=16M\",\"path\":\"" + root + "/storage/vmstore/images/100/vm-100-disk-3.qcow2\",\"size\":\"16777216\",\"format\":\"qcow2\"", line);
        Assert.Contains("{\"StorageType\":\"zfspool\",\"disktype\":\"SATA\",\"info\":\"local-zfs:vm-100-disk-2,size=12M\",\"path\":\"/dev/zvol/" + root.Trim('/') + "/zpool/vm-100-disk-2\",\"size\":\"12582912\",\"format\":\"raw\"", line);
        Assert.Contains("{\"StorageType\":\"lvmthin\",\"disktype\":\"SCSI\",\"info\":\"local-lvm:vm-100-disk-0,iothread=1,size=8M\",\"path\":\"" + root + "/dev/pve/vm-100-disk-0\",\"size\":\"8388608\"", line);
        Assert.Contains("{\"StorageType\":\"lvm\",\"disktype\":\"SCSI\",\"info\":\"lvm-thick:vm-100-disk-1,iothread=1,size=4M\",\"path\":\"" + root + "/dev/vmdata/vm-100-disk-1\",\"size\":\"4194304\"", line);
    }

    [Fact]
    public void GLSNOST_ListsStoragesWithTheirStatus()
    {
        Do(Pve.Login());
        string reply = Do("{\"op\":\"GLSNOST\",\"node\":\"pve\"}");
        Assert.StartsWith("{\"node\":\"pve\",\"result\":\"1\",\"op\":\"GLSNOST\",\"command\":\"response\",\"data\":[{\"type\":\"dir\",\"path\":\"" + Pve.Root + "/storage/local\",", reply);
        Assert.Contains("{\"path\":\"/dev/pve/\",\"type\":\"lvmthin\",\"vgname\":\"pve\",\"thinpool\":\"data\",\"content\":\"rootdir,images\",\"storage\":\"local-lvm\",", reply);
        Assert.Contains("\"storage\":\"local-zfs\",", reply);
        // Anchored at the end, so vmstore must be the last storage listed.
        Assert.Matches("\"storage\":\"vmstore\",\"digest\":\"\\w+\",\"active\":\"1\",\"enabled\":\"1\",\"used\":\"\\d+\",\"total\":\"\\d+\",\"avail\":\"\\d+\"}]}$", reply);
    }

    [Fact]
    public void ListingJobs_WithoutNodeOrOnUnknownNode_GetWarningError()
    {
        Do(Pve.Login());
        Assert.Equal("{\"command\":\"response\",\"op\":\"GLSVMDET\",\"result\":\"0\",\"errorcode\":\"5\"}", Do("{\"op\":\"GLSVMDET\"}"));
        Assert.Equal("{\"command\":\"response\",\"op\":\"GVM\",\"result\":\"0\",\"errorcode\":\"5\"}", Do("{\"op\":\"GVM\",\"node\":\"nope\"}"));
        Assert.Equal("{\"command\":\"response\",\"op\":\"GLSNOST\",\"result\":\"0\",\"errorcode\":\"5\"}", Do("{\"op\":\"GLSNOST\"}"));
        // An unknown node gives errorcode 5 for GVM, but GLSNOST returns no reply.
        Assert.Null(Do("{\"op\":\"GLSNOST\",\"node\":\"nope\"}"));
    }

    [Fact]
    public void Filelog_NamesTheLogFile_ElseOneBesideTheProgram()
    {
        string file = Path.Combine(_dir, "logs", "run.log");
        // The log is cleared so that filelog decides where it goes; the missing logs folder gets
        // created.
        GlobalVars.log = null;
        Do("{\"op\":\"GLSNode\",\"filelog\":\"" + file + "\"}");

        byte[] bytes = File.ReadAllBytes(file);
        // 0xFF 0xFE is the UTF-16 little-endian byte order mark.
        Assert.Equal(new byte[] { 0xFF, 0xFE }, bytes[..2]);
        Assert.Equal("GLSNode", LogValue(file, "Status", "Operation"));
        Assert.Equal("2|Not logined to host", LogValue(file, "Errors", "1"));

        // With no filelog, the log lands beside the program. It is outside the temporary folder,
        // so it is deleted here.
        string beside = Path.Combine(AppContext.BaseDirectory, "RalraVel.log");
        GlobalVars.log = null;
        Do("{\"op\":\"GVM\"}");
        Assert.Equal("GVM", LogValue(beside, "Status", "Operation"));
        File.Delete(beside);
    }

    [Fact]
    public void Pipe_AnswersEachLine_AbortStopsRunningBackup_DoCloseEndsProgram()
    {
        var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "RalraVel.dll")) { WorkingDirectory = _dir };
        using var program = Process.Start(start);
        try
        {
            // Connect waits up to 20 s for the program to create the pipe.
            using var pipe = new NamedPipeClientStream(".", @"Global\IBPM", PipeDirection.InOut);
            pipe.Connect(20000);
            var reader = new StreamReader(pipe, Encoding.UTF8);
            // UTF8Encoding(false) writes no byte order mark in front of the first command.
            var writer = new StreamWriter(pipe, new UTF8Encoding(false)) { AutoFlush = true };
            // ReadLine on the pipe can block indefinitely, so each read is capped at 20 s; Result
            // then throws instead of hanging the run.
            string Next() => Task.Run(reader.ReadLine).WaitAsync(TimeSpan.FromSeconds(20)).Result;

            writer.WriteLine("{\"op\":\"GLSNode\",\"filelog\":\"" + Path.Combine(_dir, "pipe.log") + "\"}");
            // filelog takes effect even though the job itself is refused.
            Assert.Equal("{\"command\":\"response\",\"op\":\"GLSNode\",\"result\":\"0\",\"errorcode\":\"2\"}", Next());

            writer.WriteLine(Pve.Login());
            Assert.Equal("{\"command\":\"INFOSTATUS\",\"op\":\"DoLogin\",\"status\":\"0\"}", Next());
            Assert.Equal("{\"command\":\"INFOSTATUS\",\"op\":\"DoLogin\",\"status\":\"1\"}", Next());
            Assert.Equal("{\"command\":\"response\",\"op\":\"DoLogin\",\"result\":\"1\",\"data\":{\"version\":\"8.2.4.faa83925\"}}", Next());

            // Abort sent while the backup takes its snapshot: the job stops at its next check.
            writer.WriteLine("{\"op\":\"BKVM\",\"path\":\"" + _dir + "\",\"vmid\":\"101\",\"node\":\"pve\",\"type\":\"F\",\"max_copies\":\"1\",\"makesnapshot\":\"1\"}");
            // Skips lines until status 13 for VM 101, the snapshot step.
            while (Next() != "{\"command\":\"INFOSTATUS\",\"op\":\"BKVM\",\"status\":\"13\",\"node\":\"pve\",\"vm\":\"101\"}") { }
            writer.WriteLine("{\"op\":\"Abort\"}");
            string line;
            while (!(line = Next()).Contains("\"command\":\"response\"")) { }
            Assert.Equal("{\"command\":\"response\",\"op\":\"BKVM\",\"result\":\"0\",\"aborted\":\"1\"}", line);
            // 64 << 20 is 67108864 bytes; scsi0 must be absent or shorter, so the copy never
            // finished.
            Assert.False(File.Exists(Path.Combine(_dir, "101", "001", "scsi0")) && new FileInfo(Path.Combine(_dir, "101", "001", "scsi0")).Length == 64 << 20);

            // The next command runs again.
            writer.WriteLine("{\"op\":\"GLSCluster\"}");
            Assert.Equal("{\"command\":\"INFOSTATUS\",\"op\":\"GLSCluster\",\"status\":\"4\"}", Next());
            Assert.StartsWith("{\"result\":\"1\",\"op\":\"GLSCluster\"", Next());

            writer.WriteLine("{\"op\":\"DoClose\"}");
            Assert.True(program.WaitForExit(20000));
            Assert.Equal(0, program.ExitCode);
            // The log holds the result of the last job, GLSCluster.
            Assert.Equal("Success", LogValue(Path.Combine(_dir, "pipe.log"), "Status", "Result"));
        }
        finally
        {
            // Kills the program if an assertion failed, so it does not keep running with the pipe
            // open.
            if (!program.HasExited) program.Kill();
        }
    }
}
