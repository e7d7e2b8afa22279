// The event argument types of the AzureBlob, BackblazeB2 and ShareFile components (the files named
// ShareFile*EventArgs beside the components hold SharePoint's): the members their Fire methods set.
using System;
using CloudStorage;

namespace nsoftware.@async.CloudStorage {
	/// <summary>
	/// This has the same two members as the AmazonS3 error arguments: the engine's error code and
	/// its text.
	/// </summary>
	public class AzureBlobErrorEventArgs : EventArgs {
		internal String Charset = null;
		internal int _ErrorCode = 0;
		public int ErrorCode { get { return _ErrorCode; } }
		internal string _Description = null;
		public string Description { get { return _Description; } }
	}

	/// <summary>
	/// Each event carries one metadata name and value. Container, Blob and Snapshot tell which blob
	/// it belongs to.
	/// </summary>
	public class AzureBlobMetadataListEventArgs : EventArgs {
		internal String Charset = null;
		internal string _Container = null;
		public string Container { get { return _Container; } }
		internal string _Blob = null;
		public string Blob { get { return _Blob; } }
		internal string _Snapshot = null;
		public string Snapshot { get { return _Snapshot; } }
		internal string _Name = null;
		public string Name { get { return _Name; } }
		internal string _Value = null;
		public string Value { get { return _Value; } }
	}

	/// <summary>
	/// Unlike the AmazonS3 prefix arguments, this one carries only the prefix, with no bucket name.
	/// </summary>
	public class AzureBlobPrefixListEventArgs : EventArgs {
		internal String Charset = null;
		internal string _Prefix = null;
		public string Prefix { get { return _Prefix; } }
	}

	/// <summary>
	/// PercentDone is stored as given, not derived here from the two byte counts.
	/// </summary>
	public class AzureBlobProgressEventArgs : EventArgs {
		internal String Charset = null;
		internal int _Direction = 0;
		public int Direction { get { return _Direction; } }
		internal long _BytesTransferred = 0L;
		public long BytesTransferred { get { return _BytesTransferred; } }
		internal long _TotalBytes = 0L;
		public long TotalBytes { get { return _TotalBytes; } }
		internal int _PercentDone = 0;
		public int PercentDone { get { return _PercentDone; } }
	}

	public class AzureBlobSSLServerAuthenticationEventArgs : EventArgs {
		internal String Charset = null;
		internal byte[] _CertEncodedB = null;
		/// <summary>
		/// The stored array is returned, not a copy.
		/// </summary>
		public byte[] CertEncodedB { get { return _CertEncodedB; } }
		/// <summary>
		/// This is decoded from CertEncodedB with Charset on each read.
		/// </summary>
		public string CertEncoded { get { return TextCodec.T(_CertEncodedB, Charset); } }
		internal string _CertSubject = null;
		public string CertSubject { get { return _CertSubject; } }
		internal string _CertIssuer = null;
		public string CertIssuer { get { return _CertIssuer; } }
		internal string _Status = null;
		public string Status { get { return _Status; } }
		internal bool _Accept = false;
		/// <summary>
		/// This is the only writable member and it defaults to false.
		/// </summary>
		public bool Accept { get { return _Accept; } set { _Accept = value; } }
	}

	public class AzureBlobSSLStatusEventArgs : EventArgs {
		internal String Charset = null;
		internal string _Message = null;
		public string Message { get { return _Message; } }
	}

	public class AzureBlobStartTransferEventArgs : EventArgs {
		internal String Charset = null;
		internal int _Direction = 0;
		public int Direction { get { return _Direction; } }
	}

	public class AzureBlobTransferEventArgs : EventArgs {
		internal String Charset = null;
		internal int _Direction = 0;
		public int Direction { get { return _Direction; } }
		internal long _BytesTransferred = 0L;
		public long BytesTransferred { get { return _BytesTransferred; } }
		internal int _PercentDone = 0;
		public int PercentDone { get { return _PercentDone; } }
		internal byte[] _TextB = null;
		public byte[] TextB { get { return _TextB; } }
		/// <summary>
		/// A new string is decoded from TextB on each read.
		/// </summary>
		public string Text { get { return TextCodec.T(_TextB, Charset); } }
	}

	public class BackblazeB2ErrorEventArgs : EventArgs {
		internal String Charset = null;
		internal int _ErrorCode = 0;
		public int ErrorCode { get { return _ErrorCode; } }
		internal string _Description = null;
		public string Description { get { return _Description; } }
	}

	/// <summary>
	/// B2 metadata is keyed by bucket and file id, not by name.
	/// </summary>
	public class BackblazeB2MetadataListEventArgs : EventArgs {
		internal String Charset = null;
		internal string _BucketId = null;
		public string BucketId { get { return _BucketId; } }
		internal string _FileId = null;
		public string FileId { get { return _FileId; } }
		internal string _Name = null;
		public string Name { get { return _Name; } }
		internal string _Value = null;
		public string Value { get { return _Value; } }
	}

	/// <summary>
	/// Unlike the AmazonS3 part arguments, the time here is a long and the hash a SHA-1 string.
	/// Both are passed through as given.
	/// </summary>
	public class BackblazeB2PartListEventArgs : EventArgs {
		internal String Charset = null;
		internal int _PartNumber = 0;
		public int PartNumber { get { return _PartNumber; } }
		internal string _MultipartFileId = null;
		public string MultipartFileId { get { return _MultipartFileId; } }
		internal long _Size = 0L;
		public long Size { get { return _Size; } }
		internal long _CreatedTime = 0L;
		/// <summary>
		/// This is kept as the raw long the engine supplied; no conversion to a date is made here.
		/// </summary>
		public long CreatedTime { get { return _CreatedTime; } }
		internal string _SHA1Hash = null;
		public string SHA1Hash { get { return _SHA1Hash; } }
	}

	public class BackblazeB2ProgressEventArgs : EventArgs {
		internal String Charset = null;
		internal int _Direction = 0;
		public int Direction { get { return _Direction; } }
		internal long _BytesTransferred = 0L;
		public long BytesTransferred { get { return _BytesTransferred; } }
		internal long _TotalBytes = 0L;
		public long TotalBytes { get { return _TotalBytes; } }
		internal int _PercentDone = 0;
		public int PercentDone { get { return _PercentDone; } }
	}

	public class BackblazeB2SSLServerAuthenticationEventArgs : EventArgs {
		internal String Charset = null;
		internal byte[] _CertEncodedB = null;
		public byte[] CertEncodedB { get { return _CertEncodedB; } }
		public string CertEncoded { get { return TextCodec.T(_CertEncodedB, Charset); } }
		internal string _CertSubject = null;
		public string CertSubject { get { return _CertSubject; } }
		internal string _CertIssuer = null;
		public string CertIssuer { get { return _CertIssuer; } }
		internal string _Status = null;
		public string Status { get { return _Status; } }
		internal bool _Accept = false;
		public bool Accept { get { return _Accept; } set { _Accept = value; } }
	}

	public class BackblazeB2SSLStatusEventArgs : EventArgs {
		internal String Charset = null;
		internal string _Message = null;
		public string Message { get { return _Message; } }
	}

	public class BackblazeB2StartTransferEventArgs : EventArgs {
		internal String Charset = null;
		internal int _Direction = 0;
		public int Direction { get { return _Direction; } }
	}

	public class BackblazeB2TransferEventArgs : EventArgs {
		internal String Charset = null;
		internal int _Direction = 0;
		public int Direction { get { return _Direction; } }
		internal long _BytesTransferred = 0L;
		public long BytesTransferred { get { return _BytesTransferred; } }
		internal int _PercentDone = 0;
		public int PercentDone { get { return _PercentDone; } }
		internal byte[] _TextB = null;
		public byte[] TextB { get { return _TextB; } }
		public string Text { get { return TextCodec.T(_TextB, Charset); } }
	}

	/// <summary>
	/// ShareFile has no metadata or prefix list arguments; these are the types its Fire methods
	/// set.
	/// </summary>
	public class ShareFileErrorEventArgs : EventArgs {
		internal String Charset = null;
		internal int _ErrorCode = 0;
		public int ErrorCode { get { return _ErrorCode; } }
		internal string _Description = null;
		public string Description { get { return _Description; } }
	}

	public class ShareFileProgressEventArgs : EventArgs {
		internal String Charset = null;
		internal int _Direction = 0;
		public int Direction { get { return _Direction; } }
		internal long _BytesTransferred = 0L;
		public long BytesTransferred { get { return _BytesTransferred; } }
		internal long _TotalBytes = 0L;
		public long TotalBytes { get { return _TotalBytes; } }
		internal int _PercentDone = 0;
		public int PercentDone { get { return _PercentDone; } }
	}

	public class ShareFileSSLServerAuthenticationEventArgs : EventArgs {
		internal String Charset = null;
		internal byte[] _CertEncodedB = null;
		public byte[] CertEncodedB { get { return _CertEncodedB; } }
		/// <summary>
		/// This is decoded from CertEncodedB with Charset on every read.
		/// </summary>
		public string CertEncoded { get { return TextCodec.T(_CertEncodedB, Charset); } }
		internal string _CertSubject = null;
		public string CertSubject { get { return _CertSubject; } }
		internal string _CertIssuer = null;
		public string CertIssuer { get { return _CertIssuer; } }
		internal string _Status = null;
		public string Status { get { return _Status; } }
		internal bool _Accept = false;
		/// <summary>
		/// A handler that does not set Accept leaves it false.
		/// </summary>
		public bool Accept { get { return _Accept; } set { _Accept = value; } }
	}

	public class ShareFileSSLStatusEventArgs : EventArgs {
		internal String Charset = null;
		internal string _Message = null;
		public string Message { get { return _Message; } }
	}

	public class ShareFileStartTransferEventArgs : EventArgs {
		internal String Charset = null;
		internal int _Direction = 0;
		public int Direction { get { return _Direction; } }
	}

	public class ShareFileTransferEventArgs : EventArgs {
		internal String Charset = null;
		internal int _Direction = 0;
		public int Direction { get { return _Direction; } }
		internal long _BytesTransferred = 0L;
		public long BytesTransferred { get { return _BytesTransferred; } }
		internal int _PercentDone = 0;
		public int PercentDone { get { return _PercentDone; } }
		internal byte[] _TextB = null;
		public byte[] TextB { get { return _TextB; } }
		/// <summary>
		/// This is decoded from TextB with Charset on every read.
		/// </summary>
		public string Text { get { return TextCodec.T(_TextB, Charset); } }
	}

	/// <summary>
	/// Each event carries one user. CreationDate stays the engine's string and is not parsed.
	/// </summary>
	public class ShareFileUserListEventArgs : EventArgs {
		internal String Charset = null;
		internal string _Id = null;
		public string Id { get { return _Id; } }
		internal string _FirstName = null;
		public string FirstName { get { return _FirstName; } }
		internal string _LastName = null;
		public string LastName { get { return _LastName; } }
		internal string _Company = null;
		public string Company { get { return _Company; } }
		internal string _Email = null;
		public string Email { get { return _Email; } }
		internal string _CreationDate = null;
		public string CreationDate { get { return _CreationDate; } }
	}

}
