/*
 * Runs backup and restore work on a remote Proxmox node over SSH. It covers qm commands for
 * suspend, resume and guest filesystem freeze and thaw, disk downloads by SCP, dd or zfs send, and
 * uploads or restores by SCP, streamed cat, qm importdisk or zfs receive. Every operation opens
 * its own SSH, SCP or SFTP session from the stored credentials and runs a shell command whose
 * variable parts go through ShellQuote. Long transfers move data in 4 MB chunks or read remote
 * progress lines, send a JSON progress line to the client through PipeManager about once a second,
 * and poll GlobalFuntions.ControlIfAbortedByUser so they can stop early. Most failures are caught,
 * written with GlobalFuntions.WriteError and reported as false, -1 or a nonzero exit code instead
 * of being thrown.
 */
using Renci.SshNet;
using Renci.SshNet.Common;
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using System.Diagnostics;
using System.Globalization;
using System.Text.RegularExpressions;
using System.IO;
using System.Threading;

namespace RalraVel
{
    /// <summary>
    /// Keeps only the host, credentials and port, which are never changed after construction; no
    /// connection outlives a call, so each method, or the helper it calls, connects, works and
    /// disconnects on its own.
    /// </summary>
    public class SSHClient
    {
        /// <summary>
        /// Host name or address, handed unchanged to every SSH, SCP and SFTP client built here.
        /// </summary>
        private string host;
        private string username;
        /// <summary>
        /// Every client this class creates logs in with this password; no key-based login is set up
        /// anywhere in the class.
        /// </summary>
        private string password;
        /// <summary>
        /// SSH port, 22 unless the constructor received a positive number.
        /// </summary>
        private int port;


        /// <summary>
        /// Accepts the port as text. Null, non-numeric, zero or negative values all leave the
        /// default 22, and any positive integer replaces it. The credentials are stored as given,
        /// with no check for null or empty values.
        /// </summary>
        public SSHClient(string host, string username, string password, string port)
        {
            this.host = host;
            this.username = username;
            this.password = password;
            this.port = 22;
            if (port != null)
            {
                int PortNumber = 22;
                // Example: "2222" gives 2222, while "0" and "ssh" fail this test and keep 22. A
                // value past int.MaxValue makes TryParse fail, so it also keeps 22.
                if (int.TryParse(port, out PortNumber) && PortNumber > 0)
                {
                    this.port = PortNumber;
                }
            }

        }

        /// <summary>
        /// Quotes a value as a single shell argument
        /// </summary>
        private static string ShellQuote(string value)
        {
            // Wraps the value in single quotes and turns each inner quote into '\'' (close,
            // escaped quote, reopen), so the shell sees one word with no expansion. For example,
            // vm's disk becomes 'vm'\''s disk'. A null value is quoted as if it were empty.
            return "'" + (value ?? string.Empty).Replace("'", "'\\''") + "'";
        }

        /// <summary>
        /// Creates one remote directory with plain mkdir on a fresh connection and returns true
        /// once the command's output has been drained. An exception while connecting or running is
        /// logged as OP_ERROR and gives false. UploadFile calls it before uploading when a
        /// directory has to exist.
        /// </summary>
        private bool MakeDir(string remotePath)
        {
            bool result = false;
            try
            {
                using (var sshclient = new Renci.SshNet.SshClient(host, port, username, password))
                {


                    string cmd = "mkdir " + ShellQuote(remotePath);
                    sshclient.Connect();
                    using (var command = sshclient.CreateCommand(cmd))
                    {
                        // Runs the command asynchronously so stdout can be read while it runs. The
                        // loop ends only when the command has completed and the reader is at the
                        // end of the stream, so output written just before completion is still
                        // read.
                        var asynch = command.BeginExecute();
                        using (var reader = new StreamReader(command.OutputStream, Encoding.UTF8))
                        {
                            while (!asynch.IsCompleted || !reader.EndOfStream)
                            {
                                var line = reader.ReadLine();
                                // Pauses 100 ms after each read, so output is consumed at no more
                                // than about ten lines per second. Lines are printed only when
                                // GlobalVars.Debug is set.
                                Thread.Sleep(100);
                                if (line != null  && GlobalVars.Debug)
                                {
                                    Console.WriteLine(line);
                                }
                            }
                            // Set once the read loop ends, before EndExecute; mkdir's exit status
                            // is not consulted for this value.
                            result = true;
                        }
                        command.EndExecute(asynch);
                    }
                    sshclient.Disconnect();
                }

            }
            catch (Exception e)
            {
                // The log line carries the directory and the exception text; the caller sees only
                // false.
                GlobalFuntions.WriteError(((int)ReturnCodes.OP_ERROR).ToString(), $"Make dir {remotePath} EX {e.Message}");
            }
            return result;
        }

        /// <summary>
        /// Da il comando di sospensione o ripristino al VM
        /// </summary>
        /// <param name="vmId"></param>
        /// <param name="resume"></param>
        /// <returns></returns>
        public bool SendSuspendResume(string vmId, bool resume = false)
        {
            // Stays false unless the whole connect, execute, drain and disconnect sequence
            // finishes without an exception.
            bool result = false;
            try
            {
                using (var sshclient = new Renci.SshNet.SshClient(host, port, username, password))
                {


                    // Suspend is the default, and resume switches the verb. For example, vmId 101
                    // with resume true sends qm resume '101'.
                    string cmd = "qm suspend " + ShellQuote(vmId);
                    if (resume)
                    {
                        cmd = "qm resume " + ShellQuote(vmId);
                    }
                    sshclient.Connect();
                    using (var command = sshclient.CreateCommand(cmd))
                    {
                        var asynch = command.BeginExecute();
                        using (var reader = new StreamReader(command.OutputStream, Encoding.UTF8))
                        {
                            // Same drain loop as MakeDir: it polls until the command completes and
                            // stdout is exhausted, echoing lines only in debug mode.
                            while (!asynch.IsCompleted || !reader.EndOfStream)
                            {
                                var line = reader.ReadLine();
                                Thread.Sleep(100);
                                if (line != null && GlobalVars.Debug)
                                {
                                    Console.WriteLine(line);
                                }
                            }
                        }
                        command.EndExecute(asynch);
                    }
                    sshclient.Disconnect();
                    // True is set only after Disconnect, so an exception from EndExecute or
                    // Disconnect leaves false. As in MakeDir, qm's exit status is not part of the
                    // result.
                    result = true;
                }

            }
            catch (Exception e)
            {

                GlobalFuntions.WriteError(((int)ReturnCodes.OP_ERROR).ToString(), $"SendFreezeCMD EX: {e.Message}");
            }
            return result;
        }

        /// <summary>
        /// Sends the freeze command to the VM
        /// </summary>
        /// <param name="vmId"></param>
        /// <returns> true if success</returns>
        public bool SendFreezeCMD(string vmId)
        {
            // Result follows the same rule as SendSuspendResume: true when connect, execute, drain
            // and disconnect all finish without an exception.
            bool result = false;
            try
            {
                using (var sshclient = new Renci.SshNet.SshClient(host, port, username, password))
                {


                    // Asks the VM's guest agent, through qm guest cmd, to freeze its filesystems;
                    // the VM id is quoted as one argument, for example '101'.
                    string cmd = "qm guest cmd " + ShellQuote(vmId) + " fsfreeze-freeze";    
                    sshclient.Connect();
                    using (var command = sshclient.CreateCommand(cmd))
                    {
                        var asynch = command.BeginExecute();
                        using (var reader = new StreamReader(command.OutputStream, Encoding.UTF8))
                        {
                            while (!asynch.IsCompleted || !reader.EndOfStream)
                            {
                                var line = reader.ReadLine();
                                Thread.Sleep(100);
                                if (line != null && GlobalVars.Debug)
                                {
                                    Console.WriteLine(line);
                                }
                            }
                        }
                        command.EndExecute(asynch);
                    }
                    sshclient.Disconnect();
                    result = true;
                }

            }
            catch (Exception e)
            {

                GlobalFuntions.WriteError(((int)ReturnCodes.OP_ERROR).ToString(), $"SendFreezeCMD EX: {e.Message}");
            }
            return result;
        }

        /// <summary>
        /// Counterpart of SendFreezeCMD that sends fsfreeze-thaw. Nothing in this class records
        /// whether a freeze is pending, so pairing each freeze with a thaw is left to the caller.
        /// </summary>
        public bool SendFrezeThawCMD(string vmId)
        {
            bool result = false;
            try
            {
                using (var sshclient = new Renci.SshNet.SshClient(host, port, username, password))
                {


                    string cmd = "qm guest cmd " + ShellQuote(vmId) + " fsfreeze-thaw";
                    sshclient.Connect();
                    using (var command = sshclient.CreateCommand(cmd))
                    {
                        var asynch = command.BeginExecute();
                        using (var reader = new StreamReader(command.OutputStream, Encoding.UTF8))
                        {
                            while (!asynch.IsCompleted || !reader.EndOfStream)
                            {
                                var line = reader.ReadLine();
                                Thread.Sleep(100);
                                if (line != null  && GlobalVars.Debug)
                                {
                                    Console.WriteLine(line);
                                }
                            }
                        }
                        command.EndExecute(asynch);
                    }
                    sshclient.Disconnect();
                    result = true;
                }

            }
            catch (Exception e)
            {
                GlobalFuntions.WriteError(((int)ReturnCodes.OP_ERROR).ToString(), $"SendFrezeThawCMD EX: {e.Message}");
            }
            return result;
        }

        /// <summary>
        /// Frees a storage volume with pvesm free and returns nothing. A nonzero exit is logged
        /// together with stderr, while any exception, including a failed connection, is discarded,
        /// so callers get no signal either way.
        /// </summary>
        public void DeleteLvmThinVolume(string storage, string volid)
        {
            // Storage and volume id are joined before quoting so pvesm receives one storage:volume
            // argument. For example, local-lvm and vm-101-disk-0 give pvesm free
            // 'local-lvm:vm-101-disk-0'.
            string cmd = $"pvesm free {ShellQuote(storage + ":" + volid)}";
            try
            {
                using (var sshclient = new Renci.SshNet.SshClient(host, port, username, password))
                {
                    sshclient.Connect();
                    // RunCommand blocks until the command ends and exposes its exit status and
                    // stderr text.
                    var result = sshclient.RunCommand(cmd);
                    if (result.ExitStatus != 0)
                    {
                        GlobalFuntions.WriteError(((int)ReturnCodes.OP_ERROR).ToString(), $"Error deleting LVM-thin volume {volid}: {result.Error}");
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Classifies one stderr line from dd during an LVM download; a true result makes
        /// DownloadDiskFromLVM stop the copy. Blank or whitespace-only lines never count.
        /// </summary>
        private bool IsLikelyErrorLine(string line)
        {
            if (string.IsNullOrWhiteSpace(line))
                return false;

            // Trimming first means leading spaces cannot hide a "dd:" prefix from the first test
            // below.
            line = line.Trim();

            // dd / lvm / fs error classici
            if (line.StartsWith("dd:", StringComparison.OrdinalIgnoreCase))
                return true;
            if (line.IndexOf("No such file or directory", StringComparison.OrdinalIgnoreCase) >= 0)
                return true;
            // All three tests ignore case, and the last two match anywhere in the line. So 'dd:
            // error reading ...: Input/output error' is caught by the first test, while a progress
            // line such as '4194304 bytes (4.2 MB, 4.0 MiB) copied, 1 s, 4.2 MB/s' passes all
            // three and yields false.
            if (line.IndexOf("error", StringComparison.OrdinalIgnoreCase) >= 0)
                return true;

            return false;
        }

        /// <summary>
        /// Parsing a line qm importdisk: return bytes copied.
        /// </summary>
        private void ParseLVMTransferLine(string line, out long doneBytes)
        {
            // Starts at 0 so a blank or non-matching line reports no bytes; the download loop
            // treats 0 as no usable count.
            doneBytes = 0;

            if (string.IsNullOrWhiteSpace(line))
                return;

            // dd line
            var rxDd = System.Text.RegularExpressions.Regex.Match(line, @"^\s*(\d+)\s+bytes");
            // Matches only a count at the start of the line followed by the word bytes, which is
            // the form of dd's status=progress lines. For example, '1073741824 bytes (1.1 GB, 1.0
            // GiB) copied, 5 s, 215 MB/s' yields 1073741824. A count too large for long fails
            // TryParse, so the value stays 0.
            if (rxDd.Success)
            {
                if (long.TryParse(rxDd.Groups[1].Value,
                      NumberStyles.Integer, CultureInfo.InvariantCulture, out var db))
                    doneBytes = db;

                return;
            }
        }

        /// <summary>
        /// Reads one line of qm importdisk output into a percent and a byte count. The percent
        /// stays -1 when the line has no "(n%)" part, which StartCommandDebugLogger uses to ignore
        /// the line.
        /// </summary>
        private void ParseQemuTransferLine(string line,out double percent,out long doneBytes)
        {
            percent = -1;
            doneBytes = 0;

            if (string.IsNullOrWhiteSpace(line))
                return;

            // Line like:
            // transferred 16193 MiB of 30720 MiB (52.73%) in 29s
            var m = System.Text.RegularExpressions.Regex.Match(line, @"\(([\d\.]+)%\)");

            // Example: 'transferred 16193 MiB of 30720 MiB (52.73%) in 29s' gives percent 52.73
            // and, below, 16193 × 1048576 = 16979591168 bytes. Invariant culture keeps the dot as
            // the decimal separator whatever the local culture is.
            if (m.Success)
            {
                if (!double.TryParse(m.Groups[1].Value,
                      NumberStyles.Float,
                      CultureInfo.InvariantCulture,
                      out percent))
                    percent = -1;
                // Only the first figure after "transferred" is read, which is the amount done
                // rather than the total. A line with a percent but no such figure keeps doneBytes
                // at 0.
                var bytesMatch = System.Text.RegularExpressions.Regex.Match(line,@"transferred\s+([\d\.]+)\s+([MG]iB)");

                if (bytesMatch.Success &&
                    double.TryParse(bytesMatch.Groups[1].Value,
                        NumberStyles.Float,
                        CultureInfo.InvariantCulture,
                        out var value))
                {
                    string unit = bytesMatch.Groups[2].Value;

                    // The regex admits only MiB or GiB, so the zero branch is not reached through
                    // it; GiB multiplies by 1073741824.
                    double multiplier =
                        unit == "MiB" ? 1024.0 * 1024.0 :
                        unit == "GiB" ? 1024.0 * 1024.0 * 1024.0 :0;

                    // The cast truncates toward zero, so 1.5 MiB becomes 1572864 bytes and a
                    // fractional remainder is dropped.
                    doneBytes = (long)(value * multiplier);
                }

                return;
            }

        }

        /// <summary>
        /// Restituisce la dimensione del block device remoto in byte.
        /// </summary>
        private long TryGetDiskSize(SshClient client, string remoteDevice)
        {
            // Uses the caller's already connected client rather than opening a new session. 0
            // means the size is unknown, and DownloadDiskFromLVM then reports percent 0
            // throughout.
            long totalBytes = 0;

            try
            {
                GlobalFuntions.WriteLog($"<LVM> Try to get size of disk {remoteDevice}");

                // Solo blockdev, niente qm config / lvs
                var cmd = client.CreateCommand($"blockdev --getsize64 {ShellQuote(remoteDevice)}");
                // Bounds the query at 30 seconds so a stuck blockdev cannot hold the download back
                // longer than that; the timeout ends in the catch below.
                cmd.CommandTimeout = TimeSpan.FromSeconds(30);
                cmd.Execute();

                var output = cmd.Result?.Trim();
                // blockdev prints the size as one decimal number, for example '34359738368' for a
                // 32 GiB device. Anything else, including empty output, is logged as IN_ERROR and
                // leaves 0.
                if (!string.IsNullOrEmpty(output) && long.TryParse(output, out var size))
                {
                    totalBytes = size;
                    GlobalFuntions.WriteLog($"<LVM> Get size of disk {remoteDevice} : {totalBytes} Bytes");
                }
                else
                {
                    GlobalFuntions.WriteError(((int)ReturnCodes.IN_ERROR).ToString(), $"<LVM> (Download disk) Unable to parse size of disk {remoteDevice}. Result: '{output}'");
                }
            }
            catch (Exception e)
            {
                GlobalFuntions.WriteError(((int)ReturnCodes.IN_ERROR).ToString(), $"<LVM> (Download disk) Error getting size of disk {remoteDevice} EX: {e.Message}");
            }
            return totalBytes;
        }

        /// <summary>
        /// Prova a leggere la percentuale di riempimento di un LV thin tramite:
        /// lvs --noheadings -o data_percent VG/LV
        /// Torna null se non riesce o se il comando non e' adatto.
        /// </summary>
        private double? TryGetLvmDataPercent(string vgName, string lvName)
        {
            // Opens a separate connection on every call. The progress sender calls it about once a
            // second while qm reports no percent, so each poll costs a full SSH handshake.
            try
            {
                using (var sshclient = new SshClient(host, port, username, password))
                {
                    sshclient.Connect();

                    // lvs senza header, usiamo solo data_percent
                    var cmdText = $"lvs --noheadings -o data_percent {ShellQuote(vgName + "/" + lvName)} 2>/dev/null";
                    var cmd = sshclient.CreateCommand(cmdText);

                    // Execute blocks until lvs ends. Stderr is discarded by the redirection in the
                    // command text, so only the exit status reveals a failure.
                    var output = cmd.Execute();

                    sshclient.Disconnect();

                    // Se il comando fallisce o output vuoto, non usiamo il dato
                    if (cmd.ExitStatus != 0 || string.IsNullOrWhiteSpace(output))
                        return null;

                    // lvs pads the value with spaces, for example '  37.50', which Trim turns into
                    // 37.5 before parsing. An unparseable value gives null, the same as a failed
                    // command.
                    if (double.TryParse(output.Trim(),
                                        NumberStyles.Float,
                                        CultureInfo.InvariantCulture,
                                        out var percent))
                    {
                        return percent;
                    }

                    return null;
                }
            }
            catch
            {
                // In caso di errori, segnaliamo che non siamo riusciti a stimare
                return null;
            }
        }

        /// <summary>
        /// Avvia due thread:
        /// - uno che legge l'output di qm importdisk e aggiorna i valori di progresso,
        /// - uno che invia il progresso al client finche' l'importazione non termina
        ///   o l'operazione e' abortita.
        /// </summary>
        private void StartCommandDebugLogger(SshCommand cmd,string prefix,string node,int vmid,string operationPath,long totalBytes,string vgName,string lvName,Func<bool> abortRequested)
        {
            // State shared by the reader and sender threads through the lambda closure. Every read
            // and write of these three values is done under lockObj, so the sender always takes a
            // consistent percent, byte count and finished flag.
            double currentPercent = 0.0;
            long currentDoneBytes = 0;
            bool finished = false;

            object lockObj = new object();

            // Wraps the command's stdout as it exists when this method runs;
            // ImportDiskWithProgress calls this before BeginExecute. The logger thread disposes
            // the reader when it exits.
            var reader = new StreamReader(cmd.OutputStream);

            // Thread che legge stdout e aggiorna il progresso
            Thread loggerThread = new Thread(() =>
            {
                try
                {
                    // Reads until ReadLine returns null at end of stream. Because the import
                    // command merges stderr into stdout, progress text qm writes to either stream
                    // arrives here.
                    while (true)
                    {
                        string line = reader.ReadLine();
                        if (line == null)
                            break; // EOF

                        if (string.IsNullOrWhiteSpace(line))
                            continue;

                        if (GlobalVars.Debug) Console.WriteLine(prefix + line);

                        // Parsing progress qm/percent/bytes
                        ParseQemuTransferLine(line, out double p,out long db);
                        // Lines without a percent are skipped. A line with a percent but no byte
                        // figure updates only the percent and keeps the last parsed byte count,
                        // since db is 0 there.
                        if (p >= 0)
                        {
                            lock (lockObj)
                            {
                                currentPercent = p;
                                if (db > 0)
                                    currentDoneBytes = db;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (GlobalVars.Debug) Console.WriteLine("[DEBUG-SSH-LOGGER-ERR] " + ex.Message);
                }
                finally
                {
                    try { reader.Dispose(); } catch { }
                    // Set in finally so the sender learns the stream has ended even when reading
                    // threw; the sender then makes one more report and stops.
                    lock (lockObj) { finished = true; }
                }
            })
            { IsBackground = true };
            loggerThread.Start();

            // Thread che invia i progressi al client
            Thread senderThread = new Thread(() =>
            {
                // Used as an interval timer: a report is built only after more than a second since
                // the last one, while the loop itself wakes every 100 ms.
                Stopwatch sw = Stopwatch.StartNew();

                try
                {
                    while (true)
                    {
                        // The abort check runs on every 100 ms cycle, not only on report cycles,
                        // so a cancel request reaches the remote command quickly.
                        // ImportDiskWithProgress polls the same callback and may cancel as well.
                        if (abortRequested())
                        {
                            try
                            {
                                cmd.CancelAsync(false, 500);
                            }
                            catch { }

                            if (GlobalVars.Debug) Console.WriteLine(prefix + "Aborted by user request");
                            break;
                        }

                        if (sw.ElapsedMilliseconds > 1000)
                        {
                            sw.Restart();

                            double done;
                            long doneBytes;
                            bool fin;

                            // snapshot dei valori correnti
                            lock (lockObj)
                            {
                                done = currentPercent;
                                // Prefers the byte count parsed from qm and otherwise derives it
                                // from the percent. For example, 25% of 34359738368 bytes gives
                                // 8589934592.
                                doneBytes = currentDoneBytes > 0
                                            ? currentDoneBytes
                                            : (long)(totalBytes * (currentPercent / 100.0));
                                fin = finished;
                            }                       

                            // Nessun messaggio utile da qm importdisk: usiamo lvs
                            if (done <= 0)
                            {
                                // default fallback
                                done = 1;

                                // While qm has reported no percent, the report says 1% and lvs is
                                // asked how full the target volume is. For example, 40.5 for a
                                // 10737418240-byte disk gives done 40.5 and 4348654387 bytes. A
                                // null or zero answer keeps the 1%.
                                var lvsUsed = TryGetLvmDataPercent(vgName, lvName);
                                if (lvsUsed.HasValue && lvsUsed.Value > 0)
                                {
                                    done = lvsUsed.Value;
                                    // calcoliamo i byte 'eff' rispetto alla size totale
                                    doneBytes = (long)(totalBytes * (done / 100.0));                                    
                                }
                            }
                            else
                            {
                                // Se doneBytes non è stato parsato ma la percentuale sì, deduciamolo dalla totalBytes
                                if (doneBytes <= 0 && totalBytes > 0)
                                {
                                    doneBytes = (long)(totalBytes * (done / 100.0));
                                }
                            }

                            // Reported as a restore (REVM) in the UNZIP_VM phase with the
                            // temporary RAW path as the item; a null from PrepareToSendProgress
                            // sends nothing.
                            var jsonP = JSONManager.PrepareToSendProgress(Operation.REVM,node,vmid.ToString(),operationPath,(int)ProgressTime.UNZIP_VM,done,doneBytes,totalBytes);
                            if (jsonP != null)
                            {
                                PipeManager.SendLineToClient(jsonP);
                            }

                            // Stops after the report that reaches 100%. Otherwise the finished
                            // check below stops after the first report made once the reader has
                            // ended, so the last known figure goes out even when qm stops short of
                            // 100.
                            if (done >= 100)
                            {
                                break;
                            }

                            // qm ha finito comando: the last figure is sent, 100% reached or not
                            if (fin)
                            {
                                if (GlobalVars.Debug) Console.WriteLine(prefix + "Stream ended before 100%.");
                                break;
                            }
                        }

                        Thread.Sleep(100);
                    }
                }
                catch (Exception ex)
                {
                    // An exception here, for example from building or sending the JSON line, ends
                    // only this thread and is shown only in debug mode.
                    if (GlobalVars.Debug) Console.WriteLine("[DEBUG-SSH-SENDER-ERR] " + ex.Message);
                }

                sw.Stop();
            })
            { IsBackground = true };

            // Returns at once without joining either thread. Both are background threads, so they
            // do not keep the process alive after the import finishes.
            senderThread.Start();
        }

        /// <summary>
        /// Wrapper high-level: esegue qm importdisk con progress di log e restituisce
        /// il codice di uscita di qm importdisk.
        /// </summary>
        public int? ImportDiskWithProgress(int vmid,string tempRawPath,string targetStorage,string node,long totalBytes,string vgName,string lvName,Func<bool> abortRequested)
        {
            // Returns 0 on success, the command's exit status when it is nonzero, or -1 when
            // connecting or running throws.
            try
            {
                using (var client = new SshClient(host, port, username, password))
                {
                    client.Connect();

                    // redirect STDERR in STDOUT con 2>&1 per leggere progress con 1 solo reader                   
                    var importCmd = $"qm importdisk {vmid} {ShellQuote(tempRawPath)} {ShellQuote(targetStorage)} --format raw 2>&1";
                    // The command passes the VM id, the RAW file path and the target storage, with
                    // both names quoted, and asks for raw format. The trailing 2>&1 makes the
                    // shell merge stderr into the stdout stream that the logger thread reads.
                    GlobalFuntions.WriteLog($"[LVM] Running: {importCmd}");
                                                          
                    var cmd = client.CreateCommand(importCmd);
                    // The progress threads are bound to this command and started before
                    // BeginExecute. They report against totalBytes and fall back to lvs on
                    // vgName/lvName when qm gives no percent.
                    StartCommandDebugLogger(cmd, "[LVM] qm importdisk: ", node, vmid, tempRawPath, totalBytes, vgName, lvName, abortRequested);

                    var asyncResult = cmd.BeginExecute();

                    // Waits for completion in 200 ms steps. An abort cancels the remote command
                    // and leaves the loop, after which EndExecute collects the command's end.
                    while (!asyncResult.IsCompleted)
                    {
                        if (abortRequested())
                        {
                            try
                            {
                                cmd.CancelAsync(false, 500);
                            }
                            catch { }

                            GlobalFuntions.WriteLog("[LVM] qm importdisk aborted by user (main loop)");
                            break;
                        }

                        Thread.Sleep(200);
                    }

                    cmd.EndExecute(asyncResult);

                    // A nonzero exit is logged with stderr and returned unchanged, so callers can
                    // tell a failed import from an exception in this method, which gives -1.
                    if (cmd.ExitStatus != 0)
                    {
                        GlobalFuntions.WriteError(((int)ReturnCodes.OP_ERROR).ToString(), $"qm importdisk failed (exit={cmd.ExitStatus}): {cmd.Error}");
                        return cmd.ExitStatus;
                    }

                    GlobalFuntions.WriteLog("[LVM] qm importdisk completed successfully");
                    return 0;
                }
            }
            catch (Exception e)
            {
                GlobalFuntions.WriteError(((int)ReturnCodes.OP_ERROR).ToString(), "Exception in ImportDiskWithProgress: " + e.Message);
                return -1;
            }
        }

        /// <summary>
        /// Gets the size in bytes of a remote file
        /// </summary>
        /// <param name="node"></param>
        /// <param name="remotePath"></param>
        /// <returns>size in bytes, -1 on error</returns>
        private long GetRemoteFileSize(string node, string remotePath)
        {
            // Returns -1 for every failure, so a real size, which is never negative, cannot be
            // confused with an error.
            try
            {
                using (var sshclient = new Renci.SshNet.SshClient(host, port, username, password))
                {
                    sshclient.Connect();
                    // stat -c%s prints only the file size in bytes, for example '1073741824'.
                    var cmd = sshclient.CreateCommand($"stat -c%s {ShellQuote(remotePath)}");
                    cmd.CommandTimeout = TimeSpan.FromSeconds(30); // tempo sufficiente, non è un trasferimento

                    var output = cmd.Execute();   // stdout

                    sshclient.Disconnect();

                    // A missing file makes stat exit nonzero, so that case is logged with stderr
                    // and returns -1.
                    if (cmd.ExitStatus != 0)
                    {
                        GlobalFuntions.WriteError(((int)ReturnCodes.OP_ERROR).ToString(),
                            $"Error getting remote file size. CMD: {cmd.CommandText}, STDERR: {cmd.Error}");
                        return -1;
                    }

                    // Output is trimmed of its trailing newline before parsing. A zero-byte file
                    // returns 0, which UploadFile also treats as a failed upload.
                    if (long.TryParse(output.Trim(), out var size))
                        return size;

                    return -1;
                }
            }
            catch (Exception e)
            {
                GlobalFuntions.WriteError(((int)ReturnCodes.OP_ERROR).ToString(),   $"Exception in GetRemoteFileSize: {e.Message}");
                return -1;
            }
        }

        /// <summary>
        /// Try to delete file on remote
        /// </summary>
        /// <param name="node"></param>
        /// <param name="remotePath"></param>
        /// <returns></returns>
        public void TryDeleteRemoteFile(string node,string remotePath)
        {
            // Removes a remote file over its own connection. Errors and exceptions are logged and
            // never thrown, so callers can use it for cleanup after another failure.
            try
            {
                using (var sshclient = new Renci.SshNet.SshClient(host, port, username, password))
                {
                    sshclient.Connect();
                    // rm -f exits 0 when the file is already gone, so a missing file is not logged
                    // as an error.
                    var cmd = sshclient.CreateCommand($"rm -f {ShellQuote(remotePath)}");
                    cmd.CommandTimeout = TimeSpan.FromSeconds(30);
                    cmd.Execute();

                    if (cmd.ExitStatus != 0)
                    {
                        GlobalFuntions.WriteError(((int)ReturnCodes.OP_ERROR).ToString(),$"Error deleting remote file {remotePath}. STDERR: {cmd.Error}");
                    }
                    sshclient.Disconnect();
                }
            }
            catch (Exception e)
            {
                GlobalFuntions.WriteError(((int)ReturnCodes.OP_ERROR).ToString(), $"Exception while deleting remote file {remotePath}: {e.Message}");                
            }
        }

        /// <summary>
        /// Checks whether the disk is on a ZFS storage
        /// </summary>
        private bool IsZfsDisk(VirtualMachieDisk disk)
        {
            // The device path is checked first: an empty path returns false even when config names
            // ZFS.
            if (string.IsNullOrEmpty(disk.path))
                return false;

            // ZFS volumes appear as block devices under /dev/zvol/, for example
            // /dev/zvol/rpool/data/vm-101-disk-0.
            if (disk.path.StartsWith("/dev/zvol/", StringComparison.OrdinalIgnoreCase))
                return true;

            // Otherwise a config value starting with "ZFS:", in any case, also counts as ZFS.
            if (!string.IsNullOrEmpty(disk.config) && disk.config.StartsWith("ZFS:", StringComparison.OrdinalIgnoreCase))
                return true;

            return false;
        }

        // Raccoglie il download della macchina dai diversi archivi 
        public bool DownloadFile(string node, string vm, VirtualMachieDisk disk, string DestinationPath, ref long ByteDownloaded, ref double millisecondsTodo, string snapshotname = null)
        {
            // Chooses the transfer by an exact, case-sensitive match on StorageType. "lvm" and
            // "lvmthin" read the block device with dd, "zfspool" streams a snapshot with zfs send,
            // and any other value, including null, copies disk.path by SCP.
            switch(disk.StorageType)
            {
                case "lvm":
                case "lvmthin":
                    // LVM downloads keep that method's default of no gzip, so the local file is a
                    // raw image of the device.
                    return DownloadDiskFromLVM(node, vm, disk, DestinationPath, ref ByteDownloaded, ref millisecondsTodo);
                case "zfspool":
                    // ZFS downloads always ask for a compressed send stream and need snapshotname;
                    // with a null or empty name the method logs an error and returns false.
                    return DownloadDiskFromZFS2_Send(node, vm, disk, DestinationPath, ref ByteDownloaded, ref millisecondsTodo, true, snapshotname);
                default:
                    return DownloadFileSSH(node, vm, disk, DestinationPath, ref ByteDownloaded, ref millisecondsTodo);
            }
            
        }

        // Download a file with SCP
        private bool DownloadFileSSH(string node,string vmid,VirtualMachieDisk disk,string localPath,ref long BytesDownloaded, ref double millisecondstodo)
        {
            // DownloadOk becomes true only when scp.Download returns normally. aborted holds the
            // reason from ControlIfAbortedByUser and mutes error logging if the transfer then
            // throws.
            bool DownloadOk = false;
            string aborted = null;

            // Both outputs are reset here; the LVM path, by contrast, adds to the caller's
            // ByteDownloaded.
            BytesDownloaded = 0;
            millisecondstodo = 0;

            // This timer covers the whole method, including connecting and the SFTP size query,
            // not only the copy.
            var sw1 = new Stopwatch();
            sw1.Start();

            GlobalFuntions.WriteLog("Start to download<SCP> disk " + disk.path + " to " + localPath);
            using (var scp = new ScpClient(host, port, username, password))
            {
                try
                {
                    scp.Connect();
                    if (!scp.IsConnected)
                    {
                        GlobalFuntions.WriteLog($"<SCP> Connection failed ");
                    }
                    else
                    {                       
                        long totalBytes = 0;
                        using (FileStream output = new FileStream(localPath, FileMode.Create, FileAccess.Write))
                        {
                            long BytesWritten = 0;
                            Stopwatch TimeToSendProgress = new Stopwatch();
                            TimeToSendProgress.Start();
                            scp.OperationTimeout = TimeSpan.FromMinutes(5);

                            // SCP gives no size up front, so a separate SFTP session reads the
                            // remote file's size for the percentages; an SFTP failure throws into
                            // the catch below.
                            using (var sftp = new SftpClient(host, port, username, password))
                            {
                                sftp.Connect();
                                totalBytes = sftp.GetAttributes(disk.path).Size;
                                sftp.Disconnect();
                            }

                            // The local file is wrapped in ProgressStream with two callbacks. The
                            // first stores the running byte count in BytesWritten, and the second
                            // receives a percent and drives the reports and the abort check.
                            scp.Download(disk.path,new ProgressStream(output,totalBytes,bytes => BytesWritten = bytes,  // byte scritti

                                    percent =>
                                    {
                                        // ---- PROGRESSO ----
                                        if (TimeToSendProgress.ElapsedMilliseconds > 1000 || percent == 100)
                                        {                                           
                                            // Reports at most about once a second, plus once at
                                            // exactly 100%, as a backup (BKVM) in the DOWNLOAD_VM
                                            // phase.
                                            var jsonP = JSONManager.PrepareToSendProgress(Operation.BKVM,node,vmid,disk.path,(int)ProgressTime.DOWNLOAD_VM,percent,BytesWritten,totalBytes);
                                            if (jsonP != null)
                                            {
                                                PipeManager.SendLineToClient(jsonP);
                                            }
                                            TimeToSendProgress.Restart();
                                        }

                                        // ---- ABORT CHECK ----
                                        aborted = GlobalFuntions.ControlIfAbortedByUser(Operation.BKVM);
                                        // On abort the local file stream is closed. If the
                                        // download then throws, the catch below stays silent
                                        // because aborted is set.
                                        if (aborted != null)
                                        {                                            
                                            output.Close();
                                            DownloadOk = false;
                                        }
                                    }));

                            // BytesDownloaded takes the last count the callback saw, once Download
                            // has returned.
                            DownloadOk = true;
                            BytesDownloaded = BytesWritten;
                        }

                        scp.Disconnect();
                    }
                    
                }
                catch (Exception e)
                {
                    // Errors are logged only when no abort was requested. An exception before
                    // Download returns leaves the result false.
                    if (aborted == null)
                    {
                        GlobalFuntions.WriteError(((int)ReturnCodes.IN_ERROR).ToString(), "(download disk) Error during the SCP connection EX " + e.Message);
                    }
                }
            }
            sw1.Stop();
            millisecondstodo = sw1.ElapsedMilliseconds;
            return DownloadOk;
        }

        /// <summary>
        /// Downloads a ZFS volume as the zfs send stream of an existing snapshot, writing the
        /// command's stdout straight to localFilePath. Progress compares received bytes with
        /// disk.size, and an abort cancels the remote command. Every failure path removes the
        /// partial local file before returning false.
        /// </summary>
        private bool DownloadDiskFromZFS2_Send(string node,string vmid,VirtualMachieDisk disk,string localFilePath,ref long bytesDownloaded,ref double millisecondsTodo,bool compression = false,string snapName = null)
        {
            bool success = false;
            string aborted = null;

            bytesDownloaded = 0;
            millisecondsTodo = 0;

            try
            {
                // A snapshot name is required: this method only sends the named snapshot and never
                // creates one.
                if (string.IsNullOrEmpty(snapName))
                {
                    GlobalFuntions.WriteError(((int)ReturnCodes.IN_ERROR).ToString(),
                        "DownloadDiskFromZFS2_Send: snapName is null or empty");
                    return false;
                }

                // The dataset name is derived from the device path, so only /dev/zvol/ paths are
                // accepted.
                if (string.IsNullOrEmpty(disk.path) ||
                    !disk.path.StartsWith("/dev/zvol/", StringComparison.OrdinalIgnoreCase))
                {
                    GlobalFuntions.WriteError(((int)ReturnCodes.IN_ERROR).ToString(), "DownloadDiskFromZFS2_Send: invalid ZFS device path: " + disk.path);
                    return false;
                }

                // dataset@snapname
                string zfsPath = disk.path.Substring("/dev/zvol/".Length) + "@" + snapName;

                // Creates the local folder if it is missing; a bare file name has no directory
                // part and skips this step.
                string? localdir = Path.GetDirectoryName(localFilePath);
                if (!string.IsNullOrEmpty(localdir) && !Directory.Exists(localdir))
                {
                    Directory.CreateDirectory(localdir);
                }

                // Example: /dev/zvol/rpool/data/vm-101-disk-0 with snapName bk1 sends the snapshot
                // rpool/data/vm-101-disk-0@bk1.
                GlobalFuntions.WriteLog($"[ZFS] Starting zfs send from snapshot {zfsPath} to local file {localFilePath} " + $"(compression={(compression ? "native -c" : "none")})");

                using (var ssh = new SshClient(host, port, username, password))
                {
                    ssh.Connect();

                    // Solo zfs send, senza dd
                    string sendCmd = compression ? "zfs send -c " + ShellQuote(zfsPath)  : "zfs send " + ShellQuote(zfsPath);

                    // Lo facciamo girare tramite bash -lc per caricare l'ambiente login
                    string finalCmd = "/bin/bash -lc " + ShellQuote(sendCmd);

                    // The send command is quoted twice, once for the dataset inside it and once as
                    // the script bash receives. The example above becomes /bin/bash -lc 'zfs send
                    // -c '\''rpool/data/vm-101-disk-0@bk1'\'''.
                    var cmd = ssh.CreateCommand(finalCmd);
                    cmd.CommandTimeout = TimeSpan.FromHours(2);

                    Stopwatch sw = Stopwatch.StartNew();
                    var asyncResult = cmd.BeginExecute();

                    // Set when EndExecute throws; the local file is then deleted even though data
                    // was received.
                    bool endError = false;

                    // stdout di zfs send è il flusso binario che vogliamo salvare
                    using (Stream stdout = cmd.OutputStream)
                    using (FileStream fsOut = new FileStream(localFilePath,
                                    FileMode.Create,
                                    FileAccess.Write,
                                    FileShare.None))
                    {
                        // Buffer grande per aumentare la velocità di scrittura (4 MB)
                        byte[] buffer = new byte[4 * 1024 * 1024];
                        int read;
                        // The total for percentages is disk.size, the volume's size, because the
                        // stream's own length is not known until it ends.
                        long totalBytes = disk.size; // dimensione provvisoria
                        Stopwatch feedbackInfo = Stopwatch.StartNew();

                        // Reads until zfs send closes stdout. Each chunk is written before it is
                        // counted, so bytesDownloaded matches what reached the file.
                        while ((read = stdout.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            fsOut.Write(buffer, 0, read);
                            bytesDownloaded += read;

                            // progress
                            if (feedbackInfo.ElapsedMilliseconds > 1000)
                            {
                                double percent = 0;
                                // Example: 5368709120 bytes against a 10737418240-byte volume
                                // report 50%, and the percent is capped at 100. With disk.size 0
                                // the percent stays 0 and the total sent is the count so far.
                                long totalTemp = totalBytes > 0 ? totalBytes : bytesDownloaded;
                                if (totalBytes > 0)
                                {
                                    percent = bytesDownloaded * 100.0 / totalBytes;
                                    if (percent > 100) percent = 100;
                                }

                                var jsonP = JSONManager.PrepareToSendProgress(Operation.BKVM,node,vmid,disk.path,(int)ProgressTime.DOWNLOAD_VM,percent,bytesDownloaded,totalTemp);
                                if (jsonP != null)
                                {
                                    PipeManager.SendLineToClient(jsonP);
                                }
                                feedbackInfo.Restart();
                            }

                            // abort check
                            aborted = GlobalFuntions.ControlIfAbortedByUser(Operation.BKVM);
                            // Abort is checked after every chunk, at most 4 MB apart, so it is
                            // seen between progress reports too.
                            if (aborted != null)
                            {
                                GlobalFuntions.WriteLog("[ZFS] DownloadDiskFromZFS2_Send aborted by user");
                                // The remote send is cancelled, so EndExecute does not wait for the rest of the stream.
                                try
                                {
                                    cmd.CancelAsync(false, 500);
                                }
                                catch { }
                                break;
                            }
                        }

                        // send finale progress 100%
                        long finalTotal = totalBytes > 0 ? totalBytes : bytesDownloaded;
                        double finalPct = totalBytes > 0 ? 100 : 100;
                        // This 100% report goes out in every case, including abort, while the file
                        // is still open; the checks below decide whether the file is kept.
                        var done = JSONManager.PrepareToSendProgress(Operation.BKVM,node,vmid,disk.path,(int)ProgressTime.DOWNLOAD_VM,finalPct,bytesDownloaded,finalTotal);
                        if (done != null)
                        {
                            PipeManager.SendLineToClient(done);
                        }
                    }

                    // finalize async
                    try
                    {
                        // Collects the end of the command. An exception here is logged only when
                        // no abort is pending.
                        cmd.EndExecute(asyncResult);
                    }
                    catch (Exception endEx)
                    {
                        endError = true;
                        if (aborted == null)
                        {
                            GlobalFuntions.WriteLog("[ZFS] Error ending SSH command for snapshot " + zfsPath + " EX: " + endEx.Message);
                            GlobalFuntions.WriteError(((int)ReturnCodes.IN_ERROR).ToString(), 
                                "[ZFS] Error ending SSH command for snapshot " + zfsPath + " EX: " + endEx.Message);
                        }
                    }

                    sw.Stop();
                    // Measures from BeginExecute to the end of the command, so the checks and
                    // connecting above are not counted.
                    millisecondsTodo = sw.ElapsedMilliseconds;

                    // Se abbiamo avuto errore/abort in lettura, NON consideriamolo success
                    if (aborted != null)
                    {
                        // cancellazione file parziale

                        try
                        {
                            // The using block has already closed the FileStream, so the partial
                            // file can be deleted here; a failed delete is ignored.
                            if (File.Exists(localFilePath))
                            {
                                File.Delete(localFilePath);
                            }
                        }
                        catch { }

                        success = false;                            
                    }
                    else if (endError)
                    {
                        // abbiamo letto qualcosa, ma qualcosa è andato storto nella chiusura
                        try
                        {
                            if (File.Exists(localFilePath))
                            {
                                File.Delete(localFilePath);
                            }
                        }
                        catch { }
                        success = false;
                    }
                    else
                    {
                        // controlla se il comando ha impostato l'exit 0
                        if (cmd.ExitStatus != 0)
                        {
                            // A nonzero exit from the remote command is logged with stderr, and
                            // the file is removed.
                            GlobalFuntions.WriteError(((int)ReturnCodes.IN_ERROR).ToString(), $"[ZFS] zfs send failed for {zfsPath}. ExitStatus={cmd.ExitStatus}, STDERR={cmd.Error}");
                            try
                            {
                                if (File.Exists(localFilePath))
                                {
                                    File.Delete(localFilePath);
                                }
                            }
                            catch { }
                            success = false;
                        }
                        else
                        {                               
                            GlobalFuntions.WriteLog($"[ZFS] zfs send completed. Bytes={bytesDownloaded}, ms={millisecondsTodo}, compression={(compression ? "native" : "none")}");
                            success = true;
                        }
                    }

                    ssh.Disconnect();
                }
            }
            catch (Exception ex)
            {
                // Any exception from connecting to writing lands here; it also removes the partial
                // file and returns false.
                GlobalFuntions.WriteError(((int)ReturnCodes.IN_ERROR).ToString(), "DownloadDiskFromZFS2_Send EX: " + ex.Message);
                try
                {
                    if (File.Exists(localFilePath))
                    {
                        File.Delete(localFilePath);
                    }
                }
                catch { }
                success = false;
            }

            return success;
        }


        /// <summary>
        /// Download disk from LVM using dd and send progress
        /// </summary>
        /// <param name="disk"></param>
        /// <param name="localFilePath"></param>
        /// <returns>true if success</returns>
        private bool DownloadDiskFromLVM(string node, string vmid, VirtualMachieDisk disk, string localFilePath, ref long ByteDownloaded, ref double millisecondstodo, bool compression = false)
        {
            // Becomes true only when dd's output was read to the end, EndExecute succeeded, dd's
            // exit status was 0 and no error line was seen on stderr. An abort always leaves it
            // false.
            bool result = false;
            string aborted = null;
            string remoteDevice = disk.path;

            GlobalFuntions.WriteLog("(Download disk)<LVM> Try to download disk " + remoteDevice + " to " + localFilePath);

            // One connection with password authentication serves both the size query and dd.
            using (var client = new SshClient(new ConnectionInfo(host, port, username, new PasswordAuthenticationMethod(username, password))))
            {
                try
                {
                    client.Connect();
                    // disk.size is used when nonzero; otherwise blockdev is asked. A 0 from
                    // blockdev still lets the download run, with percent 0 throughout.
                    long totalBytes = disk.size;
                    if(totalBytes == 0)
                    {
                        totalBytes = TryGetDiskSize(client, remoteDevice);
                    }
                    else
                    {
                        GlobalFuntions.WriteLog($"(Download disk)<LVM> Size of disk {remoteDevice} : {totalBytes} Bytes");
                    }

                    // Start dd on the host
                    string ddCommand;
                    if (compression)
                    {
                        // With compression the local file holds gzip data instead of a raw image.
                        // By default the shell reports the exit status of gzip, the last command
                        // in the pipeline, so a dd failure there shows only through stderr.
                        ddCommand = $"dd if={ShellQuote(remoteDevice)} bs=4M status=progress | gzip -c";
                    }
                    else
                    {
                        ddCommand = $"dd if={ShellQuote(remoteDevice)} bs=4M status=progress";
                    }

                    GlobalFuntions.WriteLog($"(Download disk)<LVM> Send cmd {ddCommand}");
                    using (var fs = new FileStream(localFilePath, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        var cmd = client.CreateCommand(ddCommand);
                        // With no command timeout, a long read of a large device is never cut off;
                        // only an abort or an error line stops it early.
                        cmd.CommandTimeout = System.Threading.Timeout.InfiniteTimeSpan;

                        var asyncResult = cmd.BeginExecute(); // << importante
                        var stdout = cmd.OutputStream;      // binary stream
                        var stderr = cmd.ExtendedOutputStream;  // stderr
                        // Shared with progressThread under progressLock: the latest byte count
                        // from dd, whether any stderr line has been parsed, and the first error
                        // line together with its flag.
                        long parsedDoneBytes = 0;
                        bool hasParsedProgress = false;
                        bool stderrHasError = false;
                        string stderrErrorMessage = null;
                        var progressLock = new object();

                        // Thread per leggere stderr e aggiornare il progresso
                        var progressThread = new Thread(() =>
                        {
                            try
                            {
                                // dd's status=progress rewrites its line using carriage returns.
                                // StreamReader.ReadLine also ends a line at '\r', so each update
                                // arrives as its own line.
                                using (var reader = new StreamReader(stderr))
                                {
                                    string line;
                                    while ((line = reader.ReadLine()) != null)
                                    {
                                        if (string.IsNullOrWhiteSpace(line))
                                            continue;
                                        if (GlobalVars.Debug)
                                        { 
                                            GlobalFuntions.WriteLog("<LVM> " + remoteDevice + ": " + line);
                                        }
                                        try
                                        {
                                            // Se troviamo una linea di errore, la salviamo e fermiamo il
                                            // thread. Il loop di download vedrà il flag e interromperà.
                                            if (IsLikelyErrorLine(line))
                                            {
                                                // The first error line is kept and the reader loop
                                                // exits, so later stderr output is not read.
                                                lock (progressLock)
                                                {
                                                    stderrHasError = true;
                                                    stderrErrorMessage = line;
                                                }
                                                break;
                                            }

                                            // Aggiorna progresso solo se sono byte "utili"
                                            ParseLVMTransferLine(line, out var dd);

                                            // ParseLVMTransferLine yields 0 for a line without a
                                            // count, so every non-error line passes this test.
                                            // From then on the percent comes only from a positive
                                            // parsed count, as checked in the download loop.
                                            if (dd >= 0)
                                            {
                                                lock (progressLock)
                                                {
                                                    parsedDoneBytes = dd;
                                                    hasParsedProgress = true;
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            GlobalFuntions.WriteLog("(Download disk) <LVM> Error parsing progress line for " + remoteDevice + ": " + ex.Message);
                                        }
                                    }
                                }
                            }
                            catch
                            {
                                // niente da fare
                            }
                        })
                        { IsBackground = true };
                        // A background thread, so it cannot keep the process open if stderr never
                        // closes; the finally below waits at most two seconds for it.
                        progressThread.Start();

                        // stopwatch per generale e per invio progress : 
                        Stopwatch sw = Stopwatch.StartNew();
                        Stopwatch TimeToSendProgress = Stopwatch.StartNew();

                        byte[] buffer = new byte[4 * 1024 * 1024];  // 4 MB
                        int read;

                        try
                        {
                            bool downloadErrorFromStderr = false;
                            // Copies stdout to the file in chunks of up to 4 MB until dd's output
                            // ends or the loop breaks on an abort or a stderr error.
                            while ((read = stdout.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                fs.Write(buffer, 0, read);
                                // Added to and never reset in this method, so the count continues
                                // from the value the caller passed in.
                                ByteDownloaded += read; // Cumulative disk readed

                                // The stderr error flag is examined only on these once-a-second
                                // report cycles, so up to about a second of data can follow a dd
                                // error before the loop stops.
                                if (TimeToSendProgress.ElapsedMilliseconds > 1000)
                                {
                                    double percent = 0;
                                    long doneBytes = ByteDownloaded;
                                    string? errSnapshot = null;

                                    lock (progressLock)
                                    {
                                        if (!stderrHasError)
                                        {
                                            if (hasParsedProgress)
                                            {
                                                // dd's own count is used once it is positive; for
                                                // example, 2147483648 of 10737418240 bytes gives
                                                // 20%. Before that the percent stays 0. Without any
                                                // parsed line, the local byte count is used instead.
                                                if (parsedDoneBytes > 0 && totalBytes > 0)
                                                {
                                                    doneBytes = parsedDoneBytes;
                                                    percent = (parsedDoneBytes * 100.0) / totalBytes;
                                                }
                                            }
                                            else
                                            {
                                                if (totalBytes > 0)
                                                {
                                                    percent = (ByteDownloaded * 100.0) / totalBytes;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // c'è un errore in STDERR -> non aggiorniamo percentuale, ci fermiamo
                                            downloadErrorFromStderr = true;  
                                            errSnapshot = stderrErrorMessage;
                                        }
                                    }

                                    // Se rilevato errore, segnalare
                                    if (downloadErrorFromStderr)
                                    {
                                        // The error is logged on this report cycle. The abort test
                                        // below sees downloadErrorFromStderr on the same pass and
                                        // stops the loop.
                                        GlobalFuntions.WriteError(((int)ReturnCodes.IN_ERROR).ToString(), "(Download disk)<LVM> " + remoteDevice + ": ERR " + errSnapshot);
                                    }
                                    else
                                    {
                                        var jsonP = JSONManager.PrepareToSendProgress(Operation.BKVM,node,vmid,remoteDevice,(int)ProgressTime.DOWNLOAD_VM,percent,doneBytes,totalBytes);
                                        if (jsonP != null)
                                        {
                                            PipeManager.SendLineToClient(jsonP);
                                        }         
                                        TimeToSendProgress.Restart();
                                    }
                                }

                                aborted = GlobalFuntions.ControlIfAbortedByUser(Operation.BKVM);
                                // Either an abort request or a dd error ends the copy: the file is
                                // flushed and closed, the remote command is cancelled, and the
                                // loop exits with result false.
                                if (aborted != null || downloadErrorFromStderr)
                                {
                                    try
                                    {
                                        fs.Flush();
                                        fs.Close();
                                    }
                                    catch { }

                                    try
                                    {
                                        cmd.CancelAsync(false, 500);
                                    }
                                    catch { }
                                    result = false;
                                    break;
                                }
                            }

                            // chiudi l'async e gestisci errori in chiusura
                            bool endError = false;
                            try
                            {
                                // Runs after the loop in every case, including abort, to finish
                                // the asynchronous command.
                                cmd.EndExecute(asyncResult);
                            }
                            catch (Exception endExEx)
                            {
                                endError = true;
                                if (aborted == null)
                                {
                                    GlobalFuntions.WriteLog("(Download disk)<LVM>  Error ending SSH command for disk " + remoteDevice + " EX: " + endExEx.Message);
                                    GlobalFuntions.WriteError(((int)ReturnCodes.IN_ERROR).ToString(), "(Download disk)<LVM>  Error ending SSH command for disk " + remoteDevice + " EX: " + endExEx.Message);
                                }
                            }

                            sw.Stop();
                            millisecondstodo = sw.ElapsedMilliseconds;
                            // On abort the result stays false with no further checks. Otherwise
                            // both the stderr flag and the exit status are consulted.
                            if (aborted == null)
                            {
                                if (endError)
                                {
                                    result = false;
                                }
                                else
                                {
                                    // leggi stato errori stderr (nostra detection)
                                    bool finalStderrHasError = false;
                                    string finalErrMsg = null;
                                    lock (progressLock)
                                    {
                                        if (stderrHasError)
                                        {
                                            finalStderrHasError = true;
                                            finalErrMsg = stderrErrorMessage;
                                        }
                                    }

                                    // controlla exit-status del comando dd restituito da SSH
                                    if (cmd.ExitStatus != 0)
                                    {
                                        // A nonzero exit counts as failure even without a
                                        // recognized error line; cmd.Error then supplies the
                                        // message when none was captured.
                                        finalStderrHasError = true;
                                        if (string.IsNullOrEmpty(finalErrMsg))
                                            finalErrMsg = cmd.Error;
                                    }

                                    if (finalStderrHasError)
                                    {
                                        GlobalFuntions.WriteError(
                                            ((int)ReturnCodes.IN_ERROR).ToString(),
                                            $"(Download disk)<LVM> dd failed on {remoteDevice}. ExitStatus: {cmd.ExitStatus}, Error: {finalErrMsg}");

                                        result = false;
                                    }
                                    else
                                    {
                                        result = true;
                                        // Nessun errore rilevato e l'intero device è stato letto
                                    }
                                }
                            }
                            else
                            {
                                result = false;
                            }
                        }
                        catch (Exception ex)
                        {
                            if (aborted == null)
                            {
                                GlobalFuntions.WriteError(((int)ReturnCodes.IN_ERROR).ToString(), "(Download disk)<LVM>  Error during the downloading disk " + remoteDevice + " EX: " + ex.Message);
                            }                               
                            result = false;
                        }
                        finally
                        {
                            // attendi che il thread di lettura delle progress termini (breve)
                            try
                            {
                                // Bounded wait for the stderr reader, so it holds up the return by
                                // at most two seconds.
                                progressThread.Join(2000);
                            }
                            catch { }
                        }
                    }

                    client.Disconnect();
                    return result;
                }
                catch (Exception e)
                {
                    if (aborted == null)
                    {
                        // Connection and setup failures land here. With no abort pending they are
                        // logged, and the result is false.
                        GlobalFuntions.WriteError(((int)ReturnCodes.IN_ERROR).ToString(), "(Download disk)<LVM>  Error during the SSH connection EX " + e.Message);
                    };
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// Uploads a raw file via SCP and logs/send progress in periodic manner, ignoring stdin (no SSH terminal).
        /// </summary>
        public bool UploadRawToLvm(string node, int vmid, string localPath, string rootRemotePath, string lvName,ref long bytesUploaded, ref double millisecondsTodo)
        {
            // Holds the last byte count reported by the SCP Uploading event; it stays 0 if the
            // event never fires.
            long uploadedLocal = 0;
            string ControlAbort = null;
            bool uploadOk = false;
            double total = 0;

            GlobalFuntions.WriteLog($"[LVM] Try to upload RAW file {localPath} directly to {rootRemotePath}/{lvName}");

            try
            {
                // A single SCP session writes the whole file to the joined destination path.
                using (var scp = new ScpClient(host, port, username, password))
                {
                    scp.Connect(); // CONNESSIONE SCP DIRETTA (NO ShellStream!)
                    // Started just after Connect, so the time reported to the caller excludes
                    // connecting.
                    var sw = Stopwatch.StartNew();
                    var timerProgress = new Stopwatch();
                    try
                    {
                        // Build the absolute destination path from the storage root + lvName
                        var remotePath = rootRemotePath + "/" + lvName;

                        // Example: rootRemotePath /dev/pve and lvName vm-101-disk-0 give
                        // /dev/pve/vm-101-disk-0. The parts are joined as given, without quoting
                        // and without checking for a trailing slash.
                        GlobalFuntions.WriteLog("[LVM] Uploading RAW to " + remotePath);

                        using (var fileStream = new FileStream(localPath, FileMode.Open, FileAccess.Read))
                        {
                            long totalBytes = fileStream.Length;
                            timerProgress.Start();

                            // The handler is attached to this fresh ScpClient only, so it fires
                            // for this upload alone. Progress is sent as REVM in the UNZIP_VM
                            // phase at most about once a second, plus at exactly 100%.
                            scp.Uploading += (sender, e) =>
                            {
                                uploadedLocal = (long)e.Uploaded;
                                
                                // A zero size skips the progress report, but the abort check below
                                // still runs on every event.
                                if (e.Size > 0)
                                {
                                    double total_percent = 0;                                    
                                    total_percent = (double)uploadedLocal / (double)e.Size * 100.0;
                                    // Per non intasare il client con migliaia di messaggi:
                                    if (timerProgress.ElapsedMilliseconds > 1000 || total_percent == 100)
                                    {
                                        timerProgress.Restart();
                                        var jsonP = JSONManager.PrepareToSendProgress(Operation.REVM, node, vmid.ToString(), remotePath, (int)ProgressTime.UNZIP_VM, total_percent, uploadedLocal, e.Size);
                                        if (jsonP != null)
                                        {
                                            PipeManager.SendLineToClient(jsonP);
                                        }
                                    }
                                }

                                // Abort check
                                ControlAbort = GlobalFuntions.ControlIfAbortedByUser(Operation.REVM);
                                // On abort the local stream is closed so the upload stops reading
                                // from it; an exception that follows is logged by the catch below.
                                if (ControlAbort != null)
                                {
                                    GlobalFuntions.WriteLog("[LVM] UploadRawToLvm aborted by user");
                                    try
                                    {
                                        fileStream.Close();
                                    }
                                    catch { }
                                }
                            };

                            scp.Upload(fileStream, remotePath);

                            // Success means the last reported count equals the local file length,
                            // for example 10737418240 of 10737418240. An empty file counts as
                            // uploaded because both values are 0.
                            uploadOk = (uploadedLocal == totalBytes);
                            if (!uploadOk)
                            {
                                GlobalFuntions.WriteError(((int)ReturnCodes.OP_ERROR).ToString(), $"[LVM] Upload truncated: local={totalBytes}, uploaded={uploadedLocal}");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        GlobalFuntions.WriteError(((int)ReturnCodes.OP_ERROR).ToString(), "[LVM] UploadRawToLvm EX: " + ex.Message);
                        uploadOk = false;
                    }

                    scp.Disconnect();

                    sw.Stop();
                    total = sw.ElapsedMilliseconds;
                }
            }
            catch (Exception ex)
            {
                GlobalFuntions.WriteError(((int)ReturnCodes.OP_ERROR).ToString(), "[LVM] UploadRawToLvm (outer) EX: " + ex.Message);
                uploadOk = false;
                
            }
            // Both outputs are set on every path, after the session has been closed.
            bytesUploaded = uploadedLocal;
            millisecondsTodo = total;
            return uploadOk;
        }

        /// <summary>
        /// New stream raw :
        /// Restores a RAW image into an LVM logical volume by streaming data over an SSH shell.        
        /// </summary>
        public bool StreamRawToLvm(string node, int vmid, string localPath, string volumeGroup, string lvName, ref long bytesUploaded, ref double millisecondsTodo)
        {
            // False unless all input was sent with no abort and no error line was flagged by the
            // reader task before its wait ends.
            bool result = false;
            string aborted = null;
            try
            {
                using (var client = new SshClient(host, port, username, password))
                {
                    client.Connect();

                    // The volume path is quoted as one argument, so a group or volume name
                    // holding spaces or quotes reaches cat unchanged. The command runs without a
                    // terminal and the data is written to its input, so the image's bytes reach
                    // cat unchanged.
                    string cmd = $"cat > {ShellQuote("/dev/" + volumeGroup + "/" + lvName)}";
                    using (var command = client.CreateCommand(cmd))
                    {
                        GlobalFuntions.WriteLog("[LVM] Starting streamed restore with: " + cmd);
                        var asyncResult = command.BeginExecute();
                        // The input stream is created after BeginExecute, the order SSH.NET needs
                        // for a running command; bytes written to it become cat's standard input.
                        var input = command.CreateInputStream();
                        var errors = new StreamReader(command.ExtendedOutputStream);

                        // Task per leggere lo stdout/stderr remoto e scrivere log
                        bool hadError = false;
                        // Reads stderr lines while the command runs and sets hadError on matching
                        // lines. hadError is written by this task and read by the main thread
                        // after the bounded wait below.
                        var readTask = Task.Run(() =>
                        {
                            try
                            {
                                while (!asyncResult.IsCompleted)
                                {
                                    string? line = null;
                                    try
                                    {
                                        line = errors.ReadLine();
                                    }
                                    catch { }

                                    if (line != null)
                                    {
                                        line = line.Trim();
                                        if (!string.IsNullOrEmpty(line))
                                        {
                                            // Any remote line holding "error" counts as a failure,
                                            // including a line that only names a file containing
                                            // that word.
                                            if (line.IndexOf("No space left", StringComparison.OrdinalIgnoreCase) >= 0 ||  line.IndexOf("error", StringComparison.OrdinalIgnoreCase) >= 0)
                                            {
                                                GlobalFuntions.WriteError(((int)ReturnCodes.OP_ERROR).ToString(), "[LVM] Error during streamed restore: " + line);
                                                hadError = true;
                                            }
                                        }
                                    }
                                }
                            }                           
                            catch (Exception ex)
                            {
                                GlobalFuntions.WriteError(((int)ReturnCodes.OP_ERROR).ToString(), "[LVM] Error reading shell output: " + ex.Message);
                            }
                        });

                        var sw = Stopwatch.StartNew();
                        // Reset before the copy. It counts bytes handed to the input stream, not
                        // bytes cat has written to the volume.
                        bytesUploaded = 0;

                        using (var fs = new FileStream(localPath, FileMode.Open, FileAccess.Read))
                        {
                            long totalBytes = fs.Length;
                            byte[] buffer = new byte[4 * 1024 * 1024]; // 4 MB
                            int read;
                            Stopwatch TimeToSendProgress = Stopwatch.StartNew();

                            while ((read = fs.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                input.Write(buffer, 0, read);
                                bytesUploaded = bytesUploaded + read;

                                // progresso calcolato sui byte inviati (approssimazione: non abbiamo il dd)
                                if (TimeToSendProgress.ElapsedMilliseconds > 1000 || bytesUploaded == totalBytes)
                                {
                                    // Example: after 128 chunks of 4 MiB, 536870912 of 2147483648
                                    // bytes, 25% is sent. The equality test also forces a report
                                    // on the last chunk.
                                    double pct = totalBytes > 0 ? (bytesUploaded * 100.0 / totalBytes) : 0.0;
                                    var jsonP = JSONManager.PrepareToSendProgress(Operation.REVM, node, vmid.ToString(), "/dev/" + volumeGroup + "/" + lvName, (int)ProgressTime.UNZIP_VM, pct, bytesUploaded, totalBytes);
                                    if (jsonP != null)
                                    {
                                        PipeManager.SendLineToClient(jsonP);
                                    }
                                     
                                    TimeToSendProgress.Restart();
                                }

                                // On abort the loop stops, and disposing the input right after it
                                // ends cat's input, the same as on normal completion.
                                aborted = GlobalFuntions.ControlIfAbortedByUser(Operation.REVM);
                                if (aborted != null)
                                {
                                    GlobalFuntions.WriteLog("[LVM] Restore aborted by user");
                                    break;
                                }
                            }

                            // segnaliamo la fine al comando remoto
                            input.Dispose();
                        }
                        
                        // Waits half a second so cat can write the remaining input before the
                        // timer stops and the reader is given its last two seconds.
                        Thread.Sleep(500); // no for fill the buffer

                        sw.Stop();
                        millisecondsTodo = sw.ElapsedMilliseconds;
                         
                        // The reader loop runs until the command ends, so this wait is
                        // bounded at two seconds and the task may still be running when the result
                        // is decided.
                        readTask.Wait(2000);

                        // Abort is checked first, so an aborted restore reports false whatever the
                        // reader saw.
                        if (aborted != null)
                        {
                            result = false;
                        }
                        else if (hadError)
                        {
                            result = false;
                        }
                        else
                        {                           
                            GlobalFuntions.WriteLog($"[LVM] Streamed restore completed in {millisecondsTodo} ms, bytes={bytesUploaded}");
                            result = true;
                        }
                    }

                    client.Disconnect();
                }
            }
            catch (Exception ex)
            {
                GlobalFuntions.WriteError(((int)ReturnCodes.OP_ERROR).ToString(), "[LVM] Error during streamed LVM restore EX: " + ex.Message);
                result = false;
            }

            return result;
        }


        /// <summary>
        /// Upload a file via SCP sending progress each second
        /// /// </summary>
        /// <param name="localPath"></param>
        /// <param name="remotePath"></param>
        /// <returns> True in case of success</returns>
        public bool UploadFile(string node, int vmid, string localPath, string remotePath,string PathToCreate, ref long ByteUploaded, ref double millisecondsTodo)
        {
            // Success is decided only by comparing the remote file size with the local length
            // after the transfer, whatever happened during it.
            bool result;
            Stopwatch timerProgress;
            long totalBytes;
            bool PathCreated = false;
            bool UploadResult = false;
            string ControlAbort = null;
            long fileSize = 0;
            long uploadedBytes = 0;
            GlobalFuntions.WriteLog("Try to upload file " + localPath + " to " + remotePath);         
            try
            {
                using (var scp = new ScpClient(host, port, username, password))
                {
                    // A directory is created first only when PathToCreate is given, over MakeDir's
                    // own connection. A false from MakeDir skips the upload and logs an error.
                    if (PathToCreate != null)
                    {                        
                        PathCreated = MakeDir(PathToCreate);
                    }
                    else
                    {
                        PathCreated = true;                       
                    }
                    if (PathCreated)
                    {
                        Stopwatch optTimer = new Stopwatch();
                        timerProgress = new Stopwatch();                        
                        optTimer.Start();                        
                        // optTimer was started before Connect, so millisecondsTodo includes
                        // connecting but not the size check that follows.
                        scp.Connect();

                        try
                        {
                            GlobalFuntions.WriteLog("Uploading file " + localPath + " to " + remotePath);
                            using (var fileStream = new FileStream(localPath, FileMode.Open))
                            {
                                fileSize = fileStream.Length;
                                totalBytes = 0;
                                timerProgress.Start();

                                // Progress goes out as REVM in the UPLOAD_VM phase. Reset followed
                                // by Start restarts the one-second interval.
                                scp.Uploading += (sender, e) =>
                                {
                                    uploadedBytes = (long)e.Uploaded;
                                    totalBytes = (long)e.Size;

                                    if (totalBytes > 0)
                                    {
                                        double percent = (double)uploadedBytes / (double)totalBytes * 100;

                                        if (timerProgress.ElapsedMilliseconds > 1000 || percent == 100)
                                        {
                                            timerProgress.Reset();
                                            // Invia il progresso in formato JSON
                                            var jsonP = JSONManager.PrepareToSendProgress(Operation.REVM,node,vmid.ToString(),remotePath,(int)ProgressTime.UPLOAD_VM,percent,uploadedBytes,totalBytes);
                                            if (jsonP != null)
                                            {
                                                PipeManager.SendLineToClient(jsonP);
                                            }
                                            timerProgress.Start();
                                        }                                            
                                    }

                                    // Checked on every event. On abort the local stream is closed,
                                    // and an exception that follows is not logged.
                                    ControlAbort = GlobalFuntions.ControlIfAbortedByUser(Operation.REVM);
                                    if (ControlAbort != null)
                                    {
                                        fileStream.Close();
                                    }
                                };

                                scp.Upload(fileStream, remotePath);
                            }
                            
                        }
                        catch (Exception ex)
                        {
                            if (ControlAbort == null)
                            {                                
                                GlobalFuntions.WriteError(((int)ReturnCodes.OP_ERROR).ToString(), $"Upload file {localPath} to {remotePath} EX : {ex.Message}");
                            }
                                
                            UploadResult = false;
                        }
                        timerProgress.Stop();
                        scp.Disconnect();
                        // First set to the last event count, then replaced below by the remote
                        // size when stat succeeds.
                        ByteUploaded = uploadedBytes;
                        millisecondsTodo = optTimer.ElapsedMilliseconds;
                        optTimer.Stop();

                        // CHECK SIZE ON REMOTE SIDE
                        var remoteSize = GetRemoteFileSize(node, remotePath);
                        // A missing file or a size of 0 counts as failure, and the remote path is
                        // removed.
                        if (remoteSize <= 0)
                        {
                            GlobalFuntions.WriteError(((int)ReturnCodes.OP_ERROR).ToString(), $"Upload file {localPath} to {remotePath}: cannot get remote size");
                            TryDeleteRemoteFile(node,remotePath);
                            UploadResult = false;
                        }
                        else
                        {
                            ByteUploaded = remoteSize;  // riflette ciò che rimane realmente sul server
                            // Example: local 1073741824 and remote 536870912 fail, the partial
                            // file is deleted, and ByteUploaded reports 536870912.
                            UploadResult = (remoteSize == fileSize);
                            if (!UploadResult)
                            {
                                GlobalFuntions.WriteError(((int)ReturnCodes.OP_ERROR).ToString(), $"Upload not completed (possible no space on disk): local={fileSize} bytes, remote={remoteSize} bytes for {remotePath}");

                                TryDeleteRemoteFile(node,remotePath); // rimuove file parziale
                            }
                        }
                         
                    }
                    else
                    {
                        GlobalFuntions.WriteError(((int)ReturnCodes.OP_ERROR).ToString(), "Upload file : error creating directory " + PathToCreate + " )");
                        UploadResult = false;

                    }
                    
                    result = UploadResult;
                }
            }
            catch (Exception e)
            {
                GlobalFuntions.WriteError(((int)ReturnCodes.OP_ERROR).ToString(), $"Upload file {localPath} to {remotePath} EX : {e.Message}");
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Connects to a Proxmox node via SSH and restores a ZFS dataset
        /// from a zfs send stream file already present on the node, sending progress.
        /// The stream file is removed from the node at the end.
        /// </summary>
        /// <param name="remoteZfsFilePath">Path of the zfs send stream file on the remote node.</param>
        /// <param name="zfsDataset">Full name of the ZFS dataset on the remote node
        /// (e.g. "rpool/data/vm-301-disk-0").</param>
        /// <param name="zfsFileSizeBytes">Size of the stream file, used for the progress.</param>
        /// <returns>True if success</returns>
        public bool ZfsReceiveFromFile(string node, int vmid, string remoteZfsFilePath, string zfsDataset, long zfsFileSizeBytes)
        {
            // dd feeds the stream file into zfs receive on the node itself, so no data crosses the
            // SSH link. Progress comes from dd's byte lines on stderr, measured against
            // zfsFileSizeBytes.
            bool result = false;

            try
            {
                using (var client = new SshClient(host, port, username, password))
                {
                    client.Connect();

                    // dd legge remoteZfsFilePath e lo passa a zfs receive, stampando progresso su stderr
                    string cmdText = $"dd if={ShellQuote(remoteZfsFilePath)} bs=1M status=progress | zfs receive -F {ShellQuote(zfsDataset)}";

                    // -F forces the receive onto an existing dataset of that name. Both the file
                    // path and the dataset are quoted as single arguments.
                    GlobalFuntions.WriteLog("[ZFS] Starting receive with dd: " + cmdText);

                    var cmd = client.CreateCommand(cmdText);
                    cmd.CommandTimeout = TimeSpan.FromHours(1);

                    var asyncResult = cmd.BeginExecute();

                    bool hasError = false;
                    using (var errStream = cmd.ExtendedOutputStream)
                    using (var errReader = new StreamReader(errStream))
                    {
                        // stopwatch per inviare progress ogni secondo
                        var sw = Stopwatch.StartNew();

                        // Runs until the command ends and stderr is drained. A null line means
                        // nothing is available yet, so the loop waits 100 ms.
                        while (!asyncResult.IsCompleted || !errReader.EndOfStream)
                        {
                            string? line = errReader.ReadLine();
                            if (line == null)
                            {
                                Thread.Sleep(100);
                                continue;
                            }

                            line = line.Trim();
                            if (string.IsNullOrEmpty(line)) continue;

                            // Ricerca per bytes trasferiti
                            var m = Regex.Match(line, @"^(\d+)\s+bytes");
                            // Example: '536870912 bytes (537 MB, 512 MiB) copied, 3 s, 179 MB/s'
                            // with a 1073741824-byte file gives 50%. With zfsFileSizeBytes 0 or
                            // less, no progress is sent.
                            if (m.Success &&
                                long.TryParse(m.Groups[1].Value, out long copied) &&
                                zfsFileSizeBytes > 0)
                            {
                                double percent = (double)copied / zfsFileSizeBytes * 100.0;
                                if (percent > 100) percent = 100;

                                // Sent at most about once a second, plus at 100%, as REVM in the
                                // UNZIP_VM phase, naming the stream file.
                                if (sw.ElapsedMilliseconds > 1000 || percent == 100)
                                {
                                    var jsonP = JSONManager.PrepareToSendProgress(Operation.REVM,node,vmid.ToString(),remoteZfsFilePath,
                                        (int)ProgressTime.UNZIP_VM,percent,copied,zfsFileSizeBytes);
                                    if (jsonP != null)
                                    {
                                        PipeManager.SendLineToClient(jsonP);
                                    }
                                    sw.Restart();
                                }
                            }

                            // ERROR detect
                            // dd: /remoteZfsFilePath: no such file or directory
                            // cannot receive: failed to read from stream
                            if (line.Contains("dd:", StringComparison.OrdinalIgnoreCase))
                            {
                                // A dd line counts as an error only if it mentions a missing file
                                // or the word error; the loop stops reading at the first error.
                                if (line.Contains("No such file", StringComparison.OrdinalIgnoreCase) ||
                                    line.Contains("error", StringComparison.OrdinalIgnoreCase))
                                {
                                    GlobalFuntions.WriteError(((int)ReturnCodes.OP_ERROR).ToString(), $"Error during ZFS receive (dd): {line}");
                                    hasError = true;
                                    break;
                                }
                            }

                            // zfs receive failures are recognized by "cannot receive", or by a
                            // line containing both zfs and cannot.
                            if (line.Contains("cannot receive", StringComparison.OrdinalIgnoreCase) ||
                                (line.Contains("zfs", StringComparison.OrdinalIgnoreCase) &&
                                 line.Contains("cannot", StringComparison.OrdinalIgnoreCase)))
                            {
                                GlobalFuntions.WriteError(((int)ReturnCodes.OP_ERROR).ToString(), $"Error during ZFS receive (zfs receive): {line}");
                                hasError = true;
                                break;
                            }
                        }

                        // Still called after a break, so the command's end is collected before the
                        // result is decided.
                        cmd.EndExecute(asyncResult);

                        // A detected error line decides the result before the exit status does;
                        // otherwise a nonzero exit fails and stderr goes to the log.
                        if (hasError)
                        {
                            result = false;
                        }
                        else if (cmd.ExitStatus != 0)
                        {
                            GlobalFuntions.WriteError(((int)ReturnCodes.OP_ERROR).ToString(), $"ZFS receive command failed. ExitStatus={cmd.ExitStatus}, STDERR={cmd.Error}");
                            result = false;
                        }
                        else
                        {
                            result = true;
                        }
                    }

                    // cleanup sul remoto: rimuovi il file zvol.raw scompattato
                    client.RunCommand($"rm -f {ShellQuote(remoteZfsFilePath)}");

                    // By this point the rm -f above has removed the stream file whether the
                    // receive succeeded or failed; an exception earlier in the block skips both
                    // the removal and this disconnect.
                    client.Disconnect();
                }
            }
            catch (Exception ex)
            {
                GlobalFuntions.WriteError(((int)ReturnCodes.OP_ERROR).ToString(), $"Error during ZFS receive EX: {ex.Message}");
                result = false;
            }

            return result;
        }
    }
}
