/*
 * Forwards Google Drive query calls to the same-named methods on obj, covering permission,
 * resource, shared drive and upload status lookups, listings of changes, children, parents,
 * permissions and resources, and Interrupt. Every method runs the same steps: RTKCheck, then a
 * wait on its own guard unless disposed is set, then the caller's token goes to obj.U, then the
 * forwarded call is awaited. A finally block then passes CancellationToken.None to obj.U and
 * releases the guard. An ApiException goes first to CheckCancelException and is then rethrown
 * inside a CloudStorageException tagged "GoogleDrive"; other exceptions propagate unchanged.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;

namespace nsoftware.@async.CloudStorage
{
	public partial class GoogleDrive : Component, global::CloudStorage.ICloudStorage, global::CloudStorage.IEventSource, global::CloudStorage.IStorageClient
	{
		public async Task GetPermissionInfo(string resourceId, string permissionId, CancellationToken cancellationToken = default(CancellationToken))
		{
			RTKCheck();
			// entered records whether the wait step finished; if WaitAsync throws, for example on
			// a cancelled token, it stays false and finally neither calls obj.U nor releases a
			// guard that was never taken.
			bool entered = false;
			try
			{
				// When disposed is already set, the wait is skipped and the call proceeds without
				// the guard.
				if (!disposed) await GetPermissionInfoGuard.WaitAsync(cancellationToken);
				// Reached after waiting or after skipping the wait, so entered is also true for a
				// disposed component; the disposed check in finally then keeps Release from
				// running.
				entered = true;
				// obj.U gets the caller's token only once the guard is held and before the
				// forwarded call starts.
				obj.U(cancellationToken);
				await obj.GetPermissionInfo(resourceId, permissionId);
			}
			catch(global::CloudStorage.ApiException ex)
			{
				// CheckCancelException sees the raw ApiException before it is wrapped below.
				CheckCancelException(ex);
				throw new CloudStorageException(ex, "GoogleDrive");
			}
			finally {
				// Pairs with the earlier obj.U call, passing CancellationToken.None whether the
				// forwarded call returned or threw.
				if (entered) obj.U(CancellationToken.None);
				// Release runs only when the wait step completed in this call and disposed is
				// still false at this point.
				if(!disposed && entered) GetPermissionInfoGuard.Release();
			}
		}

		/// <summary>
		/// resourceIds goes to obj.GetResourceInfo as given, with the same wait, token hand-off and
		/// exception wrapping as GetPermissionInfo.
		/// </summary>
		public async Task GetResourceInfo(string resourceIds, CancellationToken cancellationToken = default(CancellationToken))
		{
			RTKCheck();
			bool entered = false;
			try
			{
				if (!disposed) await GetResourceInfoGuard.WaitAsync(cancellationToken);
				entered = true;
				obj.U(cancellationToken);
				await obj.GetResourceInfo(resourceIds);
			}
			catch(global::CloudStorage.ApiException ex)
			{
				CheckCancelException(ex);
				throw new CloudStorageException(ex, "GoogleDrive");
			}
			finally {
				if (entered) obj.U(CancellationToken.None);
				if(!disposed && entered) GetResourceInfoGuard.Release();
			}
		}

		public async Task GetSharedDriveInfo(string sharedDriveId, CancellationToken cancellationToken = default(CancellationToken))
		{
			RTKCheck();
			bool entered = false;
			try
			{
				if (!disposed) await GetSharedDriveInfoGuard.WaitAsync(cancellationToken);
				entered = true;
				obj.U(cancellationToken);
				await obj.GetSharedDriveInfo(sharedDriveId);
			}
			catch(global::CloudStorage.ApiException ex)
			{
				CheckCancelException(ex);
				throw new CloudStorageException(ex, "GoogleDrive");
			}
			finally {
				if (entered) obj.U(CancellationToken.None);
				if(!disposed && entered) GetSharedDriveInfoGuard.Release();
			}
		}

		/// <summary>
		/// Takes no argument and waits only on GetUploadStatusGuard, so a call held by another
		/// method's guard does not block it.
		/// </summary>
		public async Task GetUploadStatus(CancellationToken cancellationToken = default(CancellationToken))
		{
			RTKCheck();
			bool entered = false;
			try
			{
				if (!disposed) await GetUploadStatusGuard.WaitAsync(cancellationToken);
				entered = true;
				obj.U(cancellationToken);
				await obj.GetUploadStatus();
			}
			catch(global::CloudStorage.ApiException ex)
			{
				CheckCancelException(ex);
				throw new CloudStorageException(ex, "GoogleDrive");
			}
			finally {
				if (entered) obj.U(CancellationToken.None);
				if(!disposed && entered) GetUploadStatusGuard.Release();
			}
		}

		/// <summary>
		/// InterruptGuard is separate from the other guards, so Interrupt does not wait behind an
		/// in-progress call such as ListResources.
		/// </summary>
		public async Task Interrupt(CancellationToken cancellationToken = default(CancellationToken))
		{
			RTKCheck();
			bool entered = false;
			try
			{
				if (!disposed) await InterruptGuard.WaitAsync(cancellationToken);
				entered = true;
				obj.U(cancellationToken);
				await obj.Interrupt();
			}
			catch(global::CloudStorage.ApiException ex)
			{
				CheckCancelException(ex);
				throw new CloudStorageException(ex, "GoogleDrive");
			}
			finally {
				if (entered) obj.U(CancellationToken.None);
				if(!disposed && entered) InterruptGuard.Release();
			}
		}

		public async Task ListChanges(CancellationToken cancellationToken = default(CancellationToken))
		{
			RTKCheck();
			bool entered = false;
			try
			{
				if (!disposed) await ListChangesGuard.WaitAsync(cancellationToken);
				entered = true;
				obj.U(cancellationToken);
				await obj.ListChanges();
			}
			catch(global::CloudStorage.ApiException ex)
			{
				CheckCancelException(ex);
				throw new CloudStorageException(ex, "GoogleDrive");
			}
			finally {
				if (entered) obj.U(CancellationToken.None);
				if(!disposed && entered) ListChangesGuard.Release();
			}
		}

		/// <summary>
		/// folderIds is forwarded as given; an ApiException from obj.ListChildren reaches the
		/// caller as a CloudStorageException tagged GoogleDrive.
		/// </summary>
		public async Task ListChildren(string folderIds, CancellationToken cancellationToken = default(CancellationToken))
		{
			RTKCheck();
			bool entered = false;
			try
			{
				if (!disposed) await ListChildrenGuard.WaitAsync(cancellationToken);
				entered = true;
				obj.U(cancellationToken);
				await obj.ListChildren(folderIds);
			}
			catch(global::CloudStorage.ApiException ex)
			{
				CheckCancelException(ex);
				throw new CloudStorageException(ex, "GoogleDrive");
			}
			finally {
				if (entered) obj.U(CancellationToken.None);
				if(!disposed && entered) ListChildrenGuard.Release();
			}
		}

		public async Task ListParents(string resourceId, CancellationToken cancellationToken = default(CancellationToken))
		{
			RTKCheck();
			bool entered = false;
			try
			{
				if (!disposed) await ListParentsGuard.WaitAsync(cancellationToken);
				entered = true;
				obj.U(cancellationToken);
				await obj.ListParents(resourceId);
			}
			catch(global::CloudStorage.ApiException ex)
			{
				CheckCancelException(ex);
				throw new CloudStorageException(ex, "GoogleDrive");
			}
			finally {
				if (entered) obj.U(CancellationToken.None);
				if(!disposed && entered) ListParentsGuard.Release();
			}
		}

		public async Task ListPermissions(string resourceId, CancellationToken cancellationToken = default(CancellationToken))
		{
			RTKCheck();
			bool entered = false;
			try
			{
				if (!disposed) await ListPermissionsGuard.WaitAsync(cancellationToken);
				entered = true;
				obj.U(cancellationToken);
				await obj.ListPermissions(resourceId);
			}
			catch(global::CloudStorage.ApiException ex)
			{
				CheckCancelException(ex);
				throw new CloudStorageException(ex, "GoogleDrive");
			}
			finally {
				if (entered) obj.U(CancellationToken.None);
				if(!disposed && entered) ListPermissionsGuard.Release();
			}
		}

		/// <summary>
		/// ListResourcesGuard is released in finally only when entered is true and disposed is
		/// false.
		/// </summary>
		public async Task ListResources(CancellationToken cancellationToken = default(CancellationToken))
		{
			RTKCheck();
			bool entered = false;
			try
			{
				if (!disposed) await ListResourcesGuard.WaitAsync(cancellationToken);
				entered = true;
				obj.U(cancellationToken);
				await obj.ListResources();
			}
			catch(global::CloudStorage.ApiException ex)
			{
				CheckCancelException(ex);
				throw new CloudStorageException(ex, "GoogleDrive");
			}
			finally {
				if (entered) obj.U(CancellationToken.None);
				if(!disposed && entered) ListResourcesGuard.Release();
			}
		}

	}
}
