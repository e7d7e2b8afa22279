using System;
using System.ComponentModel;
using System.Threading;
using CloudStorage;

namespace nsoftware.@async.CloudStorage {
	// BackblazeB2's engine (B2Client), event fields, the
	// Error event, construction and disposal.
	public partial class BackblazeB2 : ITransportEvents {
		private B2Client obj;
		private SynchronizationContext invoker;
		private readonly object syncObj = new object();
		private EventHandler<BackblazeB2ErrorEventArgs> kfj;
		private EventHandler<BackblazeB2MetadataListEventArgs> kfo;
		private EventHandler<BackblazeB2PartListEventArgs> kfp;
		private EventHandler<BackblazeB2ProgressEventArgs> kfq;
		private EventHandler<BackblazeB2SSLServerAuthenticationEventArgs> kfr;
		private EventHandler<BackblazeB2SSLStatusEventArgs> kfs;
		private EventHandler<BackblazeB2StartTransferEventArgs> kft;
		private EventHandler<BackblazeB2TransferEventArgs> kfu;

		public BackblazeB2() {
			// The component itself is the engine's host, so the engine's transport callbacks
			// arrive at the ITransportEvents members.
			obj = new B2Client(this, null);
		}

		public BackblazeB2(IContainer container) : this() {
			// A null container is allowed; the component is then not added anywhere.
			container?.Add(this);
		}

		[Description("Fired when information is available about errors during data delivery.")]
		public event EventHandler<BackblazeB2ErrorEventArgs> OnError {
			add { kfj += value; }
			remove { kfj -= value; }
		}

		protected override void Dispose(bool disposing) {
			// After this, obj is null for every member that still uses it.
			obj = null;
			base.Dispose(disposing);
		}
	}
}
