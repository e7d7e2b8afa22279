// The event argument types of the GoogleDrive component (the members its Fire methods set).
namespace nsoftware.async.CloudStorage {
	using System;

	/// <summary>
	/// Handlers only read these members; the component fills the internal fields before raising the
	/// event.
	/// </summary>
	public class GoogleDriveErrorEventArgs : EventArgs {
		/// <summary>
		/// Charset is used only when a byte-array member is turned into a string. A null Charset
		/// leaves the choice to TextCodec.T.
		/// </summary>
		internal String Charset = null;
		public int ErrorCode { get { return _ErrorCode; } }
		internal int _ErrorCode;
		public string Description { get { return _Description; } }
		internal string _Description;
	}

	public class GoogleDriveResourceListEventArgs : EventArgs {
		internal String Charset = null;
		public string Id { get { return _Id; } }
		internal string _Id;
		public string Name { get { return _Name; } }
		internal string _Name;
		public string Extension { get { return _Extension; } }
		internal string _Extension;
		public string Description { get { return _Description; } }
		internal string _Description;
		/// <summary>
		/// The engine's int as it stands; no enum is applied here.
		/// </summary>
		public int ResourceType { get { return _ResourceType; } }
		internal int _ResourceType;
		public string SharedDriveId { get { return _SharedDriveId; } }
		internal string _SharedDriveId;
		public string CreatedTime { get { return _CreatedTime; } }
		internal string _CreatedTime;
		public string ModifiedTime { get { return _ModifiedTime; } }
		internal string _ModifiedTime;
		public long Size { get { return _Size; } }
		internal long _Size;
		public bool Trashed { get { return _Trashed; } }
		internal bool _Trashed;
	}

	public class GoogleDriveSharedDriveListEventArgs : EventArgs {
		internal String Charset = null;
		public string Id { get { return _Id; } }
		internal string _Id;
		public string Name { get { return _Name; } }
		internal string _Name;
		public string CreatedTime { get { return _CreatedTime; } }
		internal string _CreatedTime;
		public bool Hidden { get { return _Hidden; } }
		internal bool _Hidden;
		public int Capabilities { get { return _Capabilities; } }
		internal int _Capabilities;
		public int Restrictions { get { return _Restrictions; } }
		internal int _Restrictions;
	}

	public class GoogleDriveSSLServerAuthenticationEventArgs : EventArgs {
		internal String Charset = null;
		public byte[] CertEncodedB { get { return _CertEncodedB; } }
		/// <summary>
		/// Decoded afresh on each read, not cached. A null byte array gives null without calling
		/// TextCodec.T.
		/// </summary>
		public string CertEncoded { get { return _CertEncodedB == null ? null : global::CloudStorage.TextCodec.T(_CertEncodedB, Charset); } }
		internal byte[] _CertEncodedB;
		public string CertSubject { get { return _CertSubject; } }
		internal string _CertSubject;
		public string CertIssuer { get { return _CertIssuer; } }
		internal string _CertIssuer;
		public string Status { get { return _Status; } }
		internal string _Status;
		/// <summary>
		/// The one member a handler can write, and so the way it answers the event. It starts
		/// false.
		/// </summary>
		public bool Accept { get { return _Accept; } set { _Accept = value; } }
		internal bool _Accept;
	}

	public class GoogleDriveSSLStatusEventArgs : EventArgs {
		internal String Charset = null;
		public string Message { get { return _Message; } }
		internal string _Message;
	}

	public class GoogleDriveStartTransferEventArgs : EventArgs {
		internal String Charset = null;
		public int Direction { get { return _Direction; } }
		internal int _Direction;
	}

	public class GoogleDriveTransferEventArgs : EventArgs {
		internal String Charset = null;
		public int Direction { get { return _Direction; } }
		internal int _Direction;
		public long BytesTransferred { get { return _BytesTransferred; } }
		internal long _BytesTransferred;
		public int PercentDone { get { return _PercentDone; } }
		internal int _PercentDone;
		public byte[] TextB { get { return _TextB; } }
		/// <summary>
		/// Decoded per read with Charset, like CertEncoded, and null when there is no byte array.
		/// </summary>
		public string Text { get { return _TextB == null ? null : global::CloudStorage.TextCodec.T(_TextB, Charset); } }
		internal byte[] _TextB;
	}

}
