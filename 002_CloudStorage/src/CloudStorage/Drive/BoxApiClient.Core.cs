using System;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;

namespace CloudStorage
{
    /// <summary>
    /// BoxApiClient's constructor, settings and their defaults, the resource id rules
    /// ("f:" files, "d:" folders), the requests its files call (resource URLs, reads, listings,
    /// updates, metadata, simple and session uploads), the engine hooks of DriveClientBase (sending,
    /// error replies, Reset, Config) and TextResultRunner's MoveNext (UploadFile).
    /// </summary>
    internal partial class BoxApiClient
    {
        private const string Api = "https://api.box.com/2.0";
        /// <summary>The resources of the last listing or read (MetadataSink).</summary>
        internal NameValueList dls = new NameValueList();
        /// <summary>Query parameters added to every request (AddQueryParam).</summary>
        internal NameValueList resources = new NameValueList();
        /// <summary>The metadata operations (JSON Patch objects) UpdateMetadata sends.</summary>
        internal JsonWriter metadataOps = new JsonWriter();
        /// <summary>ResumeURL (the upload session), RetryAfter, ClientCreatedTime, ClientModifiedTime, VersionId, UploadTempFile, CreateLinkExpiration, DefaultResourceFields.</summary>
        internal TextBuffer dmc = new TextBuffer(), dmd = new TextBuffer(), dmg = new TextBuffer(), dmh = new TextBuffer(), dmo = new TextBuffer(), dlw = new TextBuffer(), dlx = new TextBuffer();
        internal new TextBuffer u = new TextBuffer();
        private readonly TextBuffer resourceMarker = new TextBuffer(), searchMarker = new TextBuffer(), versionMarker = new TextBuffer();
        /// <summary>The data uploaded or downloaded when no local file is set.</summary>
        internal ByteBuffer2 dma = new ByteBuffer2();
        internal OAuthClient dmk;
        /// <summary>CreateLinkAllowDownloads, HashSimpleUploads.</summary>
        internal bool dlv, dly;
        /// <summary>The next request goes without Content-Type (isActive), without the stored query parameters (isResumed); isDisposed keeps both for a follow-up request.</summary>
        internal bool isActive, isResumed, isDisposed;
        private bool closeStream = true;
        private int createLinkAccess, maxResults, maxSearchResults, thumbnailFormat, thumbnailSize, lastListMode;
        private readonly Account dlp = new Account();
        private IFileSource eventSink;

        /// <summary>The signed-in account (AccountMaxFileSize).</summary>
        private sealed class Account
        {
            internal long maxUploadSize;
            public long A() => maxUploadSize;
        }

        public BoxApiClient(object owner, object context) : base(owner, context)
        {
            eventSink = owner as IFileSource;
            dmk = new OAuthClient(null, context, this);
            dmk.B("https://app.box.com/api/oauth2/authorize", "https://api.box.com/oauth2/token", "");
            B();
        }

        /// <summary>The defaults (after construction and Reset).</summary>
        private new void B()
        {
            createLinkAccess = thumbnailFormat = thumbnailSize = 0;
            dlv = true;
            iet = lastListMode = maxResults = maxSearchResults = -1;
            dly = isActive = isResumed = isDisposed = false;
            JJ("application/json");
            JG(1);
            dlp.maxUploadSize = 0;
            dlw.T(); o.T(); C.T(); dmc.T(); dmd.T(); dmo.T(); dmg.T(); u.T(); h.T(); dmh.T();
            resourceMarker.T(); searchMarker.T(); versionMarker.T();
            Y.E("address,created_at,enterprise,id,login,max_upload_size,modified_at,my_tags,name,phone,role,space_amount,space_used,status,type");
            dlx.E("content_created_at,content_modified_at,created_at,created_by,description,etag,expires_at,file_version,id,item_status,modified_at,modified_by,name,owned_by,parent,purged_at,sha1,shared_link,size,sync_state,tags,trashed_at,type");
            metadataOps.O();
            resources.Clear();
            dls.Clear();
            dma.g();
            if (ifa) dmk.B("https://app.box.com/api/oauth2/authorize", "https://api.box.com/oauth2/token", "");
        }

        // ---- engine hooks ----

        public override Task ConnectAsync() => RunAuthenticationAsync();
        protected internal override Task<string> ExecuteRequestAsync(CommandRequest request) => ConfigAsync(request);

        /// <summary>One request: the OAuth token when none is set, the URL with the query parameters, then the per-request reset.</summary>
        protected internal override async Task WriteAsync(string path, int action, byte[] data, int length, bool followRedirects)
        {
            if (length < 0) length = data.Length;
            if (dmk.y() && df().Length == 0)
            {
                if (dmk.W()) await dmk.M(false);
                jQ(dmk.r());
            }
            TextBuffer url = new TextBuffer();
            string savedType = null;
            try
            {
                if (isActive) { savedType = ma(); JJ(""); }
                AppendQueryParameters(path, url);
                co(url.x());
                g(data, 0, length);
                await oN(action, followRedirects);
            }
            finally
            {
                if (savedType != null) JJ(savedType);
                if (!ifh) wr();
                wl();
                da();
            }
        }

        /// <summary>An error reply: "Server Error [code]: message"; sign-in errors are 603, trashed items 702, the rest 600.</summary>
        protected internal override async Task ReadResponseAsync(TextBuffer body)
        {
            TextBuffer message = new TextBuffer();
            base.B();
            try
            {
                O.B(body.x());
                await O.pX();
                if (!await I("/json/code")) throw new FormatException();
                message.E("Server Error [" + c() + "]");
                if (await I("/json/message")) message.x(": " + c());
            }
            catch (Exception)
            {
                message.E("Unable to parse the response error from the received data.");
            }
            if (message.ma("unauthorized") || message.ma("invalid_grant") || message.ma("access_denied_insufficient_permissions"))
                throw new ApiException(603, message.x());
            if (message.ma("[trashed]")) throw new ApiException(702, message.x());
            throw new ApiException(600, message.x());
        }

        // ---- settings ----

        internal int M() => maxResults;
        internal void D(int value) => maxResults = value;
        internal int J() => maxSearchResults;
        internal void F(int value) => maxSearchResults = value;
        /// <summary>CreateLinkAccess: 0 open, 1 company, 2 collaborators.</summary>
        internal new int F() => createLinkAccess;
        internal void S(int value) => createLinkAccess = value;
        /// <summary>ThumbnailFormat: 0 jpg, 1 png.</summary>
        internal int CC() => thumbnailFormat;
        internal new void p(int value) => thumbnailFormat = value;
        internal int Cw() => thumbnailSize;
        internal void z(int value) => thumbnailSize = value;

        // ---- resource ids ----

        /// <summary>A file id ("f:...").</summary>
        internal bool RX(string id) => W(id) > 2 && string.CompareOrdinal(id, 0, "f:", 0, 2) == 0;
        private bool IsFolderId(string id) => W(id) > 2 && string.CompareOrdinal(id, 0, "d:", 0, 2) == 0;
        /// <summary>The id without its type prefix.</summary>
        internal string RI(string id) => W(id) > 1 && id[1] == ':' ? id.Substring(2) : id ?? "";
        /// <summary>The id with the prefix of its type.</summary>
        internal string L(string id, bool isFile) => (isFile ? "f:" : "d:") + id;

        /// <summary>Throws 604 unless value is a file id (allowFile), a folder id (allowFolder) or empty (allowEmpty).</summary>
        internal void k(string name, string value, bool allowFile, bool allowFolder, bool allowEmpty)
        {
            if (allowEmpty && W(value) == 0 || allowFile && RX(value) || allowFolder && IsFolderId(value)) return;
            throw new ApiException(604, "Invalid value \"" + value + "\" provided for the '" + name + "' parameter.");
        }

        /// <summary>The URL of a file or folder, with suffix.</summary>
        internal void N(string suffix, string id, TextBuffer url)
        {
            if (RX(id)) url.E(Api + "/files");
            else if (IsFolderId(id)) url.E(Api + "/folders");
            else throw new ApiException(604, "Invalid resource Id; missing resource type prefix (\"f:\" or \"d:\").");
            url.x("/" + RI(id) + suffix);
        }

        /// <summary>The resource of the last listing with this id (null when none).</summary>
        internal MetadataSink Rl(string id)
        {
            if (W(id) == 0) return null;
            foreach (object entry in dls)
                if (entry is MetadataSink sink && s(id, sink.resourceId) == 0) return sink;
            return null;
        }

        /// <summary>A shared link's access: 0 open, 1 company, 2 collaborators.</summary>
        private int Ru(string value) => s(value, "collaborators") == 0 ? 2 : s(value, "company") == 0 ? 1 : 0;
        /// <summary>A folder's sync state: 1 synced, 2 not_synced, 3 partially_synced, else 0.</summary>
        private int Re(string value) => s(value, "partially_synced") == 0 ? 3 : s(value, "not_synced") == 0 ? 2 : s(value, "synced") == 0 ? 1 : 0;

        /// <summary>The offset of the next page (offset + limit while below total_count), else empty.</summary>
        private async Task RR(TextBuffer marker)
        {
            marker.T();
            if (!await I("/json/total_count")) return;
            long total = W();
            if (!await I("/json/limit")) return;
            long limit = W();
            if (!await I("/json/offset")) return;
            long next = W() + limit;
            if (next > 0 && next < total) marker.E(next.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>An upload session's reply: its URL, expiry, part size and the bytes already taken.</summary>
        private void CG()
        {
            J("/json/session_endpoints/status");
            dmc.E(c());
            J("/json/session_expires_at");
            h.E(c());
            J("/json/part_size");
            iet = S();
            J("/json/num_parts_processed");
            m = (long)iet * W();
        }

        // ---- upload streams ----

        /// <summary>The upload stream's position.</summary>
        private long wg() => ife.Position;
        /// <summary>Puts the upload stream back at position (when one was kept).</summary>
        private void FA(long position) { if (position > -1 && ife != null) ife.Position = position; }
        /// <summary>The upload stream is closed once an upload is done.</summary>
        private bool BQ() => closeStream;
        private void cV(bool value) => closeStream = value;

        /// <summary>A JSON number member.</summary>
        private Task D(string name, long value) => ebf.J(name, value.ToString(CultureInfo.InvariantCulture), 3);

        /// <summary>Download or custom-request setup: to the local file (toFile), going on at its end (resume).</summary>
        private void T(bool toFile, long length, bool resume)
        {
            Fp(toFile);
            Fq(resume);
        }

        // ---- requests ----

        /// <summary>Reads a resource (its trashed copy when the item is in the trash).</summary>
        private async Task FetchResourceAsync(string id, MetadataSink sink)
        {
            TextBuffer url = new TextBuffer();
            N("", id, url);
            if (!oK(ifg, "fields")) oQ("fields", dlx.x());
            try
            {
                isDisposed = true;
                try { await M(url.x(), 1, ""); }
                catch (ApiException e) when (e.GetCode() == 702)
                {
                    url.x("/trash");
                    await M(url.x(), 1, "");
                }
            }
            finally
            {
                isDisposed = false;
                da();
            }
            await FetchItemAsync("/json", sink);
        }

        /// <summary>GetResourceInfo: reads the resource (the root folder when id is "d:0") into the list, replacing it when asked.</summary>
        private async Task WriteStateAsync(string id, bool replace)
        {
            MetadataSink sink = new MetadataSink();
            await FetchResourceAsync(id, sink);
            if (replace) dls.Clear();
            dls.Add(sink);
            FireResource(sink);
        }

        private void FireResource(MetadataSink r)
            => FireResourceList(r.resourceId, r.name, r.description, r.type, r.created, r.modified, r.size, r.modifiedBy, r.etag, r.linkUrl, r.trashed, r.versionId);

        /// <summary>
        /// Lists: 0 a folder's items (marker paging), 1 a search, 2 a folder's items (offset
        /// paging), 3 a file's versions. A page continuing the last listing adds to the list when
        /// pages add up.
        /// </summary>
        private async Task k(int mode, string target)
        {
            TextBuffer url = new TextBuffer();
            bool paging = false;
            switch (mode)
            {
                case 0:
                case 2:
                    N("/items", target, url);
                    if (maxResults > 0) ol("limit", maxResults);
                    if (mode == 0) oQ("usemarker", "true");
                    paging = lastListMode == mode && resourceMarker.F() > 0;
                    if (paging) oQ(mode == 0 ? "marker" : "offset", resourceMarker.x());
                    break;
                case 1:
                    url.E(Api + "/search");
                    oQ("query", target);
                    if (maxSearchResults > 0) ol("limit", maxSearchResults);
                    paging = searchMarker.F() > 0;
                    if (paging) oQ("offset", searchMarker.x());
                    foreach (object entry in resources)
                        if (entry is NameValuePair pair && s(pair.F(), "ancestor_folder_ids") == 0) pair.value = pair.E().Replace("d:", "");
                    break;
                case 3:
                    N("/versions", target, url);
                    if (maxResults > 0) ol("limit", maxResults);
                    paging = versionMarker.F() > 0;
                    if (paging) oQ("offset", versionMarker.x());
                    break;
            }
            if (mode != 3) oQ("fields", dlx.x());
            isActive = true;
            await M(url.x(), 1, "");
            if (!b || lastListMode != mode || !paging) dls.Clear();
            J("/json/entries");
            int count = p();
            for (int i = 1; i <= count; i++)
            {
                string path = "/json/entries/[" + i.ToString(CultureInfo.InvariantCulture) + "]";
                J(path + "/type");
                if (s("web_link", c()) == 0) continue;
                MetadataSink sink = new MetadataSink();
                if (mode == 3) sink.M(target);
                await FetchItemAsync(path, sink);
                dls.Add(sink);
                FireResource(sink);
            }
            switch (mode)
            {
                case 0: resourceMarker.E(await I("/json/next_marker") && !q() ? c() : ""); break;
                case 1: await RR(searchMarker); break;
                case 2: await RR(resourceMarker); break;
                case 3: await RR(versionMarker); break;
            }
            lastListMode = mode;
        }

        /// <summary>Updates a resource: its parent, and its name only (nameOnly) or name, description, tags and a folder's sync state.</summary>
        private async Task SaveResourceAsync(MetadataSink item, bool nameOnly)
        {
            v();
            await ebf.pY();
            string parent = RI(item.parentId);
            if (parent.Length > 0)
            {
                await ebf.r("parent");
                await ebf.pY();
                await c("id", parent);
                await ebf.pD();
            }
            if (nameOnly) await n("name", item.name, 2);
            else
            {
                await c("name", item.name);
                await c("description", item.description);
                JsonWriter tags = new JsonWriter();
                q(item.tags, ",", tags);
                await S("tags", tags, 2);
                if (item.type == 1) await n("sync_state", item.syncState == 1 ? "synced" : item.syncState == 2 ? "not_synced" : "", 2);
            }
            await ebf.pD();
            TextBuffer url = new TextBuffer();
            N("", item.resourceId, url);
            string saved = mz();
            try
            {
                isResumed = true;
                Jb(W(item.etag) > 0 ? "If-Match: " + item.etag + "\r\n" : "");
                oQ("fields", dlx.x());
                await M(url.x(), 5, ebf.J());
            }
            finally
            {
                Jb(saved);
                da();
            }
        }

        /// <summary>UpdateMetadata: the metadata operations (JSON Patch) for a resource's scope and template; 701 when there are none.</summary>
        private async Task k(string id, string scope, string template, bool patch)
        {
            TextBuffer url = new TextBuffer();
            N("/metadata", id, url);
            url.x("/" + scope + "/" + template);
            string body = "[" + string.Join(",", metadataOps) + "]";
            if (body == "[]") throw new ApiException(701, "No valid metadata item modification operations to send.");
            string savedType = ma();
            try
            {
                if (patch) JJ("application/json-patch+json");
                await M(url.x(), patch ? 5 : 2, body);
                metadataOps.O();
            }
            finally
            {
                JJ(savedType);
            }
        }

        /// <summary>
        /// A simple upload (multipart/form-data): the attributes part when there are attributes,
        /// then the file (the local file, the upload stream or the data); Content-MD5 carries the
        /// SHA-1 when HashSimpleUploads is on; through UploadTempFile when one is named.
        /// </summary>
        private async Task ExecuteRequestAsync(string url, string fileName, string etag, TextBuffer attributes, string localFile)
        {
            StringBuilder headers = new StringBuilder();
            if (dly)
            {
                TextBuffer hash = new TextBuffer();
                y("sha1", localFile, null, dma, false, false, hash);
                headers.Append("Content-MD5: ").Append(hash.x()).Append("\r\n");
            }
            if (W(etag) > 0) headers.Append("If-Match: ").Append(etag).Append("\r\n");
            string boundary = "----" + Guid.NewGuid().ToString("N");
            byte[] content;
            if (W(localFile) > 0) content = File.ReadAllBytes(localFile);
            else if (ife != null) using (MemoryStream ms = new MemoryStream()) { await ife.CopyToAsync(ms); content = ms.ToArray(); }
            else content = UploadContent(dma);
            using (MemoryStream body = new MemoryStream())
            {
                void Text(string t) { byte[] b = Encoding.UTF8.GetBytes(t); body.Write(b, 0, b.Length); }
                if (attributes.F() > 0)
                    Text("--" + boundary + "\r\nContent-Disposition: form-data; name=\"attributes\"\r\nContent-Type: application/json\r\n\r\n" + attributes.x() + "\r\n");
                Text("--" + boundary + "\r\nContent-Disposition: form-data; name=\"file\"; filename=\"" + fileName + "\"\r\nContent-Type: application/octet-stream\r\n\r\n");
                body.Write(content, 0, content.Length);
                Text("\r\n--" + boundary + "--\r\n");
                byte[] data = body.ToArray();
                JJ("multipart/form-data; boundary=\"" + boundary + "\"");
                Jb(headers.ToString());
                isResumed = true;
                if (dmo.F() > 0)
                {
                    File.WriteAllBytes(dmo.x(), data);
                    try { await WriteAsync(url, 2, File.ReadAllBytes(dmo.x()), -1, true); }
                    finally { FI(dmo.x()); }
                }
                else await WriteAsync(url, 2, data, data.Length, true);
            }
        }

        /// <summary>Sends the upload from StartByte to total through the upload session (one part per fragment).</summary>
        private new Task B(long total, ByteBuffer2 data, string file) => SendFragmentsAsync(total, data, file, UploadPartAsync);

        /// <summary>One part of an upload session at StartByte: its range and SHA-1 digest, then StartByte moves on.</summary>
        private async Task UploadPartAsync(ByteBuffer2 part, long total)
        {
            TextBuffer digest = new TextBuffer();
            y("sha1", "", part, null, false, true, digest);
            Jb("Content-Range: bytes " + m.ToString(CultureInfo.InvariantCulture) + "-" + (m + part.H() - 1).ToString(CultureInfo.InvariantCulture)
                + "/" + total.ToString(CultureInfo.InvariantCulture) + "\r\nDigest: sha=" + digest.x() + "\r\n");
            JJ("application/octet-stream");
            isResumed = true;
            await WriteAsync(dmc.x(), 5, part.v(), part.H(), true);
            m += part.H();
        }

        /// <summary>LockFile: locks the file FileId until ExpiresAt (none: no expiry), downloads prevented unless allowed.</summary>
        private sealed partial class FileLockCreator
        {
            public int State;
            public AsyncTaskMethodBuilder Builder;
            public string FileId;
            public string ExpiresAt;
            public bool AllowDownload;
            public BoxApiClient Client;
            private TextBuffer request;
            private TaskAwaiter awaiter;
        }

        /// <summary>UploadFile: the file Name into the folder Path (the root without one); the new file's id.</summary>
        private sealed partial class TextResultRunner
        {
            void IAsyncStateMachine.MoveNext()
            {
                int num = State;
                string result;
                try
                {
                    TaskAwaiter<string> pendingText;
                    if (num != 1)
                    {
                        TaskAwaiter pending;
                        if (num != 0)
                        {
                            Client.oP(Name, "FileName must be specified when calling this method.");
                            Client.k("ParentId", Path, false, true, true);
                            request = new MetadataSink();
                            request.cs(Name);
                            request.cJ(Client.W(Path) > 0 ? Path : "d:0");
                            pending = Client.UploadAsync(request, false).GetAwaiter();
                            if (!pending.IsCompleted)
                            {
                                State = num = 0;
                                awaiter = pending;
                                TextResultRunner machine = this;
                                Builder.AwaitUnsafeOnCompleted(ref pending, ref machine);
                                return;
                            }
                        }
                        else
                        {
                            pending = awaiter;
                            awaiter = default(TaskAwaiter);
                            State = num = -1;
                        }
                        pending.GetResult();
                        pendingText = Client.ResolveResourceIdAsync(true).GetAwaiter();
                        if (!pendingText.IsCompleted)
                        {
                            State = num = 1;
                            stringAwaiter = pendingText;
                            TextResultRunner machine = this;
                            Builder.AwaitUnsafeOnCompleted(ref pendingText, ref machine);
                            return;
                        }
                    }
                    else
                    {
                        pendingText = stringAwaiter;
                        stringAwaiter = default(TaskAwaiter<string>);
                        State = num = -1;
                    }
                    Token = pendingText.GetResult();
                    result = Token;
                }
                catch (Exception ex)
                {
                    State = -2;
                    request = null;
                    Builder.SetException(ex);
                    return;
                }
                State = -2;
                request = null;
                Builder.SetResult(result);
            }

            void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine) { }
        }
    }
}
