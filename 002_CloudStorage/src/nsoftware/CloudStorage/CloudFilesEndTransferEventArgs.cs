/*
 * Reports the direction of a finished transfer to handlers as a read-only integer.
 */
namespace nsoftware.CloudStorage {
    using System;


    public class CloudFilesEndTransferEventArgs : System.EventArgs {

		internal string Charset = null;

		internal int _Direction = 0;
		public int Direction {
			get { return _Direction; }
		}

    }
}
