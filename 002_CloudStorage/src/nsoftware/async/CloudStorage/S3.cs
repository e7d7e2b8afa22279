/*
 * Exposes this component's public events and configuration properties, and raises each event to
 * its subscribers. Each event is stored in a private handler field and changed by a lock-free
 * compare-and-swap loop. Each Fire method does nothing if no one has subscribed. Otherwise it
 * builds an args object, gives it the same Charset value that ObjectData uses, and calls the
 * handlers, either directly or through InvokeEvent onto the InvokeThrough context. A handler
 * exception is wrapped in an ApiException, reported to the Error subscribers, and then passed to
 * obj. The properties forward to obj and turn any ApiException into a CloudStorageException tagged
 * "S3".
 */
using System;
using System.ComponentModel;
using System.Threading;
using CloudStorage;

namespace nsoftware.@async.CloudStorage {
public partial class S3 : System.ComponentModel.Component, ICloudComponentCore, ICloudEventSource, IEventSource, IStorageClient
{
  #region Protected Methods

  /// <summary>
  /// Raises PartList with one set of part details per call; nothing is gathered or sorted here, so
  /// every value reaches subscribers exactly as passed in.
  /// </summary>
  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FirePartList(int partNumber, string objectName, string lastModified, long size, string ETag, string ownerId, string ownerName)
  {
    // Returns at once with no subscribers, so no args object is built and the charset lookup on
    // obj is skipped.
    if (partListHandler != null)
    {
      S3PartListEventArgs e = new S3PartListEventArgs();
      // Every Fire method and the ObjectData property read this charset from the same call on obj,
      // so event text and object data use one encoding setting.
      e.Charset = ((ComponentCore)obj).k();
      
      // Parameters are copied one to one into the args' backing fields, with no checks or
      // conversions.
      e._PartNumber = partNumber;
      e._ObjectName = objectName;
      e._LastModified = lastModified;
      e._Size = size;
      e._ETag = ETag;
      e._OwnerId = ownerId;
      e._OwnerName = ownerName;
      try
      {
        // Marshals only when a context is set and the current thread is not already running under
        // it. Calling InvokeEvent from that context's own thread would queue the handler and then
        // wait for it. On a single-threaded context, such as a UI one, the handler could never
        // run.
        if (invoker != null && !ReferenceEquals(invoker, SynchronizationContext.Current))
          InvokeEvent(partListHandler, e);
        else
          partListHandler(this, e);
      } catch(Exception ex) {
        // The code -1 and this message prefix let the Error subscribers tell a failing PartList
        // handler apart from the other events.
        ApiException f = new ApiException(ex, -1, string.Concat("An unhandled error occurred in the PartList event handler: ", ex.Message));
        // The Error subscribers are notified before obj receives the wrapped exception. An
        // exception thrown by an Error subscriber leaves this catch block before obj.B runs.
        this.ReportEventError(f);
        obj.B((Exception)f);
      }
    }
  }
      
  /// <summary>
  ///   This event fires once for each common prefix returned when listing objects.
  /// </summary>
  [Description("This event fires once for each common prefix returned when listing objects.")]
  public event EventHandler<S3PrefixListEventArgs> OnPrefixList
  {
    // Delegate.Combine builds a new delegate, and the swap commits it only if the field still
    // holds the snapshot read. If another thread changed the field in between, the loop reads it
    // again, so concurrent subscriptions are not lost.
    add
    {
      EventHandler<S3PrefixListEventArgs> prevHandler;
      EventHandler<S3PrefixListEventArgs> newHandler;
      do {
      prevHandler = prefixListHandler;
      newHandler = (EventHandler<S3PrefixListEventArgs>)Delegate.Combine(prevHandler, value);
      }
      while (Interlocked.CompareExchange(ref prefixListHandler, newHandler, prevHandler) != prevHandler);
    }
    // Delegate.Remove returns the snapshot unchanged when the handler is not in it, so removing an
    // absent handler is a no-op. Removing the last handler leaves the field null, which makes
    // FirePrefixList skip its work.
    remove
    {
      EventHandler<S3PrefixListEventArgs> prevHandler;
      EventHandler<S3PrefixListEventArgs> newHandler;
      do {
      prevHandler = prefixListHandler;
      newHandler = (EventHandler<S3PrefixListEventArgs>)Delegate.Remove(prevHandler, value);
      }
      while (Interlocked.CompareExchange(ref prefixListHandler, newHandler, prevHandler) != prevHandler);
    }
  }

  /// <summary>
  /// Raises PrefixList once per call with a bucket name and a prefix. Args creation, dispatch and
  /// error handling follow the same path as FirePartList.
  /// </summary>
  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FirePrefixList(string bucketName, string prefix)
  {
    if (prefixListHandler != null)
    {
      S3PrefixListEventArgs e = new S3PrefixListEventArgs();
      e.Charset = ((ComponentCore)obj).k();
      
      e._BucketName = bucketName;
      e._Prefix = prefix;
      try
      {
        if (invoker != null && !ReferenceEquals(invoker, SynchronizationContext.Current))
          InvokeEvent(prefixListHandler, e);
        else
          prefixListHandler(this, e);
      } catch(Exception ex) {
        // The handler error is reported with code -1 in the same way as in FirePartList.
        ApiException f = new ApiException(ex, -1, string.Concat("An unhandled error occurred in the PrefixList event handler: ", ex.Message));
        this.ReportEventError(f);
        obj.B((Exception)f);
      }
    }
  }
      
  /// <summary>
  ///   This event fires during an upload or download to indicate transfer progress.
  /// </summary>
  [Description("This event fires during an upload or download to indicate transfer progress.")]
  public event EventHandler<S3ProgressEventArgs> OnProgress
  {
    // Uses the same compare-and-swap loop as OnPrefixList, but on progressHandler.
    add
    {
      EventHandler<S3ProgressEventArgs> prevHandler;
      EventHandler<S3ProgressEventArgs> newHandler;
      do {
      prevHandler = progressHandler;
      newHandler = (EventHandler<S3ProgressEventArgs>)Delegate.Combine(prevHandler, value);
      }
      while (Interlocked.CompareExchange(ref progressHandler, newHandler, prevHandler) != prevHandler);
    }
    // Removal retries like the add accessor until no other thread has changed progressHandler in
    // between.
    remove
    {
      EventHandler<S3ProgressEventArgs> prevHandler;
      EventHandler<S3ProgressEventArgs> newHandler;
      do {
      prevHandler = progressHandler;
      newHandler = (EventHandler<S3ProgressEventArgs>)Delegate.Remove(prevHandler, value);
      }
      while (Interlocked.CompareExchange(ref progressHandler, newHandler, prevHandler) != prevHandler);
    }
  }

  /// <summary>
  /// Raises Progress with the counts exactly as given. percentDone is passed through and not
  /// recomputed, so 512 of 2048 bytes shows whatever value the caller supplied, for example 25.
  /// </summary>
  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireProgress(int direction, long bytesTransferred, long totalBytes, int percentDone)
  {
    if (progressHandler != null)
    {
      S3ProgressEventArgs e = new S3ProgressEventArgs();
      e.Charset = ((ComponentCore)obj).k();
      
      // direction stays a plain int; no enum conversion or range check is done here.
      e._Direction = direction;
      e._BytesTransferred = bytesTransferred;
      e._TotalBytes = totalBytes;
      e._PercentDone = percentDone;
      try
      {
        if (invoker != null && !ReferenceEquals(invoker, SynchronizationContext.Current))
          InvokeEvent(progressHandler, e);
        else
          progressHandler(this, e);
      } catch(Exception ex) {
        // The message names the Progress handler so the reported error shows which event failed.
        ApiException f = new ApiException(ex, -1, string.Concat("An unhandled error occurred in the Progress event handler: ", ex.Message));
        this.ReportEventError(f);
        obj.B((Exception)f);
      }
    }
  }
      
  /// <summary>
  ///   Fired after the server presents its certificate to the client.
  /// </summary>
  [Description("Fired after the server presents its certificate to the client.")]
  public event EventHandler<S3SSLServerAuthenticationEventArgs> OnSSLServerAuthentication
  {
    // Uses the same retrying combine-and-swap as the other events, on sslServerAuthHandler.
    add
    {
      EventHandler<S3SSLServerAuthenticationEventArgs> prevHandler;
      EventHandler<S3SSLServerAuthenticationEventArgs> newHandler;
      do {
      prevHandler = sslServerAuthHandler;
      newHandler = (EventHandler<S3SSLServerAuthenticationEventArgs>)Delegate.Combine(prevHandler, value);
      }
      while (Interlocked.CompareExchange(ref sslServerAuthHandler, newHandler, prevHandler) != prevHandler);
    }
    // Uses the same retrying remove-and-swap on sslServerAuthHandler.
    remove
    {
      EventHandler<S3SSLServerAuthenticationEventArgs> prevHandler;
      EventHandler<S3SSLServerAuthenticationEventArgs> newHandler;
      do {
      prevHandler = sslServerAuthHandler;
      newHandler = (EventHandler<S3SSLServerAuthenticationEventArgs>)Delegate.Remove(prevHandler, value);
      }
      while (Interlocked.CompareExchange(ref sslServerAuthHandler, newHandler, prevHandler) != prevHandler);
    }
  }

  /// <summary>
  /// accept is a one-element array used as an in/out flag. The caller's value is put into the args,
  /// the handler may change it, and the result is written back into the same element.
  /// </summary>
  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept)
  {
    if (sslServerAuthHandler != null)
    {
      S3SSLServerAuthenticationEventArgs e = new S3SSLServerAuthenticationEventArgs();
      e.Charset = ((ComponentCore)obj).k();
      
      // certEncoded is assigned by reference, so the handler sees the same array the caller
      // passed.
      e._CertEncodedB = certEncoded;
      e._CertSubject = certSubject;
      e._CertIssuer = certIssuer;
      e._Status = status;
      // This read happens before the try, so an empty accept array throws IndexOutOfRangeException
      // without being wrapped or reported to Error subscribers.
      e._Accept = accept[0];
      try
      {
        if (invoker != null && !ReferenceEquals(invoker, SynchronizationContext.Current))
          InvokeEvent(sslServerAuthHandler, e);
        else
          sslServerAuthHandler(this, e); 
      } catch(Exception ex) {
        // A failing handler is reported like the other events, with code -1 and the event name.
        ApiException f = new ApiException(ex, -1, string.Concat("An unhandled error occurred in the SSLServerAuthentication event handler: ", ex.Message));
        this.ReportEventError(f);
        obj.B((Exception)f);
      }
      // The write-back comes after the try/catch. If the handler throws and the catch block
      // finishes normally, accept[0] still receives e._Accept: the caller's value, or whatever the
      // handler set before it threw.
      accept[0] = e._Accept;
    }
  }
      
  /// <summary>
  ///   Fired when secure connection progress messages are available.
  /// </summary>
  [Description("Fired when secure connection progress messages are available.")]
  public event EventHandler<S3SSLStatusEventArgs> OnSSLStatus
  {
    // Uses the same lock-free add pattern on sslStatusHandler.
    add
    {
      EventHandler<S3SSLStatusEventArgs> prevHandler;
      EventHandler<S3SSLStatusEventArgs> newHandler;
      do {
      prevHandler = sslStatusHandler;
      newHandler = (EventHandler<S3SSLStatusEventArgs>)Delegate.Combine(prevHandler, value);
      }
      while (Interlocked.CompareExchange(ref sslStatusHandler, newHandler, prevHandler) != prevHandler);
    }
    // Uses the same lock-free remove pattern on sslStatusHandler.
    remove
    {
      EventHandler<S3SSLStatusEventArgs> prevHandler;
      EventHandler<S3SSLStatusEventArgs> newHandler;
      do {
      prevHandler = sslStatusHandler;
      newHandler = (EventHandler<S3SSLStatusEventArgs>)Delegate.Remove(prevHandler, value);
      }
      while (Interlocked.CompareExchange(ref sslStatusHandler, newHandler, prevHandler) != prevHandler);
    }
  }

  /// <summary>
  /// Raises SSLStatus with a single message string per call.
  /// </summary>
  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireSSLStatus(string message)
  {
    if (sslStatusHandler != null)
    {
      S3SSLStatusEventArgs e = new S3SSLStatusEventArgs();
      e.Charset = ((ComponentCore)obj).k();
      
      e._Message = message;
      try
      {
        if (invoker != null && !ReferenceEquals(invoker, SynchronizationContext.Current))
          InvokeEvent(sslStatusHandler, e);
        else
          sslStatusHandler(this, e);
      } catch(Exception ex) {
        // The error path is the same as in the other Fire methods: wrap, report to Error
        // subscribers, then hand to obj.
        ApiException f = new ApiException(ex, -1, string.Concat("An unhandled error occurred in the SSLStatus event handler: ", ex.Message));
        this.ReportEventError(f);
        obj.B((Exception)f);
      }
    }
  }
      
  /// <summary>
  ///   This event fires when a document starts transferring (after the headers).
  /// </summary>
  [Description("This event fires when a document starts transferring (after the headers).")]
  public event EventHandler<S3StartTransferEventArgs> OnStartTransfer
  {
    // Uses the same lock-free add pattern on startTransferHandler.
    add
    {
      EventHandler<S3StartTransferEventArgs> prevHandler;
      EventHandler<S3StartTransferEventArgs> newHandler;
      do {
      prevHandler = startTransferHandler;
      newHandler = (EventHandler<S3StartTransferEventArgs>)Delegate.Combine(prevHandler, value);
      }
      while (Interlocked.CompareExchange(ref startTransferHandler, newHandler, prevHandler) != prevHandler);
    }
    // Uses the same lock-free remove pattern on startTransferHandler.
    remove
    {
      EventHandler<S3StartTransferEventArgs> prevHandler;
      EventHandler<S3StartTransferEventArgs> newHandler;
      do {
      prevHandler = startTransferHandler;
      newHandler = (EventHandler<S3StartTransferEventArgs>)Delegate.Remove(prevHandler, value);
      }
      while (Interlocked.CompareExchange(ref startTransferHandler, newHandler, prevHandler) != prevHandler);
    }
  }

  /// <summary>
  /// Raises StartTransfer with only the direction value, which is passed through unchanged.
  /// </summary>
  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireStartTransfer(int direction)
  {
    if (startTransferHandler != null)
    {
      S3StartTransferEventArgs e = new S3StartTransferEventArgs();
      e.Charset = ((ComponentCore)obj).k();
      
      e._Direction = direction;
      try
      {
        if (invoker != null && !ReferenceEquals(invoker, SynchronizationContext.Current))
          InvokeEvent(startTransferHandler, e);
        else
          startTransferHandler(this, e);
      } catch(Exception ex) {
        // The message names the StartTransfer handler.
        ApiException f = new ApiException(ex, -1, string.Concat("An unhandled error occurred in the StartTransfer event handler: ", ex.Message));
        this.ReportEventError(f);
        obj.B((Exception)f);
      }
    }
  }
      
  /// <summary>
  ///   Fired while a document transfers (delivers document).
  /// </summary>
  [Description("Fired while a document transfers (delivers document).")]
  public event EventHandler<S3TransferEventArgs> OnTransfer
  {
    // Uses the same lock-free add pattern on transferHandler.
    add
    {
      EventHandler<S3TransferEventArgs> prevHandler;
      EventHandler<S3TransferEventArgs> newHandler;
      do {
      prevHandler = transferHandler;
      newHandler = (EventHandler<S3TransferEventArgs>)Delegate.Combine(prevHandler, value);
      }
      while (Interlocked.CompareExchange(ref transferHandler, newHandler, prevHandler) != prevHandler);
    }
    // Uses the same lock-free remove pattern on transferHandler.
    remove
    {
      EventHandler<S3TransferEventArgs> prevHandler;
      EventHandler<S3TransferEventArgs> newHandler;
      do {
      prevHandler = transferHandler;
      newHandler = (EventHandler<S3TransferEventArgs>)Delegate.Remove(prevHandler, value);
      }
      while (Interlocked.CompareExchange(ref transferHandler, newHandler, prevHandler) != prevHandler);
    }
  }

  /// <summary>
  /// Raises Transfer once per call with the running byte count, the percentage and the data bytes.
  /// </summary>
  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text)
  {
    if (transferHandler != null)
    {
      S3TransferEventArgs e = new S3TransferEventArgs();
      e.Charset = ((ComponentCore)obj).k();
      
      e._Direction = direction;
      e._BytesTransferred = bytesTransferred;
      e._PercentDone = percentDone;
      // The text array is assigned by reference, so a handler that changes it changes the caller's
      // array too.
      e._TextB = text;
      try
      {
        if (invoker != null && !ReferenceEquals(invoker, SynchronizationContext.Current))
          InvokeEvent(transferHandler, e);
        else
          transferHandler(this, e);
      } catch(Exception ex) {
        // A Transfer handler failure is wrapped and reported like the other events.
        ApiException f = new ApiException(ex, -1, string.Concat("An unhandled error occurred in the Transfer event handler: ", ex.Message));
        this.ReportEventError(f);
        obj.B((Exception)f);
      }
    }
  }
  #endregion
  /// <summary>
  /// Copies the exception's code and description into an Error event args object.
  /// </summary>
  private void ReportEventError(ApiException ce){
    // Skipped when no Error subscriber is attached, so the failure then reaches obj only through
    // the Fire method's next step.
    if (errorHandler != null) {
      S3ErrorEventArgs ee = new S3ErrorEventArgs();
      ee._ErrorCode = ce.c();
      ee._Description = ce.J();
      // Called directly on the current thread, not through InvokeThrough, and without a try/catch,
      // so an exception here leaves the calling Fire method.
      this.errorHandler(this, ee);
    }
  }

  /// <summary>
  /// If set to a valid Control, all event calls are synchronized through it.
  /// </summary>
  [Description("If set to a valid Control, all event calls are synchronized through it.")]
  [Browsable(true)]
  [DefaultValue(null)]
  public SynchronizationContext InvokeThrough {
  // Null means every handler runs on the thread that calls the Fire method.
  get { return invoker; }
  // A context set here is compared by reference against SynchronizationContext.Current in each
  // Fire method.
  set { invoker = value; }
  }

  /// <summary>
  /// Runs a handler on the InvokeThrough context and blocks the calling thread until it has
  /// finished. This makes the caller behave as if the handler had been called directly, including
  /// seeing its exception.
  /// </summary>
  private void InvokeEvent(Delegate onEventDelegate, object onEventArgs) {
    // The lock on syncObj serializes marshalled events from different threads, so at most one
    // posted handler is awaited at a time.
    lock (this.syncObj)
    {
      bool finished = false;
      Exception handlerError = null;
      // Post queues the callback and returns at once; the wait loop below provides the blocking.
      // An exception thrown by the handler is caught on the context's thread and rethrown here
      // after the wait, so the catch block in the calling Fire method sees it.
      invoker.Post(new SendOrPostCallback((state) =>
      {
        try
        {
          // DynamicInvoke is used because the delegate type differs per event. It passes this
          // component as sender and the prepared args.
          onEventDelegate.DynamicInvoke(new object[] { this, onEventArgs });
        }
        catch (Exception ex)
        {
          // DynamicInvoke wraps handler exceptions in TargetInvocationException. Unwrapping it
          // means the caller's catch reports the handler's own message, not the reflection
          // wrapper's.
          handlerError = (ex is System.Reflection.TargetInvocationException && ex.InnerException != null) ? ex.InnerException : ex;
        }
        finally
        {
          // Set in finally so the wait loop ends even when the handler throws.
          finished = true;
        }
      }), null);

      while (!finished) ThreadWaiter.K(syncObj, 10);
      // Rethrown on the calling thread after the wait, where the Fire method's catch block wraps
      // and reports it.
      if (handlerError != null) throw handlerError;
    }
  }

  /// <summary>
  /// The getter and setter go to different members of obj, the getter through a ComponentCore cast.
  /// </summary>
  [Browsable(false), Description("Gets or sets an object that can be used to synchronize access to this component."), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
  public object SyncRoot { get { return ((ComponentCore)obj).p(); } set { obj.X(value); } }

  #region Properties

  /// <summary>
  ///   This property includes the access key to use for authentication.
  /// </summary>
  [Category("S3"), Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), DefaultValue(""), Description("This property includes the access key to use for authentication.")]
  public string AccessKey
  {
    get
    {
      // Every property in this region follows this pattern: forward to obj, and convert only
      // ApiException into a CloudStorageException tagged "S3"; other exceptions pass through
      // unchanged.
      try
      {
        return obj.y();
      } catch (ApiException ex) {
        throw new CloudStorageException(ex, "S3");
      } 
    }
    set
    {
      try
      {
        obj.F(value);
      } catch (ApiException ex) {
        throw new CloudStorageException(ex, "S3");
      } 
    }
  }
  /// <summary>
  ///   This property includes the canned access policy to apply to a bucket or object.
  /// </summary>
  [Category("S3"), Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), DefaultValue(S3AccessPolicies.ptPrivate), Description("This property includes the canned access policy to apply to a bucket or object.")]
  public S3AccessPolicies AccessPolicy
  {
    get
    {
      try
      {
        // The int from obj is cast straight to the enum. C# does not check enum casts, so a value
        // with no matching member comes back as a bare number.
        return (S3AccessPolicies)obj.L();
      } catch (ApiException ex) {
        throw new CloudStorageException(ex, "S3");
      } 
    }
    set
    {
      try
      {
        // The enum is sent as its int value, with no range check in this setter.
        obj.k((int)value);
      } catch (ApiException ex) {
        throw new CloudStorageException(ex, "S3");
      } 
    }
  }
  /// <summary>
  ///   This property selects a bucket.
  /// </summary>
  [Category("S3"), Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), DefaultValue(""), Description("This property selects a bucket.")]
  public string Bucket
  {
    get
    {
      try
      {
        return obj.J();
      } catch (ApiException ex) {
        throw new CloudStorageException(ex, "S3");
      } 
    }
    set
    {
      try
      {
        obj.D(value);
      } catch (ApiException ex) {
        throw new CloudStorageException(ex, "S3");
      } 
    }
  }
  /// <summary>
  ///   This property includes the collection of buckets.
  /// </summary>
  [Category("S3"), Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), Description("This property includes the collection of buckets.")]
  public S3BucketList Buckets
  {
    get
    {
      try
      {
        // Each read builds a new wrapper over what obj returns, so two reads give two distinct
        // list objects.
        return new S3BucketList(obj.W(), true);
      } catch (ApiException ex) {
        throw new CloudStorageException(ex, "S3");
      } 
    }
  }
  /// <summary>
  ///   Specifies an optional compression method.
  /// </summary>
  [Category("S3"), Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), DefaultValue(S3CompressionMethods.cmNone), Description("Specifies an optional compression method.")]
  public S3CompressionMethods CompressionMethod
  {
    get
    {
      try
      {
        return (S3CompressionMethods)obj.wh();
      } catch (ApiException ex) {
        throw new CloudStorageException(ex, "S3");
      } 
    }
    set
    {
      try
      {
        // The compression method is sent to obj as its int value.
        obj.S((int)value);
      } catch (ApiException ex) {
        throw new CloudStorageException(ex, "S3");
      } 
    }
  }
  /// <summary>
  ///   This property includes content disposition to send for an object.
  /// </summary>
  [Category("S3"), Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DefaultValue(""), Description("This property includes content disposition to send for an object.")]
  public string ContentDisposition
  {
    get
    {
      try
      {
        return obj.p();
      } catch (ApiException ex) {
        throw new CloudStorageException(ex, "S3");
      } 
    }
    set
    {
      try
      {
        obj.n(value);
      } catch (ApiException ex) {
        throw new CloudStorageException(ex, "S3");
      } 
    }
  }
  /// <summary>
  ///   This property includes the content type to send for an object.
  /// </summary>
  [Category("S3"), Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DefaultValue(""), Description("This property includes the content type to send for an object.")]
  public string ContentType
  {
    get
    {
      try
      {
        return obj.M();
      } catch (ApiException ex) {
        throw new CloudStorageException(ex, "S3");
      } 
    }
    set
    {
      try
      {
        obj.E(value);
      } catch (ApiException ex) {
        throw new CloudStorageException(ex, "S3");
      } 
    }
  }
  /// <summary>
  ///   This property includes the encryption algorithm.
  /// </summary>
  [Category("S3"), Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), DefaultValue(S3EncryptionAlgorithms.eaAES), Description("This property includes the encryption algorithm.")]
  public S3EncryptionAlgorithms EncryptionAlgorithm
  {
    get
    {
      try
      {
        // The getter goes through a ComponentSettings cast of obj, while the setter calls obj
        // directly.
        return (S3EncryptionAlgorithms)((ComponentSettings)obj).p();
      } catch (ApiException ex) {
        throw new CloudStorageException(ex, "S3");
      } 
    }
    set
    {
      try
      {
        // The encryption algorithm is sent to obj as an int.
        obj.F((int)value);
      } catch (ApiException ex) {
        throw new CloudStorageException(ex, "S3");
      } 
    }
  }
  /// <summary>
  ///   This property includes the encryption password.
  /// </summary>
  [Category("S3"), Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DefaultValue(""), Description("This property includes the encryption password.")]
  public string EncryptionPassword
  {
    get
    {
      try
      {
        return obj.S();
      } catch (ApiException ex) {
        throw new CloudStorageException(ex, "S3");
      } 
    }
    set
    {
      try
      {
        obj.I(value);
      } catch (ApiException ex) {
        throw new CloudStorageException(ex, "S3");
      } 
    }
  }
  /// <summary>
  ///   A set of properties related to firewall access.
  /// </summary>
  [Category("S3"), Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Content), Description("A set of properties related to firewall access.")]
  public Firewall Firewall
  {
    get
    {
      try
      {
        // A null result is passed on as null instead of being wrapped, so callers must check for
        // it.
        FirewallSettings settings = obj.wy();
        if (settings == null)
          return null;
        return new Firewall(settings);
      } catch (ApiException ex) {
        throw new CloudStorageException(ex, "S3");
      } 
    }
    set
    {
      try
      {
        // A null Firewall is passed down as null; otherwise the inner settings object from Unwrap
        // is stored.
        obj.JK(value != null ? value.Unwrap() : null);
      } catch (ApiException ex) {
        throw new CloudStorageException(ex, "S3");
      } 
    }
  }
  /// <summary>
  /// Determines if the Firewall property should be serialized at design-time.
  /// </summary>
  [EditorBrowsable(EditorBrowsableState.Never)]
  private bool ShouldSerializeFirewall() { return this.Firewall != null; }

  /// <summary>
  ///   This property determines what happens when the server issues a redirect.
  /// </summary>
  [Category("S3"), Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), DefaultValue(S3FollowRedirects.frNever), Description("This property determines what happens when the server issues a redirect.")]
  public S3FollowRedirects FollowRedirects
  {
    get
    {
      try
      {
        // The redirect setting is read as an int and cast, so it is not checked against the enum's
        // defined members.
        return (S3FollowRedirects)obj.xO();
      } catch (ApiException ex) {
        throw new CloudStorageException(ex, "S3");
      } 
    }
    set
    {
      try
      {
        obj.JG((int)value);
      } catch (ApiException ex) {
        throw new CloudStorageException(ex, "S3");
      } 
    }
  }
  /// <summary>
  ///   The current status of the component.
  /// </summary>
  [Category("S3"), Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DefaultValue(true), ReadOnly(true), Description("The current status of the component.")]
  public bool Idle
  {
    get
    {
      try
      {
        // Has only a getter; its value is whatever obj reports at the moment of the read.
        return obj.mR();
      } catch (ApiException ex) {
        throw new CloudStorageException(ex, "S3");
      } 
    }
  }
  /// <summary>
  ///   This property includes the location of the local file.
  /// </summary>
  [Category("S3"), Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), DefaultValue(""), Description("This property includes the location of the local file.")]
  public string LocalFile
  {
    get
    {
      try
      {
        return obj.x();
      } catch (ApiException ex) {
        throw new CloudStorageException(ex, "S3");
      } 
    }
    set
    {
      // The setter goes through a ComponentSettings cast of obj, unlike the getter.
      try
      {
        ((ComponentSettings)obj).r(value);
      } catch (ApiException ex) {
        throw new CloudStorageException(ex, "S3");
      } 
    }
  }
  /// <summary>
  ///   The name of the local host or user-assigned IP interface through which connections are initiated or accepted.
  /// </summary>
  [Category("S3"), Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DefaultValue(""), Description("The name of the local host or user-assigned IP interface through which connections are initiated or accepted.")]
  public string LocalHost
  {
    get
    {
      try
      {
        return obj.jf();
      } catch (ApiException ex) {
        throw new CloudStorageException(ex, "S3");
      } 
    }
    set
    {
      try
      {
        obj.hw(value);
      } catch (ApiException ex) {
        throw new CloudStorageException(ex, "S3");
      } 
    }
  }
  /// <summary>
  ///   This property includes a collection of metadata items.
  /// </summary>
  [Category("S3"), Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Content), Description("This property includes a collection of metadata items.")]
  public S3MetadataList Metadata
  {
    get
    {
      try
      {
        // Builds a new wrapper on each read, like Buckets but passing false as the second
        // argument.
        return new S3MetadataList(obj.F(), false);
      } catch (ApiException ex) {
        throw new CloudStorageException(ex, "S3");
      } 
    }
  }
  /// <summary>
  ///   This property includes the data that were downloaded or that should be uploaded.
  /// </summary>
  [Category("S3"), Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Description("This property includes the data that were downloaded or that should be uploaded.")]
  public byte [] ObjectDataB
  {
    get
    {
      try
      {
        // Returns obj's array as is; no Clone call is made here, unlike the setter.
        return obj.B();
      } catch (ApiException ex) {
        throw new CloudStorageException(ex, "S3");
      } 
    }
    set
    {
      try
      {
        // Cloning means later changes to the caller's array do not change the data held by obj.
        obj.H(value != null ? (byte[])value.Clone() : null);
      } catch (ApiException ex) {
        throw new CloudStorageException(ex, "S3");
      } 
    }
  }
  /// <summary>
  ///   This property includes the data that were downloaded or that should be uploaded.
  /// </summary>
  [Category("S3"), Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DefaultValue(""), Description("This property includes the data that were downloaded or that should be uploaded.")]			
  public string ObjectData
  {
    get
    {
      try
      {
        // Decodes with the same charset value the events receive, so string access and byte access
        // stay consistent.
        return TextCodec.T(obj.B(), ((ComponentCore)obj).k());
      } catch (ApiException ex) {
        throw new CloudStorageException(ex, "S3");
      } 
    }
    set
    {
      try
      {
        // Encodes the string with that charset before storing it, so reading ObjectDataB
        // afterwards returns those encoded bytes.
        obj.H(TextCodec.M(value, ((ComponentCore)obj).k()));
      } catch (ApiException ex) {
        throw new CloudStorageException(ex, "S3");
      } 
    }
  }
  /// <summary>
  /// Unlike the ObjectDataB setter, no Clone call is made here; the array, offset and length go to
  /// ByteSegmentFactory together.
  /// </summary>
  public void SetObjectData(byte [] value, int offset, int length) {
    try {
      obj.H(ByteSegmentFactory.c(value, offset, length));
    } catch (ApiException ex) {
      throw new CloudStorageException(ex, "S3");
    } 
  }
  /// <summary>
  ///   This property includes the delimiter string to use when listing objects.
  /// </summary>
  [Category("S3"), Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DefaultValue(""), Description("This property includes the delimiter string to use when listing objects.")]
  public string ObjectDelimiter
  {
    get
    {
      try
      {
        return obj.Qv();
      } catch (ApiException ex) {
        throw new CloudStorageException(ex, "S3");
      } 
    }
    set
    {
      try
      {
        // The delimiter string is forwarded unchanged.
        obj.W(value);
      } catch (ApiException ex) {
        throw new CloudStorageException(ex, "S3");
      } 
    }
  }
  /// <summary>
  ///   This property includes a marker indicating what page of objects to return next.
  /// </summary>
  [Category("S3"), Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DefaultValue(""), Description("This property includes a marker indicating what page of objects to return next.")]
  public string ObjectMarker
  {
    get
    {
      try
      {
        return obj.QQ();
      } catch (ApiException ex) {
        throw new CloudStorageException(ex, "S3");
      } 
    }
    set
    {
      try
      {
        // The marker string is forwarded unchanged; this property does no paging of its own.
        obj.r(value);
      } catch (ApiException ex) {
        throw new CloudStorageException(ex, "S3");
      } 
    }
  }
  /// <summary>
  ///   This property includes a prefix used to restrict the results returned when listing objects.
  /// </summary>
  [Category("S3"), Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DefaultValue(""), Description("This property includes a prefix used to restrict the results returned when listing objects.")]
  public string ObjectPrefix
  {
    get
    {
      try
      {
        return obj.Qy();
      } catch (ApiException ex) {
        throw new CloudStorageException(ex, "S3");
      } 
    }
    set
    {
      try
      {
        // The prefix string is forwarded unchanged.
        obj.L(value);
      } catch (ApiException ex) {
        throw new CloudStorageException(ex, "S3");
      } 
    }
  }
  /// <summary>
  ///   This property includes a collection of objects.
  /// </summary>
  [Category("S3"), Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), Description("This property includes a collection of objects.")]
  public S3ObjectList Objects
  {
    get
    {
      try
      {
        // Builds a new wrapper on each read, passing true like Buckets.
        return new S3ObjectList(obj.k(), true);
      } catch (ApiException ex) {
        throw new CloudStorageException(ex, "S3");
      } 
    }
  }
  /// <summary>
  ///   Other headers as determined by the user (optional).
  /// </summary>
  [Category("S3"), Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DefaultValue(""), Description("Other headers as determined by the user (optional).")]
  public string OtherHeaders
  {
    get
    {
      try
      {
        return obj.Qa();
      } catch (ApiException ex) {
        throw new CloudStorageException(ex, "S3");
      } 
    }
    set
    {
      try
      {
        // The header text is forwarded as a single string, with no parsing or validation here.
        obj.c(value);
      } catch (ApiException ex) {
        throw new CloudStorageException(ex, "S3");
      } 
    }
  }
  #endregion 
}
}
