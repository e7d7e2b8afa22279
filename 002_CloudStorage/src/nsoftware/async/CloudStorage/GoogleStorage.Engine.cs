using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using CloudStorage;

namespace nsoftware.@async.CloudStorage {
	// GoogleStorage's engine (the Google provider), event fields, the ObjectList and Error events,
	// construction and disposal, and the methods with a token that its short overloads call (written
	// as S3's).
	public partial class GoogleStorage {
		/// <summary>
		/// Every method goes through this engine. After Dispose it is null, so a later call throws
		/// NullReferenceException, which the ApiException catches do not rewrap.
		/// </summary>
		private S3Client obj;
		private SynchronizationContext invoker;
		private readonly object syncObj = new object();
		/// <summary>
		/// lwb backs OnError and lwg backs OnObjectList. The accessors combine delegates, so a
		/// handler added twice is called twice.
		/// </summary>
		private EventHandler<GoogleStorageErrorEventArgs> lwb;
		private EventHandler<GoogleStorageObjectListEventArgs> lwg;
		private EventHandler<GoogleStoragePartListEventArgs> lwh;
		private EventHandler<GoogleStoragePrefixListEventArgs> lwi;
		private EventHandler<GoogleStorageProgressEventArgs> lwj;
		private EventHandler<GoogleStorageSSLServerAuthenticationEventArgs> lwk;
		private EventHandler<GoogleStorageSSLStatusEventArgs> lwl;
		private EventHandler<GoogleStorageStartTransferEventArgs> lwm;
		private EventHandler<GoogleStorageTransferEventArgs> lwn;

		public GoogleStorage() {
			// The same engine type S3 uses, built with ProviderGoogle where S3 passes
			// ProviderGeneric.
			obj = new S3Client(this, S3Client.ProviderGoogle);
		}

		public GoogleStorage(IContainer container) : this() {
			// A null container is allowed; the component is then not registered for disposal with
			// any container.
			container?.Add(this);
		}

		[Description("Fired when information is available about errors during data delivery.")]
		public event EventHandler<GoogleStorageErrorEventArgs> OnError {
			add { lwb += value; }
			remove { lwb -= value; }
		}

		[Description("Fires once for each object, upload or version a listing returns.")]
		public event EventHandler<GoogleStorageObjectListEventArgs> OnObjectList {
			add { lwg += value; }
			remove { lwg -= value; }
		}

		protected override void Dispose(bool disposing) {
			obj = null;
			base.Dispose(disposing);
		}

		/// <summary>
		/// Each method awaits one engine call and rethrows only ApiException, as
		/// CloudStorageException tagged "GoogleStorage". Cancellation and any other exception pass
		/// through unchanged.
		/// </summary>
		async public Task AbortMultipartUpload(string objectName, string uploadId, CancellationToken cancellationToken)
		{
			try {
				// obj is read before the await, so a Dispose while the call runs does not stop
				// that call.
				await this.obj.QK(objectName, uploadId, cancellationToken);
			}
			catch (ApiException e) {
				throw new CloudStorageException(e, "GoogleStorage");
			}
		}

		async public Task AddMetadata(string name, string value, CancellationToken cancellationToken)
		{
			try {
				await this.obj.t(name, value, cancellationToken);
			}
			catch (ApiException e) {
				throw new CloudStorageException(e, "GoogleStorage");
			}
		}

		async public Task AddQueryParam(string name, string value, CancellationToken cancellationToken)
		{
			try {
				await this.obj.u(name, value, cancellationToken);
			}
			catch (ApiException e) {
				throw new CloudStorageException(e, "GoogleStorage");
			}
		}

		async public Task Authorize(CancellationToken cancellationToken)
		{
			try {
				await this.obj.Authorize(cancellationToken);
			}
			catch (ApiException e) {
				throw new CloudStorageException(e, "GoogleStorage");
			}
		}

		async public Task<bool> BucketExists(CancellationToken cancellationToken)
		{
			try {
				return await this.obj.QP(cancellationToken);
			}
			catch (ApiException e) {
				throw new CloudStorageException(e, "GoogleStorage");
			}
		}

		/// <summary>
		/// Makes the same engine call as Authorize.
		/// </summary>
		async public Task CalcAuthorization(CancellationToken cancellationToken)
		{
			try {
				await this.obj.Authorize(cancellationToken);
			}
			catch (ApiException e) {
				throw new CloudStorageException(e, "GoogleStorage");
			}
		}

		async public Task<bool> CheckVersioningEnabled(CancellationToken cancellationToken)
		{
			try {
				return await this.obj.QQ(cancellationToken);
			}
			catch (ApiException e) {
				throw new CloudStorageException(e, "GoogleStorage");
			}
		}

		async public Task CompleteMultipartUpload(string objectName, string uploadId, CancellationToken cancellationToken)
		{
			try {
				await this.obj.QS(objectName, uploadId, cancellationToken);
			}
			catch (ApiException e) {
				throw new CloudStorageException(e, "GoogleStorage");
			}
		}

		async public Task ComposeObjects(string composedObjectName, CancellationToken cancellationToken)
		{
			try {
				await this.obj.ComposeObjects(composedObjectName, cancellationToken);
			}
			catch (ApiException e) {
				throw new CloudStorageException(e, "GoogleStorage");
			}
		}

		async public Task<string> Config(string configurationString, CancellationToken cancellationToken)
		{
			try {
				return await this.obj.Y(configurationString, cancellationToken);
			}
			catch (ApiException e) {
				throw new CloudStorageException(e, "GoogleStorage");
			}
		}

		async public Task CopyObject(string srcObjectName, string destBucket, string destObjectName, CancellationToken cancellationToken)
		{
			try {
				await this.obj.QR(srcObjectName, destBucket, destObjectName, cancellationToken);
			}
			catch (ApiException e) {
				throw new CloudStorageException(e, "GoogleStorage");
			}
		}

		async public Task CreateBucket(CancellationToken cancellationToken)
		{
			try {
				await this.obj.QV(cancellationToken);
			}
			catch (ApiException e) {
				throw new CloudStorageException(e, "GoogleStorage");
			}
		}

		async public Task CreateObject(string objectName, CancellationToken cancellationToken)
		{
			try {
				await this.obj.QZ(objectName, cancellationToken);
			}
			catch (ApiException e) {
				throw new CloudStorageException(e, "GoogleStorage");
			}
		}

		async public Task DeleteBucket(CancellationToken cancellationToken)
		{
			try {
				await this.obj.QB(cancellationToken);
			}
			catch (ApiException e) {
				throw new CloudStorageException(e, "GoogleStorage");
			}
		}

		async public Task DeleteObject(string objectName, CancellationToken cancellationToken)
		{
			try {
				await this.obj.QC(objectName, cancellationToken);
			}
			catch (ApiException e) {
				throw new CloudStorageException(e, "GoogleStorage");
			}
		}

		async public Task DisableVersioning(CancellationToken cancellationToken)
		{
			try {
				await this.obj.QM(cancellationToken);
			}
			catch (ApiException e) {
				throw new CloudStorageException(e, "GoogleStorage");
			}
		}

		async public Task DoEvents(CancellationToken cancellationToken)
		{
			try {
				await this.obj.CU(cancellationToken);
			}
			catch (ApiException e) {
				throw new CloudStorageException(e, "GoogleStorage");
			}
		}
	}
}
