namespace nsoftware.async.CloudStorage {
	using System;

	///<summary> A GoogleStorageHeaderEventArgs object is included with the @link{GoogleStorage.OnHeader} event. </summary>
	public class GoogleStorageHeaderEventArgs : EventArgs {

		internal String Charset = null;

		/// <summary>
		/// An HTTP header field.
		/// </summary>
		/// <remarks>
		/// An HTTP header field.
		/// </remarks>
		public string Field
		{
			get {
				return _Field;
			}
		}
		/// <summary>
		/// Field and Value are separate read-only strings. Both are null unless set inside this
		/// assembly.
		/// </summary>
		internal string _Field = null;

		/// <summary>
		/// The value of the HTTP header field.
		/// </summary>
		/// <remarks>
		/// The value of the HTTP header field.
		/// </remarks>
		public string Value
		{
			get {
				return _Value;
			}
		}
		internal string _Value = null;
	}
}
