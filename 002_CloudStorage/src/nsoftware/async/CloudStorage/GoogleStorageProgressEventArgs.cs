namespace nsoftware.async.CloudStorage {
	using System;

	///<summary> A GoogleStorageProgressEventArgs object is included with the @link{GoogleStorage.OnProgress} event. </summary>
	public class GoogleStorageProgressEventArgs : EventArgs {

		internal String Charset = null;

		/// <summary>
		/// The direction of the data transfer.
		/// </summary>
		/// <remarks>
		/// The direction of the data transfer.
		/// </remarks>
		public int Direction
		{
			get {
				return _Direction;
			}
		}
		internal int _Direction = 0;

		/// <summary>
		/// The total number of bytes transferred in the data transfer.
		/// </summary>
		/// <remarks>
		/// The total number of bytes transferred in the data transfer.
		/// </remarks>
		public long BytesTransferred
		{
			get {
				return _BytesTransferred;
			}
		}
		/// <summary>
		/// Both byte counts are longs, so files over 2 GiB are covered. All three counters read 0
		/// until assigned.
		/// </summary>
		internal long _BytesTransferred = 0L;

		/// <summary>
		/// The size in bytes of the file being transferred.
		/// </summary>
		/// <remarks>
		/// The size in bytes of the file being transferred.
		/// </remarks>
		public long TotalBytes
		{
			get {
				return _TotalBytes;
			}
		}
		internal long _TotalBytes = 0L;

		/// <summary>
		/// The number of bytes transferred as a percentage of the file size.
		/// </summary>
		/// <remarks>
		/// The number of bytes transferred as a percentage of the file size.
		/// </remarks>
		public int PercentDone
		{
			get {
				return _PercentDone;
			}
		}
		/// <summary>
		/// Nothing here derives PercentDone from the byte counts or keeps it consistent with them.
		/// For example, 512 of 2048 bytes is 25 percent only if it is set that way.
		/// </summary>
		internal int _PercentDone = 0;
	}
}
