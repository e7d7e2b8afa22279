/*
 * Records one program run's progress and outcome as an INI-format file through IniFile, recreating
 * the file empty on construction. The constructor seeds a Status section with version, OS, start
 * time, counters and the result. Later calls add numbered log lines, errors and warnings to their
 * own sections and refresh Status keys such as Result, Progress and LastWrite after each change.
 * The log-line and error counters are re-read from the file before each increment, while the
 * warning counter lives only in the instance. SetSuccess, WriteAbortedByUser and SetEnd close a
 * run by writing End and the status "F".
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Reflection;
using System.Diagnostics;

namespace RalraVel;

public class Log
{
    /// <summary>
    /// String codes that callers can use as operation or status tags; FINISH equals the "F" that
    /// SetEnd writes as the final Status.
    /// </summary>
    public class LogStatus
    {
        internal const string LOGIN = "LOGIN";
        internal const string CREATE_SNAPSHOT = "CS";
        internal const string DELETE_SNAPSHOT = "DS";
        internal const string DOWNLOAD = "D";
        internal const string UPLOAD = "U";
        internal const string VM_START = "VMON";
        internal const string VM_STOP = "VMOFF";
        internal const string VM_CREATE = "CRMV";
        internal const string VM_REGISTER = "REMV";
        internal const string LIST = "L";
        internal const string DS_LISTF = "DSLF";
        internal const string FINISH = "F";
        internal const string VM_CLONE = "CLVM";
        internal const string VM_RECONFIG = "CFMV";
        internal const string DS_COPFI = "CPDSF";
        internal const string DS_MOVF = "MOVDSF";
        internal const string DS_DELF = "DELDSF";
        internal const string DS_LISTFO = "DSLSFO"; // List Datastore Folder
        internal const string DS_SERFI = "DSSRFI"; // Datastore Search File
    }

    /// <summary>
    /// Static, so every Log instance shares this one lock, and writes to different files still
    /// serialize with one another.
    /// </summary>
    private static readonly object _logLock = new object();
    /// <summary>
    /// Each thread sees its own value, which starts as null; the Operation getter turns null into
    /// "".
    /// </summary>
    [ThreadStatic]
    static string _OperationTS;
    ProgramResult _Result;
    string _fileName;

    int _NumError;
    int _NumLogLine;
    int _NumWarning;

    IniFile _logfile;

    public enum ProgramResult
    {
        Running = 0,
        Unknown = 1,
        Success = 2,
        Failure = 3,
        Aborted = 4,
        WithWarnings = 5,
    }

    public ProgramResult GetResult
    {
        get { return _Result; }
    }

    public string GetFileName { get { return _fileName; } }

    public string Operation
    {
        get { return _OperationTS ?? ""; }
        set { _OperationTS = value; }
    }

    /// <summary>
    /// An empty path falls back to the application base folder, and a folder path gets RalraVel.log
    /// inside it. Any existing file at the final path is deleted, so each Log begins a fresh file.
    /// </summary>
    public Log(string path)
    {
        if (String.IsNullOrEmpty(path))
        {
            path = AppContext.BaseDirectory;
        }
        // A folder (the default, or a "filelog" folder) gets the log file inside it.
        if (Directory.Exists(path))
        {
            path = Path.Combine(path, "RalraVel.log");
        }
        string? appversion = null;
        string? asspath = Assembly.GetExecutingAssembly()!.Location;
        if (String.IsNullOrEmpty(asspath))
        {
            asspath = Environment.ProcessPath;
            if (String.IsNullOrEmpty(asspath))
            {
                asspath = Process.GetCurrentProcess()!.MainModule?.FileName!;
            }
        }
        if (String.IsNullOrEmpty(asspath))
        {
            appversion ??= "1.0.0.0";
        }
        else
        {
            appversion = FileVersionInfo.GetVersionInfo(asspath)!.FileVersion!;
        }
        _fileName = path;
        if (File.Exists(_fileName))
        {
            File.Delete(_fileName);
        }
        _logfile = new IniFile(_fileName, true);
        _NumError = 0;
        _NumLogLine = 0;
        _NumWarning = 0;
        _Result = ProgramResult.Running;
        WriteStatusInfo("AppVersion", appversion);
        WriteStatusInfo("OSVersion", GlobalConstants.OSVersion);
        WriteStatusInfo("Start", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
        WriteStatusInfo("Errors", _NumError.ToString());
        WriteStatusInfo("Warnings", _NumWarning.ToString());
        WriteStatusInfo("Architecture", "x32");
        // This stores Result=Running in the file, so a reader sees a run in progress from the
        // start.
        SetResult(_Result);
    }

    #region Stato e informazioni

    public void WriteLog(String msg)
    {
        lock (_logLock)
        {
            int actMax = 0;
            Int32.TryParse(_logfile.IniReadValue("Log", "Righe", ""), out actMax);
            _NumLogLine = actMax;
            _NumLogLine++;
            _logfile.IniWriteValue("Log", "Righe", _NumLogLine.ToString());
            _logfile.IniWriteValue("Log", _NumLogLine.ToString() + "_" + Operation + "_" + DateTime.Now.ToString("HHmmss"), msg);
        }
        // SetLastWrite sits outside the lock because WriteInfo takes the lock on its own.
        SetLastWrite();
    } // WriteLog

    public void WriteError(String idErr, String msgErr)
    {
        // Failure is not replaced by later warnings, but a later SetSuccess or SetRunnng
        // overwrites it.
        _Result = ProgramResult.Failure;
        SetResult(_Result);
        lock (_logLock)
        {
            _NumError = 0;
            // The count is read from Status/Errors, which the constructor set to 0. Each error is
            // then stored under its number as "idErr|msgErr".
            Int32.TryParse(_logfile.IniReadValue("Status", "Errors", ""), out _NumError);
            _NumError++;
            // WriteStatusInfo locks _logLock again inside this lock. This works because Monitor
            // locks are reentrant for the same thread.
            WriteStatusInfo("Errors", _NumError.ToString());
            _logfile.IniWriteValue("Errors", _NumError.ToString(), idErr + "|" + msgErr);
        }
        SetLastWrite();
    } // WriteError

    public void WriteAbortedByUser()
    {
        _Result = ProgramResult.Aborted;
        WriteLog("Operation aborted by user");
        SetResult(_Result);
        SetLastWrite();
        SetEnd();
    }

    public void WriteWarning(String msgWarning)
    {
        // A warning sets WithWarnings unless a failure is already recorded, which it does not
        // replace.
        if (_Result != ProgramResult.Failure)
        {
            _Result = ProgramResult.WithWarnings;
            SetResult(_Result);
        }
        lock (_logLock)
        {
            // Unlike errors and log lines, this counter is not reloaded from the file.
            _NumWarning++;
            WriteStatusInfo("Warnings", _NumWarning.ToString());
            _logfile.IniWriteValue("Warnings", _NumWarning.ToString(), msgWarning);
        }
        SetLastWrite();
    } // WriteWarning

    public void WriteInfo(String section, String Key, String msg)
    {
        lock (_logLock)
        {
            _logfile.IniWriteValue(section, Key, msg);
        }
    }

    /// <summary>
    /// A missing key and an empty value both return ValDefault.
    /// </summary>
    public String ReadInfo(String section, String Key, String ValDefault = "")
    {
        String s;
        lock (_logLock)
        {
            s = _logfile.IniReadValue(section, Key, "");
        }
        if (s == "") s = ValDefault;
        return s;
    }

    public int ReadInfo(String section, String Key, int ValDefault = -1)
    {
        int k;
        try
        {
            String s;
            lock (_logLock)
            {
                s = _logfile.IniReadValue(section, Key, "");
            }
            // Convert.ToInt32 throws on "" or on non-numeric text, so a missing key also ends in
            // ValDefault.
            k = Convert.ToInt32(s);
        }
        catch
        {
            k = ValDefault;
        }
        return k;
    }

    public void WriteStatusInfo(String Key, String msg)
    {
        WriteInfo("Status", Key, msg);
        SetLastWrite();
    } // WriteStatusInfo

    public void SetLastWrite()
    {
        WriteInfo("Status", "LastWrite", DateTime.UtcNow.ToString("yyyyMMddHHmmss"));
    }

    /// <summary>
    /// For example, SetStatus("D", "disk.vmdk") stores "D|disk.vmdk". It also resets Progress to
    /// "0".
    /// </summary>
    public void SetStatus(String status, String info = "")
    {
        String s = status;
        if (info != "") s = s + "|" + info;
        WriteInfo("Status", "Status", s);
        SetProgress(0, "");
        SetLastWrite();
    }

    private void SetResult(ProgramResult result)
    {
        _Result = result;
        WriteInfo("Status", "Result", result.ToString());
        SetLastWrite();
    }

    /// <summary>
    /// For example, SetProgress(40, "copy") stores "40|copy", and SetProgress(40) stores "40".
    /// </summary>
    public void SetProgress(int progress, String info = "")
    {
        String s = progress.ToString();
        if (info != "") s = s + "|" + info;
        WriteInfo("Status", "Progress", s);
        SetLastWrite();
    }

    public void SetSuccess()
    {
        SetResult(ProgramResult.Success);
        SetLastWrite();
        SetEnd();
    }

    public void SetRunnng()
    {
        SetResult(ProgramResult.Running);
        SetLastWrite();
    }

    /// <summary>
    /// This overwrites Status/Status with "F", replacing whatever SetStatus last wrote.
    /// </summary>
    public void SetEnd()
    {
        WriteStatusInfo("End", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
        WriteStatusInfo("Status", "F");
    }

    public void WriteFileDownloadStat(int numfile, double TotMillisec, Int64 ByteTransfered, string filename)
    {
        // Convert.ToInt32 rounds to the nearest whole second, with halves going to even. So 1500
        // ms becomes 2 s, while 499 ms becomes 0 s and nothing is written.
        int TotSec = Convert.ToInt32(TotMillisec / (double)1000);
        if (TotSec > 0)
        {

            try
            {
                // Despite the names, ByteSec, KBSec, MBSec and GBSec hold total sizes in each
                // unit, each truncated by integer division. For example, 3,221,225,472 bytes gives
                // 3,145,728 KB, 3072 MB and 3 GB.
                Int64 ByteSec = ByteTransfered;
                Int64 KBSec = 0L;
                if (ByteSec > 1024L)
                {
                    KBSec = ByteSec / 1024L;
                }
                Int64 MBSec = 0L;
                if (KBSec > 1024L)
                {
                    MBSec = KBSec / 1024L;
                }
                double KBspeed = 0.0;
                double MBspeed = 0.0;
                if (KBSec > 0L)
                {
                    // Both operands are integers, so the speed is truncated before it is stored as
                    // a double. For example, 3072 MB over 10 s gives 307, written as "307.00
                    // MB/s".
                    KBspeed = KBSec / TotSec;
                }
                if (MBSec > 0L)
                {
                    MBspeed = MBSec / TotSec;
                }
                // For example, 3725 s splits into 1 h, 2 m, 5 s.
                int sec = (int)(TotSec % 60);
                int min = (int)((TotSec / 60) % 60);
                int hour = (int)((TotSec / 60) / 60);
                string stime = hour.ToString() + " h," + min.ToString() + " m, " + sec.ToString() + " s";
                Int64 GBSec = 0L;
                if (MBSec > 1024L)
                {
                    GBSec = (long)(MBSec / 1024L);
                }
                WriteInfo("Statistics", "File" + numfile.ToString(), filename);
                // The largest unit that is nonzero is chosen for Size. Speed is given in MB/s
                // whenever the total is at least 1 MB, and in KB/s otherwise.
                if (GBSec > 0)
                {
                    WriteInfo("Statistics", "Size" + numfile.ToString(), GBSec.ToString("0.00") + " GB");
                    WriteInfo("Statistics", "Speed" + numfile.ToString(), MBspeed.ToString("0.00") + " MB/s");
                }
                else if (MBSec > 0)
                {
                    WriteInfo("Statistics", "Size" + numfile.ToString(), MBSec.ToString("0.00") + " MB");
                    WriteInfo("Statistics", "Speed" + numfile.ToString(), MBspeed.ToString("0.00") + " MB/s");
                }
                else
                {
                    if (KBSec > 0)
                    {
                        WriteInfo("Statistics", "Size" + numfile.ToString(), KBSec.ToString("0.00") + " KB");
                    }
                    else
                    {
                        // Only totals of 1024 bytes or less reach this branch, since anything
                        // larger has a nonzero KB value.
                        WriteInfo("Statistics", "Size" + numfile.ToString(), ByteSec.ToString("0") + " Byte");
                    }
                    WriteInfo("Statistics", "Speed" + numfile.ToString(), KBspeed.ToString("0.00") + " KB/s)");
                }
                WriteInfo("Statistics", "Time" + numfile.ToString(), stime);
            }
            catch { }
        }
    }

    #endregion

} // Log
