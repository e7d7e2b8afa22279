/*
 * Delivers one log entry to handlers as a numeric level, the message text and a log type string,
 * all read-only.
 */
namespace nsoftware.@async.CloudStorage {
  using System;

  public class OneDriveLogEventArgs : EventArgs {

    internal string Charset = null;
    internal int _LogLevel = 0;
    public int LogLevel {
      get {return _LogLevel;}
    }
    internal string _Message = null;
    public string Message {
      get {return _Message;}
    }
    internal string _LogType = null;
    public string LogType {
      get {return _LogType;}
    }
  }
}
