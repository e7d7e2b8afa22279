/*
 * Exposes Azure Blob operations as a designer-friendly component. Each public event keeps its
 * handler list in a delegate field and updates it without a lock. Each Fire method builds the
 * event arguments and stamps them with the charset read from obj.k(). It then calls the handlers
 * directly, or marshals them through InvokeEvent when InvokeThrough holds a SynchronizationContext
 * other than the caller's current one. A handler exception is wrapped in an ApiException, sent to
 * the jpj error handlers and then passed to obj.B. Properties forward to obj and convert any
 * ApiException into a CloudStorageException tagged "AzureBlob".
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Security.Policy;
using System.Threading;
using System.Drawing.Design;
using System.Windows.Forms;
namespace nsoftware.@async.CloudStorage {
	/// <summary>
	/// The AzureBlob component wraps the Azure Blob API with a clean programmatic interface.
	/// </summary>
	public partial class AzureBlob : System.ComponentModel.Component, global::CloudStorage.IComponentHost, global::CloudStorage.IEventSource, global::CloudStorage.IStorageClient {

		#region Events

		/// <summary>
		/// Fires once for each metadata item returned when listing metadata.
		/// </summary>
		[Description("Fires once for each metadata item returned when listing metadata.")]
		public event EventHandler<AzureBlobMetadataListEventArgs> OnMetadataList {
			// Lock-free subscribe: read the current handler list, build a combined one, and store
			// it only if the field still holds what was read. If another thread changed jpn in
			// between, the loop retries with the fresh value, so concurrent subscriptions are not
			// lost.
			add {
				EventHandler<AzureBlobMetadataListEventArgs> oldvalue;
				EventHandler<AzureBlobMetadataListEventArgs> newvalue;
				do {
					oldvalue = this.jpn;
					// Delegate.Combine returns a new invocation list and leaves oldvalue
					// unchanged. When oldvalue is null, the result is just value.
					newvalue = (EventHandler<AzureBlobMetadataListEventArgs>)Delegate.Combine(oldvalue, value);
				}
				while (Interlocked.CompareExchange<EventHandler<AzureBlobMetadataListEventArgs>>(ref this.jpn, newvalue, oldvalue) != oldvalue);
			}
			// Unsubscribe uses the same compare-and-swap retry as add. Removing a handler that was
			// never added leaves the list unchanged, so the exchange still succeeds and the loop
			// ends.
			remove {
				EventHandler<AzureBlobMetadataListEventArgs> oldvalue;
				EventHandler<AzureBlobMetadataListEventArgs> newvalue;
				do {
					oldvalue = this.jpn;
					// If the same handler was added more than once, Delegate.Remove takes out only
					// its last occurrence, so one remove undoes one add.
					newvalue = (EventHandler<AzureBlobMetadataListEventArgs>)Delegate.Remove(oldvalue, value);
				}
				while (Interlocked.CompareExchange<EventHandler<AzureBlobMetadataListEventArgs>>(ref this.jpn, newvalue, oldvalue) != oldvalue);
			}
		}
		
		/// <summary>
		/// This event is fired for each metadata item returned when listing metadata.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireMetadataList(string container, string blob, string snapshot, string name, string value) {
			// When nobody is subscribed, no event arguments are built and nothing is dispatched.
			if (this.jpn != null) {
				AzureBlobMetadataListEventArgs e = new AzureBlobMetadataListEventArgs();
				// Every event args object carries the component's current charset value, taken
				// from obj.k() when the event fires.
				e.Charset = ((global::CloudStorage.ComponentCore)this.obj).k();
				e._Container = container;
				e._Blob = blob;
				e._Snapshot = snapshot;
				e._Name = name;
				e._Value = value;
				try {
					// Handlers are marshalled only when a context is set and differs from
					// SynchronizationContext.Current. If the caller already runs in that context,
					// handlers are called inline rather than posted back to the same context and
					// then waited on. The non-short-circuit & evaluates both sides, which is
					// harmless here because comparing a null invoker does not throw.
					if (this.invoker != null & !(this.invoker == SynchronizationContext.Current)) InvokeEvent(this.jpn, e);
					else this.jpn(this, e);
				} catch (Exception _ex) {
				// A handler failure is wrapped with code -1 and a message naming the event. It
				// goes first to the Error handlers through ReportEventError, then to obj.B, so the
				// exception does not escape to the code that fired the event.
				global::CloudStorage.ApiException _cex = new global::CloudStorage.ApiException(_ex, -1, "An unhandled error occurred in the MetadataList event handler: " + _ex.Message);
				ReportEventError(_cex);
				obj.B(_cex);
				}
			}
		}
		
		/// <summary>
		/// Fires once for each common prefix returned when listing blobs.
		/// </summary>
		[Description("Fires once for each common prefix returned when listing blobs.")]
		public event EventHandler<AzureBlobPrefixListEventArgs> OnPrefixList {
			add {
				EventHandler<AzureBlobPrefixListEventArgs> oldvalue;
				EventHandler<AzureBlobPrefixListEventArgs> newvalue;
				do {
					oldvalue = this.jpo;
					newvalue = (EventHandler<AzureBlobPrefixListEventArgs>)Delegate.Combine(oldvalue, value);
				}
				while (Interlocked.CompareExchange<EventHandler<AzureBlobPrefixListEventArgs>>(ref this.jpo, newvalue, oldvalue) != oldvalue);
			}
			remove {
				EventHandler<AzureBlobPrefixListEventArgs> oldvalue;
				EventHandler<AzureBlobPrefixListEventArgs> newvalue;
				do {
					oldvalue = this.jpo;
					newvalue = (EventHandler<AzureBlobPrefixListEventArgs>)Delegate.Remove(oldvalue, value);
				}
				while (Interlocked.CompareExchange<EventHandler<AzureBlobPrefixListEventArgs>>(ref this.jpo, newvalue, oldvalue) != oldvalue);
			}
		}
		
		/// <summary>
		/// This event is fired for each common prefix returned when listing blobs.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FirePrefixList(string prefix) {
			// Same dispatch pattern as FireMetadataList, using the jpo handler list. A listing
			// with no common prefixes never calls this method.
			if (this.jpo != null) {
				AzureBlobPrefixListEventArgs e = new AzureBlobPrefixListEventArgs();
				e.Charset = ((global::CloudStorage.ComponentCore)this.obj).k();
				e._Prefix = prefix;
				try {
					// Inline call versus marshalled call follows the same InvokeThrough rule as
					// the other Fire methods.
					if (this.invoker != null & !(this.invoker == SynchronizationContext.Current)) InvokeEvent(this.jpo, e);
					else this.jpo(this, e);
				} catch (Exception _ex) {
				// Errors are reported with code -1 and a message prefix naming PrefixList.
				global::CloudStorage.ApiException _cex = new global::CloudStorage.ApiException(_ex, -1, "An unhandled error occurred in the PrefixList event handler: " + _ex.Message);
				ReportEventError(_cex);
				obj.B(_cex);
				}
			}
		}
		
		/// <summary>
		/// Fires during an upload or download to indicate transfer progress.
		/// </summary>
		[Description("Fires during an upload or download to indicate transfer progress.")]
		public event EventHandler<AzureBlobProgressEventArgs> OnProgress {
			add {
				EventHandler<AzureBlobProgressEventArgs> oldvalue;
				EventHandler<AzureBlobProgressEventArgs> newvalue;
				do {
					oldvalue = this.jpp;
					newvalue = (EventHandler<AzureBlobProgressEventArgs>)Delegate.Combine(oldvalue, value);
				}
				while (Interlocked.CompareExchange<EventHandler<AzureBlobProgressEventArgs>>(ref this.jpp, newvalue, oldvalue) != oldvalue);
			}
			remove {
				EventHandler<AzureBlobProgressEventArgs> oldvalue;
				EventHandler<AzureBlobProgressEventArgs> newvalue;
				do {
					oldvalue = this.jpp;
					newvalue = (EventHandler<AzureBlobProgressEventArgs>)Delegate.Remove(oldvalue, value);
				}
				while (Interlocked.CompareExchange<EventHandler<AzureBlobProgressEventArgs>>(ref this.jpp, newvalue, oldvalue) != oldvalue);
			}
		}
		
		/// <summary>
		/// This event is fired during an upload or download to indicate transfer progress.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireProgress(int direction, long bytesTransferred, long totalBytes, int percentDone) {
			// The caller supplies percentDone already computed. This method copies it unchanged,
			// without deriving it from bytesTransferred and totalBytes.
			if (this.jpp != null) {
				AzureBlobProgressEventArgs e = new AzureBlobProgressEventArgs();
				e.Charset = ((global::CloudStorage.ComponentCore)this.obj).k();
				e._Direction = direction;
				e._BytesTransferred = bytesTransferred;
				e._TotalBytes = totalBytes;
				e._PercentDone = percentDone;
				try {
					// Progress handlers may be marshalled to the InvokeThrough context. In that
					// case the transfer thread waits in InvokeEvent until they finish.
					if (this.invoker != null & !(this.invoker == SynchronizationContext.Current)) InvokeEvent(this.jpp, e);
					else this.jpp(this, e);
				} catch (Exception _ex) {
				// Errors are reported with code -1 and a message prefix naming Progress.
				global::CloudStorage.ApiException _cex = new global::CloudStorage.ApiException(_ex, -1, "An unhandled error occurred in the Progress event handler: " + _ex.Message);
				ReportEventError(_cex);
				obj.B(_cex);
				}
			}
		}
		
		/// <summary>
		/// Fired after the server presents its certificate to the client.
		/// </summary>
		[Description("Fired after the server presents its certificate to the client.")]
		public event EventHandler<AzureBlobSSLServerAuthenticationEventArgs> OnSSLServerAuthentication {
			add {
				EventHandler<AzureBlobSSLServerAuthenticationEventArgs> oldvalue;
				EventHandler<AzureBlobSSLServerAuthenticationEventArgs> newvalue;
				do {
					oldvalue = this.jpq;
					newvalue = (EventHandler<AzureBlobSSLServerAuthenticationEventArgs>)Delegate.Combine(oldvalue, value);
				}
				while (Interlocked.CompareExchange<EventHandler<AzureBlobSSLServerAuthenticationEventArgs>>(ref this.jpq, newvalue, oldvalue) != oldvalue);
			}
			remove {
				EventHandler<AzureBlobSSLServerAuthenticationEventArgs> oldvalue;
				EventHandler<AzureBlobSSLServerAuthenticationEventArgs> newvalue;
				do {
					oldvalue = this.jpq;
					newvalue = (EventHandler<AzureBlobSSLServerAuthenticationEventArgs>)Delegate.Remove(oldvalue, value);
				}
				while (Interlocked.CompareExchange<EventHandler<AzureBlobSSLServerAuthenticationEventArgs>>(ref this.jpq, newvalue, oldvalue) != oldvalue);
			}
		}
		
		/// <summary>
		/// This event is fired after the server presents its certificate to the client.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
			// accept is an in/out flag passed as a one-element array. If no handler is subscribed,
			// accept[0] keeps whatever the caller put there.
			if (this.jpq != null) {
				AzureBlobSSLServerAuthenticationEventArgs e = new AzureBlobSSLServerAuthenticationEventArgs();
				e.Charset = ((global::CloudStorage.ComponentCore)this.obj).k();
				e._CertEncodedB = certEncoded;
				e._CertSubject = certSubject;
				e._CertIssuer = certIssuer;
				e._Status = status;
				// Handlers start from the caller's current decision. For example, accept[0] false
				// plus a handler that sets Accept to true gives true after the call. accept must
				// have at least one element, or this line throws IndexOutOfRangeException.
				e._Accept = accept[0];
				try {
					if (this.invoker != null & !(this.invoker == SynchronizationContext.Current)) InvokeEvent(this.jpq, e);
					else this.jpq(this, e);
				} catch (Exception _ex) {
				global::CloudStorage.ApiException _cex = new global::CloudStorage.ApiException(_ex, -1, "An unhandled error occurred in the SSLServerAuthentication event handler: " + _ex.Message);
				ReportEventError(_cex);
				obj.B(_cex);
				}
				// The decision is copied back after the try/catch, so it is written back even when
				// a handler threw. A value set before the exception still takes effect.
				accept[0] = e._Accept;
			}
		}
		
		/// <summary>
		/// Fired when secure connection progress messages are available.
		/// </summary>
		[Description("Fired when secure connection progress messages are available.")]
		public event EventHandler<AzureBlobSSLStatusEventArgs> OnSSLStatus {
			add {
				EventHandler<AzureBlobSSLStatusEventArgs> oldvalue;
				EventHandler<AzureBlobSSLStatusEventArgs> newvalue;
				do {
					oldvalue = this.jpr;
					newvalue = (EventHandler<AzureBlobSSLStatusEventArgs>)Delegate.Combine(oldvalue, value);
				}
				while (Interlocked.CompareExchange<EventHandler<AzureBlobSSLStatusEventArgs>>(ref this.jpr, newvalue, oldvalue) != oldvalue);
			}
			remove {
				EventHandler<AzureBlobSSLStatusEventArgs> oldvalue;
				EventHandler<AzureBlobSSLStatusEventArgs> newvalue;
				do {
					oldvalue = this.jpr;
					newvalue = (EventHandler<AzureBlobSSLStatusEventArgs>)Delegate.Remove(oldvalue, value);
				}
				while (Interlocked.CompareExchange<EventHandler<AzureBlobSSLStatusEventArgs>>(ref this.jpr, newvalue, oldvalue) != oldvalue);
			}
		}
		
		/// <summary>
		/// This event is fired when secure connection progress messages are available.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLStatus(string message) {
			// Same dispatch pattern, using the jpr handler list, with a single message string.
			if (this.jpr != null) {
				AzureBlobSSLStatusEventArgs e = new AzureBlobSSLStatusEventArgs();
				e.Charset = ((global::CloudStorage.ComponentCore)this.obj).k();
				e._Message = message;
				try {
					if (this.invoker != null & !(this.invoker == SynchronizationContext.Current)) InvokeEvent(this.jpr, e);
					else this.jpr(this, e);
				} catch (Exception _ex) {
				// Errors are reported with code -1 and a message prefix naming SSLStatus.
				global::CloudStorage.ApiException _cex = new global::CloudStorage.ApiException(_ex, -1, "An unhandled error occurred in the SSLStatus event handler: " + _ex.Message);
				ReportEventError(_cex);
				obj.B(_cex);
				}
			}
		}
		
		/// <summary>
		/// This event fires when a document starts transferring (after the headers).
		/// </summary>
		[Description("This event fires when a document starts transferring (after the headers).")]
		public event EventHandler<AzureBlobStartTransferEventArgs> OnStartTransfer {
			add {
				EventHandler<AzureBlobStartTransferEventArgs> oldvalue;
				EventHandler<AzureBlobStartTransferEventArgs> newvalue;
				do {
					oldvalue = this.jps;
					newvalue = (EventHandler<AzureBlobStartTransferEventArgs>)Delegate.Combine(oldvalue, value);
				}
				while (Interlocked.CompareExchange<EventHandler<AzureBlobStartTransferEventArgs>>(ref this.jps, newvalue, oldvalue) != oldvalue);
			}
			remove {
				EventHandler<AzureBlobStartTransferEventArgs> oldvalue;
				EventHandler<AzureBlobStartTransferEventArgs> newvalue;
				do {
					oldvalue = this.jps;
					newvalue = (EventHandler<AzureBlobStartTransferEventArgs>)Delegate.Remove(oldvalue, value);
				}
				while (Interlocked.CompareExchange<EventHandler<AzureBlobStartTransferEventArgs>>(ref this.jps, newvalue, oldvalue) != oldvalue);
			}
		}
		
		/// <summary>
		/// This event is fired when the body of a document starts transferring.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireStartTransfer(int direction) {
			// Fires with only the transfer direction. The same direction value also appears in the
			// Progress and Transfer arguments.
			if (this.jps != null) {
				AzureBlobStartTransferEventArgs e = new AzureBlobStartTransferEventArgs();
				e.Charset = ((global::CloudStorage.ComponentCore)this.obj).k();
				e._Direction = direction;
				try {
					if (this.invoker != null & !(this.invoker == SynchronizationContext.Current)) InvokeEvent(this.jps, e);
					else this.jps(this, e);
				} catch (Exception _ex) {
				// Errors are reported with code -1 and a message prefix naming StartTransfer.
				global::CloudStorage.ApiException _cex = new global::CloudStorage.ApiException(_ex, -1, "An unhandled error occurred in the StartTransfer event handler: " + _ex.Message);
				ReportEventError(_cex);
				obj.B(_cex);
				}
			}
		}
		
		/// <summary>
		/// Fired while a document transfers (delivers document).
		/// </summary>
		[Description("Fired while a document transfers (delivers document).")]
		public event EventHandler<AzureBlobTransferEventArgs> OnTransfer {
			add {
				EventHandler<AzureBlobTransferEventArgs> oldvalue;
				EventHandler<AzureBlobTransferEventArgs> newvalue;
				do {
					oldvalue = this.jpt;
					newvalue = (EventHandler<AzureBlobTransferEventArgs>)Delegate.Combine(oldvalue, value);
				}
				while (Interlocked.CompareExchange<EventHandler<AzureBlobTransferEventArgs>>(ref this.jpt, newvalue, oldvalue) != oldvalue);
			}
			remove {
				EventHandler<AzureBlobTransferEventArgs> oldvalue;
				EventHandler<AzureBlobTransferEventArgs> newvalue;
				do {
					oldvalue = this.jpt;
					newvalue = (EventHandler<AzureBlobTransferEventArgs>)Delegate.Remove(oldvalue, value);
				}
				while (Interlocked.CompareExchange<EventHandler<AzureBlobTransferEventArgs>>(ref this.jpt, newvalue, oldvalue) != oldvalue);
			}
		}
		
		/// <summary>
		/// This event is fired while a document transfers (delivers document).
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text) {
			// The text byte array is stored by reference in the event args, not cloned. Handlers
			// see the same buffer the caller passed in.
			if (this.jpt != null) {
				AzureBlobTransferEventArgs e = new AzureBlobTransferEventArgs();
				e.Charset = ((global::CloudStorage.ComponentCore)this.obj).k();
				e._Direction = direction;
				e._BytesTransferred = bytesTransferred;
				e._PercentDone = percentDone;
				e._TextB = text;
				try {
					// When marshalled, the firing thread blocks until the handlers for this chunk
					// have finished on the target context.
					if (this.invoker != null & !(this.invoker == SynchronizationContext.Current)) InvokeEvent(this.jpt, e);
					else this.jpt(this, e);
				} catch (Exception _ex) {
				// Errors are reported with code -1 and a message prefix naming Transfer.
				global::CloudStorage.ApiException _cex = new global::CloudStorage.ApiException(_ex, -1, "An unhandled error occurred in the Transfer event handler: " + _ex.Message);
				ReportEventError(_cex);
				obj.B(_cex);
				}
			}
		}
		
		/// <summary>
		/// Turns a wrapped handler exception into an Error event, taking the code from ce.c() and
		/// the text from ce.J(). The jpj handlers are called directly on the current thread, not
		/// through InvokeEvent, and not inside a try. An exception thrown here therefore leaves the
		/// Fire method's catch block before obj.B runs.
		/// </summary>
		private void ReportEventError(global::CloudStorage.ApiException ce) {
			if (this.jpj != null) {
				AzureBlobErrorEventArgs e = new AzureBlobErrorEventArgs();
				e._ErrorCode = ce.c();
				e._Description = ce.J();
				this.jpj(this, e);
			}
		}
		
		#endregion
		
		/// <summary>
		/// The getter and setter just read and write invoker. Null means every event runs on
		/// whatever thread fires it. Any other context makes Fire methods marshal handlers to it
		/// unless they already run in that context.
		/// </summary>
		[Browsable(true)]
		[DefaultValue(null)]
		[Description("If set to a valid Control, all event calls are synchronized through it.")]
		public System.Threading.SynchronizationContext InvokeThrough {
			get {return this.invoker;}
			set {this.invoker = value;}
		}

		
		/// <summary>
		/// Runs a handler list on the invoker context and waits for it to finish, making an
		/// asynchronous Post behave synchronously. Holding syncObj for the whole call means only
		/// one marshalled event per component is in flight at a time.
		/// </summary>
		private void InvokeEvent(Delegate onEventDelegate, object onEventArgs) {
			lock(syncObj){
				// finished and handlerError are captured by the posted anonymous method. This is
				// how the callback on the other context reports back to this waiting thread.
				bool finished = false;
				Exception handlerError = null;
				invoker.Post(delegate(object state){
					try {
						// DynamicInvoke calls every handler in the list with this component as
						// sender and the prepared args.
						onEventDelegate.DynamicInvoke(new Object[] {this, onEventArgs});
					} catch (Exception ex) {
						// DynamicInvoke wraps handler exceptions in TargetInvocationException. The
						// inner exception is kept so the Fire method's catch sees the handler's
						// own error and message.
						handlerError = (ex is System.Reflection.TargetInvocationException && ex.InnerException != null) ? ex.InnerException : ex;
					} finally {
						// finished is set in finally, so the waiting loop ends whether the handler
						// returned or threw.
						finished = true;
					}
				}, null);
				// Polls until the posted callback has run, calling ThreadWaiter.K with syncObj and
				// 10 between checks. If the target context never processes the posted callback,
				// this loop does not end.
				while(!finished) {global::CloudStorage.ThreadWaiter.K(syncObj, 10);}
				// A handler's exception is rethrown here, where the Fire method's catch reports it.
				if (handlerError != null) throw handlerError;
			}
		}
		
		[Description("Gets or sets an object that can be used to synchronize access to this component.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public object SyncRoot {
			// The synchronization object is held by obj. Reads go through obj.p() and writes
			// through obj.X.
			get {return ((global::CloudStorage.ComponentCore)this.obj).p();}
			set {this.obj.X(value);}
		}
		
		#region Properties
		
		/// <summary>
		/// Kept out of the property grid and out of designer-generated code.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Category("AzureBlob")]
		[DefaultValue("")]
		[Description("The Azure access key to use for authentication.")]
		[Browsable(false)]
		public string AccessKey {
			// Only ApiException is converted to CloudStorageException. Any other exception type
			// from obj passes through unchanged, and the same rule holds for every property below.
			get {
				try {
					return obj.GetAccountKey();
				}
				catch (global::CloudStorage.ApiException ex) {
					throw new CloudStorageException(ex, "AzureBlob");
				}
			}
			set {
				try {
					obj.SetAccountKey(value);
				}
				catch (global::CloudStorage.ApiException ex) {
					throw new CloudStorageException(ex, "AzureBlob");
				}
			}
		}
		
		[Browsable(false)]
		[Category("AzureBlob")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Description("A collection of access policies.")]
		public AzureAccessPolicyList AccessPolicies {
			get {
				try {
					// Each read builds a new AzureAccessPolicyList over obj.accessPolicies with
					// false as the second argument. Holding on to one instance or reading the
					// property again both wrap the same underlying list.
					return new AzureAccessPolicyList(obj.accessPolicies, false);
				}
				catch (global::CloudStorage.ApiException ex) {
					throw new CloudStorageException(ex, "AzureBlob");
				}
			}
		}
		
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Category("AzureBlob")]
		[DefaultValue("")]
		[Description("The Azure storage account name.")]
		[Browsable(false)]
		public string Account {
			get {
				try {
					// The account name is read from and written to obj through its getter and
					// setter pair.
					return obj.GetAccountName();
				}
				catch (global::CloudStorage.ApiException ex) {
					throw new CloudStorageException(ex, "AzureBlob");
				}
			}
			set {
				try {
					obj.SetAccountName(value);
				}
				catch (global::CloudStorage.ApiException ex) {
					throw new CloudStorageException(ex, "AzureBlob");
				}
			}
		}
		
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Category("AzureBlob")]
		[DefaultValue("")]
		[Description("The OAuth 2.0 authorization token.")]
		[Browsable(true)]
		public string Authorization {
			get {
				try {
					// Reads come from obj.cwq.r(), while writes go through
					// obj.SetOAuthAuthorization. The value read back is whatever cwq holds after
					// that setter has run.
					return obj.cwq.r();
				}
				catch (global::CloudStorage.ApiException ex) {
					throw new CloudStorageException(ex, "AzureBlob");
				}
			}
			set {
				try {
					obj.SetOAuthAuthorization(value);
				}
				catch (global::CloudStorage.ApiException ex) {
					throw new CloudStorageException(ex, "AzureBlob");
				}
			}
		}
		
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Category("AzureBlob")]
		[Description("The data that was downloaded, or that should be uploaded.")]
		[Browsable(false)]
		public byte[] BlobDataB {
			get {
				try {
					// The getter returns the array from obj.GetBody() without copying it here.
					return obj.GetBody();
				}
				catch (global::CloudStorage.ApiException ex) {
					throw new CloudStorageException(ex, "AzureBlob");
				}
			}
			set {
				try {
					// The setter clones the caller's array, so later changes the caller makes to
					// it do not reach the stored body. Null is passed on as null.
					obj.SetBody((value != null ? (byte[])value.Clone() : null));
				}
				catch (global::CloudStorage.ApiException ex) {
					throw new CloudStorageException(ex, "AzureBlob");
				}
			}
		}
		
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Category("AzureBlob")]
		[Description("The data that was downloaded, or that should be uploaded.")]
		[DefaultValue("")]
		[Browsable(false)]
		public string BlobData {
			get {
				try {
					// The text view of the same body that BlobDataB exposes, decoded with
					// TextCodec.T using the charset from obj.k(). Setting either property replaces
					// the body that both return.
					return global::CloudStorage.TextCodec.T(obj.GetBody(), ((global::CloudStorage.ComponentCore)obj).k());
				}
				catch (global::CloudStorage.ApiException ex) {
					throw new CloudStorageException(ex, "AzureBlob");
				}
			}
			set {
				try {
					// The string is encoded to bytes with TextCodec.M under the current charset.
					// Changing the charset afterwards affects later reads, not the bytes already
					// stored.
					obj.SetBody(global::CloudStorage.TextCodec.M(value, ((global::CloudStorage.ComponentCore)obj).k()));
				}
				catch (global::CloudStorage.ApiException ex) {
					throw new CloudStorageException(ex, "AzureBlob");
				}
			}
		}

		/// <summary>
		/// Sets the body from part of an array. The array, offset and length go to
		/// ByteSegmentFactory.c, and its result becomes the body. Unlike the BlobDataB setter, this
		/// method does not call Clone itself.
		/// </summary>
		public void SetBlobData(byte[] value, int offset, int length) {
			try {
				obj.SetBody(global::CloudStorage.ByteSegmentFactory.c(value, offset, length));
			}
			catch (global::CloudStorage.ApiException ex) {
				throw new CloudStorageException(ex, "AzureBlob");
			}
		}

		
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Category("AzureBlob")]
		[DefaultValue("")]
		[Description("The delimiter string to use when listing blobs.")]
		[Browsable(false)]
		public string BlobDelimiter {
			get {
				try {
					// The delimiter lives in obj.blobDelimiter. It is read with x() and written
					// with E().
					return obj.blobDelimiter.x();
				}
				catch (global::CloudStorage.ApiException ex) {
					throw new CloudStorageException(ex, "AzureBlob");
				}
			}
			set {
				try {
					obj.blobDelimiter.E(value);
				}
				catch (global::CloudStorage.ApiException ex) {
					throw new CloudStorageException(ex, "AzureBlob");
				}
			}
		}
		
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Category("AzureBlob")]
		[Description("A marker indicating what page of blobs to return next.")]
		[DefaultValue("")]
		[Browsable(false)]
		public string BlobMarker {
			get {
				try {
					// The blob paging marker goes through obj.GetMarker and SetMarker. It is kept
					// apart from ContainerMarker, which uses obj.containerMarker.
					return obj.GetMarker();
				}
				catch (global::CloudStorage.ApiException ex) {
					throw new CloudStorageException(ex, "AzureBlob");
				}
			}
			set {
				try {
					obj.SetMarker(value);
				}
				catch (global::CloudStorage.ApiException ex) {
					throw new CloudStorageException(ex, "AzureBlob");
				}
			}
		}
		
		[Browsable(false)]
		[Category("AzureBlob")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Description("A collection of blobs.")]
		public AzureBlobBlobList Blobs {
			get {
				try {
					// Each read wraps obj.GetBlobItems() in a new AzureBlobBlobList, passing
					// false.
					return new AzureBlobBlobList(obj.GetBlobItems(), false);
				}
				catch (global::CloudStorage.ApiException ex) {
					throw new CloudStorageException(ex, "AzureBlob");
				}
			}
		}
		
		[Browsable(false)]
		[Category("AzureBlob")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Description("A collection of blocks.")]
		public AzureBlobBlockList Blocks {
			get {
				try {
					// Each read wraps obj.GetBlockList() in a new AzureBlobBlockList, passing
					// false.
					return new AzureBlobBlockList(obj.GetBlockList(), false);
				}
				catch (global::CloudStorage.ApiException ex) {
					throw new CloudStorageException(ex, "AzureBlob");
				}
			}
		}
		
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Category("AzureBlob")]
		[DefaultValue("")]
		[Description("Selects a container.")]
		[Browsable(false)]
		public string Container {
			get {
				try {
					// The selected container name is read from and written to obj through
					// GetContainerName and SetContainerName.
					return obj.GetContainerName();
				}
				catch (global::CloudStorage.ApiException ex) {
					throw new CloudStorageException(ex, "AzureBlob");
				}
			}
			set {
				try {
					obj.SetContainerName(value);
				}
				catch (global::CloudStorage.ApiException ex) {
					throw new CloudStorageException(ex, "AzureBlob");
				}
			}
		}
		
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Category("AzureBlob")]
		[DefaultValue("")]
		[Description("A marker indicating what page of containers to return next.")]
		[Browsable(false)]
		public string ContainerMarker {
			get {
				try {
					// Uses the same x()/E() accessor pair as BlobDelimiter, but on
					// obj.containerMarker.
					return obj.containerMarker.x();
				}
				catch (global::CloudStorage.ApiException ex) {
					throw new CloudStorageException(ex, "AzureBlob");
				}
			}
			set {
				try {
					obj.containerMarker.E(value);
				}
				catch (global::CloudStorage.ApiException ex) {
					throw new CloudStorageException(ex, "AzureBlob");
				}
			}
		}
		
		[Browsable(false)]
		[Category("AzureBlob")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Description("A collection of containers.")]
		public AzureBlobContainerList Containers {
			get {
				try {
					// Built from obj.GetMetadata(), and unlike the other list properties it passes
					// true to its wrapper. It is also marked Visible for designer serialization.
					return new AzureBlobContainerList(obj.GetMetadata(), true);
				}
				catch (global::CloudStorage.ApiException ex) {
					throw new CloudStorageException(ex, "AzureBlob");
				}
			}
		}
		
		[Category("AzureBlob")]
		[DefaultValue(AzureBlobEncryptionAlgorithms.eaAES)]
		[Description("The encryption algorithm.")]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public AzureBlobEncryptionAlgorithms EncryptionAlgorithm {
			get {
				try {
					// obj stores the algorithm as an int, and it is cast to the enum on read. A C#
					// enum cast accepts any int, so an unnamed value comes back without an error.
					return (AzureBlobEncryptionAlgorithms)((global::CloudStorage.ComponentSettings)obj).p();
				}
				catch (global::CloudStorage.ApiException ex) {
					throw new CloudStorageException(ex, "AzureBlob");
				}
			}
			set {
				try {
					// The enum is passed to obj.F as its underlying int. The default shown to the
					// designer is eaAES.
					obj.F((int)value);
				}
				catch (global::CloudStorage.ApiException ex) {
					throw new CloudStorageException(ex, "AzureBlob");
				}
			}
		}
		
		[Category("AzureBlob")]
		[DefaultValue("")]
		[Description("The encryption password.")]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string EncryptionPassword {
			get {
				try {
					// The password is read through ComponentSettings.S() and written through
					// obj.I. It is hidden from the property grid and from generated designer code.
					return ((global::CloudStorage.ComponentSettings)obj).S();
				}
				catch (global::CloudStorage.ApiException ex) {
					throw new CloudStorageException(ex, "AzureBlob");
				}
			}
			set {
				try {
					obj.I(value);
				}
				catch (global::CloudStorage.ApiException ex) {
					throw new CloudStorageException(ex, "AzureBlob");
				}
			}
		}
		
		[Category("AzureBlob")]
		[Description("A set of properties related to firewall access.")]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public Firewall Firewall {
			get {
				try {
					Firewall retVal__ = null;
					// Each read wraps the FirewallSettings from obj.wy() in a new Firewall object,
					// so edits made to the returned object act on the settings it wraps. A null
					// setting comes back as null.
					global::CloudStorage.FirewallSettings __val__ = obj.wy();
					retVal__ = ((__val__ == null) ? null : new Firewall(__val__));
					return retVal__;
				}
				catch (global::CloudStorage.ApiException ex) {
					throw new CloudStorageException(ex, "AzureBlob");
				}
			}
			set {
				try {
					// The setter unwraps the Firewall back to its settings object before handing
					// it to obj.JK. Assigning null passes null.
					obj.JK((value == null) ? null : value.Unwrap());
				}
				catch (global::CloudStorage.ApiException ex) {
					throw new CloudStorageException(ex, "AzureBlob");
				}
			}
		}
		
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeFirewall() {
			// The Windows Forms designer calls ShouldSerializeFirewall to decide whether to write
			// the Firewall property. It is written whenever the getter returns a non-null object.
			return this.Firewall != null;
		}
		
		[Category("AzureBlob")]
		[DefaultValue(true)]
		[Description("The current status of the component.")]
		[ReadOnly(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(true)]
		public bool Idle {
			get {
				try {
					// Read-only state taken from obj.mR(). The designer shows it but never writes
					// it back, because of the ReadOnly and Hidden attributes.
					return obj.mR();
				}
				catch (global::CloudStorage.ApiException ex) {
					throw new CloudStorageException(ex, "AzureBlob");
				}
			}
		}
		
		[Category("AzureBlob")]
		[DefaultValue("")]
		[Description("The lease Id to include when making requests.")]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string LeaseId {
			get {
				try {
					// The lease Id is stored in obj through GetLeaseId and SetLeaseId.
					return obj.GetLeaseId();
				}
				catch (global::CloudStorage.ApiException ex) {
					throw new CloudStorageException(ex, "AzureBlob");
				}
			}
			set {
				try {
					obj.SetLeaseId(value);
				}
				catch (global::CloudStorage.ApiException ex) {
					throw new CloudStorageException(ex, "AzureBlob");
				}
			}
		}
		
		[Category("AzureBlob")]
		[DefaultValue("")]
		[Description("The location of the local file.")]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public string LocalFile {
			get {
				try {
					// The getter reads obj.x() directly, while the setter goes through the
					// ComponentSettings cast to r(). Both act on the same obj instance.
					return obj.x();
				}
				catch (global::CloudStorage.ApiException ex) {
					throw new CloudStorageException(ex, "AzureBlob");
				}
			}
			set {
				try {
					((global::CloudStorage.ComponentSettings)obj).r(value);
				}
				catch (global::CloudStorage.ApiException ex) {
					throw new CloudStorageException(ex, "AzureBlob");
				}
			}
		}
		
		#endregion
	}
}
