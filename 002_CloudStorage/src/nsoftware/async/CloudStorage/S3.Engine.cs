using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using CloudStorage;

namespace nsoftware.@async.CloudStorage {
	// S3's engine, event fields, the PartList and Error
	// events, construction and disposal, and ListMultipartUploads with a token.
	public partial class S3 {
		/// <summary>
		/// Set to null by Dispose. A later call then throws NullReferenceException, which is not
		/// rewrapped.
		/// </summary>
		private S3Client obj;
		private SynchronizationContext invoker;
		private readonly object syncObj = new object();
		private EventHandler<S3ErrorEventArgs> errorHandler;
		private EventHandler<S3PartListEventArgs> partListHandler;
		private EventHandler<S3PrefixListEventArgs> prefixListHandler;
		private EventHandler<S3ProgressEventArgs> progressHandler;
		private EventHandler<S3SSLServerAuthenticationEventArgs> sslServerAuthHandler;
		private EventHandler<S3SSLStatusEventArgs> sslStatusHandler;
		private EventHandler<S3StartTransferEventArgs> startTransferHandler;
		private EventHandler<S3TransferEventArgs> transferHandler;

		public S3() {
			// The same engine type as GoogleStorage, built with ProviderGeneric where
			// GoogleStorage passes ProviderGoogle.
			obj = new S3Client(this, S3Client.ProviderGeneric);
		}

		public S3(IContainer container) : this() {
			// A null container is allowed; nothing is registered then.
			container?.Add(this);
		}

		[Description("Fired when information is available about errors during data delivery.")]
		public event EventHandler<S3ErrorEventArgs> OnError {
			add { errorHandler += value; }
			remove { errorHandler -= value; }
		}

		[Description("This event fires once for each part returned when listing the parts of a multipart upload.")]
		public event EventHandler<S3PartListEventArgs> OnPartList {
			add { partListHandler += value; }
			remove { partListHandler -= value; }
		}

		protected override void Dispose(bool disposing) {
			obj = null;
			base.Dispose(disposing);
		}

		/// <summary>
		/// Only ApiException is rewrapped, tagged "S3". Cancellation and other exceptions pass
		/// through unchanged.
		/// </summary>
		async public Task ListMultipartUploads(CancellationToken cancellationToken)
		{
			try {
				await this.obj.ListMultipartUploads(cancellationToken);
			}
			catch (ApiException e) {
				throw new CloudStorageException(e, "S3");
			}
		}
	}
}
