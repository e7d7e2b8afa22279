using System;

namespace nsoftware.CloudStorage {
	/// <summary>
	/// Reports transfer progress to a handler as a direction, byte counts and a percentage.
	/// </summary>
	public class OneDriveProgressEventArgs : System.EventArgs {
		public int			Direction		{ get { return _Direction; } }
		/// <summary>
		/// The byte counts are long, so sizes past int's limit of about 2.1 billion fit.
		/// PercentDone is held in its own field and is not computed here from these counts.
		/// </summary>
		public long			BytesTransferred	{ get { return _BytesTransferred; } }
		public long			TotalBytes		{ get { return _TotalBytes; } }
		public int			PercentDone		{ get { return _PercentDone; } }

		internal String Charset = null;
		internal int _Direction;
		internal long _BytesTransferred;
		internal long _TotalBytes;
		internal int _PercentDone;


		public OneDriveProgressEventArgs() {}
	}
}
