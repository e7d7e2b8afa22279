/*
 * Exposes a ShareFile storage component whose properties forward to the core object in obj and
 * whose events are raised by the Fire methods. Each accessor passes its value straight to or from
 * obj and rethrows any ApiException as a CloudStorageException tagged "ShareFile". A Fire method
 * builds its arguments only when a handler is attached. It then either calls the handler directly
 * or, when InvokeThrough holds a context other than the current one, passes it to InvokeEvent,
 * which posts it there and blocks until it has run. Handler exceptions are wrapped with code -1,
 * sent through ReportEventError and then passed to obj.B.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using nsoftware.async;
using CloudStorage;

namespace nsoftware.@async.CloudStorage {

	public partial class ShareFile : System.ComponentModel.Component , ICloudStorageComponent, IEventSource, IStorageClient{

		#region Firings

		/// <summary>
		/// Handlers are merged into progressHandler with Delegate.Combine. Removing the last one
		/// leaves the field null, which FireProgress checks so that it builds no arguments.
		/// </summary>
		[Description("Fires during an upload or download to indicate transfer progress.")]
		public event EventHandler<ShareFileProgressEventArgs> OnProgress{
			// MethodImplOptions.Synchronized locks the instance around add and remove, so two
			// threads subscribing at once cannot overwrite each other's Combine or Remove result;
			// every event accessor in this class uses the same pattern.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { progressHandler = (EventHandler<ShareFileProgressEventArgs>) Delegate.Combine(progressHandler, value);}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { progressHandler = (EventHandler<ShareFileProgressEventArgs>) Delegate.Remove(progressHandler, value); }
		}

		/// <summary>
		/// The values are copied into the arguments unchanged: nothing here checks that percentDone
		/// lies in 0..100 or that bytesTransferred stays below totalBytes. A new arguments object
		/// is built for each call.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireProgress(int direction, long bytesTransferred, long totalBytes, int percentDone) {

			if (progressHandler != null) {
				ShareFileProgressEventArgs e = new ShareFileProgressEventArgs();
				// Charset is read from the core at the moment the event fires, so each event
				// carries the value current then, not the value from when the handler was
				// attached.
				e.Charset = ((ComponentCore) obj).k();

				e._Direction = direction;
				e._BytesTransferred = bytesTransferred;
				e._TotalBytes = totalBytes;
				e._PercentDone = percentDone;
				
				try {
					// Marshals only when a context is set and differs from the caller's. When the
					// caller already runs on that context the handler is called directly, because
					// posting to a single-threaded context such as a UI thread and then waiting in
					// InvokeEvent would wait for work that thread could never run.
					if (invoker != null && !object.ReferenceEquals(invoker, System.Threading.SynchronizationContext.Current)) {  
						InvokeEvent(progressHandler, e);
					}
					else {
						// Runs on the firing thread, so the handler completes before FireProgress
						// returns, just as it does in the marshalled path.
						progressHandler(this, e);
					}
				}
				catch (Exception ex2) {
					// Handler exceptions are wrapped here with code -1 and the handler's message
					// appended, including those that InvokeEvent rethrows from the other context.
					// The original exception is kept as the first constructor argument.
					ApiException ce = new ApiException(ex2, -1, "An unhandled error occurred in the Progress event handler: " + ex2.Message);
					// ReportEventError sits outside any try, so if the Error handler itself
					// throws, that exception leaves FireProgress and obj.B is not reached.
					ReportEventError(ce);
					obj.B(ce);
					
				}
			}

		}

		[Description("Fired after the server presents its certificate to the client.")]
		public event EventHandler<ShareFileSSLServerAuthenticationEventArgs> OnSSLServerAuthentication{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { sslServerAuthHandler = (EventHandler<ShareFileSSLServerAuthenticationEventArgs>) Delegate.Combine(sslServerAuthHandler, value);}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { sslServerAuthHandler = (EventHandler<ShareFileSSLServerAuthenticationEventArgs>) Delegate.Remove(sslServerAuthHandler, value); }
		}

		/// <summary>
		/// accept is a one-element in/out array: accept[0] seeds the handler's Accept value and
		/// receives it back afterwards, so it must hold at least one element whenever a handler is
		/// attached.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {

			// With no handler attached the array is never touched, so whatever the caller placed
			// in accept[0] stands as the result.
			if (sslServerAuthHandler != null) {
				ShareFileSSLServerAuthenticationEventArgs e = new ShareFileSSLServerAuthenticationEventArgs();
				e.Charset = ((ComponentCore) obj).k();

				e._CertEncodedB = certEncoded;
				e._CertSubject = certSubject;
				e._CertIssuer = certIssuer;
				e._Status = status;
				e._Accept = accept[0];
				
				try {
					if (invoker != null && !object.ReferenceEquals(invoker, System.Threading.SynchronizationContext.Current)) {  
						InvokeEvent( sslServerAuthHandler, e);
					}
					else {
						sslServerAuthHandler(this, e);
					}
				}
				catch (Exception ex2) {
					ApiException ce = new ApiException(ex2, -1, "An unhandled error occurred in the SSLServerAuthentication event handler: " + ex2.Message);
					ReportEventError(ce);
					obj.B(ce);
					
				}
				// Runs after the catch, so the value is written back even when the handler threw,
				// and whatever Accept held at that point decides the result. In the marshalled
				// path InvokeEvent has already waited, so the value is final.
				accept[0] = e._Accept;
			}

		}

		[Description("Fired when secure connection progress messages are available.")]
		public event EventHandler<ShareFileSSLStatusEventArgs> OnSSLStatus{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { sslStatusHandler = (EventHandler<ShareFileSSLStatusEventArgs>) Delegate.Combine(sslStatusHandler, value);}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { sslStatusHandler = (EventHandler<ShareFileSSLStatusEventArgs>) Delegate.Remove(sslStatusHandler, value); }
		}

		/// <summary>
		/// Carries a single message. With no handler attached the message is dropped rather than
		/// kept for handlers added later.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLStatus(string message) {

			if (sslStatusHandler != null) {
				ShareFileSSLStatusEventArgs e = new ShareFileSSLStatusEventArgs();
				e.Charset = ((ComponentCore) obj).k();

				e._Message = message;
				
				try {
					if (invoker != null && !object.ReferenceEquals(invoker, System.Threading.SynchronizationContext.Current)) {  
						InvokeEvent(sslStatusHandler, e);
					}
					else {
						sslStatusHandler(this, e);
					}
				}
				catch (Exception ex2) {
					ApiException ce = new ApiException(ex2, -1, "An unhandled error occurred in the SSLStatus event handler: " + ex2.Message);
					ReportEventError(ce);
					obj.B(ce);
					
				}
			}

		}

		[Description("This event fires when a document starts transferring (after the headers).")]
		public event EventHandler<ShareFileStartTransferEventArgs> OnStartTransfer{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { startTransferHandler = (EventHandler<ShareFileStartTransferEventArgs>) Delegate.Combine(startTransferHandler, value);}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { startTransferHandler = (EventHandler<ShareFileStartTransferEventArgs>) Delegate.Remove(startTransferHandler, value); }
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireStartTransfer(int direction) {

			if (startTransferHandler != null) {
				ShareFileStartTransferEventArgs e = new ShareFileStartTransferEventArgs();
				e.Charset = ((ComponentCore) obj).k();

				e._Direction = direction;
				
				try {
					if (invoker != null && !object.ReferenceEquals(invoker, System.Threading.SynchronizationContext.Current)) {  
						InvokeEvent(startTransferHandler, e);
					}
					else {
						startTransferHandler(this, e);
					}
				}
				catch (Exception ex2) {
					ApiException ce = new ApiException(ex2, -1, "An unhandled error occurred in the StartTransfer event handler: " + ex2.Message);
					ReportEventError(ce);
					obj.B(ce);
					
				}
			}

		}

		[Description("Fired while a document transfers (delivers document).")]
		public event EventHandler<ShareFileTransferEventArgs> OnTransfer{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { transferHandler = (EventHandler<ShareFileTransferEventArgs>) Delegate.Combine(transferHandler, value);}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { transferHandler = (EventHandler<ShareFileTransferEventArgs>) Delegate.Remove(transferHandler, value); }
		}

		/// <summary>
		/// text is stored as the raw byte array with no conversion here; Charset is set on the same
		/// arguments object.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text) {

			if (transferHandler != null) {
				ShareFileTransferEventArgs e = new ShareFileTransferEventArgs();
				e.Charset = ((ComponentCore) obj).k();

				e._Direction = direction;
				e._BytesTransferred = bytesTransferred;
				e._PercentDone = percentDone;
				e._TextB = text;
				
				try {
					if (invoker != null && !object.ReferenceEquals(invoker, System.Threading.SynchronizationContext.Current)) {  
						InvokeEvent(transferHandler, e);
					}
					else {
						transferHandler(this, e);
					}
				}
				catch (Exception ex2) {
					ApiException ce = new ApiException(ex2, -1, "An unhandled error occurred in the Transfer event handler: " + ex2.Message);
					ReportEventError(ce);
					obj.B(ce);
					
				}
			}

		}

		[Description("This event fires once for each user returned when ListUsers or GetUserInfo is called.")]
		public event EventHandler<ShareFileUserListEventArgs> OnUserList{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { userListHandler = (EventHandler<ShareFileUserListEventArgs>) Delegate.Combine(userListHandler, value);}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { userListHandler = (EventHandler<ShareFileUserListEventArgs>) Delegate.Remove(userListHandler, value); }
		}

		/// <summary>
		/// Each call carries one user's fields; creationDate arrives as a string and is passed on
		/// without parsing.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireUserList(string id, string firstName, string lastName, string company, string email, string creationDate) {

			if (userListHandler != null) {
				ShareFileUserListEventArgs e = new ShareFileUserListEventArgs();
				e.Charset = ((ComponentCore) obj).k();

				e._Id = id;
				e._FirstName = firstName;
				e._LastName = lastName;
				e._Company = company;
				e._Email = email;
				e._CreationDate = creationDate;
				
				try {
					if (invoker != null && !object.ReferenceEquals(invoker, System.Threading.SynchronizationContext.Current)) {  
						InvokeEvent(userListHandler, e);
					}
					else {
						userListHandler(this, e);
					}
				}
				catch (Exception ex2) {
					ApiException ce = new ApiException(ex2, -1, "An unhandled error occurred in the UserList event handler: " + ex2.Message);
					ReportEventError(ce);
					obj.B(ce);
					
				}
			}

		}

		#endregion

		/// <summary>
		/// Raises the Error event directly on the current thread even when InvokeThrough is set,
		/// and only when an Error handler is attached. It sets no Charset and catches nothing, so
		/// an exception from the Error handler propagates to the caller of the Fire method.
		/// </summary>
		private void ReportEventError(ApiException ce) {
			if (errorHandler != null){
				ShareFileErrorEventArgs e = new ShareFileErrorEventArgs();
				e._ErrorCode = ce.c();
				e._Description = ce.J();
				
				errorHandler(this, e); 
			}
		}


		/// <summary>
		/// Null, the default, makes every handler run on the thread that fires the event. Any other
		/// value is compared by reference with SynchronizationContext.Current in each Fire method.
		/// </summary>
		[DefaultValue(null)]
		[Browsable(true)]
		[Description("If set to a valid Control, all event calls are synchronized through it.")]
		public SynchronizationContext InvokeThrough {
			get {
				return this.invoker;
			}			
			set {
				this.invoker = value;
			}
		}
		
		/// <summary>
		/// Posts the handler call to invoker and blocks the firing thread until it has run, so the
		/// Fire method can read back results such as Accept afterwards. DynamicInvoke passes this
		/// component as the sender and the arguments object second, which matches the EventHandler
		/// signature.
		/// </summary>
		private void InvokeEvent(Delegate onEventDelegate, object onEventArgs) {
			lock (this.syncObj)
			{
				bool finished = false;
				Exception handlerError = null;
				// Post is asynchronous, so the handler's outcome comes back through the captured
				// locals finished and handlerError rather than through a return value.
				invoker.Post(delegate(object not_used)
				{
					try {
						onEventDelegate.DynamicInvoke(new object[] { this, onEventArgs });
					}
					catch (Exception ex) {
						// DynamicInvoke wraps a handler's exception in TargetInvocationException;
						// unwrapping it lets the Fire method report the handler's own exception
						// and message.
						handlerError = (ex is System.Reflection.TargetInvocationException && ex.InnerException != null) ? ex.InnerException : ex;
					}
					finally {
						finished = true;
					}
				}, null);
				
				// Polls every 10 ms rather than waiting on a signal. `finished` is set in a
				// finally block, so a handler that throws still ends the wait; the exception is
				// rethrown here, where the Fire method's catch reports it.
				while(!finished) {
					ThreadWaiter.K(this.syncObj, 10);
				}
				// Because this uses throw with an existing exception object, its stack trace
				// restarts at this line on the firing thread.
				if (handlerError != null) throw handlerError;
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("Gets or sets an object that can be used to synchronize access to this component.")]
		public object SyncRoot
		{
			get
			{
				// The getter and setter reach the core through different members, and neither
				// touches syncObj, the object that InvokeEvent locks.
				return ((ComponentCore)this.obj).p();
			}
			set
			{
				this.obj.X(value);
			}
		}

		[DefaultValue("")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Browsable(true)]
		[Category("ShareFile")]
		[Description("Represent a ShareFile domain for the account.")]
		public string AccountSubdomain {
			get {
				try {
					return this.obj.GetAccountSubdomain();
				}
				catch (ApiException ce) {
					// Every accessor in this class follows this pattern: the core's ApiException
					// becomes a CloudStorageException naming ShareFile, with the original passed
					// in first.
					throw new CloudStorageException(ce, "ShareFile");
				}
			}
			set {
				try {
					this.obj.SetAccountSubdomain(value);
				}
				catch (ApiException ce) {
					throw new CloudStorageException(ce, "ShareFile");
				}
			}
		}

		[DefaultValue("")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Browsable(true)]
		[Category("ShareFile")]
		[Description("The OAuth 2.0 authorization token.")]
		public string Authorization {
			get {
				try {
					return this.obj.GetCurrentPath();
				}
				catch (ApiException ce) {
					throw new CloudStorageException(ce, "ShareFile");
				}
			}
			set {
				try {
					this.obj.SetCurrentPath(value);
				}
				catch (ApiException ce) {
					throw new CloudStorageException(ce, "ShareFile");
				}
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[Category("ShareFile")]
		[Description("Used to set the different options when creating a new link.")]
		public ShareFileLink CreateLinkOptions {
			get {
				try {
					LinkOptionsEngine v = this.obj.GetAccount();
					// A null from the core gives null. Otherwise a new ShareFileLink wrapper is
					// built on each read, so two reads return different objects.
					return v == null ? null : new ShareFileLink(v);
				}
				catch (ApiException ce) {
					throw new CloudStorageException(ce, "ShareFile");
				}
			}
			set {
				try {
					// Setting null passes null to the core rather than throwing.
					this.obj.SetAccount(  value == null ? null : value.Unwrap(  )  );
				}
				catch (ApiException ce) {
					throw new CloudStorageException(ce, "ShareFile");
				}
			}
		}

		/// <summary>
		/// The Windows Forms designer calls this to decide whether to write the property. It goes
		/// through the getter, so a core failure here surfaces as a CloudStorageException when the
		/// designer saves.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		bool ShouldSerializeCreateLinkOptions() {
			return this.CreateLinkOptions != null;
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[Category("ShareFile")]
		[Description("Used to set the different options when creating a new permission.")]
		public ShareFilePermission CreatePermissionOptions {
			get {
				try {
					PermissionOptionsEngine v = this.obj.GetUser();
					return v == null ? null : new ShareFilePermission(v);
				}
				catch (ApiException ce) {
					throw new CloudStorageException(ce, "ShareFile");
				}
			}
			set {
				try {
					this.obj.SetUser(  value == null ? null : value.Unwrap(  )  );
				}
				catch (ApiException ce) {
					throw new CloudStorageException(ce, "ShareFile");
				}
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		bool ShouldSerializeCreatePermissionOptions() {
			return this.CreatePermissionOptions != null;
		}

		/// <summary>
		/// The default attribute only tells the designer which value to leave out; it does not set
		/// anything on the core.
		/// </summary>
		[DefaultValue(ShareFileEncryptionAlgorithms.eaAES)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Browsable(true)]
		[Category("ShareFile")]
		[Description("The encryption algorithm.")]
		public ShareFileEncryptionAlgorithms EncryptionAlgorithm {
			get {
				try {
					// The core's int is cast to the enum without a range check, so an undefined
					// number comes back as an unnamed enum value rather than an error.
					return (ShareFileEncryptionAlgorithms) ((ComponentSettings) this.obj).p(  );
				}
				catch (ApiException ce) {
					throw new CloudStorageException(ce, "ShareFile");
				}
			}
			set {
				try {
					this.obj.F(  (int)value  );
				}
				catch (ApiException ce) {
					throw new CloudStorageException(ce, "ShareFile");
				}
			}
		}

		[DefaultValue("")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[Category("ShareFile")]
		[Description("The encryption password.")]
		public string EncryptionPassword {
			// Hidden from both the property grid and designer serialization, so the password is
			// never written into designer-generated code.
			get {
				try {
					return ((ComponentSettings)  this.obj).S(  );
				}
				catch (ApiException ce) {
					throw new CloudStorageException(ce, "ShareFile");
				}
			}
			set {
				try {
					((ComponentSettings)  this.obj).I(  value  );
				}
				catch (ApiException ce) {
					throw new CloudStorageException(ce, "ShareFile");
				}
			}
		}

		#region Firewall Type

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Browsable(true)]
		[Category("ShareFile")]
		[Description("A set of properties related to firewall access.")]
		public Firewall Firewall {
			get {
				try {
					// Content serialization makes the designer write the Firewall's own properties
					// rather than replacing the object. ShouldSerializeFirewall leaves a null
					// Firewall out.
					FirewallSettings v = this.obj.wy(  );
					return v == null ? null : new Firewall(v);
				}
				catch (ApiException ce) {
					throw new CloudStorageException(ce, "ShareFile");
				}
			}
			set {
				try {
					this.obj.JK(  value == null ? null : value.Unwrap(  )  );
				}
				catch (ApiException ce) {
					throw new CloudStorageException(ce, "ShareFile");
				}
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		bool ShouldSerializeFirewall() {
			return this.Firewall != null;
		}

		#endregion

		[DefaultValue(true)]
		[ReadOnly(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(true)]
		[Category("ShareFile")]
		[Description("The current status of the component.")]
		public bool Idle {
			// Read-only: there is no setter, and the ReadOnly attribute keeps the property grid
			// from editing it.
			get {
				try {
					return this.obj.mR(  );
				}
				catch (ApiException ce) {
					throw new CloudStorageException(ce, "ShareFile");
				}
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[Category("ShareFile")]
		[Description("The data that was downloaded, or that should be uploaded by the component.")]
		public byte[] ItemDataB {
			get {
				try {
					return this.obj.GetContent();
				}
				catch (ApiException ce) {
					throw new CloudStorageException(ce, "ShareFile");
				}
			}
			set {
				try {
					// The setter clones the caller's array, so later changes the caller makes to
					// that array do not alter the stored content; null is passed through as null.
					this.obj.SetContent(  value == null ? null : (byte[]) value.Clone(  )  );
				}
				catch (ApiException ce) {
					throw new CloudStorageException(ce, "ShareFile");
				}
			}
		}

		[DefaultValue("")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[Category("ShareFile")]
		[Description("The data that was downloaded, or that should be uploaded by the component.")]
		public string ItemData {
			get {
				try {
					// ItemData, ItemDataB and SetItemData all read and write the same core
					// content, so setting any one replaces what the others return. The conversion
					// takes the core's charset value at each call, not a value captured when the
					// content was set.
					return TextCodec.T(this.obj.GetContent(), ((ComponentCore) this.obj).k(  ));
				}
				catch (ApiException ce) {
					throw new CloudStorageException(ce, "ShareFile");
				}
			}
			set {
				try {
					this.obj.SetContent(  TextCodec.M(value, ((ComponentCore) this.obj).k(  )));
				}
				catch (ApiException ce) {
					throw new CloudStorageException(ce, "ShareFile");
				}
			}
		}
		

		#region SetData Methods

		public void SetItemData(byte[] value, int offset, int length) {
			try {
				// Stores the segment of value that starts at offset and spans length bytes as the
				// content, replacing anything set through ItemData or ItemDataB.
				this.obj.SetContent(  ByteSegmentFactory.c(  value, offset, length )  );
			}
			catch (ApiException ce) {
				throw new CloudStorageException(ce, "ShareFile");
			}
		}


		#endregion

		#region Items Type

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Browsable(false)]
		[Category("ShareFile")]
		[Description("A properties of items.")]
		public ShareFileItemList Items {
			get {
				try {
					// Each read builds a new ShareFileItemList over the core collection, with
					// false as the second argument, just as Links, Permissions and QueryParams do.
					// ParsedHeaders passes true instead.
					return new ShareFileItemList(this.obj.GetRequestHeaders(), false);
				}
				catch (ApiException ce) {
					throw new CloudStorageException(ce, "ShareFile");
				}
			}
		}

		#endregion

		#region Links Type

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Browsable(false)]
		[Category("ShareFile")]
		[Description("A properties of links.")]
		public ShareFileLinkList Links {
			get {
				try {
					return new ShareFileLinkList(this.obj.GetResponseHeaders(), false);
				}
				catch (ApiException ce) {
					throw new CloudStorageException(ce, "ShareFile");
				}
			}
		}

		#endregion

		[DefaultValue("")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Browsable(true)]
		[Category("ShareFile")]
		[Description("The location of the local file.")]
		public string LocalFile {
			get {
				try {
					return ((ComponentSettings)  this.obj).x(  );
				}
				catch (ApiException ce) {
					throw new CloudStorageException(ce, "ShareFile");
				}
			}
			set {
				try {
					((ComponentSettings)  this.obj).r(  value  );
				}
				catch (ApiException ce) {
					throw new CloudStorageException(ce, "ShareFile");
				}
			}
		}

		[DefaultValue("")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(true)]
		[Category("ShareFile")]
		[Description("The name of the local host or user-assigned IP interface through which connections are initiated or accepted.")]
		public string LocalHost {
			get {
				try {
					return this.obj.jf(  );
				}
				catch (ApiException ce) {
					throw new CloudStorageException(ce, "ShareFile");
				}
			}
			set {
				try {
					this.obj.hw(  value  );
				}
				catch (ApiException ce) {
					throw new CloudStorageException(ce, "ShareFile");
				}
			}
		}

		#region OAuth Type

		[ReadOnly(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[Category("ShareFile")]
		[Description("The OAuth settings.")]
		public OAuthSettings OAuth {
			get {
				try {
					OAuthData v = this.obj.GetHttpClient();
					// Read-only and never serialized, since ShouldSerializeOAuth returns false; a
					// null from the core gives null.
					return v == null ? null : new OAuthSettings(v);
				}
				catch (ApiException ce) {
					throw new CloudStorageException(ce, "ShareFile");
				}
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		bool ShouldSerializeOAuth() {
			return false;
		}

		#endregion

		[DefaultValue("")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[Category("ShareFile")]
		[Description("Other headers as determined by the user (optional).")]
		public string OtherHeaders {
			get {
				try {
					return this.obj.mz(  );
				}
				catch (ApiException ce) {
					throw new CloudStorageException(ce, "ShareFile");
				}
			}
			set {
				try {
					this.obj.Jb(  value  );
				}
				catch (ApiException ce) {
					throw new CloudStorageException(ce, "ShareFile");
				}
			}
		}

		[DefaultValue(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Browsable(true)]
		[Category("ShareFile")]
		[Description("Whether to overwrite the local or remote file.")]
		public bool Overwrite {
			get {
				try {
					return ((ComponentSettings)  this.obj).T(  );
				}
				catch (ApiException ce) {
					throw new CloudStorageException(ce, "ShareFile");
				}
			}
			set {
				try {
					this.obj.q(  value  );
				}
				catch (ApiException ce) {
					throw new CloudStorageException(ce, "ShareFile");
				}
			}
		}

		#region ParsedHeaders Type

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Browsable(false)]
		[Category("ShareFile")]
		[Description("This property includes a collection of headers returned from the last request.")]
		public HeaderList ParsedHeaders {
			get {
				try {
					// Unlike the other list properties this passes true to its wrapper, and it
					// still builds a new HeaderList on every read.
					return new HeaderList(this.obj.xT(  ), true);
				}
				catch (ApiException ce) {
					throw new CloudStorageException(ce, "ShareFile");
				}
			}
		}

		#endregion

		#region Permissions Type

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Browsable(false)]
		[Category("ShareFile")]
		[Description("A properties of permissions.")]
		public ShareFilePermissionList Permissions {
			get {
				try {
					return new ShareFilePermissionList(this.obj.GetFormFields(), false);
				}
				catch (ApiException ce) {
					throw new CloudStorageException(ce, "ShareFile");
				}
			}
		}

		#endregion

		#region Proxy Type

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Browsable(true)]
		[Category("ShareFile")]
		[Description("A set of properties related to proxy access.")]
		public Proxy Proxy {
			get {
				try {
					NativeProxySettings v = this.obj.mG(  );
					// Works like Firewall: a new wrapper on each read, null passed through on
					// write, and ShouldSerializeProxy leaving a null Proxy out of designer output.
					return v == null ? null : new Proxy(v);
				}
				catch (ApiException ce) {
					throw new CloudStorageException(ce, "ShareFile");
				}
			}
			set {
				try {
					this.obj.Js(  value == null ? null : value.Unwrap(  )  );
				}
				catch (ApiException ce) {
					throw new CloudStorageException(ce, "ShareFile");
				}
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		bool ShouldSerializeProxy() {
			return this.Proxy != null;
		}

		#endregion

		#region QueryParams Type

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Browsable(true)]
		[Category("ShareFile")]
		[Description("Additional query parameters to be included in the request.")]
		public QueryParamList QueryParams {
			get {
				try {
					// There is no setter, but Content serialization lets the designer write
					// parameters through the returned list. Each read wraps the core's collection
					// anew.
					return new QueryParamList(this.obj.GetExtraParameters(), false);
				}
				catch (ApiException ce) {
					throw new CloudStorageException(ce, "ShareFile");
				}
			}
		}

		#endregion

	}
}
