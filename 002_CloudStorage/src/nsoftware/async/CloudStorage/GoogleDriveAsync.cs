namespace nsoftware.async.CloudStorage {
  using System;
  using System.ComponentModel;
  using System.Windows.Forms;
  using System.Threading;
  using System.Threading.Tasks;
  using System.ComponentModel.Design;
  using global::CloudStorage;
  using nsoftware;
  using nsoftware.async;
  using nsoftware.async.CloudStorage;

  public partial class GoogleDrive : System.ComponentModel.Component, global::CloudStorage.ICloudStorage, global::CloudStorage.IEventSource, global::CloudStorage.IStorageClient {
    private static readonly object licenseManagerLock = new Object();
    private static object httpCtx = null;

    /// <summary>
    /// <i><b><u>Asynchronously</u></b></i> add parents to a file (see also RemoveParents and MoveResource)
    /// </summary>
    /// <param name="resourceId">
    /// The ID of the file whose parents should be updated.
    /// </param> 
    /// <param name="parentIds">
    /// The ID(s) of the parent(s) to add. If more than one parent ID is being provided, the IDs should be comma separated with no spaces between the IDs.
    /// </param>
    public async Task AddParents(string resourceId, string parentIds, System.Threading.CancellationToken cancellationToken) {
      // The license check runs before the guard is taken, so a failing check never acquires a
      // permit.
      RTKCheck();
      bool entered = false;
      try {
        // Awaiting the guard with the caller's token lets cancellation abort the wait before any
        // work starts; once the component is disposed the guard is skipped entirely, so calls then
        // run unserialized.
        if (!disposed) await AddParentsGuard.WaitAsync(cancellationToken);
        entered = true;
        ((global::CloudStorage.ComponentCore)obj).U(cancellationToken);
        await obj.F(resourceId, parentIds);
      } catch (global::CloudStorage.ApiException e) {
        // A cancellation surfacing as an ApiException is checked first, so CheckCancelException
        // can turn it into a cancellation before it is wrapped as a CloudStorageException.
        CheckCancelException(e);
        // Every other ApiException is rewrapped with the component name, so callers only ever see
        // CloudStorageException from this method.
        throw new CloudStorageException(e, "GoogleDrive");
      } finally {
        if (entered) ((global::CloudStorage.ComponentCore)obj).U(CancellationToken.None);
        // Release is conditioned on the same disposed flag as the wait, so a call that skipped the
        // wait never releases a permit it does not hold.
        if (!disposed && entered) AddParentsGuard.Release();
      }
    }

    /// <summary>
    /// <i><b><u>Asynchronously</u></b></i> adds a query parameter for API requests
    /// </summary>
    /// <param name="name">
    /// The name of the query parameter.
    /// </param> 
    /// <param name="value">
    /// The value of the query parameter.
    /// </param>
    public async Task AddQueryParam(string name, string value, System.Threading.CancellationToken cancellationToken) {
      RTKCheck();
      bool entered = false;
      try {
        // Same guard pattern as AddParents, with a guard of its own; calls to different methods
        // are not serialized against one another.
        if (!disposed) await AddQueryParamGuard.WaitAsync(cancellationToken);
        entered = true;
        ((global::CloudStorage.ComponentCore)obj).U(cancellationToken);
        await obj.k(name, value);
      } catch (global::CloudStorage.ApiException e) {
        CheckCancelException(e);
        throw new CloudStorageException(e, "GoogleDrive");
      } finally {
        if (entered) ((global::CloudStorage.ComponentCore)obj).U(CancellationToken.None);
        if (!disposed && entered) AddQueryParamGuard.Release();
      }
    }

    /// <summary>
    /// <i><b><u>Asynchronously</u></b></i> Adds a member to a shared drive.
    /// </summary>
    /// <param name="sharedDriveId">
    /// The ID of the shared drive to which the permission will be added.
    /// </param> 
    /// <param name="role">
    /// The role to assign to the new member.
    /// </param> 
    /// <param name="permissionType">
    /// The type of member to add (user, group, domain, or anyone).
    /// </param> 
    /// <param name="email">
    /// The email address of the user or group to add (for 'user' or 'group' member types).
    /// </param>
    /// <returns>
    /// Returns the unique ID of the new shared drive member.
    /// </returns>
    public async Task<string> AddSharedDriveMember(string sharedDriveId, int role, int permissionType, string email, System.Threading.CancellationToken cancellationToken) {
      RTKCheck();
      bool entered = false;
      try {
        // The ID of the new member is returned from inside the try, so the finally block still
        // resets the token and releases the guard after the value is produced.
        if (!disposed) await AddSharedDriveMemberGuard.WaitAsync(cancellationToken);
        entered = true;
        ((global::CloudStorage.ComponentCore)obj).U(cancellationToken);
        return await obj.U(sharedDriveId, role, permissionType, email);
      } catch (global::CloudStorage.ApiException e) {
        CheckCancelException(e);
        throw new CloudStorageException(e, "GoogleDrive");
      } finally {
        if (entered) ((global::CloudStorage.ComponentCore)obj).U(CancellationToken.None);
        if (!disposed && entered) AddSharedDriveMemberGuard.Release();
      }
    }

    /// <summary>
    /// <i><b><u>Asynchronously</u></b></i> Authorize the component for accessing cloud storage resources.
    /// </summary>
    public async Task Authorize(System.Threading.CancellationToken cancellationToken) {
      RTKCheck();
      bool entered = false;
      try {
        if (!disposed) await AuthorizeGuard.WaitAsync(cancellationToken);
        entered = true;
        ((global::CloudStorage.ComponentCore)obj).U(cancellationToken);
        await obj.cH();
      } catch (global::CloudStorage.ApiException e) {
        CheckCancelException(e);
        throw new CloudStorageException(e, "GoogleDrive");
      } finally {
        if (entered) ((global::CloudStorage.ComponentCore)obj).U(CancellationToken.None);
        if (!disposed && entered) AuthorizeGuard.Release();
      }
    }

    /// <summary>
    /// <i><b><u>Asynchronously</u></b></i> Calculates the authorization for accessing the cloud service provider.
    /// </summary>
    public async Task CalcAuthorization(System.Threading.CancellationToken cancellationToken) {
      RTKCheck();
      bool entered = false;
      try {
        if (!disposed) await CalcAuthorizationGuard.WaitAsync(cancellationToken);
        entered = true;
        ((global::CloudStorage.ComponentCore)obj).U(cancellationToken);
        await obj.CalcAuthorizationAsync();
      } catch (global::CloudStorage.ApiException e) {
        CheckCancelException(e);
        throw new CloudStorageException(e, "GoogleDrive");
      } finally {
        if (entered) ((global::CloudStorage.ComponentCore)obj).U(CancellationToken.None);
        if (!disposed && entered) CalcAuthorizationGuard.Release();
      }
    }

    /// <summary>
    /// The overloads without a token pass CancellationToken.None, so the guard wait and the
    /// operation cannot be cancelled from the caller.
    /// </summary>
    public Task ListRevisions(string fileId) {
      return ListRevisions(fileId, CancellationToken.None);
    }

    public Task ListSharedDrives() {
      return ListSharedDrives(CancellationToken.None);
    }

    public Task MoveResource(string resourceId, string newParentIds) {
      return MoveResource(resourceId, newParentIds, CancellationToken.None);
    }

    public Task RemoveParents(string resourceId, string parentIds) {
      return RemoveParents(resourceId, parentIds, CancellationToken.None);
    }

    public Task RemoveSharedDriveMember(string sharedDriveId, string permissionId) {
      return RemoveSharedDriveMember(sharedDriveId, permissionId, CancellationToken.None);
    }

    public Task Reset() {
      return Reset(CancellationToken.None);
    }

    public Task RestoreResource(string resourceId) {
      return RestoreResource(resourceId, CancellationToken.None);
    }

    public Task SendCustomRequest(string httpMethod, string requestPath, string requestBody) {
      return SendCustomRequest(httpMethod, requestPath, requestBody, CancellationToken.None);
    }

    public Task SetDownloadStream(System.IO.Stream downloadStream) {
      return SetDownloadStream(downloadStream, CancellationToken.None);
    }

    public Task SetUploadStream(System.IO.Stream uploadStream) {
      return SetUploadStream(uploadStream, CancellationToken.None);
    }

    public Task ToggleSharedDriveHidden(string sharedDriveId, bool hidden) {
      return ToggleSharedDriveHidden(sharedDriveId, hidden, CancellationToken.None);
    }

    public Task TrashResource(string resourceId) {
      return TrashResource(resourceId, CancellationToken.None);
    }

    public Task UpdatePermissions(string resourceId) {
      return UpdatePermissions(resourceId, CancellationToken.None);
    }

    public Task UpdateResource(string resourceId) {
      return UpdateResource(resourceId, CancellationToken.None);
    }

    public Task UpdateSharedDrive(string sharedDriveId, string newName, int setRestrictions, int unsetRestrictions) {
      return UpdateSharedDrive(sharedDriveId, newName, setRestrictions, unsetRestrictions, CancellationToken.None);
    }

    public Task UpdateSharedDriveMember(string sharedDriveId, string permissionId, int role) {
      return UpdateSharedDriveMember(sharedDriveId, permissionId, role, CancellationToken.None);
    }

    public Task<string> UploadFile(string fileName, string mimeType) {
      return UploadFile(fileName, mimeType, CancellationToken.None);
    }
  }
}
