using System;
using System.ComponentModel;
using System.Threading;
using CloudStorage;

namespace nsoftware.@async.CloudStorage {
	// AzureBlob's engine (BlobClient), event fields, the
	// Error event, construction and disposal, and the host events BlobClient raises that the component
	// has no event for (its lists are read through Blobs, Blocks and Containers).
	public partial class AzureBlob : ITransportEvents {
		private BlobClient obj;
		private SynchronizationContext invoker;
		private readonly object syncObj = new object();
		private EventHandler<AzureBlobErrorEventArgs> jpj;
		private EventHandler<AzureBlobMetadataListEventArgs> jpn;
		private EventHandler<AzureBlobPrefixListEventArgs> jpo;
		private EventHandler<AzureBlobProgressEventArgs> jpp;
		private EventHandler<AzureBlobSSLServerAuthenticationEventArgs> jpq;
		private EventHandler<AzureBlobSSLStatusEventArgs> jpr;
		private EventHandler<AzureBlobStartTransferEventArgs> jps;
		private EventHandler<AzureBlobTransferEventArgs> jpt;

		public AzureBlob() {
			// The engine is given this component as host, and the component implements
			// ITransportEvents.
			obj = new BlobClient(this, null);
		}

		public AzureBlob(IContainer container) : this() {
			// A null container is allowed and leaves the component unsited.
			container?.Add(this);
		}

		[Description("Fired when information is available about errors during data delivery.")]
		public event EventHandler<AzureBlobErrorEventArgs> OnError {
			add { jpj += value; }
			remove { jpj -= value; }
		}

		protected override void Dispose(bool disposing) {
			// After disposal obj is null for any member that still uses it.
			obj = null;
			base.Dispose(disposing);
		}

		/// <summary>
		/// These callbacks have empty bodies on purpose: list entries reach callers only through
		/// the list properties, so no event fires here.
		/// </summary>
		void IComponentHost.FireBlobList(string name, string container, int blobType, string snapshot, long size, string contentType, string created, string modified, string etag, bool deleted, bool leased, int leaseState) { }
		void IComponentHost.FireBlockList(string id, int blockType, int size) { }
		void IComponentHost.FireContainerList(string name, string modified, string etag, bool leased, int leaseState) { }
		/// <summary>
		/// Engine errors are not raised straight on jpj. The code and text are wrapped in an
		/// ApiException and handed to ReportEventError.
		/// </summary>
		void IComponentHost.FireError(int code, string description) => ReportEventError(new ApiException(code, description));
	}
}
