namespace nsoftware.async.CloudStorage {
	using System;

	///<summary> A GoogleStoragePartListEventArgs object is included with the @link{GoogleStorage.OnPartList} event. </summary>
	public class GoogleStoragePartListEventArgs : EventArgs {

		internal String Charset = null;

		/// <summary>
		/// The part number.
		/// </summary>
		/// <remarks>
		/// The part number.
		/// </remarks>
		public int PartNumber
		{
			get {
				return _PartNumber;
			}
		}
		/// <summary>
		/// PartNumber defaults to 0 when unassigned, so an unset number reads the same as part 0.
		/// </summary>
		internal int _PartNumber = 0;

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
		/// Date and time that the part was last updated, in the format 'YYYY-MM-DDTHH:MM:SS.SSZ'.
		/// </summary>
		/// <remarks>
		/// Date and time that the part was last updated, in the format 'YYYY-MM-DDTHH:MM:SS.SSZ'.
		/// </remarks>
		public string LastModified
		{
			get {
				return _LastModified;
			}
		}
		/// <summary>
		/// The timestamp is kept as a string in the documented format and is not parsed here.
		/// </summary>
		internal string _LastModified = null;

		/// <summary>
		/// The size of the part.
		/// </summary>
		/// <remarks>
		/// The size of the part.
		/// </remarks>
		public long Size
		{
			get {
				return _Size;
			}
		}
		/// <summary>
		/// Size is a long, so parts over 2 GiB fit. When unassigned it reads 0, the same as an
		/// empty part.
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
		/// The ID of the owner of this object.
		/// </summary>
		/// <remarks>
		/// The ID of the owner of this object.
		/// </remarks>
		public string OwnerId
		{
			get {
				return _OwnerId;
			}
		}
		internal string _OwnerId = null;

		/// <summary>
		/// The name of the owner of this object.
		/// </summary>
		/// <remarks>
		/// The name of the owner of this object.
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
