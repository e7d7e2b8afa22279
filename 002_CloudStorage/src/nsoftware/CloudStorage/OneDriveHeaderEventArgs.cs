/*
 * Delivers one header to a handler as a field name and value pair. Both are read-only.
 */
using System;

namespace nsoftware.CloudStorage {
	public class OneDriveHeaderEventArgs : System.EventArgs {
		public String		Field		{ get { return _Field; } }
		public String		Value		{ get { return _Value; } }

		internal String Charset = null;
		internal String _Field;
		internal String _Value;


		public OneDriveHeaderEventArgs() {}
	}
}
