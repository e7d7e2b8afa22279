/*
 * Gives error handlers a read-only numeric error code together with its text description.
 */
namespace nsoftware.CloudStorage {
    using System;


    public class CloudFilesErrorEventArgs : System.EventArgs {

		internal string Charset = null;

		internal int _ErrorCode = 0;
		public int ErrorCode {
			get { return _ErrorCode; }
		}

		internal string _Description = null;
		public string Description {
			get { return _Description; }
		}

    }
}
