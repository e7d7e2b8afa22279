using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace CloudStorage
{
    /// <summary>
    /// The Google Drive engine's members the GoogleDrive component calls that no other engine part
    /// has: its listings (resources, children, parents, permissions, revisions, changes, shared
    /// drives) with their page markers, account info, parents, trash, permissions and shared-drive
    /// members, custom requests and the upload/download streams. Requests as the Drive v3 API has
    /// them (files, permissions, revisions, changes, drives, about).
    /// </summary>
    internal partial class DriveClient
    {
        /// <summary>
        /// The setters turn null into "", so Length checks such as sharedDrive.Length never meet
        /// null.
        /// </summary>
        internal string changeMarker = "", nextChangeMarker = "", childMarker = "", resourceMarker = "", permissionMarker = "", sharedDriveMarker = "", sharedDrive = "";
        /// <summary>ListResources scope (corpora): 0 user, 1 domain, 2 drive, 3 allDrives.</summary>
        internal int listScope;
        internal NameValueList changes = new NameValueList(), children = new NameValueList(), permissions = new NameValueList(), sharedDrives = new NameValueList();
        internal NameValueList queryParams = new NameValueList();
        internal DriveAccountInfo account;
        /// <summary>OtherHeaders: header lines sent with every request.</summary>
        internal string otherHeaderLines = "";
        private string uploadMimeType = "";
        private Stream uploadStream, downloadStream;

        /// <summary>
        /// Field list asked for by the listings and lookups; ReadFile reads the same names, so a
        /// new field must be added in both places.
        /// </summary>
        private const string FileFields = "id,name,mimeType,size,description,createdTime,modifiedTime,starred,trashed,parents,driveId,copyRequiresWriterPermission";

        // ---- the component's settings ----

        internal NameValueList getQueryParams() => queryParams;
        internal NameValueList getResources() => eij;
        internal NameValueList getSharedDrives() => sharedDrives;
        internal byte[] getResourceDataB() => uploadData.ToArray();
        /// <summary>
        /// Null is stored as an empty array.
        /// </summary>
        internal void setResourceDataB(byte[] value) => uploadData.Set(value ?? new byte[0]);
        internal string getResourceMarker() => resourceMarker;
        internal void setResourceMarker(string value) => resourceMarker = value ?? "";
        internal string getResumeURL() => resumeUrl.x();
        internal void setResumeURL(string value) => resumeUrl.E(value ?? "");
        internal string getSharedDrive() => sharedDrive;
        internal void setSharedDrive(string value) => sharedDrive = value ?? "";
        internal string getSharedDriveMarker() => sharedDriveMarker;
        internal void setSharedDriveMarker(string value) => sharedDriveMarker = value ?? "";

        /// <summary>The headers of the last reply, as name/value pairs (ParsedHeaders).</summary>
        internal NameValueList xT()
        {
            NameValueList list = new NameValueList();
            // A fresh list each call, so callers editing it do not touch the stored reply headers.
            foreach (HeaderEntry h in responseHeaderList) list.Add(new NameValuePair(h.J(), h.U()));
            return list;
        }

        /// <summary>Idle: no transport action is running.</summary>
        internal bool mR() => fjy == 0;

        /// <summary>
        /// Events reach the owner only when it implements ITransportEvents; otherwise they are
        /// dropped.
        /// </summary>
        internal override void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept)
            => (owner as ITransportEvents)?.FireSSLServerAuthentication(certEncoded, certSubject, certIssuer, status, accept);
        internal override void FireSSLStatus(string message) => (owner as ITransportEvents)?.FireSSLStatus(message);
        internal override void FireStartTransfer(int direction) => (owner as ITransportEvents)?.FireStartTransfer(direction);
        internal override void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text)
            => (owner as ITransportEvents)?.FireTransfer(direction, bytesTransferred, percentDone, text);

        /// <summary>An error raised in an event handler ends the operation that fired the event.</summary>
        internal void B(ApiException error) => throw error;

        protected internal override async Task WriteAsync(string path, int action, byte[] data, int length, bool followRedirects)
        {
            // Runs before every request, so AddQueryParam values and OtherHeaders lines go with
            // each one until Reset clears them.
            foreach (NameValuePair p in queryParams) oQ(p.F(), p.E());
            // Both CRLF and LF line ends are accepted, and blank lines are dropped.
            foreach (string line in otherHeaderLines.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                int colon = line.IndexOf(':');
                // A line with no colon, or one starting with a colon, is skipped. Name and value
                // are trimmed, so "X-A : 1" sends X-A with the value "1".
                if (colon > 0) of(line.Substring(0, colon).Trim(), line.Substring(colon + 1).Trim());
            }
            await base.WriteAsync(path, action, data, length, followRedirects);
        }

        /// <summary>The error reply of the Drive API ({"error":{"code","message"}}) as the error thrown.</summary>
        protected internal override async Task ReadResponseAsync(TextBuffer body)
        {
            if (statusCode == 308) return;   // an upload session's "resume incomplete": its Range header tells how much it has
            string message = body.x();
            string text = message.TrimStart();
            // Only a body starting with '{' after leading whitespace is parsed. Any other body, or
            // JSON without error/message, goes into the message as it is.
            if (text.StartsWith("{", StringComparison.Ordinal))
            {
                O.B(message);
                await O.pX();
                if (await I("/json/error/message")) message = c();
            }
            // Every reply that reaches this point throws, 308 excepted.
            throw new ApiException(151, "HTTP protocol error. " + statusCode.ToString(CultureInfo.InvariantCulture) + ": " + message);
        }

        // ---- reading the replies ----

        private async Task<DriveFileEntry> ReadFile(string at)
        {
            DriveFileEntry e = new DriveFileEntry();
            if (await I(at + "/id")) e.id = c();
            if (await I(at + "/name")) e.name = c();
            if (await I(at + "/mimeType")) e.mimeType = c();
            if (await I(at + "/size")) e.size = W();
            if (await I(at + "/description")) e.description = c();
            if (await I(at + "/createdTime")) e.createdTime = c();
            if (await I(at + "/modifiedTime")) e.modifiedTime = c();
            if (await I(at + "/starred")) e.starred = r();
            if (await I(at + "/trashed")) e.trashed = r();
            if (await I(at + "/copyRequiresWriterPermission")) e.copyRequiresWriterPermission = r();
            if (await I(at + "/driveId")) e.driveId = c();
            if (await I(at + "/parents"))
            {
                JsonWriter parents = new JsonWriter();
                F(parents);
                // Parents are kept as one comma-separated string; ListParents and n split it
                // again.
                e.parents = string.Join(",", parents);
            }
            return e;
        }

        private static string Extension(string name)
        {
            // A dot at index 0 does not count, so ".profile" has no extension. "a.tar.gz" gives
            // "gz", and a trailing dot gives "".
            int dot = name.LastIndexOf('.');
            return dot > 0 ? name.Substring(dot + 1) : "";
        }

        /// <summary>
        /// Fired only when the owner is the GoogleDrive component.
        /// </summary>
        private void FireResource(DriveFileEntry e)
            => (owner as nsoftware.async.CloudStorage.GoogleDrive)?.FireResourceList(e.id, e.name, Extension(e.name), e.description, e.hp(), e.driveId, e.createdTime, e.modifiedTime, e.size, e.trashed);

        /// <summary>Reads the files array of a list reply into list (fired one by one); the next page token goes to marker.</summary>
        private async Task<string> ReadFiles(string array, NameValueList list)
        {
            // The list holds only the current page; earlier pages are dropped.
            list.Clear();
            // Count is 0 when the reply has no such array. Items are addressed from 1, so the
            // first is "/json/files/[1]".
            int count = await I("/json/" + array) ? p() : 0;
            for (int i = 1; i <= count; i++)
            {
                DriveFileEntry e = await ReadFile("/json/" + array + "/[" + i.ToString(CultureInfo.InvariantCulture) + "]");
                list.Add(e);
                FireResource(e);
            }
            // An empty marker means the reply had no further page.
            return await I("/json/nextPageToken") ? c() : "";
        }

        private void SharedDriveParams()
        {
            oQ("supportsAllDrives", "true");
            oQ("includeItemsFromAllDrives", "true");
            // A set shared drive overrides listScope and forces corpora "drive". A listScope
            // outside 1–3 falls back to "user".
            if (sharedDrive.Length > 0) { oQ("driveId", sharedDrive); oQ("corpora", "drive"); }
            else oQ("corpora", listScope == 1 ? "domain" : listScope == 2 ? "drive" : listScope == 3 ? "allDrives" : "user");
        }

        /// <summary>
        /// Backslashes are escaped before quotes; the other order would double the backslash added
        /// for a quote. "a'b" becomes 'a\'b', and null becomes ''.
        /// </summary>
        private static string Quoted(string text) => "'" + (text ?? "").Replace("\\", "\\\\").Replace("'", "\\'") + "'";

        // ---- resources ----

        /// <summary>Lists resources (GET files), a page from ResourceMarker; further query terms come from AddQueryParam("q", ...).</summary>
        internal async Task ListResources()
        {
            SharedDriveParams();
            oQ("fields", "nextPageToken,files(" + FileFields + ")");
            oD("pageToken", resourceMarker);
            await M("/drive/v3/files", 1, "");
            resourceMarker = await ReadFiles("files", eij);
        }

        /// <summary>Lists the children of the folders (comma-separated ids), a page from ChildMarker.</summary>
        internal async Task ListChildren(string folderIds)
        {
            c(folderIds, "Must specify a folder Id when calling this method.", true);
            StringBuilder q = new StringBuilder();
            foreach (string id in folderIds.Split(','))
                q.Append(q.Length > 0 ? " or " : "(").Append(Quoted(id.Trim())).Append(" in parents");
            q.Append(") and trashed = false");
            SharedDriveParams();
            oQ("q", q.ToString());
            oQ("fields", "nextPageToken,files(" + FileFields + ")");
            oD("pageToken", childMarker);
            await M("/drive/v3/files", 1, "");
            // The marker is replaced by the reply's token, so each call reads the next page.
            childMarker = await ReadFiles("files", children);
        }

        /// <summary>Lists the parents of a resource into Resources.</summary>
        internal async Task ListParents(string resourceId)
        {
            DriveFileEntry entry = new DriveFileEntry();
            await y(resourceId, "parents", entry);
            // Cleared only after the first lookup succeeds, so a failure there keeps the old
            // Resources.
            eij.Clear();
            // A resource with no parents leaves Resources empty. Each parent costs one request.
            foreach (string parent in entry.parents.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                DriveFileEntry p = new DriveFileEntry();
                await y(parent, FileFields, p);
                eij.Add(p);
                FireResource(p);
            }
        }

        /// <summary>Gets the information of the resources (comma-separated ids) into Resources.</summary>
        internal async Task GetResourceInfo(string resourceIds)
        {
            c(resourceIds, "Must specify a resource Id when calling this method.", true);
            // Cleared first, so an error part-way leaves only the entries read so far.
            eij.Clear();
            // Ids are split at commas and trimmed. "a, b" makes two requests.
            foreach (string id in resourceIds.Split(','))
            {
                DriveFileEntry e = new DriveFileEntry();
                await y(id.Trim(), FileFields, e);
                eij.Add(e);
                FireResource(e);
            }
        }

        /// <summary>Updates the resource's metadata (PATCH files/{id}) from its entry in Resources (UpdateResourceFields limits the fields).</summary>
        internal async Task eq(string resourceId)
        {
            c(resourceId, "Must specify a resource Id when calling this method.", true);
            DriveFileEntry entry = null;
            // The first entry whose id matches exactly (ordinal) is used.
            foreach (DriveFileEntry e in eij) if (e.id == resourceId) { entry = e; break; }
            if (entry == null) throw new ApiException(202, "The resource to update must be in Resources.");
            // Sets the body that ebf.J() is sent with below.
            await WriteFileMetadataAsync(entry.name, entry.mimeType, entry, true);
            oQ("supportsAllDrives", "true");
            await M("/drive/v3/files/" + Uri.EscapeDataString(resourceId), 7, ebf.J());
        }

        private async Task PatchParents(string resourceId, string add, string remove)
        {
            c(resourceId, "Must specify a resource Id when calling this method.", true);
            oD("addParents", add);
            oD("removeParents", remove);
            oQ("supportsAllDrives", "true");
            // The empty JSON body changes no metadata field; the change rides on addParents and
            // removeParents.
            await M("/drive/v3/files/" + Uri.EscapeDataString(resourceId), 7, "{}");
        }

        /// <summary>AddParents.</summary>
        internal Task F(string resourceId, string parentIds) => PatchParents(resourceId, parentIds, "");
        /// <summary>RemoveParents.</summary>
        internal Task E(string resourceId, string parentIds) => PatchParents(resourceId, "", parentIds);
        /// <summary>MoveResource: the new parents replace all the current ones.</summary>
        internal async Task n(string resourceId, string newParentIds)
        {
            DriveFileEntry entry = new DriveFileEntry();
            await y(resourceId, "parents", entry);
            // Two requests: the parents read by the first are the ones the second removes.
            await PatchParents(resourceId, newParentIds, entry.parents);
        }

        private Task PatchTrashed(string resourceId, bool trashed)
        {
            c(resourceId, "Must specify a resource Id when calling this method.", true);
            oQ("supportsAllDrives", "true");
            return M("/drive/v3/files/" + Uri.EscapeDataString(resourceId), 7, trashed ? "{\"trashed\":true}" : "{\"trashed\":false}");
        }

        /// <summary>TrashResource.</summary>
        internal Task eA(string resourceId) => PatchTrashed(resourceId, true);
        /// <summary>RestoreResource.</summary>
        internal Task er(string resourceId) => PatchTrashed(resourceId, false);

        /// <summary>AddQueryParam: sent with every later request.</summary>
        internal Task k(string name, string value)
        {
            // Duplicates are kept and all sent. The list lasts until Reset.
            queryParams.Add(new NameValuePair(name, value ?? ""));
            return Task.FromResult(0);
        }

        // ---- upload and download ----

        /// <summary>UploadFile: the local file, the upload stream or ResourceData as a new resource of the given type.</summary>
        internal async Task<string> H(string fileName, string mimeType)
        {
            // The stream is copied from its current position and replaces ResourceData.
            if (uploadStream != null)
            {
                MemoryStream copy = new MemoryStream();
                await uploadStream.CopyToAsync(copy);
                uploadData.Set(copy.ToArray());
            }
            uploadMimeType = mimeType ?? "";
            // The finally clears the type even on failure, so it applies to this upload only.
            try { return await CreateFileAsync(fileName, null); }
            finally { uploadMimeType = ""; }
        }

        /// <summary>GetUploadStatus: asks the session (ResumeURL) how much it has; StartByte is then where the upload goes on.</summary>
        internal async Task GetUploadStatus()
        {
            if (resumeUrl.F() == 0) throw new ApiException(609, "ResumeURL must be set before calling this method.");
            of("Content-Range", "bytes */" + FG(uploadData).ToString(CultureInfo.InvariantCulture));
            await WriteAsync(resumeUrl.x(), 5, new byte[0], 0, false);
            // Stays 0 when the reply has no Range header. "bytes=0-524287" gives 524288.
            StartByte = 0;
            foreach (HeaderEntry h in responseHeaderList)
                if (string.Equals(h.J(), "Range", StringComparison.OrdinalIgnoreCase))
                {
                    string range = h.U();
                    int dash = range.LastIndexOf('-');
                    if (dash >= 0 && long.TryParse(range.Substring(dash + 1), NumberStyles.Integer, CultureInfo.InvariantCulture, out long last)) StartByte = last + 1;
                }
        }

        internal Task FF(Stream stream) { uploadStream = stream; return Task.FromResult(0); }
        internal Task J(Stream stream) { downloadStream = stream; return Task.FromResult(0); }

        /// <summary>DownloadFile, into the download stream when one is set.</summary>
        internal async Task DownloadFile(string resourceId, string mimeType)
        {
            await Z(resourceId, mimeType);
            // Only then are the received bytes, taken from the buffer behind ResourceData, written
            // to the stream.
            if (downloadStream != null && x().Length == 0)
            {
                byte[] data = uploadData.ToArray();
                await downloadStream.WriteAsync(data, 0, data.Length);
            }
        }

        // ---- permissions ----

        private static readonly string[] roleNames = { "owner", "organizer", "fileOrganizer", "reader", "writer", "commenter" };
        private static readonly string[] typeNames = { "user", "group", "domain", "anyone" };

        private async Task<DrivePermissionEntry> ReadPermission(string at)
        {
            DrivePermissionEntry p = new DrivePermissionEntry();
            if (await I(at + "/id")) p.id = c();
            if (await I(at + "/role")) p.role = c();
            if (await I(at + "/type")) p.type = c();
            if (await I(at + "/emailAddress")) p.emailAddress = c();
            if (await I(at + "/domain")) p.domain = c();
            if (await I(at + "/allowFileDiscovery")) p.allowFileDiscovery = r();
            return p;
        }

        /// <summary>Lists the permissions of a resource (or shared drive), a page from PermissionMarker.</summary>
        internal async Task ListPermissions(string resourceId)
        {
            c(resourceId, "Must specify a resource Id when calling this method.", true);
            oQ("supportsAllDrives", "true");
            I(ejf, "useDomainAdminAccess", "true");
            oD("pageToken", permissionMarker);
            await M("/drive/v3/files/" + Uri.EscapeDataString(resourceId) + "/permissions", 1, "");
            permissions.Clear();
            int count = await I("/json/permissions") ? p() : 0;
            for (int i = 1; i <= count; i++) permissions.Add(await ReadPermission("/json/permissions/[" + i.ToString(CultureInfo.InvariantCulture) + "]"));
            permissionMarker = await I("/json/nextPageToken") ? c() : "";
        }

        /// <summary>Gets one permission into Permissions.</summary>
        internal async Task GetPermissionInfo(string resourceId, string permissionId)
        {
            c(resourceId, "Must specify a resource Id when calling this method.", true);
            c(permissionId, "Must specify a permission Id when calling this method.", true);
            oQ("supportsAllDrives", "true");
            await M("/drive/v3/files/" + Uri.EscapeDataString(resourceId) + "/permissions/" + Uri.EscapeDataString(permissionId), 1, "");
            permissions.Clear();
            permissions.Add(await ReadPermission("/json"));
        }

        /// <summary>UpdatePermissions: each permission of Permissions with an action is created, has its role updated, or is deleted.</summary>
        internal async Task eL(string resourceId)
        {
            c(resourceId, "Must specify a resource Id when calling this method.", true);
            foreach (DrivePermissionEntry p in permissions)
            {
                if (p.action == 0) continue;
                PermissionRequest request = new PermissionRequest { action = p.action, id = p.id, email = p.emailAddress, domain = p.domain, allowFileDiscovery = p.allowFileDiscovery };
                // IndexOf is case-sensitive; a name not listed gives -1.
                request.role = Array.IndexOf(roleNames, p.role);
                request.type = Array.IndexOf(typeNames, p.type);
                await CreatePermissionAsync(resourceId, request);
                // For action 1 the new id is stored back, so the entry can later be updated or
                // deleted.
                if (p.action == 1) p.id = request.id;
                // Reset per entry, so after a failure a second call goes on with the entries still
                // pending instead of repeating the done ones.
                p.action = 0;
            }
        }

        /// <summary>AddSharedDriveMember: a permission of the shared drive; its id is returned.</summary>
        internal async Task<string> U(string sharedDriveId, int role, int permissionType, string email)
        {
            c(sharedDriveId, "Must specify a shared drive Id when calling this method.", true);
            // The one text argument fills both email and domain, so it serves whichever the
            // permission type reads.
            PermissionRequest request = new PermissionRequest { action = 1, role = role, type = permissionType, email = email ?? "", domain = email ?? "" };
            await CreatePermissionAsync(sharedDriveId, request);
            return request.id;
        }

        /// <summary>RemoveSharedDriveMember.</summary>
        internal Task S(string sharedDriveId, string permissionId)
        {
            c(sharedDriveId, "Must specify a shared drive Id when calling this method.", true);
            c(permissionId, "Must specify a permission Id when calling this method.", true);
            return CreatePermissionAsync(sharedDriveId, new PermissionRequest { action = 3, id = permissionId });
        }

        // ---- revisions and changes ----

        /// <summary>ListRevisions: the revisions of a file into Resources (id, name as originalFilename, modified time, size).</summary>
        internal async Task ey(string fileId)
        {
            c(fileId, "Must specify a resource Id when calling this method.", true);
            await M("/drive/v3/files/" + Uri.EscapeDataString(fileId) + "/revisions", 1, "");
            eij.Clear();
            int count = await I("/json/revisions") ? p() : 0;
            for (int i = 1; i <= count; i++)
            {
                string at = "/json/revisions/[" + i.ToString(CultureInfo.InvariantCulture) + "]";
                DriveFileEntry e = new DriveFileEntry();
                if (await I(at + "/id")) e.id = c();
                // A revision has no name of its own, so originalFilename stands in.
                if (await I(at + "/originalFilename")) e.name = c();
                if (await I(at + "/mimeType")) e.mimeType = c();
                if (await I(at + "/modifiedTime")) e.modifiedTime = c();
                if (await I(at + "/size")) e.size = W();
                eij.Add(e);
                FireResource(e);
            }
        }

        /// <summary>GetCurrentChangeMarker: the start page token of changes goes to ChangeMarker.</summary>
        internal async Task GetCurrentChangeMarkerAsync()
        {
            oQ("supportsAllDrives", "true");
            if (sharedDrive.Length > 0) oQ("driveId", sharedDrive);
            await M("/drive/v3/changes/startPageToken", 1, "");
            // Empty when the reply has no start token.
            changeMarker = await I("/json/startPageToken") ? c() : "";
        }

        /// <summary>ListChanges from ChangeMarker: a further page goes to ChangeMarker, the new start token to NextChangeMarker.</summary>
        internal async Task ListChanges()
        {
            // On the last page ChangeMarker becomes empty and NextChangeMarker holds the token.
            // The caller must copy it into ChangeMarker, or the next call fails this check.
            c(changeMarker, "ChangeMarker must be set before calling this method.", true);
            oQ("pageToken", changeMarker);
            oQ("supportsAllDrives", "true");
            oQ("includeItemsFromAllDrives", "true");
            if (sharedDrive.Length > 0) oQ("driveId", sharedDrive);
            await M("/drive/v3/changes", 1, "");
            changes.Clear();
            int count = await I("/json/changes") ? p() : 0;
            for (int i = 1; i <= count; i++)
            {
                string at = "/json/changes/[" + i.ToString(CultureInfo.InvariantCulture) + "]";
                DriveChangeEntry ch = new DriveChangeEntry();
                if (await I(at + "/changeType")) ch.changeType = c();
                if (await I(at + "/fileId")) ch.resourceId = c();
                if (await I(at + "/driveId")) ch.sharedDriveId = c();
                if (await I(at + "/time")) ch.time = c();
                if (await I(at + "/removed")) ch.removed = r();
                // Only changes whose reply carries a file object get a resource.
                if (await I(at + "/file")) ch.resource = await ReadFile(at + "/file");
                changes.Add(ch);
            }
            changeMarker = await I("/json/nextPageToken") ? c() : "";
            nextChangeMarker = await I("/json/newStartPageToken") ? c() : "";
        }

        // ---- account ----

        /// <summary>GetAccountInfo (GET about) into Account.</summary>
        internal async Task GetAccountInfoAsync()
        {
            oQ("fields", "user,storageQuota");
            await M("/drive/v3/about", 1, "");
            DriveAccountInfo info = new DriveAccountInfo();
            if (await I("/json/user/displayName")) info.displayName = c();
            if (await I("/json/user/emailAddress")) info.emailAddress = c();
            if (await I("/json/user/permissionId")) info.permissionId = c();
            if (await I("/json/storageQuota/limit")) info.limit = W();
            if (await I("/json/storageQuota/usage")) info.usage = W();
            if (await I("/json/storageQuota/usageInDrive")) info.usageInDrive = W();
            if (await I("/json/storageQuota/usageInDriveTrash")) info.usageInDriveTrash = W();
            // Replaced only after the whole reply is read; a failed request keeps the previous
            // Account.
            account = info;
        }

        // ---- shared drives ----

        private async Task<SharedDriveEntry> ReadDrive(string at)
        {
            SharedDriveEntry d = new SharedDriveEntry();
            if (await I(at + "/id")) d.id = c();
            if (await I(at + "/name")) d.name = c();
            if (await I(at + "/createdTime")) d.createdTime = c();
            if (await I(at + "/hidden")) d.hidden = r();
            string[] flags = { "adminManagedRestrictions", "copyRequiresWriterPermission", "domainUsersOnly", "driveMembersOnly" };
            for (int i = 0; i < flags.Length; i++)
                if (await I(at + "/restrictions/" + flags[i]) && r()) d.restrictions |= 1 << i;
            return d;
        }

        private void FireDrive(SharedDriveEntry d)
            => (owner as nsoftware.async.CloudStorage.GoogleDrive)?.FireSharedDriveList(d.id, d.name, d.createdTime, d.hidden, 0, d.restrictions);

        /// <summary>ListSharedDrives, a page from SharedDriveMarker.</summary>
        internal async Task kV()
        {
            I(ejf, "useDomainAdminAccess", "true");
            oD("pageToken", sharedDriveMarker);
            await M("/drive/v3/drives", 1, "");
            sharedDrives.Clear();
            int count = await I("/json/drives") ? p() : 0;
            for (int i = 1; i <= count; i++)
            {
                SharedDriveEntry d = await ReadDrive("/json/drives/[" + i.ToString(CultureInfo.InvariantCulture) + "]");
                sharedDrives.Add(d);
                FireDrive(d);
            }
            // Empty when no further page is left.
            sharedDriveMarker = await I("/json/nextPageToken") ? c() : "";
        }

        /// <summary>GetSharedDriveInfo into SharedDrives.</summary>
        internal async Task GetSharedDriveInfo(string sharedDriveId)
        {
            c(sharedDriveId, "Must specify a shared drive Id when calling this method.", true);
            I(ejf, "useDomainAdminAccess", "true");
            await M("/drive/v3/drives/" + Uri.EscapeDataString(sharedDriveId), 1, "");
            sharedDrives.Clear();
            SharedDriveEntry d = await ReadDrive("/json");
            sharedDrives.Add(d);
            FireDrive(d);
        }

        /// <summary>ToggleSharedDriveHidden (POST drives/{id}/hide or /unhide).</summary>
        internal Task v(string sharedDriveId, bool hidden)
        {
            c(sharedDriveId, "Must specify a shared drive Id when calling this method.", true);
            return M("/drive/v3/drives/" + Uri.EscapeDataString(sharedDriveId) + (hidden ? "/hide" : "/unhide"), 2, "");
        }

        // ---- the rest ----

        /// <summary>SendCustomRequest: any method on a path (relative to the service URL) or URL; the reply is read as for any request.</summary>
        internal Task N(string httpMethod, string requestPath, string requestBody)
        {
            oP(requestPath, "Must specify a request path when calling this method.");
            int action = E(httpMethod, 1);
            return M(requestPath, action, requestBody ?? "");
        }

        /// <summary>CalcAuthorization: the token of the OAuth settings (a code or refresh token already given) without a browser.</summary>
        internal async Task CalcAuthorizationAsync()
        {
            await ejl.M(false);
            ev(ejl.r());
        }

        /// <summary>Reset: the engine's listings, markers and request state are dropped.</summary>
        internal Task ja()
        {
            // Empty markers make the next listings start from the first page.
            changeMarker = nextChangeMarker = childMarker = resourceMarker = permissionMarker = sharedDriveMarker = sharedDrive = otherHeaderLines = "";
            listScope = 0;
            changes.Clear(); children.Clear(); permissions.Clear(); sharedDrives.Clear(); eij.Clear(); queryParams.Clear();
            account = null;
            uploadData.Clear();
            resumeUrl.T();
            uploadStream = downloadStream = null;
            StartByte = 0;
            localFile = "";
            jQ("");
            return Task.FromResult(0);
        }
    }
}
