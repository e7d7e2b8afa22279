#region Imports

using System;
using System.ComponentModel;
using System.Text;

using CloudStorage;
namespace nsoftware.@async.CloudStorage {
#endregion
#region Custom License Provider

/// <summary>
/// At runtime this returns a license built from the saved key. Otherwise it looks a key up, saves
/// it into the context, and returns an empty blob. A null context yields null.
/// </summary>
internal sealed class ShareFileExtraValues : LicenseProvider {
	public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions) {
		LicenseBlob license = null;

		if (context != null) {
			// Only runtime mode reads a saved key. In design mode this block is skipped and
			// execution goes straight to the lookup below.
			if (context.UsageMode == LicenseUsageMode.Runtime) {
				string savedKey = null;
				
				// Any failure while reading the saved key is swallowed, so it is treated the same
				// as having no saved key.
				try {
					savedKey = context.GetSavedLicenseKey(type, null);
				}
				catch (Exception e) {
				}

				if (savedKey != null) {
					// A trailing '\0' is appended before encoding with the system default code
					// page, so the blob receives null-terminated bytes.
					byte[] finalKeyB = Encoding.Default.GetBytes(savedKey + '\0');
					license = new LicenseBlob(finalKeyB);
					// This cast assumes the instance is a ShareFile. Any other type throws
					// InvalidCastException, and a null instance throws NullReferenceException
					// here.
					ShareFile shr = (ShareFile) instance;
					shr.RuntimeLicense = savedKey;
				}
                if (license != null) return license;
            }

            // This runs at runtime when no key was saved, and always in design mode.
            if (license == null) {
				string key = null;
				int lookupResult = 0;
				
				try {
					// Lookup failures are swallowed, so the key stays null and nothing is saved.
					key = LicenseKeyLookup.B(81, type, ref lookupResult);
				}
				catch (Exception e) {
				}

				// The key is stored so that a later runtime GetSavedLicenseKey call can find it.
				if (key != null)
					context.SetSavedLicenseKey(type, key);
            }

            // A non-null context always receives a license object here, even when no key was
            // found.
            return new LicenseBlob(null);
        }
            
        return null;
	}
}
#endregion
#region Component

	/// <summary>
	/// A low-level client for interacting with ShareFile.
	/// </summary>
	/// <remarks>
	/// <para><b>Attention:</b> Please use the async namespace in the .NET 6 assembly instead.</para>
	/// <para>ShareFile is a low level client for the ShareFile API. It allows you to authenticate, list
	/// users, folders and files, download and upload files, and create or move folders.</para>
	/// </remarks>
	public partial class ShareFile : Component, ICloudStorageComponent, IStorageClient, IEventSource {
			#region Methods

		/// <summary>
		/// Updates the permissions of the resource at the specified index.
		/// </summary>
		public new async System.Threading.Tasks.Task UpdatePermission(int index, bool recursive, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken)) {
			// The license check runs before the guard is awaited, so an unlicensed call never
			// queues behind another one.
			RTKCheck();
			bool guardEntered = false;
			try {
				// The guard allows one UpdatePermission at a time. After disposal it is skipped
				// and the call runs without serialization. If WaitAsync is cancelled, guardEntered
				// stays false, so the finally block does not release a slot it never took.
				if (!disposed) { await UpdatePermissionGuard.WaitAsync(cancellationToken); guardEntered = true; }
				// The caller's token is attached only for the duration of this operation.
				obj.U(cancellationToken);
				await obj.H(index, recursive);
			} catch (ApiException ex) {
				// CheckCancelException runs before wrapping so it can surface cancellation itself
				// instead of the ShareFile wrapper.
				CheckCancelException(ex);
				throw new CloudStorageException(ex, "ShareFile");
			} finally {
				// The token is reset even on failure, so a later call is not bound to this
				// caller's token.
				obj.U(System.Threading.CancellationToken.None);
				// The guard is released only if it was acquired and the component is still not
				// disposed.
				if (guardEntered && !disposed) UpdatePermissionGuard.Release();
			}
		}

		/// <summary>
		/// Uploads a file to ShareFile.
		/// </summary>
		/// <remarks>
		/// This method uploads the specified file to the specified folder within ShareFile. 
		/// </remarks>
		public new async System.Threading.Tasks.Task<string> UploadFile(string fileName, string parentId, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken)) {
			RTKCheck();
			bool guardEntered = false;
			try {
				// This follows the same pattern as UpdatePermission and shares its guard, since
				// both use the same client and token, so an upload and a permission update never overlap.
				if (!disposed) { await UpdatePermissionGuard.WaitAsync(cancellationToken); guardEntered = true; }
				obj.U(cancellationToken);
				return await obj.v(fileName, parentId);
			} catch (ApiException ex) {
				CheckCancelException(ex);
				throw new CloudStorageException(ex, "ShareFile");
			} finally {
				// The token is cleared on every exit path, including after a successful return.
				obj.U(System.Threading.CancellationToken.None);
				if (guardEntered && !disposed) UpdatePermissionGuard.Release();
			}
		}
		#endregion
	}
#endregion
}
