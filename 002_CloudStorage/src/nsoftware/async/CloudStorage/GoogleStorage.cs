#pragma warning disable 1591

namespace nsoftware.@async.CloudStorage {

using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading;

using global::CloudStorage;

  public partial class GoogleStorage : Component, ICloudStorageClient, ICloudComponentCore, ICloudEventSource, IEventSource, IStorageClient {

    /// <summary>
    /// Simulates a call to the ObjectList event.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireObjectList(string bucketName, string objectName, string lastModified, long size, string ETag, string ownerId, string ownerName, string uploadId, string versionId, bool latestVersion, bool deleted) {
      // With no subscribers nothing is built or raised, so the event argument is never allocated
      // and no error can be reported.
      if (lwg != null) {
        GoogleStorageObjectListEventArgs e = new GoogleStorageObjectListEventArgs();
        // The character set is taken from the core before the fields are filled, so that string
        // values in the argument can be read in that encoding.
        e.Charset = ((ComponentCore)obj).k();
        e._BucketName = bucketName;
        e._ObjectName = objectName;
        e._LastModified = lastModified;
        e._Size = size;
        e._ETag = ETag;
        e._OwnerId = ownerId;
        e._OwnerName = ownerName;
        e._UploadId = uploadId;
        e._VersionId = versionId;
        e._LatestVersion = latestVersion;
        e._Deleted = deleted;

        try {
          // When a context is set and the caller is not already on it, dispatch goes through that
          // context. When no context is set, or the caller is already on it, the handler is called
          // directly, which avoids posting to the current context and waiting on it.
          if ((invoker != null) && (invoker != SynchronizationContext.Current)) {
            InvokeEvent(lwg, e);
          } else {
            lwg(this, e);
          }
        } catch (Exception ex) {
          ApiException ce = new ApiException(ex, -1, "An unhandled error occurred in the ObjectList event handler: " + ex.Message);
          ReportEventError(ce);
          obj.B(ce);
        }
      }
    }

    /// <summary>
    /// Fires once for every part returned when listing a multipart upload's parts.
    /// </summary>
    /// <remarks>
    /// The PartList event handler receives an argument of type GoogleStoragePartListEventArgs 
    /// that contains event details. The event handler declaration follows:
    /// <code>
    /// public HandlePartList(object sender, GoogleStoragePartListEventArgs e);
    /// </code>
    /// </remarks>
    [Description("Fires once for every part returned when listing a multipart upload's parts.")]
    public event EventHandler<GoogleStoragePartListEventArgs> OnPartList {
      // Subscriptions are stored in a private delegate field that FirePartList reads, so adding or
      // removing handlers here only affects later firings.
      add { lwh += value; }
      remove { lwh -= value; }
    }

    /// <summary>
    /// Simulates a call to the PartList event.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FirePartList(int partNumber, string objectName, string lastModified, long size, string ETag, string ownerId, string ownerName) {
      if (lwh != null) {
        GoogleStoragePartListEventArgs e = new GoogleStoragePartListEventArgs();
        e.Charset = ((ComponentCore)obj).k();
        e._PartNumber = partNumber;
        e._ObjectName = objectName;
        e._LastModified = lastModified;
        e._Size = size;
        e._ETag = ETag;
        e._OwnerId = ownerId;
        e._OwnerName = ownerName;

        try {
          if ((invoker != null) && (invoker != SynchronizationContext.Current)) {
            InvokeEvent(lwh, e);
          } else {
            lwh(this, e);
          }
        } catch (Exception ex) {
          ApiException ce = new ApiException(ex, -1, "An unhandled error occurred in the PartList event handler: " + ex.Message);
          ReportEventError(ce);
          obj.B(ce);
        }
      }
    }

    /// <summary>
    /// Fires once for each common prefix returned when listing objects.
    /// </summary>
    /// <remarks>
    /// The PrefixList event handler receives an argument of type GoogleStoragePrefixListEventArgs 
    /// that contains event details. The event handler declaration follows:
    /// <code>
    /// public HandlePrefixList(object sender, GoogleStoragePrefixListEventArgs e);
    /// </code>
    /// </remarks>
    [Description("Fires once for each common prefix returned when listing objects.")]
    public event EventHandler<GoogleStoragePrefixListEventArgs> OnPrefixList {
      // Handlers are stored in the field that FirePrefixList checks before it raises the event.
      add { lwi += value; }
      remove { lwi -= value; }
    }

    /// <summary>
    /// Simulates a call to the PrefixList event.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FirePrefixList(string bucketName, string prefix) {
      if (lwi != null) {
        GoogleStoragePrefixListEventArgs e = new GoogleStoragePrefixListEventArgs();
        e.Charset = ((ComponentCore)obj).k();
        e._BucketName = bucketName;
        e._Prefix = prefix;

        try {
          if ((invoker != null) && (invoker != SynchronizationContext.Current)) {
            InvokeEvent(lwi, e);
          } else {
            lwi(this, e);
          }
        } catch (Exception ex) {
          ApiException ce = new ApiException(ex, -1, "An unhandled error occurred in the PrefixList event handler: " + ex.Message);
          ReportEventError(ce);
          obj.B(ce);
        }
      }
    }

    /// <summary>
    /// Fires during an upload or download to indicate transfer progress.
    /// </summary>
    /// <remarks>
    /// The Progress event fires periodically when data is transferred to indicate the progress of the
    /// transfer. The event fires for both downloads and uploads.
    ///
    /// The Progress event handler receives an argument of type GoogleStorageProgressEventArgs that
    /// contains event details. The event handler declaration follows:
    /// <code>
    /// void Component_Progress(object sender, GoogleStorageProgressEventArgs e)
    /// </code>
    /// </remarks>
    [Description("Fires during an upload or download to indicate transfer progress.")]
    public event EventHandler<GoogleStorageProgressEventArgs> OnProgress {
      // Handlers are stored in the field that FireProgress checks before it raises the event.
      add { lwj += value; }
      remove { lwj -= value; }
    }

    /// <summary>
    /// Simulates a call to the Progress event.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireProgress(int direction, long bytesTransferred, long totalBytes, int percentDone) {
      if (lwj != null) {
        GoogleStorageProgressEventArgs e = new GoogleStorageProgressEventArgs();
        e.Charset = ((ComponentCore)obj).k();
        e._Direction = direction;
        e._BytesTransferred = bytesTransferred;
        e._TotalBytes = totalBytes;
        e._PercentDone = percentDone;

        try {
          if ((invoker != null) && (invoker != SynchronizationContext.Current)) {
            InvokeEvent(lwj, e);
          } else {
            lwj(this, e);
          }
        } catch (Exception ex) {
          ApiException ce = new ApiException(ex, -1, "An unhandled error occurred in the Progress event handler: " + ex.Message);
          ReportEventError(ce);
          obj.B(ce);
        }
      }
    }

    /// <summary>
    /// Fired after the server presents its certificate to the client.
    /// </summary>
    /// <remarks>
    /// This event fires when the server presents its certificate for
    /// verification. You can examine the certificate in the CertEncoded parameter.
    ///
    /// The SSLServerAuthentication event handler receives an argument of type
    /// GoogleStorageSSLServerAuthenticationEventArgs that contains event details. The event
    /// handler's declaration follows:
    /// <code>
    /// void Component_SSLServerAuthentication(object sender, GoogleStorageSSLServerAuthenticationEventArgs e)
    /// </code>
    /// </remarks>
    [Description("Fired after the server presents its certificate to the client.")]
    public event EventHandler<GoogleStorageSSLServerAuthenticationEventArgs> OnSSLServerAuthentication {
      // Handlers are stored in the field that FireSSLServerAuthentication checks. With no handler
      // attached, the accept value passed by the caller is left untouched.
      add { lwk += value; }
      remove { lwk -= value; }
    }

    /// <summary>
    /// Simulates a call to the SSLServerAuthentication event.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
      if (lwk != null) {
        GoogleStorageSSLServerAuthenticationEventArgs e = new GoogleStorageSSLServerAuthenticationEventArgs();
        e.Charset = ((ComponentCore)obj).k();
        e._CertEncodedB = certEncoded;
        e._CertSubject = certSubject;
        e._CertIssuer = certIssuer;
        e._Status = status;
        // The accept flag is passed in as a one-element array so it can act as an in/out value.
        // The caller's array must have at least one element, or indexing it throws before any
        // handler runs.
        e._Accept = accept[0];

        try {
          if ((invoker != null) && (invoker != SynchronizationContext.Current)) {
            InvokeEvent(lwk, e);
          } else {
            lwk(this, e);
          }
        } catch (Exception ex) {
          ApiException ce = new ApiException(ex, -1, "An unhandled error occurred in the SSLServerAuthentication event handler: " + ex.Message);
          ReportEventError(ce);
          obj.B(ce);
        }
        // Copied back after the try/catch, so any value the handler wrote to Accept is returned to
        // the caller even if the handler threw afterwards. The caller's initial value is kept when
        // the handler leaves Accept unchanged.
        accept[0] = e._Accept;
      }
    }

    /// <summary>
    /// Fired when secure connection progress messages are available.
    /// </summary>
    /// <remarks>
    /// This event is fired with progress messages as the secure connection
    /// is being established.
    ///
    /// The SSLStatus event handler receives an argument of type GoogleStorageSSLStatusEventArgs that
    /// contains event details. The event handler's declaration follows:
    /// <code>
    /// void Component_SSLStatus(object sender, GoogleStorageSSLStatusEventArgs e)
    /// </code>
    /// </remarks>
    [Description("Fired when secure connection progress messages are available.")]
    public event EventHandler<GoogleStorageSSLStatusEventArgs> OnSSLStatus {
      // Handlers are stored in the field that FireSSLStatus checks before it raises the event.
      add { lwl += value; }
      remove { lwl -= value; }
    }

    /// <summary>
    /// Simulates a call to the SSLStatus event.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireSSLStatus(string message) {
      if (lwl != null) {
        GoogleStorageSSLStatusEventArgs e = new GoogleStorageSSLStatusEventArgs();
        e.Charset = ((ComponentCore)obj).k();
        e._Message = message;

        try {
          if ((invoker != null) && (invoker != SynchronizationContext.Current)) {
            InvokeEvent(lwl, e);
          } else {
            lwl(this, e);
          }
        } catch (Exception ex) {
          ApiException ce = new ApiException(ex, -1, "An unhandled error occurred in the SSLStatus event handler: " + ex.Message);
          ReportEventError(ce);
          obj.B(ce);
        }
      }
    }

    /// <summary>
    /// This event fires when a document starts transferring (after the headers).
    /// </summary>
    /// <remarks>
    /// The Direction argument indicates whether this event is fired during a download or an upload.
    /// The StartTransfer event handler receives an argument of type GoogleStorageStartTransferEventArgs that
    /// contains event details.  The event handler declaration follows:
    /// <code>	
    /// public HandleStartTransfer(object sender, GoogleStorageStartTransferEventArgs e);
    /// </code>
    /// </remarks>
    [Description("This event fires when a document starts transferring (after the headers).")]
    public event EventHandler<GoogleStorageStartTransferEventArgs> OnStartTransfer {
      // Handlers are stored in the field that FireStartTransfer checks before it raises the event.
      add { lwm += value; }
      remove { lwm -= value; }
    }

    /// <summary>
    /// Simulates a call to the StartTransfer event.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireStartTransfer(int direction) {
      if (lwm != null) {
        GoogleStorageStartTransferEventArgs e = new GoogleStorageStartTransferEventArgs();
        e.Charset = ((ComponentCore)obj).k();
        e._Direction = direction;

        try {
          if ((invoker != null) && (invoker != SynchronizationContext.Current)) {
            InvokeEvent(lwm, e);
          } else {
            lwm(this, e);
          }
        } catch (Exception ex) {
          ApiException ce = new ApiException(ex, -1, "An unhandled error occurred in the StartTransfer event handler: " + ex.Message);
          ReportEventError(ce);
          obj.B(ce);
        }
      }
    }

    /// <summary>
    /// Fired while a document transfers (delivers document).
    /// </summary>
    /// <remarks>
    /// The Direction argument indicates whether this event is fired during a download or an upload.
    /// The Transfer event handler receives an argument of type GoogleStorageTransferEventArgs that contains event details.
    /// <code>
    /// public HandleTransfer(object sender, GoogleStorageTransferEventArgs e);
    /// </code>
    /// </remarks>
    [Description("Fired while a document transfers (delivers document).")]
    public event EventHandler<GoogleStorageTransferEventArgs> OnTransfer {
      // Handlers are stored in the field that FireTransfer checks before it raises the event.
      add { lwn += value; }
      remove { lwn -= value; }
    }

    /// <summary>
    /// Simulates a call to the Transfer event.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text) {
      if (lwn != null) {
        GoogleStorageTransferEventArgs e = new GoogleStorageTransferEventArgs();
        e.Charset = ((ComponentCore)obj).k();
        e._Direction = direction;
        e._BytesTransferred = bytesTransferred;
        e._PercentDone = percentDone;
        // The byte array is assigned by reference, not copied, so a handler sees the caller's
        // buffer as it is.
        e._TextB = text;

        try {
          if ((invoker != null) && (invoker != SynchronizationContext.Current)) {
            InvokeEvent(lwn, e);
          } else {
            lwn(this, e);
          }
        } catch (Exception ex) {
          ApiException ce = new ApiException(ex, -1, "An unhandled error occurred in the Transfer event handler: " + ex.Message);
          ReportEventError(ce);
          obj.B(ce);
        }
      }
    }

    /// <summary>
    /// Raises the Error event directly on the current thread, not through InvokeThrough. If there
    /// are no Error subscribers, the failure is only passed on to the core.
    /// </summary>
    private void ReportEventError(ApiException ce) {
      if (lwb != null) {
        GoogleStorageErrorEventArgs e = new GoogleStorageErrorEventArgs();
        e._ErrorCode = ce.c();
        e._Description = ce.J();
        // This call is not wrapped in a try/catch. An exception from an Error handler propagates
        // out of the catch block in the Fire method, and the core call that follows it is skipped.
        lwb(this, e);
      }
    }

    /// <summary>
    /// Despite the wording of the description, this property takes a SynchronizationContext, not a
    /// Control. A null value means handlers run on whatever thread fires the event.
    /// </summary>
    [Description("If set to a valid Control, all event calls are synchronized through it.")]
    [Browsable(true)]
    [DefaultValue(null)]
    public SynchronizationContext InvokeThrough {
      get { return invoker; }
      set { invoker = value; }
    }

    /// <summary>
    /// Runs a handler on the InvokeThrough context and blocks the calling thread until the handler
    /// has finished, so the event behaves synchronously for the code that fired it. The lock on
    /// syncObj means only one such dispatch is in flight at a time.
    /// </summary>
    private void InvokeEvent(Delegate onEventDelegate, Object onEventArgs) {
      lock (syncObj) {
        // Wait until the synchronized UI thread calls our InvokeEvent and dispatches the event.
        bool finished = false;
        Exception handlerError = null;
        // Post is asynchronous, so completion is signalled through the captured local flag instead
        // of a return value. If the target context never runs the posted delegate, the wait loop
        // below never ends.
        invoker.Post(delegate (Object obj) {
            try {
              onEventDelegate.DynamicInvoke(new Object[] {this, onEventArgs});
            } catch (Exception ex) {
              handlerError = (ex is System.Reflection.TargetInvocationException && ex.InnerException != null) ? ex.InnerException : ex;
            } finally {
              // Set in finally so that an exception thrown by the handler still releases the
              // waiting thread. That exception is rethrown below, where the catch block in the
              // Fire method reports it.
              finished = true;
            }
          }, null);

        // Polls in 10 ms steps until the posted delegate has run. The lock is held for the whole
        // wait.
        while (!finished)
            ThreadWaiter.K(syncObj, 10);
        if (handlerError != null) throw handlerError;
      }
    }
    /// <summary>
    /// Gets or sets an object that can be used to synchronize access to this component.
    /// </summary>
    /// <remarks>
    /// In programming languages that support multithreading, it can sometimes be useful to get
    /// permission from a shared object before performing certain operations.
    /// </remarks>
    [Description("Gets or sets an object that can be used to synchronize access to this component.")]
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public object SyncRoot {
      // Setting this property replaces the synchronization object held by the core. Reading it
      // returns the object the core currently holds.
      set {
        obj.X(value);
      }
      get {
        return ((ComponentCore)obj).p();
      }
    }

    /// <summary>
    /// Gets or sets the canned access policy to apply to a bucket or object.
    /// </summary>
    /// <remarks>
    /// The canned access policy to apply to a bucket or object.
    /// 
    /// The possible values are as follows:
    /// 
    /// <table>
    /// <tr><th>Value </th><th>Meaning</th></tr>
    /// <tr><td>ptPrivate (0)</td><td>(default) Recommended for most uses. Owner gets <c><b>FULL_CONTROL</b></c>. No one else has access rights.</td></tr>
    /// <tr><td>ptPublicRead (1)</td><td>Owner gets <c><b>FULL_CONTROL</b></c>. All users get <c><b>READ</b></c> access.</td></tr>
    /// <tr><td>ptPublicReadWrite (2)</td><td>Owner gets <c><b>FULL_CONTROL</b></c>. All users get <c><b>READ</b></c> and <c><b>WRITE</b></c> access. Not recommended.</td></tr>
    /// <tr><td>ptAuthenticatedRead (3)</td><td>Owner gets <c><b>FULL_CONTROL</b></c>. Authenticated users get <c><b>READ</b></c> access.</td></tr>
    /// <tr><td>ptBucketOwnerRead (4)</td><td>Object owner gets <c><b>FULL_CONTROL</b></c>. Bucket owner gets <c><b>READ</b></c> access. If setting an access policy for a bucket, this defaults to ptPrivate.</td></tr>
    /// <tr><td>ptBucketOwnerFullControl (5)</td><td>Object owner and bucket owner get <c><b>FULL_CONTROL</b></c>. If setting an access policy for a bucket, this defaults to ptPrivate.</td></tr>
    /// </table>
    /// </remarks>
    [Description("The canned access policy to apply to a bucket or object.")]
    [Browsable(true)]
    [DefaultValue(GoogleStorageAccessPolicies.ptPrivate)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [Category("GoogleStorage")]
    public GoogleStorageAccessPolicies AccessPolicy {
      get {
        // The core stores the access policy as an integer, and it is cast back to the enum here.
        // The core's ApiException is rewrapped as CloudStorageException with the component name
        // attached, which is the same pattern every property below follows.
        try {
          return (GoogleStorageAccessPolicies) obj.L();
        }
        catch (ApiException ex) {
          throw new CloudStorageException(ex, "GoogleStorage");
        }
      }
      set {
        try {
          // The enum's underlying integer is what is passed to the core, so the numeric values of
          // GoogleStorageAccessPolicies must match what the core expects.
          obj.k((int) value);
        }
        catch (ApiException ex) {
          throw new CloudStorageException(ex, "GoogleStorage");
        }
      }
    }

    /// <summary>
    /// Gets or sets the OAuth 2.0 authorization token.
    /// </summary>
    /// <remarks>
    /// The OAuth 2.0 Authorization token.
    ///
    /// Do not include the header name or any extra border characters.
    /// </remarks>
    [Description("The OAuth 2.0 authorization token.")]
    [Browsable(true)]
    [DefaultValue("")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [Category("GoogleStorage")]
    public string Authorization {
      get {
        try {
          return obj.df();
        }
        catch (ApiException ex) {
          throw new CloudStorageException(ex, "GoogleStorage");
        }
      }
      set {
        try {
          obj.jQ(value);
        }
        catch (ApiException ex) {
          throw new CloudStorageException(ex, "GoogleStorage");
        }
      }
    }

    /// <summary>
    /// Gets or sets selects a bucket.
    /// </summary>
    /// <remarks>
    /// To see the list of buckets, call ListBuckets.
    /// </remarks>
    [Description("Selects a bucket.")]
    [Browsable(true)]
    [DefaultValue("")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [Category("GoogleStorage")]
    public string Bucket {
      get {
        try {
          return obj.J();
        }
        catch (ApiException ex) {
          throw new CloudStorageException(ex, "GoogleStorage");
        }
      }
      set {
        try {
          obj.D(value);
        }
        catch (ApiException ex) {
          throw new CloudStorageException(ex, "GoogleStorage");
        }
      }
    }
    /// <summary>
    /// A collection of buckets.
    /// </summary>
    /// <remarks>
    /// The read-only Buckets property is a collection of buckets.
    ///
    /// Each bucket has metadata that describes it.
    /// </remarks>
    [Description("A collection of buckets.")]
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [Category("GoogleStorage")]
    public S3BucketList Buckets {
      get {
        try {
          // A new list wrapper is created on every read. The second argument differs from the one
          // Metadata passes, which matches Buckets being read-only while Metadata is editable.
          return new S3BucketList(obj.W(), true);
        }
        catch (ApiException ex) {
          throw new CloudStorageException(ex, "GoogleStorage");
        }
      }
    }

    /// <summary>
    /// Gets or sets content disposition to send for an object.
    /// </summary>
    /// <remarks>
    /// The Content-Disposition header field (defined in RFC 2183) can be used to specify presentation information for the object.
    /// </remarks>
    [Description("Content disposition to send for an object.")]
    [Browsable(false)]
    [DefaultValue("")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Category("GoogleStorage")]
    public string ContentDisposition {
      get {
        try {
          return obj.p();
        }
        catch (ApiException ex) {
          throw new CloudStorageException(ex, "GoogleStorage");
        }
      }
      set {
        try {
          obj.n(value);
        }
        catch (ApiException ex) {
          throw new CloudStorageException(ex, "GoogleStorage");
        }
      }
    }

    /// <summary>
    /// Gets or sets content type to send for an object.
    /// </summary>
    /// <remarks>
    /// The ContentType property specifies the MIME (Multipurpose Internet Mail Extension) type to send.
    /// </remarks>
    [Description("Content type to send for an object.")]
    [Browsable(false)]
    [DefaultValue("")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Category("GoogleStorage")]
    public string ContentType {
      get {
        try {
          return obj.M();
        }
        catch (ApiException ex) {
          throw new CloudStorageException(ex, "GoogleStorage");
        }
      }
      set {
        try {
          obj.E(value);
        }
        catch (ApiException ex) {
          throw new CloudStorageException(ex, "GoogleStorage");
        }
      }
    }
    /// <summary>
    /// Gets or sets the encryption algorithm.
    /// </summary>
    /// <remarks>
    /// This property indicates the encryption algorithm that must be used to decrypt the data. The default value is eaAES.
    /// </remarks>
    [Description("The encryption algorithm.")]
    [Browsable(true)]
    [DefaultValue(GoogleStorageEncryptionAlgorithms.eaAES)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [Category("GoogleStorage")]
    public GoogleStorageEncryptionAlgorithms EncryptionAlgorithm {
      get {
        try {
          // The cast to ComponentSettings selects that type's p(), which is a different accessor
          // from the ContentDisposition getter that calls p() on obj directly.
          return (GoogleStorageEncryptionAlgorithms) ((ComponentSettings)obj).p();
        }
        catch (ApiException ex) {
          throw new CloudStorageException(ex, "GoogleStorage");
        }
      }
      set {
        try {
          // Passed to the core as the enum's underlying integer value.
          obj.F((int) value);
        }
        catch (ApiException ex) {
          throw new CloudStorageException(ex, "GoogleStorage");
        }
      }
    }

    /// <summary>
    /// Gets or sets the encryption password.
    /// </summary>
    [Description("The encryption password.")]
    [Browsable(false)]
    [DefaultValue("")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Category("GoogleStorage")]
    public string EncryptionPassword {
      get {
        try {
          return obj.S();
        }
        catch (ApiException ex) {
          throw new CloudStorageException(ex, "GoogleStorage");
        }
      }
      set {
        try {
          obj.I(value);
        }
        catch (ApiException ex) {
          throw new CloudStorageException(ex, "GoogleStorage");
        }
      }
    }

    /// <summary>
    /// A set of properties related to firewall access.
    /// </summary>
    /// <remarks>
    /// The Firewall type defines a set of properties related to firewall access.
    /// 
    /// Please refer to the Firewall type for details about the available properties.
    /// </remarks>	
    [Description("A set of properties related to firewall access.")]
    [Browsable(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Category("GoogleStorage")]
    public Firewall Firewall {
      get {
        try {
          FirewallSettings ck = obj.wy();
          // A null value from the core produces a null Firewall rather than an empty wrapper. Each
          // read creates a new wrapper around the same settings object.
          return ck != null ? new Firewall(ck) : null;
        }
        catch (ApiException ex) {
          throw new CloudStorageException(ex, "GoogleStorage");
        }
      }
      set {
        try {
          // Setting this property to null passes null on to the core. Otherwise the underlying
          // settings object is unwrapped and handed over.
          obj.JK(value != null ? value.Unwrap() : null);
        }
        catch (ApiException ex) {
          throw new CloudStorageException(ex, "GoogleStorage");
        }
      }
    }
    /// <summary>
    /// The designer serializes Firewall only when the getter returns a non-null value.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeFirewall() { return (this.Firewall != null); }

    /// <summary>
    /// Determines what happens when the server issues a redirect.
    /// </summary>
    /// <remarks>
    /// This property determines what happens when the server issues a redirect.
    /// Possible values are:
    /// 
    /// <table>
    /// <tr><th>Value</th><th>Meaning</th></tr>
    /// <tr><td>frNever</td><td>(default) Redirects are not followed.</td></tr>
    /// <tr><td>frAlways</td><td>Redirects are followed for all requests.</td></tr>
    /// <tr><td>frSameHostNoDowngrade</td><td>Never follow redirects that reference a different host or downgrade from an HTTPS resource to a non-HTTPS resource.</td></tr>
    /// </table>
    /// </remarks>
    [Description("Determines what happens when the server issues a redirect.")]
    [Browsable(true)]
    [DefaultValue(GoogleStorageFollowRedirects.frNever)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [Category("GoogleStorage")]
    public GoogleStorageFollowRedirects FollowRedirects {
      get {
        try {
          // The core stores the redirect mode as an integer, and it is cast back to the enum here.
          return (GoogleStorageFollowRedirects) obj.xO();
        }
        catch (ApiException ex) {
          throw new CloudStorageException(ex, "GoogleStorage");
        }
      }
      set {
        try {
          obj.JG((int) value);
        }
        catch (ApiException ex) {
          throw new CloudStorageException(ex, "GoogleStorage");
        }
      }
    }

    /// <summary>
    /// Gets the current status of the component.
    /// </summary>
    /// <remarks>
    /// Reports the idle/busy state of the component.
    /// </remarks>
    [Description("The current status of the component.")]
    [Browsable(true)]
    [DefaultValue(true)]
    [ReadOnly(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Category("GoogleStorage")]
    public bool Idle {
      get {
        try {
          // Reflects the busy or idle state of the core on each read. No state is cached in this
          // class.
          return obj.mR();
        }
        catch (ApiException ex) {
          throw new CloudStorageException(ex, "GoogleStorage");
        }
      }
    }
    /// <summary>
    /// Gets or sets the location of the local file.
    /// </summary>
    [Description("The location of the local file.")]
    [Browsable(true)]
    [DefaultValue("")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [Category("GoogleStorage")]
    public string LocalFile {
      get {
        try {
          // The cast selects ComponentSettings' accessor for the local file path.
          return ((ComponentSettings)obj).x();
        }
        catch (ApiException ex) {
          throw new CloudStorageException(ex, "GoogleStorage");
        }
      }
      set {
        try {
          ((ComponentSettings)obj).r(value);
        }
        catch (ApiException ex) {
          throw new CloudStorageException(ex, "GoogleStorage");
        }
      }
    }
    /// <summary>
    /// Gets or sets the name of the local host or user-assigned IP interface through which connections are initiated or accepted.
    /// </summary>
    /// <remarks>
    /// This property includes the name of the local host or user-assigned IP interface through which connections are initiated or accepted.
    /// </remarks>
    [Description("The name of the local host or user-assigned IP interface through which connections are initiated or accepted.")]
    [Browsable(true)]
    [DefaultValue("")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Category("GoogleStorage")]
    public string LocalHost {
      get {
        try {
          return obj.jf();
        }
        catch (ApiException ex) {
          throw new CloudStorageException(ex, "GoogleStorage");
        }
      }
      set {
        try {
          obj.hw(value);
        }
        catch (ApiException ex) {
          throw new CloudStorageException(ex, "GoogleStorage");
        }
      }
    }
    /// <summary>
    /// A collection of metadata items.
    /// </summary>
    /// <remarks>
    /// This property is a list of metadata tags that is associated with the object. A metadata tag is a keyword and keyvalue pair
    /// that can describe this object.
    /// </remarks>
    [Description("A collection of metadata items.")]
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Category("GoogleStorage")]
    public S3MetadataList Metadata {
      get {
        try {
          // A new wrapper is created on every read, so changes go through the core's collection
          // rather than a snapshot.
          return new S3MetadataList(obj.F(), false);
        }
        catch (ApiException ex) {
          throw new CloudStorageException(ex, "GoogleStorage");
        }
      }
    }
    /// <summary>
    /// The OAuth settings.
    /// </summary>
    /// <remarks>
    /// This type is the OAuth settings used to communicate with the cloud provider. 
    /// </remarks>
    [Description("The OAuth settings.")]
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Category("GoogleStorage")]
    [ReadOnly(true)]
    public OAuthSettings OAuth {
      get {
        try {
          OAuthData ck = obj.I();
          // Returns null when the core has no OAuth data. Otherwise a new wrapper is created on
          // each read.
          return ck != null ? new OAuthSettings(ck) : null;
        }
        catch (ApiException ex) {
          throw new CloudStorageException(ex, "GoogleStorage");
        }
      }
    }
    /// <summary>
    /// OAuth settings are never written by the designer.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeOAuth() { return false; }
    /// <summary>
    /// Gets or sets the data that was downloaded, or that should be uploaded.
    /// </summary>
    [Description("The data that was downloaded, or that should be uploaded.")]
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Category("GoogleStorage")]
    public byte[] ObjectDataB {
      get {
        try {
          // Returns the core's array as given, so callers should not assume they get a copy.
          return obj.B();
        }
        catch (ApiException ex) {
          throw new CloudStorageException(ex, "GoogleStorage");
        }
      }
      set {
        try {
          // The incoming array is cloned before it is stored, so later changes by the caller do
          // not alter the data to upload. Setting this property to null passes null on to the
          // core.
          obj.H(value != null ? (byte[]) value.Clone() : null);
        }
        catch (ApiException ex) {
          throw new CloudStorageException(ex, "GoogleStorage");
        }
      }
    }
  }
}
