using System;
using System.ComponentModel;
using System.Threading;
using CloudStorage;

namespace nsoftware.@async.CloudStorage {
	// ShareFile's engine (ContentClient), event fields,
	// the Error event, construction and disposal, one guard per method, the licence check the methods
	// begin with (RTKCheck, through ShareFileExtraValues) and the cancellation check of their errors.
	[LicenseProvider(typeof(ShareFileExtraValues))]
	public partial class ShareFile : ITransportEvents {
		private ContentClient obj;
		private SynchronizationContext invoker;
		private readonly object syncObj = new object();
		private bool disposed;
		private string rtk;
		private readonly SemaphoreSlim UpdatePermissionGuard = new SemaphoreSlim(1, 1);
		private readonly SemaphoreSlim UploadFileGuard = new SemaphoreSlim(1, 1);
		private EventHandler<ShareFileErrorEventArgs> errorHandler;
		private EventHandler<ShareFileProgressEventArgs> progressHandler;
		private EventHandler<ShareFileSSLServerAuthenticationEventArgs> sslServerAuthHandler;
		private EventHandler<ShareFileSSLStatusEventArgs> sslStatusHandler;
		private EventHandler<ShareFileStartTransferEventArgs> startTransferHandler;
		private EventHandler<ShareFileTransferEventArgs> transferHandler;
		private EventHandler<ShareFileUserListEventArgs> userListHandler;

		public ShareFile() {
			obj = new ContentClient(this, null);
		}

		public ShareFile(IContainer container) : this() {
			container?.Add(this);
		}

		[Description("Fired when information is available about errors during data delivery.")]
		public event EventHandler<ShareFileErrorEventArgs> OnError {
			add { errorHandler += value; }
			remove { errorHandler -= value; }
		}

		/// <summary>The licence key the component runs under (set by the licence provider from a saved key).</summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string RuntimeLicense {
			get { return rtk ?? ""; }
			set { rtk = value; }
		}

		/// <summary>
		/// The licence check the methods begin with: the runtime key, else the key the licence provider
		/// gives, must be this product's installed key; otherwise the call is refused.
		/// </summary>
		private void RTKCheck() {
			string key = rtk;
			if (string.IsNullOrEmpty(key)) {
				License license = LicenseManager.Validate(typeof(ShareFile), this);
				key = license?.LicenseKey;
				license?.Dispose();
			}
			int state = 0;
			string installed = LicenseKeyLookup.B(81, typeof(ShareFile), ref state);
			if (string.IsNullOrEmpty(key) || installed == null || key != installed)
				throw new LicenseException(typeof(ShareFile), this, "No valid license was found for ShareFile (Node ID " + NodeInfo.GetNodeId() + ").");
		}

		/// <summary>An error caused by the caller's cancellation is thrown as the cancellation it is.</summary>
		private void CheckCancelException(ApiException ex) {
			if (ex.InnerException is OperationCanceledException canceled) throw canceled;
			if (obj != null && obj.cancellationToken.IsCancellationRequested)
				throw new OperationCanceledException(ex.Message, ex, obj.cancellationToken);
		}

		protected override void Dispose(bool disposing) {
			disposed = true;
			obj = null;
			base.Dispose(disposing);
		}
	}
}
