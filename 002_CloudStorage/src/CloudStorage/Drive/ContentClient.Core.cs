using System;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;

namespace CloudStorage
{
    /// <summary>
    /// The part of the ShareFile engine its other files lean on: the service call every operation
    /// runs (StartOperationAsync: URL, method and body per call number, then the reply read into the
    /// lists and results), the list entry readers, the chunked upload and the user record.
    /// Call numbers: 1 copy, 2 create folder, 3 delete item, 4 update item, 5 item by id or path,
    /// 6 children, 7 upload start, 8 upload (chunk), 9 download, 10/29/30/31 shares (send, request,
    /// by e-mail), 11 delete link, 12 update link, 13 link, 14 links, 15 link items, 16 create user,
    /// 17 delete user, 18 update user, 19 user, 20 address book, 21 add access control, 22 update
    /// access control, 23 access control, 24 access controls of an item, 25 search, 26 custom
    /// request, 27 move/rename, 28 item size, 32 remove access control, 33 bulk delete.
    /// </summary>
    internal sealed partial class ContentClient
    {
        private sealed partial class PendingRequestStateMachine
        {
            public int State;
            public AsyncTaskMethodBuilder<string> Builder;
            public string ItemIds;
            public string Emails;
            public string Subject;
            /// <summary>The message body of the e-mail.</summary>
            public string FolderId;
            public ContentClient Owner;
            private string Result;
            private TaskAwaiter Awaiter;
        }

        /// <summary>An upload or download is running (set with BeginTransfer, cleared with EndTransfer): its transfers also fire Progress.</summary>
        private bool transferInProgress;
        /// <summary>Bytes per chunk of a streamed upload.</summary>
        internal int fragmentSize = 4 * 1024 * 1024;
        /// <summary>Index of the permission an update (call 22) sends.</summary>
        private int permissionIndex;
        /// <summary>Body of a custom request (call 26).</summary>
        private readonly ByteBuffer2 customBody = new ByteBuffer2();

        internal override string GetBaseUrl() => "https://" + subdomain.x() + ".sf-api.com/sf/v3";

        public void FireUserList(string id, string firstName, string lastName, string company, string email, string creationDate)
        {
            eventSink?.FireUserList(id, firstName, lastName, company, email, creationDate);
        }

        /// <summary>Uploads the local file or the data as fileName into the folder parentId; the new item's id is returned.</summary>
        public async Task<string> v(string fileName, string parentId)
        {
            RequireAccountSubdomain();
            oP(fileName, "File name must be set before calling this method.");
            if (parentId == null) throw new ApiException(202, "Parent id can not be null when calling this method.");
            this.fileName.E(fileName);
            itemId.E(parentId);
            await RunSyncAsync();
            return itemStatus.x();
        }

        /// <summary>Sends the access control at index of the last listing again (its flags as they are now), recursively or not.</summary>
        public async Task H(int index, bool recursive)
        {
            RequireAccountSubdomain();
            if (index >= formFields2.Count) throw new ApiException(202, "Invalid index.");
            recursiveAccess = recursive;
            permissionIndex = index;
            await StartOperationAsync(22);
        }

        /// <summary>An error reply: a JSON one as "code:message" (error 600), any other text as it is; nothing readable keeps the HTTP error.</summary>
        protected internal override async Task ReadResponseAsync(TextBuffer body)
        {
            TextBuffer text = new TextBuffer();
            string reply = body.x().Trim();
            if (reply.StartsWith("{", StringComparison.Ordinal))
            {
                try
                {
                    O.B(reply);
                    await O.pX();
                    if (await I("/json/code") && c().Length > 0) { text.E(c()); text.L(':'); }
                    if (await I("/json/message/value") || await I("/json/message")) text.x(c());
                }
                catch (ApiException) { text.E(reply); }
            }
            else text.E(reply);
            if (text.F() == 0) await base.ReadResponseAsync(body);
            throw new ApiException(600, text.x());
        }

        /// <summary>Reads parent + key into value (cleared when absent).</summary>
        private async Task ProcessResponseAsync(string parent, string key, TextBuffer value)
        {
            value.T();
            if (await N(parent, key)) value.E(c());
        }

        // ---- the service call ----

        private async Task StartOperationAsync(int action)
        {
            HandleStatusCode(action);
            string url = BuildRequestUrl(action);
            byte[] body = BuildRequestBody(action);
            int method = RequestMethod(action);
            if (action == 9) await T(url, method, "", false);
            else await WriteAsync(url, method, body, body.Length, false);
            switch (action)
            {
                case 1:
                case 2:
                case 16:
                    await ProcessResponseAsync("/json/", "id", itemStatus);
                    break;
                case 5:
                    requestHeaders.Clear();
                    await ReadValueEntryAsync("/json/");
                    break;
                case 6:
                case 15:
                    await FetchPagedValuesAsync("/json/");
                    break;
                case 7:
                    await ProcessResponseAsync("/json/", "ChunkUri", fallbackId);
                    if (R) await ProcessResponseAsync("/json/", "ChunkUri", primaryId);
                    break;
                case 8:
                    await ProcessResponseAsync("/json/", "value/[1]/id", itemStatus);
                    break;
                case 10:
                case 29:
                case 30:
                case 31:
                    responseHeaders.Clear();
                    await ReadItemEntryAsync("/json/", false);
                    await ProcessResponseAsync("/json/", "Uri", linkStatus);
                    break;
                case 13:
                    responseHeaders.Clear();
                    await ReadItemEntryAsync("/json/", true);
                    break;
                case 14:
                    await CollectPagedItemsAsync("/json/");
                    break;
                case 19:
                    formFields.Clear();
                    await ReadScanEntryAsync("/json/");
                    break;
                case 20:
                    await ReadScanPageAsync("/json/");
                    break;
                case 23:
                    formFields2.Clear();
                    await ReadPagedItemAsync("/json/");
                    break;
                case 24:
                    await ReadPagedItemsAsync("/json/");
                    break;
                case 25:
                    await ReadResultPageAsync();
                    break;
                case 28:
                    if (await N("/json/", "FileSizeBytes")) byteCounter = ((DriveClientBase)this).W();
                    break;
            }
        }

        private static int RequestMethod(int action)
        {
            switch (action)
            {
                case 3: case 11: case 17: case 32: return 6;
                case 4: case 12: case 18: case 22: case 27: return 7;
                case 5: case 6: case 9: case 13: case 14: case 15: case 19: case 20: case 23: case 24: case 25: case 28: return 1;
                default: return 2;
            }
        }

        private string BuildRequestUrl(int action)
        {
            StringBuilder path = new StringBuilder();
            JsonWriter query = new JsonWriter();
            void Add(string name, string value) { query.ed(Uri.EscapeDataString(name) + "=" + Uri.EscapeDataString(value ?? "")); }
            string Flag(bool value) => value ? "true" : "false";
            if (action == 8)
            {
                // Chunks go to the URI the upload start returned (or the one set for a resumed upload).
                path.Append(primaryId.F() > 0 ? primaryId.x() : fallbackId.x());
                Add("fmt", "json");
                if (R)
                {
                    Add("index", fragmentIndex.ToString(CultureInfo.InvariantCulture));
                    Add("byteOffset", StartByte.ToString(CultureInfo.InvariantCulture));
                    Add("hash", fileHash.x());
                    Add("finish", Flag(uploadFinished));
                    if (uploadFinished) Add("filehash", fileHashValue.x());
                }
            }
            else
            {
                path.Append(GetBaseUrl());
                foreach (NameValuePair p in queryParams) Add(p.F(), p.E());
            }
            switch (action)
            {
                case 1: path.Append("/Items(").Append(itemId.x()).Append(")/Copy"); Add("targetid", targetId.x()); break;
                case 2: path.Append("/Items(").Append(itemId.x()).Append(")/Folder"); break;
                case 3:
                case 4: path.Append("/Items(").Append(itemId.x()).Append(')'); Add("forceSync", Flag(forceSync)); break;
                case 5:
                    if (itemId.F() > 0) { path.Append("/Items(").Append(itemId.x()).Append(')'); Add("includeDeleted", Flag(includeDeletedItems)); }
                    else { path.Append("/Items/ByPath"); Add("path", itemPath.x()); }
                    break;
                case 6: path.Append("/Items(").Append(itemId.x()).Append(")/Children"); Add("includeDeleted", Flag(includeDeletedItems)); break;
                case 7:
                    path.Append("/Items(").Append(itemId.x()).Append(")/Upload");
                    Add("method", GetTransferMode());
                    Add("canResume", Flag(R));
                    Add("fileName", fileName.x());
                    Add("fileSize", fileSize.ToString(CultureInfo.InvariantCulture));
                    Add("raw", "true");
                    Add("overwrite", Flag(T()));
                    break;
                case 9: path.Append("/Items(").Append(itemId.x()).Append(")/Download"); break;
                case 10:
                case 29: path.Append("/Shares"); Add("notify", Flag(shareSettings.notifyOnUse)); break;
                case 11:
                case 12: path.Append("/Shares(").Append(linkId.x()).Append(')'); break;
                case 13: path.Append("/Shares(").Append(linkId.x()).Append(')'); Add("includeExpired", Flag(includeExpiredLinks)); Add("$expand", "Settings"); break;
                case 14: path.Append("/Shares"); Add("includeExpired", Flag(includeExpiredLinks)); Add("$expand", "Settings"); break;
                case 15: path.Append("/Shares(").Append(linkId.x()).Append(")/items"); break;
                case 16: path.Append("/Users"); break;
                case 17: path.Append("/Users(").Append(userId.x()).Append(')'); Add("completely", Flag(deleteUserCompletely)); break;
                case 18: path.Append("/Users(").Append(userId.x()).Append(')'); break;
                case 19:
                    if (emailAddress.F() == 0) path.Append("/Users(").Append(userId.x()).Append(')');
                    else { path.Append("/Users"); Add("emailaddress", emailAddress.x()); }
                    break;
                case 20: path.Append("/Accounts/AddressBook"); if (listUsersType.F() > 0) Add("type", listUsersType.x()); break;
                case 21:
                case 22: path.Append("/Items(").Append(itemId.x()).Append(")/AccessControls"); Add("recursive", Flag(recursiveAccess)); break;
                case 23:
                case 32: path.Append("/AccessControls(principalid=").Append(userId.x()).Append(",itemid=").Append(itemId.x()).Append(')'); break;
                case 24: path.Append("/Items(").Append(itemId.x()).Append(")/AccessControls"); break;
                case 25:
                    path.Append("/Items/Search");
                    Add("query", searchQuery.x());
                    Add("skip", searchSkip.ToString(CultureInfo.InvariantCulture));
                    if (maxResults > 0) Add("maxResults", maxResults.ToString(CultureInfo.InvariantCulture));
                    break;
                case 26: path.Append(customPath.x()); break;
                case 27:
                case 28: path.Append("/Items(").Append(itemId.x()).Append(')'); break;
                case 30: path.Append("/Shares/Send"); Add("notify", Flag(shareSettings.notifyOnUse)); break;
                case 31: path.Append("/Shares/Request"); Add("notify", Flag(shareSettings.notifyOnUse)); break;
                case 33:
                    path.Append("/Items(").Append(itemId.x()).Append(")/BulkDelete");
                    Add("deletePermanently", Flag(deleteChildItemsPermanently));
                    Add("forceSync", Flag(forceSync));
                    break;
            }
            for (int i = 0; i < query.Count; i++) path.Append(i == 0 && path.ToString().IndexOf('?') < 0 ? '?' : '&').Append(query[i]);
            return path.ToString();
        }

        private byte[] BuildRequestBody(int action)
        {
            StringBuilder json = new StringBuilder();
            string Q(string s) => JsonNode.Quote(s ?? "");
            string Flag(bool value) => value ? "\"true\"" : "\"false\"";
            switch (action)
            {
                case 2: json.Append("{\"name\":").Append(Q(folderId.x())).Append('}'); break;
                case 33: json.Append('[').Append(string.Join(",", itemIds.ConvertAll(JsonNode.Quote))).Append(']'); break;
                case 8:
                    if (responseBuffer.H() > 0) return responseBuffer.v();
                    return uploadId.F() > 0 && File.Exists(uploadId.x()) ? File.ReadAllBytes(uploadId.x()) : UploadContent(contentBuffer);
                case 4:
                {
                    TransferState item = FindItem(itemId.x());
                    json.Append("{\"Name\":").Append(Q(item.name)).Append(",\"Description\":").Append(Q(item.description))
                        .Append(",\"ExpirationDate\":").Append(Q(item.expirationDate)).Append(",\"Parent\":{\"Id\":").Append(Q(item.parentId)).Append("}}");
                    break;
                }
                case 10: ShareJson(json, 0, false); break;
                case 30: ShareJson(json, 0, true); break;
                case 29: ShareJson(json, 1, false); break;
                case 31: ShareJson(json, 1, true); break;
                case 12:
                {
                    LinkOptionsEngine link = FindAccount(linkId.x());
                    json.Append("{\"Title\":").Append(Q(link.title)).Append(",\"ShareAccessLevel\":").Append(Q(AccessLevelName(link.accessLevel)))
                        .Append(",\"ExpirationDate\":").Append(Q(link.expirationDate)).Append(",\"IsViewOnly\":").Append(Flag(link.viewOnly))
                        .Append(",\"NotifyOnUse\":").Append(Flag(link.notifyOnUse)).Append(",\"MaxDownloads\":\"").Append(link.maxDownloads.ToString(CultureInfo.InvariantCulture)).Append("\"}");
                    break;
                }
                case 16:
                    json.Append("{\"FirstName\":").Append(Q(session.firstName)).Append(",\"LastName\":").Append(Q(session.lastName))
                        .Append(",\"Email\":").Append(Q(session.email)).Append(",\"Company\":").Append(Q(session.company)).Append('}');
                    break;
                case 18:
                {
                    string sep = "";
                    json.Append('{');
                    if (descriptionText.F() > 0) { json.Append("\"FirstName\":").Append(Q(descriptionText.x())); sep = ","; }
                    if (parentId.F() > 0) { json.Append(sep).Append("\"LastName\":").Append(Q(parentId.x())); sep = ","; }
                    if (emailAddress.F() > 0) { json.Append(sep).Append("\"Email\":").Append(Q(emailAddress.x())); sep = ","; }
                    if (accountId.F() > 0) json.Append(sep).Append("\"Company\":").Append(Q(accountId.x()));
                    json.Append('}');
                    break;
                }
                case 21: PermissionJson(json, currentUser, true); break;
                case 22: PermissionJson(json, (PermissionOptionsEngine)formFields2[permissionIndex], false); break;
                case 26: return customBody.v();
                case 27:
                    json.Append('{');
                    if (fileName.F() > 0) json.Append("\"Name\":").Append(Q(fileName.x())).Append(',');
                    json.Append("\"Parent\":{\"Id\":").Append(Q(targetId.x())).Append("}}");
                    break;
            }
            return Encoding.UTF8.GetBytes(json.ToString());
        }

        /// <summary>A share: type 0 sends items, 1 requests files into a folder; byEmail adds the recipients, subject and body.</summary>
        private void ShareJson(StringBuilder json, int type, bool byEmail)
        {
            string Q(string s) => JsonNode.Quote(s ?? "");
            LinkOptionsEngine link = shareSettings;
            json.Append("{\"ShareType\":").Append(Q(type == 0 ? "Send" : "Request"));
            if (type == 0)
            {
                json.Append(",\"Items\":[");
                for (int i = 0; i < itemIds.Count; i++)
                    json.Append(i > 0 ? "," : "").Append(byEmail ? Q(itemIds[i]) : "{\"Id\":" + Q(itemIds[i]) + "}");
                json.Append(']');
            }
            else if (byEmail) json.Append(",\"FolderId\":").Append(Q(targetId.x()));
            else json.Append(",\"Parent\":{\"Id\":").Append(Q(targetId.x())).Append('}');
            if (byEmail)
            {
                json.Append(",\"Emails\":[").Append(string.Join(",", emails.ConvertAll(JsonNode.Quote))).Append(']');
                json.Append(",\"Subject\":").Append(Q(emailSubject.x())).Append(",\"Body\":").Append(Q(emailBody.x()));
            }
            if (link.title.Length > 0) json.Append(",\"Title\":").Append(Q(link.title));
            if (link.expirationDate.Length > 0) json.Append(",\"ExpirationDate\":").Append(Q(link.expirationDate));
            json.Append(",\"ShareAccessLevel\":").Append(Q(AccessLevelName(link.accessLevel)));
            if (link.viewOnly) json.Append(",\"ShareAccessRight\":{\"ShareAccessRightType\":\"ViewOnline\"}");
            json.Append(",\"MaxDownloads\":\"").Append(link.maxDownloads.ToString(CultureInfo.InvariantCulture)).Append("\"}");
        }

        private static string AccessLevelName(int level)
            => level == 1 ? "RequireUserInfo" : level == 2 ? "RequireLoginEmployeesAndClients" : level == 3 ? "RequireLoginEmployeesOnly" : "Anonymous";

        /// <summary>An access control: adding names the principal and item set for the call, updating takes them from the listed entry.</summary>
        private void PermissionJson(StringBuilder json, PermissionOptionsEngine p, bool adding)
        {
            string Flag(bool value) => value ? "\"true\"" : "\"false\"";
            string principal = adding ? userId.x() : p.principalId, item = adding ? itemId.x() : p.itemId;
            json.Append("{\"Principal\":{\"Id\":").Append(JsonNode.Quote(principal)).Append("},\"Id\":")
                .Append(JsonNode.Quote("principalid=" + principal + ",itemid=" + item))
                .Append(",\"CanUpload\":").Append(Flag(p.canUpload)).Append(",\"CanDownload\":").Append(Flag(p.canDownload))
                .Append(",\"CanView\":").Append(Flag(p.canView)).Append(",\"CanDelete\":").Append(Flag(p.canDelete))
                .Append(",\"CanManagePermissions\":").Append(Flag(p.canManagePermissions))
                .Append(",\"NotifyOnUpload\":").Append(Flag(p.notifyOnUpload)).Append(",\"NotifyOnDownload\":").Append(Flag(p.notifyOnDownload));
            if (createPermissionNotify) json.Append(",\"Message\":").Append(JsonNode.Quote(createPermissionMessage.x()));
            json.Append('}');
        }

        // ---- list entries ----

        /// <summary>An item (call 5 and lists of items).</summary>
        private async Task ReadValueEntryAsync(string path)
        {
            TransferState item = new TransferState();
            await ReadItemInfoAsync(path, item);
            requestHeaders.Add(item);
        }
        /// <summary>A search result.</summary>
        private async Task ReadResultEntryAsync(string path)
        {
            TransferState item = new TransferState();
            await LoadItemInfoAsync(path, item);
            requestHeaders.Add(item);
        }
        /// <summary>A link.</summary>
        private async Task ReadItemEntryAsync(string path, bool listed)
        {
            LinkOptionsEngine link = new LinkOptionsEngine();
            await ReadShareInfoAsync(path, link);
            responseHeaders.Add(link);
        }
        /// <summary>An access control.</summary>
        private async Task ReadPagedItemAsync(string path)
        {
            PermissionOptionsEngine permission = new PermissionOptionsEngine();
            await ReadPermissionsAsync(path, permission);
            formFields2.Add(permission);
        }
        /// <summary>A user (reported to the owner).</summary>
        private async Task ReadScanEntryAsync(string path)
        {
            PathSet user = new PathSet();
            await LoadContactFieldsAsync(path, user);
            formFields.Add(user);
            FireUserList(user.id, user.firstName, user.lastName, user.company, user.email, user.createdDate);
        }

        // ---- transfers ----

        private long expectedSize;
        private bool downloading;

        /// <summary>Sets the direction of the transfer that follows and the size a download expects (its progress total).</summary>
        private void ApplyOption(bool download, long size) { downloading = download; expectedSize = download ? size : 0; }
        private void BeginTransfer() { }
        private void EndTransfer() { downloading = false; expectedSize = 0; }

        /// <summary>A streamed upload: the content from StartByte, one chunk of fragmentSize bytes at a time.</summary>
        private async Task UploadFileAsync(long total, ByteBuffer2 data, string tempFile)
        {
            byte[] content = tempFile.Length > 0 && File.Exists(tempFile) ? File.ReadAllBytes(tempFile) : UploadContent(data);
            while (StartByte < total)
            {
                int count = (int)Math.Min(fragmentSize, total - StartByte);
                ByteBuffer2 chunk = new ByteBuffer2();
                chunk.S(ByteSegmentFactory.c(content, (int)StartByte, count));
                await ProgressChunkAsync(chunk, total);
            }
        }
    }
}
