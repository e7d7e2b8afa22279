/*
 * Describes one listed resource to a handler, with identity, location, type, times, size, ETag and
 * a deleted flag.
 */
using System;

namespace nsoftware.CloudStorage {
	public class OneDriveResourceListEventArgs : System.EventArgs {
		public String		Id				{ get { return _Id; } }
		public String		Name			{ get { return _Name; } }
		public String		Path			{ get { return _Path; } }
		public String		Description		{ get { return _Description; } }
		public int			ResourceType	{ get { return _ResourceType; } }
		/// <summary>
		/// CreatedTime and ModifiedTime are held as strings and are not parsed into dates.
		/// </summary>
		public String		CreatedTime		{ get { return _CreatedTime; } }
		public String		ModifiedTime	{ get { return _ModifiedTime; } }
		/// <summary>
		/// Size is a long, so a resource larger than int can hold still fits.
		/// </summary>
		public long			Size			{ get { return _Size; } }
		public String		ETag			{ get { return _ETag; } }
		/// <summary>
		/// Deleted shows that this entry is marked deleted.
		/// </summary>
		public bool			Deleted			{ get { return _Deleted; } }

		internal String Charset = null;
		internal String _Id;
		internal String _Name;
		internal String _Path;
		internal String _Description;
		internal int _ResourceType;
		internal String _CreatedTime;
		internal String _ModifiedTime;
		internal long _Size;
		internal String _ETag;
		internal bool _Deleted;


		public OneDriveResourceListEventArgs() {}
	}
}
