/*
 * Carries one drive's details to an event handler. Each read-only property returns its matching
 * internal field.
 */
using System;

namespace nsoftware.CloudStorage {
	public class OneDriveDriveListEventArgs : System.EventArgs {
		public String		Id				{ get { return _Id; } }
		public String		Name			{ get { return _Name; } }
		public String		Description		{ get { return _Description; } }
		public int			DriveType		{ get { return _DriveType; } }
		public String		OwnerId			{ get { return _OwnerId; } }
		public String		OwnerName		{ get { return _OwnerName; } }

		internal String Charset = null;
		/// <summary>
		/// The fields are internal, so only code inside this assembly can set them.
		/// </summary>
		internal String _Id;
		internal String _Name;
		internal String _Description;
		internal int _DriveType;
		internal String _OwnerId;
		internal String _OwnerName;


		public OneDriveDriveListEventArgs() {}
	}
}
