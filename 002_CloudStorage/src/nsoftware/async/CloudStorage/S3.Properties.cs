/*
 * Exposes an S3 client's settings as designer-aware properties and its operations as awaitable
 * methods, each one a thin forward to the wrapped obj field. Every getter, setter and async method
 * runs its forward inside a try that turns an ApiException into a CloudStorageException tagged
 * "S3", so callers deal with one exception type for failures raised by the underlying call.
 * Operations come in pairs: the short overload passes CancellationToken.None to the overload that
 * takes a token. All state lives in obj, so a value set through a property here is what later
 * operations on obj work with, and collection properties are rebuilt from obj on each read.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;
using CloudStorage;
using System.Windows.Forms.Design;
using System.Drawing.Design;
using System.Drawing;
using System.Threading.Tasks;
using System.Threading;

namespace nsoftware.@async.CloudStorage {
	public partial class S3 : System.ComponentModel.Component, ICloudComponentCore, ICloudEventSource, IEventSource, IStorageClient {
		/// <summary>
		/// DefaultValue(false) only tells the designer when to skip emitting code and what Reset
		/// restores; it does not set the starting value, which comes from obj.
		/// </summary>
		[DefaultValue(false)]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Category("S3")] [Description("This property determines if local files are overwritten.")]
		public bool Overwrite {
			// The getter casts obj to ComponentSettings first; if obj were not of that type the
			// cast would throw InvalidCastException, which the ApiException catch does not
			// convert.
			get { try { return ((ComponentSettings)this.obj).T(); } catch(ApiException e) { throw new CloudStorageException(e, "S3"); } }
			set { try { this.obj.q(value); } catch(ApiException e) { throw new CloudStorageException(e, "S3"); } }
		}
		
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Browsable(false)]
		[Description("This property includes a collection of headers returned from the last request.")]
		[Category("S3")]
		public HeaderList ParsedHeaders {
			// A new HeaderList is built on every read, so two reads give two distinct wrapper
			// objects; this passes true as the second argument where QueryParams passes false.
			get { try { return new HeaderList(this.obj.xT(), true); } catch(ApiException e) { throw new CloudStorageException(e, "S3"); } }
		}
		
		/// <summary>
		/// Hidden serialization keeps this paging value out of designer-generated code, so it is
		/// only ever set at run time.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DefaultValue("")]
		[Category("S3")]
		[Description("This property includes a marker indicating what page of parts to return next.")]
		public string PartMarker {
			get { try { return this.obj.QG(); } catch(ApiException e) { throw new CloudStorageException(e, "S3"); } }
			set { try { this.obj.x(value); } catch(ApiException e) { throw new CloudStorageException(e, "S3"); } }
		}
		
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Browsable(false)]
		[Category("S3")]
		[Description("This property includes a collection of multipart upload parts.")]
		public S3PartList Parts {
			// Like ParsedHeaders, each read wraps obj's parts in a fresh S3PartList with the flag
			// true, so keep one reference rather than re-reading the property inside a loop.
			get { try { return new S3PartList(this.obj.QL(), true); } catch(ApiException e) { throw new CloudStorageException(e, "S3"); } }
		}
		
		[Category("S3")]
		[Description("A set of properties related to proxy access.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Browsable(true)]
		public Proxy Proxy {
			// A null from obj comes back as null rather than an empty Proxy; the setter hands obj
			// null for a null value and otherwise the unwrapped native settings.
			get { try { NativeProxySettings value = this.obj.mG(); return value == null?null:new Proxy(value); } catch(ApiException e) { throw new CloudStorageException(e, "S3"); } }
			set { try { this.obj.Js(value != null?value.Unwrap():null); } catch(ApiException e) { throw new CloudStorageException(e, "S3"); } }
		}
		
		/// <summary>
		/// The designer finds ShouldSerializeProxy by naming convention; returning false while
		/// Proxy is null stops any code being generated for it, and each call builds a Proxy
		/// wrapper just to test it.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeProxy() { return this.Proxy != null; }
	
		[Description("This property includes the additional query parameters to be included in the request.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Category("S3")]
		[Browsable(true)]
		public S3QueryParamList QueryParams {
			// Each read creates a new S3QueryParamList over obj's parameters, passing false as its
			// second argument.
			get { try { return new S3QueryParamList(this.obj.QN(), false); } catch(ApiException e) { throw new CloudStorageException(e, "S3"); } }
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DefaultValue("")]
		[Description("This property includes the range of bytes to request.")]
		[Category("S3")]
		public string Range {
			// The range text goes to and from obj unchanged; neither accessor checks its format.
			get { try { return this.obj.QX(); } catch(ApiException e) { throw new CloudStorageException(e, "S3"); } }
			set { try { this.obj.FF(value); } catch(ApiException e) { throw new CloudStorageException(e, "S3"); } }
		}
		
		[Category("S3")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Description("This property includes the region the component will make requests against.")]
		[Browsable(true)]
		[DefaultValue("us-east-1")]
		public string Region {
			get { try { return this.obj.QT(); } catch(ApiException e) { throw new CloudStorageException(e, "S3"); } }
			set { try { this.obj.FY(value); } catch(ApiException e) { throw new CloudStorageException(e, "S3"); } }
		}
		
		[DefaultValue("")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Browsable(true)]
		[Category("S3")]
		[Description("This property includes the secret key to use for authentication.")]
		public string SecretKey {
			// Visible serialization with an empty default means a non-empty value entered at
			// design time is emitted into designer-generated code, as with the other visible
			// string properties.
			get { try { return this.obj.QW(); } catch(ApiException e) { throw new CloudStorageException(e, "S3"); } }
			set { try { this.obj.FO(value); } catch(ApiException e) { throw new CloudStorageException(e, "S3"); } }
		}
		
		[DefaultValue(S3ServiceProviders.spAmazonS3)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[Category("S3")]
		[Description("This property includes the S3 service provider to use.")]
		public S3ServiceProviders ServiceProvider {
			// A C# cast from int to an enum does not check that the number is a defined member, so
			// a value obj returns outside S3ServiceProviders comes back as a bare number typed as
			// the enum.
			get { try { return (S3ServiceProviders) this.obj.yN(); } catch(ApiException e) { throw new CloudStorageException(e, "S3"); } }
			// The setter sends the enum's underlying int, so obj receives the numeric value of the
			// chosen member, whatever it is.
			set { try { this.obj.Fx((int) value); } catch(ApiException e) { throw new CloudStorageException(e, "S3"); } }
		}
		
		[Category("S3")]
		[Editor(typeof(CertificateUITypeEditor), typeof(UITypeEditor))]
		[Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Browsable(true)]
		public Certificate SSLAcceptServerCert {
			// Same null pass-through as Proxy: a null handle gives a null Certificate, and
			// assigning null hands obj null instead of an unwrapped handle.
			get { try { CertificateHandle value = this.obj.wk(); return value == null?null:new Certificate(value); } catch(ApiException e) { throw new CloudStorageException(e, "S3"); } }
			set { try { this.obj.JJ(value != null?value.Unwrap():null); } catch(ApiException e) { throw new CloudStorageException(e, "S3"); } }
		}
		
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLAcceptServerCert() { return this.SSLAcceptServerCert != null; }
	
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Editor(typeof(CertificateUITypeEditor), typeof(UITypeEditor))]
		[Browsable(true)]
		[Category("S3")]
		[Description("The certificate to be used during Secure Sockets Layer (SSL) negotiation.")]
		public Certificate SSLCert {
			// The getter casts obj to HttpProxyTunnel while the setter calls obj directly; the
			// cast follows the same rule as in Overwrite.
			get { try { CertificateHandle value = ((HttpProxyTunnel) this.obj).ww(); return value == null?null:new Certificate(value); } catch(ApiException e) { throw new CloudStorageException(e, "S3"); } }
			set { try { this.obj.JD(value != null?value.Unwrap():null); } catch(ApiException e) { throw new CloudStorageException(e, "S3"); } }
		}
		
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLCert() { return this.SSLCert != null; }
	
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Category("S3")]
		[Description("The Secure Sockets Layer/Transport Layer Security (SSL/TLS) implementation to use.")]
		[DefaultValue(S3SSLProviders.sslpAutomatic)]
		public S3SSLProviders SSLProvider {
			get { try { return (S3SSLProviders) this.obj.wt(); } catch(ApiException e) { throw new CloudStorageException(e, "S3"); } }
			// Here the setter casts obj to HttpProxyTunnel while the getter does not, the reverse
			// of SSLCert.
			set { try { ((HttpProxyTunnel) this.obj).JF((int) value); } catch(ApiException e) { throw new CloudStorageException(e, "S3"); } }
		}
		
		[Browsable(true)]
		[Description("The server certificate for the last established connection.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Category("S3")]
		[ReadOnly(true)]
		public Certificate SSLServerCert {
			get { try { CertificateHandle value = ((HttpProxyTunnel) this.obj).wi(); return value == null?null:new Certificate(value); } catch(ApiException e) { throw new CloudStorageException(e, "S3"); } }
		}
		
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLServerCert() { return false; }
	
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("This property includes the byte offset from which to resume the upload or download.")]
		[Browsable(false)]
		[Category("S3")]
		[DefaultValue(0L)]
		public long StartByte {
			get { try { return this.obj.wM(); } catch(ApiException e) { throw new CloudStorageException(e, "S3"); } }
			set { try { this.obj.W(value); } catch(ApiException e) { throw new CloudStorageException(e, "S3"); } }
		}
		
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[DefaultValue(60)]
		[Browsable(true)]
		[Description("The timeout for the component.")]
		[Category("S3")]
		public int Timeout {
			get { try { return this.obj.jV(); } catch(ApiException e) { throw new CloudStorageException(e, "S3"); } }
			set { try { this.obj.hY(value); } catch(ApiException e) { throw new CloudStorageException(e, "S3"); } }
		}
		
		[DefaultValue(true)]
		[Category("S3")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[Description("This method includes whether to use SSL/TLS when connecting.")]
		public bool UseSSL {
			get { try { return this.obj.Qu(); } catch(ApiException e) { throw new CloudStorageException(e, "S3"); } }
			set { try { this.obj.FG(value); } catch(ApiException e) { throw new CloudStorageException(e, "S3"); } }
		}
		
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("This property determines which URL style to use when making requests.")]
		[DefaultValue(true)]
		[Category("S3")]
		public bool UseVirtualHosting {
			get { try { return this.obj.QO(); } catch(ApiException e) { throw new CloudStorageException(e, "S3"); } }
			set { try { this.obj.FU(value); } catch(ApiException e) { throw new CloudStorageException(e, "S3"); } }
		}
		
		[Browsable(false)]
		[Category("S3")]
		[Description("This property includes the object version to make requests against.")]
		[DefaultValue("")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string VersionId {
			get { try { return this.obj.QD(); } catch(ApiException e) { throw new CloudStorageException(e, "S3"); } }
			set { try { this.obj.FE(value); } catch(ApiException e) { throw new CloudStorageException(e, "S3"); } }
		}
		
		[DefaultValue("")]
		[Description("This property includes a marker indicating what page of object versions to return next.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[Category("S3")]
		public string VersionMarker {
			get { try { return this.obj.QF(); } catch(ApiException e) { throw new CloudStorageException(e, "S3"); } }
			set { try { this.obj.FS(value); } catch(ApiException e) { throw new CloudStorageException(e, "S3"); } }
		}
		
		/// <summary>
		/// The short overload returns the task directly without async, so it adds no state machine,
		/// and exceptions from the token overload surface only when the returned task is awaited.
		/// </summary>
		public Task AbortMultipartUpload(string objectName, string uploadId) { return AbortMultipartUpload(objectName, uploadId, CancellationToken.None); }
		
		/// <summary>
		/// Because the await sits inside the try, an ApiException from the faulted task is rethrown
		/// as CloudStorageException; OperationCanceledException and other exception types pass
		/// through unchanged.
		/// </summary>
		async public Task AbortMultipartUpload(string objectName, string uploadId, CancellationToken cancellationToken)
		{
			try {
				await this.obj.QK(objectName, uploadId, cancellationToken);
			}
			catch (ApiException e) {
				throw new CloudStorageException(e, "S3");
			}
		}
		public Task AddMetadata(string name, string value) { return AddMetadata(name, value, CancellationToken.None); }
		
		/// <summary>
		/// Name and value are forwarded with the token exactly as given; neither is checked for
		/// null or empty in this method.
		/// </summary>
		async public Task AddMetadata(string name, string value, CancellationToken cancellationToken)
		{
			try {
				await this.obj.t(name, value, cancellationToken);
			}
			catch (ApiException e) {
				throw new CloudStorageException(e, "S3");
			}
		}
		public Task AddQueryParam(string name, string value) { return AddQueryParam(name, value, CancellationToken.None); }
		
		async public Task AddQueryParam(string name, string value, CancellationToken cancellationToken)
		{
			try {
				await this.obj.u(name, value, cancellationToken);
			}
			catch (ApiException e) {
				throw new CloudStorageException(e, "S3");
			}
		}
		public Task AppendObject(string objectName) { return AppendObject(objectName, CancellationToken.None); }
		
		/// <summary>
		/// Only the object name and token are forwarded; any other inputs for the append are
		/// whatever obj already holds from properties set beforehand.
		/// </summary>
		async public Task AppendObject(string objectName, CancellationToken cancellationToken)
		{
			try {
				await this.obj.v(objectName, cancellationToken);
			}
			catch (ApiException e) {
				throw new CloudStorageException(e, "S3");
			}
		}
		public Task<bool> BucketExists() { return BucketExists(CancellationToken.None); }
		
		/// <summary>
		/// An ApiException raised while checking reaches the caller as CloudStorageException rather
		/// than as a false result, so false comes only from obj's own answer.
		/// </summary>
		async public Task<bool> BucketExists(CancellationToken cancellationToken)
		{
			try {
				return await this.obj.QP(cancellationToken);
			}
			catch (ApiException e) {
				throw new CloudStorageException(e, "S3");
			}
		}
		public Task<bool> CheckVersioningEnabled() { return CheckVersioningEnabled(CancellationToken.None); }
		
		/// <summary>
		/// Like BucketExists, the bool is whatever obj returns; a failed check surfaces as
		/// CloudStorageException, never as false.
		/// </summary>
		async public Task<bool> CheckVersioningEnabled(CancellationToken cancellationToken)
		{
			try {
				return await this.obj.QQ(cancellationToken);
			}
			catch (ApiException e) {
				throw new CloudStorageException(e, "S3");
			}
		}
		public Task CompleteMultipartUpload(string objectName, string uploadId) { return CompleteMultipartUpload(objectName, uploadId, CancellationToken.None); }
		
		/// <summary>
		/// The uploadId is passed through unchanged, so the same identifier string used by
		/// AbortMultipartUpload or CopyPart identifies the upload here.
		/// </summary>
		async public Task CompleteMultipartUpload(string objectName, string uploadId, CancellationToken cancellationToken)
		{
			try {
				await this.obj.QS(objectName, uploadId, cancellationToken);
			}
			catch (ApiException e) {
				throw new CloudStorageException(e, "S3");
			}
		}
		public Task<string> Config(string configurationString) { return Config(configurationString, CancellationToken.None); }
		
		/// <summary>
		/// The string obj returns is handed back to the caller as is; a rejected configuration
		/// string surfaces as CloudStorageException only if obj raises ApiException.
		/// </summary>
		async public Task<string> Config(string configurationString, CancellationToken cancellationToken)
		{
			try {
				return await this.obj.Y(configurationString, cancellationToken);
			}
			catch (ApiException e) {
				throw new CloudStorageException(e, "S3");
			}
		}
		public Task CopyObject(string srcObjectName, string destBucket, string destObjectName) { return CopyObject(srcObjectName, destBucket, destObjectName, CancellationToken.None); }
		
		async public Task CopyObject(string srcObjectName, string destBucket, string destObjectName, CancellationToken cancellationToken)
		{
			try {
				await this.obj.QR(srcObjectName, destBucket, destObjectName, cancellationToken);
			}
			catch (ApiException e) {
				throw new CloudStorageException(e, "S3");
			}
		}
		public Task CopyPart(string srcObjectName, string destBucket, string destObjectName, int destPartNumber, string destUploadId) { return CopyPart(srcObjectName, destBucket, destObjectName, destPartNumber, destUploadId, CancellationToken.None); }
		
		/// <summary>
		/// destPartNumber is forwarded as given, with no range check in this method, so zero or
		/// negative numbers reach obj unchanged.
		/// </summary>
		async public Task CopyPart(string srcObjectName, string destBucket, string destObjectName, int destPartNumber, string destUploadId, CancellationToken cancellationToken)
		{
			try {
				await this.obj.QU(srcObjectName, destBucket, destObjectName, destPartNumber, destUploadId, cancellationToken);
			}
			catch (ApiException e) {
				throw new CloudStorageException(e, "S3");
			}
		}
		public Task CreateBucket() { return CreateBucket(CancellationToken.None); }
		
		async public Task CreateBucket(CancellationToken cancellationToken)
		{
			try {
				// No bucket name is passed, so the target comes from state already held in obj.
				await this.obj.QV(cancellationToken);
			}
			catch (ApiException e) {
				throw new CloudStorageException(e, "S3");
			}
		}
		public Task CreateObject(string objectName) { return CreateObject(objectName, CancellationToken.None); }
		
		async public Task CreateObject(string objectName, CancellationToken cancellationToken)
		{
			try {
				await this.obj.QZ(objectName, cancellationToken);
			}
			catch (ApiException e) {
				throw new CloudStorageException(e, "S3");
			}
		}
		public Task DeleteBucket() { return DeleteBucket(CancellationToken.None); }
		
		async public Task DeleteBucket(CancellationToken cancellationToken)
		{
			try {
				await this.obj.QB(cancellationToken);
			}
			catch (ApiException e) {
				throw new CloudStorageException(e, "S3");
			}
		}
		public Task DeleteObject(string objectName) { return DeleteObject(objectName, CancellationToken.None); }
		
		async public Task DeleteObject(string objectName, CancellationToken cancellationToken)
		{
			try {
				// An ApiException here reaches the caller as CloudStorageException with the same
				// "S3" label as every other operation.
				await this.obj.QC(objectName, cancellationToken);
			}
			catch (ApiException e) {
				throw new CloudStorageException(e, "S3");
			}
		}
		public Task DisableVersioning() { return DisableVersioning(CancellationToken.None); }
		
		async public Task DisableVersioning(CancellationToken cancellationToken)
		{
			try {
				await this.obj.QM(cancellationToken);
			}
			catch (ApiException e) {
				throw new CloudStorageException(e, "S3");
			}
		}
		public Task DoEvents() { return DoEvents(CancellationToken.None); }
		
		/// <summary>
		/// The wait happens in obj's call; this method only adds the exception translation around
		/// it.
		/// </summary>
		async public Task DoEvents(CancellationToken cancellationToken)
		{
			try {
				await this.obj.CU(cancellationToken);
			}
			catch (ApiException e) {
				throw new CloudStorageException(e, "S3");
			}
		}
		public Task EnableVersioning() { return EnableVersioning(CancellationToken.None); }
		
		async public Task EnableVersioning(CancellationToken cancellationToken)
		{
			try {
				await this.obj.QY(cancellationToken);
			}
			catch (ApiException e) {
				throw new CloudStorageException(e, "S3");
			}
		}
		public Task<string> GetBucketLocation() { return GetBucketLocation(CancellationToken.None); }
		
		async public Task<string> GetBucketLocation(CancellationToken cancellationToken)
		{
			try {
				// The location string comes straight from obj; nothing here maps or normalizes it.
				return await this.obj.QA(cancellationToken);
			}
			catch (ApiException e) {
				throw new CloudStorageException(e, "S3");
			}
		}
		public Task<string> GetLink(string objectName, int expires) { return GetLink(objectName, expires, CancellationToken.None); }
		
		/// <summary>
		/// expires is forwarded without checks, so zero or negative values reach obj as given and
		/// any rejection arrives as CloudStorageException.
		/// </summary>
		async public Task<string> GetLink(string objectName, int expires, CancellationToken cancellationToken)
		{
			try {
				return await this.obj.l(objectName, expires, cancellationToken);
			}
			catch (ApiException e) {
				throw new CloudStorageException(e, "S3");
			}
		}
		public Task GetObject(string objectName) { return GetObject(objectName, CancellationToken.None); }
		
		async public Task GetObject(string objectName, CancellationToken cancellationToken)
		{
			try {
				// Where the downloaded data ends up is not chosen here; it depends on obj's state,
				// such as Overwrite, Range and StartByte set beforehand.
				await this.obj.QI(objectName, cancellationToken);
			}
			catch (ApiException e) {
				throw new CloudStorageException(e, "S3");
			}
		}
		public Task GetObjectInfo(string objectName) { return GetObjectInfo(objectName, CancellationToken.None); }
		
		async public Task GetObjectInfo(string objectName, CancellationToken cancellationToken)
		{
			try {
				await this.obj.QJ(objectName, cancellationToken);
			}
			catch (ApiException e) {
				throw new CloudStorageException(e, "S3");
			}
		}
		public Task Interrupt() { return Interrupt(CancellationToken.None); }
		
		/// <summary>
		/// The awaited call takes no token, so cancelling cancellationToken has no effect on this
		/// operation.
		/// </summary>
		async public Task Interrupt(CancellationToken cancellationToken)
		{
			try {
				await this.obj.Interrupt();
			}
			catch (ApiException e) {
				throw new CloudStorageException(e, "S3");
			}
		}
		public Task ListBuckets() { return ListBuckets(CancellationToken.None); }
		
		async public Task ListBuckets(CancellationToken cancellationToken)
		{
			try {
				// The token is passed to obj, so cancellation here surfaces as whatever exception
				// obj raises, unconverted unless it is an ApiException.
				await this.obj.QD(cancellationToken);
			}
			catch (ApiException e) {
				throw new CloudStorageException(e, "S3");
			}
		}
		/// <summary>
		/// Delegates with CancellationToken.None, as every short overload in this class does.
		/// </summary>
		public Task ListMultipartUploads() { return ListMultipartUploads(CancellationToken.None); }
	}
}
