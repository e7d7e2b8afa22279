using System;
using System.Threading;
using System.Threading.Tasks;

namespace nsoftware.@async.CloudStorage {

	/// <summary>
	///   The GoogleDrive class is used to interact with the Google Drive service from a client program.
	/// </summary>
	public partial class GoogleDrive : System.ComponentModel.Component, global::CloudStorage.ICloudStorage, global::CloudStorage.IEventSource, global::CloudStorage.IStorageClient {
		/// <summary>
		///   Sets or retrieves a configuration setting.
		/// </summary>
		///
		/// <param name="configurationString">The configuration setting to set or retrieve.</param>
		/// <param name="cancellationToken">A CancellationToken that can be used to cancel the async operation.</param>
		///
		/// <exception cref="CloudStorageException"></exception>
		public async global::System.Threading.Tasks.Task<string> Config(string configurationString, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken)) {
			// These fixed queries are answered here, before RTKCheck and before any guard is
			// taken, so they never wait behind another ConfigAsync call and the cancellation token
			// has no effect on them.
			if (configurationString == "NodeID")
				return global::CloudStorage.NodeInfo.GetNodeId();
			if (configurationString == "BuildInfo")
				return "24.0.9545";
			if (configurationString == "MajorVersion")
				return "24";
			// The core is not consulted for license details; they come from the lookup with this
			// type and rtk.
			if (configurationString == "LicenseInfo")
				return global::CloudStorage.LicenseKeyLookup.GetLicenseInfo(42, typeof(GoogleDrive), rtk, "");
			// Only a setting that has an '=' after its first character switches FIPS mode, so a
			// bare query for "UseFIPSCompliantAPI" leaves it alone. Leading spaces and letter case
			// in the name are ignored, and the value after '=' is not examined here. Null skips
			// this test and is passed on to the core unchanged.
			if (configurationString != null && configurationString.Trim().StartsWith("UseFIPSCompliantAPI", StringComparison.CurrentCultureIgnoreCase) && configurationString.IndexOf('=') > 0) {
				global::CloudStorage.LicenseKeyLookup.SetFipsMode(rtk);
			}
			// Runs only after the fixed queries above have had their chance, so those four never
			// reach it.
			RTKCheck();
			bool entered = false;
			try {
				// Calls to ConfigAsync wait their turn on ConfigGuard. Once the component is
				// disposed, no guard is taken and the call goes straight to the core.
				if (!disposed) await ConfigGuard.WaitAsync(cancellationToken);
				entered = true;
				((global::CloudStorage.ComponentCore)obj).SetCancellationToken(cancellationToken);
				// The token is set on the core only after the guard is held, so a call still
				// waiting cannot replace the token of the call that is running.
				var res = await obj.ExecuteRequestAsync(configurationString);
				return res;
			} catch (global::CloudStorage.ApiException pe) {
			 	// CheckCancelException sees the failure first. Any ApiException it lets through is
			 	// rethrown as CloudStorageException tagged "GoogleDrive", with the original kept
			 	// inside. Other exception types are not caught here.
			 	CheckCancelException(pe);
				throw new CloudStorageException(pe, "GoogleDrive");
			} finally {
				if (entered)
					((global::CloudStorage.ComponentCore)obj).SetCancellationToken(System.Threading.CancellationToken.None);
				// The token was reset to None just above so that a later call never inherits a
				// cancelled token. Release is paired with the wait and, like it, is skipped once
				// disposed.
				if (!disposed && entered)
					ConfigGuard.Release();
			}
		}
		/// <summary>
		///   Copy a resource to another location.
		/// </summary>
		///
		/// <param name="resourceId">Unique identifier of the resource to be copied.</param>
		/// <param name="newName">New name of the copy.</param>
		/// <param name="parentIds">A semicolon delimited list of unique identifiers of new parent folders.</param>
		/// <param name="cancellationToken">A CancellationToken that can be used to cancel the async operation.</param>
		///
		/// <exception cref="CloudStorageException"></exception>
		public async global::System.Threading.Tasks.Task<string> CopyResource(string resourceId, string newName, string parentIds, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken)) {
			// Every operation below follows the same order as ConfigAsync: RTKCheck, then this
			// operation's own guard, then the caller's token on the core, then the core call.
			RTKCheck();
			bool entered = false;
			try {
				if (!disposed) await CopyResourceGuard.WaitAsync(cancellationToken);
				entered = true;
				((global::CloudStorage.ComponentCore)obj).SetCancellationToken(cancellationToken);
				// The string from the core is returned as given.
				var res = await obj.L(resourceId, newName, parentIds);
				return res;
			} catch (global::CloudStorage.ApiException pe) {
			 	CheckCancelException(pe);
				// Callers only ever see CloudStorageException for service errors, whatever
				// operation failed.
				throw new CloudStorageException(pe, "GoogleDrive");
			} finally {
				if (entered)
					((global::CloudStorage.ComponentCore)obj).SetCancellationToken(System.Threading.CancellationToken.None);
				// This must stay in the finally block, so that a failing or cancelled copy still
				// frees the next caller.
				if (!disposed && entered)
					CopyResourceGuard.Release();
			}
		}
		/// <summary>
		///   Create a new folder.
		/// </summary>
		///
		/// <param name="name">Name of the new folder.</param>
		/// <param name="parentIds">Semicolon delimited list of unique identifiers of the parent folders.</param>
		/// <param name="cancellationToken">A CancellationToken that can be used to cancel the async operation.</param>
		///
		/// <exception cref="CloudStorageException"></exception>
		public async global::System.Threading.Tasks.Task<string> CreateFolder(string name, string parentIds, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken)) {
			RTKCheck();
			bool entered = false;
			try {
				// Folder creations queue on their own guard, CreateFolderGuard.
				if (!disposed) await CreateFolderGuard.WaitAsync(cancellationToken);
				entered = true;
				((global::CloudStorage.ComponentCore)obj).SetCancellationToken(cancellationToken);
				var res = await obj.w(name, parentIds);
				return res;
			} catch (global::CloudStorage.ApiException pe) {
			 	CheckCancelException(pe);
				throw new CloudStorageException(pe, "GoogleDrive");
			} finally {
				if (entered)
					((global::CloudStorage.ComponentCore)obj).SetCancellationToken(System.Threading.CancellationToken.None);
				if (!disposed && entered)
					CreateFolderGuard.Release();
			}
		}
		/// <summary>
		///   Create a new shared drive.
		/// </summary>
		///
		/// <param name="name">Name of the new shared drive.</param>
		/// <param name="requestId">Unique request identifier.</param>
		/// <param name="cancellationToken">A CancellationToken that can be used to cancel the async operation.</param>
		///
		/// <exception cref="CloudStorageException"></exception>
		public async global::System.Threading.Tasks.Task<string> CreateSharedDrive(string name, string requestId, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken)) {
			RTKCheck();
			bool entered = false;
			try {
				// Shared drive creations queue on CreateSharedDriveGuard. requestId is passed to
				// the core unchanged.
				if (!disposed) await CreateSharedDriveGuard.WaitAsync(cancellationToken);
				entered = true;
				((global::CloudStorage.ComponentCore)obj).SetCancellationToken(cancellationToken);
				var res = await obj.o(name, requestId);
				return res;
			} catch (global::CloudStorage.ApiException pe) {
			 	CheckCancelException(pe);
				throw new CloudStorageException(pe, "GoogleDrive");
			} finally {
				if (entered)
					((global::CloudStorage.ComponentCore)obj).SetCancellationToken(System.Threading.CancellationToken.None);
				if (!disposed && entered)
					CreateSharedDriveGuard.Release();
			}
		}
		/// <summary>
		///   Deletes a resource from Google Drive.
		/// </summary>
		///
		/// <param name="resourceId">Unique identifier of the resource to be deleted.</param>
		/// <param name="cancellationToken">A CancellationToken that can be used to cancel the async operation.</param>
		///
		/// <exception cref="CloudStorageException"></exception>
		public async global::System.Threading.Tasks.Task DeleteResource(string resourceId, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken)) {
			RTKCheck();
			bool entered = false;
			try {
				// Deletion returns no value, so success is shown only by the absence of an
				// exception.
				if (!disposed) await DeleteResourceGuard.WaitAsync(cancellationToken);
				entered = true;
				((global::CloudStorage.ComponentCore)obj).SetCancellationToken(cancellationToken);
				await obj.c(resourceId);
			} catch (global::CloudStorage.ApiException pe) {
			 	CheckCancelException(pe);
				throw new CloudStorageException(pe, "GoogleDrive");
			} finally {
				if (entered)
					((global::CloudStorage.ComponentCore)obj).SetCancellationToken(System.Threading.CancellationToken.None);
				if (!disposed && entered)
					DeleteResourceGuard.Release();
			}
		}
		/// <summary>
		///   Deletes a shared drive from Google Drive.
		/// </summary>
		///
		/// <param name="sharedDriveId">Unique identifier of the shared drive to be deleted.</param>
		/// <param name="cancellationToken">A CancellationToken that can be used to cancel the async operation.</param>
		///
		/// <exception cref="CloudStorageException"></exception>
		public async global::System.Threading.Tasks.Task DeleteSharedDrive(string sharedDriveId, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken)) {
			RTKCheck();
			bool entered = false;
			try {
				// Shared drive deletion queues on DeleteSharedDriveGuard, apart from resource
				// deletion.
				if (!disposed) await DeleteSharedDriveGuard.WaitAsync(cancellationToken);
				entered = true;
				((global::CloudStorage.ComponentCore)obj).SetCancellationToken(cancellationToken);
				await obj.Q(sharedDriveId);
			} catch (global::CloudStorage.ApiException pe) {
			 	CheckCancelException(pe);
				throw new CloudStorageException(pe, "GoogleDrive");
			} finally {
				if (entered)
					((global::CloudStorage.ComponentCore)obj).SetCancellationToken(System.Threading.CancellationToken.None);
				if (!disposed && entered)
					DeleteSharedDriveGuard.Release();
			}
		}
		/// <summary>
		///   Download a resource from Google Drive.
		/// </summary>
		///
		/// <param name="resourceId">Unique identifier of the resource to be downloaded.</param>
		/// <param name="mimeType">MIME type to export the document as.</param>
		/// <param name="cancellationToken">A CancellationToken that can be used to cancel the async operation.</param>
		///
		/// <exception cref="CloudStorageException"></exception>
		public async global::System.Threading.Tasks.Task DownloadFile(string resourceId, string mimeType, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken)) {
			RTKCheck();
			bool entered = false;
			try {
				// The download produces no return value here. mimeType is passed to the core
				// unchanged.
				if (!disposed) await DownloadFileGuard.WaitAsync(cancellationToken);
				entered = true;
				((global::CloudStorage.ComponentCore)obj).SetCancellationToken(cancellationToken);
				await obj.DownloadFile(resourceId, mimeType);
			} catch (global::CloudStorage.ApiException pe) {
			 	CheckCancelException(pe);
				throw new CloudStorageException(pe, "GoogleDrive");
			} finally {
				if (entered)
					((global::CloudStorage.ComponentCore)obj).SetCancellationToken(System.Threading.CancellationToken.None);
				if (!disposed && entered)
					DownloadFileGuard.Release();
			}
		}
		/// <summary>
		///   Empty the user's Trash folder.
		/// </summary>
		///
		/// <param name="cancellationToken">A CancellationToken that can be used to cancel the async operation.</param>
		///
		/// <exception cref="CloudStorageException"></exception>
		public async global::System.Threading.Tasks.Task EmptyTrash(global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken)) {
			RTKCheck();
			bool entered = false;
			try {
				// Emptying the trash takes no arguments; only the guard and the token apply.
				if (!disposed) await EmptyTrashGuard.WaitAsync(cancellationToken);
				entered = true;
				((global::CloudStorage.ComponentCore)obj).SetCancellationToken(cancellationToken);
				await obj.o();
			} catch (global::CloudStorage.ApiException pe) {
			 	CheckCancelException(pe);
				throw new CloudStorageException(pe, "GoogleDrive");
			} finally {
				if (entered)
					((global::CloudStorage.ComponentCore)obj).SetCancellationToken(System.Threading.CancellationToken.None);
				if (!disposed && entered)
					EmptyTrashGuard.Release();
			}
		}
		/// <summary>
		///   Get information on the user making requests to this API.
		/// </summary>
		///
		/// <param name="cancellationToken">A CancellationToken that can be used to cancel the async operation.</param>
		///
		/// <exception cref="CloudStorageException"></exception>
		public async global::System.Threading.Tasks.Task GetAccountInfo(global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken)) {
			RTKCheck();
			bool entered = false;
			try {
				// The account details come back through no return value of this method.
				if (!disposed) await GetAccountInfoGuard.WaitAsync(cancellationToken);
				entered = true;
				((global::CloudStorage.ComponentCore)obj).SetCancellationToken(cancellationToken);
				await obj.GetAccountInfoAsync();
			} catch (global::CloudStorage.ApiException pe) {
			 	CheckCancelException(pe);
				throw new CloudStorageException(pe, "GoogleDrive");
			} finally {
				if (entered)
					((global::CloudStorage.ComponentCore)obj).SetCancellationToken(System.Threading.CancellationToken.None);
				if (!disposed && entered)
					GetAccountInfoGuard.Release();
			}
		}
		/// <summary>
		///   Get the current change marker of Google Drive.
		/// </summary>
		///
		/// <param name="cancellationToken">A CancellationToken that can be used to cancel the async operation.</param>
		///
		/// <exception cref="CloudStorageException"></exception>
		public async global::System.Threading.Tasks.Task GetCurrentChangeMarker(global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken)) {
			RTKCheck();
			bool entered = false;
			try {
				// The change marker is not returned by this method either. Errors are wrapped as
				// in every other operation.
				if (!disposed) await GetCurrentChangeMarkerGuard.WaitAsync(cancellationToken);
				entered = true;
				((global::CloudStorage.ComponentCore)obj).SetCancellationToken(cancellationToken);
				await obj.GetCurrentChangeMarkerAsync();
			} catch (global::CloudStorage.ApiException pe) {
			 	CheckCancelException(pe);
				throw new CloudStorageException(pe, "GoogleDrive");
			} finally {
				if (entered)
					((global::CloudStorage.ComponentCore)obj).SetCancellationToken(System.Threading.CancellationToken.None);
				if (!disposed && entered)
					GetCurrentChangeMarkerGuard.Release();
			}
		}
	}
}
