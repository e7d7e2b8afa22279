/*
 * Exposes asynchronous GoogleDrive operations, each forwarding to one call on the shared core
 * object obj, plus a license provider for the component. Every public method follows the same
 * sequence: RTKCheck, wait on that method's own guard unless the component is disposed, call U on
 * the core with the caller's token, await the operation, then in finally call U with
 * CancellationToken.None and release the guard. An ApiException is first passed to
 * CheckCancelException and, if that returns, is rethrown as a CloudStorageException labelled
 * "GoogleDrive". GoogleDriveExtraValues returns a runtime license from a saved key, or else looks
 * up a key and saves it into the license context.
 */
#pragma warning disable 1591

using System;
using System.Text;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Threading;
using System.Threading.Tasks;
using nsoftware.@async.CloudStorage;
using CloudStorage;

namespace nsoftware.@async.CloudStorage {

	/// <summary>
	/// GoogleDrive gives direct access to Google Drives' flat file storage.
	/// </summary>
	public partial class GoogleDrive : Component, IStorageClient, IEventSource, ICloudStorage {

		/// <summary>
		/// Hides or unhides a shared drive.
		/// </summary>
		/// <param name="cancellationToken">The token to monitor for cancellation requests.</param>
		public async Task ToggleSharedDriveHidden(string sharedDriveId, bool hidden, CancellationToken cancellationToken = default(CancellationToken)) {
			// RTKCheck runs before the guard is awaited, so if it throws there is nothing to
			// release or reset.
			this.RTKCheck();
			bool entered = false;
			try {
				// Calls of the same method wait on the same guard, which is separate from the
				// other methods' guards. Once the component is disposed, the wait is skipped and
				// the call proceeds unguarded.
				if (!this.disposed) await this.ToggleSharedDriveHiddenGuard.WaitAsync(cancellationToken);
				// entered is set only after the wait returns. If the wait is cancelled it stays
				// false, so finally does nothing, and the cancellation exception escapes unwrapped
				// because only ApiException is caught.
				entered = true;
				((ComponentCore)this.obj).U(cancellationToken);
				await this.obj.v(sharedDriveId, hidden);
			} catch (ApiException _ex) {
				// CheckCancelException sees the error before it is wrapped; if it returns, the
				// caller gets a CloudStorageException naming GoogleDrive with the ApiException
				// inside.
				this.CheckCancelException(_ex);
				throw new CloudStorageException(_ex, "GoogleDrive");
			}
			finally {
				// Runs on every exit path once entered, so the caller's token is replaced by
				// CancellationToken.None whether the operation succeeded or threw.
				if (entered) ((ComponentCore)this.obj).U(CancellationToken.None);
				// Release is skipped after disposal, mirroring the skipped wait; a call that
				// entered before disposal and finishes after it also does not release.
				if (!this.disposed && entered) this.ToggleSharedDriveHiddenGuard.Release();
			}
		}

		/// <summary>
		/// Moves a resource to the trash.
		/// </summary>
		/// <param name="cancellationToken">The token to monitor for cancellation requests.</param>
		public async Task TrashResource(string resourceId, CancellationToken cancellationToken = default(CancellationToken)) {
			this.RTKCheck();
			bool entered = false;
			try {
				if (!this.disposed) await this.TrashResourceGuard.WaitAsync(cancellationToken);
				entered = true;
				((ComponentCore)this.obj).U(cancellationToken);
				await this.obj.eA(resourceId);
			} catch (ApiException _ex) {
				this.CheckCancelException(_ex);
				throw new CloudStorageException(_ex, "GoogleDrive");
			}
			finally {
				if (entered) ((ComponentCore)this.obj).U(CancellationToken.None);
				if (!this.disposed && entered) this.TrashResourceGuard.Release();
			}
		}

		/// <summary>
		/// Updates the permissions on a resource.
		/// </summary>
		/// <param name="cancellationToken">The token to monitor for cancellation requests.</param>
		public async Task UpdatePermissions(string resourceId, CancellationToken cancellationToken = default(CancellationToken)) {
			this.RTKCheck();
			bool entered = false;
			try {
				if (!this.disposed) await this.UpdatePermissionsGuard.WaitAsync(cancellationToken);
				entered = true;
				((ComponentCore)this.obj).U(cancellationToken);
				await this.obj.eL(resourceId);
			} catch (ApiException _ex) {
				this.CheckCancelException(_ex);
				throw new CloudStorageException(_ex, "GoogleDrive");
			}
			finally {
				if (entered) ((ComponentCore)this.obj).U(CancellationToken.None);
				if (!this.disposed && entered) this.UpdatePermissionsGuard.Release();
			}
		}

		/// <summary>
		/// Updates information about a resource.
		/// </summary>
		/// <param name="cancellationToken">The token to monitor for cancellation requests.</param>
		public async Task UpdateResource(string resourceId, CancellationToken cancellationToken = default(CancellationToken)) {
			this.RTKCheck();
			bool entered = false;
			try {
				if (!this.disposed) await this.UpdateResourceGuard.WaitAsync(cancellationToken);
				entered = true;
				((ComponentCore)this.obj).U(cancellationToken);
				await this.obj.eq(resourceId);
			} catch (ApiException _ex) {
				this.CheckCancelException(_ex);
				throw new CloudStorageException(_ex, "GoogleDrive");
			}
			finally {
				if (entered) ((ComponentCore)this.obj).U(CancellationToken.None);
				if (!this.disposed && entered) this.UpdateResourceGuard.Release();
			}
		}

		/// <summary>
		/// Updates the properties of a shared drive.
		/// </summary>
		/// <param name="cancellationToken">The token to monitor for cancellation requests.</param>
		public async Task UpdateSharedDrive(string sharedDriveId, string newName, int setRestrictions, int unsetRestrictions, CancellationToken cancellationToken = default(CancellationToken)) {
			this.RTKCheck();
			bool entered = false;
			try {
				if (!this.disposed) await this.UpdateSharedDriveGuard.WaitAsync(cancellationToken);
				entered = true;
				((ComponentCore)this.obj).U(cancellationToken);
				await this.obj.UpdateDriveRestrictionsAsync(sharedDriveId, newName, setRestrictions, unsetRestrictions);
			} catch (ApiException _ex) {
				this.CheckCancelException(_ex);
				throw new CloudStorageException(_ex, "GoogleDrive");
			}
			finally {
				if (entered) ((ComponentCore)this.obj).U(CancellationToken.None);
				if (!this.disposed && entered) this.UpdateSharedDriveGuard.Release();
			}
		}

		/// <summary>
		/// Updates a shared driver member's role on an shared drive.
		/// </summary>
		/// <param name="cancellationToken">The token to monitor for cancellation requests.</param>
		public async Task UpdateSharedDriveMember(string sharedDriveId, string permissionId, int role, CancellationToken cancellationToken = default(CancellationToken)) {
			this.RTKCheck();
			bool entered = false;
			try {
				if (!this.disposed) await this.UpdateSharedDriveMemberGuard.WaitAsync(cancellationToken);
				entered = true;
				((ComponentCore)this.obj).U(cancellationToken);
				await this.obj.UpdatePermissionRoleAsync(sharedDriveId, permissionId, role);
			} catch (ApiException _ex) {
				this.CheckCancelException(_ex);
				throw new CloudStorageException(_ex, "GoogleDrive");
			}
			finally {
				if (entered) ((ComponentCore)this.obj).U(CancellationToken.None);
				if (!this.disposed && entered) this.UpdateSharedDriveMemberGuard.Release();
			}
		}

		/// <summary>
		/// Uploads a file to Google Drive.
		/// </summary>
		/// <param name="cancellationToken">The token to monitor for cancellation requests.</param>
		public async Task<string> UploadFile(string fileName, string mimeType, CancellationToken cancellationToken = default(CancellationToken)) {
			this.RTKCheck();
			bool entered = false;
			try {
				if (!this.disposed) await this.UploadFileGuard.WaitAsync(cancellationToken);
				entered = true;
				((ComponentCore)this.obj).U(cancellationToken);
				// Only UploadFile returns a value: the string result of obj.H is passed back
				// unchanged.
				return await this.obj.H(fileName, mimeType);
			} catch (ApiException _ex) {
				this.CheckCancelException(_ex);
				throw new CloudStorageException(_ex, "GoogleDrive");
			}
			finally {
				if (entered) ((ComponentCore)this.obj).U(CancellationToken.None);
				if (!this.disposed && entered) this.UploadFileGuard.Release();
			}
		}
	}

	/// <summary>
	/// At runtime a saved key produces a license blob and is copied to the control; in every other
	/// case a looked-up key is stored in the context and an empty blob is returned.
	/// </summary>
	internal sealed class GoogleDriveExtraValues : LicenseProvider {
		public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions) {
			LicenseBlob lic = null;

			// A null context yields no license at all, not an empty blob.
			if (context == null)
				return null;

			if (context.UsageMode == LicenseUsageMode.Runtime) {
				string key = null;
				try {
					// Any failure reading the saved key is swallowed and treated as no key.
					key = context.GetSavedLicenseKey(type, null);
				}
				catch (Exception) { }
				if (key != null) {
					// The blob holds the key in the default encoding followed by a NUL byte, so
					// the key "ab" becomes the three bytes a, b, 0.
					lic = new LicenseBlob(System.Text.Encoding.Default.GetBytes(key + '\0'));
					// instance must be a GoogleDrive; this cast sits outside the try, so a
					// different type throws InvalidCastException.
					GoogleDrive ctrl = (GoogleDrive)instance;
					ctrl.RuntimeLicense = key;
				}

				if (lic != null)
					return lic;
			}


			if (lic == null) {
				string key = null;
				int procId = 0;
				try {
					// Lookup failures are swallowed, and only a non-null key is saved into the
					// context.
					key = LicenseKeyLookup.B(42, type, ref procId);
				}
				catch (Exception) { }
				if (key != null)
					context.SetSavedLicenseKey(type, key);

			}
			// This blob is returned whether or not the lookup found a key. A saved key only
			// matters to later GetLicense calls that read it back in runtime mode.
			return new LicenseBlob(null);
		}
	}
}
#pragma warning restore 1591
