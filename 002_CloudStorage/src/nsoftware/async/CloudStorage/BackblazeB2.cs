/*
 * Exposes a storage client's events and settings as a .NET component, with every real operation
 * carried out by the inner object held in obj. Each event keeps its subscribers in its own
 * delegate field, and handlers are added or removed with lock-free compare-and-swap loops. Each
 * Fire method builds an argument object, stamps it with the charset taken from obj, and calls the
 * handlers. The call is made directly or posted through InvokeThrough's SynchronizationContext. A
 * handler exception is turned into an ApiException, raised on the error event and passed to obj.B.
 * Properties forward to obj and rethrow ApiException as CloudStorageException tagged
 * "BackblazeB2".
 */
using System;
using System.Timers;
using System.ComponentModel;
using CloudStorage;

namespace nsoftware.@async.CloudStorage {
  public partial class BackblazeB2 : System.ComponentModel.Component, IB2Account , IEventSource , IStorageClient {
    #region Event Handling

    [Description("Fires once for each metadata item returned when bucket or file information and metadata is retrieved.")]
    public event System.EventHandler<BackblazeB2MetadataListEventArgs> OnMetadataList {
      // Reads the current delegate, combines the new handler into a fresh delegate, and publishes
      // it only if the field still holds what was read. If another thread changed the field in
      // between, CompareExchange returns that other value and the loop retries, so concurrent
      // subscriptions never overwrite each other.
      add {
        EventHandler<BackblazeB2MetadataListEventArgs> prevHandler;
        EventHandler<BackblazeB2MetadataListEventArgs> newHandler;
        do {
          prevHandler = kfo;
          newHandler = (EventHandler<BackblazeB2MetadataListEventArgs>)Delegate.Combine(prevHandler, value);
        } while (prevHandler != System.Threading.Interlocked.CompareExchange (ref kfo, newHandler, prevHandler));
      }
      // Same retry loop as add, but with Delegate.Remove. Removing a handler that was never added
      // leaves the list as it was. Removing the last one sets the field to null, and the Fire
      // method treats null as having no subscribers.
      remove {
        EventHandler<BackblazeB2MetadataListEventArgs> prevHandler;
        EventHandler<BackblazeB2MetadataListEventArgs> newHandler;
        do {
          prevHandler = kfo;
          newHandler = (EventHandler<BackblazeB2MetadataListEventArgs>)Delegate.Remove(prevHandler, value);
        } while (prevHandler != System.Threading.Interlocked.CompareExchange (ref kfo, newHandler, prevHandler));
      }
    }

    /// <summary>
    /// Returns at once when nothing is subscribed, so no argument object is built for an unheard
    /// event. The four values are copied into the args as given, with no checks for null or empty.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireMetadataList(string bucketId, string fileId, string name, string value) {
      if (kfo == null)
        return;

      BackblazeB2MetadataListEventArgs e = new BackblazeB2MetadataListEventArgs();
      // Calls obj's k() on every fire, so a charset changed between two events shows up in the
      // second event. FileData's text conversion uses the same source.
      e.Charset = ((ComponentCore) obj).k();
      e._BucketId = bucketId;
      e._FileId = fileId;
      e._Name = name;
      e._Value = value;
      try {
        // Handlers are posted through InvokeEvent only when a context is set and the caller is not
        // already running on it. When invoker is null, or the caller is already inside that
        // context, handlers run on the current thread. That avoids waiting on a context that is
        // busy waiting for itself.
        if (invoker != null && invoker != System.Threading.SynchronizationContext.Current) {
          InvokeEvent(kfo, e);
        } else {
          kfo(this, e);
        }
      } catch (Exception ex) {
        // The handler's exception never escapes this method. It becomes an ApiException with code
        // -1 and a message naming the event, is raised through the error event, and is passed to
        // obj.B. That way the operation that fired the event learns of the failure through obj.
        ApiException ce = new ApiException (ex, -1, "An unhandled error occurred in the MetadataList event handler: " + ex.Message);
        ReportEventError (ce);
        this.obj.B(ce);
      }
    }

    /// <summary>
    /// Part events use the same subscribe loop as the other events, with their own field kfp.
    /// </summary>
    [Description("Fires once for each part returned when listing a multipart upload's parts.")]
    public event System.EventHandler<BackblazeB2PartListEventArgs> OnPartList {
      add {
        EventHandler<BackblazeB2PartListEventArgs> prevHandler;
        EventHandler<BackblazeB2PartListEventArgs> newHandler;
        do {
          prevHandler = kfp;
          newHandler = (EventHandler<BackblazeB2PartListEventArgs>)Delegate.Combine(prevHandler, value);
        } while (prevHandler != System.Threading.Interlocked.CompareExchange (ref kfp, newHandler, prevHandler));
      }
      remove {
        EventHandler<BackblazeB2PartListEventArgs> prevHandler;
        EventHandler<BackblazeB2PartListEventArgs> newHandler;
        do {
          prevHandler = kfp;
          newHandler = (EventHandler<BackblazeB2PartListEventArgs>)Delegate.Remove(prevHandler, value);
        } while (prevHandler != System.Threading.Interlocked.CompareExchange (ref kfp, newHandler, prevHandler));
      }
    }

    /// <summary>
    /// The five values are copied into the args unchanged, so size and createdTime come through as
    /// whatever longs the caller supplies.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FirePartList(int partNumber, string multipartFileId, long size, long createdTime, string SHA1Hash) {
      if (kfp == null)
        return;

      BackblazeB2PartListEventArgs e = new BackblazeB2PartListEventArgs();
      e.Charset = ((ComponentCore) obj).k();
      e._PartNumber = partNumber;
      e._MultipartFileId = multipartFileId;
      e._Size = size;
      e._CreatedTime = createdTime;
      e._SHA1Hash = SHA1Hash;
      try {
        if (invoker != null && invoker != System.Threading.SynchronizationContext.Current) {
          InvokeEvent(kfp, e);
        } else {
          kfp(this, e);
        }
      } catch (Exception ex) {
        ApiException ce = new ApiException (ex, -1, "An unhandled error occurred in the PartList event handler: " + ex.Message);
        ReportEventError (ce);
        this.obj.B(ce);
      }
    }

    /// <summary>
    /// Progress subscribers are stored in kfq and updated with the same compare-and-swap loops.
    /// </summary>
    [Description("Fires during an upload or download to indicate transfer progress.")]
    public event System.EventHandler<BackblazeB2ProgressEventArgs> OnProgress {
      add {
        EventHandler<BackblazeB2ProgressEventArgs> prevHandler;
        EventHandler<BackblazeB2ProgressEventArgs> newHandler;
        do {
          prevHandler = kfq;
          newHandler = (EventHandler<BackblazeB2ProgressEventArgs>)Delegate.Combine(prevHandler, value);
        } while (prevHandler != System.Threading.Interlocked.CompareExchange (ref kfq, newHandler, prevHandler));
      }
      remove {
        EventHandler<BackblazeB2ProgressEventArgs> prevHandler;
        EventHandler<BackblazeB2ProgressEventArgs> newHandler;
        do {
          prevHandler = kfq;
          newHandler = (EventHandler<BackblazeB2ProgressEventArgs>)Delegate.Remove(prevHandler, value);
        } while (prevHandler != System.Threading.Interlocked.CompareExchange (ref kfq, newHandler, prevHandler));
      }
    }

    /// <summary>
    /// Carries direction, bytes so far, total and percent straight into the args. No value is
    /// computed here, so a percent of 40 with 400 of 1000 bytes is taken exactly as passed.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireProgress(int direction, long bytesTransferred, long totalBytes, int percentDone) {
      if (kfq == null)
        return;

      BackblazeB2ProgressEventArgs e = new BackblazeB2ProgressEventArgs();
      e.Charset = ((ComponentCore) obj).k();
      e._Direction = direction;
      e._BytesTransferred = bytesTransferred;
      e._TotalBytes = totalBytes;
      e._PercentDone = percentDone;
      try {
        if (invoker != null && invoker != System.Threading.SynchronizationContext.Current) {
          InvokeEvent(kfq, e);
        } else {
          kfq(this, e);
        }
      } catch (Exception ex) {
        ApiException ce = new ApiException (ex, -1, "An unhandled error occurred in the Progress event handler: " + ex.Message);
        ReportEventError (ce);
        this.obj.B(ce);
      }
    }

    /// <summary>
    /// Certificate-check subscribers are stored in kfr. Unlike the other events, this one returns a
    /// value to its caller.
    /// </summary>
    [Description("Fired after the server presents its certificate to the client.")]
    public event System.EventHandler<BackblazeB2SSLServerAuthenticationEventArgs> OnSSLServerAuthentication {
      add {
        EventHandler<BackblazeB2SSLServerAuthenticationEventArgs> prevHandler;
        EventHandler<BackblazeB2SSLServerAuthenticationEventArgs> newHandler;
        do {
          prevHandler = kfr;
          newHandler = (EventHandler<BackblazeB2SSLServerAuthenticationEventArgs>)Delegate.Combine(prevHandler, value);
        } while (prevHandler != System.Threading.Interlocked.CompareExchange (ref kfr, newHandler, prevHandler));
      }
      remove {
        EventHandler<BackblazeB2SSLServerAuthenticationEventArgs> prevHandler;
        EventHandler<BackblazeB2SSLServerAuthenticationEventArgs> newHandler;
        do {
          prevHandler = kfr;
          newHandler = (EventHandler<BackblazeB2SSLServerAuthenticationEventArgs>)Delegate.Remove(prevHandler, value);
        } while (prevHandler != System.Threading.Interlocked.CompareExchange (ref kfr, newHandler, prevHandler));
      }
    }

    /// <summary>
    /// accept is a one-element array used as an in/out value. The handler sees accept[0] as e's
    /// Accept and may change it, and the result is written back at the end. accept must be non-null
    /// with at least one element, because it is read before the try block.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
      if (kfr == null)
        return;

      BackblazeB2SSLServerAuthenticationEventArgs e = new BackblazeB2SSLServerAuthenticationEventArgs();
      e.Charset = ((ComponentCore) obj).k();
      // The certificate bytes and the three strings go to the handler as passed. This method does
      // not judge or check the certificate.
      e._CertEncodedB = certEncoded;
      e._CertSubject = certSubject;
      e._CertIssuer = certIssuer;
      e._Status = status;
      e._Accept = accept[0];
      try {
        if (invoker != null && invoker != System.Threading.SynchronizationContext.Current) {
          InvokeEvent(kfr, e);
        } else {
          kfr(this, e);
        }
      } catch (Exception ex) {
        ApiException ce = new ApiException (ex, -1, "An unhandled error occurred in the SSLServerAuthentication event handler: " + ex.Message);
        ReportEventError (ce);
        this.obj.B(ce);
      }
      // The write-back runs after the try/catch, so it also happens when a handler threw. If a
      // handler set Accept to true and then threw, the caller still receives true. If nobody is
      // subscribed, the early return leaves accept[0] untouched.
      accept[0] = e._Accept;
    }

    /// <summary>
    /// Status-message subscribers are stored in kfs with the same loops.
    /// </summary>
    [Description("Fired when secure connection progress messages are available.")]
    public event System.EventHandler<BackblazeB2SSLStatusEventArgs> OnSSLStatus {
      add {
        EventHandler<BackblazeB2SSLStatusEventArgs> prevHandler;
        EventHandler<BackblazeB2SSLStatusEventArgs> newHandler;
        do {
          prevHandler = kfs;
          newHandler = (EventHandler<BackblazeB2SSLStatusEventArgs>)Delegate.Combine(prevHandler, value);
        } while (prevHandler != System.Threading.Interlocked.CompareExchange (ref kfs, newHandler, prevHandler));
      }
      remove {
        EventHandler<BackblazeB2SSLStatusEventArgs> prevHandler;
        EventHandler<BackblazeB2SSLStatusEventArgs> newHandler;
        do {
          prevHandler = kfs;
          newHandler = (EventHandler<BackblazeB2SSLStatusEventArgs>)Delegate.Remove(prevHandler, value);
        } while (prevHandler != System.Threading.Interlocked.CompareExchange (ref kfs, newHandler, prevHandler));
      }
    }

    /// <summary>
    /// A single string goes into the args. Whether it is empty or null is not checked.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireSSLStatus(string message) {
      if (kfs == null)
        return;

      BackblazeB2SSLStatusEventArgs e = new BackblazeB2SSLStatusEventArgs();
      e.Charset = ((ComponentCore) obj).k();
      e._Message = message;
      try {
        if (invoker != null && invoker != System.Threading.SynchronizationContext.Current) {
          InvokeEvent(kfs, e);
        } else {
          kfs(this, e);
        }
      } catch (Exception ex) {
        ApiException ce = new ApiException (ex, -1, "An unhandled error occurred in the SSLStatus event handler: " + ex.Message);
        ReportEventError (ce);
        this.obj.B(ce);
      }
    }

    /// <summary>
    /// Subscribers to the start of a transfer are stored in kft.
    /// </summary>
    [Description("This event fires when a document starts transferring (after the headers).")]
    public event System.EventHandler<BackblazeB2StartTransferEventArgs> OnStartTransfer {
      add {
        EventHandler<BackblazeB2StartTransferEventArgs> prevHandler;
        EventHandler<BackblazeB2StartTransferEventArgs> newHandler;
        do {
          prevHandler = kft;
          newHandler = (EventHandler<BackblazeB2StartTransferEventArgs>)Delegate.Combine(prevHandler, value);
        } while (prevHandler != System.Threading.Interlocked.CompareExchange (ref kft, newHandler, prevHandler));
      }
      remove {
        EventHandler<BackblazeB2StartTransferEventArgs> prevHandler;
        EventHandler<BackblazeB2StartTransferEventArgs> newHandler;
        do {
          prevHandler = kft;
          newHandler = (EventHandler<BackblazeB2StartTransferEventArgs>)Delegate.Remove(prevHandler, value);
        } while (prevHandler != System.Threading.Interlocked.CompareExchange (ref kft, newHandler, prevHandler));
      }
    }

    /// <summary>
    /// Only the direction goes into the args. The handlers learn nothing about size here; size
    /// arrives in later Transfer and Progress events.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireStartTransfer(int direction) {
      if (kft == null)
        return;

      BackblazeB2StartTransferEventArgs e = new BackblazeB2StartTransferEventArgs();
      e.Charset = ((ComponentCore) obj).k();
      e._Direction = direction;
      try {
        if (invoker != null && invoker != System.Threading.SynchronizationContext.Current) {
          InvokeEvent(kft, e);
        } else {
          kft(this, e);
        }
      } catch (Exception ex) {
        ApiException ce = new ApiException (ex, -1, "An unhandled error occurred in the StartTransfer event handler: " + ex.Message);
        ReportEventError (ce);
        this.obj.B(ce);
      }
    }

    /// <summary>
    /// Subscribers to data chunks are stored in kfu.
    /// </summary>
    [Description("Fired while a document transfers (delivers document).")]
    public event System.EventHandler<BackblazeB2TransferEventArgs> OnTransfer {
      add {
        EventHandler<BackblazeB2TransferEventArgs> prevHandler;
        EventHandler<BackblazeB2TransferEventArgs> newHandler;
        do {
          prevHandler = kfu;
          newHandler = (EventHandler<BackblazeB2TransferEventArgs>)Delegate.Combine(prevHandler, value);
        } while (prevHandler != System.Threading.Interlocked.CompareExchange (ref kfu, newHandler, prevHandler));
      }
      remove {
        EventHandler<BackblazeB2TransferEventArgs> prevHandler;
        EventHandler<BackblazeB2TransferEventArgs> newHandler;
        do {
          prevHandler = kfu;
          newHandler = (EventHandler<BackblazeB2TransferEventArgs>)Delegate.Remove(prevHandler, value);
        } while (prevHandler != System.Threading.Interlocked.CompareExchange (ref kfu, newHandler, prevHandler));
      }
    }

    /// <summary>
    /// The byte array goes into the args by reference as received, along with the running byte
    /// count and percent.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text) {
      if (kfu == null)
        return;

      BackblazeB2TransferEventArgs e = new BackblazeB2TransferEventArgs();
      e.Charset = ((ComponentCore) obj).k();
      e._Direction = direction;
      e._BytesTransferred = bytesTransferred;
      e._PercentDone = percentDone;
      e._TextB = text;
      try {
        if (invoker != null && invoker != System.Threading.SynchronizationContext.Current) {
          InvokeEvent(kfu, e);
        } else {
          kfu(this, e);
        }
      } catch (Exception ex) {
        ApiException ce = new ApiException (ex, -1, "An unhandled error occurred in the Transfer event handler: " + ex.Message);
        ReportEventError (ce);
        this.obj.B(ce);
      }
    }

    /// <summary>
    /// Does nothing unless an error handler is subscribed in kfj. The args get the ApiException's
    /// code and description, through c() and J(). No charset is set on them, and the handler is
    /// called directly on the current thread even when InvokeThrough is set. An exception from this
    /// handler is not caught here, so it leaves the catch block of the calling Fire method.
    /// </summary>
    private void ReportEventError (ApiException ce) {
      if (kfj == null)
        return;

      BackblazeB2ErrorEventArgs es_ = new BackblazeB2ErrorEventArgs();
      es_._ErrorCode = ce.c();
      es_._Description = ce.J();
      kfj(this, es_);
      return;
    }
    #endregion

    #region Event Synchronisation
    
    /// <summary>
    /// Holds the SynchronizationContext that handlers are posted to. null, the default, means
    /// handlers run on whichever thread raises the event. The value can be swapped at any time, and
    /// each Fire method reads it when it dispatches.
    /// </summary>
    [Description("If set to a valid Control, all event calls are synchronized through it.")]
    [DefaultValue(null), Browsable (true)]
    public System.Threading.SynchronizationContext InvokeThrough {
      get {
        return invoker;
      }
      set {
        invoker = value;
      }
    }

    /// <summary>
    /// Posts the handler call to invoker and blocks the firing thread until the call has run. Code
    /// after a Fire call therefore never runs before the handler does. Holding the syncObj lock for
    /// the whole wait means only one event at a time passes through this method.
    /// </summary>
    private void InvokeEvent (Delegate onEventDelegate, object onEventArgs) { lock (syncObj) { // syncObj ensures no other events fire till this delegate completes
        // Both locals are captured by the callback, written on the context's thread, and read by
        // this thread's wait loop.
        Boolean finished = false;
        Exception handlerError = null;
        invoker.Post(new System.Threading.SendOrPostCallback ((o) => {
          try {
            onEventDelegate.DynamicInvoke(new object[] {this, onEventArgs});
          } catch (Exception ex) {
            // DynamicInvoke wraps an exception thrown by the handler in TargetInvocationException.
            // Unwrapping it lets the Fire method's message show the handler's own error text
            // instead of the wrapper's.
            handlerError = (ex is System.Reflection.TargetInvocationException && ex.InnerException != null) ? ex.InnerException : ex;
          } finally {
            finished = true;
          }
        }), null);

        // The flag is set in a finally block, so the loop ends even when the handler throws. Such
        // an exception is kept and rethrown here, where the catch in the Fire method reports it.
        // If the target context never runs posted work, this loop never ends.
        while (!finished)
          ThreadWaiter.K(syncObj, 10); // while the event call executes asynchronously on the controls thread, we must wait, or risk letting the code in the original event following fireevent run before the target thread
        if (handlerError != null) throw handlerError;
    } }

    #endregion

    #region Properties


    

    /// <summary>
    /// Each read builds a new B2Account around obj's t, or returns null when obj has none. Two
    /// reads therefore give two separate wrapper objects.
    /// </summary>
    [Description("Details about the account and restrictions associated with currently-authenticated application key.")]
    [Category("BackblazeB2")]
    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), ReadOnly(true)]
    public B2Account Account {
      get {
        try {
          AccountInfo val = this.obj.t;
          return (val == null) ? null : new B2Account(val);
        } catch (ApiException e) {
          throw new CloudStorageException(e, "BackblazeB2");
        }
      } 
    }

    /// <summary>
    /// Under the ComponentModel ShouldSerialize convention, returning false keeps the designer from
    /// ever writing Account into generated code.
    /// </summary>
    [EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    private bool ShouldSerializeAccount() {
      return false;
    }
    


    

    [Description("A marker indicating what page of application keys to return next.")]
    [Category("BackblazeB2")]
    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DefaultValue("")]
    public string AppKeyMarker {
      // Every property below uses this shape. Only ApiException is converted into
      // CloudStorageException, tagged "BackblazeB2" with the original as inner cause. Any other
      // exception type passes through unchanged.
      get {
        try {
          return this.obj.appKeyMarker.x();
        } catch (ApiException e) {
          throw new CloudStorageException(e, "BackblazeB2");
        }
      } 
      set {
        try {
          this.obj.appKeyMarker.E(value);
        } catch (ApiException e) {
          throw new CloudStorageException(e, "BackblazeB2");
        }
      }
    }
    

    /// <summary>
    /// Each read returns a new B2AppKeyList over obj's dgq, built with true. Holding one list
    /// object avoids rebuilding the wrapper on every access.
    /// </summary>
    [Description("A collection of application keys.")]
    [Category("BackblazeB2")]
    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    public B2AppKeyList AppKeys {
      get {
        try {
          return new B2AppKeyList(this.obj.dgq, true);
        } catch (ApiException e) {
          throw new CloudStorageException(e, "BackblazeB2");
        }
      } 
    }
    

    /// <summary>
    /// Reads and writes go through obj's B() and A(value). The B(ce) calls in the Fire methods use
    /// a different overload with an exception argument.
    /// </summary>
    [Description("The application key to use for authentication.")]
    [Category("BackblazeB2")]
    [Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), DefaultValue("")]
    public string ApplicationKey {
      get {
        try {
          return this.obj.B();
        } catch (ApiException e) {
          throw new CloudStorageException(e, "BackblazeB2");
        }
      } 
      set {
        try {
          this.obj.A(value);
        } catch (ApiException e) {
          throw new CloudStorageException(e, "BackblazeB2");
        }
      }
    }
    

    [Description("The application key Id to use for authentication.")]
    [Category("BackblazeB2")]
    [Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), DefaultValue("")]
    public string ApplicationKeyId {
      get {
        try {
          return this.obj.O();
        } catch (ApiException e) {
          throw new CloudStorageException(e, "BackblazeB2");
        }
      } 
      set {
        try {
          this.obj.p(value);
        } catch (ApiException e) {
          throw new CloudStorageException(e, "BackblazeB2");
        }
      }
    }
    

    [Description("A collection of buckets.")]
    [Category("BackblazeB2")]
    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    public B2BucketList Buckets {
      get {
        try {
          return new B2BucketList(this.obj.dgr, true);
        } catch (ApiException e) {
          throw new CloudStorageException(e, "BackblazeB2");
        }
      } 
    }
    

    [Description("The content type to send for a file.")]
    [Category("BackblazeB2")]
    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DefaultValue("")]
    public string ContentType {
      get {
        try {
          return this.obj.dgz.x();
        } catch (ApiException e) {
          throw new CloudStorageException(e, "BackblazeB2");
        }
      } 
      set {
        try {
          this.obj.dgz.E(value);
        } catch (ApiException e) {
          throw new CloudStorageException(e, "BackblazeB2");
        }
      }
    }
    

    [Description("The delimiter string to use when listing files.")]
    [Category("BackblazeB2")]
    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DefaultValue("")]
    public string Delimiter {
      get {
        try {
          return this.obj.dha.x();
        } catch (ApiException e) {
          throw new CloudStorageException(e, "BackblazeB2");
        }
      } 
      set {
        try {
          this.obj.dha.E(value);
        } catch (ApiException e) {
          throw new CloudStorageException(e, "BackblazeB2");
        }
      }
    }
    

    /// <summary>
    /// The setter casts the enum to int and the getter casts obj's int back. A C# enum cast is
    /// unchecked, so an int that is not a defined member comes back as an undefined enum value. The
    /// DefaultValue attribute affects only the designer.
    /// </summary>
    [Description("The encryption algorithm.")]
    [Category("BackblazeB2")]
    [Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), DefaultValue(nsoftware.@async.CloudStorage.BackblazeB2EncryptionAlgorithms.eaAES)]
    public BackblazeB2EncryptionAlgorithms EncryptionAlgorithm {
      get {
        try {
          return (BackblazeB2EncryptionAlgorithms) ((ComponentSettings) this.obj).p();
        } catch (ApiException e) {
          throw new CloudStorageException(e, "BackblazeB2");
        }
      } 
      set {
        try {
          this.obj.F((int) value);
        } catch (ApiException e) {
          throw new CloudStorageException(e, "BackblazeB2");
        }
      }
    }
    

    /// <summary>
    /// Both accessors reach obj through a ComponentSettings cast. If obj is not that type, the cast
    /// throws InvalidCastException, which is not converted.
    /// </summary>
    [Description("The encryption password.")]
    [Category("BackblazeB2")]
    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DefaultValue("")]
    public string EncryptionPassword {
      get {
        try {
          return ((ComponentSettings) this.obj).S();
        } catch (ApiException e) {
          throw new CloudStorageException(e, "BackblazeB2");
        }
      } 
      set {
        try {
          ((ComponentSettings) this.obj).I(value);
        } catch (ApiException e) {
          throw new CloudStorageException(e, "BackblazeB2");
        }
      }
    }
    

    /// <summary>
    /// The setter stores a clone of the array, so changing the caller's array afterwards does not
    /// change the stored data. null is stored as null.
    /// </summary>
    [Description("The data that was downloaded, or that should be uploaded.")]
    [Category("BackblazeB2")]
    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public byte[] FileDataB {
      get {
        try {
          return this.obj.dhb.v();
        } catch (ApiException e) {
          throw new CloudStorageException(e, "BackblazeB2");
        }
      } 
      set {
        try {
          this.obj.dhb.S(value == null ? null : (byte[])value.Clone());
        } catch (ApiException e) {
          throw new CloudStorageException(e, "BackblazeB2");
        }
      }
    }
    

    /// <summary>
    /// Gives a string view of the same data slot, dhb, that FileDataB uses. Text is converted
    /// through TextCodec with obj's charset from k(), so setting one of the two properties replaces
    /// what the other returns.
    /// </summary>
    [Description("The data that was downloaded, or that should be uploaded.")]
    [Category("BackblazeB2")]
    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DefaultValue("")]
    public string FileData {
      get {
        try {
          return TextCodec.T(this.obj.dhb.v(), ((ComponentCore) this.obj).k());
        } catch (ApiException e) {
          throw new CloudStorageException(e, "BackblazeB2");
        }
      } 
      set {
        try {
          this.obj.dhb.S(TextCodec.M(value, ((ComponentCore) this.obj).k()));
        } catch (ApiException e) {
          throw new CloudStorageException(e, "BackblazeB2");
        }
      }
    }
    
    /// <summary>
    /// Passes value, offset and length to ByteSegmentFactory.c and stores its result in the dhb
    /// slot shared with FileData and FileDataB.
    /// </summary>
    public void SetFileData(byte[] value, int offset, int length) {
      try {
        this.obj.dhb.S(ByteSegmentFactory.c(value, offset, length));
      } catch (ApiException e) {
        throw new CloudStorageException(e, "BackblazeB2");
      }
    }

    

    [Description("A marker indicating what page of files to return next.")]
    [Category("BackblazeB2")]
    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DefaultValue("")]
    public string FileMarker {
      get {
        try {
          return this.obj.dhc.x();
        } catch (ApiException e) {
          throw new CloudStorageException(e, "BackblazeB2");
        }
      } 
      set {
        try {
          this.obj.dhc.E(value);
        } catch (ApiException e) {
          throw new CloudStorageException(e, "BackblazeB2");
        }
      }
    }
    

    [Description("A collection of files.")]
    [Category("BackblazeB2")]
    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    public B2FileList Files {
      get {
        try {
          return new B2FileList(this.obj.dgs, true);
        } catch (ApiException e) {
          throw new CloudStorageException(e, "BackblazeB2");
        }
      } 
    }
    

    /// <summary>
    /// The getter wraps obj's wy() result in a new Firewall on each read, or returns null. The
    /// setter hands obj the unwrapped settings, or null.
    /// </summary>
    [Description("A set of properties related to firewall access.")]
    [Category("BackblazeB2")]
    [Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    public Firewall Firewall {
      get {
        try {
          FirewallSettings val = this.obj.wy();
          return (val == null) ? null : new Firewall(val);
        } catch (ApiException e) {
          throw new CloudStorageException(e, "BackblazeB2");
        }
      } 
      set {
        try {
          this.obj.JK((value == null) ? null : value.Unwrap());
        } catch (ApiException e) {
          throw new CloudStorageException(e, "BackblazeB2");
        }
      }
    }

    /// <summary>
    /// The designer writes Firewall only when the getter returns non-null. This calls the getter,
    /// so any CloudStorageException it raises surfaces here too.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeFirewall() {
      return this.Firewall != null;
    }
    

    /// <summary>
    /// Read-only view of obj's mR(), with no setter. The DefaultValue of true is a designer hint
    /// only.
    /// </summary>
    [Description("The current status of the component.")]
    [Category("BackblazeB2")]
    [Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), ReadOnly(true), DefaultValue(true)]
    public bool Idle {
      get {
        try {
          return this.obj.mR();
        } catch (ApiException e) {
          throw new CloudStorageException(e, "BackblazeB2");
        }
      } 
    }
    

    /// <summary>
    /// The getter reads obj's x() directly, while the setter goes through a ComponentSettings cast
    /// and r(value).
    /// </summary>
    [Description("The location of the local file.")]
    [Category("BackblazeB2")]
    [Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), DefaultValue("")]
    public string LocalFile {
      get {
        try {
          return this.obj.x();
        } catch (ApiException e) {
          throw new CloudStorageException(e, "BackblazeB2");
        }
      } 
      set {
        try {
          ((ComponentSettings) this.obj).r(value);
        } catch (ApiException e) {
          throw new CloudStorageException(e, "BackblazeB2");
        }
      }
    }
    

    /// <summary>
    /// Forwards to obj's jf() and hw(value), with the same ApiException conversion as the other
    /// properties.
    /// </summary>
    [Description("The name of the local host or user-assigned IP interface through which connections are initiated or accepted.")]
    [Category("BackblazeB2")]
    [Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DefaultValue("")]
    public string LocalHost {
      get {
        try {
          return this.obj.jf();
        } catch (ApiException e) {
          throw new CloudStorageException(e, "BackblazeB2");
        }
      } 
      set {
        try {
          this.obj.hw(value);
        } catch (ApiException e) {
          throw new CloudStorageException(e, "BackblazeB2");
        }
      }
    }
    

    #region Object property

    /// <summary>
    /// Unlike the other properties, neither accessor converts ApiException, so any exception from
    /// obj's p() or X(value) reaches the caller unchanged.
    /// </summary>
    [Description("Gets or sets an object that can be used to synchronize access to this component.")]
    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public object SyncRoot {
      get {
        return ((ComponentCore) this.obj).p();
      } 
      set {
        this.obj.X(value);
      }
    }
    #endregion


    #endregion // Properties
  }
}
