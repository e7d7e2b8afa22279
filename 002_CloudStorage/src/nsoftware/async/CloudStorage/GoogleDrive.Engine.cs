using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using CloudStorage;

namespace nsoftware.@async.CloudStorage {
	// GoogleDrive's engine, the event fields, the Error
	// event, the per-method guards, the licence check, construction and disposal; its engine's
	// transport events come to its Fire methods (ITransportEvents).
	[LicenseProvider(typeof(GoogleDriveExtraValues))]
	public partial class GoogleDrive : ITransportEvents {
		private DriveClient obj;
		private SynchronizationContext invoker;
		private readonly object syncObj = new object();
		/// <summary>
		/// Unlike the other components, Dispose keeps obj and only sets this flag.
		/// </summary>
		private bool disposed;
		/// <summary>
		/// The setter maps null to "", so rtk is never null.
		/// </summary>
		private string rtk = "";
		private EventHandler<GoogleDriveErrorEventArgs> errorHandler;
		private EventHandler<GoogleDriveResourceListEventArgs> resourceListHandler;
		private EventHandler<GoogleDriveSharedDriveListEventArgs> sharedDriveListHandler;
		private EventHandler<GoogleDriveSSLServerAuthenticationEventArgs> sslServerAuthenticationHandler;
		private EventHandler<GoogleDriveSSLStatusEventArgs> sslStatusHandler;
		private EventHandler<GoogleDriveStartTransferEventArgs> startTransferHandler;
		private EventHandler<GoogleDriveTransferEventArgs> lng;
		/// <summary>
		/// One semaphore per method, each with a count of one, lets only one call of a given method
		/// run at a time per instance. Different methods are not kept from overlapping. Releasing a
		/// guard that is not held throws SemaphoreFullException.
		/// </summary>
		private readonly SemaphoreSlim AddParentsGuard = new SemaphoreSlim(1, 1);
		private readonly SemaphoreSlim AddQueryParamGuard = new SemaphoreSlim(1, 1);
		private readonly SemaphoreSlim AddSharedDriveMemberGuard = new SemaphoreSlim(1, 1);
		private readonly SemaphoreSlim AuthorizeGuard = new SemaphoreSlim(1, 1);
		private readonly SemaphoreSlim CalcAuthorizationGuard = new SemaphoreSlim(1, 1);
		private readonly SemaphoreSlim ConfigGuard = new SemaphoreSlim(1, 1);
		private readonly SemaphoreSlim CopyResourceGuard = new SemaphoreSlim(1, 1);
		private readonly SemaphoreSlim CreateFolderGuard = new SemaphoreSlim(1, 1);
		private readonly SemaphoreSlim CreateSharedDriveGuard = new SemaphoreSlim(1, 1);
		private readonly SemaphoreSlim DeleteResourceGuard = new SemaphoreSlim(1, 1);
		private readonly SemaphoreSlim DeleteSharedDriveGuard = new SemaphoreSlim(1, 1);
		private readonly SemaphoreSlim DownloadFileGuard = new SemaphoreSlim(1, 1);
		private readonly SemaphoreSlim EmptyTrashGuard = new SemaphoreSlim(1, 1);
		private readonly SemaphoreSlim GetAccountInfoGuard = new SemaphoreSlim(1, 1);
		private readonly SemaphoreSlim GetCurrentChangeMarkerGuard = new SemaphoreSlim(1, 1);
		private readonly SemaphoreSlim GetPermissionInfoGuard = new SemaphoreSlim(1, 1);
		private readonly SemaphoreSlim GetResourceInfoGuard = new SemaphoreSlim(1, 1);
		private readonly SemaphoreSlim GetSharedDriveInfoGuard = new SemaphoreSlim(1, 1);
		private readonly SemaphoreSlim GetUploadStatusGuard = new SemaphoreSlim(1, 1);
		private readonly SemaphoreSlim InterruptGuard = new SemaphoreSlim(1, 1);
		private readonly SemaphoreSlim ListChangesGuard = new SemaphoreSlim(1, 1);
		private readonly SemaphoreSlim ListChildrenGuard = new SemaphoreSlim(1, 1);
		private readonly SemaphoreSlim ListParentsGuard = new SemaphoreSlim(1, 1);
		private readonly SemaphoreSlim ListPermissionsGuard = new SemaphoreSlim(1, 1);
		private readonly SemaphoreSlim ListResourcesGuard = new SemaphoreSlim(1, 1);
		private readonly SemaphoreSlim ListRevisionsGuard = new SemaphoreSlim(1, 1);
		private readonly SemaphoreSlim ListSharedDrivesGuard = new SemaphoreSlim(1, 1);
		private readonly SemaphoreSlim MoveResourceGuard = new SemaphoreSlim(1, 1);
		private readonly SemaphoreSlim RemoveParentsGuard = new SemaphoreSlim(1, 1);
		private readonly SemaphoreSlim RemoveSharedDriveMemberGuard = new SemaphoreSlim(1, 1);
		private readonly SemaphoreSlim ResetGuard = new SemaphoreSlim(1, 1);
		private readonly SemaphoreSlim RestoreResourceGuard = new SemaphoreSlim(1, 1);
		private readonly SemaphoreSlim SendCustomRequestGuard = new SemaphoreSlim(1, 1);
		private readonly SemaphoreSlim SetDownloadStreamGuard = new SemaphoreSlim(1, 1);
		private readonly SemaphoreSlim SetUploadStreamGuard = new SemaphoreSlim(1, 1);
		private readonly SemaphoreSlim ToggleSharedDriveHiddenGuard = new SemaphoreSlim(1, 1);
		private readonly SemaphoreSlim TrashResourceGuard = new SemaphoreSlim(1, 1);
		private readonly SemaphoreSlim UpdatePermissionsGuard = new SemaphoreSlim(1, 1);
		private readonly SemaphoreSlim UpdateResourceGuard = new SemaphoreSlim(1, 1);
		private readonly SemaphoreSlim UpdateSharedDriveGuard = new SemaphoreSlim(1, 1);
		private readonly SemaphoreSlim UpdateSharedDriveMemberGuard = new SemaphoreSlim(1, 1);
		private readonly SemaphoreSlim UploadFileGuard = new SemaphoreSlim(1, 1);

		public GoogleDrive() {
			// The engine gets this component as its host, so its transport events come to this
			// class's Fire methods.
			obj = new DriveClient(this, null);
		}

		public GoogleDrive(IContainer container) : this() {
			container?.Add(this);
		}

		/// <summary>The runtime licence key (read by the licence provider and LicenseInfo).</summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string RuntimeLicense { get { return rtk; } set { rtk = value ?? ""; } }

		[Description("Fired when information is available about errors during data delivery.")]
		public event EventHandler<GoogleDriveErrorEventArgs> OnError {
			add { errorHandler += value; }
			remove { errorHandler -= value; }
		}

		/// <summary>
		/// The licence check of every operation: the key of the licence the provider gives for this
		/// component must be this product's installed key, else the operation is refused before it starts.
		/// </summary>
		internal void RTKCheck() {
			License license;
			// Validate is called only under licenseManagerLock, so concurrent checks never run it
			// at the same time.
			lock (licenseManagerLock) {
				// This overload throws LicenseException when no licence can be granted. That case
				// surfaces as a LicenseException, not as the CloudStorageException below.
				license = LicenseManager.Validate(typeof(GoogleDrive), this);
			}
			int state = 0;
			// The installed key is looked up again on every check; nothing is cached between
			// operations.
			string installed = LicenseKeyLookup.B(42, typeof(GoogleDrive), ref state);
			// A null licence, an empty key or a key different from the installed one all give
			// error 100. An empty key is refused even if the installed key is empty too.
			if (license == null || string.IsNullOrEmpty(license.LicenseKey) || license.LicenseKey != installed)
				throw new CloudStorageException(new ApiException(100, "No valid license for GoogleDrive was found."), "GoogleDrive");
		}

		/// <summary>An error the engine raised because the caller's token was cancelled is thrown as a cancellation.</summary>
		internal void CheckCancelException(ApiException e) {
			// The token is read from the engine. When it is not cancelled, the method returns
			// without throwing and e is left to the caller.
			if (((ComponentCore)obj).cancellationToken.IsCancellationRequested)
				throw new OperationCanceledException(e.Message, e, ((ComponentCore)obj).cancellationToken);
		}

		protected override void Dispose(bool disposing) {
			// The flag is set before base.Dispose, so it holds even if the base throws, and also
			// for Dispose(false).
			disposed = true;
			base.Dispose(disposing);
		}
	}
}
