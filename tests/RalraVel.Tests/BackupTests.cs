/*
 * Sends backup (BKVM) and restore (REVM) request lines through one OperationManager, as the agent
 * does, against the host that Pve describes, then checks the files, backupinfo.ibi values and
 * replies. Each test gets its own temp folder and log, and a StringWriter set as
 * PipeManager.Client that gathers output not returned by DoOperation. The constructor logs in
 * first, so every later operation runs on that session. Helpers build request JSON by string
 * concatenation, read backupinfo.ibi, and map zvol device paths to the files the host keeps under
 * Pve.Root.
 */
using System.Text.Json.Nodes;
using Xunit;

namespace RalraVel.Tests;

/// <summary>
/// BKVM and REVM through one OperationManager as Main drives it, against the stand-in Proxmox VE
/// host (stubs/pve): disks on lvmthin/lvm (dd), zfspool (zfs send) and dir (SCP), the numbered
/// slots of backupinfo.ibi, the _dc copy, and a restore onto each storage type.
/// </summary>
public class BackupTests : IDisposable
{
    /// <summary>
    /// Used as the backup destination and log folder; Dispose deletes it with everything under it.
    /// </summary>
    readonly string _dir = Directory.CreateTempSubdirectory("ralravel").FullName;
    /// <summary>
    /// The GVM reply the restore test reads arrives here, not in DoOperation's return value.
    /// </summary>
    readonly StringWriter _client = new StringWriter();
    readonly OperationManager _manager = new OperationManager();

    public BackupTests()
    {
        GlobalVars.log = new Log(Path.Combine(_dir, "agent.log"));
        // The flag is static and the abort test sets it, so each test starts with it cleared.
        GlobalVars.aborted = false;
        PipeManager.Client = _client;
        // Only the start of the reply is checked; everything after the result field is ignored.
        Assert.StartsWith("{\"command\":\"response\",\"op\":\"DoLogin\",\"result\":\"1\"", Do(Pve.Login()));
    }

    public void Dispose()
    {
        // The client is static, so it is detached before this test's folder goes away.
        PipeManager.Client = null;
        Directory.Delete(_dir, true);
    }

    string Do(string line) => _manager.DoOperation(line);
    /// <summary>
    /// The disks argument is a raw JSON fragment that starts with a comma and goes just before the
    /// closing brace. For example, ",\"disks\":[]" ends the line with
    /// "makesnapshot":"0","disks":[]}, while the empty default leaves out the disks key.
    /// </summary>
    string Backup(string vmid, string type, int maxCopies, int snapshot, string disks = "") =>
        Do("{\"op\":\"BKVM\",\"path\":\"" + _dir + "\",\"vmid\":\"" + vmid + "\",\"node\":\"pve\",\"type\":\"" + type + "\",\"max_copies\":\"" + maxCopies + "\",\"makesnapshot\":\"" + snapshot + "\"" + disks + "}");
    static string Ok(string vmid) => "{\"command\":\"response\",\"op\":\"BKVM\",\"result\":\"1\",\"node\":\"pve\",\"vm\":\"" + vmid + "\",\"warnings\":[]}";
    /// <summary>
    /// The section is "CONFIG" or a slot number such as "001".
    /// </summary>
    string Info(string vmid, string section, string key) => new IniFile(Path.Combine(_dir, vmid, "backupinfo.ibi"), true).IniReadValue(section, key, null);
    /// <summary>
    /// For example, "/dev/zvol/a/b" becomes Root + "/zvol/a/b"; any other path is returned
    /// unchanged.
    /// </summary>
    static string HostFile(string path) => path.StartsWith("/dev/zvol/") ? Pve.Root + "/zvol/" + path["/dev/zvol/".Length..] : path;
    /// <summary>
    /// An ordinal sort puts upper case first, so "VirtualMachine…" comes before "sata0" and the
    /// joined string is stable.
    /// </summary>
    static string Names(string folder) => string.Join(",", Directory.GetFiles(folder).Select(Path.GetFileName).Order(StringComparer.Ordinal));

    [Fact]
    public void FullBackupWithSnapshot_ThenRestoreOntoEachStorageType_SameBytes()
    {
        Assert.Equal(Ok("100"), Backup("100", "F", 2, 1));

        string slot = Path.Combine(_dir, "100", "001");
        // Each disk is saved under its config slot name, next to the two .ibc files.
        Assert.Equal("VirtualMachineConfig.ibc,VirtualMachineDisks.ibc,sata0,scsi0,scsi1,virtio0", Names(slot));
        Assert.Equal("001", Info("100", "CONFIG", "Last"));
        Assert.Equal("4", Info("100", "001", "DiscCopied"));
        // Four disks make 41943040 bytes, which is 40 MiB.
        Assert.Equal("41943040", Info("100", "001", "TotalByteSaved"));
        Assert.Equal("web01", (string)JsonNode.Parse(File.ReadAllText(Path.Combine(slot, "VirtualMachineConfig.ibc")))["data"]["name"]);
        var saved = JsonNode.Parse(File.ReadAllText(Path.Combine(slot, "VirtualMachineDisks.ibc")))["Disks"].AsArray();
        Assert.Equal("virtio0:dir,sata0:zfspool,scsi0:lvmthin,scsi1:lvm", string.Join(",", saved.Select(d => d["name"] + ":" + d["StorageType"])));
        // Each saved file must match its source on the host byte for byte.
        foreach (var d in saved)
            Assert.Equal(File.ReadAllBytes(HostFile((string)d["Path"])), File.ReadAllBytes(Path.Combine(slot, (string)d["name"])));
        // The reply and the pipe output are joined so the check covers whichever one carries the
        // listing.
        Assert.DoesNotContain("\"parent\"", Do("{\"op\":\"GLSVMDET\",\"node\":\"pve\",\"vm\":\"100\"}") + _client);   // snapshot removed

        // Each disk onto another storage type than it came from.
        string Disk(string name, string storage, string type, string format, string extra = "") =>
            "{\"name\":\"" + name + "\",\"info\":\"x:y,size=4M\",\"format\":\"" + format + "\",\"StorageToRestore\":\"" + storage + "\",\"StorageType\":\"" + type + "\"" + extra + "}";
        // Each disk is restored onto a storage type other than the one it came from. The dir
        // target is given a PathToRestore, and the zfspool target an explicit zvol path.
        string reply = Do("{\"op\":\"REVM\",\"node\":\"pve\",\"vmname\":\"web01-back\",\"backuppath\":\"" + slot + "\",\"backuptype\":\"F\",\"disks\":[" +
            Disk("virtio0", "local-lvm", "lvmthin", "qcow2") + "," + Disk("sata0", "vmstore", "dir", "raw", ",\"PathToRestore\":\"" + Pve.Root + "/storage/vmstore\"") + "," +
            Disk("scsi0", "local-zfs", "zfspool", "raw", ",\"path\":\"/dev/zvol/" + Pve.Root.Trim('/') + "/zpool/vm-100-disk-2\"") + "," + Disk("scsi1", "lvm-thick", "lvm", "raw") + "]}");
        // Captures the new VM's id from an exact success reply.
        var m = System.Text.RegularExpressions.Regex.Match(reply, "^\\{\"command\":\"response\",\"op\":\"REVM\",\"result\":\"1\",\"node\":\"pve\",\"vm\":\"(\\d+)\"\\}$");
        Assert.True(m.Success, reply);

        // Cleared so that only the GVM output is searched.
        _client.GetStringBuilder().Clear();
        Do("{\"op\":\"GVM\",\"node\":\"pve\",\"vm\":\"" + m.Groups[1].Value + "\"}");
        var vm = JsonNode.Parse(_client.ToString().Split('\n').Single(l => l.StartsWith("{\"command\":\"response\",\"op\":\"GVM\"")))["data"];
        Assert.Equal("web01-back", (string)vm["config"]["name"]);
        var restored = vm["disks"].AsArray();
        // The order follows the disks in the request.
        Assert.Equal("lvmthin,dir,zfspool,lvm", string.Join(",", restored.Select(d => (string)d["StorageType"])));
        foreach (var d in restored)
        {
            // Finds the config key whose value is this disk's info string; that key is the slot
            // name of the backup file it must match.
            string slotName = vm["config"].AsObject().First(kv => (string)kv.Value == (string)d["info"]).Key;
            Assert.Equal(File.ReadAllBytes(Path.Combine(slot, slotName)), File.ReadAllBytes(HostFile((string)d["path"])));
        }
    }

    [Fact]
    public void IncrementalRuns_RotateSlots_AndAFailedRunPutsTheDcCopyBack()
    {
        string root = Path.Combine(_dir, "102");
        Assert.Equal(Ok("102"), Backup("102", "I", 2, 1));   // 001, always full
        Assert.Equal(Ok("102"), Backup("102", "I", 2, 1));   // 002, incremental: zfs send of the snapshot
        Assert.Equal("VirtualMachineConfig.ibc,VirtualMachineDisks.ibc,sata0,scsi0", Names(Path.Combine(root, "002")));
        // The incremental run's scsi0 must equal the zvol's current contents.
        Assert.Equal(File.ReadAllBytes(Pve.Root + "/zvol/" + Pve.Root.Trim('/') + "/zpool/vm-102-disk-0"), File.ReadAllBytes(Path.Combine(root, "002", "scsi0")));
        Assert.Equal("002", Info("102", "CONFIG", "Last"));

        // A marker file shows whether the slot was rebuilt or left alone.
        File.WriteAllText(Path.Combine(root, "001", "mark"), "old");
        // With max_copies 2, the third run wraps around to slot 001.
        Assert.Equal(Ok("102"), Backup("102", "I", 2, 1));   // back to 001; the old 001 (001_dc) goes
        Assert.Equal("001", Info("102", "CONFIG", "Last"));
        Assert.False(File.Exists(Path.Combine(root, "001", "mark")));
        Assert.False(Directory.Exists(Path.Combine(root, "001_dc")));

        // 002 again, without a snapshot: zfs send has none to send, the run fails after the dir
        // disk, and the previous 002 comes back from 002_dc.
        File.WriteAllText(Path.Combine(root, "002", "mark"), "old");
        Assert.Equal("{\"command\":\"response\",\"op\":\"BKVM\",\"result\":\"0\",\"errorcode\":\"13\"}", Backup("102", "I", 2, 0));
        // The marker is still there, so 002 holds its previous contents.
        Assert.Equal("VirtualMachineConfig.ibc,VirtualMachineDisks.ibc,mark,sata0,scsi0", Names(Path.Combine(root, "002")));
        Assert.False(Directory.Exists(Path.Combine(root, "002_dc")));
        // A failed run leaves Last unchanged.
        Assert.Equal("001", Info("102", "CONFIG", "Last"));

        // The kept set's type and copies must match.
        Assert.Equal("{\"command\":\"response\",\"op\":\"BKVM\",\"result\":\"0\",\"errorcode\":\"9\"}", Backup("102", "F", 2, 1));
    }

    [Fact]
    public void DifferentialRuns_WithoutSnapshot_CopyTheSelectedDisksIntoTheNextSlot()
    {
        // Only these two disks are selected, picked by their info strings.
        string disks = ",\"disks\":[{\"info\":\"lvm-thick:vm-100-disk-1,iothread=1,size=4M\"},{\"info\":\"vmstore:100/vm-100-disk-3.qcow2,size=16M\"}]";
        Assert.Equal(Ok("100"), Backup("100", "D", 3, 0, disks));
        Assert.Equal(Ok("100"), Backup("100", "D", 3, 0, disks));

        string slot = Path.Combine(_dir, "100", "002");
        // Only the selected disks, scsi1 and virtio0, are in the slot.
        Assert.Equal("VirtualMachineConfig.ibc,VirtualMachineDisks.ibc,scsi1,virtio0", Names(slot));
        Assert.Equal(File.ReadAllBytes(Pve.Root + "/dev/vmdata/vm-100-disk-1"), File.ReadAllBytes(Path.Combine(slot, "scsi1")));
        Assert.Equal(File.ReadAllBytes(Pve.Root + "/storage/vmstore/images/100/vm-100-disk-3.qcow2"), File.ReadAllBytes(Path.Combine(slot, "virtio0")));
        Assert.Equal("002", Info("100", "CONFIG", "Last"));
        Assert.Equal("D", Info("100", "CONFIG", "Type"));
        Assert.Equal("2", Info("100", "002", "DiscCopied"));
    }

    [Fact]
    public void Backup_NoDiskSelected_SavesOnlyTheConfiguration_MissingDestinationGetsError()
    {
        // With an empty disk list, only the two configuration files are written.
        Assert.Equal(Ok("101"), Backup("101", "F", 1, 0, ",\"disks\":[]"));
        Assert.Equal("VirtualMachineConfig.ibc,VirtualMachineDisks.ibc", Names(Path.Combine(_dir, "101", "001")));

        // The destination folder does not exist, so the reply is errorcode 8.
        Assert.Equal("{\"command\":\"response\",\"op\":\"BKVM\",\"result\":\"0\",\"errorcode\":\"8\"}",
            Do("{\"op\":\"BKVM\",\"path\":\"" + _dir + "/none\",\"vmid\":\"101\",\"node\":\"pve\",\"type\":\"F\",\"max_copies\":\"1\"}"));
    }

    [Fact]
    public void RawImageStreamedToAVolume_ArrivesByteForByte()
    {
        // Every byte value, then a run longer than a terminal line, as a disk image holds them.
        byte[] image = Enumerable.Range(0, 3 * 8192).Select(i => (byte)(i < 8192 ? i : 'a' + i % 7)).ToArray();
        // The folder name makes the volume name unique to this run.
        string local = Path.Combine(_dir, "disk.raw"), volume = "ralravel-" + Path.GetFileName(_dir);
        File.WriteAllBytes(local, image);
        long sent = 0; double ms = 0;
        try
        {
            // The first 8192 bytes cycle through every byte value 32 times, and the remaining
            // 16384 bytes are the letters a to g. The test reads the result from the local
            // /dev/shm, so the host must share this machine's filesystem.
            Assert.True(Pve.Ssh().StreamRawToLvm("pve", 100, local, "shm", volume, ref sent, ref ms));
            Assert.Equal(image, File.ReadAllBytes("/dev/shm/" + volume));
        }
        finally { File.Delete("/dev/shm/" + volume); }
    }

    [Fact]
    public void AbortedZfsDownloadAndFailedImport_EndTheirCommands()
    {
        // A zvol snapshot far larger than what is read before the abort (sparse on the host).
        string dataset = Pve.Root.Trim('/') + "/zpool/ralravel-" + Path.GetFileName(_dir), snapshot = Pve.Root + "/zvol/" + dataset + "@s1";
        // SetLength makes a sparse file of 64 GiB, which is 68719476736 bytes.
        using (var big = File.Create(snapshot)) big.SetLength(64L << 30);
        try
        {
            // The abort flag is set before the download starts, so it has to stop on its own.
            GlobalVars.aborted = true;
            long bytes = 0; double ms = 0;
            var disk = new VirtualMachieDisk { StorageType = "zfspool", path = "/dev/zvol/" + dataset, size = 64L << 30 };
            var download = Task.Run(() => Pve.Ssh().DownloadFile("pve", "100", disk, Path.Combine(_dir, "sata0"), ref bytes, ref ms, "s1"));
            // If the download does not return within 30 seconds, the send was not stopped.
            Assert.True(download.Wait(TimeSpan.FromSeconds(30)), "the send went on after the abort");
            Assert.False(download.Result);
            // No partial output file may remain.
            Assert.False(File.Exists(Path.Combine(_dir, "sata0")));
        }
        finally { File.Delete(snapshot); GlobalVars.aborted = false; }

        // qm fails before any percent: the progress sender stops with it.
        Assert.Equal(255, Pve.Ssh().ImportDiskWithProgress(100, "/none.raw", "local-lvm", "pve", 1 << 20, "pve", "vm-100-disk-9", () => false));
        // Two checks 1.5 seconds apart must see the same pipe length, showing that no progress
        // messages were sent after the import returned.
        Thread.Sleep(1500);
        int sent = _client.ToString().Length;
        Thread.Sleep(1500);
        Assert.Equal(sent, _client.ToString().Length);
    }

    [Fact]
    public void Restore_MissingFolderOrDiskFile_OrCredentialsOffWindows_GetsError()
    {
        string Restore(string path) => Do("{\"op\":\"REVM\",\"node\":\"pve\",\"backuppath\":\"" + path + "\",\"backuptype\":\"F\",\"disks\":[{\"name\":\"scsi0\",\"StorageToRestore\":\"local-lvm\",\"StorageType\":\"lvmthin\"}]}");
        // A backup folder that does not exist gives errorcode 20.
        Assert.Equal("{\"command\":\"response\",\"op\":\"REVM\",\"result\":\"0\",\"errorcode\":\"20\"}", Restore(_dir + "/none"));
        // The folder exists but holds no scsi0 file, which gives errorcode 19.
        Assert.Equal("{\"command\":\"response\",\"op\":\"REVM\",\"result\":\"0\",\"errorcode\":\"19\"}", Restore(_dir));

        // [..^1] drops the closing brace so the Impersonation object can be appended. A backup
        // user with a password then gives errorcode 21 on this platform.
        Do(Pve.Login()[..^1] + ",\"Impersonation\":{\"username\":\"backup\",\"password\":\"pw\"}}");
        Assert.Equal("{\"command\":\"response\",\"op\":\"REVM\",\"result\":\"0\",\"errorcode\":\"21\"}", Restore(_dir));
    }
}
