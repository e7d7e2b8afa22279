namespace nsoftware.async.CloudStorage {
	using System;

	///<summary> A GoogleStorageSSLStatusEventArgs object is included with the @link{GoogleStorage.OnSSLStatus} event. </summary>
	public class GoogleStorageSSLStatusEventArgs : EventArgs {

		internal String Charset = null;

		/// <summary>
		/// The status message.
		/// </summary>
		/// <remarks>
		/// The status message.
		/// </remarks>
		public string Message
		{
			get {
				return _Message;
			}
		}
		/// <summary>
		/// Message is null unless assigned, and handlers can only read it.
		/// </summary>
		internal string _Message = null;
	}
}
