/*
 * Passes one status message to a handler as a read-only string.
 */
using System;

namespace nsoftware.CloudStorage {
	public class OneDriveSSLStatusEventArgs : System.EventArgs {
		public String		Message		{ get { return _Message; } }

		internal String Charset = null;
		internal String _Message;


		public OneDriveSSLStatusEventArgs() {}
	}
}
