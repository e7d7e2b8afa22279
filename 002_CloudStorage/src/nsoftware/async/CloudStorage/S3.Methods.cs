using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using CloudStorage;

namespace nsoftware.@async.CloudStorage {
	// S3's methods after ListMultipartUploads (S3.Properties.cs), written as their siblings there, each handing on to the engine member that does the work.
	public partial class S3 {
		/// <summary>
		/// The short overloads pass CancellationToken.None, so only the token overloads can be
		/// cancelled.
		/// </summary>
		public Task ListObjects() { return ListObjects(CancellationToken.None); }
		
		/// <summary>
		/// Calls the same engine member as GoogleStorage.ListObjects. The two differ only in the
		/// provider their engine was built with and the tag on a rethrown error.
		/// </summary>
		async public Task ListObjects(CancellationToken cancellationToken)
		{
			try {
				await this.obj.yL(cancellationToken);
			}
			catch (ApiException e) {
				throw new CloudStorageException(e, "S3");
			}
		}
		public Task ListParts(string objectName, string uploadId) { return ListParts(objectName, uploadId, CancellationToken.None); }
		
		async public Task ListParts(string objectName, string uploadId, CancellationToken cancellationToken)
		{
			try {
				await this.obj.ListParts(objectName, uploadId, cancellationToken);
			}
			catch (ApiException e) {
				throw new CloudStorageException(e, "S3");
			}
		}
		public Task<string> StartMultipartUpload(string objectName) { return StartMultipartUpload(objectName, CancellationToken.None); }
		
		async public Task<string> StartMultipartUpload(string objectName, CancellationToken cancellationToken)
		{
			try {
				return await this.obj.StartMultipartUpload(objectName, cancellationToken);
			}
			catch (ApiException e) {
				throw new CloudStorageException(e, "S3");
			}
		}
		public Task<string> UploadPart(string objectName, int partNumber, string uploadId) { return UploadPart(objectName, partNumber, uploadId, CancellationToken.None); }
		
		async public Task<string> UploadPart(string objectName, int partNumber, string uploadId, CancellationToken cancellationToken)
		{
			try {
				return await this.obj.UploadPart(objectName, partNumber, uploadId, cancellationToken);
			}
			catch (ApiException e) {
				throw new CloudStorageException(e, "S3");
			}
		}
		/// <summary>Where a download is written instead of ObjectData (null: ObjectData again).</summary>
		public void SetDownloadStream(Stream stream) {
			// Synchronous and without a token. Only an ApiException is rewrapped, as in the async
			// methods.
			try {
				obj.SetDownloadStream(stream);
			} catch(ApiException e) {
				throw new CloudStorageException(e, "S3");
			}
		}
		/// <summary>What an upload sends instead of ObjectData (null: ObjectData again).</summary>
		public void SetUploadStream(Stream stream) {
			try {
				obj.SetUploadStream(stream);
			} catch(ApiException e) {
				throw new CloudStorageException(e, "S3");
			}
		}
	}
}
