namespace nsoftware.async.CloudStorage {
	using System;

	///<summary> A GoogleStoragePrefixListEventArgs object is included with the @link{GoogleStorage.OnPrefixList} event. </summary>
	public class GoogleStoragePrefixListEventArgs : EventArgs {

		internal String Charset = null;

		/// <summary>
		/// The name of the bucket.
		/// </summary>
		/// <remarks>
		/// The name of the bucket.
		/// </remarks>
		public string BucketName
		{
			get {
				return _BucketName;
			}
		}
		/// <summary>
		/// BucketName and Prefix are read-only to handlers and null unless assigned within this
		/// assembly.
		/// </summary>
		internal string _BucketName = null;

		/// <summary>
		/// The prefix.
		/// </summary>
		/// <remarks>
		/// The prefix.
		/// </remarks>
		public string Prefix
		{
			get {
				return _Prefix;
			}
		}
		internal string _Prefix = null;
	}
}
