namespace nsoftware.async.CloudStorage {
	using System;

	///<summary> A GoogleStorageObjectListEventArgs object is included with the @link{GoogleStorage.OnObjectList} event. </summary>
	public class GoogleStorageObjectListEventArgs : EventArgs {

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
		internal string _BucketName = null;

		/// <summary>
		/// The unique name of the object.
		/// </summary>
		/// <remarks>
		/// The unique name of the object.
		/// </remarks>
		public string ObjectName
		{
			get {
				return _ObjectName;
			}
		}
		internal string _ObjectName = null;

		/// <summary>
		/// Date and time that the object was last updated, in the format 'YYYY-MM-DDTHH:MM:SS.SSZ'.
		/// </summary>
		/// <remarks>
		/// Date and time that the object was last updated, in the format 'YYYY-MM-DDTHH:MM:SS.SSZ'.
		/// </remarks>
		public string LastModified
		{
			get {
				return _LastModified;
			}
		}
		/// <summary>
		/// LastModified stays a string in the documented format. Nothing here parses it, so a
		/// handler that needs a DateTime must convert it itself.
		/// </summary>
		internal string _LastModified = null;

		/// <summary>
		/// The size of the object.
		/// </summary>
		/// <remarks>
		/// The size of the object.
		/// </remarks>
		public long Size
		{
			get {
				return _Size;
			}
		}
		/// <summary>
		/// Size is a long, so objects over 2 GiB fit. It reads 0 when not assigned, the same as an
		/// empty object.
		/// </summary>
		internal long _Size = 0L;

		/// <summary>
		/// The entity tag of the object.
		/// </summary>
		/// <remarks>
		/// The entity tag of the object.
		/// </remarks>
		public string ETag
		{
			get {
				return _ETag;
			}
		}
		internal string _ETag = null;

		/// <summary>
		/// The ID of the owner of the object.
		/// </summary>
		/// <remarks>
		/// The ID of the owner of the object.
		/// </remarks>
		public string OwnerId
		{
			get {
				return _OwnerId;
			}
		}
		internal string _OwnerId = null;

		/// <summary>
		/// The name of the owner of the object.
		/// </summary>
		/// <remarks>
		/// The name of the owner of the object.
		/// </remarks>
		public string OwnerName
		{
			get {
				return _OwnerName;
			}
		}
		internal string _OwnerName = null;

		/// <summary>
		/// The upload ID of the object.
		/// </summary>
		/// <remarks>
		/// The upload ID of the object.
		/// </remarks>
		public string UploadId
		{
			get {
				return _UploadId;
			}
		}
		/// <summary>
		/// UploadId and VersionId are null unless set, so null means the value was not supplied for
		/// this entry.
		/// </summary>
		internal string _UploadId = null;

		/// <summary>
		/// The version ID of the object.
		/// </summary>
		/// <remarks>
		/// The version ID of the object.
		/// </remarks>
		public string VersionId
		{
			get {
				return _VersionId;
			}
		}
		internal string _VersionId = null;

		/// <summary>
		/// Whether or not the object is the latest version.
		/// </summary>
		/// <remarks>
		/// Whether or not the object is the latest version.
		/// </remarks>
		public bool LatestVersion
		{
			get {
				return _LatestVersion;
			}
		}
		/// <summary>
		/// LatestVersion and Deleted both default to false. An entry reported without version data
		/// therefore reads as neither latest nor deleted.
		/// </summary>
		internal bool _LatestVersion = false;

		/// <summary>
		/// Whether or not the object has been deleted.
		/// </summary>
		/// <remarks>
		/// Whether or not the object has been deleted.
		/// </remarks>
		public bool Deleted
		{
			get {
				return _Deleted;
			}
		}
		internal bool _Deleted = false;
	}
}
