// The event argument types of the S3 component (the same members as GoogleStorage's).
namespace nsoftware.async.CloudStorage {
	using System;

	public class S3ErrorEventArgs : EventArgs {

		/// <summary>
		/// Charset is used only by CertEncoded and Text, where bytes become a string. A null
		/// Charset leaves the choice to TextCodec.T.
		/// </summary>
		internal String Charset = null;

		public int ErrorCode
		{
			get {
				return _ErrorCode;
			}
		}
		/// <summary>
		/// The explicit initializers equal the field defaults, so an event raised without setting a
		/// field shows 0, 0L, null or false.
		/// </summary>
		internal int _ErrorCode = 0;

		public string Description
		{
			get {
				return _Description;
			}
		}
		internal string _Description = null;
	}
}
namespace nsoftware.async.CloudStorage {
	using System;

	public class S3PartListEventArgs : EventArgs {

		internal String Charset = null;

		public int PartNumber
		{
			get {
				return _PartNumber;
			}
		}
		internal int _PartNumber = 0;

		public string ObjectName
		{
			get {
				return _ObjectName;
			}
		}
		internal string _ObjectName = null;

		public string LastModified
		{
			get {
				return _LastModified;
			}
		}
		internal string _LastModified = null;

		public long Size
		{
			get {
				return _Size;
			}
		}
		internal long _Size = 0L;

		public string ETag
		{
			get {
				return _ETag;
			}
		}
		internal string _ETag = null;

		public string OwnerId
		{
			get {
				return _OwnerId;
			}
		}
		internal string _OwnerId = null;

		public string OwnerName
		{
			get {
				return _OwnerName;
			}
		}
		internal string _OwnerName = null;
	}
}
namespace nsoftware.async.CloudStorage {
	using System;

	public class S3PrefixListEventArgs : EventArgs {

		internal String Charset = null;

		public string BucketName
		{
			get {
				return _BucketName;
			}
		}
		internal string _BucketName = null;

		public string Prefix
		{
			get {
				return _Prefix;
			}
		}
		internal string _Prefix = null;
	}
}
namespace nsoftware.async.CloudStorage {
	using System;

	public class S3ProgressEventArgs : EventArgs {

		internal String Charset = null;

		public int Direction
		{
			get {
				return _Direction;
			}
		}
		internal int _Direction = 0;

		/// <summary>
		/// BytesTransferred and TotalBytes are long, so counts above int.MaxValue (2,147,483,647)
		/// fit. PercentDone stays an int.
		/// </summary>
		public long BytesTransferred
		{
			get {
				return _BytesTransferred;
			}
		}
		internal long _BytesTransferred = 0L;

		public long TotalBytes
		{
			get {
				return _TotalBytes;
			}
		}
		internal long _TotalBytes = 0L;

		public int PercentDone
		{
			get {
				return _PercentDone;
			}
		}
		internal int _PercentDone = 0;
	}
}
namespace nsoftware.async.CloudStorage {
	using System;
	using global::CloudStorage;

	public class S3SSLServerAuthenticationEventArgs : EventArgs {

		internal String Charset = null;

		public byte[] CertEncodedB {
			get {
				return _CertEncodedB;
			}
		}
		internal byte[] _CertEncodedB = null;

		public string CertEncoded {
			get { // read-only string property
				// Decoded on each read with the current Charset and not cached. The byte array is
				// passed to TextCodec.T even when it is null.
				return TextCodec.T(_CertEncodedB, Charset);
			}
		}

		public string CertSubject {
			get {
				return _CertSubject;
			}
		}
		internal string _CertSubject = null;

		public string CertIssuer {
			get {
				return _CertIssuer;
			}
		}
		internal string _CertIssuer = null;

		public string Status {
			get {
				return _Status;
			}
		}
		internal string _Status = null;

		/// <summary>
		/// The one member a handler can write, and so its answer to the event. It starts false.
		/// </summary>
		public bool Accept
		{
			get {
				return _Accept;
			}
			set {
				_Accept = value;
			}
		}
		internal bool _Accept = false;
	}
}
namespace nsoftware.async.CloudStorage {
	using System;

	public class S3SSLStatusEventArgs : EventArgs {

		internal String Charset = null;

		public string Message
		{
			get {
				return _Message;
			}
		}
		internal string _Message = null;
	}
}
namespace nsoftware.async.CloudStorage {
	using System;

	public class S3StartTransferEventArgs : EventArgs {

		internal String Charset = null;

		public int Direction
		{
			get {
				return _Direction;
			}
		}
		internal int _Direction = 0;
	}
}
namespace nsoftware.async.CloudStorage {
	using System;
	using global::CloudStorage;

	public class S3TransferEventArgs : EventArgs {

		internal String Charset = null;

		public int Direction
		{
			get {
				return _Direction;
			}
		}
		internal int _Direction = 0;

		public long BytesTransferred
		{
			get {
				return _BytesTransferred;
			}
		}
		internal long _BytesTransferred = 0L;

		public int PercentDone
		{
			get {
				return _PercentDone;
			}
		}
		internal int _PercentDone = 0;

		public byte[] TextB {
			get {
				return _TextB;
			}
		}
		internal byte[] _TextB = null;

		public string Text {
			get { // read-only string property
				// Decoded per read like CertEncoded, with the same Charset.
				return TextCodec.T(_TextB, Charset);
			}
		}
	}
}
