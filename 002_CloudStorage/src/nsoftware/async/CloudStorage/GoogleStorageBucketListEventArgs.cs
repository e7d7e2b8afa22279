namespace nsoftware.async.CloudStorage {
	using System;

	///<summary> A GoogleStorageBucketListEventArgs object is included with the @link{GoogleStorage.OnBucketList} event. </summary>
	public class GoogleStorageBucketListEventArgs : EventArgs {

		internal String Charset = null;

		/// <summary>
		/// The name of a bucket.
		/// </summary>
		/// <remarks>
		/// The name of a bucket.
		/// </remarks>
		public string BucketName
		{
			// Read-only to handlers. Only code in this assembly can set the backing field, which
			// stays null if never assigned.
			get {
				return _BucketName;
			}
		}
		internal string _BucketName = null;

		/// <summary>
		/// The creation date of the bucket.
		/// </summary>
		/// <remarks>
		/// The creation date of the bucket.
		/// </remarks>
		public string CreationDate
		{
			get {
				return _CreationDate;
			}
		}
		/// <summary>
		/// A plain string, not a DateTime. Nothing here parses or checks its format.
		/// </summary>
		internal string _CreationDate = null;

		/// <summary>
		/// The ID of the owner of the bucket.
		/// </summary>
		/// <remarks>
		/// The ID of the owner of the bucket.
		/// </remarks>
		public string OwnerId
		{
			get {
				return _OwnerId;
			}
		}
		internal string _OwnerId = null;

		/// <summary>
		/// The name of the owner of the bucket.
		/// </summary>
		/// <remarks>
		/// The name of the owner of the bucket.
		/// </remarks>
		public string OwnerName
		{
			get {
				return _OwnerName;
			}
		}
		internal string _OwnerName = null;
	}
}
