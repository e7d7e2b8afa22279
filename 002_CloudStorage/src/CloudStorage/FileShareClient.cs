/*
 * Drives a file-share REST service over HTTP. Most share, directory and file operations check
 * their inputs, then build either a file-service URL or, for share-level calls when UsesOAuth is
 * true, a management URL. They queue query parameters and headers and call SendAsync with a
 * numeric verb. Requests that reach WriteChunkAsync are completed there: raw and custom values are
 * merged, the request is authorized, and request state is reset afterwards unless batchInProgress
 * is set. Responses are read from headers, XML paths or JSON trees into the copy fields and the
 * resources, shares, ranges and metadata lists. Each listed item is also forwarded to the parent's
 * IFileShareEvents sink, and paging state lives in directoryMarker and nextMarker.
 */
using System;
using System.Threading.Tasks;

namespace CloudStorage
{
    internal class FileShareClient : StorageClientBase, IFileShareEvents, IEventSource, IStorageClient
    {
        /// <summary>
        /// Share quota for CreateShareAsync; it is sent only when greater than 0, so the default of
        /// 0 leaves the quota to the service.
        /// </summary>
        private int createShareQuota;
        private bool deleteShareSnapshots;
        /// <summary>
        /// Page size for the list calls: -1 means the maxresults/maxpagesize parameter is left out,
        /// and any other stored value is in 1..5000 because SetMaxResults rejects the rest.
        /// </summary>
        private int maxResults;
        private bool sendMetadata;
        private bool sendMetadataOnCopy;
        private bool useHttps;
        private OAuthClient oauth;
        /// <summary>
        /// Both JSON fields are JsonReader instances. jsonBuilder is used only to write request
        /// bodies (BuildShareJsonAsync, WriteMetadataJsonAsync), and jsonParser only to read
        /// management responses, so building a body never disturbs a parsed tree.
        /// </summary>
        private JsonReader jsonBuilder;
        private JsonReader jsonParser;
        private SignatureBuilder signer;
        /// <summary>
        /// Metadata serves both directions: entries added by the caller are sent as headers or
        /// JSON, while ReadMetadataHeaders and ParseShareAsync clear it and refill it from
        /// responses.
        /// </summary>
        private NameValueList metadata = new NameValueList();
        private NameValueList customParams = new NameValueList();
        private NameValueList ranges = new NameValueList();
        private NameValueList resources = new NameValueList();
        private NameValueList shares = new NameValueList();
        private TextBuffer accountKey = new TextBuffer();
        private TextBuffer accountName = new TextBuffer();
        private TextBuffer subscriptionId = new TextBuffer();
        private TextBuffer resourceGroupName = new TextBuffer();
        /// <summary>
        /// The four copy fields are refreshed together by ReadCopyHeaders after CopyFileAsync and
        /// after file property reads.
        /// </summary>
        private TextBuffer copyId = new TextBuffer();
        private TextBuffer copyProgress = new TextBuffer();
        private TextBuffer copyStatus = new TextBuffer();
        private TextBuffer copyStatusDescription = new TextBuffer();
        private TextBuffer endpoint = new TextBuffer();
        private TextBuffer prefix = new TextBuffer();
        private ByteBuffer2 content = new ByteBuffer2();
        /// <summary>
        /// Continuation marker for ListDirectoryAsync; it is empty before the first page and is
        /// cleared again when a response carries no NextMarker.
        /// </summary>
        private TextBuffer directoryMarker = new TextBuffer();
        private TextBuffer shareName = new TextBuffer();
        private TextBuffer sasToken = new TextBuffer();
        /// <summary>
        /// For shared-key listing this holds the XML NextMarker value. For OAuth listing it holds
        /// the whole nextLink URL, which ListShareAsync requests as is.
        /// </summary>
        private TextBuffer nextMarker = new TextBuffer();
        private TextBuffer rawHeaders = new TextBuffer();
        /// <summary>
        /// Fixed authorization value. When non-empty it overrides both OAuth and shared-key signing
        /// in Authorize, and it makes UsesOAuth return true; GetAlternateUrl and SetAlternateUrl
        /// read and write it.
        /// </summary>
        private TextBuffer customAuthorization = new TextBuffer();
        /// <summary>
        /// Selects which default scope AuthenticateAsync builds; only "files" and "shares" pass
        /// SetOAuthProfile.
        /// </summary>
        private TextBuffer oauthProfile = new TextBuffer();
        private TextBuffer tenantId = new TextBuffer();
        /// <summary>
        /// Stays null unless the parent implements IFileShareEvents, in which case every Fire* call
        /// is forwarded to it.
        /// </summary>
        private IFileShareEvents eventSink = null;
        /// <summary>
        /// Target URL for chunked uploads. UploadRangesAsync sets it before UploadInChunksAsync
        /// runs, because AppendBytesAsync reads it for every chunk.
        /// </summary>
        private TextBuffer uploadPath = new TextBuffer();

        // Constructor
        public FileShareClient(object parent, object debugStream) : base(parent, debugStream)
        {
            // The parent doubles as the event receiver only when it implements the interface;
            // otherwise events are dropped.
            if (parent is IFileShareEvents) eventSink = (IFileShareEvents)parent;
            signer = new SignatureBuilder(debugStream);
            // The OAuth client receives this instance as well as the debug stream, and its
            // credentials start out empty.
            oauth = new OAuthClient(null, debugStream, this);
            oauth.SetCredentials("", "", "");
            jsonBuilder = new JsonReader(parent, debugStream);
            jsonParser = new JsonReader(parent, debugStream);
            // ResetFields runs last because it calls signer.Reset and, when resetCredentials is
            // set, oauth.SetCredentials, so both objects must already exist.
            ResetFields();
        }

        /// <summary>
        /// Restores every setting to its default: HTTPS on, maxResults -1, endpoint suffix
        /// ".core.windows.net", OAuth profile "files", and all buffers and lists empty. It also
        /// runs from InitializeAsync after the base class is reinitialized.
        /// </summary>
        private void ResetFields()
        {
            createShareQuota = 0;
            deleteShareSnapshots = false;
            chunkSize = 4194304; // 4 MB
            maxResults = -1;
            sendMetadata = false;
            sendMetadataOnCopy = false;
            useHttps = true;
            accountKey.Clear();
            accountName.Clear();
            signer.Reset();
            copyId.Clear();
            copyProgress.Clear();
            copyStatus.Clear();
            copyStatusDescription.Clear();
            endpoint.Set(".core.windows.net");
            metadata.Clear();
            prefix.Clear();
            customParams.Clear();
            ranges.Clear();
            resources.Clear();
            content.Clear();
            directoryMarker.Clear();
            shareName.Clear();
            sasToken.Clear();
            shares.Clear();
            nextMarker.Clear();
            uploadPath.Clear();
            customAuthorization.Clear();
            rawHeaders.Clear();
            subscriptionId.Clear();
            resourceGroupName.Clear();
            oauthProfile.Set("files");
            tenantId.Clear();
            // OAuth credentials are wiped only when the base resetCredentials flag asks for it;
            // otherwise a client id and secret survive the reset.
            if (resetCredentials) oauth.SetCredentials("", "", "");
        }

        public string GetAccountKey()
        {
            return accountKey.Get();
        }

        public void SetAccountKey(string value)
        {
            accountKey.Set(value);
        }

        public string GetAccountName()
        {
            return accountName.Get();
        }

        public void SetAccountName(string value)
        {
            accountName.Set(value);
        }

        public string GetEndpoint()
        {
            return endpoint.Get();
        }

        /// <summary>
        /// Trims the value, falls back to the default suffix when nothing is left, and drops one
        /// trailing slash. For example, " .example.net/ " becomes ".example.net", and "x//" becomes
        /// "x/" because only one slash is removed.
        /// </summary>
        public void SetEndpoint(string value)
        {
            endpoint.Set(value);
            endpoint.Trim();

            if (endpoint.Length() == 0)
            {
                endpoint.Set(".core.windows.net");
            }
            else if (endpoint.EndsWith("/"))
            {
                endpoint.Slice(0, endpoint.Length() - 1);
            }
        }

        private int GetMaxResults()
        {
            return maxResults;
        }

        private void SetMaxResults(int value)
        {
            // Accepts -1 or any value from 1 to 5000. So 0, -2 and 5001 all throw 202, and the
            // stored value is left unchanged.
            if (!(value == -1 || value >= 1) || value > 5000)
                throw new ApiException(202, "Valid values for MaxResults are -1 or 1-5000 (inclusive).");

            maxResults = value;
        }

        public NameValueList GetMetadata()
        {
            return metadata;
        }

        public string GetRawResponseHeaders()
        {
            return rawHeaders.Get();
        }

        public void SetRawResponseHeaders(string value)
        {
            rawHeaders.Set(value);
        }

        public string GetPrefix()
        {
            return prefix.Get();
        }

        public void SetPrefix(string value)
        {
            prefix.Set(value);
        }

        public NameValueList GetQueryParams()
        {
            return customParams;
        }

        public override string GetRangeHeader()
        {
            return rangeHeader.Get();
        }

        public override void SetRangeHeader(string value)
        {
            rangeHeader.Set(value);
        }

        public NameValueList GetResponseHeaders()
        {
            return ranges;
        }

        public byte[] GetContentBytes()
        {
            return content.ToArray();
        }

        public void SetContentBytes(byte[] value)
        {
            content.Set(value);
        }

        public string GetDirectoryMarker()
        {
            return directoryMarker.Get();
        }

        public void SetDirectoryMarker(string value)
        {
            directoryMarker.Set(value);
        }

        public NameValueList GetResources()
        {
            return resources;
        }

        public string GetShareName()
        {
            return shareName.Get();
        }

        /// <summary>
        /// Every '/' is removed before trimming, so "a/b " becomes "ab". Because of this a share
        /// name can never add path segments to the URLs built from it.
        /// </summary>
        public void SetShareName(string value)
        {
            shareName.Set(value);
            shareName.Replace("/", "");
            shareName.TrimAll();
        }

        public string GetSasToken()
        {
            return sasToken.Get();
        }

        public string GetNextMarker()
        {
            return nextMarker.Get();
        }

        public void SetNextMarker(string value)
        {
            nextMarker.Set(value);
        }

        public NameValueList GetShares()
        {
            return shares;
        }

        public bool GetUseHttps()
        {
            return useHttps;
        }

        public void SetUseHttps(bool value)
        {
            useHttps = value;
        }

        public OAuthData GetTokenInfo()
        {
            return oauth.GetData();
        }

        public string GetAlternateUrl()
        {
            return customAuthorization.Get();
        }

        public void SetAlternateUrl(string value)
        {
            customAuthorization.Set(value);
        }

        /// <summary>
        /// Accepts only "files" or "shares" and throws 202 otherwise. Switching profile empties the
        /// access token, refresh token, authorization code and scope, so the next AuthenticateAsync
        /// rebuilds the scope for the new profile instead of reusing the old one.
        /// </summary>
        private void SetOAuthProfile(string value)
        {
            TextBuffer profile = new TextBuffer();
            profile.Set(value);

            if (!profile.IsEqual("files") && !profile.IsEqual("shares"))
            {
                throw new ApiException(202, "Valid values for OAuthProfile.");
            }

            oauthProfile.Set(value);
            oauth.GetData().SetAccessToken("");
            oauth.GetData().SetRefreshToken("");
            oauth.GetData().SetAuthorizationCode("");
            oauth.GetData().SetScope("");
        }

        public override async Task InitializeAsync()
        {
            await base.InitializeAsync();
            ResetFields();
        }

        /// <summary>
        /// Resolves a property by name. Read-only names answer only a get; a set of one of them
        /// falls through to the later checks and finally to the base. Settable names return ""
        /// after storing. The checks run in order, so names handled here win over OAuth properties,
        /// and OAuth properties win over LogLevel, Range and the base class.
        /// </summary>
        protected internal override async Task<string> GetPropertyAsync(CommandRequest request)
        {
            if (request.Is("APIVersion") && request.IsGet())
            {
                return "2022-11-02";
            }

            if (request.Is("CopyId") && request.IsGet())
            {
                return copyId.Get();
            }

            if (request.Is("CopyProgress") && request.IsGet())
            {
                return copyProgress.Get();
            }

            if (request.Is("CopyStatus") && request.IsGet())
            {
                return copyStatus.Get();
            }

            if (request.Is("CopyStatusDesc") && request.IsGet())
            {
                return copyStatusDescription.Get();
            }

            if (request.Is("CreateShareQuota"))
            {
                if (request.IsGet())
                {
                    return createShareQuota.ToString();
                }

                createShareQuota = request.ToInt();
                return "";
            }

            if (request.Is("DeleteShareSnapshots"))
            {
                if (request.IsGet())
                {
                    return deleteShareSnapshots ? "True" : "False";
                }

                deleteShareSnapshots = request.ToBool();
                return "";
            }

            if (request.Is("Endpoint"))
            {
                if (request.IsGet())
                {
                    return GetEndpoint();
                }

                SetEndpoint(request.ToText());
                return "";
            }

            // A set of FragmentSize is accepted and ignored, while a get falls through to the base
            // class.
            if (request.Is("FragmentSize") && !request.IsGet())
            {
                return "";
            }

            if (request.Is("LastStringToSign") && request.IsGet())
            {
                return signer.GetLastStringToSign();
            }

            if (request.Is("MaxResults"))
            {
                if (request.IsGet())
                {
                    return GetMaxResults().ToString();
                }

                // SetMaxResults validates the value, so an out-of-range set throws instead of
                // returning "".
                SetMaxResults(request.ToInt());
                return "";
            }

            if (request.Is("SendMetadata"))
            {
                if (request.IsGet())
                {
                    return sendMetadata ? "True" : "False";
                }

                sendMetadata = request.ToBool();
                return "";
            }

            if (request.Is("SendMetadataOnCopy"))
            {
                if (request.IsGet())
                {
                    return sendMetadataOnCopy ? "True" : "False";
                }

                sendMetadataOnCopy = request.ToBool();
                return "";
            }

            if (request.Is("SharedAccessSignature"))
            {
                if (request.IsGet())
                {
                    return sasToken.Get();
                }

                sasToken.Set(request.ToText());
                return "";
            }

            if (request.Is("SubscriptionID"))
            {
                if (request.IsGet())
                {
                    return subscriptionId.Get();
                }

                subscriptionId.Set(request.ToText());
                return "";
            }

            if (request.Is("ResourceGroupName"))
            {
                if (request.IsGet())
                {
                    return resourceGroupName.Get();
                }

                resourceGroupName.Set(request.ToText());
                return "";
            }

            if (request.Is("OAuthProfile"))
            {
                if (request.IsGet())
                {
                    return oauthProfile.Get();
                }

                SetOAuthProfile(request.ToText());
                return "";
            }

            if (request.Is("TenantID"))
            {
                if (request.IsGet())
                {
                    return tenantId.Get();
                }

                tenantId.Set(request.ToText());
                return "";
            }

            // Any name the OAuth client claims is answered by it and never reaches the LogLevel,
            // Range or base handling below.
            if (oauth != null && oauth.HandlesProperty(request))
            {
                return await oauth.GetPropertyAsync(request);
            }

            if (request.Is("LogLevel"))
            {
                if (request.IsGet())
                {
                    return await base.GetPropertyAsync(request);
                }

                // A LogLevel set is passed to the OAuth client first and then to the base, so both
                // log at the same level; a get comes only from the base.
                await oauth.GetPropertyAsync(request);
                return await base.GetPropertyAsync(request);
            }

            if (request.Is("Range"))
            {
                if (request.IsGet())
                {
                    return rangeHeader.Get();
                }

                rangeHeader.Set(request.ToText());
                return "";
            }

            return await base.GetPropertyAsync(request);
        }

        /// <summary>
        /// Builds a file URL with comp=copy and the copy id, and adds the abort action header. Both
        /// the path and the copy id must be given.
        /// </summary>
        public async Task AbortCopyAsync(string filePath, string copyIdentifier)
        {
            RequireShare();
            RequireParameter(filePath, "DestFilePath must be specified when calling this method.", true);
            RequireValue(copyIdentifier, "CopyId must be specified when calling this method.");

            TextBuffer url = new TextBuffer();
            BuildFileUrl(shareName.Get(), filePath, url);
            AddQueryParam("comp", "copy");
            AddQueryParam("copyid", copyIdentifier);
            SetRequestHeader("x-ms-copy-action", "abort");

            await SendAsync(url.Get(), 5, "");
        }

        public async Task AddMetadataAsync(string name, string value)
        {
            MetadataEntry entry = new MetadataEntry();
            entry.SetName(name);
            entry.SetValue(value);
            metadata.Add(entry);
        }

        public void AddMetadata(string name, string value)
        {
            MetadataEntry entry = new MetadataEntry();
            entry.SetName(name);
            entry.SetValue(value);
            metadata.Add(entry);
        }

        public async Task SetHeaderAsync(string name, string value)
        {
            I(customParams, name, value, false);
        }

        /// <summary>
        /// Clears bytes first..last inclusive. The three checks keep both bounds at 0 or above and
        /// last at or after first; for example, first 0 and last 511 give the header "bytes=0-511",
        /// a 512-byte range.
        /// </summary>
        public async Task ClearRangeAsync(string filePath, long first, long last)
        {
            RequireShare();
            RequireParameter(filePath, "DestFilePath must be specified when calling this method.", true);

            if (first < 0L) throw new ApiException(202, "First must be greater than or equal to 0.");
            if (last < 0L) throw new ApiException(202, "Last must be greater than or equal to 0.");
            if (last < first) throw new ApiException(202, "Last must be greater than or equal to First.");

            TextBuffer url = new TextBuffer();
            BuildFileUrl(shareName.Get(), filePath, url);
            AddQueryParam("comp", "range");
            SetRequestHeader("x-ms-write", "clear");
            workBuffer.Format("bytes=%lld-%lld", new object[] { first, last });
            SetRequestHeader("x-ms-range", workBuffer.Get());

            await SendAsync(url.Get(), 5, "");
        }

        /// <summary>
        /// The target URL uses destinationShare when one is given and the current share otherwise,
        /// while the source URL always uses the current share. The source is built in workBuffer
        /// and sent as x-ms-copy-source.
        /// </summary>
        public async Task<string> CopyFileAsync(string fromFilePath, string toFilePath, string destinationShare)
        {
            RequireShare();
            RequireParameter(fromFilePath, "FromFilePath must be specified when calling this method.", true);
            RequireParameter(toFilePath, "ToFilePath must be specified when calling this method.", true);

            TextBuffer targetShare = new TextBuffer();
            targetShare.Set(W(destinationShare) > 0 ? destinationShare : shareName.Get());
            targetShare.TrimAll();

            TextBuffer url = new TextBuffer();
            BuildFileUrl(targetShare.Get(), toFilePath, url);
            BuildFileUrl(shareName.Get(), fromFilePath, workBuffer);
            SetRequestHeader("x-ms-copy-source", workBuffer.Get());

            // Metadata is copied onto the new file only when SendMetadataOnCopy is set,
            // independent of SendMetadata.
            if (sendMetadataOnCopy)
            {
                AddMetadataHeaders();
            }

            await SendAsync(url.Get(), 5, "");

            ReadCopyHeaders();
            // Returns the copy id only while the copy is still "pending"; any other status, such
            // as a copy that finished at once, returns "". The copy fields are filled in either
            // case.
            return copyStatus.IsEqual("pending") ? copyId.Get() : "";
        }

        /// <summary>
        /// FormatPath normalizes the path into workBuffer, and that normalized path is both used
        /// for the URL and returned. A fileLength of 0 is allowed; a negative length throws 202
        /// before any request is made.
        /// </summary>
        public async Task<string> CreateFileAsync(string newFilePath, long fileLength)
        {
            RequireShare();
            RequireParameter(newFilePath, "NewFilePath must be specified when calling this method.", true);

            if (fileLength < 0L) throw new ApiException(202, "FileLength must be greater than or equal to 0.");

            FormatPath(newFilePath, workBuffer);
            TextBuffer url = new TextBuffer();
            BuildFileUrl(shareName.Get(), workBuffer.Get(), url);
            SetRequestHeader("x-ms-type", "file");
            SetRequestHeaderLong("x-ms-content-length", fileLength);

            if (sendMetadata)
            {
                AddMetadataHeaders();
            }

            await SendAsync(url.Get(), 5, "");
            return workBuffer.Get();
        }

        /// <summary>
        /// Creates a directory with restype=directory and returns the normalized path from
        /// workBuffer. Metadata headers are added only when SendMetadata is set.
        /// </summary>
        public async Task<string> CreateDirectoryAsync(string newFolderPath)
        {
            RequireShare();
            RequireParameter(newFolderPath, "NewFolderPath must be specified when calling this method.", true);

            FormatPath(newFolderPath, workBuffer);
            TextBuffer url = new TextBuffer();
            BuildFileUrl(shareName.Get(), workBuffer.Get(), url);
            AddQueryParam("restype", "directory");

            if (sendMetadata)
            {
                AddMetadataHeaders();
            }

            await SendAsync(url.Get(), 5, "");
            return workBuffer.Get();
        }

        public async Task CreateShareAsync()
        {
            RequireShare();
            TextBuffer url = new TextBuffer();

            // With OAuth the share is created through the management URL with a JSON properties
            // body. Otherwise the file-service URL is used with restype=share, an optional quota
            // header and optional metadata headers.
            if (UsesOAuth())
            {
                TextBuffer body = new TextBuffer();
                BuildManagementUrl(shareName.Get(), url);
                AddQueryParam("api-version", "2023-01-01");
                await BuildShareJsonAsync(createShareQuota, body);
                await SendAsync(url.Get(), 5, body.Get());
            }
            else
            {
                BuildFileUrl(shareName.Get(), "", url);
                AddQueryParam("restype", "share");

                if (createShareQuota > 0)
                {
                    SetRequestHeaderInt("x-ms-share-quota", createShareQuota);
                }

                if (sendMetadata)
                {
                    AddMetadataHeaders();
                }

                await SendAsync(url.Get(), 5, "");
            }
        }

        /// <summary>
        /// The request goes to the new path, while x-ms-file-rename-source carries the full URL of
        /// the old path, which BuildFileUrl can extend with the SAS token. The replace header is
        /// sent only when the base replaceIfExists flag is true.
        /// </summary>
        public async Task RenameFileAsync(string oldFilePath, string newFilePath)
        {
            RequireShare();
            RequireParameter(oldFilePath, "OldFilePath must be specified when calling this method.", true);
            RequireParameter(newFilePath, "NewFilePath must be specified when calling this method.", true);

            TextBuffer url = new TextBuffer();
            TextBuffer source = new TextBuffer();
            BuildFileUrl(shareName.Get(), newFilePath, url);
            BuildFileUrl(shareName.Get(), oldFilePath, source);
            AddQueryParam("comp", "rename");
            SetRequestHeader("x-ms-file-rename-source", source.Get());

            if (replaceIfExists) SetRequestHeader("x-ms-file-rename-replace-if-exists", "true");

            await SendAsync(url.Get(), 5, "");
        }

        /// <summary>
        /// Works like RenameFileAsync plus restype=directory. No replace-if-exists header is ever
        /// sent for directories.
        /// </summary>
        public async Task RenameDirectoryAsync(string oldDirPath, string newDirPath)
        {
            RequireShare();
            RequireParameter(oldDirPath, "oldDirPath must be specified when calling this method.", true);
            RequireParameter(newDirPath, "newDirPath must be specified when calling this method.", true);

            TextBuffer url = new TextBuffer();
            TextBuffer source = new TextBuffer();
            BuildFileUrl(shareName.Get(), newDirPath, url);
            BuildFileUrl(shareName.Get(), oldDirPath, source);
            AddQueryParam("comp", "rename");
            AddQueryParam("restype", "directory");
            SetRequestHeader("x-ms-file-rename-source", source.Get());

            await SendAsync(url.Get(), 5, "");
        }

        public async Task DeleteFileAsync(string filePath)
        {
            RequireShare();
            RequireParameter(filePath, "FilePath must be specified when calling this method.", true);

            TextBuffer url = new TextBuffer();
            BuildFileUrl(shareName.Get(), filePath, url);

            await SendAsync(url.Get(), 6, "");
        }

        public async Task DeleteDirectoryAsync(string filePath)
        {
            RequireShare();
            RequireParameter(filePath, "FilePath must be specified when calling this method.", true);

            TextBuffer url = new TextBuffer();
            BuildFileUrl(shareName.Get(), filePath, url);
            AddQueryParam("restype", "directory");

            await SendAsync(url.Get(), 6, "");
        }

        /// <summary>
        /// Snapshot deletion is requested differently on each path: as a $include=snapshots query
        /// parameter for the management API, or as the x-ms-delete-snapshots header for the file
        /// service.
        /// </summary>
        public async Task DeleteShareAsync()
        {
            RequireShare();
            TextBuffer url = new TextBuffer();

            if (UsesOAuth())
            {
                BuildManagementUrl(shareName.Get(), url);
                AddQueryParam("api-version", "2023-01-01");

                if (deleteShareSnapshots)
                {
                    AddQueryParam("$include", "snapshots");
                }
            }
            else
            {
                BuildFileUrl(shareName.Get(), "", url);
                AddQueryParam("restype", "share");

                if (deleteShareSnapshots)
                {
                    SetRequestHeader("x-ms-delete-snapshots", "include");
                }
            }

            await SendAsync(url.Get(), 6, "");
        }

        /// <summary>
        /// Fetches the file's bytes into content rather than sending them. The range header is
        /// added only when GetRangeValue yields a range, and the response is buffered.
        /// </summary>
        public async Task UploadFileAsync(string filePath)
        {
            RequireShare();
            RequireParameter(filePath, "FilePath must be specified when calling this method.", true);

            TextBuffer url = new TextBuffer();
            TextBuffer range = new TextBuffer();
            BuildFileUrl(shareName.Get(), filePath, url);
            GetRangeValue(range);
            SetRequestHeaderIfSet("x-ms-range", range.Get());

            try
            {
                try
                {
                    SetBufferResponse(true);
                    SetTransferMode(true);
                    await SendDownloadAsync(url.Get(), 1, "", false);
                }
                catch (ApiException ex)
                {
                    // On error 301 whatever bytes already arrived are kept in content, and any
                    // failure while saving them is ignored. The original exception is always
                    // rethrown, so CompleteDownloadAsync runs only after a full success.
                    if (ex.GetCode() == 301)
                    {
                        // probably got some bytes, take them
                        try
                        {
                            KeepPartialContent(content);
                        }
                        catch (Exception)
                        {
                        }
                    }

                    throw;
                }
            }
            finally
            {
                // EndDownload runs on success and on failure alike, so transfer state never
                // outlives the call.
                EndDownload();
            }

            await CompleteDownloadAsync(content, true);
        }

        public async Task GetFilePropertiesAsync(string filePath)
        {
            RequireShare();
            RequireParameter(filePath, "FilePath must be specified when calling this method.", true);

            await FetchPropertiesAsync(filePath, 0);
        }

        public async Task GetDirectoryPropertiesAsync(string filePath)
        {
            RequireShare();
            RequireParameter(filePath, "FilePath must be specified when calling this method.", true);

            await FetchPropertiesAsync(filePath, 1);
        }

        /// <summary>
        /// Builds a signed access URL locally without contacting the service, and requires an
        /// account name and key. Permissions and expiry may be omitted only when customParams holds
        /// a "si" entry whose value passes the W check.
        /// </summary>
        public async Task<string> GenerateSasAsync(string filePath, string permissions, string startTime, string expiryTime)
        {
            RequireShare();
            RequireValue(accountName.Get(), "The Account property must be set before calling this method.");
            RequireValue(accountKey.Get(), "The AccessKey property must be set before calling this method.");

            int index = FindParam(customParams, "si");
            if (index < 0 || W(((NameValuePair)customParams[index]).GetValue()) == 0)
            {
                RequireValue(permissions, "Permissions must be specified when calling this method unless a non-empty \"si\" query parameter is present.");
                RequireValue(expiryTime, "ExpiryTime must be specified when calling this method unless a non-empty \"si\" query parameter is present.");
            }

            TextBuffer path = new TextBuffer();
            FormatPath(filePath, path);

            // A path of "/" is the share root. Clearing it makes the signed resource the share
            // itself ("sr" = "s") rather than a file ("f").
            if (path.IsEqual("/"))
            {
                path.Clear();
            }

            workBuffer.Clear();

            try
            {
                TextBuffer resource = new TextBuffer();

                AddQueryParam("sv", "2022-11-02");
                oD("sp", permissions);
                oD("st", startTime);
                oD("se", expiryTime);
                AddQueryParam("sr", path.Length() > 0 ? "f" : "s");

                // The signed resource is the share name followed by the path, for example "docs" +
                // "/a/b.txt" gives "docs/a/b.txt"; for a share-level token it is just "docs".
                resource.Set(shareName.Get());
                if (path.Length() > 0)
                {
                    resource.Append(path.Get());
                }

                // Custom parameters are added only when their name is not already queued, so a
                // caller-supplied "sv" or "sp" does not create a second copy next to the values
                // set above.
                ApplyCustomQueryParams(true);
                signer.SetCredentials(accountName.Get(), accountKey.Get());
                // The signature lands in workBuffer and is then added as "sig". After that,
                // workBuffer is overwritten with the final URL from BuildRequestUrl, which is what
                // the method returns.
                signer.SignSas("file", resource.Get(), queryParameters, workBuffer);
                AddQueryParam("sig", workBuffer.Get());

                BuildFileUrl(shareName.Get(), path.Get(), resource);
                BuildRequestUrl(resource.Get(), workBuffer);
            }
            finally
            {
                // ResetRequest runs even when signing throws, so the SAS parameters queued here
                // are not carried into the next request.
                ResetRequest();
            }

            return workBuffer.Get();
        }

        /// <summary>
        /// Lists a file's ranges into the ranges list, which is always rebuilt and never
        /// accumulated. The children of /Ranges are visited with 1-based indexes, and each gives
        /// one RangeEntry with Start and End read as longs.
        /// </summary>
        public async Task ListRangesAsync(string filePath)
        {
            RequireShare();
            RequireParameter(filePath, "FilePath must be specified when calling this method.", true);

            TextBuffer url = new TextBuffer();
            BuildFileUrl(shareName.Get(), filePath, url);
            AddQueryParam("comp", "rangelist");

            await SendAsync(url.Get(), 1, "");

            k("/Ranges");
            ranges.Clear();
            int count = GetChildCount();

            for (int i = 1; i <= count; i++)
            {
                RangeEntry range = new RangeEntry();
                SelectIndexedPath("/Ranges", i, "/Start");
                range.SetStart(ReadLong());
                SelectIndexedPath("/Ranges", i, "/End");
                range.SetEnd(ReadLong());
                ranges.Add(range);
            }
        }

        /// <summary>
        /// Fills shares with exactly one entry for the current share and raises one ShareList event
        /// after the batch flag is cleared. batchInProgress stays true for the whole call, so the
        /// two shared-key requests are not separated by a WriteChunkAsync state reset.
        /// </summary>
        public async Task GetShareStatsAsync()
        {
            RequireShare();
            ShareProperties share = new ShareProperties();

            try
            {
                batchInProgress = true;
                ResetState();
                TextBuffer url = new TextBuffer();

                if (UsesOAuth())
                {
                    TextBuffer body = new TextBuffer();
                    BuildManagementUrl(shareName.Get(), url);
                    AddQueryParam("api-version", "2023-01-01");
                    AddQueryParam("$expand", "stats");

                    await SendAsync(url.Get(), 1, "");

                    await jsonParser.ResetAsync();
                    jsonParser.SetBuildTree(true);
                    jsonParser.SetInputMode(3);
                    ReadResponseBody(body);

                    if (body.Length() > 0)
                    {
                        jsonParser.SetInput(body.Get());
                        await jsonParser.ParseAsync();
                        jsonParser.SelectPath("/json/id");
                        // Parsing starts at the /json/id node, and ParseShareAsync walks it and
                        // its following siblings. If the body is empty, the share is still added
                        // and reported, with its fields left at their defaults.
                        await ParseShareAsync(jsonParser.GetSelectedNode(), share);
                    }
                }
                else
                {
                    BuildFileUrl(shareName.Get(), "", url);
                    AddQueryParam("restype", "share");

                    await SendAsync(url.Get(), 3, "");

                    // The first request returns the share's ETag, Last-Modified, quota and
                    // metadata in headers. The second request, to the same URL with restype=share
                    // and comp=stats, returns the usage in XML.
                    ReadShareHeaders(shareName.Get(), share);
                    ReadMetadataHeaders();
                    AddQueryParam("restype", "share");
                    AddQueryParam("comp", "stats");

                    await SendAsync(url.Get(), 1, "");

                    k("/ShareStats/ShareUsageBytes");
                    share.SetUsage(ReadLong());
                }

                shares.Clear();
                shares.Add(share);
            }
            finally
            {
                batchInProgress = false;
            }

            FireShareList(share.GetName(), share.GetETag(), share.GetLastModified(), share.GetUsage());
        }

        /// <summary>
        /// Lists one page of a directory. The path is normalized first, and that normalized form
        /// becomes the parent path of every listed entry.
        /// </summary>
        public async Task ListDirectoryAsync(string directoryPath)
        {
            RequireShare();

            TextBuffer path = new TextBuffer();
            TextBuffer url = new TextBuffer();
            FormatPath(directoryPath, path);
            BuildFileUrl(shareName.Get(), path.Get(), url);
            AddQueryParam("restype", "directory");
            AddQueryParam("comp", "list");
            AddQueryParam("include", "Timestamps,ETag,Attributes");
            oD("marker", directoryMarker.Get());
            oD("prefix", prefix.Get());

            if (maxResults > 0)
            {
                AddQueryParamInt("maxresults", maxResults);
            }

            await SendAsync(url.Get(), 1, "");

            // Earlier results are kept only when AccumulateResults is on and this call continued
            // from a marker, so the first page always starts an empty list.
            if (!AccumulateResults || directoryMarker.Length() == 0)
            {
                resources.Clear();
            }

            await ParseEntriesAsync(shareName.Get(), path.Get());

            // The marker is cleared when the response has no NextMarker, so an empty
            // DirectoryMarker means the last page was read. For example, a page returning "m1"
            // stores "m1", and the next call sends marker=m1.
            if (!await TryReadXPathAsync("/EnumerationResults/NextMarker", directoryMarker))
            {
                directoryMarker.Clear();
            }
        }

        public async Task ListShareAsync()
        {
            TextBuffer url = new TextBuffer();

            if (UsesOAuth())
            {
                // A stored nextLink is used as the complete request URL, without api-version, page
                // size or filter. Those parameters apply only when the first page is requested.
                if (nextMarker.Length() > 0)
                {
                    url.Set(nextMarker.Get());
                }
                else
                {
                    BuildManagementUrl("", url);
                    AddQueryParam("api-version", "2023-01-01");

                    if (maxResults > 0)
                    {
                        AddQueryParamInt("maxpagesize", maxResults);
                    }

                    if (prefix.Length() > 0)
                    {
                        // The prefix is passed unchanged as the $filter expression, so with OAuth
                        // it must already be a filter, not a name prefix.
                        AddQueryParam("$filter", prefix.Get());
                    }
                }

                await SendAsync(url.Get(), 1, "");

                if (!AccumulateResults || nextMarker.Length() == 0)
                {
                    shares.Clear();
                }

                await ParseShareListAsync();
            }
            else
            {
                BuildFileUrl("", "", url);
                AddQueryParam("comp", "list");
                oD("marker", nextMarker.Get());
                oD("prefix", prefix.Get());

                if (maxResults > 0)
                {
                    AddQueryParamInt("maxresults", maxResults);
                }

                await SendAsync(url.Get(), 1, "");

                // The same accumulation rule as ListDirectoryAsync applies: the list is cleared
                // unless AccumulateResults is on and a marker was in use.
                if (!AccumulateResults || nextMarker.Length() == 0)
                {
                    shares.Clear();
                }

                ParseShareListXml();

                if (!await TryReadXPathAsync("/EnumerationResults/NextMarker", nextMarker))
                {
                    nextMarker.Clear();
                }
            }
        }

        /// <summary>
        /// Writes the bytes currently held in content at writeOffset. Passing null data makes
        /// WriteContentAsync take the length from content.
        /// </summary>
        public async Task WriteRangeAsync(string filePath, long writeOffset)
        {
            RequireShare();
            RequireParameter(filePath, "FilePath must be specified when calling this method.", true);

            if (writeOffset < 0L) throw new ApiException(202, "WriteOffset must be greater than or equal to 0.");

            TextBuffer url = new TextBuffer();
            BuildFileUrl(shareName.Get(), filePath, url);

            await WriteContentAsync(url.Get(), writeOffset, null);
        }

        /// <summary>
        /// Changes the file length through comp=properties and x-ms-content-length; a size of 0 is
        /// allowed.
        /// </summary>
        public async Task SetFileSizeAsync(string filePath, long newSize)
        {
            RequireShare();
            RequireParameter(filePath, "FilePath must be specified when calling this method.", true);

            if (newSize < 0L) throw new ApiException(202, "NewSize must be greater than or equal to 0.");

            TextBuffer url = new TextBuffer();
            BuildFileUrl(shareName.Get(), filePath, url);
            AddQueryParam("comp", "properties");
            SetRequestHeaderLong("x-ms-content-length", newSize);

            await SendAsync(url.Get(), 5, "");
        }

        public async Task SetFileAttributesAsync(string filePath, int resourceType, bool preserve, bool normal, bool readOnly, bool hidden, bool system, bool archive, bool temporary, bool offline, bool notContentIndexed, bool noScrubData, string creationTime, string lastWriteTime, string changeTime)
        {
            RequireShare();
            RequireParameter(filePath, "FilePath must be specified when calling this method.", true);

            if (!preserve)
            {
                // With preserve off, Normal combined with any other attribute throws. The |
                // operators are evaluated before &&, so this reads as normal && (any other flag).
                if (normal && readOnly | hidden | system | archive | temporary | offline | notContentIndexed | noScrubData)
                {
                    throw new ApiException(202, "The 'Normal' attribute is valid only if it is used alone.");
                }
            }

            TextBuffer url = new TextBuffer();
            JsonWriter attributes = new JsonWriter();

            // Builds the attribute list. Directory is added for resourceType 1, and Temporary only
            // for files (resourceType 0). For example, ReadOnly and Hidden on a file give
            // "ReadOnly|Hidden" in the header, and Normal alone gives "None".
            if (!preserve)
            {
                if (normal)
                {
                    attributes.Add("None");
                }
                else
                {
                    if (readOnly) attributes.Add("ReadOnly");
                    if (hidden) attributes.Add("Hidden");
                    if (system) attributes.Add("System");
                    if (resourceType == 1) attributes.Add("Directory");
                    if (archive) attributes.Add("Archive");
                    if (temporary && resourceType == 0) attributes.Add("Temporary");
                    if (offline) attributes.Add("Offline");
                    if (notContentIndexed) attributes.Add("NotContentIndexed");
                    if (noScrubData) attributes.Add("NoScrubData");
                }
            }

            BuildFileUrl(shareName.Get(), filePath, url);
            AddQueryParam("comp", "properties");

            if (resourceType == 1)
            {
                AddQueryParam("restype", "directory");
            }

            // With preserve set, the literal "preserve" is sent and the individual flags are
            // ignored.
            SetRequestHeader("x-ms-file-attributes", preserve ? "preserve" : ByteSegmentFactory.Join(attributes.ToArray(), "|"));

            if (creationTime != null && W(creationTime) != 0)
            {
                SetRequestHeader("x-ms-file-creation-time", creationTime);
            }

            if (lastWriteTime != null && W(lastWriteTime) != 0)
            {
                SetRequestHeader("x-ms-file-last-write-time", lastWriteTime);
            }

            if (changeTime != null && W(changeTime) != 0)
            {
                SetRequestHeader("x-ms-file-change-time", changeTime);
            }

            await SendAsync(url.Get(), 5, "");
        }

        /// <summary>
        /// Quota must be at least 1. With OAuth it is sent as shareQuota in a JSON body with verb 7
        /// on the management URL; otherwise it goes in the x-ms-share-quota header with
        /// comp=properties.
        /// </summary>
        public async Task SetShareQuotaAsync(int quota)
        {
            RequireShare();

            if (quota < 1) throw new ApiException(202, "Quota must be greater than or equal to 1.");

            TextBuffer url = new TextBuffer();

            if (UsesOAuth())
            {
                TextBuffer body = new TextBuffer();
                BuildManagementUrl(shareName.Get(), url);
                AddQueryParam("api-version", "2023-01-01");
                await BuildShareJsonAsync(quota, body);
                await SendAsync(url.Get(), 7, body.Get());
            }
            else
            {
                BuildFileUrl(shareName.Get(), "", url);
                AddQueryParam("restype", "share");
                AddQueryParam("comp", "properties");
                SetRequestHeaderInt("x-ms-share-quota", quota);
                await SendAsync(url.Get(), 5, "");
            }
        }

        /// <summary>
        /// resourceType 0 targets a file, 1 a directory and 2 the share itself, as the restype
        /// values below show. A path is required for types 0 and 1; a missing one throws 604 with
        /// the type in the message.
        /// </summary>
        public async Task SetMetadataAsync(string path, int resourceType)
        {
            RequireShare();

            if (resourceType < 0 || resourceType > 2) throw new ApiException(202, "ResourceType must be 0, 1, or 2.");

            if (resourceType < 2 && (path == null || W(path) == 0))
            {
                TextBuffer message = new TextBuffer();
                message.Format("Path must be specified when calling this method with a ResourceType of %d.", new object[] { resourceType });
                throw new ApiException(604, message.Get());
            }

            TextBuffer url = new TextBuffer();

            if (resourceType == 2 && UsesOAuth())
            {
                TextBuffer body = new TextBuffer();
                BuildManagementUrl(shareName.Get(), url);
                AddQueryParam("api-version", "2023-01-01");
                // A quota of 0 leaves shareQuota out of the body, so only metadata is sent,
                // whatever SendMetadata says.
                bool savedSendMetadata = sendMetadata;
                sendMetadata = true;
                try
                {
                    await BuildShareJsonAsync(0, body);
                }
                finally
                {
                    sendMetadata = savedSendMetadata;
                }
                await SendAsync(url.Get(), 7, body.Get());
            }
            else
            {
                // For the share the path is ignored. Metadata headers are always added on this
                // path, whatever SendMetadata says.
                BuildFileUrl(shareName.Get(), resourceType < 2 ? path : "", url);
                AddMetadataHeaders();
                AddQueryParam("comp", "metadata");

                if (resourceType == 1)
                {
                    AddQueryParam("restype", "directory");
                }
                else if (resourceType == 2)
                {
                    AddQueryParam("restype", "share");
                }

                await SendAsync(url.Get(), 5, "");
            }
        }

        /// <summary>
        /// Despite its name, this uploads content to the normalized path through UploadRangesAsync,
        /// then returns that normalized path, for example "/dir/file.txt".
        /// </summary>
        public async Task<string> NormalizePathAsync(string newFilePath)
        {
            RequireShare();
            RequireParameter(newFilePath, "NewFilePath must be specified when calling this method.", true);

            TextBuffer path = new TextBuffer();
            FormatPath(newFilePath, path);

            await UploadRangesAsync(path.Get());

            workBuffer.SetFrom(path);
            return workBuffer.Get();
        }

        /// <summary>
        /// Each entry is sent as a request header. Names not already starting with "x-ms-meta-" get
        /// that prefix, so "owner" becomes "x-ms-meta-owner"; a duplicate name is set twice through
        /// SetRequestHeader.
        /// </summary>
        private void AddMetadataHeaders()
        {
            MetadataEntry entry;
            TextBuffer name = new TextBuffer();

            for (int i = 0; i < metadata.Count; i++)
            {
                entry = (MetadataEntry)metadata[i];
                name.Set(entry.GetName());

                if (!name.StartsWith("x-ms-meta-"))
                {
                    name.Set("x-ms-meta-");
                    name.Append(entry.GetName());
                }

                SetRequestHeader(name.Get(), entry.GetValue());
            }
        }

        /// <summary>
        /// Writes nothing when metadata is empty, so the body then has no "metadata" member at all.
        /// </summary>
        private async Task WriteMetadataJsonAsync()
        {
            if (metadata.Count == 0)
            {
                return;
            }

            await jsonBuilder.WriteNameAsync("metadata");
            await jsonBuilder.BeginObjectAsync();

            for (int i = 0; i < metadata.Count; i++)
            {
                MetadataEntry entry = (MetadataEntry)metadata[i];
                await jsonBuilder.WriteValueAsync(entry.GetName(), entry.GetValue(), 2);
            }

            await jsonBuilder.EndObjectAsync();
        }

        /// <summary>
        /// Produces {"properties":{...}} into output, with shareQuota only for a quota above 0 and
        /// a metadata object only when SendMetadata is set. With quota 0 and SendMetadata off, the
        /// result is an empty properties object.
        /// </summary>
        private async Task BuildShareJsonAsync(int quota, TextBuffer output)
        {
            await jsonBuilder.ResetAsync();
            await jsonBuilder.BeginObjectAsync();
            await jsonBuilder.WriteNameAsync("properties");
            await jsonBuilder.BeginObjectAsync();

            if (quota > 0)
            {
                TextBuffer value = new TextBuffer();
                value.AppendInt(quota);
                await jsonBuilder.WriteValueAsync("shareQuota", value.Get(), 3);
            }

            if (sendMetadata)
            {
                await WriteMetadataJsonAsync();
            }

            await jsonBuilder.EndObjectAsync();
            await jsonBuilder.EndObjectAsync();
            output.Set(jsonBuilder.GetText());
        }

        private void BuildFileUrl(string share, string path, TextBuffer url)
        {
            url.Set(useHttps ? "https://" : "http://");
            url.Append(accountName.Get());
            url.Append(".file");
            url.Append(endpoint.Get());
            url.AppendChar('/');

            if (W(share) > 0)
            {
                url.Append(share);

                if (W(path) > 0)
                {
                    if (B("/", path, 1) != 0)
                    {
                        url.AppendChar('/');
                    }

                    SignatureBuilder.AppendEncodedPath(path, url);

                    // A trailing slash left by the encoded path is dropped, so a directory path
                    // "/a/b/" gives ".../docs/a/b".
                    if (url.EndsWith("/"))
                    {
                        url.Slice(0, url.Length() - 1);
                    }
                }
            }

            // Every file-service URL gets the SAS token appended here, including copy and rename
            // source URLs built with this method.
            AppendSasToken(url);
        }

        /// <summary>
        /// Builds the management resource path, for example
        /// ".../subscriptions/S/resourceGroups/G/providers/Microsoft.Storage/storageAccounts/acct/fileServices/default/shares/docs".
        /// Unlike BuildFileUrl, it never appends the SAS token; with an empty share it names the
        /// share collection used for listing.
        /// </summary>
        private void BuildManagementUrl(string share, TextBuffer url)
        {
            url.Set(useHttps ? "https://" : "http://");
            url.Append("management.azure.com/subscriptions/");
            url.Append(subscriptionId.Get());
            url.Append("/resourceGroups/");
            url.Append(resourceGroupName.Get());
            url.Append("/providers/Microsoft.Storage/storageAccounts/");
            url.Append(accountName.Get());
            url.Append("/fileServices/default/shares");

            if (W(share) > 0)
            {
                url.AppendChar('/');
                url.Append(share);
            }
        }

        /// <summary>
        /// Produces the canonical path form used for URLs and returned names. One trailing slash is
        /// removed only when more than one character remains, so "/a/b/" becomes "/a/b" while "/"
        /// stays "/".
        /// </summary>
        private void FormatPath(string path, TextBuffer output)
        {
            output.Clear();

            if (B("/", path, 1) != 0)
            {
                output.AppendChar('/');
            }

            output.Append(path);

            if (output.Length() > 1 && output.EndsWith("/"))
            {
                output.Slice(0, output.Length() - 1);
            }
        }

        /// <summary>
        /// resourceType 0 reads file properties and 1 adds restype=directory. Copy headers are read
        /// only for files. resources is replaced by this single entry, and one ResourceList event
        /// is raised.
        /// </summary>
        private async Task FetchPropertiesAsync(string path, int resourceType)
        {
            TextBuffer url = new TextBuffer();
            // The normalized path is kept in workBuffer across SendAsync and used again afterwards
            // for the entry's path and name.
            FormatPath(path, workBuffer);
            BuildFileUrl(shareName.Get(), workBuffer.Get(), url);

            if (resourceType == 1)
            {
                AddQueryParam("restype", "directory");
            }

            FileProperties properties = new FileProperties();

            await SendAsync(url.Get(), 3, "");

            ReadFileProperties(shareName.Get(), workBuffer.Get(), resourceType, properties);
            ReadMetadataHeaders();

            if (resourceType == 0)
            {
                ReadCopyHeaders();
            }

            resources.Clear();
            resources.Add(properties);
            FireResourceList(properties.GetName(), properties.GetPath(), properties.GetShare(), properties.GetResourceType(), properties.GetLastModified(), properties.GetSize(), properties.GetContentType());
        }

        private void ReadCopyHeaders()
        {
            copyId.Set(FZ("x-ms-copy-id"));
            copyProgress.Set(FZ("x-ms-copy-progress"));
            copyStatus.Set(FZ("x-ms-copy-status"));
            copyStatusDescription.Set(FZ("x-ms-copy-status-description"));
        }

        /// <summary>
        /// Replaces the metadata list with the response's metadata. Each name loses its
        /// 10-character "x-ms-meta-" prefix, so "x-ms-meta-owner" is stored as "owner"; any
        /// metadata queued for sending is discarded.
        /// </summary>
        private void ReadMetadataHeaders()
        {
            metadata.Clear();
            TextBuffer name = new TextBuffer();
            NameValueList headers = GetResponseHeaderList();

            for (int i = 0; i < headers.Count; i++)
            {
                HeaderEntry header = (HeaderEntry)headers[i];
                name.Set(header.GetName());

                if (name.StartsWith("x-ms-meta-"))
                {
                    name.RemoveStart(10);
                    AddMetadata(name.Get(), header.GetValue());
                }
            }
        }

        private void ReadFileProperties(string share, string path, int resourceType, FileProperties properties)
        {
            TextBuffer value = new TextBuffer();
            TextBuffer attributes = new TextBuffer();

            properties.SetContentMD5(FZ("Content-MD5"));
            properties.SetContentType(FZ("Content-Type"));
            properties.SetETag(FZ("ETag"));
            properties.SetLastModified(FZ("Last-Modified"));
            properties.SetCreationTime(FZ("x-ms-file-creation-time"));
            properties.SetLastWriteTime(FZ("x-ms-file-last-write-time"));
            properties.SetChangeTime(FZ("x-ms-file-change-time"));

            value.Set(path);
            // The name is the text after the last '/', so "/a/b.txt" gives "b.txt". With no slash,
            // LastIndexOf returns -1, nothing is removed, and the whole path becomes the name.
            value.RemoveStart(value.LastIndexOf('/') + 1);
            properties.SetName(value.Get());
            properties.SetPath(path);
            properties.SetShare(share);

            value.Set(FZ("Content-Length"));
            // A missing Content-Length header gives a size of 0 instead of a parse of empty text.
            properties.SetSize(value.Length() > 0 ? value.ToLong() : 0L);
            properties.SetResourceType(resourceType);

            attributes.Set(FZ("x-ms-file-attributes"));
            ApplyAttributes(attributes, properties);
        }

        /// <summary>
        /// Visits the /EnumerationResults/Entries children with 1-based indexes and appends one
        /// FileProperties per entry to resources. Clearing the list is left to the caller, and a
        /// ResourceList event is raised for each entry.
        /// </summary>
        private async Task ParseEntriesAsync(string share, string directory)
        {
            k("/EnumerationResults/Entries");
            int count = GetChildCount();

            TextBuffer path = new TextBuffer();
            TextBuffer name = new TextBuffer();
            TextBuffer lastModified = new TextBuffer();
            TextBuffer creationTime = new TextBuffer();
            TextBuffer lastAccessTime = new TextBuffer();
            TextBuffer lastWriteTime = new TextBuffer();
            TextBuffer changeTime = new TextBuffer();
            TextBuffer attributes = new TextBuffer();
            TextBuffer etag = new TextBuffer();
            TextBuffer encoded = new TextBuffer();

            for (int i = 1; i <= count; i++)
            {
                I("/EnumerationResults/Entries", i);
                // The type is 0 or 1 depending on the s comparison of "File" with g(). Only type 0
                // entries read Content-Length below.
                int resourceType = s("File", g()) == 0 ? 0 : 1;

                path.Set(directory);
                // Child paths are joined with one slash: directory "/docs" and name "a.txt" give
                // "/docs/a.txt", while the root "/" gives "/a.txt".
                if (!path.IsEqual("/")) path.AppendChar('/');

                SelectIndexedPath("/EnumerationResults/Entries", i, "/Name");
                name.Set(O());

                // When the Name element has no Encoded attribute, the flag is reset to "" so the
                // previous entry's value does not carry over.
                if (!await ReadAttributeAsync(q(), "Encoded", encoded))
                {
                    encoded.Set("");
                }

                // Names flagged Encoded="true" (in any case) are URL-decoded before they are used
                // in the path and in the event.
                if (encoded.IsEqualIgnoreCase("true"))
                {
                    name.UrlDecode();
                }

                path.Append(name.Get());

                SelectIndexedPath("/EnumerationResults/Entries", i, "/Properties/Last-Modified");
                lastModified.Set(O());
                SelectIndexedPath("/EnumerationResults/Entries", i, "/Properties/CreationTime");
                creationTime.Set(O());
                SelectIndexedPath("/EnumerationResults/Entries", i, "/Properties/LastAccessTime");
                lastAccessTime.Set(O());
                SelectIndexedPath("/EnumerationResults/Entries", i, "/Properties/LastWriteTime");
                lastWriteTime.Set(O());
                SelectIndexedPath("/EnumerationResults/Entries", i, "/Properties/ChangeTime");
                changeTime.Set(O());
                SelectIndexedPath("/EnumerationResults/Entries", i, "/Properties/Etag");
                etag.Set(O());
                SelectIndexedPath("/EnumerationResults/Entries", i, "/Attributes");
                attributes.Set(O());

                FileProperties entry = new FileProperties();
                entry.SetName(name.Get());
                entry.SetPath(path.Get());
                entry.SetShare(share);
                entry.SetResourceType(resourceType);
                entry.SetLastModified(lastModified.Get());
                entry.SetCreationTime(creationTime.Get());
                entry.SetLastAccessTime(lastAccessTime.Get());
                entry.SetLastWriteTime(lastWriteTime.Get());
                entry.SetChangeTime(changeTime.Get());
                entry.SetETag(etag.Get());

                ApplyAttributes(attributes, entry);

                if (resourceType == 0)
                {
                    SelectIndexedPath("/EnumerationResults/Entries", i, "/Properties/Content-Length");
                    entry.SetSize(ReadLong());
                }

                resources.Add(entry);
                FireResourceList(entry.GetName(), entry.GetPath(), entry.GetShare(), entry.GetResourceType(), entry.GetLastModified(), entry.GetSize(), entry.GetContentType());
            }
        }

        /// <summary>
        /// Walks node and all its following siblings; nodes with other names are ignored.
        /// long.Parse and int.Parse throw a FormatException on non-numeric usage or quota text, and
        /// a metadata child replaces the whole metadata list.
        /// </summary>
        private async Task ParseShareAsync(JsonNode node, ShareProperties share)
        {
            for (; node != null; node = node.GetNext())
            {
                if (s(node.GetName(), "etag") == 0)
                {
                    share.SetETag(node.GetValue());
                    continue;
                }

                if (s(node.GetName(), "properties") == 0)
                {
                    for (JsonNode property = node.GetFirstChild(); property != null; property = property.GetNext())
                    {
                        if (s(property.GetName(), "lastModifiedTime") == 0)
                        {
                            share.SetLastModified(property.GetValue());
                        }
                        else if (s(property.GetName(), "shareUsageBytes") == 0)
                        {
                            share.SetUsage(long.Parse(property.GetValue()));
                        }
                        else if (s(property.GetName(), "shareQuota") == 0)
                        {
                            share.SetQuota(int.Parse(property.GetValue()));
                        }
                        else if (s(property.GetName(), "metadata") == 0)
                        {
                            metadata.Clear();

                            for (JsonNode item = property.GetFirstChild(); item != null; item = item.GetNext())
                            {
                                await AddMetadataAsync(item.GetName(), item.GetValue());
                            }
                        }
                    }

                    continue;
                }

                if (s(node.GetName(), "name") == 0)
                {
                    share.SetName(node.GetValue());
                }
            }
        }

        /// <summary>
        /// The share name is taken from the caller, not the response; the quota comes from
        /// x-ms-share-quota through ToInt.
        /// </summary>
        private void ReadShareHeaders(string name, ShareProperties share)
        {
            TextBuffer quota = new TextBuffer();
            share.SetETag(FZ("ETag"));
            share.SetLastModified(FZ("Last-Modified"));
            share.SetName(name);
            quota.Set(FZ("x-ms-share-quota"));
            share.SetQuota(quota.ToInt());
        }

        /// <summary>
        /// Reads a management-API share list. Each element of /json/value is passed as its first
        /// child, so ParseShareAsync sees all of that share's members, and each share is added and
        /// reported.
        /// </summary>
        private async Task ParseShareListAsync()
        {
            TextBuffer body = new TextBuffer();

            await jsonParser.ResetAsync();
            jsonParser.SetBuildTree(true);
            jsonParser.SetInputMode(3);
            ReadResponseBody(body);

            // An empty body returns before nextMarker is touched, so the previous nextLink stays
            // in place.
            if (body.Length() == 0)
            {
                return;
            }

            jsonParser.SetInput(body.Get());
            await jsonParser.ParseAsync();
            jsonParser.SelectPath("/json/value");

            for (JsonNode item = jsonParser.GetSelectedNode().GetFirstChild(); item != null; item = item.GetNext())
            {
                ShareProperties share = new ShareProperties();
                await ParseShareAsync(item.GetFirstChild(), share);
                shares.Add(share);
                FireShareList(share.GetName(), share.GetETag(), share.GetLastModified(), share.GetUsage());
            }

            // nextMarker is cleared before it is set, so a page without nextLink ends paging with
            // an empty marker.
            bool hasNextLink = await jsonParser.TrySelectPathAsync("/json/nextLink");
            nextMarker.Clear();

            if (hasNextLink)
            {
                nextMarker.Set(jsonParser.GetSelectedText());
            }
        }

        /// <summary>
        /// Reads one share per Shares child, 1-based. Usage is not part of this XML, so the event
        /// carries the usage the new ShareProperties starts with.
        /// </summary>
        private void ParseShareListXml()
        {
            k("/EnumerationResults/Shares");
            int count = GetChildCount();

            for (int i = 1; i <= count; i++)
            {
                ShareProperties share = new ShareProperties();

                SelectIndexedPath("/EnumerationResults/Shares", i, "/Properties/Etag");
                share.SetETag(O());
                SelectIndexedPath("/EnumerationResults/Shares", i, "/Properties/Last-Modified");
                share.SetLastModified(O());
                SelectIndexedPath("/EnumerationResults/Shares", i, "/Name");
                share.SetName(O());
                SelectIndexedPath("/EnumerationResults/Shares", i, "/Properties/Quota");
                share.SetQuota(ReadInt());

                shares.Add(share);
                FireShareList(share.GetName(), share.GetETag(), share.GetLastModified(), share.GetUsage());
            }
        }

        /// <summary>
        /// Splits the attribute text on '|' and sets a flag for each recognized token, for example
        /// "ReadOnly|Archive" sets two flags. Flags are only ever set, never cleared, so each call
        /// expects a fresh properties object; unknown tokens, including "Directory", are skipped.
        /// </summary>
        private void ApplyAttributes(TextBuffer attributes, FileProperties properties)
        {
            string[] values = ByteSegmentFactory.Split(attributes.Get(), "|", true, false);

            for (int i = 0; i < values.Length; i++)
            {
                string value = values[i];

                if (s(value, "None") == 0)
                {
                    properties.SetNone(true);
                }
                if (s(value, "ReadOnly") == 0)
                {
                    properties.SetReadOnly(true);
                }
                if (s(value, "Hidden") == 0)
                {
                    properties.SetHidden(true);
                }
                if (s(value, "System") == 0)
                {
                    properties.SetSystem(true);
                }
                if (s(value, "Archive") == 0)
                {
                    properties.SetArchive(true);
                }
                if (s(value, "Temporary") == 0)
                {
                    properties.SetTemporary(true);
                }
                if (s(value, "Offline") == 0)
                {
                    properties.SetOffline(true);
                }
                if (s(value, "NotContentIndexed") == 0)
                {
                    properties.SetNotContentIndexed(true);
                }
                if (s(value, "NoScrubData") == 0)
                {
                    properties.SetNoScrubData(true);
                }
            }
        }

        /// <summary>
        /// The range end is offset + length − 1. For offset 100 and 50 bytes the header is
        /// "bytes=100-149"; with 0 bytes it is "bytes=100-100", because the decrement is skipped.
        /// </summary>
        private async Task WriteContentAsync(string url, long offset, ByteBuffer2 data)
        {
            TextBuffer range = new TextBuffer();
            long length = data != null ? data.Length() : GetContentLength(content);
            long last = length;

            if (last > 0L)
            {
                last--;
            }

            last += offset;

            AddQueryParam("comp", "range");
            SetRequestHeader("x-ms-write", "update");
            range.Set("bytes=");
            range.AppendLong(offset);
            range.AppendChar('-');
            range.AppendLong(last);
            SetRequestHeader("x-ms-range", range.Get());

            try
            {
                SetUploadLength(length);

                // Explicit chunk data wins. Next comes content, when FillContentAsync returns
                // true. Otherwise the request is sent with only the signer's content length set.
                if (data != null)
                {
                    await WriteChunkAsync(url, 5, data.ToArray(), data.Length(), false);
                }
                else if (await FillContentAsync(""))
                {
                    await WriteChunkAsync(url, 5, content.ToArray(), content.Length(), false);
                }
                else
                {
                    signer.SetContentLength(length);
                    await SendAsync(url, 5, "");
                }
            }
            finally
            {
                // EndUpload runs whether the write succeeds or throws.
                EndUpload();
            }
        }

        private async Task UploadRangesAsync(string path)
        {
            PrepareUpload();
            TextBuffer tempFile = new TextBuffer();
            bool usingTempFile = false;
            long length = GetContentLength(content);

            // With an encryption password the content goes, encrypted, to a temp file first. The
            // length then comes from the temp file.
            if ((length > 0L || uploadStream != null) && wQ())
            {
                GetTempFilePath(tempFile);
                await M(tempFile.Get(), true, content, uploadStream);
                usingTempFile = true;
                length = GetFileLength(tempFile.Get());
            }

            try
            {
                batchInProgress = true;
                ResetState();

                // The file is created, with the full length, only when no upload is in progress. A
                // resumed upload with a nonzero UploadOffset skips creation and writes into the
                // existing file.
                if (UploadOffset == 0L)
                {
                    await CreateFileAsync(path, length);
                }

                // uploadPath must be set before UploadInChunksAsync, because every chunk written
                // through AppendBytesAsync uses it as the target URL.
                BuildFileUrl(shareName.Get(), path, uploadPath);
                await UploadInChunksAsync(length, content, tempFile.Get());
            }
            finally
            {
                batchInProgress = false;
                // The temporary file is deleted in every case, even when the upload throws, and
                // request state is reset afterwards.
                if (usingTempFile) DeleteTempFile(tempFile.Get());
                ResetRequest();
            }
        }

        /// <summary>
        /// Every file, directory and share operation except listing shares calls this first, so an
        /// empty share name throws 604 before any URL is built.
        /// </summary>
        private void RequireShare()
        {
            if (shareName.Length() == 0) throw new ApiException(604, "Share must be set before calling this method.");
        }

        /// <summary>
        /// Writes one chunk at the current UploadOffset and then advances it by the chunk length.
        /// For example, a 4194304-byte chunk at offset 0 leaves the next chunk starting at 4194304.
        /// </summary>
        protected internal override async Task AppendBytesAsync(ByteBuffer2 data, long position)
        {
            await WriteContentAsync(uploadPath.Get(), UploadOffset, data);
            UploadOffset = UploadOffset + data.Length();
        }

        /// <summary>
        /// The token's text up to and including its first '?' is dropped, and the rest is joined
        /// with '?' or '&amp;' depending on whether the URL already has a query. For example,
        /// "?sv=x&amp;sig=y" on ".../docs" gives ".../docs?sv=x&amp;sig=y".
        /// </summary>
        private void AppendSasToken(TextBuffer url)
        {
            if (W(GetSasToken()) > 0)
            {
                TextBuffer token = new TextBuffer();
                token.Set(GetSasToken());

                int index = token.IndexOf('?');
                if (index > -1)
                {
                    token.RemoveStart(index + 1);
                }

                index = url.IndexOf('?');
                if (index == -1)
                {
                    url.Append("?");
                }
                else
                {
                    url.Append("&");
                }

                url.Append(token.Get());
            }
        }

        /// <summary>
        /// Adds each custom parameter to the request's query list. With skipExisting true, names
        /// already queued are left alone, so their queued values win.
        /// </summary>
        private void ApplyCustomQueryParams(bool skipExisting)
        {
            for (int i = 0; i < customParams.Count; i++)
            {
                NameValuePair param = (NameValuePair)customParams[i];

                if (skipExisting && ContainsParam(queryParameters, param.GetName()))
                {
                    continue;
                }

                AddQueryParam(param.GetName(), param.GetValue());
            }
        }

        /// <summary>
        /// Rebuilds url from address: custom parameters are queued first, the address's own query
        /// string is split and queued next, then every queued parameter is appended URL-encoded,
        /// '?' before the first and '&amp;' between the rest.
        /// </summary>
        private void BuildRequestUrl(string address, TextBuffer url)
        {
            url.Set(address);
            url.NormalizeUrl();

            for (int i = 0; i < customParams.Count; i++)
            {
                NameValuePair param = (NameValuePair)customParams[i];
                AddQueryParam(param.GetName(), param.GetValue());
            }

            int index = url.IndexOf('?');
            if (index > -1)
            {
                JsonWriter parts = new JsonWriter();
                SplitString(url.SubstringFrom(index + 1), "&", parts);
                url.Slice(0, index);

                TextBuffer name = new TextBuffer();
                TextBuffer value = new TextBuffer();

                for (int i = 0; i < parts.Size(); i++)
                {
                    name.Set(parts.Item(i));
                    int equals = name.IndexOf('=');

                    // A part without '=' or ending in '=' is queued with an empty value, so "b"
                    // and "b=" both give b="". A part starting with '=' that has text after it,
                    // such as "=x", is dropped.
                    if (equals < 0 || !(equals < name.Length() - 1))
                    {
                        value.Clear();

                        if (equals > 0)
                        {
                            name.Slice(0, equals);
                        }
                    }
                    else if (equals > 0)
                    {
                        value.Set(name.SubstringFrom(equals + 1));
                        // Values are query-decoded here because the loop at the end encodes them
                        // again, which keeps them from being encoded twice.
                        value.QueryDecode();
                        name.Slice(0, equals);
                    }
                    else
                    {
                        continue;
                    }

                    AddQueryParam(name.Get(), value.Get());
                }
            }

            for (int i = 0; i < queryParameters.Count; i++)
            {
                NameValuePair param = (NameValuePair)queryParameters[i];
                url.AppendChar(i > 0 ? '&' : '?');
                url.AppendUrlEncoded(param.GetName());
                url.AppendChar('=');
                url.AppendUrlEncoded(param.GetValue());
            }
        }

        /// <summary>
        /// Adds the version header, then parses the rawHeaders text line by line. "Name: value"
        /// starts a new header with a trimmed value, and a later line without a colon is appended
        /// to it after a space, so "X-A: 1" followed by "  more" gives "1 more". Colonless lines
        /// before any header are ignored.
        /// </summary>
        private void ApplyRawHeaders()
        {
            TextBuffer line = new TextBuffer();
            SetRequestHeader("x-ms-version", "2022-11-02");

            HeaderReader reader = new HeaderReader();
            HeaderEntry2 header = null;

            reader.Tokenize(rawHeaders.Get(), "\r\n");
            reader.SetSkipEmpty(true);

            while (reader.HasMore())
            {
                line.Set(reader.NextToken());
                int colon = line.IndexOf(':');

                if (colon >= 0)
                {
                    header = new HeaderEntry2();
                    header.SetName(line.Get(), colon);
                    line.Skip(colon + 1);
                    line.Trim();
                    header.SetValue(line.Get());
                    requestHeaders.Add(header);
                }
                else if (header != null)
                {
                    // no colon, so it continues the previous header
                    line.Trim();
                    header.AppendValue(" ");
                    header.AppendValue(line.Get());
                }
            }
        }

        /// <summary>
        /// Precedence: a fixed custom authorization comes first, then an OAuth authorization, then
        /// a shared-key signature. The first two also set the backup request-intent header. The
        /// signature covers the verb name, path, queued query parameters and request headers, so
        /// all of them must be final before this runs.
        /// </summary>
        private void Authorize(int verb, string path)
        {
            if (customAuthorization.Length() == 0)
            {
                if (W(oauth.GetAuthorization()) > 0)
                {
                    SetRequestHeader("x-ms-file-request-intent", "backup");
                    base.SetAuthorization(oauth.GetAuthorization());
                }
                else
                {
                    TextBuffer verbName = new TextBuffer();
                    TextBuffer authorization = new TextBuffer();

                    GetVerbName(verb, verbName);
                    signer.SetCredentials(accountName.Get(), accountKey.Get());
                    signer.Sign(verbName.Get(), path, queryParameters, requestHeaders, authorization);
                    base.SetAuthorization(authorization.Get());
                }
            }
            else
            {
                SetRequestHeader("x-ms-file-request-intent", "backup");
                base.SetAuthorization(customAuthorization.Get());
            }
        }

        /// <summary>
        /// Serializes every request header as "Name: value\r\n". It has to run after Authorize, or
        /// a header that Authorize adds would be missing from the text.
        /// </summary>
        private void ApplyHeaderText()
        {
            TextBuffer text = new TextBuffer();
            NameValuePair header = null;

            for (int i = 0; i < requestHeaders.Count; i++)
            {
                header = (NameValuePair)requestHeaders[i];
                text.Append(header.GetName());
                text.Append(": ");
                text.Append(header.GetValue());
                text.Append("\r\n");
            }

            base.SetOtherHeaders(text.Get());
        }

        /// <summary>
        /// Decides the auth mode in order. For example, an account name and key with no custom
        /// authorization and no OAuth client id give false, a SAS token alone also gives false, and
        /// a client with no credentials at all gives true.
        /// </summary>
        private bool UsesOAuth()
        {
            if (customAuthorization.Length() > 0)
            {
                return true;
            }

            if (oauth.HasProfile() && oauth.GetData().GetClientId().Length > 0)
            {
                return true;
            }

            if (accountName.Length() > 0 && accountKey.Length() > 0)
            {
                return false;
            }

            if (sasToken.Length() > 0)
            {
                return false;
            }

            return true;
        }

        public async Task AuthenticateAsync()
        {
            TextBuffer scope = new TextBuffer();
            TextBuffer authUrl = new TextBuffer();
            TextBuffer tokenUrl = new TextBuffer();

            scope.Set(oauth.GetData().GetScope());
            authUrl.Set(oauth.GetData().GetAuthUrl());
            tokenUrl.Set(oauth.GetData().GetTokenUrl());

            if (scope.Length() == 0)
            {
                if (oauthProfile.IsEqual("files"))
                {
                    // The "files" scope names the account's own file endpoint, while "shares"
                    // targets the management API used by the OAuth share operations.
                    scope.Set("offline_access https://{account}.file.core.windows.net/user_impersonation");
                    scope.Replace("{account}", accountName.Get());
                }
                else if (oauthProfile.IsEqual("shares"))
                {
                    scope.Set("https://management.azure.com/user_impersonation");
                }
            }

            if (authUrl.Length() == 0)
            {
                authUrl.Set("https://login.microsoftonline.com/{tenant}/oauth2/v2.0/authorize");
                authUrl.Replace("{tenant}", tenantId.Get());
            }

            if (tokenUrl.Length() == 0)
            {
                tokenUrl.Set("https://login.microsoftonline.com/{tenant}/oauth2/v2.0/token");
                tokenUrl.Replace("{tenant}", tenantId.Get());
            }

            oauth.GetData().SetScope(scope.Get());
            oauth.GetData().SetAuthUrl(authUrl.Get());
            oauth.GetData().SetTokenUrl(tokenUrl.Get());

            await oauth.AuthorizeAsync(true);
            base.SetAuthorization(oauth.GetAuthorization());
        }

        /// <summary>
        /// Final stage of every request sent through this class. A negative length means the whole
        /// array. OAuth tokens are refreshed first when needed, unless a fixed authorization is
        /// set.
        /// </summary>
        protected internal override async Task WriteChunkAsync(string path, int verb, byte[] data, int length, bool flag)
        {
            if (length < 0) length = data.Length;

            if (customAuthorization.Length() == 0 && UsesOAuth() && oauth.NeedsAuthorization())
            {
                await oauth.AuthorizeAsync(false);
                base.SetAuthorization(oauth.GetAuthorization());
            }

            try
            {
                TextBuffer url = new TextBuffer();
                ApplyCustomQueryParams(false);
                BuildRequestUrl(path, url);
                // Raw headers must be applied before Authorize so that the shared-key signature
                // covers them and the version header.
                ApplyRawHeaders();

                if (length > 0)
                {
                    signer.SetContentLength((long)length);
                }

                Authorize(verb, url.Get());
                ApplyHeaderText();
                base.SetResourcePath(url.Get());
                SetBody(data, 0, length);

                await ExecuteAsync(verb, flag);
            }
            finally
            {
                // Response state is kept during a batch so that several requests can be read in
                // one operation. The body and request fields are always cleared.
                if (!batchInProgress) ResetState();
                ClearBody();
                ResetRequest();
            }
        }

        /// <summary>
        /// After the base reset it also empties the authorization, content type, extra header text
        /// and range header, so no credential or header carries over to the next request.
        /// </summary>
        protected internal override void ResetRequest()
        {
            base.ResetRequest();
            base.SetAuthorization("");
            base.SetContentType("");
            base.SetOtherHeaders("");
            base.SetRangeHeader("");
        }

        /// <summary>
        /// Does nothing when the x-ms-error-code value fails the W check. Otherwise it throws 603
        /// when the message mentions AuthenticationFailed and 600 for every other error; a failure
        /// while decoding the body leaves only the "Server Error [code]: " prefix.
        /// </summary>
        protected internal override void ThrowOnError()
        {
            string code = FZ("x-ms-error-code");

            if (!(W(code) > 0))
            {
                return;
            }

            TextBuffer message = new TextBuffer();

            try
            {
                message.Format("Server Error [%s]: ", new object[] { code });
                message.Append(DecodeText(GetResponseData()));
            }
            catch (Exception)
            {
            }

            if (message.Length() == 0)
            {
                return;
            }

            if (message.Contains("AuthenticationFailed"))
            {
                throw new ApiException(603, message.Get());
            }

            throw new ApiException(600, message.Get());
        }

        /// <summary>
        /// Builds "Server Error [Code]" with optional ": Message", "(Reason: ...)" and
        /// "(HeaderName: ...)" parts, for example "Server Error [ShareNotFound]: The specified
        /// share does not exist.". Any parse failure replaces this with fixed text. The method
        /// always throws, with 603 for AuthenticationFailed and 600 otherwise.
        /// </summary>
        protected internal override async Task ParseErrorResponseAsync(TextBuffer response)
        {
            TextBuffer message = new TextBuffer();
            T();

            try
            {
                xmlParser.SetInput(response.Get());
                await xmlParser.ParseAsync();

                k("/Error/Code");
                message.Format("Server Error [%s]", new object[] { O() });

                if (await TrySelectXPathAsync("/Error/Message"))
                {
                    message.Append(": ");
                    message.Append(O());
                }

                if (await TrySelectXPathAsync("/Error/Reason"))
                {
                    message.Append(" (Reason: ");
                    message.Append(O());
                    message.AppendChar(')');
                }

                if (await TrySelectXPathAsync("/Error/HeaderName"))
                {
                    message.Append(" (HeaderName: ");
                    message.Append(O());
                    message.AppendChar(')');
                }
            }
            catch (Exception)
            {
                message.Set("Unable to parse the response error from the received data.");
            }

            if (message.Contains("AuthenticationFailed"))
            {
                throw new ApiException(603, message.Get());
            }

            throw new ApiException(600, message.Get());
        }

        /// <summary>
        /// Each Fire* method forwards its arguments unchanged and is a no-op when the parent
        /// registered no event sink.
        /// </summary>
        public override void FireFragmentComplete(int completedFragment, int remainingFragments, bool[] completedTransfers)
        {
            if (eventSink != null)
            {
                eventSink.FireFragmentComplete(completedFragment, remainingFragments, completedTransfers);
            }
        }

        public void FireResourceList(string name, string path, string share, int resourceType, string lastModified, long size, string contentType)
        {
            if (eventSink != null)
            {
                eventSink.FireResourceList(name, path, share, resourceType, lastModified, size, contentType);
            }
        }

        public void FireShareList(string name, string etag, string lastModified, long usage)
        {
            if (eventSink != null)
            {
                eventSink.FireShareList(name, etag, lastModified, usage);
            }
        }
    }
}
