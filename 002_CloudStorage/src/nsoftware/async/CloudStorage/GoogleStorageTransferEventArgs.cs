namespace nsoftware.async.CloudStorage {
	using System;
	using global::CloudStorage;

	///<summary> A GoogleStorageTransferEventArgs object is included with the @link{GoogleStorage.OnTransfer} event. </summary>
	public class GoogleStorageTransferEventArgs : EventArgs {

		/// <summary>
		/// Charset is the encoding Text uses to turn TextB into a string. It starts null.
		/// </summary>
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
		internal long _BytesTransferred = 0L;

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
		/// PercentDone is set separately from BytesTransferred; nothing here derives one from the
		/// other.
		/// </summary>
		internal int _PercentDone = 0;

		/// <summary>
		/// The most recently transferred block of transparent data.
		/// </summary>
		/// <remarks>
		/// The most recently transferred block of transparent data.
		/// </remarks>
		public byte[] TextB {
			get {
				return _TextB;
			}
		}
		internal byte[] _TextB = null;

		/// <summary>
		/// The most recently transferred block of transparent data.
		/// </summary>
		/// <remarks>
		/// The most recently transferred block of transparent data.
		/// </remarks>
		public string Text {
			// Converted from TextB with Charset on every read, with no caching. TextB holds only
			// the latest block, not the whole transfer.
			get { // read-only string property
				return TextCodec.T(_TextB, Charset);
			}
		}
	}
}
