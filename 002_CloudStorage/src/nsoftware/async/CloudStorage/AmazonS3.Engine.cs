using System;
using System.ComponentModel;
using System.Threading;
using CloudStorage;

namespace nsoftware.@async.CloudStorage {
	// AmazonS3's engine, event fields, the Error event,
	// construction and disposal.
	public partial class AmazonS3 {
		private S3Client obj;
		private SynchronizationContext invoker;
		private readonly object syncObj = new object();
		private EventHandler<AmazonS3ErrorEventArgs> jha;
		private EventHandler<AmazonS3PartListEventArgs> jhg;
		private EventHandler<AmazonS3PrefixListEventArgs> jhh;
		private EventHandler<AmazonS3ProgressEventArgs> jhi;
		private EventHandler<AmazonS3SSLServerAuthenticationEventArgs> jhj;
		private EventHandler<AmazonS3SSLStatusEventArgs> jhk;
		private EventHandler<AmazonS3StartTransferEventArgs> jhl;
		private EventHandler<AmazonS3TransferEventArgs> jhm;

		public AmazonS3() {
			// The engine is built once here with this component as its host; every operation goes
			// through obj.
			obj = new S3Client(this, S3Client.ProviderGeneric);
		}

		public AmazonS3(IContainer container) : this() {
			// A null container is allowed: the component is then simply not added to any
			// container.
			container?.Add(this);
		}

		[Description("Fired when information is available about errors during data delivery.")]
		public event EventHandler<AmazonS3ErrorEventArgs> OnError {
			add { jha += value; }
			remove { jha -= value; }
		}

		protected override void Dispose(bool disposing) {
			// Only the engine reference is dropped, so members that use obj after disposal find it
			// null.
			obj = null;
			base.Dispose(disposing);
		}
	}
}
