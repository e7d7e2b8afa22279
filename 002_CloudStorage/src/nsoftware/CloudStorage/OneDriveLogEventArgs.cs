/*
 * Passes a log entry to a handler: an int level, the message text and a log type string. All are
 * read-only.
 */
using System;

namespace nsoftware.CloudStorage {
	public class OneDriveLogEventArgs : System.EventArgs {
		public int			LogLevel		{ get { return _LogLevel; } }
		public String		Message			{ get { return _Message; } }
		public String		LogType			{ get { return _LogType; } }

		internal String Charset = null;
		internal int _LogLevel;
		internal String _Message;
		internal String _LogType;


		public OneDriveLogEventArgs() {}
	}
}
