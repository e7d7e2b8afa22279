/*
 * Reports transfer progress to handlers as direction, bytes transferred so far, total bytes and a
 * percent-done value, all read-only, with fields set internally.
 */
namespace nsoftware.CloudStorage {
    using System;


    public class CloudFilesProgressEventArgs : System.EventArgs {

		internal string Charset = null;

		internal int _Direction = 0;
		public int Direction {
			get { return _Direction; }
		}

		internal long _BytesTransferred = 0L;
		public long BytesTransferred {
			get { return _BytesTransferred; }
		}

		internal long _TotalBytes = 0L;
		public long TotalBytes {
			get { return _TotalBytes; }
		}

		internal int _PercentDone = 0;
		public int PercentDone {
			get { return _PercentDone; }
		}

    }
}
