/*
 * Exposes an Amazon S3 storage client as a designer-visible Component whose properties, except
 * InvokeThrough, forward to a single inner object held in the field obj. Each property accessor
 * calls a member of obj and turns any ApiException it throws into a CloudStorageException tagged
 * "AmazonS3"; other exception types pass through unchanged. Events are kept in private delegate
 * fields that are updated without locks. The Fire methods take raw values, build the event args,
 * stamp them with the charset value from obj, and run the handlers either directly or through the
 * SynchronizationContext set in InvokeThrough. Handler exceptions are caught, reported through the
 * error event field jha and handed back to obj.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;
using CloudStorage;

namespace nsoftware.@async.CloudStorage {
	public partial class AmazonS3 : Component
	, ICloudComponentCore
	, ICloudEventSource
	, IEventSource
	, IStorageClient
	, IStorageComponent
	 {

		#region Properties

		/// <summary>
		/// Like every obj-backed accessor below, the getter and setter only forward to obj. An
		/// ApiException from obj is rethrown as a CloudStorageException carrying the component
		/// name, so callers catch one exception type whichever property failed.
		/// </summary>
		[Browsable(true)]
		[DefaultValue("")]
		[Category("AmazonS3")]
		[Description("The access key to use for authentication.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public string AccessKey {			
			get {
				try {
				return obj.y();				} catch (ApiException ex) {
					throw new CloudStorageException(ex, "AmazonS3"); }
			}
			set {
				try {
					obj.F(value);				} catch (ApiException ex) {
					throw new CloudStorageException(ex, "AmazonS3"); }
			 }
		}

		/// <summary>
		/// The enum is cast to and from int at the obj boundary, so the numeric values of
		/// AmazonS3AccessPolicies must match what obj stores. Such a cast never fails, so an int
		/// outside the declared members comes back as an undeclared enum value rather than as an
		/// error.
		/// </summary>
		[DefaultValue(AmazonS3AccessPolicies.ptPrivate)]
		[Category("AmazonS3")]
		[Description("The canned access policy to apply to a bucket or object.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public AmazonS3AccessPolicies AccessPolicy {			
			get {
				try {
				return (AmazonS3AccessPolicies)obj.L();				} catch (ApiException ex) {
					throw new CloudStorageException(ex, "AmazonS3"); }
			}
			set {
				try {
					obj.k((int)value);				} catch (ApiException ex) {
					throw new CloudStorageException(ex, "AmazonS3"); }
			 }
		}

		/// <summary>
		/// Empty string is the designer default, so an unset bucket is left out of generated
		/// designer code rather than written as an empty assignment.
		/// </summary>
		[Browsable(true)]
		[DefaultValue("")]
		[Category("AmazonS3")]
		[Description("Selects a bucket.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public string Bucket {			
			get {
				try {
				return obj.J();				} catch (ApiException ex) {
					throw new CloudStorageException(ex, "AmazonS3"); }
			}
			set {
				try {
					obj.D(value);				} catch (ApiException ex) {
					throw new CloudStorageException(ex, "AmazonS3"); }
			 }
		}

		/// <summary>
		/// Read-only. Each get calls obj.W() and wraps the result in a new S3BucketList, so two
		/// reads give two distinct wrapper objects; compare their contents, not the references. The
		/// true passed here differs from the false that Metadata passes.
		/// </summary>
		[Browsable(false)]
		[Category("AmazonS3")]
		[Description("A collection of buckets.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public S3BucketList Buckets {			
			get {
				try {
					var list = obj.W();
					return new S3BucketList(list, true);
				} catch (ApiException ex) {
					throw new CloudStorageException(ex, "AmazonS3"); }
			 }
		}

		/// <summary>
		/// Hidden from the property grid and from designer serialization, so it can only be set in
		/// code; ContentType below follows the same pattern.
		/// </summary>
		[Browsable(false)]
		[DefaultValue("")]
		[Category("AmazonS3")]
		[Description("Content disposition to send for an object.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string ContentDisposition {			
			get {
				try {
				return obj.p();				} catch (ApiException ex) {
					throw new CloudStorageException(ex, "AmazonS3"); }
			}
			set {
				try {
					obj.n(value);				} catch (ApiException ex) {
					throw new CloudStorageException(ex, "AmazonS3"); }
			 }
		}

		[Browsable(false)]
		[DefaultValue("")]
		[Category("AmazonS3")]
		[Description("Content type to send for an object.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string ContentType {			
			get {
				try {
				return obj.M();				} catch (ApiException ex) {
					throw new CloudStorageException(ex, "AmazonS3"); }
			}
			set {
				try {
					obj.E(value);				} catch (ApiException ex) {
					throw new CloudStorageException(ex, "AmazonS3"); }
			 }
		}

		/// <summary>
		/// The cast to ComponentSettings is needed because it makes p() resolve as declared on
		/// ComponentSettings, while an uncast obj.p() resolves to the member ContentDisposition
		/// uses, which returns a string. The setter uses F(int), an overload distinct from the
		/// F(string) that AccessKey uses.
		/// </summary>
		[DefaultValue(AmazonS3EncryptionAlgorithms.eaAES)]
		[Category("AmazonS3")]
		[Description("The encryption algorithm.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public AmazonS3EncryptionAlgorithms EncryptionAlgorithm {			
			get {
				try {
				return (AmazonS3EncryptionAlgorithms)((ComponentSettings)obj).p();				} catch (ApiException ex) {
					throw new CloudStorageException(ex, "AmazonS3"); }
			}
			set {
				try {
					obj.F((int)value);				} catch (ApiException ex) {
					throw new CloudStorageException(ex, "AmazonS3"); }
			 }
		}

		/// <summary>
		/// Hidden serialization keeps the password out of generated designer code, so it must be
		/// assigned at runtime.
		/// </summary>
		[Browsable(false)]
		[DefaultValue("")]
		[Category("AmazonS3")]
		[Description("The encryption password.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string EncryptionPassword {			
			get {
				try {
				return obj.S();				} catch (ApiException ex) {
					throw new CloudStorageException(ex, "AmazonS3"); }
			}
			set {
				try {
					obj.I(value);				} catch (ApiException ex) {
					throw new CloudStorageException(ex, "AmazonS3"); }
			 }
		}

		/// <summary>
		/// Null maps to null in both directions. Otherwise each get wraps the result of obj.wy() in
		/// a new Firewall, and each set passes the Unwrap() result to obj. Content serialization
		/// makes the designer write the Firewall's own properties instead of the object reference.
		/// </summary>
		[Category("AmazonS3")]
		[Description("A set of properties related to firewall access.")]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public Firewall Firewall {			get {
				try {
					FirewallSettings list = obj.wy();
					return (list == null) ? null : new Firewall(list);
				} catch (ApiException ex) {
					throw new CloudStorageException(ex, "AmazonS3"); }
			 }
			set {
				try {
					obj.JK(value == null ? null : value.Unwrap());				} catch (ApiException ex) {
					throw new CloudStorageException(ex, "AmazonS3"); }
			 }
		}

		/// <summary>
		/// The designer finds this method through the ShouldSerialize naming convention. Returning
		/// false when Firewall is null stops it from emitting code for an absent firewall. Because
		/// it reads the property, an ApiException raised here still surfaces as a
		/// CloudStorageException.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeFirewall() {
			return Firewall != null;
		}

		/// <summary>
		/// Stored through JG as an int and read back through xO. Because frNever is the declared
		/// default, the designer writes this property only when it has been changed.
		/// </summary>
		[DefaultValue(AmazonS3FollowRedirects.frNever)]
		[Category("AmazonS3")]
		[Description("Determines what happens when the server issues a redirect.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public AmazonS3FollowRedirects FollowRedirects {			
			get {
				try {
				return (AmazonS3FollowRedirects)obj.xO();				} catch (ApiException ex) {
					throw new CloudStorageException(ex, "AmazonS3"); }
			}
			set {
				try {
					obj.JG((int)value);				} catch (ApiException ex) {
					throw new CloudStorageException(ex, "AmazonS3"); }
			 }
		}

		/// <summary>
		/// There is no setter; ReadOnly and Hidden keep it uneditable in the grid and out of
		/// designer code, since its value comes from obj when read.
		/// </summary>
		[DefaultValue(true)]
		[Category("AmazonS3")]
		[Description("The current status of the component.")]
		[ReadOnly(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool Idle {			
			get {
				try {
				return obj.mR();				} catch (ApiException ex) {
					throw new CloudStorageException(ex, "AmazonS3"); }
			}
		}

		/// <summary>
		/// The setter casts obj to ComponentSettings so that r(string) resolves against that type.
		/// ObjectMarker calls r(value) on the uncast obj, so removing this cast would change which
		/// member receives the path.
		/// </summary>
		[Browsable(true)]
		[DefaultValue("")]
		[Category("AmazonS3")]
		[Description("The location of the local file.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public string LocalFile {			
			get {
				try {
				return obj.x();				} catch (ApiException ex) {
					throw new CloudStorageException(ex, "AmazonS3"); }
			}
			set {
				try {
					((ComponentSettings)obj).r(value);				} catch (ApiException ex) {
					throw new CloudStorageException(ex, "AmazonS3"); }
			 }
		}

		/// <summary>
		/// Passed straight to obj with no checking here; a bad host value can only surface as an
		/// ApiException from obj.
		/// </summary>
		[Browsable(true)]
		[DefaultValue("")]
		[Category("AmazonS3")]
		[Description("The name of the local host or user-assigned IP interface through which connections are initiated or accepted.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string LocalHost {			
			get {
				try {
				return obj.jf();				} catch (ApiException ex) {
					throw new CloudStorageException(ex, "AmazonS3"); }
			}
			set {
				try {
					obj.hw(value);				} catch (ApiException ex) {
					throw new CloudStorageException(ex, "AmazonS3"); }
			 }
		}

		/// <summary>
		/// Like Buckets, each read returns a fresh S3MetadataList, but it passes false instead of
		/// true. Content serialization lets the designer persist the items inside the list.
		/// </summary>
		[Category("AmazonS3")]
		[Description("A collection of metadata items.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Browsable(false)]
		public S3MetadataList Metadata {			
			get {
				try {
					var list = obj.F();
					return new S3MetadataList(list, false);
				} catch (ApiException ex) {
					throw new CloudStorageException(ex, "AmazonS3"); }
			 }
		}

		/// <summary>
		/// The setter stores a clone, so changing the caller's array afterwards does not affect
		/// what was handed to obj, and null passes through as null. The getter returns whatever
		/// obj.B() yields, with no copy made here.
		/// </summary>
		[Category("AmazonS3")]
		[Description("The data that was downloaded, or that should be uploaded.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public byte[] ObjectDataB {			
			get {
				try {
				return obj.B();				} catch (ApiException ex) {
					throw new CloudStorageException(ex, "AmazonS3"); }
			}
			set {
				try {
					obj.H(value == null ? null : (byte[])value.Clone());				} catch (ApiException ex) {
					throw new CloudStorageException(ex, "AmazonS3"); }
			 }
		}

		/// <summary>
		/// A text form of the same data as ObjectDataB. Both setters feed obj.H and both getters
		/// read obj.B(). Reads and writes both pass the value of ((ComponentCore)obj).k(), the same
		/// value the Fire methods stamp on event args as Charset.
		/// </summary>
		[Category("AmazonS3")]
		[Description("The data that was downloaded, or that should be uploaded.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DefaultValue("")]
		[Browsable(false)]
		public string ObjectData {			
			get {
				try {
				return TextCodec.T(obj.B(), ((ComponentCore)obj).k());				} catch (ApiException ex) {
					throw new CloudStorageException(ex, "AmazonS3"); }
			}
			set {
				try {
					obj.H(TextCodec.M(value, ((ComponentCore)obj).k()));				} catch (ApiException ex) {
					throw new CloudStorageException(ex, "AmazonS3"); }
			 }
		}

		/// <summary>
		/// Passes the array, offset and length to ByteSegmentFactory.c instead of cloning the whole
		/// array as the ObjectDataB setter does. This method does no bounds check of its own on
		/// offset or length.
		/// </summary>
		public void SetObjectData(byte[] value, int offset, int length) {
			try {
				obj.H(ByteSegmentFactory.c(value, offset, length));			} catch (ApiException ex) {
				throw new CloudStorageException(ex, "AmazonS3"); }
		}

		/// <summary>
		/// Plain pass-through, hidden from designer serialization. Its getter is Qv and its setter
		/// is W(string), an overload distinct from the parameterless W() that Buckets uses.
		/// </summary>
		[Browsable(false)]
		[DefaultValue("")]
		[Category("AmazonS3")]
		[Description("The delimiter string to use when listing objects.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string ObjectDelimiter {			
			get {
				try {
				return obj.Qv();				} catch (ApiException ex) {
					throw new CloudStorageException(ex, "AmazonS3"); }
			}
			set {
				try {
					obj.W(value);				} catch (ApiException ex) {
					throw new CloudStorageException(ex, "AmazonS3"); }
			 }
		}

		/// <summary>
		/// Passed through unchanged. Its setter is the uncast obj.r(string), not the
		/// ComponentSettings r that LocalFile uses.
		/// </summary>
		[Browsable(false)]
		[DefaultValue("")]
		[Category("AmazonS3")]
		[Description("A marker indicating what page of objects to return next.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string ObjectMarker {			
			get {
				try {
				return obj.QQ();				} catch (ApiException ex) {
					throw new CloudStorageException(ex, "AmazonS3"); }
			}
			set {
				try {
					obj.r(value);				} catch (ApiException ex) {
					throw new CloudStorageException(ex, "AmazonS3"); }
			 }
		}

		#endregion Properties

		#region Event wrappers
		/// <summary>
		/// Handlers are added without a lock. Delegate.Combine builds a new delegate from the value
		/// read, and CompareExchange installs it only if jhg still holds that value. If another
		/// thread changed jhg in between, the loop retries with the value it found, so no
		/// concurrent add or remove is lost. Every event below uses this pattern on its own field.
		/// </summary>
		[Description("Fires once for every part returned when listing a multipart upload's parts.")]
		public event EventHandler<AmazonS3PartListEventArgs> OnPartList
		{
			add { EventHandler<AmazonS3PartListEventArgs> previousHandler = jhg;
			EventHandler<AmazonS3PartListEventArgs> expectedHandler;
			do {
				expectedHandler = previousHandler;
				EventHandler<AmazonS3PartListEventArgs> newHandler = (EventHandler<AmazonS3PartListEventArgs>) Delegate.Combine(expectedHandler, value);
				previousHandler = Interlocked.CompareExchange(ref jhg, newHandler, expectedHandler);
			} while (!ReferenceEquals(previousHandler, expectedHandler)); }
			
			// Delegate.Remove drops the last matching entry. Removing a handler that was never
			// added returns an equal delegate, so the swap succeeds with no change, and removing
			// the only handler sets jhg back to null.
			remove { EventHandler<AmazonS3PartListEventArgs> previousHandler = jhg;
			EventHandler<AmazonS3PartListEventArgs> expectedHandler;
			do {
				expectedHandler = previousHandler;
				EventHandler<AmazonS3PartListEventArgs> newHandler = (EventHandler<AmazonS3PartListEventArgs>) Delegate.Remove(expectedHandler, value);
				previousHandler = Interlocked.CompareExchange(ref jhg, newHandler, expectedHandler);
			} while (!ReferenceEquals(previousHandler, expectedHandler)); }
		}
		/// <summary>
		/// Does nothing when no handler is attached. Otherwise it fills the args from the raw
		/// values. It runs the handlers on the calling thread when InvokeThrough is null or already
		/// current, and through InvokeEvent otherwise. Any exception from a handler, including one
		/// rethrown by InvokeEvent, is wrapped with code -1, reported to the error event and passed
		/// to obj.B.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FirePartList(int partNumber, string objectName, string lastModified, long size, string ETag, string ownerId, string ownerName) {
			if (jhg != null) {
				AmazonS3PartListEventArgs args = new AmazonS3PartListEventArgs();
				args.Charset = ((ComponentCore)obj).k();
				args._PartNumber = partNumber;
				args._ObjectName = objectName;
				args._LastModified = lastModified;
				args._Size = size;
				args._ETag = ETag;
				args._OwnerId = ownerId;
				args._OwnerName = ownerName;
				try {
					// invoker is compared to SynchronizationContext.Current by reference. A thread
					// already running in that context therefore calls the handlers directly
					// instead of posting to itself and then waiting for the result.
					bool isInvokeRequired = (invoker != null) && (invoker != SynchronizationContext.Current);
					if (isInvokeRequired) {
						InvokeEvent(jhg, args);
					} else {
						jhg(this, args);
					}
				} catch (Exception exception) {
					// The handler's exception becomes the inner exception. The catch does not
					// rethrow, so control returns normally to whoever called FirePartList once
					// obj.B(ce) returns.
					ApiException ce = new ApiException(exception, -1, "An unhandled error occurred in the PartList event handler: " + exception.Message);
					ReportEventError(ce);
					obj.B(ce);
				}
			}
		}
		[Description("Fires once for each common prefix returned when listing objects.")]
		public event EventHandler<AmazonS3PrefixListEventArgs> OnPrefixList
		{
			add { EventHandler<AmazonS3PrefixListEventArgs> previousHandler = jhh;
			EventHandler<AmazonS3PrefixListEventArgs> expectedHandler;
			do {
				expectedHandler = previousHandler;
				EventHandler<AmazonS3PrefixListEventArgs> newHandler = (EventHandler<AmazonS3PrefixListEventArgs>) Delegate.Combine(expectedHandler, value);
				previousHandler = Interlocked.CompareExchange(ref jhh, newHandler, expectedHandler);
			} while (!ReferenceEquals(previousHandler, expectedHandler)); }
			
			remove { EventHandler<AmazonS3PrefixListEventArgs> previousHandler = jhh;
			EventHandler<AmazonS3PrefixListEventArgs> expectedHandler;
			do {
				expectedHandler = previousHandler;
				EventHandler<AmazonS3PrefixListEventArgs> newHandler = (EventHandler<AmazonS3PrefixListEventArgs>) Delegate.Remove(expectedHandler, value);
				previousHandler = Interlocked.CompareExchange(ref jhh, newHandler, expectedHandler);
			} while (!ReferenceEquals(previousHandler, expectedHandler)); }
		}
		/// <summary>
		/// Same flow as FirePartList, with the bucket name and prefix as the only payload.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FirePrefixList(string bucketName, string prefix) {
			if (jhh != null) {
				AmazonS3PrefixListEventArgs args = new AmazonS3PrefixListEventArgs();
				args.Charset = ((ComponentCore)obj).k();
				args._BucketName = bucketName;
				args._Prefix = prefix;
				try {
					bool isInvokeRequired = (invoker != null) && (invoker != SynchronizationContext.Current);
					if (isInvokeRequired) {
						InvokeEvent(jhh, args);
					} else {
						jhh(this, args);
					}
				} catch (Exception exception) {
					ApiException ce = new ApiException(exception, -1, "An unhandled error occurred in the PrefixList event handler: " + exception.Message);
					ReportEventError(ce);
					obj.B(ce);
				}
			}
		}
		[Description("Fires during an upload or download to indicate transfer progress.")]
		public event EventHandler<AmazonS3ProgressEventArgs> OnProgress
		{
			add { EventHandler<AmazonS3ProgressEventArgs> previousHandler = jhi;
			EventHandler<AmazonS3ProgressEventArgs> expectedHandler;
			do {
				expectedHandler = previousHandler;
				EventHandler<AmazonS3ProgressEventArgs> newHandler = (EventHandler<AmazonS3ProgressEventArgs>) Delegate.Combine(expectedHandler, value);
				previousHandler = Interlocked.CompareExchange(ref jhi, newHandler, expectedHandler);
			} while (!ReferenceEquals(previousHandler, expectedHandler)); }
			
			remove { EventHandler<AmazonS3ProgressEventArgs> previousHandler = jhi;
			EventHandler<AmazonS3ProgressEventArgs> expectedHandler;
			do {
				expectedHandler = previousHandler;
				EventHandler<AmazonS3ProgressEventArgs> newHandler = (EventHandler<AmazonS3ProgressEventArgs>) Delegate.Remove(expectedHandler, value);
				previousHandler = Interlocked.CompareExchange(ref jhi, newHandler, expectedHandler);
			} while (!ReferenceEquals(previousHandler, expectedHandler)); }
		}
		/// <summary>
		/// Same flow. The four values are copied as given, so percentDone is not recomputed here
		/// from bytesTransferred and totalBytes.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireProgress(int direction, long bytesTransferred, long totalBytes, int percentDone) {
			if (jhi != null) {
				AmazonS3ProgressEventArgs args = new AmazonS3ProgressEventArgs();
				args.Charset = ((ComponentCore)obj).k();
				args._Direction = direction;
				args._BytesTransferred = bytesTransferred;
				args._TotalBytes = totalBytes;
				args._PercentDone = percentDone;
				try {
					bool isInvokeRequired = (invoker != null) && (invoker != SynchronizationContext.Current);
					if (isInvokeRequired) {
						InvokeEvent(jhi, args);
					} else {
						jhi(this, args);
					}
				} catch (Exception exception) {
					ApiException ce = new ApiException(exception, -1, "An unhandled error occurred in the Progress event handler: " + exception.Message);
					ReportEventError(ce);
					obj.B(ce);
				}
			}
		}
		[Description("Fired after the server presents its certificate to the client.")]
		public event EventHandler<AmazonS3SSLServerAuthenticationEventArgs> OnSSLServerAuthentication
		{
			add { EventHandler<AmazonS3SSLServerAuthenticationEventArgs> previousHandler = jhj;
			EventHandler<AmazonS3SSLServerAuthenticationEventArgs> expectedHandler;
			do {
				expectedHandler = previousHandler;
				EventHandler<AmazonS3SSLServerAuthenticationEventArgs> newHandler = (EventHandler<AmazonS3SSLServerAuthenticationEventArgs>) Delegate.Combine(expectedHandler, value);
				previousHandler = Interlocked.CompareExchange(ref jhj, newHandler, expectedHandler);
			} while (!ReferenceEquals(previousHandler, expectedHandler)); }
			
			remove { EventHandler<AmazonS3SSLServerAuthenticationEventArgs> previousHandler = jhj;
			EventHandler<AmazonS3SSLServerAuthenticationEventArgs> expectedHandler;
			do {
				expectedHandler = previousHandler;
				EventHandler<AmazonS3SSLServerAuthenticationEventArgs> newHandler = (EventHandler<AmazonS3SSLServerAuthenticationEventArgs>) Delegate.Remove(expectedHandler, value);
				previousHandler = Interlocked.CompareExchange(ref jhj, newHandler, expectedHandler);
			} while (!ReferenceEquals(previousHandler, expectedHandler)); }
		}
		/// <summary>
		/// accept is an in-out array that must have at least one element once a handler is
		/// attached. accept[0] seeds the args, and the handler's final choice is written back
		/// afterwards. With no handler attached, accept is never touched and the caller's initial
		/// value stands as the decision.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
			if (jhj != null) {
				AmazonS3SSLServerAuthenticationEventArgs args = new AmazonS3SSLServerAuthenticationEventArgs();
				args.Charset = ((ComponentCore)obj).k();
				args._CertEncodedB = certEncoded;
				args._CertSubject = certSubject;
				args._CertIssuer = certIssuer;
				args._Status = status;
				args._Accept = accept[0];
				try {
					bool isInvokeRequired = (invoker != null) && (invoker != SynchronizationContext.Current);
					if (isInvokeRequired) {
						InvokeEvent(jhj, args);
					} else {
						jhj(this, args);
					}
				} catch (Exception exception) {
					ApiException ce = new ApiException(exception, -1, "An unhandled error occurred in the SSLServerAuthentication event handler: " + exception.Message);
					ReportEventError(ce);
					obj.B(ce);
				}
				// This runs after the catch, so a handler that set Accept and then threw still has
				// its choice returned. On the InvokeEvent path it runs only after the posted call
				// has finished.
				accept[0] = args._Accept;
			}
		}
		[Description("Fired when secure connection progress messages are available.")]
		public event EventHandler<AmazonS3SSLStatusEventArgs> OnSSLStatus
		{
			add { EventHandler<AmazonS3SSLStatusEventArgs> previousHandler = jhk;
			EventHandler<AmazonS3SSLStatusEventArgs> expectedHandler;
			do {
				expectedHandler = previousHandler;
				EventHandler<AmazonS3SSLStatusEventArgs> newHandler = (EventHandler<AmazonS3SSLStatusEventArgs>) Delegate.Combine(expectedHandler, value);
				previousHandler = Interlocked.CompareExchange(ref jhk, newHandler, expectedHandler);
			} while (!ReferenceEquals(previousHandler, expectedHandler)); }
			
			remove { EventHandler<AmazonS3SSLStatusEventArgs> previousHandler = jhk;
			EventHandler<AmazonS3SSLStatusEventArgs> expectedHandler;
			do {
				expectedHandler = previousHandler;
				EventHandler<AmazonS3SSLStatusEventArgs> newHandler = (EventHandler<AmazonS3SSLStatusEventArgs>) Delegate.Remove(expectedHandler, value);
				previousHandler = Interlocked.CompareExchange(ref jhk, newHandler, expectedHandler);
			} while (!ReferenceEquals(previousHandler, expectedHandler)); }
		}
		/// <summary>
		/// Same flow as FirePartList, with a single message string.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLStatus(string message) {
			if (jhk != null) {
				AmazonS3SSLStatusEventArgs args = new AmazonS3SSLStatusEventArgs();
				args.Charset = ((ComponentCore)obj).k();
				args._Message = message;
				try {
					bool isInvokeRequired = (invoker != null) && (invoker != SynchronizationContext.Current);
					if (isInvokeRequired) {
						InvokeEvent(jhk, args);
					} else {
						jhk(this, args);
					}
				} catch (Exception exception) {
					ApiException ce = new ApiException(exception, -1, "An unhandled error occurred in the SSLStatus event handler: " + exception.Message);
					ReportEventError(ce);
					obj.B(ce);
				}
			}
		}
		[Description("This event fires when a document starts transferring (after the headers).")]
		public event EventHandler<AmazonS3StartTransferEventArgs> OnStartTransfer
		{
			add { EventHandler<AmazonS3StartTransferEventArgs> previousHandler = jhl;
			EventHandler<AmazonS3StartTransferEventArgs> expectedHandler;
			do {
				expectedHandler = previousHandler;
				EventHandler<AmazonS3StartTransferEventArgs> newHandler = (EventHandler<AmazonS3StartTransferEventArgs>) Delegate.Combine(expectedHandler, value);
				previousHandler = Interlocked.CompareExchange(ref jhl, newHandler, expectedHandler);
			} while (!ReferenceEquals(previousHandler, expectedHandler)); }
			
			remove { EventHandler<AmazonS3StartTransferEventArgs> previousHandler = jhl;
			EventHandler<AmazonS3StartTransferEventArgs> expectedHandler;
			do {
				expectedHandler = previousHandler;
				EventHandler<AmazonS3StartTransferEventArgs> newHandler = (EventHandler<AmazonS3StartTransferEventArgs>) Delegate.Remove(expectedHandler, value);
				previousHandler = Interlocked.CompareExchange(ref jhl, newHandler, expectedHandler);
			} while (!ReferenceEquals(previousHandler, expectedHandler)); }
		}
		/// <summary>
		/// Same flow; only the direction is passed.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireStartTransfer(int direction) {
			if (jhl != null) {
				AmazonS3StartTransferEventArgs args = new AmazonS3StartTransferEventArgs();
				args.Charset = ((ComponentCore)obj).k();
				args._Direction = direction;
				try {
					bool isInvokeRequired = (invoker != null) && (invoker != SynchronizationContext.Current);
					if (isInvokeRequired) {
						InvokeEvent(jhl, args);
					} else {
						jhl(this, args);
					}
				} catch (Exception exception) {
					ApiException ce = new ApiException(exception, -1, "An unhandled error occurred in the StartTransfer event handler: " + exception.Message);
					ReportEventError(ce);
					obj.B(ce);
				}
			}
		}
		[Description("Fired while a document transfers (delivers document).")]
		public event EventHandler<AmazonS3TransferEventArgs> OnTransfer
		{
			add { EventHandler<AmazonS3TransferEventArgs> previousHandler = jhm;
			EventHandler<AmazonS3TransferEventArgs> expectedHandler;
			do {
				expectedHandler = previousHandler;
				EventHandler<AmazonS3TransferEventArgs> newHandler = (EventHandler<AmazonS3TransferEventArgs>) Delegate.Combine(expectedHandler, value);
				previousHandler = Interlocked.CompareExchange(ref jhm, newHandler, expectedHandler);
			} while (!ReferenceEquals(previousHandler, expectedHandler)); }
			
			remove { EventHandler<AmazonS3TransferEventArgs> previousHandler = jhm;
			EventHandler<AmazonS3TransferEventArgs> expectedHandler;
			do {
				expectedHandler = previousHandler;
				EventHandler<AmazonS3TransferEventArgs> newHandler = (EventHandler<AmazonS3TransferEventArgs>) Delegate.Remove(expectedHandler, value);
				previousHandler = Interlocked.CompareExchange(ref jhm, newHandler, expectedHandler);
			} while (!ReferenceEquals(previousHandler, expectedHandler)); }
		}
		/// <summary>
		/// Same flow. text is assigned to the args without a copy here, unlike the ObjectDataB
		/// setter, which clones.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text) {
			if (jhm != null) {
				AmazonS3TransferEventArgs args = new AmazonS3TransferEventArgs();
				args.Charset = ((ComponentCore)obj).k();
				args._Direction = direction;
				args._BytesTransferred = bytesTransferred;
				args._PercentDone = percentDone;
				args._TextB = text;
				try {
					bool isInvokeRequired = (invoker != null) && (invoker != SynchronizationContext.Current);
					if (isInvokeRequired) {
						InvokeEvent(jhm, args);
					} else {
						jhm(this, args);
					}
				} catch (Exception exception) {
					ApiException ce = new ApiException(exception, -1, "An unhandled error occurred in the Transfer event handler: " + exception.Message);
					ReportEventError(ce);
					obj.B(ce);
				}
			}
		}
		/// <summary>
		/// Raises the error event directly on the current thread, without going through
		/// InvokeThrough, and only when a handler is attached. An exception from that handler is
		/// not caught here, so it escapes the Fire method's catch block before obj.B is called.
		/// </summary>
		private void ReportEventError(ApiException ce) {
			if (jha != null) {
				AmazonS3ErrorEventArgs errorEvent = new AmazonS3ErrorEventArgs();
				errorEvent._ErrorCode = ce.c();
				errorEvent._Description = ce.J();
				jha(this, errorEvent);
			}
		}

		/// <summary>
		/// Held only in invoker. The default, null, makes every Fire method call handlers on
		/// whichever thread fired the event. Each Fire method reads invoker at call time, so a
		/// change applies from the next event on.
		/// </summary>
		[DefaultValue(null)]
		[Browsable(true)]
		[Description("If set to a valid Control, all event calls are synchronized through it.")]
		public SynchronizationContext InvokeThrough {
			get { return invoker; }
			set { invoker = value; }
		}

		/// <summary>
		/// Turns the asynchronous Post into a blocking call. It posts the handler invocation to
		/// invoker, then loops on ThreadWaiter.K with syncObj and 10 until the posted code sets
		/// finished. The finally block sets the flag whether or not the handler threw, so the loop
		/// cannot wait on a handler that failed.
		/// </summary>
		private void InvokeEvent(System.Delegate onEventDelegate, object onEventArgs) {
			lock (syncObj) {
				Boolean finished = false;
				Exception handlerError = null;
				// The lambda's parameter obj receives the null state passed to Post and hides the
				// field obj inside the callback; the callback uses only this and the captured
				// arguments.
				invoker.Post(obj => {
					try {
						onEventDelegate.DynamicInvoke(new object[] {this, onEventArgs});
					} catch (Exception ex) {
						// DynamicInvoke wraps a handler's exception in TargetInvocationException.
						// Unwrapping it lets the Fire method's message quote the handler's own
						// error text rather than the reflection wrapper's.
						handlerError = (ex is System.Reflection.TargetInvocationException && ex.InnerException != null) ? ex.InnerException : ex;
					} finally {
						finished = true;
					}
				}, null);
				while (!finished) {
					ThreadWaiter.K(syncObj, 10);
				}
				// A handler's exception is rethrown here, where the Fire method's catch reports it.
				if (handlerError != null) throw handlerError;
			}
		}

		#endregion Event wrappers

		/// <summary>
		/// Not stored on the component itself: the getter reads ((ComponentCore)obj).p() and the
		/// setter passes the value to obj.X. It is hidden from the grid and from designer code.
		/// </summary>
		[Browsable(false)]
		[Description("Gets or sets an object that can be used to synchronize access to this component.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public object SyncRoot {
			get { return ((ComponentCore)obj).p(); }
			set { obj.X(value); }
		}

	}
}
