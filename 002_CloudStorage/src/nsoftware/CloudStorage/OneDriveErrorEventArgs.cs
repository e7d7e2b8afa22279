/*
 * Gives a handler an error code and its description. Both are read-only outside this assembly.
 */
using System;

namespace nsoftware.CloudStorage {
	public class OneDriveErrorEventArgs : System.EventArgs {
		public int			ErrorCode		{ get { return _ErrorCode; } }
		public String		Description		{ get { return _Description; } }

		internal String Charset = null;
		internal int _ErrorCode;
		internal String _Description;


		public OneDriveErrorEventArgs() {}
	}
}
