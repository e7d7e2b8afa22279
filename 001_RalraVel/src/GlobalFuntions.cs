using System;
using System.IO;

namespace RalraVel
{
    /// <summary>
    /// Entry points the jobs use to write the run's log (GlobalVars.log) and to check for a user
    /// abort. Nothing is written before the log exists; with Debug on, log lines also go to the
    /// console.
    /// </summary>
    internal static class GlobalFuntions
    {
        static int _abortWritten;

        public static void WriteLog(string msg)
        {
            if (GlobalVars.Debug) Console.WriteLine(msg);
            GlobalVars.log?.WriteLog(msg);
        }

        public static void WriteError(string code, string msg)
        {
            if (GlobalVars.Debug) Console.WriteLine("ERROR " + code + ": " + msg);
            GlobalVars.log?.WriteError(code, msg);
        }

        public static void WriteWarning(string msg)
        {
            if (GlobalVars.Debug) Console.WriteLine("WARNING: " + msg);
            GlobalVars.log?.WriteWarning(msg);
        }

        public static void WriteStatusInfo(string key, string value)
        {
            GlobalVars.log?.WriteStatusInfo(key, value);
        }

        public static void WriteInfo(string section, string key, string value)
        {
            GlobalVars.log?.WriteInfo(section, key, value);
        }

        public static int ReadInfo(string section, string key, int valDefault)
        {
            return GlobalVars.log == null ? valDefault : GlobalVars.log.ReadInfo(section, key, valDefault);
        }

        public static void WriteFileDownloadStat(int numfile, double totMillisec, long byteTransfered, string filename)
        {
            GlobalVars.log?.WriteFileDownloadStat(numfile, totMillisec, byteTransfered, filename);
        }

        public static void SetStatus(string status, string info)
        {
            GlobalVars.log?.SetStatus(status, info);
        }

        /// <summary>
        /// Tags the calling thread's log lines with the operation.
        /// </summary>
        public static void SetLogOperation(string operation)
        {
            if (GlobalVars.log != null) GlobalVars.log.Operation = operation;
        }

        /// <summary>
        /// The log's result as a number; 0 (Running) means nothing went wrong.
        /// </summary>
        public static int GetLogResult
        {
            get { return GlobalVars.log == null ? 0 : (int)GlobalVars.log.GetResult; }
        }

        public static void SetlogSuccess()
        {
            GlobalVars.log?.SetSuccess();
        }

        /// <summary>
        /// Null while no abort is pending; otherwise the aborted reply for operation. The abort is
        /// written to the log once per abort.
        /// </summary>
        public static string ControlIfAbortedByUser(string operation)
        {
            if (!GlobalVars.aborted)
            {
                _abortWritten = 0;
                return null;
            }
            if (System.Threading.Interlocked.Exchange(ref _abortWritten, 1) == 0)
            {
                GlobalVars.log?.WriteAbortedByUser();
            }
            return JSONManager.PrepareAbortedByUser(operation);
        }

        /// <summary>
        /// Creates and deletes a file in path; ErrorCodes.NoError when that works, else
        /// ErrorCodes.WRITEDESTPAHT.
        /// </summary>
        public static int TryToWritePath(string path)
        {
            try
            {
                string probe = Path.Combine(path, Guid.NewGuid().ToString("N") + ".tmp");
                File.WriteAllText(probe, "");
                File.Delete(probe);
                return ErrorCodes.NoError;
            }
            catch (Exception ex)
            {
                WriteError(ErrorCodes.WRITEDESTPAHT.ToString(), "Cannot write to " + path + " EX: " + ex.Message);
                return ErrorCodes.WRITEDESTPAHT;
            }
        }

        /// <summary>
        /// The ZFS parent dataset ("pool", e.g. rpool/data) a restored disk goes into, and the
        /// disk's dataset: from PathToRestore when the client gives one, else from the disk's
        /// /dev/zvol/ path. On failure retVal holds the error reply with errorCode.
        /// </summary>
        public static bool TryGetZfsPoolAndDatasetFromDisk(VirtualMachieDisk disk, out string pool, out string dataset, int errorCode, string operation, out string retVal)
        {
            const string zvol = "/dev/zvol/";
            pool = null;
            dataset = null;
            retVal = null;
            string source = disk.path ?? "";
            if (source.StartsWith(zvol)) source = source.Substring(zvol.Length);
            source = source.Trim('/');
            int slash = source.LastIndexOf('/');
            if (!string.IsNullOrEmpty(disk.PathToRestore))
            {
                string target = disk.PathToRestore.StartsWith(zvol) ? disk.PathToRestore.Substring(zvol.Length) : disk.PathToRestore;
                pool = target.Trim('/');
                dataset = pool + "/" + source.Substring(slash + 1);
            }
            else if (slash > 0)
            {
                pool = source.Substring(0, slash);
                dataset = source;
            }
            if (string.IsNullOrEmpty(pool) || dataset.EndsWith("/"))
            {
                pool = null;
                dataset = null;
                string msg = "Cannot find the ZFS pool for disk " + disk.name + " (" + disk.path + ")";
                WriteError(errorCode.ToString(), msg);
                retVal = JSONManager.PrepareErrorToSend(operation, errorCode, msg);
                return false;
            }
            return true;
        }
    }
}
