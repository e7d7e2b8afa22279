/*
 * Reports a piece of a transfer to handlers: direction, bytes so far, percent done, and the data
 * as raw bytes or as text.
 */
namespace nsoftware.CloudStorage {
    using System;


    public class CloudFilesTransferEventArgs : System.EventArgs {

		internal string Charset = null;

		internal int _Direction = 0;
		public int Direction {
			get { return _Direction; }
		}

		internal long _BytesTransferred = 0L;
		public long BytesTransferred {
			get { return _BytesTransferred; }
		}

		internal int _PercentDone = 0;
		public int PercentDone {
			get { return _PercentDone; }
		}

		internal byte[] _TextB = null;
		public byte[] TextB {
			get { return _TextB; }
		}

		/// <summary>
		/// Decoded afresh from TextB with Charset on each read.
		/// </summary>
		public string Text {
			get { return global::CloudStorage.TextDecoder.Decode(this.TextB, Charset); }
		}

    }
}
