#region Imports

using System;
using System.ComponentModel;

using CloudStorage;
namespace nsoftware.async.CloudStorage {
#endregion
#region SharePointDocumentLibraryListEventArgs

/// <summary>
/// Event data is read-only to handlers. The internal fields are filled inside the assembly before
/// the event is raised.
/// </summary>
public class SharePointDocumentLibraryListEventArgs : EventArgs {

	/// <summary>
	/// The document library ID.
	/// </summary>
	public string Id {
		get {
			return _Id;
		}
	}
	internal string _Id = null;
	
	/// <summary>
	/// The name of the document library.
	/// </summary>
	public string Name {
		get {
			return _Name;
		}
	}
	internal string _Name = null;
	
	/// <summary>
	/// The document library description.
	/// </summary>
	public string Description {
		get {
			return _Description;
		}
	}
	internal string _Description = null;
	
	/// <summary>
	/// The ID of the document library owner.
	/// </summary>
	public string OwnerId {
		get {
			return _OwnerId;
		}
	}
	internal string _OwnerId = null;
	
	/// <summary>
	/// The name of the document library owner.
	/// </summary>
	public string OwnerName {
		get {
			return _OwnerName;
		}
	}
	internal string _OwnerName = null;
	
		/// <summary>
		/// Charset is kept on every event type. Only the classes with byte properties use it, to
		/// decode them into strings.
		/// </summary>
		internal string Charset = null;
}

#endregion
#region SharePointEndTransferEventArgs

public class SharePointEndTransferEventArgs : EventArgs {

	/// <summary>
	/// The direction of the transfer.
	/// </summary>
	public int Direction {
		get {
			return _Direction;
		}
	}
	internal int _Direction = 0;
	
		internal string Charset = null;
}

#endregion
#region SharePointErrorEventArgs

public class SharePointErrorEventArgs : EventArgs {

	/// <summary>
	/// The error code.
	/// </summary>
	public int ErrorCode {
		get {
			return _ErrorCode;
		}
	}
	internal int _ErrorCode = 0;
	
	/// <summary>
	/// The error message.
	/// </summary>
	public string Description {
		get {
			return _Description;
		}
	}
	internal string _Description = null;
	
		internal string Charset = null;
}

#endregion
#region SharePointFragmentCompleteEventArgs

public class SharePointFragmentCompleteEventArgs : EventArgs {

	/// <summary>
	/// The number of the fragment that was just completed.
	/// </summary>
	public int FragmentNumber {
		get {
			return _FragmentNumber;
		}
	}
	internal int _FragmentNumber = 0;
	
	/// <summary>
	/// The number of fragments.
	/// </summary>
	public int FragmentCount {
		get {
			return _FragmentCount;
		}
	}
	internal int _FragmentCount = 0;
	
	/// <summary>
	/// Whether to interrupt the transfer.
	/// </summary>
	public bool Interrupt {
		get {
			return _Interrupt;
		}
		// Interrupt is the one value here that a handler can write, letting the handler ask for
		// the transfer to stop. It defaults to false, so the transfer continues unless a handler
		// sets it.
		set {
			_Interrupt = value;
		}
	}
	internal bool _Interrupt = false;
	
		internal string Charset = null;
}

#endregion
#region SharePointHeaderEventArgs

public class SharePointHeaderEventArgs : EventArgs {

	/// <summary>
	/// The name of the header.
	/// </summary>
	public string Field {
		get {
			return _Field;
		}
	}
	internal string _Field = null;
	
	/// <summary>
	/// The value of the header.
	/// </summary>
	public string Value {
		get {
			return _Value;
		}
	}
	internal string _Value = null;
	
		internal string Charset = null;
}

#endregion
#region SharePointLogEventArgs

public class SharePointLogEventArgs : EventArgs {

	/// <summary>
	/// The level of detail that is logged.
	/// </summary>
	public int LogLevel {
		get {
			return _LogLevel;
		}
	}
	internal int _LogLevel = 0;
	
	/// <summary>
	/// One log entry; may include line breaks.
	/// </summary>
	public string Message {
		get {
			return _Message;
		}
	}
	internal string _Message = null;
	
	/// <summary>
	/// Type of log entry.
	/// </summary>
	public string LogType {
		get {
			return _LogType;
		}
	}
	internal string _LogType = null;
	
		internal string Charset = null;
}

#endregion
#region SharePointProgressEventArgs

public class SharePointProgressEventArgs : EventArgs {

	/// <summary>
	/// The direction of the transfer.
	/// </summary>
	public int Direction {
		get {
			return _Direction;
		}
	}
	/// <summary>
	/// Direction is passed as a plain int, the same as on the start, end and transfer events.
	/// </summary>
	internal int _Direction = 0;
	
	/// <summary>
	/// The number of bytes transferred in total thus far.
	/// </summary>
	public long BytesTransferred {
		get {
			return _BytesTransferred;
		}
	}
	internal long _BytesTransferred = 0;
	
	/// <summary>
	/// The size of the transfer.
	/// </summary>
	public long TotalBytes {
		get {
			return _TotalBytes;
		}
	}
	internal long _TotalBytes = 0;
	
	/// <summary>
	/// How much of the transfer has been completed at the time of the event, as a percentage.
	/// </summary>
	public int PercentDone {
		get {
			return _PercentDone;
		}
	}
	/// <summary>
	/// PercentDone is stored as given rather than computed here from BytesTransferred and
	/// TotalBytes, so the three values are only as consistent as whoever fills them.
	/// </summary>
	internal int _PercentDone = 0;
	
		internal string Charset = null;
}

#endregion
#region SharePointResourceListEventArgs

public class SharePointResourceListEventArgs : EventArgs {

	/// <summary>
	/// Resource ID.
	/// </summary>
	public string Id {
		get {
			return _Id;
		}
	}
	internal string _Id = null;
	
	/// <summary>
	/// Resource name.
	/// </summary>
	public string Name {
		get {
			return _Name;
		}
	}
	internal string _Name = null;
	
	/// <summary>
	/// Full path to this resource.
	/// </summary>
	public string Path {
		get {
			return _Path;
		}
	}
	internal string _Path = null;
	
	/// <summary>
	/// Type of resource.
	/// </summary>
	public int ResourceType {
		get {
			return _ResourceType;
		}
	}
	internal int _ResourceType = 0;
	
	/// <summary>
	/// File/folder created date.
	/// </summary>
	public string CreatedTime {
		get {
			return _CreatedTime;
		}
	}
	internal string _CreatedTime = null;
	
	/// <summary>
	/// File/folder modified date.
	/// </summary>
	public string ModifiedTime {
		get {
			return _ModifiedTime;
		}
	}
	internal string _ModifiedTime = null;
	
	/// <summary>
	/// File/folder size.
	/// </summary>
	public long Size {
		get {
			return _Size;
		}
	}
	/// <summary>
	/// Size is a long, so sizes beyond the int range are represented without overflow.
	/// </summary>
	internal long _Size = 0;
	
	/// <summary>
	/// ETag for versioning.
	/// </summary>
	public string ETag {
		get {
			return _ETag;
		}
	}
	internal string _ETag = null;
	
	/// <summary>
	/// Whether this item is deleted.
	/// </summary>
	public bool Deleted {
		get {
			return _Deleted;
		}
	}
	internal bool _Deleted = false;
	
		internal string Charset = null;
}

#endregion
#region SharePointSiteListEventArgs

public class SharePointSiteListEventArgs : EventArgs {

	/// <summary>
	/// Site ID.
	/// </summary>
	public string Id {
		get {
			return _Id;
		}
	}
	internal string _Id = null;
	
	/// <summary>
	/// Site name.
	/// </summary>
	public string Name {
		get {
			return _Name;
		}
	}
	internal string _Name = null;
	
	/// <summary>
	/// Site URL.
	/// </summary>
	public string URL {
		get {
			return _URL;
		}
	}
	internal string _URL = null;
	
		internal string Charset = null;
}

#endregion
#region SharePointSSLServerAuthenticationEventArgs

public class SharePointSSLServerAuthenticationEventArgs : EventArgs {

	/// <summary>
	/// The certificate (PEM/base64 encoded).
	/// </summary>
	public byte[] CertEncodedB {
		get {
			return _CertEncodedB;
		}
	}
	internal byte[] _CertEncodedB = null;
		
	/// <summary>
	/// The certificate (PEM/base64 encoded).
	/// </summary>
	public string CertEncoded {
		get {
			// The string is decoded from CertEncodedB on every read using the Charset stored with
			// the event, so repeated reads redo the conversion.
			return TextCodec.T(CertEncodedB, Charset);
		}
	}
	
	/// <summary>
	/// The subject of the certificate.
	/// </summary>
	public string CertSubject {
		get {
			return _CertSubject;
		}
	}
	internal string _CertSubject = null;
	
	/// <summary>
	/// The certificate issuer.
	/// </summary>
	public string CertIssuer {
		get {
			return _CertIssuer;
		}
	}
	internal string _CertIssuer = null;
	
	/// <summary>
	/// The status of the certificate.
	/// </summary>
	public string Status {
		get {
			return _Status;
		}
	}
	internal string _Status = null;
	
	/// <summary>
	/// Whether to accept the connection. If the certificate is accepted, the connection continues; otherwise it is terminated.
	/// </summary>
	public bool Accept {
		// Accept defaults to false, so the connection is terminated unless a handler sets it to
		// true.
		get {
			return _Accept;
		}
		set {
			_Accept = value;
		}
	}
	internal bool _Accept = false;
	
		internal string Charset = null;
}

#endregion
#region SharePointSSLStatusEventArgs

public class SharePointSSLStatusEventArgs : EventArgs {

	/// <summary>
	/// The status message from the TLS/SSL layer.
	/// </summary>
	public string Message {
		get {
			return _Message;
		}
	}
	internal string _Message = null;
	
		internal string Charset = null;
}

#endregion
#region SharePointStartTransferEventArgs

public class SharePointStartTransferEventArgs : EventArgs {

	/// <summary>
	/// The direction of the transfer.
	/// </summary>
	public int Direction {
		get {
			return _Direction;
		}
	}
	internal int _Direction = 0;
	
		internal string Charset = null;
}

#endregion
#region SharePointTransferEventArgs

public class SharePointTransferEventArgs : EventArgs {

	/// <summary>
	/// The direction of the transfer.
	/// </summary>
	public int Direction {
		get {
			return _Direction;
		}
	}
	internal int _Direction = 0;
	
	/// <summary>
	/// The number of bytes transferred in total thus far.
	/// </summary>
	public long BytesTransferred {
		get {
			return _BytesTransferred;
		}
	}
	internal long _BytesTransferred = 0;
	
	/// <summary>
	/// The percentage of completion of the transfer thus far.
	/// </summary>
	public int PercentDone {
		get {
			return _PercentDone;
		}
	}
	internal int _PercentDone = 0;
	
	/// <summary>
	/// Transfer related data when downloading to text.
	/// </summary>
	public byte[] TextB {
		get {
			return _TextB;
		}
	}
	internal byte[] _TextB = null;
		
	/// <summary>
	/// Transfer related data when downloading to text.
	/// </summary>
	public string Text {
		get {
			// The decoding follows CertEncoded: the string always comes from the current TextB,
			// never from a cached value.
			return TextCodec.T(TextB, Charset);
		}
	}
	
		internal string Charset = null;
}

#endregion
}
