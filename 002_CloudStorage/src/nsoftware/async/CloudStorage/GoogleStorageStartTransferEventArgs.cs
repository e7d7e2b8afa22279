namespace nsoftware.async.CloudStorage {
	using System;

	///<summary> A GoogleStorageStartTransferEventArgs object is included with the @link{GoogleStorage.OnStartTransfer} event. </summary>
	public class GoogleStorageStartTransferEventArgs : EventArgs {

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
		/// <summary>
		/// Direction is a raw int, and 0 is also its value when never assigned.
		/// </summary>
		internal int _Direction = 0;
	}
}
