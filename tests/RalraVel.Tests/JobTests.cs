using System.Diagnostics;
using System.IO.Pipes;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RalraVel.Tests;

/// <summary>
/// The jobs of the program's start, each through one OperationManager as Main drives it, and once
/// through the built program on its named pipe.
/// </summary>
public class JobTests : IDisposable
{
    readonly string _dir = Directory.CreateTempSubdirectory("ralravel").FullName;
    readonly StringWriter _client = new StringWriter();
    readonly OperationManager _manager = new OperationManager();

    public JobTests()
    {
        GlobalVars.log = new Log(Path.Combine(_dir, "agent.log"));
        GlobalVars.CloseProgram = false;
        GlobalVars.aborted = false;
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
    string[] Sent() => _client.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries);
    static string LogValue(string file, string section, string key) => new IniFile(file, true).IniReadValue(section, key, null);

    [Fact]
    public void OpBeforeLogin_GetsLoginError_EvenDoClose()
    {
        Assert.Equal("{\"command\":\"response\",\"op\":\"GLSNode\",\"result\":\"0\",\"errorcode\":\"2\"}", Do("{\"op\":\"GLSNode\"}"));
        Assert.Equal("{\"command\":\"response\",\"op\":\"DoClose\",\"result\":\"0\",\"errorcode\":\"2\"}", Do("{\"op\":\"DoClose\"}"));
        Assert.False(GlobalVars.CloseProgram);
    }

    [Fact]
    public void LineWithoutOp_GetsOperationError_AndNonJsonNoReply()
    {
        Assert.Equal("{\"command\":\"response\",\"op\":\"\",\"result\":\"0\",\"errorcode\":\"1\"}", Do("{\"debug\":\"0\"}"));
        Assert.Null(Do("not json"));
    }

    [Fact]
    public void DoLogin_FieldMissing_GetsParametersError()
    {
        Assert.Equal("{\"command\":\"response\",\"op\":\"DoLogin\",\"result\":\"0\",\"errorcode\":\"6\"}",
            Do("{\"op\":\"DoLogin\",\"host\":\"127.0.0.1\",\"port\":\"8006\",\"username\":\"root\"}"));
        Assert.Empty(Sent());
    }

    [Fact]
    public void DoLogin_NothingListening_GetsLoginError()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();

        string reply = Do("{\"op\":\"DoLogin\",\"host\":\"127.0.0.1\",\"port\":\"" + port + "\",\"username\":\"root\",\"password\":\"secret\"}");

        Assert.Equal("{\"command\":\"response\",\"op\":\"DoLogin\",\"result\":\"0\",\"error\":\"000\",\"errorcode\":\"3\"}", reply);
        Assert.Equal(new[] { "{\"command\":\"INFOSTATUS\",\"op\":\"DoLogin\",\"status\":\"0\"}" }, Sent());
        Assert.Equal("Failure", LogValue(GlobalVars.log.GetFileName, "Status", "Result"));
    }

    [Fact]
    public void DoLogin_ThenDoClose_EndsProgram()
    {
        using var host = new LoginHost();
        Assert.Equal("{\"command\":\"response\",\"op\":\"DoLogin\",\"result\":\"1\",\"data\":{\"version\":\"8.2.4.faa83925\"}}", Do(host.Login()));
        Assert.EndsWith("{\"command\":\"INFOSTATUS\",\"op\":\"DoLogin\",\"status\":\"1\"}", _client.ToString().Trim());

        Assert.Null(Do("{\"op\":\"DoClose\"}"));
        Assert.True(GlobalVars.CloseProgram);
    }

    [Fact]
    public void Abort_MakesNextJobReplyAborted_AndLogsIt()
    {
        using var host = new LoginHost();
        Do(host.Login());
        Assert.Null(Do("{\"op\":\"Abort\"}"));

        Assert.Equal("{\"command\":\"response\",\"op\":\"GLSCluster\",\"result\":\"0\",\"aborted\":\"1\"}", Do("{\"op\":\"GLSCluster\"}"));
        Assert.Equal("Aborted", LogValue(GlobalVars.log.GetFileName, "Status", "Result"));

        GlobalVars.aborted = false;   // as Main does before the next command
        Assert.Equal("{\"result\":\"1\",\"op\":\"GLSCluster\",\"command\":\"response\",\"data\":[{\"type\":\"node\",\"name\":\"pve\"}]}", Do("{\"op\":\"GLSCluster\"}"));
    }

    [Fact]
    public void Backup_WithNetworkCredentialsOffWindows_GetsNetworkAuthError()
    {
        using var host = new LoginHost();
        Do(host.Login().TrimEnd('}') + ",\"Network\":{\"username\":\"backup\",\"password\":\"pw\"}}");

        string reply = Do("{\"op\":\"BKVM\",\"path\":\"" + _dir + "\",\"vmid\":\"100\",\"node\":\"pve\",\"type\":\"F\",\"max_copies\":\"2\"}");

        Assert.Equal("{\"command\":\"response\",\"op\":\"BKVM\",\"result\":\"0\",\"errorcode\":\"21\"}", reply);
        Assert.False(Directory.Exists(Path.Combine(_dir, "100")));
    }

    [Fact]
    public void Filelog_NamesTheLogFile_ElseOneBesideTheProgram()
    {
        string file = Path.Combine(_dir, "logs", "run.log");
        GlobalVars.log = null;
        Do("{\"op\":\"GLSNode\",\"filelog\":\"" + file + "\"}");

        byte[] bytes = File.ReadAllBytes(file);
        Assert.Equal(new byte[] { 0xFF, 0xFE }, bytes[..2]);
        Assert.Equal("GLSNode", LogValue(file, "Status", "Operation"));
        Assert.Equal("2|Not logined to host", LogValue(file, "Errors", "1"));

        string beside = Path.Combine(AppContext.BaseDirectory, "RalraVel.log");
        GlobalVars.log = null;
        Do("{\"op\":\"GVM\"}");
        Assert.Equal("GVM", LogValue(beside, "Status", "Operation"));
        File.Delete(beside);
    }

    [Fact]
    public void Pipe_AnswersEachLine_AbortStopsRunningJob_DoCloseEndsProgram()
    {
        using var host = new LoginHost();
        var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "RalraVel.dll")) { WorkingDirectory = _dir };
        using var program = Process.Start(start);
        try
        {
            using var pipe = new NamedPipeClientStream(".", @"Global\IBPM", PipeDirection.InOut);
            pipe.Connect(20000);
            var reader = new StreamReader(pipe, Encoding.UTF8);
            var writer = new StreamWriter(pipe, new UTF8Encoding(false)) { AutoFlush = true };
            string Next() => Task.Run(reader.ReadLine).WaitAsync(TimeSpan.FromSeconds(20)).Result;

            writer.WriteLine("{\"op\":\"GLSNode\",\"filelog\":\"" + Path.Combine(_dir, "pipe.log") + "\"}");
            Assert.Equal("{\"command\":\"response\",\"op\":\"GLSNode\",\"result\":\"0\",\"errorcode\":\"2\"}", Next());

            writer.WriteLine(host.Login());
            Assert.Equal("{\"command\":\"INFOSTATUS\",\"op\":\"DoLogin\",\"status\":\"0\"}", Next());
            Assert.Equal("{\"command\":\"INFOSTATUS\",\"op\":\"DoLogin\",\"status\":\"1\"}", Next());
            Assert.Equal("{\"command\":\"response\",\"op\":\"DoLogin\",\"result\":\"1\",\"data\":{\"version\":\"8.2.4.faa83925\"}}", Next());

            // The cluster query waits a second on the host; the Abort sent meanwhile is acted on.
            writer.WriteLine("{\"op\":\"GLSCluster\"}");
            Assert.Equal("{\"command\":\"INFOSTATUS\",\"op\":\"GLSCluster\",\"status\":\"4\"}", Next());
            writer.WriteLine("{\"op\":\"Abort\"}");
            Assert.Equal("{\"command\":\"response\",\"op\":\"GLSCluster\",\"result\":\"0\",\"aborted\":\"1\"}", Next());

            // The next command runs again.
            writer.WriteLine("{\"op\":\"GLSCluster\"}");
            Assert.Equal("{\"command\":\"INFOSTATUS\",\"op\":\"GLSCluster\",\"status\":\"4\"}", Next());
            Assert.StartsWith("{\"result\":\"1\",\"op\":\"GLSCluster\"", Next());

            writer.WriteLine("{\"op\":\"DoClose\"}");
            Assert.True(program.WaitForExit(20000));
            Assert.Equal(0, program.ExitCode);
            Assert.Equal("Success", LogValue(Path.Combine(_dir, "pipe.log"), "Status", "Result"));
        }
        finally
        {
            if (!program.HasExited) program.Kill();
        }
    }
}
