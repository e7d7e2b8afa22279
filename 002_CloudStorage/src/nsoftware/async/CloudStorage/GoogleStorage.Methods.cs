using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using CloudStorage;

namespace nsoftware.@async.CloudStorage {
	// GoogleStorage's methods after DoEvents (GoogleStorage.Properties.cs), written as S3's, each
	// handing on to the engine member that does the work.
	public partial class GoogleStorage {
		/// <summary>
		/// Short overloads pass CancellationToken.None, so only the overloads taking a token can be
		/// cancelled.
		/// </summary>
		public Task EnableVersioning() { return EnableVersioning(System.Threading.CancellationToken.None); }

		async public Task EnableVersioning(CancellationToken cancellationToken)
		{
			try {
				await this.obj.QY(cancellationToken);
			}
			catch (ApiException e) {
				throw new CloudStorageException(e, "GoogleStorage");
			}
		}

		public Task<string> GetBucketLocation() { return GetBucketLocation(System.Threading.CancellationToken.None); }

		async public Task<string> GetBucketLocation(CancellationToken cancellationToken)
		{
			try {
				return await this.obj.QA(cancellationToken);
			}
			catch (ApiException e) {
				throw new CloudStorageException(e, "GoogleStorage");
			}
		}

		public Task<string> GetLink(string objectName, int expires) { return GetLink(objectName, expires, System.Threading.CancellationToken.None); }

		/// <summary>
		/// expires goes to the engine as given; nothing here checks for zero or negative values.
		/// </summary>
		async public Task<string> GetLink(string objectName, int expires, CancellationToken cancellationToken)
		{
			try {
				return await this.obj.l(objectName, expires, cancellationToken);
			}
			catch (ApiException e) {
				throw new CloudStorageException(e, "GoogleStorage");
			}
		}

		public Task GetObject(string objectName) { return GetObject(objectName, System.Threading.CancellationToken.None); }

		async public Task GetObject(string objectName, CancellationToken cancellationToken)
		{
			try {
				await this.obj.QI(objectName, cancellationToken);
			}
			catch (ApiException e) {
				throw new CloudStorageException(e, "GoogleStorage");
			}
		}

		public Task GetObjectInfo(string objectName) { return GetObjectInfo(objectName, System.Threading.CancellationToken.None); }

		async public Task GetObjectInfo(string objectName, CancellationToken cancellationToken)
		{
			try {
				await this.obj.QJ(objectName, cancellationToken);
			}
			catch (ApiException e) {
				throw new CloudStorageException(e, "GoogleStorage");
			}
		}

		public Task Interrupt() { return Interrupt(System.Threading.CancellationToken.None); }

		/// <summary>
		/// The token is neither checked nor passed on, since obj.Interrupt takes none, so
		/// cancelling it has no effect.
		/// </summary>
		async public Task Interrupt(CancellationToken cancellationToken)
		{
			try {
				await this.obj.Interrupt();
			}
			catch (ApiException e) {
				throw new CloudStorageException(e, "GoogleStorage");
			}
		}

		public Task ListBuckets() { return ListBuckets(System.Threading.CancellationToken.None); }

		async public Task ListBuckets(CancellationToken cancellationToken)
		{
			try {
				await this.obj.QD(cancellationToken);
			}
			catch (ApiException e) {
				throw new CloudStorageException(e, "GoogleStorage");
			}
		}

		public Task ListMultipartUploads() { return ListMultipartUploads(System.Threading.CancellationToken.None); }

		async public Task ListMultipartUploads(CancellationToken cancellationToken)
		{
			try {
				await this.obj.ListMultipartUploads(cancellationToken);
			}
			catch (ApiException e) {
				throw new CloudStorageException(e, "GoogleStorage");
			}
		}

		public Task ListObjects() { return ListObjects(System.Threading.CancellationToken.None); }

		/// <summary>
		/// The Task carries no result; it only completes or faults when the engine call ends.
		/// </summary>
		async public Task ListObjects(CancellationToken cancellationToken)
		{
			try {
				await this.obj.yL(cancellationToken);
			}
			catch (ApiException e) {
				throw new CloudStorageException(e, "GoogleStorage");
			}
		}

		public Task ListParts(string objectName, string uploadId) { return ListParts(objectName, uploadId, System.Threading.CancellationToken.None); }

		async public Task ListParts(string objectName, string uploadId, CancellationToken cancellationToken)
		{
			try {
				await this.obj.ListParts(objectName, uploadId, cancellationToken);
			}
			catch (ApiException e) {
				throw new CloudStorageException(e, "GoogleStorage");
			}
		}

		public Task<string> StartMultipartUpload(string objectName) { return StartMultipartUpload(objectName, System.Threading.CancellationToken.None); }

		async public Task<string> StartMultipartUpload(string objectName, CancellationToken cancellationToken)
		{
			try {
				return await this.obj.StartMultipartUpload(objectName, cancellationToken);
			}
			catch (ApiException e) {
				throw new CloudStorageException(e, "GoogleStorage");
			}
		}

		public Task<string> UploadPart(string objectName, int partNumber, string uploadId) { return UploadPart(objectName, partNumber, uploadId, System.Threading.CancellationToken.None); }

		async public Task<string> UploadPart(string objectName, int partNumber, string uploadId, CancellationToken cancellationToken)
		{
			try {
				return await this.obj.UploadPart(objectName, partNumber, uploadId, cancellationToken);
			}
			catch (ApiException e) {
				throw new CloudStorageException(e, "GoogleStorage");
			}
		}

		/// <summary>Where a download is written instead of ObjectData (null: ObjectData again).</summary>
		public void SetDownloadStream(Stream stream) {
			// Synchronous and without a token, unlike the methods above, but an ApiException is
			// rewrapped the same way.
			try {
				obj.SetDownloadStream(stream);
			} catch(ApiException e) {
				throw new CloudStorageException(e, "GoogleStorage");
			}
		}

		/// <summary>What an upload sends instead of ObjectData (null: ObjectData again).</summary>
		public void SetUploadStream(Stream stream) {
			// Like SetDownloadStream, this takes no token and rewraps only an ApiException.
			try {
				obj.SetUploadStream(stream);
			} catch(ApiException e) {
				throw new CloudStorageException(e, "GoogleStorage");
			}
		}
	}
}
