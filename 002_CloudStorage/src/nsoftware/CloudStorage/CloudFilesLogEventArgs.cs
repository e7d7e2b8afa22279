/*
 * Passes a log entry to handlers: an integer level, the message text and a log type string, each
 * exposed read-only.
 */
namespace nsoftware.CloudStorage {
    using System;


    public class CloudFilesLogEventArgs : System.EventArgs {

		internal string Charset = null;

		internal int _LogLevel = 0;
		public int LogLevel {
			get { return _LogLevel; }
		}

		internal string _Message = null;
		public string Message {
			get { return _Message; }
		}

		internal string _LogType = null;
		public string LogType {
			get { return _LogType; }
		}

    }
}
