using System;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;

namespace CloudStorage
{
    /// <summary>
    /// The part of the Dropbox engine (API v2) its other files lean on: its constructor and
    /// settings, resource path checks, metadata and folder listing requests with their cursors,
    /// copy/move, shared links, downloads, the upload arguments and the delete and shared-link
    /// listing state machines' fields and kick-off methods. Requests go through SendRequest (the
    /// Dropbox-API-Path-Root/Select-User headers, the OAuth token); errors through ParseErrorResponse.
    /// </summary>
    internal partial class DropboxClient
    {
        /// <summary>The OAuth client of the Authorize flow.</summary>
        internal OAuthClient ContentReader;
        /// <summary>Account: home namespace (NamespaceId), home path (PathText), root namespace (ArgText) and space usage.</summary>
        internal UploadOptions ecp = new UploadOptions();
        /// <summary>Resources (UploadSession) and shared links (RetryState2) of the last listing.</summary>
        internal NameValueList ecq = new NameValueList(), ecr = new NameValueList();
        /// <summary>Extra query parameters added to every request.</summary>
        internal NameValueList j = new NameValueList();
        /// <summary>AllowCopySharedFolders, AllowFolderDownloads, AllowOwnershipTransfers, IncludeMounted, MuteFileUploads.</summary>
        internal bool ecs, ect, ecu, ecz = true, edb;
        /// <summary>DownloadType: 0 the content, 1 a thumbnail, 2 a preview.</summary>
        internal int ecy;
        /// <summary>DateFormat of the times reported (empty: as the service sends them).</summary>
        internal TextBuffer ecx = new TextBuffer();
        /// <summary>AddDropboxPathHeaders and the root/namespace/team member the headers name.</summary>
        internal bool HasPathRoot = true;
        internal TextBuffer PathRootBuffer = new TextBuffer(), NamespaceIdBuffer = new TextBuffer(), SelectUserBuffer = new TextBuffer();
        /// <summary>The next request goes without Authorization / without a content type; UploadFile keeps the headers.</summary>
        internal bool HasPendingBody, HasPendingHeaders, IsHeaderReset;
        /// <summary>The access token set by the caller (with one, no OAuth token is fetched), the upload session id.</summary>
        internal TextBuffer SessionIdBuffer = new TextBuffer(), SessionId = new TextBuffer();
        /// <summary>The upload data when no local file or stream is set.</summary>
        internal ByteBuffer2 UploadOptions = new ByteBuffer2();
        /// <summary>Cursors: of the folder listing, its continuation (ListFolderPage), the change marker, the shared-link listing.</summary>
        internal TextBuffer folderCursor = new TextBuffer(), listFolderCursor = new TextBuffer(), changeMarker = new TextBuffer(), sharedLinkCursor = new TextBuffer();
        private int lastListMode = -1;

        public DropboxClient(object owner, object context) : base(owner, context)
        {
            ContentReader = new OAuthClient(null, context, this);
            ContentReader.B("https://www.dropbox.com/oauth2/authorize", "https://api.dropboxapi.com/oauth2/token", "");
            JJ("application/json");
        }

        /// <summary>Every request of the engine goes through SendRequest.</summary>
        protected internal override Task WriteAsync(string path, int action, byte[] data, int length, bool followRedirects)
            => SendRequest(path, action, data, length, followRedirects);

        /// <summary>Config settings are answered by L.</summary>
        protected internal override Task<string> ExecuteRequestAsync(CommandRequest request) => L(request);

        /// <summary>An error reply is read by ParseErrorResponse.</summary>
        protected internal override Task ReadResponseAsync(TextBuffer body) => ParseErrorResponse(body);

        /// <summary>Resets the base and the engine's settings.</summary>
        private async Task Ne()
        {
            await ConnectAsync();
            ecs = ect = ecu = edb = t = a = i = edc = HasPendingBody = HasPendingHeaders = IsHeaderReset = false;
            ecz = HasPathRoot = true;
            ecy = ecw = edl = edm = listRevisionsMode = 0;
            edn = 1;
            eda = maxRevisionResults = maxSearchResults = lastListMode = -1;
            foreach (TextBuffer b in new[] { h, o, Y, C, ecx, PathRootBuffer, NamespaceIdBuffer, SelectUserBuffer, SessionIdBuffer, SessionId, folderCursor, listFolderCursor, changeMarker, sharedLinkCursor }) b.T();
            ecp.Reset();
            ecq.Clear();
            ecr.Clear();
            j.Clear();
            UploadOptions.g();
            JJ("application/json");
        }

        // ---- resource names ----

        /// <summary>
        /// Checks a resource value into result: empty (the root, when allowed), an id path
        /// ("id:x/rest"), an id, a revision ("rev:x") as given; else a path, with a leading '/'.
        /// A trailing '/' is dropped first. Anything else is error 604.
        /// </summary>
        internal void V(string name, string value, bool path, bool idPath, bool id, bool revision, bool empty, TextBuffer result)
        {
            string v = value ?? "";
            if (v.EndsWith("/", StringComparison.Ordinal)) v = v.Substring(0, v.Length - 1);
            if (empty && v.Length == 0 || idPath && mK(v) || id && v.Length > 3 && v.StartsWith("id:", StringComparison.Ordinal) && v.IndexOf('/') < 0
                || revision && v.Length > 4 && v.StartsWith("rev:", StringComparison.Ordinal))
            {
                result.E(v);
                return;
            }
            if (path && v.Length > 0)
            {
                string p = v[0] == '/' ? v : "/" + v;
                if (p.Length > 1 && p.IndexOf("id:", StringComparison.Ordinal) < 0) { result.E(p); return; }
            }
            result.T();
            throw new ApiException(604, "Invalid value \"" + value + "\" provided for the '" + name + "' parameter.");
        }

        /// <summary>An id path: "id:" then an id, then a path after a '/'.</summary>
        private bool mK(string value) => value.Length > 6 && value.StartsWith("id:", StringComparison.Ordinal) && value.IndexOf('/', 4) >= 4;

        private static readonly string[] Visibilities = { "public", "team_only", "password", "team_and_password", "shared_folder_only" };
        /// <summary>The API name of a link visibility.</summary>
        private void p(int visibility, TextBuffer name) => name.E(visibility > 0 && visibility < Visibilities.Length ? Visibilities[visibility] : "public");
        /// <summary>The link visibility of an API name (4 for one not known).</summary>
        private int mm(string name)
        {
            int index = Array.IndexOf(Visibilities, name);
            return index < 0 ? 4 : index;
        }
        /// <summary>Thumbnail format, mode and size names.</summary>
        private void D(int format, TextBuffer name) => name.E(format == 1 ? "png" : "jpeg");
        private void K(int mode, TextBuffer name) => name.E(mode == 1 ? "bestfit" : mode == 2 ? "fitone_bestfit" : "strict");
        private void I(int size, TextBuffer name)
        {
            string[] sizes = { "w32h32", "w64h64", "w128h128", "w256h256", "w480h320", "w640h480", "w960h640", "w1024h768", "w2048h1536" };
            name.E(size >= 0 && size < sizes.Length ? sizes[size] : "w64h64");
        }

        /// <summary>A time the service sends (ISO 8601, UTC) in the format given (none: as sent).</summary>
        private string K(string value, string serviceFormat, string format)
        {
            if (string.IsNullOrEmpty(value) || string.IsNullOrEmpty(format)) return value;
            if (!DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out DateTime time)) return value;
            return time.ToString(format, CultureInfo.InvariantCulture);
        }

        /// <summary>The request URL: url with the extra parameters (KO) and the query parameters added.</summary>
        private void z(string url, TextBuffer result)
        {
            foreach (object p in j) ifg.Add(p);
            result.E(BuildUrl(url));
        }

        /// <summary>A number member of the JSON body.</summary>
        private Task F(string name, int value) => ebf.J(name, value.ToString(CultureInfo.InvariantCulture), 1);

        // ---- requests ----

        /// <summary>Reads the metadata of path into result (get_metadata).</summary>
        private async Task S(string path, UploadSession result)
        {
            v();
            await ebf.pY();
            await c("path", path);
            await J("include_deleted", t);
            await ebf.pD();
            await M("https://api.dropboxapi.com/2/files/get_metadata", 2, ebf.J());
            await ParseFileMetadataAsync("/json", result);
        }

        /// <summary>The metadata of path: from the last listing when it holds it (by lower-case path, id or name), else asked for.</summary>
        private Task U(string path, UploadSession result)
        {
            foreach (object o in ecq)
                if (o is UploadSession e && (string.Equals(path, e.SessionId(), StringComparison.OrdinalIgnoreCase) || path == e.RevText()))
                {
                    result.CopyFrom(e);
                    return Task.FromResult(0);
                }
            return S(path, result);
        }

        /// <summary>Copies (copy_v2) or moves (move_v2) a resource.</summary>
        private async Task l(string from, string to, bool copy)
        {
            v();
            await ebf.pY();
            await c("from_path", from);
            await c("to_path", to);
            await J("autorename", edc);
            await J(copy ? "allow_shared_folder" : "allow_ownership_transfer", copy ? ecs : ecu);
            await ebf.pD();
            await M(copy ? "https://api.dropboxapi.com/2/files/copy_v2" : "https://api.dropboxapi.com/2/files/move_v2", 2, ebf.J());
        }

        /// <summary>
        /// Lists entries: mode 0 a folder page (going on from the folder cursor, else the change
        /// marker), 1 the next page of ListFolderPage (its cursor), 2 a file's revisions. The cursor
        /// of the reply is kept while has_more is set; a folder listing's last cursor becomes the
        /// change marker.
        /// </summary>
        private async Task u(int mode, string path, string query)
        {
            bool continued = false;
            string url;
            v();
            await ebf.pY();
            if (mode == 2)
            {
                TextBuffer name = new TextBuffer();
                int byId = listRevisionsMode != 0 ? listRevisionsMode : path.StartsWith("id:", StringComparison.Ordinal) && path.IndexOf('/') < 0 ? 2 : 1;
                url = "https://api.dropboxapi.com/2/files/list_revisions";
                await c("path", path);
                await c("mode", byId == 2 ? "id" : "path");
                if (maxRevisionResults > 0) await F("limit", maxRevisionResults);
            }
            else
            {
                TextBuffer cursor = mode == 1 ? listFolderCursor : folderCursor.F() > 0 ? folderCursor : changeMarker;
                continued = (mode == 1 ? listFolderCursor : folderCursor).F() > 0;
                url = "https://api.dropboxapi.com/2/files/list_folder";
                if (cursor.F() > 0)
                {
                    url += "/continue";
                    await c("cursor", cursor.x());
                }
                else
                {
                    await c("path", path);
                    await J("recursive", i);
                    await J("include_deleted", t);
                    await J("include_mounted_folders", ecz);
                    if (eda > 0) await F("limit", eda);
                }
            }
            await ebf.pD();
            await M(url, 2, ebf.J());
            if (lastListMode != mode || !continued) ecq.Clear();
            await ParseFolderListAsync();
            if (mode != 2)
            {
                bool more = await I("/json/has_more") && r();
                string next = await I("/json/cursor") ? c() : "";
                if (mode == 0)
                {
                    folderCursor.E(more ? next : "");
                    changeMarker.E(more ? "" : next);
                }
                else listFolderCursor.E(more ? next : "");
            }
            lastListMode = mode;
        }

        /// <summary>The change marker (get_latest_cursor's cursor).</summary>
        private void T(string cursor) => changeMarker.E(cursor);

        /// <summary>The account (get_current_account): home namespace and path, root namespace.</summary>
        private async Task mJ(UploadOptions account)
        {
            if (await I("/json/root_info/home_namespace_id")) account.NamespaceId(c());
            if (await I("/json/root_info/home_path")) account.PathText(c());
            if (await I("/json/root_info/root_namespace_id")) account.ArgText(c());
        }

        /// <summary>
        /// Downloads the reply of url (a POST with the "arg" set) into the local file, the stream or
        /// the data; from StartByte on with a Range when it is set.
        /// </summary>
        private async Task c(string url, bool content)
        {
            string saved = mz();
            try
            {
                if (StartByte > 0)
                {
                    string lines = saved;
                    if (lines.Length > 0 && !lines.EndsWith("\r\n", StringComparison.Ordinal)) lines += "\r\n";
                    Jb(lines + "Range: bytes=" + StartByte.ToString(CultureInfo.InvariantCulture) + "-\r\n");
                }
                HasPendingHeaders = true;
                await T(url, 2, "", false);
            }
            finally { Jb(saved); }
            if (ifd != null) await ifd.WriteAsync(responseBytes, 0, responseBytes.Length);
            else await B(UploadOptions, content);
        }

        /// <summary>
        /// The "arg" of an upload: the path, the write mode ("update" with IfRevision, "overwrite"
        /// when the local file may be overwritten, else "add"), autorename, client_modified and mute;
        /// committing a session (offset > 0, resuming) nests them under "commit" beside the cursor.
        /// </summary>
        private async Task H(string path, string name, long offset, TextBuffer args)
        {
            bool commit = offset > 0 && ResumeEnabled;
            if (commit && SessionId.F() == 0) throw new ApiException(508, "UploadSessionId must be set before attempting to commit a resumable upload.");
            v();
            await ebf.pY();
            if (commit)
            {
                await ebf.r("cursor");
                await ebf.pY();
                await c("session_id", SessionId.x());
                await ebf.J("offset", offset.ToString(CultureInfo.InvariantCulture), 1);
                await ebf.pD();
                await ebf.r("commit");
                await ebf.pY();
            }
            await c("path", path);
            string mode = C.F() > 0 ? "update" : !edc && T() ? "overwrite" : "add";
            if (mode == "update")
            {
                await ebf.r("mode");
                await ebf.pY();
                await c(".tag", mode);
                await c("update", C.x());
                await ebf.pD();
            }
            else await c("mode", mode);
            await J("autorename", edc);
            await n("client_modified", h.x(), 2);
            await J("mute", edb);
            await ebf.pD();
            if (commit) await ebf.pD();
            args.E(ebf.J());
        }

        // ---- listings ----

        private void FireResourceList(string id, string name, string pathLower, int type, string modified, long size, int access, string revision, string contentHash, bool deleted) { }
        private void FireSharedLinkList(string url, string name, string id, string pathLower, int type, int visibility, string expires) { }

        /// <summary>Deletes a resource (delete_v2, or permanently_delete).</summary>
        public Task DeleteResource(string path)
        {
            DeleteStateMachine machine = new DeleteStateMachine { Owner = this, Path = path, Builder = System.Runtime.CompilerServices.AsyncTaskMethodBuilder.Create(), State = -1 };
            machine.Builder.Start(ref machine);
            return machine.Builder.Task;
        }
        /// <summary>Downloads a resource (a folder as a zip archive; a thumbnail or preview by DownloadType).</summary>
        public Task DownloadResource(string path)
        {
            DownloadStateMachine machine = new DownloadStateMachine { Owner = this, Path = path, Builder = System.Runtime.CompilerServices.AsyncTaskMethodBuilder.Create(), State = -1 };
            machine.Builder.Start(ref machine);
            return machine.Builder.Task;
        }
        /// <summary>Reads the account and its space usage.</summary>
        public Task RefreshAccountInfo()
        {
            AccountLoadStateMachine machine = new AccountLoadStateMachine { Owner = this, Builder = System.Runtime.CompilerServices.AsyncTaskMethodBuilder.Create(), State = -1 };
            machine.Builder.Start(ref machine);
            return machine.Builder.Task;
        }
        /// <summary>Takes a folder's latest cursor as the change marker (get_latest_cursor).</summary>
        public Task ListFolder(string path)
        {
            ListFolderStateMachine machine = new ListFolderStateMachine { Owner = this, Path = path, Builder = System.Runtime.CompilerServices.AsyncTaskMethodBuilder.Create(), State = -1 };
            machine.Builder.Start(ref machine);
            return machine.Builder.Task;
        }
        /// <summary>Reads a resource's metadata into the resource list.</summary>
        public Task GetMetadata(string path)
        {
            FetchResourceStateMachine machine = new FetchResourceStateMachine { Owner = this, Path = path, Builder = System.Runtime.CompilerServices.AsyncTaskMethodBuilder.Create(), State = -1 };
            machine.Builder.Start(ref machine);
            return machine.Builder.Task;
        }
        /// <summary>A page of a folder listing (going on from the folder cursor or the change marker).</summary>
        public Task ListFolderPage(string path)
        {
            FolderCheckStateMachine machine = new FolderCheckStateMachine { Owner = this, Path = path, Builder = System.Runtime.CompilerServices.AsyncTaskMethodBuilder.Create(), State = -1 };
            machine.Builder.Start(ref machine);
            return machine.Builder.Task;
        }
        /// <summary>The next page of ListFolderPage's listing.</summary>
        public Task ContinueListFolder(string path)
        {
            FolderFetchStateMachine machine = new FolderFetchStateMachine { Owner = this, Path = path, Builder = System.Runtime.CompilerServices.AsyncTaskMethodBuilder.Create(), State = -1 };
            machine.Builder.Start(ref machine);
            return machine.Builder.Task;
        }
        /// <summary>The revisions of a file.</summary>
        public Task ListRevisions(string path)
        {
            FileResourceStateMachine machine = new FileResourceStateMachine { Owner = this, Path = path, Builder = System.Runtime.CompilerServices.AsyncTaskMethodBuilder.Create(), State = -1 };
            machine.Builder.Start(ref machine);
            return machine.Builder.Task;
        }
        /// <summary>Lists the shared links of a resource (all with none given), going on from the shared-link cursor.</summary>
        public Task ListSharedLinks(string path)
        {
            CursorStateMachine machine = new CursorStateMachine { Owner = this, Path = path, Builder = System.Runtime.CompilerServices.AsyncTaskMethodBuilder.Create(), State = -1 };
            machine.Builder.Start(ref machine);
            return machine.Builder.Task;
        }

        private sealed partial class DeleteStateMachine
        {
            public int State;
            public System.Runtime.CompilerServices.AsyncTaskMethodBuilder Builder;
            public string Path;
            public DropboxClient Owner;
            private TextBuffer args;
            private System.Runtime.CompilerServices.TaskAwaiter awaiter;
        }
    }
}
