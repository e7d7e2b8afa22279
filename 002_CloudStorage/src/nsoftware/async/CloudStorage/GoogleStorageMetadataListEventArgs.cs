namespace nsoftware.async.CloudStorage {
	using System;

	///<summary> A GoogleStorageMetadataListEventArgs object is included with the @link{GoogleStorage.OnMetadataList} event. </summary>
	public class GoogleStorageMetadataListEventArgs : EventArgs {

		internal String Charset = null;

		/// <summary>
		/// Name of the metadata.
		/// </summary>
		/// <remarks>
		/// Name of the metadata.
		/// </remarks>
		public string Name
		{
			get {
				return _Name;
			}
		}
		/// <summary>
		/// Name and Value are plain strings that stay null if never assigned. Handlers cannot
		/// change them.
		/// </summary>
		internal string _Name = null;

		/// <summary>
		/// Value of the metadata.
		/// </summary>
		/// <remarks>
		/// Value of the metadata.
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
