namespace CloudStorage {
    internal class GraphDriveClient : ApiClientBase, IDriveEvents, IBoxRequestHandler, IBoxSessionEvents {
        /// <summary>
        /// Holds 0, 1 or 2, as SetListDrivesScope enforces. ListResourceItems lists user drives for
        /// 0, group drives for 1 and site drives for 2.
        /// </summary>
        private int listDrivesScope;
        private bool listSharedResources;
        /// <summary>
        /// A value of -1 means no $top is added. Values 1 to 1000 are added as $top, but only on
        /// the first page of a listing, because a followed next link carries its own query.
        /// </summary>
        private int maxResults;
        private bool renameIfExists;
        private bool getVersions;
        /// <summary>
        /// When set, ListResources asks for expand=listItem, ParseDriveItem collects the listItem
        /// fields and id, and UpdateItemMetadata may write list fields instead of item properties.
        /// </summary>
        protected internal bool expandListItemFields;
        private OAuthClient2 oauthClient;
        /// <summary>
        /// These four flags affect a single request. BuildRequestUrl and SendBytes read them, and
        /// ResetTransferState clears them after each SendBytes, so each caller sets them again just
        /// before every request that needs them.
        /// </summary>
        private bool decodeQueryParams;
        private bool skipAuthorization;
        private bool absoluteUrl;
        private bool keepQueryAsIs;
        /// <summary>
        /// Starts at -1 so that the first ListItems call never matches a stored mode and never
        /// reuses a next-page URL left by a different listing.
        /// </summary>
        private int lastListMode;
        private ResultList driveFolders = new ResultList();
        /// <summary>
        /// Filled by AddQueryParameter. BuildRequestUrl replays every entry on every request unless
        /// keepQueryAsIs is set. ResetState does not clear it.
        /// </summary>
        private ResultList queryParameters = new ResultList();
        private ResultList driveItems = new ResultList();
        private TextBuffer2 accessToken = new TextBuffer2();
        private TextBuffer2 deltaToken = new TextBuffer2();
        /// <summary>
        /// Filled from the resourceId of the copy monitor's reply by RefreshCopyStatus.
        /// GetResourceId exposes it.
        /// </summary>
        private TextBuffer2 copiedResourceId = new TextBuffer2();
        private TextBuffer2 percentComplete = new TextBuffer2();
        private TextBuffer2 copyStatus = new TextBuffer2();
        /// <summary>
        /// The copy monitor URL, taken from the Location header of a copy request.
        /// RefreshCopyStatus polls it without the bearer token.
        /// </summary>
        private TextBuffer2 copyStatusUrl = new TextBuffer2();
        /// <summary>
        /// When set, a copy's parentReference names this drive, and a "root" parent id is looked up
        /// on this drive instead of driveId.
        /// </summary>
        private TextBuffer2 copyToDrive = new TextBuffer2();
        private TextBuffer2 createLinkScope = new TextBuffer2();
        private TextBuffer2 driveId = new TextBuffer2();
        private TextBuffer2 nextPageUrl = new TextBuffer2();
        private TextBuffer2 graphBaseUrl = new TextBuffer2();
        private TextBuffer2 groupId = new TextBuffer2();
        private TextBuffer2 deltaLink = new TextBuffer2();
        private TextBuffer2 relativePath = new TextBuffer2();
        private TextBuffer2 remoteId = new TextBuffer2();
        private TextBuffer2 remotePath = new TextBuffer2();
        private ByteBuffer3 uploadContent = new ByteBuffer3();
        /// <summary>
        /// Next-page link shared by ListItems modes 1 and 3. lastListMode stops one mode from
        /// following the other's link.
        /// </summary>
        private TextBuffer2 childrenUrl = new TextBuffer2();
        /// <summary>
        /// The upload-session URL from createUploadSession. Chunk uploads, whole uploads,
        /// ResumeUpload and PrepareResumeUpload all address it directly.
        /// </summary>
        private TextBuffer2 resumeUrl = new TextBuffer2();
        /// <summary>
        /// Next-page link of a search listing (mode 2 of ListItems), exposed as SearchQuery. While
        /// it is set, it is used in place of building a new search URL.
        /// </summary>
        private TextBuffer2 searchPageUrl = new TextBuffer2();
        private TextBuffer2 siteId = new TextBuffer2();
        private TextBuffer2 clientCreatedTime = new TextBuffer2();
        private TextBuffer2 clientModifiedTime = new TextBuffer2();
        private TextBuffer2 uploadExpDate = new TextBuffer2();
        private TextBuffer2 userId = new TextBuffer2();
        private TextBuffer2 specialFolder = new TextBuffer2();
        /// <summary>
        /// Version ids from a versions fetch, joined with commas by ParseDriveItem and exposed
        /// through the ResourceVersions field.
        /// </summary>
        private TextBuffer2 resourceVersions = new TextBuffer2();
        private TextBuffer2 deleteVersion = new TextBuffer2();
        private TextBuffer2 listItemId = new TextBuffer2();
        /// <summary>
        /// ParseDriveItem adds two entries per listItem field node to this list when
        /// expandListItemFields is set.
        /// </summary>
        protected internal StringList listItemFieldNames = new StringList();
        /// <summary>
        /// UpdateItemMetadata reads this list in pairs, entry i as the JSON key and entry i+1 as
        /// its value, and clears it once the body is written.
        /// </summary>
        protected internal StringList expandFields = new StringList();
        /// <summary>
        /// The owner when it implements IDriveEvents, otherwise null. In that case the Fire methods
        /// do nothing.
        /// </summary>
        private IDriveEvents events = null;
        /// <summary>
        /// Recomputed by UpdateConflictBehavior right before each body that uses it, so a stale
        /// value from an earlier call is never sent.
        /// </summary>
        private TextBuffer2 conflictBehavior = new TextBuffer2();

        /// <summary>
        /// The owner becomes the event sink only when it implements IDriveEvents. The OAuth client
        /// is set up with the common v2 authorize and token endpoints of the Microsoft identity
        /// platform, and ResetState then applies all defaults.
        /// </summary>
        public GraphDriveClient(object owner, object config) : base(owner, config) {
            if (owner is IDriveEvents)
            {
                events = (IDriveEvents)owner;
            }
            oauthClient = new OAuthClient2(null, config, this);
            oauthClient.F("https://login.microsoftonline.com/common/oauth2/v2.0/authorize", "https://login.microsoftonline.com/common/oauth2/v2.0/token", "");
            ResetState();
        }

        private void ResetState() {
            decodeQueryParams = false;
            skipAuthorization = false;
            absoluteUrl = false;
            keepQueryAsIs = false;
            lastListMode = -1;
            listDrivesScope = 0;
            listSharedResources = false;
            maxResults = -1;
            renameIfExists = false;
            getVersions = false;
            expandListItemFields = false;
            yj("application/json");
            ya(1);
            deltaToken.E();
            conflictBehavior.E();
            copiedResourceId.E();
            percentComplete.W("0.0");
            copyStatus.E();
            copyStatusUrl.E();
            copyToDrive.E();
            createLinkScope.W("anonymous");
            driveId.E();
            driveFolders.Clear();
            nextPageUrl.E();
            graphBaseUrl.W("https://graph.microsoft.com");
            groupId.E();
            qyd.Clear();
            deltaLink.E();
            relativePath.E();
            remoteId.E();
            remotePath.E();
            driveItems.Clear();
            uploadContent.S();
            childrenUrl.E();
            resumeUrl.E();
            searchPageUrl.E();
            siteId.E();
            clientCreatedTime.E();
            clientModifiedTime.E();
            uploadExpDate.E();
            accessToken.E();
            resourceVersions.E();
            deleteVersion.E();
            listItemFieldNames.S();
            expandFields.S();
            if (G)
            {
                oauthClient.F("https://login.microsoftonline.com/common/oauth2/v2.0/authorize", "https://login.microsoftonline.com/common/oauth2/v2.0/token", "");
            }
        }

        /// <summary>
        /// A local copy of the token is kept. SendBytes uses it to fill the base token when that
        /// token is empty, and GetAccessToken returns this copy rather than the base value.
        /// </summary>
        public override void SetAccessToken(string value) {
            accessToken.W(value);
            base.SetAccessToken(value);
        }
        
        public override string GetAccessToken() {
            return accessToken.A();
        }
        
        public string GetDeltaToken() {
            return deltaToken.A();
        }
        
        /// <summary>
        /// ListItems mode 0 prefers deltaToken over deltaLink, so setting a non-empty token clears
        /// a non-empty deltaLink. The inner SetParentId call passes "", which fails its own guard,
        /// so the two setters never call each other back.
        /// </summary>
        public void SetDeltaToken(string value) {
            if (((StringHelper)this).W(value) > 0 && ((StringHelper)this).W(GetParentId()) > 0)
            {
                SetParentId("");
            }

            deltaToken.W(value);
        }

        public string GetResourceId() {
            return copiedResourceId.A();
        }

        public string GetPercentComplete() {
            return percentComplete.A();
        }

        public string GetCopyStatus() {
            return copyStatus.A();
        }
        
        public string GetCreateLinkScope() {
            return createLinkScope.A();
        }
        
        /// <summary>
        /// The value is checked on a temporary copy after L(), and only "anonymous" or
        /// "organization" passes. Any other value throws 202 and leaves the old scope in place.
        /// What is stored is the processed copy, not the raw input.
        /// </summary>
        public void SetCreateLinkScope(string value) {
            TextBuffer2 scope = new TextBuffer2();
            scope.W(value);
            scope.L();
            if (!scope.F("anonymous") && !scope.F("organization"))
            {
                throw new ApiException2(202, "CreateLinkScope must be set to \"anonymous\" or \"organization\".");
            }

            createLinkScope.W(scope.A());
        }
        
        public string GetDriveId() {
            return driveId.A();
        }
        
        public void SetDriveId(string value) {
            driveId.W(value);
        }
        
        public virtual ResultList GetDriveFolders() {
            return driveFolders;
        }
        
        public string GetNextPageUrl() {
            return nextPageUrl.A();
        }
        
        public void SetNextPageUrl(string value) {
            nextPageUrl.W(value);
        }
        
        public string GetGraphBaseUrl() {
            return graphBaseUrl.A();
        }
        
        public void SetGraphBaseUrl(string value) {
            graphBaseUrl.W(value);
            graphBaseUrl.v();
            if (graphBaseUrl.g() == 0)
            {
                graphBaseUrl.W("https://graph.microsoft.com");
            }
            else if (graphBaseUrl.tU("/"))
            {
                graphBaseUrl.W(0, graphBaseUrl.g() - 1);
            }
        }

        public int GetListDrivesScope() {
            return listDrivesScope;
        }
        
        /// <summary>
        /// Values outside 0 to 2 throw 202. For example, 3 or -1 is rejected and the current scope
        /// is kept.
        /// </summary>
        public void SetListDrivesScope(int value) {
            if (value < 0 || value > 2)
            {
                throw new ApiException2(202, "ListDrivesScope must be set to 0, 1, or 2.");
            }

            listDrivesScope = value;
        }

        public int GetMaxResults() {
            return maxResults;
        }
        
        /// <summary>
        /// Accepts -1 or 1 to 1000. For example, -1 and 1000 pass, while 0, -5 and 1001 throw 202.
        /// </summary>
        public void SetMaxResults(int value) {
            if (!(value == -1 || value >= 1) || value > 1000)
            {
                throw new ApiException2(202, "Valid values for MaxResults are -1 or 1-1000 (inclusive).");
            }

            maxResults = value;
        }

        public string GetParentId() {
            return deltaLink.A();
        }
        
        /// <summary>
        /// Mirrors SetDeltaToken: a non-empty value clears a pending non-empty delta token, so the
        /// next delta listing starts from this link.
        /// </summary>
        public void SetParentId(string value) {
            if (((StringHelper)this).W(value) > 0 && ((StringHelper)this).W(GetDeltaToken()) > 0)
            {
                SetDeltaToken("");
            }

            deltaLink.W(value);
        }
        
        /// <summary>
        /// The list is returned by reference, so entries added through it or through
        /// AddQueryParameter reach every later request.
        /// </summary>
        public ResultList GetQueryParameters() {
            return queryParameters;
        }
        
        public string GetRelativePath() {
            return relativePath.A();
        }
        
        public void SetRelativePath(string value) {
            relativePath.W(value);
        }
        
        public string GetRemoteId() {
            return remoteId.A();
        }
        
        public void SetRemoteId(string value) {
            remoteId.W(value);
        }
        
        public string GetRemotePath() {
            return remotePath.A();
        }
        
        public void SetRemotePath(string value) {
            remotePath.W(value);
        }
        
        public bool GetRenameIfExists() {
            return renameIfExists;
        }
        
        public void SetRenameIfExists(bool value) {
            renameIfExists = value;
        }
        
        public byte[] GetUploadContent() {
            return uploadContent.B();
        }
        
        public void SetUploadContent(byte[] value) {
            uploadContent.T(value);
        }
        
        public string GetChildrenUrl() {
            return childrenUrl.A();
        }
        
        public void SetChildrenUrl(string value) {
            childrenUrl.W(value);
        }
        
        public virtual ResultList GetAuxiliaryItems() {
            return driveItems;
        }
        
        public string GetResumeUrl() {
            return resumeUrl.A();
        }
        
        public void SetResumeUrl(string value) {
            resumeUrl.W(value);
        }
        
        /// <summary>
        /// Returns the search next-page link, not the search text. An empty result means the last
        /// search listing had no further page.
        /// </summary>
        public string GetSearchQuery() {
            return searchPageUrl.A();
        }
        
        public void SetSearchQuery(string value) {
            searchPageUrl.W(value);
        }

        public string GetSiteId() {
            return siteId.A();
        }

        public void SetSiteId(string value) {
            siteId.W(value);
        }

        public OAuth2Config GetOAuthToken() {
            return oauthClient.k();
        }

        public bool GetListSharedResources() {
            return listSharedResources;
        }

        /// <summary>
        /// The base reset runs first, then ResetState restores this client's defaults.
        /// </summary>
        public override void ResetAndReauthorize() {
            base.ResetAndReauthorize();
            ResetState();
        }
        
        /// <summary>
        /// Each branch returns the current value when args.H() is true, and otherwise stores the
        /// value from args; a stored value falls through to the final return "". CreateLinkScope,
        /// Endpoint/URL, ListDrivesScope, MaxResults and RenameIfExists go through their setters,
        /// so those checks also apply here. Names this method does not know are offered to the
        /// OAuth client first, then to the base class.
        /// </summary>
        protected internal override string GetOrSetRequestField(RequestArgs args) {
            if (args.F("ClientCreatedTime"))
            {
                if (args.H()) return clientCreatedTime.A();
                clientCreatedTime.W(args.U());
            }
            else if (args.F("ClientModifiedTime"))
            {
                if (args.H()) return clientModifiedTime.A();
                clientModifiedTime.W(args.U());
            }
            else if (args.F("CopyStatusUrl"))
            {
                if (args.H()) return copyStatusUrl.A();
                copyStatusUrl.W(args.U());
            }
            else if (args.F("CopyToDrive") || args.F("CopyToDocumentLibrary"))
            {
                if (args.H()) return copyToDrive.A();
                copyToDrive.W(args.U());
            }
            else if (args.F("CreateLinkScope"))
            {
                if (args.H()) return GetCreateLinkScope();
                SetCreateLinkScope(args.U());
            }
            else if (args.F("Endpoint") || args.F("URL"))
            {
                if (args.H()) return GetGraphBaseUrl();
                SetGraphBaseUrl(args.U());
            }
            else if (args.F("GroupId"))
            {
                if (args.H()) return groupId.A();
                groupId.W(args.U());
            }
            else if (args.F("ListDrivesScope"))
            {
                if (args.H()) return GetListDrivesScope().ToString();
                SetListDrivesScope(args.L());
            }
            else if (args.F("ListSharedResources"))
            {
                if (args.H()) return listSharedResources ? "True" : "False";
                listSharedResources = args.J();
            }
            else if (args.F("MaxResults"))
            {
                if (args.H()) return GetMaxResults().ToString();
                SetMaxResults(args.L());
            }
            else if (args.F("RelativePath"))
            {
                if (args.H()) return relativePath.A();
                relativePath.W(args.U());
            }
            else if (args.F("RenameIfExists"))
            {
                if (args.H()) return GetRenameIfExists() ? "True" : "False";
                SetRenameIfExists(args.J());
            }
            else
            {
                if (args.F("ResourceClientCreatedTime") && args.H())
                {
                    // The index must lie in 0 to count-1 of the cached items. For example, with 3
                    // items cached, an index of 3 or -1 throws 605.
                    int index = args.F();
                    if (index < 0 || index >= GetDriveItemCount())
                    {
                        throw new ApiException2(605, "Invalid index.");
                    }
                    return GetDriveItem(index).B();
                }

                if (args.F("ResourceClientModifiedTime") && args.H())
                {
                    int index = args.F();
                    if (index < 0 || index >= GetDriveItemCount())
                    {
                        throw new ApiException2(605, "Invalid index.");
                    }
                    return GetDriveItem(index).g();
                }

                if (args.F("SiteId"))
                {
                    if (args.H()) return siteId.A();
                    siteId.W(args.U());
                }
                else
                {
                    // Reading SubSites makes live requests through ListSubSites and returns the
                    // site ids joined with ";".
                    if (args.F("SubSites") && args.H())
                    {
                        TextBuffer2 ids = new TextBuffer2();
                        ListSubSites(ids);
                        return ids.A();
                    }

                    if (args.F("UploadExpDate"))
                    {
                        if (args.H()) return uploadExpDate.A();
                        uploadExpDate.W(args.U());
                    }
                    else
                    {
                        // Reading UsersGroups makes live requests through ListUserGroups and
                        // returns the group ids joined with ";".
                        if (args.F("UsersGroups") && args.H())
                        {
                            TextBuffer2 ids = new TextBuffer2();
                            ListUserGroups(ids);
                            return ids.A();
                        }

                        if (args.F("Range"))
                        {
                            // The Range value is kept in base.C, which DownloadContent checks when
                            // deciding whether to send a Range header.
                            if (args.H()) return base.C.A();
                            base.C.W(args.A());
                        }
                        else if (args.F("UserId"))
                        {
                            if (args.H()) return userId.A();
                            userId.W(args.A());
                        }
                        else if (args.F("SpecialFolders"))
                        {
                            if (args.H()) return specialFolder.A();
                            specialFolder.W(args.A());
                        }
                        else if (args.F("GetVersions"))
                        {
                            if (args.H()) return getVersions ? "True" : "False";
                            getVersions = args.J();
                        }
                        else
                        {
                            if (args.F("ResourceVersions") && args.H())
                            {
                                return resourceVersions.A();
                            }

                            if (args.F("DeleteVersion"))
                            {
                                if (args.H()) return deleteVersion.A();
                                deleteVersion.W(args.A());
                            }
                            else
                            {
                                // Field names the OAuth client handles never reach the base class.
                                if (oauthClient != null && oauthClient.k(args))
                                {
                                    return oauthClient.T(args);
                                }

                                // Setting LogLevel passes the value to the OAuth client as well as
                                // to the base class, so both follow the same level.
                                if (args.F("LogLevel"))
                                {
                                    if (args.H()) return base.GetOrSetRequestField(args);
                                    oauthClient.T(args);
                                    return base.GetOrSetRequestField(args);
                                }

                                return base.GetOrSetRequestField(args);
                            }
                        }
                    }
                }
            }

            return "";
        }
        
        /// <summary>
        /// Requires resumeUrl. The session URL is sent with method code 6, without the bearer
        /// token, as an absolute URL. The session is then forgotten: resumeUrl, uploadExpDate and
        /// the qxz offset are cleared, so a later upload starts from a new session.
        /// </summary>
        public void PrepareResumeUpload() {
            cN(resumeUrl.A(), "ResumeURL must be set before calling this method.");
            skipAuthorization = absoluteUrl = decodeQueryParams = true;
            J(resumeUrl.A(), 6, "", false);
            resumeUrl.E();
            uploadExpDate.E();
            qxz = 0L;
        }

        /// <summary>
        /// Entries are kept in queryParameters and replayed by BuildRequestUrl on later requests.
        /// </summary>
        public void AddQueryParameter(string name, string value) {
            L(queryParameters, name, value, false);
        }

        /// <summary>
        /// Pushes the refreshed OAuth token to the base class. The local accessToken copy is left
        /// unchanged.
        /// </summary>
        public void RefreshAccessToken() {
            oauthClient.x(true);
            base.SetAccessToken(oauthClient.p());
        }

        /// <summary>
        /// A selected resource and at least one of newName and parentId are required. Both are
        /// passed to CopyOrMoveItem with its copy argument set to true, so the copy request is
        /// built and copyStatusUrl is filled from the reply.
        /// </summary>
        public void RenameOrMoveItem(string parentId, string newName) {
            RequireResource();
            if ((newName == null || ((StringHelper)this).W(newName) == 0) && (parentId == null || ((StringHelper)this).W(parentId) == 0))
            {
                throw new ApiException2(604, "At least one of NewName or ParentId must be specified when calling this method.");
            }

            CopyOrMoveItem(parentId, newName, true);
        }

        /// <summary>
        /// The body carries conflictBehavior ("rename" when RenameIfExists is set, else "fail"),
        /// the name, fileSystemInfo only when a client time is set, and an empty folder facet. For
        /// example, "Reports" with RenameIfExists false gives fail, Reports and folder {}. The new
        /// id is read from /json/id of the reply.
        /// </summary>
        public string CreateFolder(string folderName) {
            cN(folderName, "FolderName must be specified when calling this method.");
            TextBuffer2 url = new TextBuffer2();
            BuildResourceUrl("children", "", url);
            UpdateConflictBehavior();
            base.W();
            JsonWriter2.Ta();
            JsonWriter2.M("@microsoft.graph.conflictBehavior", renameIfExists ? "rename" : "fail", 2);
            JsonWriter2.M("name", folderName, 2);
            if (clientCreatedTime.g() > 0 || clientModifiedTime.g() > 0)
            {
                JsonWriter2.F("fileSystemInfo");
                JsonWriter2.Ta();
                q("createdDateTime", clientCreatedTime.A(), 2);
                q("lastModifiedDateTime", clientModifiedTime.A(), 2);
                JsonWriter2.TI();
            }

            JsonWriter2.M("folder", "{}", 0);
            JsonWriter2.TI();
            js(url.A(), 2, JsonWriter2.T());
            H("/json/id");
            return base.x();
        }

        /// <summary>
        /// A selected resource is required. The createLink body has type "view" or "edit", chosen
        /// by viewLink, plus the current createLinkScope. The returned value is the link's webUrl
        /// from the reply.
        /// </summary>
        public string CreateSharingLink(bool viewLink) {
            RequireResource();
            TextBuffer2 url = new TextBuffer2();
            BuildResourceUrl("createLink", "", url);
            base.W();
            JsonWriter2.Ta();
            JsonWriter2.M("type", viewLink ? "view" : "edit", 2);
            JsonWriter2.M("scope", createLinkScope.A(), 2);
            JsonWriter2.TI();
            js(url.A(), 2, JsonWriter2.T());
            H("/json/link/webUrl");
            return base.x();
        }

        /// <summary>
        /// When deleteVersion is set, the URL targets /versions/{id} under the selected item;
        /// otherwise it targets the item itself. Either way the request uses method code 6 with no
        /// body.
        /// </summary>
        public void DeleteVersion() {
            RequireResource();
            TextBuffer2 url = new TextBuffer2();
            BuildResourceUrl("", "", url);
            if (deleteVersion.g() > 0)
            {
                url.U("/versions/");
                url.U(deleteVersion.A());
            }

            js(url.A(), 6, "");
        }

        /// <summary>
        /// The metadata is fetched first so that a folder is rejected with 607 before any content
        /// request. The item's size from that fetch is passed on to DownloadContent.
        /// </summary>
        public void DownloadResource() {
            RequireResource();
            DriveItem item = new DriveItem();
            FetchItem(GetRemoteId(), GetRemotePath(), relativePath.A(), item);
            if (item.Hx() != 0)
            {
                throw new ApiException2(607, "The currently selected resource is a folder and cannot be downloaded.");
            }

            DownloadContent(item.Hd());
        }

        /// <summary>
        /// The "latest" marker is turned by ListItems mode 0 into a token=latest parameter on the
        /// delta URL, so the stored links afterwards point at the current state rather than the
        /// full history.
        /// </summary>
        public void ListLatestChanges() {
            SetDeltaToken("latest");
            ListChildren();
        }

        /// <summary>
        /// Only the single drive chosen by AppendDriveBase is fetched. It replaces the whole
        /// driveFolders list and raises one FireDriveList.
        /// </summary>
        public void ListDrives() {
            TextBuffer2 url = new TextBuffer2();
            DriveFolder folder = new DriveFolder();
            AppendDriveBase(url);
            js(url.A(), 1, "");
            ParseDriveFolder("/json", folder);
            ClearDriveFolders();
            AddDriveFolder(folder);
            RaiseDriveList(folder.J(), folder.O(), folder.I(), folder.H(), folder.q(), folder.g());
        }

        /// <summary>
        /// A single item is fetched, or its versions when getVersions is set. It replaces
        /// driveItems and is raised through FireResourceList.
        /// </summary>
        public void ListResources() {
            RequireResource();
            DriveItem item = new DriveItem();
            FetchItem(GetRemoteId(), GetRemotePath(), relativePath.A(), getVersions, expandListItemFields, item);
            ClearDriveItems();
            AddDriveItem(item);
            FireResourceList(item.q(), item.S(), item.z(), item.E(), item.Hx(), item.T(), item.M(), item.Hd(), item.J(), item.v());
        }

        /// <summary>
        /// Runs ListItems in mode 0, the delta listing, which follows deltaToken or deltaLink when
        /// either is set.
        /// </summary>
        public void ListChildren() {
            ListItems(0, "");
        }

        /// <summary>
        /// While nextPageUrl is set, it is used as it stands: absolute, with its own query and no
        /// $top. Otherwise the scope picks the group, site or user drives URL. Callers loop until
        /// GetNextPageUrl returns empty.
        /// </summary>
        public void ListResourceItems() {
            TextBuffer2 url = new TextBuffer2();
            if (nextPageUrl.g() > 0)
            {
                absoluteUrl = keepQueryAsIs = true;
                url.W(nextPageUrl.A());
            }
            else
            {
                switch (listDrivesScope)
                {
                    case 1:
                        if (groupId.g() > 0)
                        {
                            url.W("/groups/");
                            url.tx(groupId.A());
                            url.U("/drives");
                        }
                        else
                        {
                            url.W("/drives");
                        }
                        break;
                    case 2:
                        if (siteId.g() > 0)
                        {
                            url.W("/sites/");
                            url.tx(siteId.A());
                            url.U("/drives");
                        }
                        else
                        {
                            url.W("/sites/root/drives");
                        }
                        break;
                    default:
                        if (userId.g() > 0)
                        {
                            url.y("/users/%s/drives", new object[] { userId.A() });
                        }
                        else
                        {
                            url.W("/me/drives");
                        }
                        break;
                }

                if (maxResults > 0)
                {
                    cJ("$top", maxResults);
                }
            }

            js(url.A(), 1, "");
            // The folder list is kept only when qxs holds and a next page was being followed, so
            // pages add up. In every other case the list is replaced.
            if (!qxs || nextPageUrl.g() == 0)
            {
                ClearDriveFolders();
            }

            ParseDriveList();
            SetNextPageUrl(base.U("/json/@odata.nextLink") ? base.x() : "");
        }

        /// <summary>
        /// Uses mode 3, the sharedWithMe listing, when ListSharedResources is set, and otherwise
        /// mode 1, the children of the selected resource.
        /// </summary>
        public void ListDeltaChanges() {
            ListItems(listSharedResources ? 3 : 1, "");
        }

        /// <summary>
        /// The parent id is required. CopyOrMoveItem is called with copy false, so only
        /// conflictBehavior and parentReference are sent, with method code 7 and no monitor URL.
        /// </summary>
        public void MoveItem(string parentId) {
            RequireResource();
            jZ(parentId, "ParentId must be specified when calling this method.", true);
            CopyOrMoveItem(parentId, "", false);
        }

        /// <summary>
        /// The monitor URL is polled without the bearer token. Either percentageComplete or
        /// percentComplete is accepted. A returned resourceId forces the status to "completed", and
        /// "completed" forces "100.0". For example, status inProgress with percentageComplete 42.5
        /// gives "42.5", and a later reply carrying a resourceId gives "completed" and "100.0".
        /// </summary>
        public void RefreshCopyStatus() {
            cN(copyStatusUrl.A(), "CopyStatusURL must be set before calling this method.");
            skipAuthorization = absoluteUrl = decodeQueryParams = true;
            js(copyStatusUrl.A(), 1, "");
            if (!D("/json/percentageComplete", percentComplete) && !D("/json/percentComplete", percentComplete))
            {
                percentComplete.W("0.0");
            }

            if (!D("/json/status", copyStatus))
            {
                copyStatus.E();
            }

            if (!D("/json/resourceId", copiedResourceId))
            {
                copiedResourceId.E();
            }

            if (copiedResourceId.g() > 0)
            {
                copyStatus.W("completed");
            }

            if (copyStatus.F("completed"))
            {
                percentComplete.W("100.0");
            }
        }

        /// <summary>
        /// Queries the session URL without the bearer token. ParseUploadProgress then moves qxz to
        /// the next offset the server expects, so a following upload continues from there.
        /// </summary>
        public void ResumeUpload() {
            cN(resumeUrl.A(), "ResumeURL must be set before calling this method.");
            skipAuthorization = absoluteUrl = decodeQueryParams = true;
            js(resumeUrl.A(), 1, "");
            ParseUploadProgress();
        }

        /// <summary>
        /// Runs ListItems in mode 2, which builds a search(q='...') URL under the selected resource
        /// or follows searchPageUrl when that is set.
        /// </summary>
        public void ListSharedWithMe(string query) {
            ListItems(2, query);
        }

        /// <summary>
        /// Only the six method codes named in the error message are accepted, and an empty path
        /// throws 202. A path that begins with graphBaseUrl is sent as an absolute URL. For
        /// example, "me/drive" becomes "/me/drive", and BuildRequestUrl then prefixes the base URL
        /// and "/v1.0".
        /// </summary>
        public void SendRequest(string httpMethod, string requestPath, string requestBody) {
            int method = c(httpMethod, 1);
            bool invalidMethod = !(method == 1 || method == 3 || method == 2 || method == 5 || method == 7 || method == 6);
            if (invalidMethod)
            {
                throw new ApiException2(202, "HttpMethod must be GET, HEAD, POST, PUT, PATCH, or DELETE.");
            }

            if (((StringHelper)this).W(requestPath) == 0)
            {
                throw new ApiException2(202, "RequestPath must not be empty.");
            }

            TextBuffer2 url = new TextBuffer2();
            // The length test comes first so that a path shorter than the base URL is never
            // compared against it.
            if (((StringHelper)this).W(requestPath) >= graphBaseUrl.g() && B(graphBaseUrl.A(), requestPath, graphBaseUrl.g()) == 0)
            {
                url.W(requestPath);
                absoluteUrl = decodeQueryParams = true;
            }
            else
            {
                if (requestPath[0] != '/')
                {
                    url.n('/');
                }

                url.U(requestPath);
            }

            jP(false, -1L, false);
            J(url.A(), method, requestBody, false);
            p(uploadContent, false);
            if (base.H())
            {
                TextBuffer2 response = new TextBuffer2();
                DC(response);
                aX(response);
            }
        }

        /// <summary>
        /// Only an item already cached by an earlier listing can be found, by id when RemoteId is
        /// set and otherwise by path; a miss throws 604. The item's metadata is then written. For
        /// files, the reply is parsed into a new item and its content is uploaded again.
        /// </summary>
        public void DeleteResource() {
            RequireResource();
            DriveItem item = FindDriveItem(remoteId.A(), remotePath.A());
            if (item == null)
            {
                TextBuffer2 message = new TextBuffer2();
                message.W("Could not find an item in the Resource");
                message.U("s collection property");
                // This completes the message, for example "Could not find an item in the Resources
                // collection property with the specified resource id."
                message.q(" with the specified resource %s.", new object[] { remoteId.g() > 0 ? "id" : "path" });
                throw new ApiException2(604, message.A());
            }

            UpdateItemMetadata(item);
            if (item.Hx() != 0) return;
            DriveItem updated = new DriveItem();
            ParseDriveItem("/json", updated);
            UploadItem(updated, false);
        }

        /// <summary>
        /// A new DriveItem with only a name is uploaded as a new file. The id is read from the
        /// final reply of that upload.
        /// </summary>
        public string CreateFile(string fileName) {
            cN(fileName, "FileName must be specified when calling this method.");
            DriveItem item = new DriveItem();
            item.L(fileName);
            UploadItem(item, true);
            H("/json/id");
            return base.x();
        }

        /// <summary>
        /// Listings and cache lookups go through these virtual hooks, so an override changes where
        /// those results are stored and read.
        /// </summary>
        protected internal virtual void AddDriveFolder(DriveFolder folder) {
            driveFolders.Add(folder);
        }

        protected internal virtual void ClearDriveFolders() {
            driveFolders.Clear();
        }

        protected internal virtual void AddDriveItem(DriveItem item) {
            driveItems.Add(item);
        }

        protected internal virtual void ClearDriveItems() {
            driveItems.Clear();
        }

        protected internal virtual int GetDriveItemCount() {
            return driveItems.Count;
        }

        protected internal virtual DriveItem GetDriveItem(int index) {
            return (DriveItem)driveItems[index];
        }

        /// <summary>
        /// Every drive raised by ListDrives and ParseDriveList passes through this hook before
        /// FireDriveList.
        /// </summary>
        protected internal virtual void RaiseDriveList(string driveId, string name, string ownerName, int driveType, string ownerId, string quota) {
            FireDriveList(driveId, name, ownerName, driveType, ownerId, quota);
        }

        /// <summary>
        /// Adds a path in Graph's colon form. The segment is trimmed of tabs and spaces and its
        /// backslashes become "/". A ":" is added when the URL has none yet, and the slashes at the
        /// join are balanced. For example, "/me/drive/root" and "docs\a.txt" give
        /// "/me/drive/root:/docs/a.txt".
        /// </summary>
        private void AppendPath(string path, TextBuffer2 url) {
            if (((StringHelper)this).W(path) == 0) return;
            TextBuffer2 segment = new TextBuffer2();
            segment.W(path);
            segment.to("\t ");
            segment.n("\\\\", "/");
            segment.n("\\", "/");
            if (!url.ty(":"))
            {
                url.n(':');
            }

            if (url.tU("/") && segment.tt("/"))
            {
                segment.x(1);
            }
            else if (!url.tU("/") && !segment.tt("/"))
            {
                url.n('/');
            }

            url.tx(segment.A());
        }

        /// <summary>
        /// The checks run in the order driveId, groupId, siteId, userId, and the first that holds
        /// chooses the base. With none set, "/me/drive" is used.
        /// </summary>
        private void AppendDriveBase(TextBuffer2 url) {
            if (driveId.g() > 0)
            {
                url.W("/drives/");
                url.tx(driveId.A());
            }
            else if (groupId.g() > 0)
            {
                url.W("/groups/");
                url.tx(groupId.A());
                url.U("/drive");
            }
            else if (siteId.g() > 0)
            {
                url.W("/sites/");
                url.tx(siteId.A());
                url.U("/drive");
            }
            else if (userId.g() > 0)
            {
                url.y("/users/%s/drive", new object[] { userId.A() });
            }
            else
            {
                url.W("/me/drive");
            }
        }

        /// <summary>
        /// Addresses the selected resource: RemoteId, else RemotePath, with RelativePath applied
        /// under an id.
        /// </summary>
        private void BuildResourceUrl(string action, string subPath, TextBuffer2 url) {
            BuildUrl(action, GetRemoteId(), GetRemotePath(), relativePath.A(), subPath, url);
        }

        /// <summary>
        /// Addresses an explicit id or path with no relative path, as used for delta, upload
        /// sessions and metadata updates.
        /// </summary>
        private void BuildItemUrl(string action, string id, string path, TextBuffer2 url) {
            BuildUrl(action, id, path, "", "", url);
        }

        /// <summary>
        /// An id wins over a path, a path over a special folder, and with none of these the drive
        /// root is used. itemRelativePath only applies under an id. Before an action, a path form
        /// gets its closing ":" with any trailing "/" dropped. For example, path "docs/a.txt" with
        /// action "content" gives "/me/drive/root:/docs/a.txt:/content".
        /// </summary>
        private void BuildUrl(string action, string id, string path, string itemRelativePath, string subPath, TextBuffer2 url) {
            AppendDriveBase(url);
            if (((StringHelper)this).W(id) > 0)
            {
                url.U("/items/");
                url.tx(id);
                AppendPath(itemRelativePath, url);
            }
            else if (((StringHelper)this).W(path) > 0)
            {
                url.U("/root");
                AppendPath(path, url);
            }
            else if (specialFolder.g() > 0)
            {
                url.q("/special/%s", new object[] { specialFolder.A() });
                AppendPath(path, url);
            }
            else
            {
                url.U("/root");
            }

            AppendPath(subPath, url);
            if (((StringHelper)this).W(action) > 0)
            {
                if (url.ty(":"))
                {
                    if (url.tU("/"))
                    {
                        url.W(0, url.g() - 1);
                    }
                    url.n(':');
                }

                if (!url.tU("/"))
                {
                    url.n('/');
                }

                url.U(action);
            }
        }

        /// <summary>
        /// Headers are saved and restored in finally, so the Prefer: respond-async header added for
        /// a copy never outlives the call. For a copy, the body also carries the name, and the
        /// monitor URL is taken from the Location header; a missing header throws 600.
        /// </summary>
        private void CopyOrMoveItem(string parentId, string newName, bool copy) {
            TextBuffer2 url = new TextBuffer2();
            TextBuffer2 headers = new TextBuffer2();
            TextBuffer2 savedHeaders = new TextBuffer2();
            savedHeaders.W(xR());
            if (copy)
            {
                headers.W(xR());
                if (headers.g() > 0 && !headers.tU("\r\n"))
                {
                    headers.U("\r\n");
                }
                headers.U("Prefer: respond-async\r\n");
            }

            BuildResourceUrl(copy ? "copy" : "", "", url);
            UpdateConflictBehavior();
            base.W();
            JsonWriter2.Ta();
            JsonWriter2.M("@microsoft.graph.conflictBehavior", conflictBehavior.A(), 2);
            if (copy)
            {
                q("name", newName, 2);
            }

            if (((StringHelper)this).W(parentId) > 0)
            {
                TextBuffer2 savedDriveId = new TextBuffer2();
                TextBuffer2 targetId = new TextBuffer2();
                targetId.W(parentId);
                JsonWriter2.F("parentReference");
                JsonWriter2.Ta();
                // While the "root" alias is being resolved, driveId is swapped for copyToDrive so
                // the lookup hits the target drive. The finally block puts driveId back even if
                // the lookup throws.
                if (copy && copyToDrive.g() > 0)
                {
                    JsonWriter2.M("driveId", copyToDrive.A(), 2);
                    savedDriveId.W(driveId.A());
                    driveId.W(copyToDrive.A());
                }

                try
                {
                    ResolveRootId(targetId);
                }
                finally
                {
                    if (copy && copyToDrive.g() > 0)
                    {
                        driveId.W(savedDriveId.A());
                    }
                }

                JsonWriter2.M("id", targetId.A(), 2);
                JsonWriter2.TI();
            }

            JsonWriter2.TI();
            try
            {
                yE(headers.A());
                js(url.A(), copy ? 2 : 7, JsonWriter2.T());
            }
            finally
            {
                yE(savedHeaders.A());
            }

            if (copy)
            {
                copyStatusUrl.W(DL("Location"));
                if (copyStatusUrl.g() == 0)
                {
                    throw new ApiException2(600, "Server did not return copy status monitor URL.");
                }
            }
        }

        /// <summary>
        /// A Range header is added when qxz is above zero or the Range field is set, so a partial
        /// or resumed download asks only for the missing bytes. The saved headers are restored in
        /// finally before the content is passed to p.
        /// </summary>
        private void DownloadContent(long size) {
            TextBuffer2 url = new TextBuffer2();
            TextBuffer2 headers = new TextBuffer2();
            TextBuffer2 savedHeaders = new TextBuffer2();
            TextBuffer2 range = new TextBuffer2();
            savedHeaders.W(xR());
            try
            {
                BuildResourceUrl("content", "", url);
                DH(true);
                if (qxz > 0L || base.C.g() > 0)
                {
                    headers.W(xR());
                    if (headers.g() > 0 && !headers.tU("\r\n"))
                    {
                        headers.U("\r\n");
                    }

                    Dk(range);
                    headers.U("Range: ");
                    headers.B(range.r());
                    headers.U("\r\n");
                    yE(headers.A());
                }

                I(true, size);
                J(url.A(), 1, "", false);
            }
            finally
            {
                yE(savedHeaders.A());
                cV();
            }

            p(uploadContent, true);
        }

        /// <summary>
        /// Maps normal to 0, nearing to 1 and critical to 2. Any other state, including an unknown
        /// one, maps to 3.
        /// </summary>
        private int ParseQuotaState(string state) {
            if (((StringHelper)this).x(state, "normal") == 0) return 0;
            if (((StringHelper)this).x(state, "nearing") == 0) return 1;
            if (((StringHelper)this).x(state, "critical") == 0) return 2;
            return 3;
        }

        /// <summary>
        /// Maps personal to 0 and business to 1. Every other drive type maps to 2.
        /// </summary>
        private int ParseDriveType(string type) {
            if (((StringHelper)this).x(type, "personal") == 0) return 0;
            if (((StringHelper)this).x(type, "business") == 0) return 1;
            return 2;
        }

        private DriveItem FindDriveItem(string id, string path) {
            // The first cached item that matches is returned: by id when an id is given, otherwise
            // by path.
            bool byId = ((StringHelper)this).W(id) > 0;
            // Nothing is fetched here. When the cache is empty the loop does not run and null is
            // returned.
            int count = GetDriveItemCount();
            for (int index = 0; index < count; index++)
            {
                DriveItem item = GetDriveItem(index);
                if (byId && ((StringHelper)this).x(id, item.q()) == 0) return item;
                if (!byId && ((StringHelper)this).x(path, item.z()) == 0) return item;
            }

            return null;
        }

        /// <summary>
        /// The plain metadata fetch, with no versions and no listItem expansion.
        /// </summary>
        protected internal void FetchItem(string id, string path, string itemRelativePath, DriveItem item) {
            FetchItem(id, path, itemRelativePath, false, false, item);
        }

        /// <summary>
        /// With versions set, "/versions" is appended and the reply holds a value collection.
        /// ParseDriveItem reads that collection only when the getVersions field is set, not this
        /// parameter; ListResources passes getVersions, so the two match there.
        /// </summary>
        protected internal void FetchItem(string id, string path, string itemRelativePath, bool versions, bool expandListItem, DriveItem item) {
            TextBuffer2 url = new TextBuffer2();
            BuildUrl("", id, path, itemRelativePath, "", url);
            if (versions)
            {
                url.U("/versions");
            }

            if (expandListItem)
            {
                cD("expand", "listItem");
            }

            js(url.A(), 1, "");
            ParseDriveItem("/json", item);
        }

        private void ListSubSites(TextBuffer2 result) {
            TextBuffer2 url = new TextBuffer2();
            StringList ids = new StringList();
            url.W("/sites");
            if (siteId.g() > 0)
            {
                url.q("/%s/sites", new object[] { siteId.A() });
            }
            else
            {
                cD("search", "");
            }

            cD("$select", "id");
            js(url.A(), 1, "");
            H("/json/value");
            int count = n();
            while (count > 0)
            {
                for (int index = 1; index <= count; index++)
                {
                    k("/json/value", index, "/id");
                    ids.O(base.x());
                }

                if (D("/json/@odata.nextLink", url))
                {
                    absoluteUrl = keepQueryAsIs = true;
                    js(url.A(), 1, "");
                    count = n();
                }
                else
                {
                    count = 0;
                }
            }

            jw(ids, ";", result);
        }

        private void ListUserGroups(TextBuffer2 result) {
            TextBuffer2 url = new TextBuffer2();
            StringList ids = new StringList();
            if (userId.g() > 0)
            {
                url.y("/users/%s/memberOf", new object[] { userId.A() });
            }
            else
            {
                url.W("/me/memberOf");
            }

            cD("$select", "id");
            js(url.A(), 1, "");
            H("/json/value");
            int count = n();
            while (count > 0)
            {
                for (int index = 1; index <= count; index++)
                {
                    k("/json/value", index, "/@odata.type");
                    if (((StringHelper)this).x("#microsoft.graph.group", base.x()) == 0)
                    {
                        k("/json/value", index, "/id");
                        ids.O(base.x());
                    }
                }

                if (D("/json/@odata.nextLink", url))
                {
                    absoluteUrl = keepQueryAsIs = true;
                    js(url.A(), 1, "");
                    count = n();
                }
                else
                {
                    count = 0;
                }
            }

            jw(ids, ";", result);
        }

        /// <summary>
        /// The modes are 0 delta, 1 children, 2 search and 3 sharedWithMe. nextPage true means the
        /// URL is a link returned by the server, so absoluteUrl and keepQueryAsIs are set and $top
        /// is left off. Items are kept across calls only when qxs holds, the mode is unchanged and
        /// a next page is followed. The link for the next call is stored per mode, and lastListMode
        /// records the mode just run.
        /// </summary>
        private void ListItems(int mode, string query) {
            TextBuffer2 url = new TextBuffer2();
            bool nextPage = true;
            switch (mode)
            {
                case 0:
                    // ListLatestChanges leaves this marker. It becomes a token=latest parameter,
                    // and the marker is cleared so it is not used as a URL.
                    if (deltaToken.c("latest"))
                    {
                        cD("token", "latest");
                        deltaToken.E();
                    }

                    if (deltaToken.g() > 0)
                    {
                        url.W(deltaToken.A());
                    }
                    else if (deltaLink.g() > 0)
                    {
                        url.W(deltaLink.A());
                    }
                    else
                    {
                        BuildItemUrl("delta", "", "", url);
                        nextPage = false;
                    }
                    break;
                case 1:
                    // Modes 1 and 3 share childrenUrl, so its link is followed only when the
                    // previous listing used the same mode. For example, after a mode 1 call, the
                    // first mode 3 call builds the sharedWithMe URL afresh.
                    if (lastListMode == mode && childrenUrl.g() > 0)
                    {
                        url.W(childrenUrl.A());
                    }
                    else
                    {
                        BuildResourceUrl("children", "", url);
                        nextPage = false;
                    }
                    break;
                case 3:
                    if (lastListMode == mode && childrenUrl.g() > 0)
                    {
                        url.W(childrenUrl.A());
                    }
                    else
                    {
                        if (userId.g() > 0)
                        {
                            url.y("/users/%s/drive/sharedWithMe", new object[] { userId.A() });
                        }
                        else
                        {
                            url.W("/me/drive/sharedWithMe");
                        }
                        nextPage = false;
                    }
                    break;
                case 2:
                    if (searchPageUrl.g() > 0)
                    {
                        url.W(searchPageUrl.A());
                    }
                    else
                    {
                        // Gives a URL such as ".../root/search(q='report')" for query "report".
                        // Search paging ignores lastListMode and uses searchPageUrl whenever it is
                        // set.
                        BuildResourceUrl("search", "", url);
                        url.U("(q='");
                        url.tx(query);
                        url.U("')");
                        nextPage = false;
                    }
                    break;
            }

            if (!nextPage && maxResults > 0)
            {
                cJ("$top", maxResults);
            }

            absoluteUrl = keepQueryAsIs = nextPage;
            js(url.A(), 1, "");
            if (!(qxs && lastListMode == mode) || !nextPage)
            {
                ClearDriveItems();
            }

            ParseResourceList();
            switch (mode)
            {
                case 0:
                    // After a delta page, a nextLink becomes the pending deltaToken and a
                    // deltaLink becomes ParentId. The setters keep only one of the two when both
                    // come back.
                    SetDeltaToken(base.U("/json/@odata.nextLink") ? base.x() : "");
                    SetParentId(base.U("/json/@odata.deltaLink") ? base.x() : "");
                    break;
                case 1:
                case 3:
                    SetChildrenUrl(base.U("/json/@odata.nextLink") ? base.x() : "");
                    break;
                case 2:
                    SetSearchQuery(base.U("/json/@odata.nextLink") ? base.x() : "");
                    break;
            }

            lastListMode = mode;
        }

        /// <summary>
        /// Entries under /json/value are addressed 1-based. Each drive is added and raised in
        /// order, after any drives kept by the caller.
        /// </summary>
        private void ParseDriveList() {
            TextBuffer2 path = new TextBuffer2();
            H("/json/value");
            int count = n();
            for (int index = 1; index <= count; index++)
            {
                DriveFolder folder = new DriveFolder();
                path.y("/json/value/[%d]", new object[] { index });
                ParseDriveFolder(path.A(), folder);
                AddDriveFolder(folder);
                RaiseDriveList(folder.J(), folder.O(), folder.I(), folder.H(), folder.q(), folder.g());
            }
        }

        /// <summary>
        /// Each property is copied only when present. The group owner is read after the user owner,
        /// so a group's id and name replace the user's when both appear.
        /// </summary>
        private void ParseDriveFolder(string path, DriveFolder folder) {
            if (v(path, "/quota/deleted")) folder.c(rr());
            if (v(path, "/description")) folder.J(base.x());
            if (v(path, "/id")) folder.F(base.x());
            if (v(path, "/name")) folder.D(base.x());
            if (v(path, "/owner/user/id")) folder.y(base.x());
            if (v(path, "/owner/user/displayName")) folder.I(base.x());
            if (v(path, "/owner/group/id")) folder.y(base.x());
            if (v(path, "/owner/group/displayName")) folder.I(base.x());
            if (v(path, "/quota/remaining")) folder.p(rr());
            if (v(path, "/quota/state")) folder.A(ParseQuotaState(base.x()));
            if (v(path, "/quota/total")) folder.M(rr());
            if (v(path, "/driveType")) folder.W(ParseDriveType(base.x()));
            if (v(path, "/quota/used")) folder.z(rr());
        }

        /// <summary>
        /// With ListSharedResources set, each entry's remoteItem object is parsed instead of the
        /// entry itself, so the shared item's own properties are stored.
        /// </summary>
        private void ParseResourceList() {
            TextBuffer2 path = new TextBuffer2();
            H("/json/value");
            int count = n();
            for (int index = 1; index <= count; index++)
            {
                DriveItem item = new DriveItem();
                path.y(listSharedResources ? "/json/value/[%d]/remoteItem" : "/json/value/[%d]", new object[] { index });
                ParseDriveItem(path.A(), item);
                AddDriveItem(item);
                FireResourceList(item.q(), item.S(), item.z(), item.E(), item.Hx(), item.T(), item.M(), item.Hd(), item.J(), item.v());
            }
        }

        /// <summary>
        /// Properties are copied only when present. The deleted flag comes from whether /deleted
        /// exists, and the type is 0 when a file facet exists and 1 otherwise. The parent path
        /// keeps the text after its first ":" and is joined with the name. For example,
        /// "/drive/root:/docs" with name a.txt gives "/docs/a.txt".
        /// </summary>
        private void ParseDriveItem(string path, DriveItem item) {
            TextBuffer2 parentPath = new TextBuffer2();
            if (v(path, "/folder/childCount")) item.F(rf());
            if (v(path, "/fileSystemInfo/createdDateTime")) item.k(base.x());
            if (v(path, "/fileSystemInfo/lastModifiedDateTime")) item.O(base.x());
            if (v(path, "/file/hashes/crc32Hash")) item.T(base.x());
            if (v(path, "/createdDateTime")) item.D(base.x());
            item.U(v(path, "/deleted"));
            if (v(path, "/description")) item.n(base.x());
            if (v(path, "/parentReference/driveId")) item.E(base.x());
            if (v(path, "/eTag")) item.S(base.x());
            if (v(path, "/id")) item.H(base.x());
            if (v(path, "/file/mimeType")) item.W(base.x());
            if (v(path, "/lastModifiedDateTime")) item.r(base.x());
            if (v(path, "/name")) item.L(base.x());
            if (v(path, "/parentReference/id")) item.p(base.x());
            item.x("");
            if (v(path, "/parentReference/path"))
            {
                parentPath.W(base.x());
                item.c(parentPath.tA(parentPath.th(':') + 1));
                if (parentPath.g() > 0)
                {
                    parentPath.y("%s/%s", new object[] { item.W(), item.S() });
                    item.x(parentPath.A());
                }
            }

            if (v(path, "/file/hashes/quickXorHash")) item.Fi(base.x());
            if (v(path, "/file/hashes/sha1Hash")) item.FF(base.x());
            if (v(path, "/size")) item.FY(rr());
            item.Fk(v(path, "/file") ? 0 : 1);
            if (v(path, "/webUrl")) item.FO(base.x());
            // Hash types are tried from 2 down to 0, and the loop stops at the first whose y()
            // passes the length test. If none passes, type 0 stays selected.
            for (int hashType = 2; hashType >= 0; hashType--)
            {
                item.v(hashType);
                if (((StringHelper)this).W(item.y()) > 0)
                {
                    break;
                }
            }

            // Version ids are read 1-based and joined with commas. For example, ids a and b give
            // "a,b".
            if (getVersions && v(path, "/value"))
            {
                resourceVersions.E();
                int count = n();
                for (int index = 0; index < count; index++)
                {
                    TextBuffer2 versionPath = new TextBuffer2();
                    versionPath.y("/value/[%d]/id", new object[] { index + 1 });
                    if (v(path, versionPath.A()))
                    {
                        if (resourceVersions.g() > 0)
                        {
                            resourceVersions.U(",");
                        }
                        resourceVersions.U(base.x());
                    }
                }
            }

            if (expandListItemFields && v(path, "/listItem/fields"))
            {
                listItemId.E();
                listItemFieldNames.S();
                expandFields.S();
                int count = n();
                for (int index = 0; index < count; index++)
                {
                    listItemFieldNames.O(((JsonNode2)base.S()[index]).r());
                    listItemFieldNames.O(((JsonNode2)base.S()[index]).p());
                }

                if (v(path, "/listItem/id"))
                {
                    listItemId.W(base.x());
                }
            }
        }

        /// <summary>
        /// Reads the first expected range of the session. Its start, the text before "-", becomes
        /// qxz. For example, "327680-" sets qxz to 327680. A value with no "-" or starting with "-"
        /// throws 600.
        /// </summary>
        private void ParseUploadProgress() {
            TextBuffer2 range = new TextBuffer2();
            j.r("/json/expirationDateTime");
            uploadExpDate.W(j.H());
            j.r("/json/nextExpectedRanges/[1]");
            range.W(j.H());
            int dash = range.th('-');
            if (dash > 0)
            {
                range.W(0, dash);
                qxz = range.rA();
            }
            else
            {
                throw new ApiException2(600, "Could not parse upload response.");
            }
        }

        /// <summary>
        /// "rename" wins over "replace", and "replace" wins over "fail". The replace case depends
        /// on ReplaceFlag's B.
        /// </summary>
        private void UpdateConflictBehavior() {
            conflictBehavior.W(renameIfExists ? "rename" : ((ReplaceFlag)this).B ? "replace" : "fail");
        }

        /// <summary>
        /// A new file is addressed as the selected resource plus its name, with the current
        /// conflict behavior. An existing file is addressed by its path, with "replace" and an
        /// If-Match on its eTag, so the session fails if the item changed after it was read. The
        /// reply must give expirationDateTime and uploadUrl, which become uploadExpDate and
        /// resumeUrl; otherwise 600 is thrown.
        /// </summary>
        private void CreateUploadSession(DriveItem item, bool isNew) {
            TextBuffer2 url = new TextBuffer2();
            TextBuffer2 headers = new TextBuffer2();
            TextBuffer2 savedHeaders = new TextBuffer2();
            savedHeaders.W(xR());
            headers.W(xR());
            if (headers.g() > 0 && !headers.tU("\r\n"))
            {
                headers.U("\r\n");
            }

            if (!isNew && ((StringHelper)this).W(item.J()) > 0)
            {
                headers.q("If-Match: %s\r\n", new object[] { item.J() });
            }

            if (isNew)
            {
                BuildResourceUrl("createUploadSession", item.S(), url);
            }
            else
            {
                BuildItemUrl("createUploadSession", "", item.z(), url);
            }

            UpdateConflictBehavior();
            base.W();
            JsonWriter2.Ta();
            JsonWriter2.F("item");
            JsonWriter2.Ta();
            JsonWriter2.M("@microsoft.graph.conflictBehavior", isNew ? conflictBehavior.A() : "replace", 2);
            if (isNew)
            {
                JsonWriter2.M("name", item.S(), 2);
                if (clientCreatedTime.g() > 0 || clientModifiedTime.g() > 0)
                {
                    JsonWriter2.F("fileSystemInfo");
                    JsonWriter2.Ta();
                    q("createdDateTime", clientCreatedTime.A(), 2);
                    q("lastModifiedDateTime", clientModifiedTime.A(), 2);
                    JsonWriter2.TI();
                }
            }

            JsonWriter2.TI();
            JsonWriter2.TI();
            try
            {
                yE(headers.A());
                js(url.A(), 2, JsonWriter2.T());
            }
            finally
            {
                yE(savedHeaders.A());
            }

            if (!D("/json/expirationDateTime", uploadExpDate) || !D("/json/uploadUrl", resumeUrl))
            {
                throw new ApiException2(600, "Failed to create upload session.");
            }
        }

        /// <summary>
        /// Only the alias "root" triggers a lookup of the drive root's id through $select=id, so
        /// the caller's body carries the drive's real root id. Every other value is left as it is.
        /// </summary>
        private void ResolveRootId(TextBuffer2 id) {
            if (!id.c("root")) return;
            TextBuffer2 url = new TextBuffer2();
            AppendDriveBase(url);
            url.U("/root");
            cD("$select", "id");
            js(url.A(), 1, "");
            H("/json/id");
            id.W(base.x());
        }

        /// <summary>
        /// Resuming requires resumeUrl, or 609 is thrown. Folders, and empty content for an
        /// existing item, return without sending anything. Content may first be staged to a
        /// temporary file, and the size is measured from it. Empty new files go straight to the
        /// content URL. Otherwise an upload session is created, unless a resume is already under
        /// way. The content is then sent through jt when base.s holds, and through UploadWhole
        /// otherwise.
        /// </summary>
        private void UploadItem(DriveItem item, bool isNew) {
            if (base.s && qxz > 0L && resumeUrl.g() == 0)
            {
                throw new ApiException2(609, "ResumeURL must be set before attempting to resume an upload.");
            }

            cp();
            TextBuffer2 tempFile = new TextBuffer2();
            bool tempCreated = false;
            long size = Di(uploadContent);
            if (item.Hx() != 0 || size == 0L && !isNew) return;
            if ((size > 0L || qyc != null) && ce())
            {
                Dt(tempFile);
                A(tempFile.A(), true, uploadContent, qyc);
                tempCreated = true;
                size = DF(tempFile.A());
            }

            TextBuffer2 savedContentType = new TextBuffer2();
            TextBuffer2 savedHeaders = new TextBuffer2();
            int savedMode = xc();
            try
            {
                savedContentType.W(mJ());
                savedHeaders.W(xR());
                cb();
                // SendBytes skips its cb() call while qye is true, so the requests inside this
                // upload do not run it between themselves. It runs once here and qye is cleared in
                // finally.
                qye = true;
                // For example, a new empty file "a.txt" is created by a single request to
                // ".../a.txt:/content" with the conflict behavior as a query parameter and no
                // session.
                if (size == 0L)
                {
                    TextBuffer2 url = new TextBuffer2();
                    BuildResourceUrl("content", item.S(), url);
                    UpdateConflictBehavior();
                    cD("@microsoft.graph.conflictBehavior", conflictBehavior.A());
                    yj("application/octet-stream");
                    try
                    {
                        Dj(0L);
                        js(url.A(), 5, "");
                    }
                    finally
                    {
                        cl();
                    }
                }
                else
                {
                    if (!base.s || !(qxz > 0L))
                    {
                        CreateUploadSession(item, isNew);
                    }

                    yj("application/octet-stream");
                    if (base.s)
                    {
                        ya(0);
                        jt(size, uploadContent, tempFile.A());
                    }
                    else
                    {
                        UploadWhole(size, tempFile.A());
                    }
                }
            }
            finally
            {
                if (tempCreated)
                {
                    Dg(tempFile.A());
                }
                yj(savedContentType.A());
                yE(savedHeaders.A());
                ya(savedMode);
                qye = false;
                ResetTransferState();
            }
        }

        /// <summary>
        /// Throws 604 when both RemoteId and RemotePath fail their check. Every operation on a
        /// selected item calls this first.
        /// </summary>
        private void RequireResource() {
            if (remoteId.g() == 0 && remotePath.g() == 0)
            {
                throw new ApiException2(604, "A resource must be selected using RemoteId or RemotePath before attempting this operation.");
            }
        }

        /// <summary>
        /// Writes the listItem fields when expandListItemFields, siteId, listItemId and
        /// expandFields all hold: the list id is read from the drive, then
        /// /sites/{site}/lists/{list}/items/{item}/fields is written. Otherwise the item properties
        /// are written, guarded by If-Match on the eTag. Either way the request uses method code 7,
        /// and the client times set here are copied back onto the local item.
        /// </summary>
        private void UpdateItemMetadata(DriveItem item) {
            TextBuffer2 url = new TextBuffer2();
            TextBuffer2 headers = new TextBuffer2();
            TextBuffer2 savedHeaders = new TextBuffer2();
            TextBuffer2 parentReference = new TextBuffer2();
            savedHeaders.W(xR());
            headers.W(xR());
            if (headers.g() > 0 && !headers.tU("\r\n"))
            {
                headers.U("\r\n");
            }

            if (expandListItemFields && siteId.g() > 0 && listItemId.g() > 0 && expandFields.r() > 0)
            {
                AppendDriveBase(url);
                url.U("?select=id,list&expand=list");
                js(url.A(), 1, "");
                TextBuffer2 listId = new TextBuffer2();
                if (v("/json", "/list/id"))
                {
                    listId.W(base.x());
                }

                url.y("/sites/%s/lists/%s/items/%s/fields", new object[] { siteId.A(), listId.A(), listItemId.A() });
                base.W();
                JsonWriter2.Ta();
                for (int index = 0; index < expandFields.r(); index += 2)
                {
                    JsonWriter2.M(expandFields.F(index), expandFields.F(index + 1), 2);
                }
                JsonWriter2.TI();
                expandFields.S();
            }
            else
            {
                if (((StringHelper)this).W(item.J()) > 0)
                {
                    headers.q("If-Match: %s\r\n", new object[] { item.J() });
                }

                BuildItemUrl("", item.q(), item.z(), url);
                UpdateConflictBehavior();
                base.W();
                JsonWriter2.Ta();
                JsonWriter2.M("@microsoft.graph.conflictBehavior", conflictBehavior.A(), 2);
                JsonWriter2.M("name", item.S(), 2);
                q("description", item.E(), 2);
                // A parent id (with the "root" alias resolved) is sent as parentReference.id.
                // Without one, the stored parent path is sent as "/drive/root:" plus that path.
                parentReference.W(item.r());
                ResolveRootId(parentReference);
                if (parentReference.g() > 0)
                {
                    JsonWriter2.F("parentReference");
                    JsonWriter2.Ta();
                    JsonWriter2.M("id", parentReference.A(), 2);
                    JsonWriter2.TI();
                }
                else if (((StringHelper)this).W(item.W()) > 0)
                {
                    parentReference.W("/drive/root:");
                    parentReference.U(item.W());
                    JsonWriter2.F("parentReference");
                    JsonWriter2.Ta();
                    JsonWriter2.M("path", parentReference.A(), 2);
                    JsonWriter2.TI();
                }

                if (clientCreatedTime.g() > 0 || clientModifiedTime.g() > 0)
                {
                    JsonWriter2.F("fileSystemInfo");
                    JsonWriter2.Ta();
                    q("createdDateTime", clientCreatedTime.A(), 2);
                    q("lastModifiedDateTime", clientModifiedTime.A(), 2);
                    JsonWriter2.TI();
                }

                JsonWriter2.TI();
            }

            try
            {
                yE(headers.A());
                js(url.A(), 7, JsonWriter2.T());
            }
            finally
            {
                yE(savedHeaders.A());
            }

            if (clientCreatedTime.g() > 0)
            {
                item.k(clientCreatedTime.A());
            }

            if (clientModifiedTime.g() > 0)
            {
                item.O(clientModifiedTime.A());
            }
        }

        /// <summary>
        /// One Content-Range covers the whole file, so size 1000 gives "bytes 0-999/1000". The
        /// session URL is addressed without the bearer token. When De(file) holds but the buffer is
        /// empty, nothing is sent.
        /// </summary>
        private void UploadWhole(long size, string file) {
            SetContentRange(0L, size - 1L, size);
            bool useBuffer = De(file);
            if (useBuffer && uploadContent.D() == 0) return;
            try
            {
                Dj(size);
                skipAuthorization = absoluteUrl = decodeQueryParams = true;
                if (useBuffer)
                {
                    SendBytes(resumeUrl.A(), 5, uploadContent.B(), uploadContent.D(), true);
                }
                else
                {
                    js(resumeUrl.A(), 5, "");
                }
            }
            finally
            {
                cl();
            }
        }

        /// <summary>
        /// Sends one chunk to the session at offset qxz, then sets qxz to the total size. A 202
        /// reply moves qxz back to the next offset the server expects. For example, a 400-byte
        /// first chunk of 1000 sends "bytes 0-399/1000", and a reply of "400-" leaves qxz at 400.
        /// </summary>
        protected internal override void jQ(ByteBuffer3 chunk, long totalSize) {
            skipAuthorization = absoluteUrl = decodeQueryParams = true;
            SetContentRange(qxz, qxz + chunk.D() - 1L, totalSize);
            SendBytes(resumeUrl.A(), 5, chunk.B(), chunk.D(), true);
            qxz = totalSize;
            TextBuffer2 status = new TextBuffer2();
            status.W(xT());
            if (status.ty("202"))
            {
                ParseUploadProgress();
            }
        }

        /// <summary>
        /// Builds "Content-Range: bytes first-last/total" and installs it through yE, the same call
        /// used elsewhere to restore saved headers. For example, (0, 399, 1000) gives "bytes
        /// 0-399/1000".
        /// </summary>
        private void SetContentRange(long first, long last, long total) {
            TextBuffer2 header = new TextBuffer2();
            header.U("Content-Range: bytes ");
            header.E(first);
            header.n('-');
            header.E(last);
            header.n('/');
            header.E(total);
            header.U("\r\n");
            yE(header.A());
        }

        /// <summary>
        /// Unless absoluteUrl is set, the base URL and "/v1.0" go first. keepQueryAsIs returns
        /// early so that server links keep their query. Otherwise queryParameters are passed to cD,
        /// then the URL's own query is split on "&amp;" and passed again, and every qyd entry is
        /// written out with "?" first and "&amp;" after.
        /// </summary>
        private void BuildRequestUrl(string path, TextBuffer2 url) {
            if (!absoluteUrl)
            {
                url.W(graphBaseUrl.A());
                url.U("/v1.0");
            }

            url.U(path);
            url.n();
            if (keepQueryAsIs) return;
            for (int index = 0; index < queryParameters.Count; index++)
            {
                HeaderPair parameter = (HeaderPair)queryParameters[index];
                cD(parameter.B(), parameter.n());
            }

            int queryStart = url.th('?');
            if (queryStart > -1)
            {
                StringList pairs = new StringList();
                jV(url.tA(queryStart + 1), "&", pairs);
                url.W(0, queryStart);
                TextBuffer2 key = new TextBuffer2();
                TextBuffer2 value = new TextBuffer2();
                for (int index = 0; index < pairs.r(); index++)
                {
                    key.W(pairs.F(index));
                    // A pair like "$top=5" gives key $top and value 5. "flag" or "flag=" gives key
                    // flag with an empty value. A pair starting with "=", such as "=x", is
                    // skipped.
                    int separator = key.th('=');
                    if (separator < 0 || !(separator < key.g() - 1))
                    {
                        value.E();
                        if (separator > 0) key.W(0, separator);
                    }
                    else if (separator > 0)
                    {
                        value.W(key.tA(separator + 1));
                        key.W(0, separator);
                    }
                    else
                    {
                        continue;
                    }

                    // Only requests to absolute server URLs set decodeQueryParams, so only their
                    // query keys and values are decoded before being passed to cD again.
                    if (decodeQueryParams)
                    {
                        key.ro();
                        value.ro();
                        if (Base64Utility.Yi(value.r()))
                        {
                            value.v(value.r());
                        }
                    }

                    cD(key.A(), value.A());
                }
            }

            for (int index = 0; index < qyd.Count; index++)
            {
                HeaderPair parameter = (HeaderPair)qyd[index];
                url.n(index > 0 ? '&' : '?');
                url.tx(parameter.B());
                url.n('=');
                url.tx(parameter.n());
            }
        }

        private bool HasQueryParameter(string url, string name) {
            TextBuffer2 key = new TextBuffer2();
            TextBuffer2 rest = new TextBuffer2();
            rest.W(url);
            int position = rest.tq("?");
            if (position < 0) return false;
            rest.x(position + 1);
            while (rest.g() > 0)
            {
                position = rest.tq("=");
                if (position <= 0)
                {
                    break;
                }

                key.I(rest.A(), position);
                key.n();
                if (key.F(name)) return true;
                position = rest.tq("&");
                if (position < 0)
                {
                    rest.E();
                }
                else
                {
                    rest.x(position + 1);
                }
            }

            return false;
        }

        /// <summary>
        /// A negative length means the whole array. The local token fills an empty base token. When
        /// the OAuth client applies and no local token exists, the base token comes from the OAuth
        /// client, after a refresh when oauthClient.H() holds. With skipAuthorization set, the base
        /// token is blanked for this request and restored in finally. ResetTransferState then
        /// clears the per-request flags.
        /// </summary>
        protected internal override void SendBytes(string url, int method, byte[] data, int length, bool flag) {
            if (length < 0) length = data.Length;
            if (!skipAuthorization && accessToken.g() > 0 && base.GetAccessToken().Length == 0)
            {
                base.SetAccessToken(accessToken.A());
            }

            if (oauthClient.g() && !skipAuthorization && accessToken.g() == 0)
            {
                if (oauthClient.H())
                {
                    oauthClient.x(false);
                }
                base.SetAccessToken(oauthClient.p());
            }

            TextBuffer2 requestUrl = new TextBuffer2();
            TextBuffer2 savedToken = new TextBuffer2();
            try
            {
                if (skipAuthorization)
                {
                    savedToken.W(base.GetAccessToken());
                    base.SetAccessToken("");
                }

                BuildRequestUrl(url, requestUrl);
                CZ(requestUrl.A());
                E(data, 0, length);
                M(method, flag);
            }
            finally
            {
                // Only a token that was actually saved is put back. A request made while the token
                // was already empty leaves it empty.
                if (savedToken.g() > 0)
                {
                    base.SetAccessToken(savedToken.A());
                }
                if (!qye)
                {
                    cb();
                }
                ct();
                ResetTransferState();
            }
        }

        /// <summary>
        /// Clears the four per-request flags before the base reset, so no flag carries over to the
        /// next request.
        /// </summary>
        protected internal override void ResetTransferState() {
            keepQueryAsIs = absoluteUrl = skipAuthorization = decodeQueryParams = false;
            base.ResetTransferState();
        }

        /// <summary>
        /// The message reads "Server Error [code]: message" when a code is present and "Server
        /// Error: message" otherwise. A reply that cannot be parsed gives a fixed text. Text
        /// containing accessDenied, unauthenticated or Unauthorized throws 603, and everything else
        /// throws 600. For example, code accessDenied gives 603.
        /// </summary>
        protected internal override void ThrowResponseError(TextBuffer2 response) {
            TextBuffer2 message = new TextBuffer2();
            base.k();
            try
            {
                j.D(response.A());
                j.TT();
                message.W("Server Error");
                if (base.U("/json/error/code"))
                {
                    message.q(" [%s]: ", new object[] { base.x() });
                }
                else
                {
                    message.U(": ");
                }

                j.r("/json/error/message");
                message.U(j.H());
            }
            catch (System.Exception)
            {
                message.W("Unable to parse the response error from the received data.");
            }

            if (message.ty("accessDenied") || message.ty("unauthenticated") || message.ty("Unauthorized"))
            {
                throw new ApiException2(603, message.A());
            }

            throw new ApiException2(600, message.A());
        }

        /// <summary>
        /// A URL whose query has a tempauth key carries its own authorization, so the base token is
        /// cleared before the base class handles it.
        /// </summary>
        public override void OnAuthorize(string url, bool[] cancel) {
            if (HasQueryParameter(url, "tempauth"))
            {
                base.SetAccessToken("");
            }

            base.OnAuthorize(url, cancel);
        }

        /// <summary>
        /// Does nothing when the owner did not implement IDriveEvents.
        /// </summary>
        public void FireDriveList(string driveId, string name, string ownerName, int driveType, string ownerId, string quota) {
            if (events != null)
            {
                events.FireDriveList(driveId, name, ownerName, driveType, ownerId, quota);
            }
        }

        public override void FireFragmentComplete(int fragment, int fragmentCount, bool[] cancel) {
            if (events != null)
            {
                events.FireFragmentComplete(fragment, fragmentCount, cancel);
            }
        }

        public virtual void FireResourceList(string id, string name, string path, string description, int type, string hash, string parentId, long size, string eTag, bool deleted) {
            if (events != null)
            {
                events.FireResourceList(id, name, path, description, type, hash, parentId, size, eTag, deleted);
            }
        }
    }
}
