/*
 * Builds Drive v3 requests for file creation, permission changes and shared-drive restriction
 * updates, and writes file metadata JSON. Each request method builds a path in a TextBuffer, adds
 * query parameters, writes body fields between ebf.pY and ebf.pD calls, then sends through M with
 * a numeric code and ebf.J(). Returned ids are read by calling base.J("/json/id") and then
 * base.c(). UpdatePermissionRoleAsync does no sending of its own and hands its request to
 * CreatePermissionAsync.
 */
using System;
using System.Threading.Tasks;

namespace CloudStorage {
	internal partial class DriveClient : DriveClientBase, ICloudStorage, IStorageClient, IEventSource
	{
		public async System.Threading.Tasks.Task<string> CreateFileAsync(string fileName, string parentId)
		{
		    this.oP(fileName, "Must specify a file name to use as the new resource name when calling this method.");
		    // Only the first eij element is used; when eij is empty, no entry receives the new id.
		    DriveFileEntry uploadedFile = this.eij.Count > 0 ? (DriveFileEntry) this.eij[0] : null;
		    await this.I(fileName, parentId, uploadedFile, false).ConfigureAwait(false);
		    base.J("/json/id");

		    if (uploadedFile != null) {
		        uploadedFile.x(base.c());
		    }
		    return base.c();
		}
		
		public async System.Threading.Tasks.Task UpdatePermissionRoleAsync(string driveId, string permissionId, int role)
		{
		    this.c(driveId, "Must specify a shared drive Id when calling this method.", true);
		    this.c(permissionId, "Must specify a permission Id when calling this method.", true);
		    // Accepted roles are 0, 1, 2, 4 and 5; for example 3 or 6 throws with code 202.
		    if (role < 0 || role > 5 || role == 3)
		        throw new ApiException(202, "Invalid role, must be 0, 1, 2, 4, or 5.");

		    PermissionRequest request = new PermissionRequest();
		    request.g(permissionId);
		    request.n(role);
		    request.v(2);
		    // CreatePermissionAsync returns without sending anything when the request's A() value
		    // is 0.
		    await this.CreatePermissionAsync(driveId, request).ConfigureAwait(false);
		}
		
		public async System.Threading.Tasks.Task UpdateDriveRestrictionsAsync(string driveId, string itemId, int restrictionFlags, int unsetFlags)
		{
		    this.c(driveId, "Must specify a shared drive Id when calling this method.", true);
		    // With no item value and no flags in either set, there is nothing to update, so no
		    // request is sent.
		    if (W(itemId) == 0 && restrictionFlags == 0 && unsetFlags == 0)
		        return;
		    // Only the low four bits are allowed: 0x10 | 0xF gives 0x1F, which is not 0xF, so that
		    // value throws.
		    if ((restrictionFlags | 0xF) != 0xF)
		        throw new ApiException(202, "Invalid flag present in SetRestrictions value.");
		    if ((unsetFlags | 0xF) != 0xF)
		        throw new ApiException(202, "Invalid flag present in UnsetRestrictions value.");
		    // A flag cannot be set and unset together: set=3 and unset=2 give 3 & 2 = 2, which
		    // throws.
		    if ((restrictionFlags & unsetFlags) != 0)
		        throw new ApiException(202, "No flag may be present in both SetRestrictions and UnsetRestrictions.");

		    TextBuffer urlBuilder = new TextBuffer();
		    urlBuilder.E("/drive/v3/drives");
		    urlBuilder.L('/');
		    urlBuilder.mU(driveId);
		    this.I(this.ejf, "useDomainAdminAccess", "true");
		    this.v();
		    await this.ebf.pY().ConfigureAwait(false);
		    await this.n("name", itemId, 2).ConfigureAwait(false);

		    if (restrictionFlags != 0 || unsetFlags != 0) {
		        await ebf.r("restrictions").ConfigureAwait(false);
		        await ebf.pY().ConfigureAwait(false);
		        // The combined mask picks which fields are written, and restrictionFlags gives
		        // each value. With set=1 and unset=4, adminManagedRestrictions is written true and
		        // domainUsersOnly false, and the other two are left out.
		        int combinedFlags = restrictionFlags | unsetFlags;
		        if (oX(combinedFlags, 1)) {
		            await J("adminManagedRestrictions", oX(restrictionFlags, 1)).ConfigureAwait(false);
		        }
		        if (oX(combinedFlags, 2)) {
		            await J("copyRequiresWriterPermission", oX(restrictionFlags, 2)).ConfigureAwait(false);
		        }
		        if (oX(combinedFlags, 4)) {
		            await J("domainUsersOnly", oX(restrictionFlags, 4)).ConfigureAwait(false);
		        }
		        if (oX(combinedFlags, 8)) {
		            await J("driveMembersOnly", oX(restrictionFlags, 8)).ConfigureAwait(false);
		        }
		        await ebf.pD().ConfigureAwait(false);
		    }

		    // Pairs with the first ebf.pY call above; the restrictions block has its own pY/pD
		    // pair.
		    await ebf.pD().ConfigureAwait(false);
		    await M(urlBuilder.x(), 7, ebf.J()).ConfigureAwait(false);
		}
		
		public async System.Threading.Tasks.Task WriteFileMetadataAsync(string fileName, string mimeType, DriveFileEntry fileEntry, bool includeAll)
		{
		    JsonWriter fields;
		    JsonWriter parents;

		    fields = new JsonWriter();
		    // fields is passed to every F and p call below, but ejj fills it only when includeAll
		    // is true.
		    if (includeAll)
		        this.q(this.ejj.x(), ",", fields);
		    this.v();
		    await this.ebf.pY().ConfigureAwait(false);
		    await this.c("kind", "drive#file").ConfigureAwait(false);
		    await this.c("name", fileName).ConfigureAwait(false);
		    await this.F("mimeType", mimeType, 2, fields).ConfigureAwait(false);
		    if (fileEntry != null) {
		        if (fileEntry.hp() != 1) {
		            await this.p("copyRequiresWriterPermission", fileEntry.g(), fields).ConfigureAwait(false);
		        }
		        await this.F("description", fileEntry.r(), 2, fields).ConfigureAwait(false);
		        // Empty when ejh.F() is positive; modifiedTime is written again from ejh.x() after
		        // this block.
		        await this.F("modifiedTime", this.ejh.F() > 0 ? "" : fileEntry.n(), 2, fields).ConfigureAwait(false);
		        await this.p("starred", fileEntry.hL(), fields).ConfigureAwait(false);
		        // Without includeAll, createdTime and parents are written; with it, trashed is
		        // written instead.
		        if (!includeAll) {
		            parents = new JsonWriter();
		            await this.n("createdTime", this.X.F() > 0 ? "" : fileEntry.L(), 2).ConfigureAwait(false);
		            this.q(fileEntry.z(), ",", parents);
		            await this.S("parents", parents, 2).ConfigureAwait(false);
		        }
		        if (includeAll) {
		            await this.p("trashed", fileEntry.hx(), fields).ConfigureAwait(false);
		        }
		    }
		    if (!includeAll) {
		        await this.n("createdTime", this.X.x(), 2).ConfigureAwait(false);
		    }
		    await this.F("modifiedTime", this.ejh.x(), 2, fields).ConfigureAwait(false);

		    await this.ebf.pD().ConfigureAwait(false);
		}

		public async Task CreatePermissionAsync(string fileId, PermissionRequest permissionBody)
		{
			int grantType = permissionBody.A();
			if (grantType == 0)
				return;

			TextBuffer urlBuilder = new TextBuffer();
			urlBuilder.E("/drive/v3/files");
			urlBuilder.L('/');
			urlBuilder.mU(fileId);
			urlBuilder.x("/permissions");
			// Grant types 2 and above also append the permission id, giving
			// /drive/v3/files/{fileId}/permissions/{id}.
			if (grantType >= 2) {
				urlBuilder.L('/');
				urlBuilder.mU(permissionBody.v());
			}
			this.oQ("supportsAllDrives", "true");
			this.I(this.ejf, "useDomainAdminAccess", "true");
			this.v();

			// Body fields are written only for grant types 1 and 2; type 2 writes only the role.
			if (grantType == 1 || grantType == 2) {
				this.I(this.eje, "transferOwnership", "true");
				TextBuffer emailQuery = new TextBuffer();
				await this.ebf.pY().ConfigureAwait(false);
				this.c(permissionBody.g(), emailQuery);
				await this.c("role", emailQuery.x()).ConfigureAwait(false);
				if (grantType == 1) {
					this.b(permissionBody.B(), emailQuery);
					await this.c("type", emailQuery.x()).ConfigureAwait(false);
					// A type of 1 or less sends an email address, type 2 sends a domain and
					// allowFileDiscovery, and higher types send allowFileDiscovery alone.
					if (permissionBody.B() <= 1) {
						await this.c("emailAddress", permissionBody.F()).ConfigureAwait(false);
					} else {
						if (permissionBody.B() == 2) {
							await this.c("domain", permissionBody.D()).ConfigureAwait(false);
						}
						await this.J("allowFileDiscovery", permissionBody.I()).ConfigureAwait(false);
					}
				}
				await this.ebf.pD().ConfigureAwait(false);
			}

			// Maps grant type to the send code: 1 gives 2, 2 gives 7, and any other value gives 6.
			int roleFlag = grantType == 1 ? 2 : grantType == 2 ? 7 : 6;
			await this.M(urlBuilder.x(), roleFlag, this.ebf.J()).ConfigureAwait(false);
			permissionBody.v(0);
			// Only grant type 1 reads the returned id back into the request.
			if (grantType == 1) {
				base.J("/json/id");
				permissionBody.g(base.c());
			}
		}
	}
	
	}
