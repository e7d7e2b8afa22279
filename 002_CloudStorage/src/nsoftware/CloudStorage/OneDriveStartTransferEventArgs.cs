/*
 * Passes the direction of a starting transfer to a handler as a read-only int.
 */
using System;

namespace nsoftware.CloudStorage {
	public class OneDriveStartTransferEventArgs : System.EventArgs {
		public int			Direction		{ get { return _Direction; } }

		internal String Charset = null;
		internal int _Direction;


		public OneDriveStartTransferEventArgs() {}
	}
}
