/*
 * Carries one directory listing entry to event handlers: its name, whether it is a directory, its
 * size and its time, all read-only.
 */
namespace nsoftware.CloudStorage {
    using System;


    public class CloudFilesDirListEventArgs : System.EventArgs {

		internal string Charset = null;

		internal string _FileName = null;
		public string FileName {
			get { return _FileName; }
		}

		internal bool _IsDir = false;
		public bool IsDir {
			get { return _IsDir; }
		}

		internal long _FileSize = 0L;
		public long FileSize {
			get { return _FileSize; }
		}

		internal string _FileTime = null;
		public string FileTime {
			get { return _FileTime; }
		}

    }
}
