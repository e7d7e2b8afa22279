namespace nsoftware.async.CloudStorage {
	using System;

	///<summary> A GoogleStorageErrorEventArgs object is included with the @link{GoogleStorage.OnError} event. </summary>
	public class GoogleStorageErrorEventArgs : EventArgs {

		internal String Charset = null;

		/// <summary>
		/// A code indicating the error that occurred.
		/// </summary>
		public int ErrorCode
		{
			get {
				return _ErrorCode;
			}
		}
		/// <summary>
		/// Defaults to 0 when not assigned, so a zero code cannot be told apart from an unset one
		/// here.
		/// </summary>
		internal int _ErrorCode = 0;

		/// <summary>
		/// A description of the error that occurred.
		/// </summary>
		/// <remarks>
		/// A description of the error that occurred.
		/// </remarks>
		public string Description
		{
			get {
				return _Description;
			}
		}
		internal string _Description = null;
	}
}
