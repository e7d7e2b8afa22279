/*
 * Declares the Google Drive component's listing, TLS and transfer events and its configuration
 * properties, all as thin wrappers over the object held in obj. Each event keeps its handler chain
 * in a field that is updated by a lock-free compare-and-swap loop. Each matching Fire method
 * builds an args object and calls the chain, either directly or through InvokeEvent when
 * InvokeThrough names a context other than the caller's. A handler exception is wrapped in an
 * ApiException with code -1, sent to ReportEventError and then passed to obj.B. Property accessors
 * forward to obj and turn any ApiException into a CloudStorageException tagged "GoogleDrive".
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;
using CloudStorage;

namespace nsoftware.@async.CloudStorage {

	/// <summary>
	/// The GoogleDrive component is used to connect securely to Google Drive, allowing the developer to upload, download, and delete resources.
	/// </summary>
	public partial class GoogleDrive : Component, IEventSource, ICloudStorage, IStorageClient {

	#region EventDeclarations

                /// <summary>
                /// Copies the exception's values into error-event arguments and raises the error
                /// handler. When no error handler is subscribed, nothing is raised here, which is
                /// why the Fire methods also pass the same exception to obj.B afterwards.
                /// </summary>
                private void ReportEventError(ApiException e) {
                  if (errorHandler != null) {
                    GoogleDriveErrorEventArgs e2 = new GoogleDriveErrorEventArgs();
                    e2._ErrorCode = e.c();
                    e2._Description = e.J();
			errorHandler(this, e2);
                  }
                }

		/// <exclude/>
		[Description("Fires once for each resource returned when listing resources.")]
		public event EventHandler<GoogleDriveResourceListEventArgs> OnResourceList {
		  // Subscribes without a lock. Delegate.Combine builds a new chain from the snapshot prev,
		  // and CompareExchange installs it only if the field still holds prev. If another thread
		  // changed the field in between, cur comes back different from prev and the loop retries
		  // from that newer chain, so a concurrent subscription is not overwritten. On an empty
		  // field, Combine(null, value) yields value itself.
		  add {
		    EventHandler<GoogleDriveResourceListEventArgs> prev;
		    EventHandler<GoogleDriveResourceListEventArgs> cur = resourceListHandler;
		    do {
		      prev = cur;
		      EventHandler<GoogleDriveResourceListEventArgs> next = (EventHandler<GoogleDriveResourceListEventArgs>)Delegate.Combine(prev, value);
		      cur = Interlocked.CompareExchange(ref resourceListHandler, next, prev);
		    } while (cur != prev);
		  }
		  // Mirrors add with Delegate.Remove. Removing a handler that is not in the chain leaves
		  // it unchanged. Removing the only handler leaves the field null, which the Fire method's
		  // null check then treats as having no subscribers.
		  remove {
		    EventHandler<GoogleDriveResourceListEventArgs> prev;
		    EventHandler<GoogleDriveResourceListEventArgs> cur = resourceListHandler;
		    do {
		      prev = cur;
		      EventHandler<GoogleDriveResourceListEventArgs> next = (EventHandler<GoogleDriveResourceListEventArgs>)Delegate.Remove(prev, value);
		      cur = Interlocked.CompareExchange(ref resourceListHandler, next, prev);
		    } while (cur != prev);
		  }
		}
		/// <summary>
		/// Raises OnResourceList once per listed resource, copying each parameter one-to-one into
		/// the args object. Nothing is allocated or called when resourceListHandler is null.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireResourceList(
		  String id,
		  String name,
		  String extension,
		  String description,
		  int resourceType,
		  String sharedDriveId,
		  String createdTime,
		  String modifiedTime,
		  long size,
		  bool trashed) {
		  if (resourceListHandler != null) {
			  GoogleDriveResourceListEventArgs e = new GoogleDriveResourceListEventArgs();
				// Each Fire method sets Charset from the underlying object first, before the
				// event-specific fields, so every args object it hands out carries it.
				e.Charset = ((ComponentCore)obj).k();
			  e._Id = id;
			  e._Name = name;
			  e._Extension = extension;
			  e._Description = description;
			  e._ResourceType = resourceType;
			  e._SharedDriveId = sharedDriveId;
			  e._CreatedTime = createdTime;
			  e._ModifiedTime = modifiedTime;
			  e._Size = size;
			  e._Trashed = trashed;
		    try {
		    // Marshals only when a context is set and the caller is not already running on it.
		    // Posting to the caller's own context and then blocking could stall the very thread
		    // that has to run the handler, so that case calls the chain directly. With invoker
		    // null, every event runs on the raising thread.
		    if ((invoker != null) && (invoker != SynchronizationContext.Current)) {
		      InvokeEvent(resourceListHandler, e);
		    }
		    else {
			resourceListHandler(this, e);
			  }
		    }
		    catch (Exception e2) {
			// Every handler exception lands here, including one that InvokeEvent rethrows from the
			// context thread. It is wrapped with code -1 and a message naming the event, followed
			// by the handler's own message.
			ApiException ce = new ApiException(e2, -1, "An unhandled error occurred in the ResourceList event handler: " + e2.Message);
			ReportEventError(ce);
			// Error-event subscribers see the failure first, and only then does obj.B receive the
			// same ApiException object.
			obj.B(ce);
		    }
		  }
		}

		/// <exclude/>
		[Description("Fires once for each shared drive returned when listing shared drives.")]
		public event EventHandler<GoogleDriveSharedDriveListEventArgs> OnSharedDriveList {
		  add {
		    EventHandler<GoogleDriveSharedDriveListEventArgs> prev;
		    EventHandler<GoogleDriveSharedDriveListEventArgs> cur = sharedDriveListHandler;
		    do {
		      prev = cur;
		      EventHandler<GoogleDriveSharedDriveListEventArgs> next = (EventHandler<GoogleDriveSharedDriveListEventArgs>)Delegate.Combine(prev, value);
		      cur = Interlocked.CompareExchange(ref sharedDriveListHandler, next, prev);
		    } while (cur != prev);
		  }
		  remove {
		    EventHandler<GoogleDriveSharedDriveListEventArgs> prev;
		    EventHandler<GoogleDriveSharedDriveListEventArgs> cur = sharedDriveListHandler;
		    do {
		      prev = cur;
		      EventHandler<GoogleDriveSharedDriveListEventArgs> next = (EventHandler<GoogleDriveSharedDriveListEventArgs>)Delegate.Remove(prev, value);
		      cur = Interlocked.CompareExchange(ref sharedDriveListHandler, next, prev);
		    } while (cur != prev);
		  }
		}
		/// <summary>
		/// Raises OnSharedDriveList once per shared drive. The capabilities and restrictions values
		/// are passed through as plain ints, unchanged.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSharedDriveList(
		  String id,
		  String name,
		  String createdTime,
		  bool hidden,
		  int capabilities,
		  int restrictions) {
		  // Same shape as FireResourceList: no args object is built unless a handler is
		  // subscribed.
		  if (sharedDriveListHandler != null) {
			  GoogleDriveSharedDriveListEventArgs e = new GoogleDriveSharedDriveListEventArgs();
				e.Charset = ((ComponentCore)obj).k();
			  e._Id = id;
			  e._Name = name;
			  e._CreatedTime = createdTime;
			  e._Hidden = hidden;
			  e._Capabilities = capabilities;
			  e._Restrictions = restrictions;
		    try {
		    if ((invoker != null) && (invoker != SynchronizationContext.Current)) {
		      InvokeEvent(sharedDriveListHandler, e);
		    }
		    else {
			sharedDriveListHandler(this, e);
			  }
		    }
		    catch (Exception e2) {
			ApiException ce = new ApiException(e2, -1, "An unhandled error occurred in the SharedDriveList event handler: " + e2.Message);
			ReportEventError(ce);
			obj.B(ce);
		    }
		  }
		}

		/// <exclude/>
		[Description("Fired after the server presents its certificate to the client.")]
		public event EventHandler<GoogleDriveSSLServerAuthenticationEventArgs> OnSSLServerAuthentication {
		  add {
		    EventHandler<GoogleDriveSSLServerAuthenticationEventArgs> prev;
		    EventHandler<GoogleDriveSSLServerAuthenticationEventArgs> cur = sslServerAuthenticationHandler;
		    do {
		      prev = cur;
		      EventHandler<GoogleDriveSSLServerAuthenticationEventArgs> next = (EventHandler<GoogleDriveSSLServerAuthenticationEventArgs>)Delegate.Combine(prev, value);
		      cur = Interlocked.CompareExchange(ref sslServerAuthenticationHandler, next, prev);
		    } while (cur != prev);
		  }
		  remove {
		    EventHandler<GoogleDriveSSLServerAuthenticationEventArgs> prev;
		    EventHandler<GoogleDriveSSLServerAuthenticationEventArgs> cur = sslServerAuthenticationHandler;
		    do {
		      prev = cur;
		      EventHandler<GoogleDriveSSLServerAuthenticationEventArgs> next = (EventHandler<GoogleDriveSSLServerAuthenticationEventArgs>)Delegate.Remove(prev, value);
		      cur = Interlocked.CompareExchange(ref sslServerAuthenticationHandler, next, prev);
		    } while (cur != prev);
		  }
		}
		/// <summary>
		/// accept is an in/out one-element array. accept[0] seeds the args' Accept value, a handler
		/// may change it, and the final value is copied back so the caller can read the decision.
		/// When a handler is subscribed, a null array throws NullReferenceException and an empty
		/// one throws IndexOutOfRangeException before any handler runs.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLServerAuthentication(
		  byte[] certEncoded,
		  String certSubject,
		  String certIssuer,
		  String status,
		  bool[] accept) {
		  if (sslServerAuthenticationHandler != null) {
			  GoogleDriveSSLServerAuthenticationEventArgs e = new GoogleDriveSSLServerAuthenticationEventArgs();
				e.Charset = ((ComponentCore)obj).k();
			  e._CertEncodedB = certEncoded;
			  e._CertSubject = certSubject;
			  e._CertIssuer = certIssuer;
			  e._Status = status;
			  // Only the first element is read; any further elements are ignored.
			  e._Accept = accept[0];
		    try {
		    if ((invoker != null) && (invoker != SynchronizationContext.Current)) {
		      InvokeEvent(sslServerAuthenticationHandler, e);
		    }
		    else {
			sslServerAuthenticationHandler(this, e);
			  }
		    }
		    catch (Exception e2) {
			ApiException ce = new ApiException(e2, -1, "An unhandled error occurred in the SSLServerAuthentication event handler: " + e2.Message);
			ReportEventError(ce);
			obj.B(ce);
		    }
			  // This runs after the catch block, so an Accept value a handler set before throwing
			  // still reaches the caller. With no handler subscribed, the method leaves accept[0]
			  // exactly as passed in.
			  accept[0] = e._Accept;
		  }
		}

		/// <exclude/>
		[Description("Fired when secure connection progress messages are available.")]
		public event EventHandler<GoogleDriveSSLStatusEventArgs> OnSSLStatus {
		  add {
		    EventHandler<GoogleDriveSSLStatusEventArgs> prev;
		    EventHandler<GoogleDriveSSLStatusEventArgs> cur = sslStatusHandler;
		    do {
		      prev = cur;
		      EventHandler<GoogleDriveSSLStatusEventArgs> next = (EventHandler<GoogleDriveSSLStatusEventArgs>)Delegate.Combine(prev, value);
		      cur = Interlocked.CompareExchange(ref sslStatusHandler, next, prev);
		    } while (cur != prev);
		  }
		  remove {
		    EventHandler<GoogleDriveSSLStatusEventArgs> prev;
		    EventHandler<GoogleDriveSSLStatusEventArgs> cur = sslStatusHandler;
		    do {
		      prev = cur;
		      EventHandler<GoogleDriveSSLStatusEventArgs> next = (EventHandler<GoogleDriveSSLStatusEventArgs>)Delegate.Remove(prev, value);
		      cur = Interlocked.CompareExchange(ref sslStatusHandler, next, prev);
		    } while (cur != prev);
		  }
		}
		/// <summary>
		/// Raises OnSSLStatus with a single progress message per call.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLStatus(
		  String message) {
		  if (sslStatusHandler != null) {
			  GoogleDriveSSLStatusEventArgs e = new GoogleDriveSSLStatusEventArgs();
				e.Charset = ((ComponentCore)obj).k();
			  e._Message = message;
		    try {
		    if ((invoker != null) && (invoker != SynchronizationContext.Current)) {
		      InvokeEvent(sslStatusHandler, e);
		    }
		    else {
			sslStatusHandler(this, e);
			  }
		    }
		    catch (Exception e2) {
			ApiException ce = new ApiException(e2, -1, "An unhandled error occurred in the SSLStatus event handler: " + e2.Message);
			ReportEventError(ce);
			obj.B(ce);
		    }
		  }
		}

		/// <exclude/>
		[Description("This event fires when a document starts transferring (after the headers).")]
		public event EventHandler<GoogleDriveStartTransferEventArgs> OnStartTransfer {
		  add {
		    EventHandler<GoogleDriveStartTransferEventArgs> prev;
		    EventHandler<GoogleDriveStartTransferEventArgs> cur = startTransferHandler;
		    do {
		      prev = cur;
		      EventHandler<GoogleDriveStartTransferEventArgs> next = (EventHandler<GoogleDriveStartTransferEventArgs>)Delegate.Combine(prev, value);
		      cur = Interlocked.CompareExchange(ref startTransferHandler, next, prev);
		    } while (cur != prev);
		  }
		  remove {
		    EventHandler<GoogleDriveStartTransferEventArgs> prev;
		    EventHandler<GoogleDriveStartTransferEventArgs> cur = startTransferHandler;
		    do {
		      prev = cur;
		      EventHandler<GoogleDriveStartTransferEventArgs> next = (EventHandler<GoogleDriveStartTransferEventArgs>)Delegate.Remove(prev, value);
		      cur = Interlocked.CompareExchange(ref startTransferHandler, next, prev);
		    } while (cur != prev);
		  }
		}
		/// <summary>
		/// Raises OnStartTransfer with the direction code passed straight through, unchanged.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireStartTransfer(
		  int direction) {
		  if (startTransferHandler != null) {
			  GoogleDriveStartTransferEventArgs e = new GoogleDriveStartTransferEventArgs();
				e.Charset = ((ComponentCore)obj).k();
			  e._Direction = direction;
		    try {
		    if ((invoker != null) && (invoker != SynchronizationContext.Current)) {
		      InvokeEvent(startTransferHandler, e);
		    }
		    else {
			startTransferHandler(this, e);
			  }
		    }
		    catch (Exception e2) {
			ApiException ce = new ApiException(e2, -1, "An unhandled error occurred in the StartTransfer event handler: " + e2.Message);
			ReportEventError(ce);
			obj.B(ce);
		    }
		  }
		}

		/// <exclude/>
		[Description("Fired while a document transfers (delivers document).")]
		public event EventHandler<GoogleDriveTransferEventArgs> OnTransfer {
		  // The Transfer chain is kept in the field lng. Its add and remove use the same
		  // compare-and-swap retry loop as the other events.
		  add {
		    EventHandler<GoogleDriveTransferEventArgs> prev;
		    EventHandler<GoogleDriveTransferEventArgs> cur = lng;
		    do {
		      prev = cur;
		      EventHandler<GoogleDriveTransferEventArgs> next = (EventHandler<GoogleDriveTransferEventArgs>)Delegate.Combine(prev, value);
		      cur = Interlocked.CompareExchange(ref lng, next, prev);
		    } while (cur != prev);
		  }
		  remove {
		    EventHandler<GoogleDriveTransferEventArgs> prev;
		    EventHandler<GoogleDriveTransferEventArgs> cur = lng;
		    do {
		      prev = cur;
		      EventHandler<GoogleDriveTransferEventArgs> next = (EventHandler<GoogleDriveTransferEventArgs>)Delegate.Remove(prev, value);
		      cur = Interlocked.CompareExchange(ref lng, next, prev);
		    } while (cur != prev);
		  }
		}
		/// <summary>
		/// Raised repeatedly during a transfer. It carries the direction, the running byte count,
		/// the percentage and the raw bytes, and these are copied into the args object without any
		/// conversion.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireTransfer(
		  int direction,
		  long bytesTransferred,
		  int percentDone,
		  byte[] text) {
		  if (lng != null) {
			  GoogleDriveTransferEventArgs e = new GoogleDriveTransferEventArgs();
				e.Charset = ((ComponentCore)obj).k();
			  e._Direction = direction;
			  e._BytesTransferred = bytesTransferred;
			  e._PercentDone = percentDone;
			  e._TextB = text;
		    try {
		    if ((invoker != null) && (invoker != SynchronizationContext.Current)) {
		      InvokeEvent(lng, e);
		    }
		    else {
			lng(this, e);
			  }
		    }
		    catch (Exception e2) {
			ApiException ce = new ApiException(e2, -1, "An unhandled error occurred in the Transfer event handler: " + e2.Message);
			ReportEventError(ce);
			obj.B(ce);
		    }
		  }
		}
		#endregion

	#region Properties

		/// <summary>
		/// Only swaps the stored context reference. Each Fire call reads invoker afresh, so a
		/// change takes effect from the next event raised.
		/// </summary>
		[Browsable(true)]
		[DefaultValue(null)]
		[Description("If set to a valid Control, all event calls are synchronized through it.")]
		public SynchronizationContext InvokeThrough {
			get { return this.invoker; }
			set { this.invoker = value; }
		}

                /// <summary>
                /// Runs a handler chain on invoker and blocks the raising thread until it has
                /// finished. This is why the Fire method's catch block and the
                /// SSLServerAuthentication write-back of Accept happen only after the handler is
                /// done. The lock on syncObj lets only one marshalled event be in flight at a time.
                /// finished and error are captured by the anonymous delegate and set from the
                /// context's thread.
                /// </summary>
                private void InvokeEvent(Delegate onEventDelegate, object onEventArgs) {
                  lock (syncObj) {
                    bool finished = false;
                    Exception error = null;
                    invoker.Post((delegate(object state) {
                      try {
                        // DynamicInvoke wraps an exception thrown by the handler in a
                        // TargetInvocationException. Post also runs the delegate on the context's
                        // thread, so an exception thrown there is kept and rethrown on this thread,
                        // where the catch block in the Fire method handles it.
                        onEventDelegate.DynamicInvoke(this, onEventArgs);
                      } catch (Exception ex) {
                        // A TargetInvocationException with no inner exception is kept as is rather
                        // than being replaced by null.
                        error = (ex is System.Reflection.TargetInvocationException && ex.InnerException != null) ? ex.InnerException : ex;
                      } finally {
                        // Set in finally so that the waiting loop below ends whether the handler
                        // returned or threw.
                        finished = true;
                      }
                    }), null);
                    // Repeats until the posted delegate's finally block has set finished. By then
                    // error holds whatever the handler threw.
                    while (!finished) {
                      ThreadWaiter.K(syncObj, 10);
                    }
                    // Rethrows on the raising thread, so the caller's catch block reports it just
                    // as it would for a direct call.
                    if (error != null) throw error;
                  }
                }

		/// <summary>
		/// The source of events.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("Gets or sets an object that can be used to synchronize access to this component.")]
		public Object SyncRoot { get { return ((ComponentCore)obj).p(); } set { ((ComponentCore)obj).syncRoot = value; } }

		/// <summary>
		/// Details about the current user's account and space usage.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[ReadOnly(true)]
		[Category("GoogleDrive")]
		[Description("Details about the current user's account and space usage.")]
		public GDriveAccount Account { 
		  // Builds a new GDriveAccount around obj.account on every read, or returns null when that
		  // field is null. Two reads therefore give two distinct wrapper objects.
		  get { 
		    try {
					DriveAccountInfo aux;
					aux = obj.account;
					return (aux == null) ? null : new GDriveAccount(aux);
		    }
		    catch (ApiException e) {
		      throw new CloudStorageException(e, "GoogleDrive");
		    }
		  } 
		}

		/// <summary>
		/// The designer calls ShouldSerialize methods by naming convention. Returning false keeps
		/// Account out of generated code, which matches its read-only status.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeAccount() { return false; }

		/// <summary>
		/// The OAuth 2.0 authorization token.
		/// </summary>
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[DefaultValue("")]
		[Category("GoogleDrive")]
		[Description("The OAuth 2.0 authorization token.")]
		public String Authorization { 
		  // Like every accessor in this region, an ApiException from the underlying object
		  // surfaces as a CloudStorageException tagged "GoogleDrive", so callers need to catch
		  // only that type.
		  get { 
		    try {
		      return obj.df();
		    }
		    catch (ApiException e) {
		      throw new CloudStorageException(e, "GoogleDrive");
		    }
		  } 
		  set { 
		    try {
		      obj.jQ(value); 
		    }
		    catch (ApiException e) {
		      throw new CloudStorageException(e, "GoogleDrive");
		    }
		  } 
		}

		/// <summary>
		/// A marker indicating what page of changes to return next.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DefaultValue("")]
		[Category("GoogleDrive")]
		[Description("A marker indicating what page of changes to return next.")]
		public String ChangeMarker { 
		  get { 
		    try {
		      return obj.changeMarker;
		    }
		    catch (ApiException e) {
		      throw new CloudStorageException(e, "GoogleDrive");
		    }
		  } 
		  set { 
		    try {
		      // A null assigned here is stored as an empty string. ChildMarker, NextChangeMarker,
		      // PermissionMarker and OtherHeaders apply the same coalescing in their setters.
		      obj.changeMarker = value ?? ""; 
		    }
		    catch (ApiException e) {
		      throw new CloudStorageException(e, "GoogleDrive");
		    }
		  } 
		}

		/// <summary>
		/// A collection of changes.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Category("GoogleDrive")]
		[Description("A collection of changes.")]
		public GDriveChangeList Changes { 
		  get { 
		    try {
		      // Each read wraps obj.changes in a new GDriveChangeList and passes true as the
		      // second argument. Children and ParsedHeaders do the same, while Permissions passes
		      // false.
		      return new GDriveChangeList(obj.changes, true);
		    }
		    catch (ApiException e) {
		      throw new CloudStorageException(e, "GoogleDrive");
		    }
		  } 
		}

		/// <summary>
		/// A marker when child resources are paged.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DefaultValue("")]
		[Category("GoogleDrive")]
		[Description("A marker when child resources are paged.")]
		public String ChildMarker { 
		  get { 
		    try {
		      return obj.childMarker;
		    }
		    catch (ApiException e) {
		      throw new CloudStorageException(e, "GoogleDrive");
		    }
		  } 
		  set { 
		    try {
		      obj.childMarker = value ?? ""; 
		    }
		    catch (ApiException e) {
		      throw new CloudStorageException(e, "GoogleDrive");
		    }
		  } 
		}

		/// <summary>
		/// A collection of child resources.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Category("GoogleDrive")]
		[Description("A collection of child resources.")]
		public GDriveResourceList Children { 
		  get { 
		    try {
		      return new GDriveResourceList(obj.children, true);
		    }
		    catch (ApiException e) {
		      throw new CloudStorageException(e, "GoogleDrive");
		    }
		  } 
		}

		/// <summary>
		/// The encryption algorithm.
		/// </summary>
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[DefaultValue(GoogleDriveEncryptionAlgorithms.eaAES)]
		[Category("GoogleDrive")]
		[Description("The encryption algorithm.")]
		public GoogleDriveEncryptionAlgorithms EncryptionAlgorithm { 
		  get { 
		    try {
		      // The stored int is cast straight to the enum and the setter casts back. C# does not
		      // check enum casts, so a number with no named member comes through as that raw
		      // value.
		      return (GoogleDriveEncryptionAlgorithms) ((ComponentSettings)(obj)).p();
		    }
		    catch (ApiException e) {
		      throw new CloudStorageException(e, "GoogleDrive");
		    }
		  } 
		  set { 
		    try {
		      ((ComponentSettings)(obj)).F((int) value); 
		    }
		    catch (ApiException e) {
		      throw new CloudStorageException(e, "GoogleDrive");
		    }
		  } 
		}

		/// <summary>
		/// The encryption password.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DefaultValue("")]
		[Category("GoogleDrive")]
		[Description("The encryption password.")]
		public String EncryptionPassword { 
		  get { 
		    try {
		      return ((ComponentSettings)(obj)).S();
		    }
		    catch (ApiException e) {
		      throw new CloudStorageException(e, "GoogleDrive");
		    }
		  } 
		  set { 
		    try {
		      ((ComponentSettings)(obj)).I(value); 
		    }
		    catch (ApiException e) {
		      throw new CloudStorageException(e, "GoogleDrive");
		    }
		  } 
		}

		/// <summary>
		/// A set of properties related to firewall access.
		/// </summary>
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Category("GoogleDrive")]
		[Description("A set of properties related to firewall access.")]
		public Firewall Firewall { 
		  get { 
		    try {
					FirewallSettings aux;
					aux = obj.wy();
					// Returns a new Firewall wrapper on each read, or null when the underlying
					// settings are null.
					return (aux == null) ? null : new Firewall(aux);
		    }
		    catch (ApiException e) {
		      throw new CloudStorageException(e, "GoogleDrive");
		    }
		  } 
		  set { 
		    try {
		      // A null Firewall passes null down. Otherwise only the object returned by Unwrap is
		      // stored, so a later read returns a new wrapper, not the instance that was assigned.
		      obj.JK((value == null) ? null : value.Unwrap()); 
		    }
		    catch (ApiException e) {
		      throw new CloudStorageException(e, "GoogleDrive");
		    }
		  } 
		}

		/// <summary>
		/// Calls the Firewall getter, so it allocates a wrapper and can throw
		/// CloudStorageException. The designer writes Firewall only when that getter returns
		/// non-null.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeFirewall() { return Firewall == null ? false : true; }

		/// <summary>
		/// The current status of the component.
		/// </summary>
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[ReadOnly(true)]
		[DefaultValue(true)]
		[Category("GoogleDrive")]
		[Description("The current status of the component.")]
		public bool Idle { 
		  get { 
		    try {
		      // Read-only: there is no setter, and the value always comes from the underlying
		      // object at the moment of the call.
		      return obj.mR();
		    }
		    catch (ApiException e) {
		      throw new CloudStorageException(e, "GoogleDrive");
		    }
		  } 
		}

		/// <summary>
		/// Controls the scope of the results when listing resources.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DefaultValue(GoogleDriveListResourcesScopes.lrsUser)]
		[Category("GoogleDrive")]
		[Description("Controls the scope of the results when listing resources.")]
		public GoogleDriveListResourcesScopes ListResourcesScope { 
		  get { 
		    try {
		      // Same unchecked enum cast as EncryptionAlgorithm. The setter stores the enum's int
		      // value directly in obj.listScope.
		      return (GoogleDriveListResourcesScopes) obj.listScope;
		    }
		    catch (ApiException e) {
		      throw new CloudStorageException(e, "GoogleDrive");
		    }
		  } 
		  set { 
		    try {
		      obj.listScope = (int) value; 
		    }
		    catch (ApiException e) {
		      throw new CloudStorageException(e, "GoogleDrive");
		    }
		  } 
		}

		/// <summary>
		/// The location of the local file.
		/// </summary>
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[DefaultValue("")]
		[Category("GoogleDrive")]
		[Description("The location of the local file.")]
		public String LocalFile { 
		  get { 
		    try {
		      return obj.x();
		    }
		    catch (ApiException e) {
		      throw new CloudStorageException(e, "GoogleDrive");
		    }
		  } 
		  set { 
		    try {
		      obj.r(value); 
		    }
		    catch (ApiException e) {
		      throw new CloudStorageException(e, "GoogleDrive");
		    }
		  } 
		}

		/// <summary>
		/// The name of the local host or user-assigned IP interface through which connections are initiated or accepted.
		/// </summary>
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DefaultValue("")]
		[Category("GoogleDrive")]
		[Description("The name of the local host or user-assigned IP interface through which connections are initiated or accepted.")]
		public String LocalHost { 
		  get { 
		    try {
		      return obj.jf();
		    }
		    catch (ApiException e) {
		      throw new CloudStorageException(e, "GoogleDrive");
		    }
		  } 
		  set { 
		    try {
		      obj.hw(value); 
		    }
		    catch (ApiException e) {
		      throw new CloudStorageException(e, "GoogleDrive");
		    }
		  } 
		}

		/// <summary>
		/// A marker indicating what page of changes to return in the future.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DefaultValue("")]
		[Category("GoogleDrive")]
		[Description("A marker indicating what page of changes to return in the future.")]
		public String NextChangeMarker { 
		  get { 
		    try {
		      return obj.nextChangeMarker;
		    }
		    catch (ApiException e) {
		      throw new CloudStorageException(e, "GoogleDrive");
		    }
		  } 
		  set { 
		    try {
		      obj.nextChangeMarker = value ?? ""; 
		    }
		    catch (ApiException e) {
		      throw new CloudStorageException(e, "GoogleDrive");
		    }
		  } 
		}

		/// <summary>
		/// The OAuth settings.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[ReadOnly(true)]
		[Category("GoogleDrive")]
		[Description("The OAuth settings.")]
		public OAuthSettings OAuth { 
		  get { 
		    try {
					OAuthData aux;
					aux = obj.ejl.E();
					// Read-only here. Each read wraps the current OAuth data in a new
					// OAuthSettings, or returns null when there is none.
					return (aux == null) ? null : new OAuthSettings(aux);
		    }
		    catch (ApiException e) {
		      throw new CloudStorageException(e, "GoogleDrive");
		    }
		  } 
		}

		/// <summary>
		/// Keeps OAuth out of designer output, just as ShouldSerializeAccount does for Account.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeOAuth() { return false; }

		/// <summary>
		/// Other headers as determined by the user (optional).
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DefaultValue("")]
		[Category("GoogleDrive")]
		[Description("Other headers as determined by the user (optional).")]
		public String OtherHeaders { 
		  get { 
		    try {
		      return obj.otherHeaderLines;
		    }
		    catch (ApiException e) {
		      throw new CloudStorageException(e, "GoogleDrive");
		    }
		  } 
		  set { 
		    try {
		      obj.otherHeaderLines = value ?? ""; 
		    }
		    catch (ApiException e) {
		      throw new CloudStorageException(e, "GoogleDrive");
		    }
		  } 
		}

		/// <summary>
		/// Determines if local files are overwritten.
		/// </summary>
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[DefaultValue(false)]
		[Category("GoogleDrive")]
		[Description("Determines if local files are overwritten.")]
		public bool Overwrite { 
		  get { 
		    try {
		      return ((ComponentSettings)(obj)).T();
		    }
		    catch (ApiException e) {
		      throw new CloudStorageException(e, "GoogleDrive");
		    }
		  } 
		  set { 
		    try {
		      ((ComponentSettings)(obj)).q(value); 
		    }
		    catch (ApiException e) {
		      throw new CloudStorageException(e, "GoogleDrive");
		    }
		  } 
		}

		/// <summary>
		/// This property includes a collection of headers returned from the last request.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Category("GoogleDrive")]
		[Description("This property includes a collection of headers returned from the last request.")]
		public HeaderList ParsedHeaders { 
		  get { 
		    try {
		      return new HeaderList(obj.xT(), true);
		    }
		    catch (ApiException e) {
		      throw new CloudStorageException(e, "GoogleDrive");
		    }
		  } 
		}

		/// <summary>
		/// A marker when permissions are paged.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DefaultValue("")]
		[Category("GoogleDrive")]
		[Description("A marker when permissions are paged.")]
		public String PermissionMarker { 
		  get { 
		    try {
		      return obj.permissionMarker;
		    }
		    catch (ApiException e) {
		      throw new CloudStorageException(e, "GoogleDrive");
		    }
		  } 
		  set { 
		    try {
		      obj.permissionMarker = value ?? ""; 
		    }
		    catch (ApiException e) {
		      throw new CloudStorageException(e, "GoogleDrive");
		    }
		  } 
		}

		/// <summary>
		/// A collection of permissions.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Category("GoogleDrive")]
		[Description("A collection of permissions.")]
		public GDrivePermissionList Permissions { 
		  get { 
		    try {
		      // Passing false as the second argument is the one difference from the other
		      // collection wrappers in this region.
		      return new GDrivePermissionList(obj.permissions, false);
		    }
		    catch (ApiException e) {
		      throw new CloudStorageException(e, "GoogleDrive");
		    }
		  } 
		}

		/// <summary>
		/// A set of properties related to proxy access.
		/// </summary>
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Category("GoogleDrive")]
		[Description("A set of properties related to proxy access.")]
		public Proxy Proxy { 
		  get { 
		    try {
					NativeProxySettings aux;
					aux = obj.mG();
					// Same wrapping as Firewall: a new Proxy wrapper on each read, or null when
					// the underlying settings are null.
					return (aux == null) ? null : new Proxy(aux);
		    }
		    catch (ApiException e) {
		      throw new CloudStorageException(e, "GoogleDrive");
		    }
		  } 
		  set { 
		    try {
		      // Stores only the object returned by Unwrap, or null when value is null.
		      obj.Js((value == null) ? null : value.Unwrap()); 
		    }
		    catch (ApiException e) {
		      throw new CloudStorageException(e, "GoogleDrive");
		    }
		  } 
		}

		/// <summary>
		/// Like ShouldSerializeFirewall, this reads the Proxy getter and can throw. Proxy is
		/// serialized only when that getter returns non-null.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeProxy() { return Proxy == null ? false : true; }
		#endregion

	}
}
