/*
 * Gives a handler a transfer's direction, the bytes so far, the percentage and the chunk of data
 * as raw bytes or as text.
 */
using System;

namespace nsoftware.CloudStorage {
	public class OneDriveTransferEventArgs : System.EventArgs {
		public int			Direction		{ get { return _Direction; } }
		public long			BytesTransferred	{ get { return _BytesTransferred; } }
		public int			PercentDone		{ get { return _PercentDone; } }
		public byte[] TextB	{ get { return _TextB; } }
		/// <summary>
		/// This is recomputed on every read by passing TextB and Charset to TextDecoder.T. Nothing
		/// is stored.
		/// </summary>
		public String Text	{ get { return global::CloudStorage.TextDecoder.T(TextB, Charset); } }

		/// <summary>
		/// Text reads this value. It starts as null.
		/// </summary>
		internal String Charset = null;
		internal int _Direction;
		internal long _BytesTransferred;
		internal int _PercentDone;
		internal byte[] _TextB;


		public OneDriveTransferEventArgs() {}
	}
}
