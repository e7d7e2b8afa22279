/*
 * Exposes Dropbox file, sharing, search and account operations through one client object that
 * holds its settings and results in fields. Each public operation checks its resource argument
 * with ValidateResource, builds a JSON body in the shared rqz builder, and posts it to a Dropbox
 * endpoint; every request then goes through the SendContentRequest override. That override adds
 * the auth token and the Path-Root and Select-User headers, then restores the per-request headers
 * and flags. Responses are read by JSON path into ResourceMetadata, SharedLinkInfo and
 * AccountInfo2 objects, which are kept in result lists and also raised as events. Paging cursors
 * and the change marker are kept between calls, so later list, continue and long-poll calls depend
 * on what earlier calls stored.
 */
using System;

namespace CloudStorage {
/// <summary>
/// Holds one connection's settings, cursors and last results; any call can change state that later
/// calls read, so one instance serves one sequence of calls.
/// </summary>
internal class DropboxClient2 : ApiClientBase, IDropboxEvents, IBoxRequestHandler, IBoxSessionEvents {
    private AccountInfo2 accountInfo = new AccountInfo2();
    private bool allowCopySharedFolders;
    private bool allowFolderDownloads;
    private bool allowOwnershipTransfers;
    /// <summary>
    /// Index into the visibility names written by WriteVisibility; the setter allows only 0 to 2,
    /// and 2 needs CreateLinkPassword.
    /// </summary>
    private int createLinkVisibility;
    /// <summary>
    /// Picks the download endpoint in DownloadResource: 0 file or export, 1 thumbnail, 2 preview.
    /// </summary>
    private int downloadType;
    private bool includeDeleted;
    private bool includeMounted;
    /// <summary>
    /// 0 lets ListEntries pick the revision mode from the path form, 1 forces "path", 2 forces
    /// "id".
    /// </summary>
    private int listRevisionsMode;
    /// <summary>
    /// -1 means no "limit" field is sent; ListEntries and ListFolder write the limit only when it
    /// is above zero.
    /// </summary>
    private int maxResults;
    private int maxRevisionResults;
    private int maxSearchResults;
    private bool muteFileUploads;
    private bool permanentlyDelete;
    private bool recurseSubfolders;
    private bool renameIfExists;
    /// <summary>
    /// 0 searches "active" files and 1 "deleted" ones, as written by WriteSearchMode.
    /// </summary>
    private int searchMode;
    private bool filenameOnly;
    private int thumbnailFormat;
    private int thumbnailMode;
    /// <summary>
    /// Index into the size names in WriteThumbnailSize; the reset value 1 selects w64h64.
    /// </summary>
    private int thumbnailSize;
    private ResultList extraParameters = new ResultList();
    /// <summary>
    /// Entries from the latest listing, search or metadata call; ListEntries may append to them
    /// instead of replacing them, see its clearing rule.
    /// </summary>
    private ResultList resourceEntries = new ResultList();
    private ResultList sharedLinks = new ResultList();
    private TextBuffer2 accessToken = new TextBuffer2();
    /// <summary>
    /// Continuation cursor for mode-0 listings; it and changeMarker are kept mutually exclusive by
    /// their setters.
    /// </summary>
    private TextBuffer2 folderCursor = new TextBuffer2();
    private TextBuffer2 createLinkExpiration = new TextBuffer2();
    private TextBuffer2 createLinkPassword = new TextBuffer2();
    private TextBuffer2 dateFormat = new TextBuffer2();
    private TextBuffer2 ifRevision = new TextBuffer2();
    /// <summary>
    /// Cursor that WaitForChanges polls with; set by ListFolder or by a mode-0 listing that has no
    /// more pages.
    /// </summary>
    private TextBuffer2 changeMarker = new TextBuffer2();
    private ByteBuffer3 uploadContent = new ByteBuffer3();
    /// <summary>
    /// Cursor used only by ContinueListFolder (ListEntries mode 1) and refreshed after each of
    /// those calls.
    /// </summary>
    private TextBuffer2 listFolderCursor = new TextBuffer2();
    private TextBuffer2 fileCategories = new TextBuffer2();
    private TextBuffer2 fileExtensions = new TextBuffer2();
    private TextBuffer2 searchCursor = new TextBuffer2();
    private TextBuffer2 sharedLinkCursor = new TextBuffer2();
    /// <summary>
    /// When true, SendContentRequest adds a Dropbox-API-Path-Root header unless one is already in
    /// the headers.
    /// </summary>
    private bool addPathHeaders;
    private TextBuffer2 clientModifiedTime = new TextBuffer2();
    private TextBuffer2 uploadSessionId = new TextBuffer2();
    /// <summary>
    /// Takes precedence over namespacePath in the Path-Root header; ThrowServerError may fill it
    /// from an invalid_root error.
    /// </summary>
    private TextBuffer2 rootPath = new TextBuffer2();
    private TextBuffer2 namespacePath = new TextBuffer2();
    private TextBuffer2 selectTeamUser = new TextBuffer2();

    /// <summary>
    /// Handles the OAuth 2 flow; its token is copied into the base client before requests that need
    /// one.
    /// </summary>
    private OAuthClient2 oauth;
    /// <summary>
    /// Per-request flags; each is set just before one request and cleared by ResetRequestFlags when
    /// SendContentRequest finishes.
    /// </summary>
    private bool omitAuthorization;
    private bool omitContentType;
    private bool skipQueryParameters;
    /// <summary>
    /// Listing mode of the previous ListEntries call, -1 after reset; a continuation keeps old
    /// entries only when the mode repeats.
    /// </summary>
    private int lastListMode;

    private IDropboxEvents events = null;

    /// <summary>
    /// Events are forwarded only when the first argument implements IDropboxEvents; otherwise the
    /// Fire methods do nothing. The OAuth client is set up with Dropbox's authorize and token
    /// endpoints before ResetState runs.
    /// </summary>
    public DropboxClient2(object ad, object af) : base(ad, af) { if (ad is IDropboxEvents) events = (IDropboxEvents) ad; oauth = new OAuthClient2(null, af, this); oauth.F("https://www.dropbox.com/oauth2/authorize", "https://api.dropboxapi.com/oauth2/token", ""); oauth.k().SetAccessTypeMode(0); ResetState(); }

    /// <summary>
    /// Restores every option to its default and empties buffers, cursors, tokens and result lists.
    /// It does not touch rootPath, namespacePath or selectTeamUser.
    /// </summary>
    private void ResetState() {
        allowCopySharedFolders = false;
        allowFolderDownloads = false;
        allowOwnershipTransfers = false;
        createLinkVisibility = 0;
        downloadType = 0;
        omitAuthorization = false;
        omitContentType = false;
        this.skipQueryParameters = false;
        includeDeleted = false;
        includeMounted = true;
        lastListMode = -1;
        listRevisionsMode = 0;
        maxResults = -1;
        maxRevisionResults = -1;
        maxSearchResults = -1;
        muteFileUploads = false;
        permanentlyDelete = false;
        recurseSubfolders = false;
        renameIfExists = false;
        searchMode = 0;
        filenameOnly = false;
        addPathHeaders = true;
        thumbnailFormat = 0;
        thumbnailMode = 0;
        thumbnailSize = 1;
        // JSON is the default content type; Upload and SendContentRequest swap it out briefly and
        // put it back.
        yj("application/json");
        accountInfo.U();
        folderCursor.E();
        createLinkExpiration.E();
        createLinkPassword.E();
        dateFormat.E();
        ifRevision.E();
        changeMarker.E();
        extraParameters.Clear();
        resourceEntries.Clear();
        uploadContent.S();
        listFolderCursor.E();
        fileCategories.E();
        fileExtensions.E();
        searchCursor.E();
        sharedLinks.Clear();
        sharedLinkCursor.E();
        clientModifiedTime.E();
        uploadSessionId.E();
        accessToken.E();
        // When base.G holds, the OAuth endpoints and access type mode are set again, as in the
        // constructor.
        if (base.G) {
            oauth.F("https://www.dropbox.com/oauth2/authorize", "https://api.dropboxapi.com/oauth2/token", "");
            oauth.k().SetAccessTypeMode(0);
        }
    }

    public AccountInfo2 GetAccountInfo() { return accountInfo; }

    /// <summary>
    /// Keeps its own copy so SendContentRequest can tell whether a token was supplied directly;
    /// when this copy is empty, it pulls one from OAuth.
    /// </summary>
    public override void SetAccessToken(string ad) { accessToken.W(ad); base.SetAccessToken(ad); }

    public override string GetAccessToken() { return accessToken.A(); }

    public string GetFolderCursor() { return folderCursor.A(); }

    /// <summary>
    /// A non-empty cursor clears a non-empty change marker, and SetChangeMarker does the reverse,
    /// so at most one is set. The inner call passes "", which fails the length test, so the two
    /// setters cannot recurse.
    /// </summary>
    public void SetFolderCursor(string ad) { if (((StringHelper) this).W(ad) > 0 && ((StringHelper) this).W(GetChangeMarker()) > 0) { SetChangeMarker(""); }
        folderCursor.W(ad); }

    public int GetCreateLinkVisibility() { return createLinkVisibility; }

    public void SetCreateLinkVisibility(int ad) {
        // Only 0, 1 and 2 are accepted; 3 and 4 exist in WriteVisibility but cannot be chosen
        // here.
        if (ad < 0 || ad > 2) throw new ApiException2(200 + 2, "CreateLinkVisibility must be set to 0, 1, or 2.");
        createLinkVisibility = ad;
    }

    public int GetDownloadType() { return downloadType; }

    public void SetDownloadType(int ad) { if (ad < 0 || ad > 2) throw new ApiException2(200 + 2, "DownloadType must be set to 0, 1, or 2.");
        downloadType = ad; }

    public string GetIfRevision() { return ifRevision.A(); }

    /// <summary>
    /// An empty value clears the revision; a non-empty one must pass IsRevision, so "rev:" alone
    /// (length 4) is rejected.
    /// </summary>
    public void SetIfRevision(string ad) { if (((StringHelper) this).W(ad) > 0 && !IsRevision(ad)) throw new ApiException2(200 + 2, "Invalid revision Id, must start with \"rev:\".");
        ifRevision.W(ad); }

    public int GetListRevisionsMode() { return listRevisionsMode; }

    public void SetListRevisionsMode(int ad) {
        if (ad < 0 || ad > 2) throw new ApiException2(200 + 2, "ListRevisionsMode must be set to 0, 1, or 2.");
        listRevisionsMode = ad;
    }

    public int GetMaxResults() { return maxResults; }

    /// <summary>
    /// Accepts -1 or 1 to 2000: 0 and -5 throw, 1 and 2000 pass, 2001 throws.
    /// </summary>
    public void SetMaxResults(int ad) { if (!(ad == -1 || ad >= 1) || ad > 2000) throw new ApiException2(200 + 2, "Valid values for MaxResults are -1 or 1-2000 (inclusive).");
        maxResults = ad; }

    public int GetMaxRevisionResults() { return maxRevisionResults; }

    /// <summary>
    /// Same rule as MaxResults with an upper bound of 100.
    /// </summary>
    public void SetMaxRevisionResults(int ad) { if (!(ad == -1 || ad >= 1) || ad > 100) throw new ApiException2(200 + 2, "Valid values for MaxRevisionResults are -1 or 1-100 (inclusive).");
        maxRevisionResults = ad; }

    public int GetMaxSearchResults() { return maxSearchResults; }

    /// <summary>
    /// Same rule as MaxResults with an upper bound of 1000.
    /// </summary>
    public void SetMaxSearchResults(int ad) { if (!(ad == -1 || ad >= 1) || ad > 1000) throw new ApiException2(200 + 2, "Valid values for MaxSearchResults are -1 or 1-1000 (inclusive).");
        maxSearchResults = ad; }

    public string GetChangeMarker() { return changeMarker.A(); }

    /// <summary>
    /// Setting a non-empty marker drops a pending folder cursor, so the next ListFolderPage
    /// continues from this marker.
    /// </summary>
    public void SetChangeMarker(string ad) { if (((StringHelper) this).W(ad) > 0 && ((StringHelper) this).W(GetFolderCursor()) > 0) { SetFolderCursor(""); }
        changeMarker.W(ad); }

    public ResultList GetExtraParameters() { return extraParameters; }

    public bool IsRenameIfExists() { return renameIfExists; }

    public void SetRenameIfExists(bool ad) { renameIfExists = ad; }

    public byte[] GetUploadContent() { return uploadContent.B(); }

    public void SetUploadContent(byte[] ad) { uploadContent.T(ad); }

    public string GetListFolderCursor() { return listFolderCursor.A(); }

    public void SetListFolderCursor(string ad) { listFolderCursor.W(ad); }

    public ResultList GetResourceEntries() { return resourceEntries; }

    public string GetFileCategories() { return fileCategories.A(); }

    public void SetFileCategories(string ad) { fileCategories.W(ad); }

    public string GetFileExtensions() { return fileExtensions.A(); }

    public void SetFileExtensions(string ad) { fileExtensions.W(ad); }

    public int GetSearchMode() { return searchMode; }

    public void SetSearchMode(int ad) {
        if (ad < 0 || ad > 1) throw new ApiException2(200 + 2, "SearchMode must be set to 0 or 1.");
        searchMode = ad;
    }

    public string GetSearchCursor() { return searchCursor.A(); }

    public void SetSearchCursor(string ad) { searchCursor.W(ad); }

    public bool IsFilenameOnly() { return filenameOnly; }

    public void SetFilenameOnly(bool ad) { filenameOnly = ad; }

    public string GetSharedLinkCursor() { return sharedLinkCursor.A(); }

    public void SetSharedLinkCursor(string ad) { sharedLinkCursor.W(ad); }

    public ResultList GetSharedLinks() { return sharedLinks; }

    public int GetThumbnailFormat() { return thumbnailFormat; }

    public void SetThumbnailFormat(int ad) {
        if (ad < 0 || ad > 1) throw new ApiException2(200 + 2, "ThumbnailFormat must be set to 0 or 1");
        thumbnailFormat = ad;
    }

    public int GetThumbnailMode() { return thumbnailMode; }

    public void SetThumbnailMode(int ad) {
        if (ad < 0 || ad > 2) throw new ApiException2(200 + 2, "ThumbnailMode must be set to 0, 1, or 2.");
        thumbnailMode = ad;
    }

    public int GetThumbnailSize() { return thumbnailSize; }

    public void SetThumbnailSize(int ad) {
        if (ad < 0 || ad > 8) throw new ApiException2(200 + 2, "ThumbnailSize must be set to a value in the range 0-8 (inclusive).");
        thumbnailSize = ad;
    }

    public string GetUploadSessionId() { return uploadSessionId.A(); }

    public void SetUploadSessionId(string ad) { uploadSessionId.W(ad); }

    public OAuth2Config GetOAuthToken() { return oauth.k(); }

    public override void ResetClient() { base.ResetClient(); ResetState(); }

    /// <summary>
    /// Reads or writes a configuration setting by name; ad.H() picks the read branch, which returns
    /// the value as text. After a write the method falls through and returns "". Settings with a
    /// typed setter go through it, so range checks and their exceptions apply here too.
    /// </summary>
    protected internal override string GetProperty(RequestArgs ad) {
        // The three account settings are read-only: a write to them falls through to the base
        // class, like any unknown name.
        if (ad.F("AccountHomeNamespace") && ad.H()) { return accountInfo.y(); }
        else if (ad.F("AccountHomePath") && ad.H()) { return accountInfo.r(); }
        else if (ad.F("AccountRootNamespace") && ad.H()) { return accountInfo.A(); }
        else if (ad.F("AllowCopySharedFolders")) {
            // Booleans are read back as "True" or "False" and written through ad.J().
            if (ad.H()) return allowCopySharedFolders ? "True" : "False";
            allowCopySharedFolders = ad.J();
        } else if (ad.F("AllowFolderDownloads")) {
            if (ad.H()) return allowFolderDownloads ? "True" : "False";
            allowFolderDownloads = ad.J();
        } else if (ad.F("AllowOwnershipTransfers")) {
            if (ad.H()) return allowOwnershipTransfers ? "True" : "False";
            allowOwnershipTransfers = ad.J();
        } else if (ad.F("ClientModifiedTime")) {
            if (ad.H()) return clientModifiedTime.A();
            clientModifiedTime.W(ad.U());
        } else if (ad.F("CreateLinkExpiration")) {
            if (ad.H()) return createLinkExpiration.A();
            createLinkExpiration.W(ad.U());
        } else if (ad.F("CreateLinkPassword")) {
            if (ad.H()) return createLinkPassword.A();
            createLinkPassword.W(ad.U());
        } else if (ad.F("CreateLinkVisibility")) {
            if (ad.H()) return GetCreateLinkVisibility().ToString() ?? "";
            SetCreateLinkVisibility(ad.L());
        } else if (ad.F("DateFormat")) {
            if (ad.H()) return dateFormat.A();
            dateFormat.W(ad.U());
        } else if (ad.F("IfRevision")) {
            if (ad.H()) return GetIfRevision();
            SetIfRevision(ad.U());
        } else if (ad.F("IncludeDeleted")) {
            if (ad.H()) return includeDeleted ? "True" : "False";
            includeDeleted = ad.J();
        } else if (ad.F("IncludeMounted")) {
            if (ad.H()) return includeMounted ? "True" : "False";
            includeMounted = ad.J();
        } else if (ad.F("ListRevisionsMode")) {
            if (ad.H()) return GetListRevisionsMode().ToString() ?? "";
            SetListRevisionsMode(ad.L());
        } else if (ad.F("MaxResults")) {
            if (ad.H()) return GetMaxResults().ToString() ?? "";
            SetMaxResults(ad.L());
        } else if (ad.F("MaxRevisionResults")) {
            if (ad.H()) return GetMaxRevisionResults().ToString() ?? "";
            SetMaxRevisionResults(ad.L());
        } else if (ad.F("MaxSearchResults")) {
            if (ad.H()) return GetMaxSearchResults().ToString() ?? "";
            SetMaxSearchResults(ad.L());
        } else if (ad.F("MuteFileUploads")) {
            if (ad.H()) return muteFileUploads ? "True" : "False";
            muteFileUploads = ad.J();
        } else if (ad.F("PermanentlyDelete")) {
            if (ad.H()) return permanentlyDelete ? "True" : "False";
            permanentlyDelete = ad.J();
        } else if (ad.F("RecurseSubfolders")) {
            if (ad.H()) return recurseSubfolders ? "True" : "False";
            recurseSubfolders = ad.J();
        } else if (ad.F("RenameIfExists")) {
            if (ad.H()) return IsRenameIfExists() ? "True" : "False";
            SetRenameIfExists(ad.J());
        } else if (ad.F("ThumbnailFormat")) {
            if (ad.H()) return GetThumbnailFormat().ToString() ?? "";
            SetThumbnailFormat(ad.L());
        } else if (ad.F("ThumbnailMode")) {
            if (ad.H()) return GetThumbnailMode().ToString() ?? "";
            SetThumbnailMode(ad.L());
        } else if (ad.F("ThumbnailSize")) {
            if (ad.H()) return GetThumbnailSize().ToString() ?? "";
            SetThumbnailSize(ad.L());
        } else if (ad.F("AddDropboxPathHeaders")) {
            if (ad.H()) return addPathHeaders ? "True" : "False";
            addPathHeaders = ad.J();
        } else if (ad.F("DropboxRootPath")) {
            if (ad.H()) return rootPath.A();
            rootPath.W(ad.U());
        } else if (ad.F("DropboxNamespacePath")) {
            if (ad.H()) return namespacePath.A();
            namespacePath.W(ad.U());
        } else if (ad.F("SelectTeamUser")) {
            if (ad.H()) return selectTeamUser.A();
            selectTeamUser.W(ad.U());
        } else if (oauth != null && oauth.k(ad)) {
            return oauth.T(ad);
        } else if (ad.F("LogLevel")) {
            if (ad.H()) return base.GetProperty(ad);
            oauth.T(ad);
            return base.GetProperty(ad);
        } else { return base.GetProperty(ad); }

        return "";
    }

    /// <summary>
    /// Stored pairs are added to every request's query by BuildUrl unless skipQueryParameters is
    /// set.
    /// </summary>
    public void AddParameter(string ad, string af) { L(extraParameters, ad, af, false); }

    /// <summary>
    /// Runs the OAuth step and copies the resulting token into the base client.
    /// </summary>
    public void ApplyOAuthHeaders() {
        // For a team user, the Select-User header is appended to the OAuth client's headers, with
        // a CRLF added first if the existing text does not end in one.
        if (selectTeamUser.g() > 0) {
            TextBuffer2 af = new TextBuffer2();
            af.W(oauth.xR());
            if (af.g() > 0 && !af.tU("\r\n")) { af.U("\r\n"); }
            af.q("Dropbox-API-Select-User: %s", new object[] { selectTeamUser.A() });
            oauth.yE(af.A());
        }
        oauth.x(true);
        base.SetAccessToken(oauth.p());
    }

    /// <summary>
    /// Copies a resource and returns the new item's id from /json/metadata/id.
    /// </summary>
    public string CopyResource(string ad, string af) {
        TextBuffer2 ai = new TextBuffer2();
        TextBuffer2 al = new TextBuffer2();
        // The source may be a path or a bare "id:" value, but not an id followed by a sub-path.
        ValidateResource("FromResource", ad, true, false, true, false, false, ai);
        // The target may be an id-based path; a bare id is accepted only while RenameIfExists is
        // on.
        ValidateResource("ToResourcePath", af, true, true, renameIfExists, false, false, al);
        CopyOrMove(ai.A(), al.A(), true);
        base.H("/json/metadata/id");
        return base.x();
    }

    /// <summary>
    /// Creates a folder and returns its id. With autorename the server may give it a different
    /// name.
    /// </summary>
    public string CreateFolder(string ad) {
        TextBuffer2 af = new TextBuffer2();
        ValidateResource("NewFolderPath", ad, true, true, false, false, false, af);
        // A target like "id:abc/new" has its id part turned into a path before the request.
        ResolveIdPath(af);
        base.W();
        rqz.Ta();
        this.I("path", af.A());
        A("autorename", renameIfExists);
        rqz.TI();
        js("https://api.dropboxapi.com/2/files/create_folder_v2", 2 /* HC_POST */, rqz.T());
        base.H("/json/metadata/id");
        return base.x();
    }

    /// <summary>
    /// Creates a shared link with the configured visibility, password and expiry, and returns its
    /// URL.
    /// </summary>
    public string CreateSharedLink(string ad) {
        TextBuffer2 af = new TextBuffer2();
        ValidateResource("Resource", ad, true, true, true, false, false, af);
        // Visibility 2 is the password visibility, so it cannot be sent without a password.
        if (createLinkVisibility == 2 && createLinkPassword.g() == 0)
            throw new ApiException2(200 + 2, "Must set CreateLinkPassword before calling this method when CreateLinkVisibility is set to 2.");
        base.W();
        rqz.Ta();
        this.I("path", af.A());
        rqz.F("settings");
        rqz.Ta();
        // af is reused as scratch space: it goes from path to visibility name to password.
        WriteVisibility(createLinkVisibility, af);
        this.I("requested_visibility", af.A());
        // The password is sent only with visibility 2; otherwise an empty value is passed.
        af.W(createLinkVisibility == 2 ? createLinkPassword.A() : "");
        q("link_password", af.A(), 2);
        q("expires", createLinkExpiration.A(), 2);
        rqz.TI();
        rqz.TI();
        js("https://api.dropboxapi.com/2/sharing/create_shared_link_with_settings", 2 /* HC_POST */, rqz.T());
        base.H("/json/url");
        return base.x();
    }

    /// <summary>
    /// Deletes a path or id; a set IfRevision is sent as parent_rev.
    /// </summary>
    public void DeleteResource(string ad) {
        TextBuffer2 af = new TextBuffer2();
        ValidateResource("Resource", ad, true, true, true, false, false, af);
        base.W();
        rqz.Ta();
        this.I("path", af.A());
        q("parent_rev", ifRevision.A(), 2);
        rqz.TI();
        // PermanentlyDelete switches to the permanent-delete endpoint.
        js(permanentlyDelete ? "https://api.dropboxapi.com/2/files/permanently_delete" : "https://api.dropboxapi.com/2/files/delete_v2", 2 /* HC_POST */, rqz.T());
    }

    /// <summary>
    /// Downloads a file, an exported file, a thumbnail, a preview or a zipped folder, depending on
    /// what the metadata says and on DownloadType.
    /// </summary>
    public void DownloadResource(string ad) {
        TextBuffer2 af = new TextBuffer2();
        ValidateResource("Resource", ad, true, true, true, true, false, af);
        ResourceMetadata ai = new ResourceMetadata();
        // Uses a matching entry from the last listing when there is one, and asks the server for
        // metadata only otherwise.
        ResolveMetadata(af.A(), ai);
        // ParseMetadata stores 1 for folders, so a 1 from cF() means a folder.
        bool al = ai.cF() == 1;
        if (al && !allowFolderDownloads)
            throw new ApiException2(600 + 7, "The AllowDownloadFolders configuration setting must be enabled before attempting to download a folder resource.");
        // at marks a non-folder whose metadata carries a y() value; such files go to the export
        // endpoint.
        bool at = !al && ((StringHelper) this).W(ai.y()) > 0;
        base.W();
        rqz.Ta();
        this.I("path", af.A());
        // Thumbnail options apply only to files with DownloadType 1; a folder's download_zip
        // request never carries them.
        if (!al && downloadType == 1) {
            WriteThumbnailFormat(thumbnailFormat, af);
            this.I("format", af.A());
            WriteThumbnailMode(thumbnailMode, af);
            this.I("mode", af.A());
            WriteThumbnailSize(thumbnailSize, af);
            this.I("size", af.A());
        }

        rqz.TI();
        cD("arg", rqz.T());
        // Folders are always zipped whatever DownloadType says, and only when AllowFolderDownloads
        // is on.
        if (al) {
            DownloadContent("https://content.dropboxapi.com/2/files/download_zip", false);
        } else {
            // For an export to the local target Q with no qyb, "." plus the export value is added
            // to Q unless Q already ends with it, after both are passed through M().
            if (at && Q.k() > 0 && qyb == null) {
                TextBuffer2 bv = new TextBuffer2();
                TextBuffer2 by = new TextBuffer2();
                bv.W(".");
                bv.U(ai.y());
                bv.M();
                by.W(Q.r());
                by.M();
                if (!by.tU(bv.A())) {
                    Q.E(".");
                    Q.E(ai.y());
                    this.aY(Q);
                }
            }

            // With type 0 the second argument is true only for a plain download and false for an
            // export.
            switch (downloadType) {
                case 0: 
                    DownloadContent(at ? "https://content.dropboxapi.com/2/files/export" : "https://content.dropboxapi.com/2/files/download", !at);
                    break;
                case 1: 
                    DownloadContent("https://content.dropboxapi.com/2/files/get_thumbnail", false);
                    break;
                case 2: 
                    DownloadContent("https://content.dropboxapi.com/2/files/get_preview", false);
                    break;
            }
        }
    }

    /// <summary>
    /// Fills the account object from two calls: the current-account request, then the space-usage
    /// request.
    /// </summary>
    public void RefreshAccountInfo() {
        try {
            // While qye is set, SendContentRequest skips cb() in its finally block, so state from
            // the first call survives into the second.
            qye = true;
            cb();
            accountInfo.U();
            // Both calls send an empty body, so the content type is left out. The flag is set
            // again before the second call because the per-request flags are cleared after each
            // request.
            omitContentType = true;
            js("https://api.dropboxapi.com/2/users/get_current_account", 2 /* HC_POST */, "");
            ParseAccount(accountInfo);
            omitContentType = true;
            js("https://api.dropboxapi.com/2/users/get_space_usage", 2 /* HC_POST */, "");
            ParseSpaceUsage(accountInfo);
        } finally { qye = false; }
    }

    /// <summary>
    /// Fetches only the latest cursor for the folder and lists no entries. The cursor becomes the
    /// change marker, ready for WaitForChanges.
    /// </summary>
    public void ListFolder(string ad) {
        TextBuffer2 af = new TextBuffer2();
        ValidateResource("FolderResource", ad, true, true, true, false, true, af);

        TextBuffer2 ai = new TextBuffer2();
        // The URL is built as list_folder plus "/get_latest_cursor"; the body has the same fields
        // as a first-page listing.
        ai.W("https://api.dropboxapi.com/2/files/list_folder");
        ai.U("/get_latest_cursor");
        base.W();
        rqz.Ta();
        this.I("path", af.A());
        A("recursive", recurseSubfolders);
        A("include_deleted", includeDeleted);
        A("include_mounted_folders", includeMounted);
        if (maxResults > 0) { T("limit", maxResults); }
        rqz.TI();
        js(ai.A(), 2 /* HC_POST */, rqz.T());
        // A response without a cursor sets the marker to "", and a non-empty cursor clears any
        // pending folder cursor.
        SetChangeMarker(U("/json/cursor") ? base.x() : "");
    }

    /// <summary>
    /// Replaces the entry list with exactly one freshly loaded entry and raises one ResourceList
    /// event for it.
    /// </summary>
    public void GetMetadata(string ad) {
        TextBuffer2 af = new TextBuffer2();
        ValidateResource("Resource", ad, true, true, true, true, false, af);
        ResourceMetadata ai = new ResourceMetadata();
        LoadMetadata(af.A(), ai);
        resourceEntries.Clear();
        resourceEntries.Add((object) ai);
        FireResourceList(ai.p(), ai.M(), ai.z(), ai.cF(), ai.A(), ai.cJ(), ai.J(), ai.cs(), ai.I(), ai.D());
    }

    /// <summary>
    /// Lists one page: it continues from FolderCursor, or from ChangeMarker when no cursor is set,
    /// and starts fresh otherwise.
    /// </summary>
    public void ListFolderPage(string ad) {
        TextBuffer2 af = new TextBuffer2();
        ValidateResource("FolderResource", ad, true, true, true, false, true, af);
        ListEntries(0, af.A(), "");
    }

    /// <summary>
    /// Continues only from ListFolderCursor; the folder argument is still validated and is used
    /// only when that cursor is empty.
    /// </summary>
    public void ContinueListFolder(string ad) {
        TextBuffer2 af = new TextBuffer2();
        ValidateResource("FolderResource", ad, true, true, true, false, true, af);
        ListEntries(1, af.A(), "");
    }

    /// <summary>
    /// Lists a file's revisions; the path or id form can decide the mode when ListRevisionsMode is
    /// 0.
    /// </summary>
    public void ListRevisions(string ad) {
        TextBuffer2 af = new TextBuffer2();
        ValidateResource("FileResource", ad, true, true, true, false, false, af);
        ListEntries(2, af.A(), "");
    }

    /// <summary>
    /// Lists shared links. A stored cursor wins over the path; with neither, no body is sent and
    /// the content type is omitted.
    /// </summary>
    public void ListSharedLinks(string ad) {
        TextBuffer2 af = new TextBuffer2();
        ValidateResource("Resource", ad, true, true, true, false, true, af);
        base.W();
        // When a cursor is in use, the path argument is validated but not sent.
        if (sharedLinkCursor.g() > 0) {
            rqz.Ta();
            this.I("cursor", sharedLinkCursor.A());
            rqz.TI();
        } else if (af.g() > 0) {
            rqz.Ta();
            this.I("path", af.A());
            rqz.TI();
        } else { omitContentType = true; }

        js("https://api.dropboxapi.com/2/sharing/list_shared_links", 2 /* HC_POST */, rqz.T());
        // The old links are kept only when qxs holds and this call continued from a cursor; the
        // check runs before the cursor is replaced below.
        if (!qxs || sharedLinkCursor.g() == 0) { sharedLinks.Clear(); }
        ParseSharedLinks();
        // The cursor is kept only while has_more is true, so the last page leaves it empty and the
        // next call starts over.
        SetSharedLinkCursor(U("/json/has_more") && z() && U("/json/cursor") ? base.x() : "");
    }

    /// <summary>
    /// Same validation as CopyResource; the move sends allow_ownership_transfer instead of
    /// allow_shared_folder and returns nothing.
    /// </summary>
    public void MoveResource(string ad, string af) {
        TextBuffer2 ai = new TextBuffer2();
        TextBuffer2 al = new TextBuffer2();
        ValidateResource("FromResource", ad, true, false, true, false, false, ai);
        ValidateResource("ToResourcePath", af, true, true, renameIfExists, false, false, al);
        CopyOrMove(ai.A(), al.A(), false);
    }

    /// <summary>
    /// Restores a file to a revision given in "rev:" form and returns the restored item's id.
    /// </summary>
    public string RestoreRevision(string ad, string af) {
        TextBuffer2 ai = new TextBuffer2();
        TextBuffer2 al = new TextBuffer2();
        // Only the "rev:" form is accepted for the revision; plain paths and ids are rejected.
        ValidateResource("Revision", ad, false, false, false, true, false, ai);
        ValidateResource("ToResourcePath", af, true, false, false, false, false, al);
        // The revision text passes through x(4) before it goes into the rev field; ParseMetadata
        // adds the four-character "rev:" prefix when reading revisions.
        ai.x(4);
        base.W();
        rqz.Ta();
        this.I("rev", ai.A());
        this.I("path", al.A());
        rqz.TI();
        js("https://api.dropboxapi.com/2/files/restore", 2 /* HC_POST */, rqz.T());
        base.H("/json/id");
        return base.x();
    }

    /// <summary>
    /// Revokes a link by URL after cN checks that the value is present.
    /// </summary>
    public void RevokeSharedLink(string ad) {
        cN(ad, "Invalid value provided for SharedLink.");
        base.W();
        rqz.Ta();
        this.I("url", ad);
        rqz.TI();
        J("https://api.dropboxapi.com/2/sharing/revoke_shared_link", 2 /* HC_POST */, rqz.T(), false);
    }

    /// <summary>
    /// Searches with the query in af under the folder in ad, or continues from SearchCursor when
    /// one is stored, in which case the query is not sent.
    /// </summary>
    public void SearchFiles(string ad, string af) {
        TextBuffer2 ai = new TextBuffer2();
        ValidateResource("FolderResource", ad, true, true, true, false, true, ai);
        ListEntries(3, ai.A(), af);
    }

    /// <summary>
    /// Sends a raw request to any path under the API v2 root, such as "files/get_metadata" or
    /// "/files/get_metadata".
    /// </summary>
    public void SendApiRequest(string ad, string af, string ai) {
        // c() maps the method name to a code, with 2 as the fallback; only 1 (GET) and 2 (POST)
        // pass.
        int al = c(ad, 2 /* HC_POST */);
        if (al != 1 && !(al == 2)) throw new ApiException2(200 + 2, "HttpMethod must be GET or POST.");
        if (((StringHelper) this).W(af) == 0) throw new ApiException2(200 + 2, "RequestPath must not be empty.");

        TextBuffer2 at = new TextBuffer2();
        at.W("https://api.dropboxapi.com/2");
        // A missing leading slash is added, so "a/b" and "/a/b" give the same URL.
        if (!(af[0] == '/')) { at.n('/'); }
        at.U(af);
        // An empty body means the content type header is dropped for this request.
        if (((StringHelper) this).W(ai) == 0) omitContentType = true;
        jP(false, -1L, false);
        J(at.A(), al, ai, false);
        p(uploadContent, false);
        if (H()) {
            TextBuffer2 by = new TextBuffer2();
            DC(by);
            aX(by);
        }
    }

    /// <summary>
    /// Uploads UploadContent to a path and returns the new file's id.
    /// </summary>
    public string UploadFile(string ad) {
        TextBuffer2 af = new TextBuffer2();
        // The write mode is "update" when IfRevision is set; otherwise it is "overwrite" when
        // ReplaceFlag.B holds and RenameIfExists is off, and "add" in every other case.
        if (this.ifRevision.g() > 0) {
            af.W("update");
        } else if (!renameIfExists && ((ReplaceFlag) this).B) {
            af.W("overwrite");
        } else { af.W("add"); }

        TextBuffer2 ai = new TextBuffer2();
        // The bare-id form is allowed depending on the mode test; with "add" an id cannot name the
        // new file.
        ValidateResource("NewFileResource", ad, true, true, !af.F("add"), false, false, ai);
        this.Upload(ai.A(), af.A());
        base.H("/json/id");
        return base.x();
    }

    /// <summary>
    /// Long-polls for changes after the change marker and returns true when the server reports
    /// changes; no entries are fetched.
    /// </summary>
    public bool WaitForChanges(int ad) {
        // The accepted timeout range is 30 to 480 seconds inclusive.
        if (ad < 30 || ad > 480)
            throw new ApiException2(200 + 2, "Timeout must be a value in the range 30-480 (inclusive).");
        // The marker comes from ListFolder or from a mode-0 listing that has no more pages.
        if (this.changeMarker.g() == 0) throw new ApiException2(200 + 2, "NextChangeMarker must be populated before calling this method.");
        base.W();
        rqz.Ta();
        this.I("cursor", this.changeMarker.A());
        T("timeout", ad);
        rqz.TI();
        bool af = false;
        // The value read here is handed back to RC in finally, so the longer wait lasts for this
        // call only.
        int ai = ((hbw) this).B();
        try {
            // Ninety is added to the requested timeout, so 30 becomes 120, giving the server time
            // to answer before its own wait runs out.
            RC(ad + 90);
            // The long-poll request is sent without the Authorization header; the token is put
            // back in SendContentRequest.
            omitAuthorization = true;
            js("https://notify.dropboxapi.com/2/files/list_folder/longpoll", 2 /* HC_POST */, rqz.T());
            if (U("/json/changes") && z()) { af = true; }
        } finally { RC(ai); }

        return af;
    }

    /// <summary>
    /// Writes the upload's JSON argument into al. For a chunked upload (offset ai above zero and
    /// base.s) the file fields are nested inside a commit object, next to a cursor holding the
    /// session id and the offset.
    /// </summary>
    private void BuildUploadArgs(string ad, string af, long ai, TextBuffer2 al) {
        base.W();
        rqz.Ta();
        // A commit with no session id is rejected because the finish call needs the session id in
        // its cursor.
        if (ai > 0L && base.s) {
            if (uploadSessionId.g() == 0)
                throw new ApiException2(500 + 8, "UploadSessionId must be set before attempting to commit a resumable upload.");
            rqz.F("cursor");
            rqz.Ta();
            this.I("session_id", uploadSessionId.A());
            B("offset", ai);
            rqz.TI();
            rqz.F("commit");
            rqz.Ta();
        }

        this.I("path", ad);
        // For "update" the mode is written as an object carrying the expected revision; other
        // modes go in as a plain string.
        if (x(af, "update") == 0) {
            rqz.F("mode");
            rqz.Ta();
            this.I(".tag", af);
            this.I("update", this.ifRevision.A());
            rqz.TI();
        } else { this.I("mode", af); }

        A("autorename", renameIfExists);
        // ClientModifiedTime is converted from DateFormat to the ISO form; with either format
        // empty, the text is sent as given.
        q("client_modified", ConvertDate(clientModifiedTime.A(), dateFormat.A(), "yyyy-MM-ddTHH:mm:ssZ"), 2);
        A("mute", muteFileUploads);
        rqz.TI();
        // Closes the extra commit object opened above, so the braces match in both cases.
        if (ai > 0L && base.s) { rqz.TI(); }
        al.W(rqz.T());
    }

    /// <summary>
    /// Normalizes and checks a resource argument into bi, or throws error 604 naming the parameter.
    /// ai allows paths, al id-based paths, at bare ids, au "rev:" values, and av an empty value.
    /// Example: "docs/" loses its trailing slash, gets a leading one, and becomes "/docs".
    /// </summary>
    private void ValidateResource(string ad, string af, bool ai, bool al, bool at, bool au, bool av, TextBuffer2 bi) {
        TextBuffer2 bu = new TextBuffer2();
        bu.W(af);
        // Only one trailing slash is removed, so "/" becomes empty and is accepted only when av
        // allows it.
        if (bu.g() > 0 && bu.tj(bu.g() - 1) == '/') { bu.W(0, bu.g() - 1); }
        // Special forms are passed through without a slash being added; "id:abc" with at set stays
        // "id:abc".
        if ((av && bu.g() == 0) || (al && IsIdPath(bu.A())) || (at && this.IsId(bu.A())) || (au && this.IsRevision(bu.A()))) {
            bi.W(bu.A());
        } else {
            // A path without a leading slash gets one; if IsValidPath still rejects it, bi is
            // cleared and the error below is thrown.
            if (ai && bu.g() > 0) {
                if (bu.tj(0) != '/') { bi.W("/"); }
                bi.U(bu.A());
                if (this.IsValidPath(bi.A())) return;
                bi.E();
            }

            // The message shows the caller's original value, not the trimmed one.
            bu.y("Invalid value \"%s\" provided for the '%s' parameter.", new object[] { af, ad });
            throw new ApiException2(600 + 4, bu.A());
        }
    }

    /// <summary>
    /// Shared body for copy and move; ai chooses the copy endpoint and the flag that goes with it.
    /// </summary>
    private void CopyOrMove(string ad, string af, bool ai) {
        base.W();
        rqz.Ta();
        this.I("from_path", ad);
        this.I("to_path", af);
        A("autorename", renameIfExists);
        // The flag name and the value sent both depend on the operation: allow_shared_folder for
        // copy, allow_ownership_transfer for move.
        A(ai ? "allow_shared_folder" : "allow_ownership_transfer", ai ? allowCopySharedFolders : allowOwnershipTransfers);
        rqz.TI();
        js(ai ? "https://api.dropboxapi.com/2/files/copy_v2" : "https://api.dropboxapi.com/2/files/move_v2", 2 /* HC_POST */, rqz.T());
    }

    /// <summary>
    /// Runs a content download; af is passed to DH and DN and, at the end, to p() along with
    /// uploadContent.
    /// </summary>
    private void DownloadContent(string ad, bool af) {
        TextBuffer2 ai = new TextBuffer2();
        TextBuffer2 al = new TextBuffer2();
        try {
            DH(af);
            // A resume offset in qxz adds a Range header from that byte to the end; 1000 gives
            // "Range: bytes=1000-".
            if (qxz > 0L) {
                ai.W(xR());
                al.W(xR());
                if (ai.g() > 0 && !ai.tU("\r\n")) { ai.U("\r\n"); }
                ai.U("Range: bytes=");
                ai.E(qxz);
                ai.U("-\r\n");
                yE(ai.A());
            }

            // Download endpoints take their argument in a header, so the body is empty and no
            // content type is sent.
            omitContentType = true;
            DN(af);
            J(ad, 2 /* HC_POST */, "", false);
        } finally {
            // Headers are put back to their value from before the Range header was added, even
            // when the request fails.
            yE(al.A());
            cV();
        }

        // Runs after the finally block, so it is skipped when the request throws.
        p(uploadContent, af);
    }

    /// <summary>
    /// Looks up the entry list from the last listing by three of each entry's identifiers; returns
    /// null for an empty key or when nothing matches.
    /// </summary>
    private ResourceMetadata FindCachedEntry(string ad) {
        if (((StringHelper) this).W(ad) == 0) return null;
        for (int ai = 0; ai < resourceEntries.Count; ai++) {
            ResourceMetadata al = (ResourceMetadata) resourceEntries[ai];
            // The first match wins, so duplicate entries never get past the earliest one.
            if (x(ad, al.p()) == 0 || O(ad, al.z()) == 0 || x(ad, al.cs()) == 0) { return al; }
        }

        return null;
    }

    /// <summary>
    /// Copies a cached entry into af, or loads the metadata from the server when there is none.
    /// </summary>
    private void ResolveMetadata(string ad, ResourceMetadata af) {
        ResourceMetadata ai = FindCachedEntry(ad);
        if (ai != null) {
            af.Ya(ai);
        } else { LoadMetadata(ad, af); }
    }

    /// <summary>
    /// Reformats a date string from format af to format ai; if any of the three is empty, the input
    /// is returned unchanged.
    /// </summary>
    private string ConvertDate(string ad, string af, string ai) {
        // This lets DateFormat stay empty to pass dates through as the server or caller gives
        // them.
        if (((StringHelper) this).W(ad) == 0 || ((StringHelper) this).W(af) == 0 || ((StringHelper) this).W(ai) == 0) return ad;
        DateFormatter al = new DateFormatter(ad, af);
        return al.T(ai);
    }

    /// <summary>
    /// basic gives 0, pro 1, and any other account type 2.
    /// </summary>
    private int ParseAccountType(string ad) { if (x(ad, "basic") == 0) return 0; else if (x(ad, "pro") == 0) return 1; else return 2; }

    /// <summary>
    /// Maps resolved visibility tags to 0 to 3; unknown tags, shared_folder_only among them, give
    /// 4.
    /// </summary>
    private int ParseVisibility(string ad) { if (x(ad, "public") == 0) return 0; else if (x(ad, "team_only") == 0) return 1; else if (x(ad, "password") == 0) return 2; else if (x(ad, "team_and_password") == 0) return 3; else return 4; }

    /// <summary>
    /// Reverse of ParseVisibility, except that 4 writes shared_folder_only and unknown values write
    /// public.
    /// </summary>
    private void WriteVisibility(int ad, TextBuffer2 af) { switch (ad) { case 1: af.W("team_only");break; case 2: af.W("password");break; case 3: af.W("team_and_password");break; case 4: af.W("shared_folder_only");break; default: af.W("public");break; } }

    /// <summary>
    /// Only 1 and 2 are valid here; ListEntries resolves 0 to one of them before calling.
    /// </summary>
    private void WriteRevisionsMode(int ad, TextBuffer2 af) {
        if (ad == 1) { af.W("path"); }
        else if (ad == 2) { af.W("id"); }
        else throw new ApiException2(500 + 8, "Invalid list revisions mode.");

    }

    /// <summary>
    /// Anything other than 1 is written as "active".
    /// </summary>
    private void WriteSearchMode(int ad, TextBuffer2 af) { if (ad == 1) af.W("deleted"); else af.W("active"); }

    /// <summary>
    /// Fetches one item's metadata, honoring IncludeDeleted, and parses the response root into af.
    /// </summary>
    protected internal void LoadMetadata(string ad, ResourceMetadata af) {
        base.W();
        rqz.Ta();
        this.I("path", ad);
        A("include_deleted", includeDeleted);
        rqz.TI();
        js("https://api.dropboxapi.com/2/files/get_metadata", 2 /* HC_POST */, rqz.T());
        ParseMetadata("/json", af);
    }

    /// <summary>
    /// 1 is png; any other value is jpeg.
    /// </summary>
    private void WriteThumbnailFormat(int ad, TextBuffer2 af) { if (ad == 1) af.W("png"); else af.W("jpeg"); }

    /// <summary>
    /// 1 is bestfit, 2 fitone_bestfit, and anything else strict.
    /// </summary>
    private void WriteThumbnailMode(int ad, TextBuffer2 af) { switch (ad) { case 1: af.W("bestfit");break; case 2: af.W("fitone_bestfit");break; default: af.W("strict");break; } }

    /// <summary>
    /// Sizes 0 and 2 to 8 have their own names; 1 and any value not listed fall back to w64h64.
    /// </summary>
    private void WriteThumbnailSize(int ad, TextBuffer2 af) { switch (ad) { case 0: af.W("w32h32");break; case 2: af.W("w128h128");break; case 3: af.W("w256h256");break; case 4: af.W("w480h320");break; case 5: af.W("w640h480");break; case 6: af.W("w960h640");break; case 7: af.W("w1024h768");break; case 8: af.W("w2048h1536");break; default: af.W("w64h64");break; } }

    /// <summary>
    /// An empty path is valid (the root); a one-character path is not; longer ones must pass the
    /// "/" check on their first character and must not contain "id:".
    /// </summary>
    private bool IsValidPath(string ad) { int af = ((StringHelper) this).W(ad); return af == 0 || af > 1 && this.n("/", ad, 1) == 0 && !(ad.Contains("id:")); }

    /// <summary>
    /// Needs more than six characters, the "id:" check, and a slash at index 4 or later: "id:ab/x"
    /// passes, while "id:a/x" is too short.
    /// </summary>
    private bool IsIdPath(string ad) { return ((StringHelper) this).W(ad) > 6 && this.n("id:", ad, 3) == 0 && !(ad.IndexOf('/', 4) < 4); }

    /// <summary>
    /// A bare id has more than three characters and no slash at all.
    /// </summary>
    private bool IsId(string ad) { return ((StringHelper) this).W(ad) > 3 && this.n("id:", ad, 3) == 0 && ad.IndexOf('/') == -1; }

    /// <summary>
    /// At least one character must follow the four-character "rev:" marker.
    /// </summary>
    private bool IsRevision(string ad) { return ((StringHelper) this).W(ad) > 4 && this.n("rev:", ad, 4) == 0; }

    /// <summary>
    /// Shared listing engine. Mode 0 is a folder page, 1 continues from ListFolderCursor, 2 lists
    /// revisions, and 3 searches with query ai. It builds the body, posts it, merges or replaces
    /// resourceEntries, and stores whichever cursor applies to the mode.
    /// </summary>
    private void ListEntries(int ad, string af, string ai) {
        TextBuffer2 al = new TextBuffer2();
        TextBuffer2 at = new TextBuffer2();
        bool au = false;
        base.W();
        rqz.Ta();
        switch (ad) {
            case 0:
            case 1: {
                TextBuffer2 bu = new TextBuffer2();
                if (ad == 1) {
                    // au records whether this call continues from a stored cursor; it decides
                    // below whether old entries are kept.
                    au = listFolderCursor.g() > 0;
                    bu.tk(listFolderCursor);
                } else {
                    // In mode 0, a change marker with no folder cursor is still used for
                    // continuing, but au stays false, so the entry list starts fresh.
                    au = folderCursor.g() > 0;
                    // bu receives the cursor chosen here, folderCursor or else changeMarker; an
                    // empty bu means a first-page request.
                    bu.tk(au ? folderCursor : changeMarker);
                }

                al.W("https://api.dropboxapi.com/2/files/list_folder");
                // With a cursor, only that cursor is sent to the continue endpoint; the path and
                // options apply only to a first page.
                if (bu.g() > 0) {
                    al.U("/continue");
                    this.I("cursor", bu.A());
                } else {
                    this.I("path", af);
                    A("recursive", recurseSubfolders);
                    A("include_deleted", includeDeleted);
                    A("include_mounted_folders", includeMounted);
                    if (maxResults > 0) { T("limit", maxResults); }
                }

                break;
            }
            case 2: {
                // Mode 0 resolves to "id" for a bare id and "path" otherwise, so "id:abc" lists by
                // id.
                int cv = listRevisionsMode != 0 ? listRevisionsMode : (this.IsId(af) ? 2 : 1);
                al.W("https://api.dropboxapi.com/2/files/list_revisions");
                WriteRevisionsMode(cv, at);
                this.I("path", af);
                this.I("mode", at.A());
                if (maxRevisionResults > 0) { T("limit", maxRevisionResults); }
                break;
            }
            case 3: {
                // A stored search cursor continues the earlier search, and the new query and
                // options are ignored.
                if (searchCursor.g() > 0) {
                    au = true;
                    al.W("https://api.dropboxapi.com/2/files/search/continue_v2");
                    this.I("cursor", searchCursor.A());
                } else {
                    StringList dd = new StringList();
                    al.W("https://api.dropboxapi.com/2/files/search_v2");
                    this.I("query", ai);
                    rqz.F("options");
                    rqz.Ta();
                    q("path", af, 2);
                    WriteSearchMode(searchMode, at);
                    this.I("file_status", at.A());
                    A("filename_only", filenameOnly);
                    // Category and extension lists are comma-separated strings split into dd; dd
                    // is reused for the second list.
                    this.jV(fileCategories.A(), ",", dd);
                    B("file_categories", dd, 2);
                    this.jV(fileExtensions.A(), ",", dd);
                    B("file_extensions", dd, 2);
                    if (maxSearchResults > 0) { T("max_results", maxSearchResults); }
                    rqz.TI();
                }
                break;
            }
        }

        rqz.TI();
        js(al.A(), 2 /* HC_POST */, rqz.T());
        // Old entries survive only when qxs holds, the mode is the same as the previous call's,
        // and a cursor was used. For example, a ContinueListFolder after a ListFolderPage starts
        // fresh.
        if (!qxs || lastListMode != ad || !au) { resourceEntries.Clear(); }
        ParseResourceEntries();
        // Revision listings keep no cursor.
        if (!(ad == 2)) {
            bool di = U("/json/has_more") && z();
            switch (ad) {
                // While has_more is true the cursor goes to FolderCursor; on the last page it
                // becomes the change marker instead. The setters clear the other value.
                case 0: SetFolderCursor(di && U("/json/cursor") ? base.x() : "");
                    SetChangeMarker(!di && U("/json/cursor") ? base.x() : "");
                    break;
                case 1: SetListFolderCursor(di && U("/json/cursor") ? base.x() : "");
                    break;
                case 3: this.SetSearchCursor(di && U("/json/cursor") ? base.x() : "");
                    break;
            }
        }

        // Recorded after parsing, so a request that throws leaves the previous mode in place.
        lastListMode = ad;
    }

    /// <summary>
    /// Copies each account field that the response contains; missing fields keep whatever value the
    /// object already had, which RefreshAccountInfo clears first.
    /// </summary>
    private void ParseAccount(AccountInfo2 ad) {
        if (U("/json/country")) { ad.k(base.x()); }
        if (U("/json/name/display_name")) { ad.B(base.x()); }
        if (U("/json/email")) { ad.v(base.x()); }
        if (U("/json/name/given_name")) { ad.S(base.x()); }
        if (U("/json/root_info/home_path")) { ad.x(base.x()); }
        if (U("/json/root_info/home_namespace_id")) { ad.D(base.x()); }
        if (U("/json/account_id")) { ad.n(base.x()); }
        if (U("/json/name/surname")) { ad.H(base.x()); }
        if (U("/json/root_info/root_namespace_id")) { ad.y(base.x()); }
        if (U("/json/team/id")) { ad.M(base.x()); }
        if (U("/json/team_member_id")) { ad.r(base.x()); }
        if (U("/json/team/name")) { ad.E(base.x()); }
        if (U("/json/account_type/.tag")) { ad.BB(ParseAccountType(base.x())); }
    }

    /// <summary>
    /// Reads the space-usage reply. Individual accounts store one allocation; team allocations
    /// store the team totals and the user's share.
    /// </summary>
    private void ParseSpaceUsage(AccountInfo2 ad) {
        if (U("/json/used")) { ad.Bw(rr()); }
        base.H("/json/allocation/.tag");
        // base.H("/json/allocation/.tag") runs first and loads the tag that this test compares
        // with "individual".
        if (x("individual", base.x()) == 0) {
            if (U("/json/allocation/allocated")) { ad.Bk(rr()); }
        } else {
            if (U("/json/allocation/allocated")) { ad.g(rr()); }
            if (U("/json/allocation/used")) { ad.z(rr()); }
            if (U("/json/allocation/user_within_team_space_allocated")) { ad.Bk(rr()); }
            // When the user's share reads as zero, the value from x() is stored in its place.
            if (ad.c() == 0L) { ad.Bk(ad.x()); }
        }
    }

    /// <summary>
    /// Turns each item of the response into a ResourceMetadata, appends it and raises ResourceList.
    /// Search replies keep items under "matches" and list replies under "entries".
    /// </summary>
    private void ParseResourceEntries() {
        TextBuffer2 ad = new TextBuffer2();
        // A top-level is_deleted flag marks every parsed entry as deleted.
        bool af = U("/json/is_deleted") && z();
        // When there is no matches key, base.H loads the entries key, and base.n() then gives the
        // item count.
        bool ai = U("/json/matches");
        if (!ai) { base.H("/json/entries"); }
        int al = base.n();
        for (int au = 1; au <= al; au++) {
            ResourceMetadata av = new ResourceMetadata();
            // The index starts at 1 in the JSON path; a search match nests its metadata two levels
            // down.
            ad.y(ai ? "/json/matches/[%d]/metadata/metadata" : "/json/entries/[%d]", new object[] { au });
            ParseMetadata(ad.A(), av);
            // Applied after ParseMetadata so the reply-level flag wins over each entry's own tag.
            if (af) { av.aV(true); }
            resourceEntries.Add((object) av);
            FireResourceList(av.p(), av.M(), av.z(), av.cF(), av.A(), av.cJ(), av.J(), av.cs(), av.I(), av.D());
        }
    }

    /// <summary>
    /// Fills af from the object at JSON path ad. For a deleted item only the tag, name and path are
    /// read.
    /// </summary>
    private void ParseMetadata(string ad, ResourceMetadata af) {
        TextBuffer2 ai = new TextBuffer2();
        // An item with no .tag is treated as a file.
        bool al = true;
        // "deleted" marks the item as deleted, and only a "folder" tag makes it a folder.
        if (base.v(ad, "/.tag")) {
            ai.W(base.x());
            af.aV(ai.F("deleted"));
            al = !ai.F("folder");
        }

        af.YC(al ? 0 : 1);
        if (base.v(ad, "/name")) { af.Yj(base.x()); }
        if (base.v(ad, "/path_lower")) { af.Yi(base.x()); }
        // Returns early for deleted entries, so their id, sharing and file fields stay unset.
        if (af.D()) return;
        if (base.v(ad, "/id")) { af.Yo(base.x()); }
        af.aK(0);
        // The access level is 0 by default, 1 read-only, 2 traverse-only and 3 no-access; the last
        // two are read only for folders, and the first true flag wins.
        if (base.v(ad, "/sharing_info")) {
            // Only folders can have traverse_only, no_access or a shared_folder_id recorded.
            if (!al && base.v(ad, "/sharing_info/traverse_only") && z()) {
                af.aK(2);
            } else if (!al && base.v(ad, "/sharing_info/no_access") && z()) {
                af.aK(3);
            } else if (base.v(ad, "/sharing_info/read_only") && z()) {
                af.aK(1);
            }

            if (!al && base.v(ad, "/sharing_info/shared_folder_id")) { af.YR(base.x()); }
            if (base.v(ad, "/sharing_info/parent_shared_folder_id")) { af.Yd(base.x()); }
        }

        if (al) {
            if (base.v(ad, "/client_modified")) { af.aw(ConvertDate(base.x(), "yyyy-MM-ddTHH:mm:ssZ", dateFormat.A())); }
            if (base.v(ad, "/export_info/export_as")) { af.aQ(base.x()); }
            if (base.v(ad, "/content_hash")) { af.aZ(base.x()); }
            if (base.v(ad, "/server_modified")) { af.Yh(ConvertDate(base.x(), "yyyy-MM-ddTHH:mm:ssZ", dateFormat.A())); }
            // The revision is stored with the "rev:" prefix so it can be passed back to IfRevision
            // or RestoreRevision; an empty rev makes just "rev:" (length 4) and is not stored.
            if (base.v(ad, "/rev")) {
                ai.W("rev:");
                ai.U(base.x());
                if (ai.g() > 4) { af.Ye(ai.A()); }
            }

            if (base.v(ad, "/size")) { af.YG(rr()); }
        }
    }

    /// <summary>
    /// Appends every link in the reply to sharedLinks and raises SharedLinkList for each one; the
    /// index starts at 1.
    /// </summary>
    private void ParseSharedLinks() {
        TextBuffer2 ad = new TextBuffer2();
        base.H("/json/links");
        // The count is taken once after /json/links is loaded.
        for (int af = base.n(), ai = 1; ai <= af; ai++) {
            SharedLinkInfo al = new SharedLinkInfo();
            ad.y("/json/links/[%d]", new object[] { ai });
            ParseSharedLink(ad.A(), al);
            sharedLinks.Add((object) al);
            FireSharedLinkList(al.g(), al.S(), al.T(), al.y(), al.r(), al.D(), al.p());
        }
    }

    /// <summary>
    /// Fills af from the link object at path ad; only the .tag field is required.
    /// </summary>
    private void ParseSharedLink(string ad, SharedLinkInfo af) {
        // Without a .tag the link cannot be classified, so the whole listing stops with error 600.
        if (!base.v(ad, "/.tag")) throw new ApiException2(600, "Cannot parse shared link.");
        // "file" gives 0, and any other tag, folder links included, gives 1.
        af.x(x("file", base.x()) == 0 ? 0 : 1);
        if (base.v(ad, "/link_permissions/can_revoke")) { af.k(z()); }
        if (base.v(ad, "/expires")) { af.B(base.x()); }
        if (base.v(ad, "/id")) { af.v(base.x()); }
        if (base.v(ad, "/name")) { af.S(base.x()); }
        if (base.v(ad, "/path_lower")) { af.D(base.x()); }
        if (base.v(ad, "/url")) { af.n(base.x()); }
        // The effective visibility goes through ParseVisibility, so unknown tags give 4.
        if (base.v(ad, "/link_permissions/resolved_visibility/.tag")) { af.H(ParseVisibility(base.x())); }
    }

    /// <summary>
    /// Rewrites an id-based path in place into a plain path by looking up the id part on the
    /// server. Example: "id:abc/new", where id:abc is "/docs", becomes "/docs/new".
    /// </summary>
    private void ResolveIdPath(TextBuffer2 ad) {
        // Ordinary paths and bare ids are left unchanged, with no server call.
        if (!IsIdPath(ad.A())) return;
        TextBuffer2 af = new TextBuffer2();
        ResourceMetadata ai = new ResourceMetadata();
        af.W(ad.A());
        // af keeps only the text before the first slash, the bare id that gets looked up.
        af.W(0, af.th('/'));
        LoadMetadata(af.A(), ai);
        // Replaces that id in ad with the path z() from the loaded metadata.
        ad.n(af.A(), ai.z());
    }

    /// <summary>
    /// Uploads uploadContent to path ad in mode af. It sends the whole content in one request, or,
    /// when there is content and base.s holds, finishes a chunked upload session. Content type,
    /// headers and other request state are saved first and restored in finally.
    /// </summary>
    private void Upload(string ad, string af) {
        // Resuming (qxz above zero) needs the session id the chunks were sent under.
        if (base.s && qxz > 0L && uploadSessionId.g() == 0)
            throw new ApiException2(600 + 9, "UploadSessionId must be set before attempting to resume an upload.");
        // When there is content or qyc and ce() holds, the content goes through the location Dt
        // gives. The size is read again from there, and that location is released in finally.
        cp();
        TextBuffer2 ai = new TextBuffer2();
        bool al = false;
        long at = Di(uploadContent);
        if ((at > 0L || qyc != null) && ce()) {
            Dt(ai);
            A(ai.A(), true, uploadContent, qyc);
            al = true;
            at = DF(ai.A());
        }

        TextBuffer2 au = new TextBuffer2();
        TextBuffer2 av = new TextBuffer2();
        // The current xc() value is saved so ya() can put it back; the chunked branch sets it to 0
        // for the transfer.
        int bi = xc();
        try {
            au.W(mJ());
            av.W(xR());
            cb();
            yj("application/octet-stream");
            // Keeps SendContentRequest from running cb() after the inner requests, until the
            // finally block here clears it.
            qye = true;
            TextBuffer2 by = new TextBuffer2();
            // Chunked path: jt sends the chunks through UploadChunk, then the finish call commits
            // at offset at, the total size.
            if (at > 0L && base.s) {
                ya(0);
                jt(at, uploadContent, ai.A());
                BuildUploadArgs(ad, af, at, by);
                cD("arg", by.A());
                js("https://content.dropboxapi.com/2/files/upload_session/finish", 2 /* HC_POST */, "");
                // The session is finished, so its id is cleared and a later upload starts a new
                // session.
                uploadSessionId.E();
            } else {
                // Single request: at is zero or base.s is false, so BuildUploadArgs writes no
                // cursor or commit wrapper.
                BuildUploadArgs(ad, af, at, by);
                cD("arg", by.A());
                UploadSimple(at, ai.A());
            }
        } finally {
            // The staged location is released only if this call created it.
            if (al) Dg(ai.A());
            yj(au.A());
            yE(av.A());
            ya(bi);
            qye = false;
            ResetRequestFlags();
        }

    }

    /// <summary>
    /// Sends the whole content to the upload endpoint; De(af) decides whether the bytes come from
    /// uploadContent in memory or travel by another route with an empty body.
    /// </summary>
    private void UploadSimple(long ad, string af) {
        try {
            Dj(ad);
            bool ai = De(af);
            if (ai) {
                SendContentRequest("https://content.dropboxapi.com/2/files/upload", 2 /* HC_POST */, uploadContent.B(), uploadContent.D(), true);
            } else {
                js("https://content.dropboxapi.com/2/files/upload", 2 /* HC_POST */, "");
            }
        } finally { cl(); }
    }

    /// <summary>
    /// Sends one chunk. The first chunk, with no session id yet, opens a session and stores its id;
    /// later chunks append at the current offset.
    /// </summary>
    protected internal override void UploadChunk(ByteBuffer3 ad, long af) {
        // ai is true for the first chunk; only then is the last argument true.
        bool ai = uploadSessionId.g() == 0;
        if (!ai) {
            TextBuffer2 at = new TextBuffer2();
            // The offset sent is qxz before this chunk is added. Two 1000-byte chunks, for
            // example, are appended at 0 and then at 1000.
            at.y("{\"cursor\":{\"session_id\":\"%s\",\"offset\":%lld}}", new object[] { uploadSessionId.A(), qxz });
            cD("arg", at.A());
        }

        SendContentRequest(ai ? "https://content.dropboxapi.com/2/files/upload_session/start" : "https://content.dropboxapi.com/2/files/upload_session/append_v2", 2 /* HC_POST */, ad.B(), ad.D(), ai);
        // A start reply without session_id cannot be continued, so the upload stops with error
        // 600.
        if (ai) {
            if (!U("/json/session_id")) throw new ApiException2(600, "Failed to create upload session.");
            uploadSessionId.W(base.x());
        }

        // The offset moves forward only after the request returns, so a failed chunk is not
        // counted.
        qxz += ad.D();
    }

    /// <summary>
    /// Builds the request URL in af from base URL ad. Extra parameters and any query already in ad
    /// are added to the shared query list qyd, and that list is then written back as
    /// "?a=1&amp;b=2".
    /// </summary>
    private void BuildUrl(string ad, TextBuffer2 af) {
        af.W(ad);
        af.n();
        // With skipQueryParameters set, the URL is used as given.
        if (skipQueryParameters) return;
        int ai;
        // Extra parameters are added before the query already in the URL, which follows them in
        // qyd.
        for (int at = 0; at < extraParameters.Count; at++) {
            HeaderPair au = (HeaderPair) extraParameters[at];
            cD(au.B(), au.n());
        }

        // Everything after the first '?' is split on '&' and removed from af, then written back
        // below from qyd.
        ai = af.th('?');
        if (ai > -1) {
            StringList bu = new StringList();
            jV(af.tA(ai + 1), "&", bu);
            af.W(0, ai);
            TextBuffer2 bv = new TextBuffer2();
            TextBuffer2 by = new TextBuffer2();
            for (int ci = 0; ci < bu.r(); ci++) {
                bv.W(bu.F(ci));
                int cv = bv.th('=');
                // "b" and "b=" give b with an empty value; "a=1" gives a = "1"; "=x" has nothing
                // before '=' and is skipped.
                if (cv < 0 || !(cv < bv.g() - 1)) {
                    by.E();
                    if (cv > 0) bv.W(0, cv);
                } else if (cv > 0) {
                    by.W(bv.tA(cv + 1));
                    bv.W(0, cv);
                } else continue;
                cD(bv.A(), by.A());
            }
        }

        // Each pair in qyd is written to af with '?' before the first and '&' before the rest.
        for (int de = 0; de < qyd.Count; de++) {
            HeaderPair df = (HeaderPair) qyd[de];
            af.n(de > 0 ? '&' : '?');
            af.tx(df.B());
            af.n('=');
            af.tx(df.n());
        }
    }

    /// <summary>
    /// Sends every request. It sets up the auth token and the Dropbox headers, builds the URL, and
    /// passes body ai (al bytes, or all of ai when al is negative) to M(). The finally block undoes
    /// the per-request changes to the token, content type and headers.
    /// </summary>
    protected internal override void SendContentRequest(string ad, int af, byte[] ai, int al, bool at) {
        // Callers pass -1 to send the whole array.
        if (al < 0) al = ai.Length;
        // When OAuth is in use, no token was set directly, and the request needs auth, the token
        // comes from the OAuth client, refreshed first when oauth.H() holds.
        if (oauth.g() && !omitAuthorization && accessToken.g() == 0) {
            if (oauth.H()) oauth.x(false);
            base.SetAccessToken(oauth.p());
        }

        TextBuffer2 au = new TextBuffer2();
        TextBuffer2 av = new TextBuffer2();
        TextBuffer2 bi = new TextBuffer2();
        TextBuffer2 bu = new TextBuffer2();
        TextBuffer2 bv = new TextBuffer2();
        try {
            // The token is set aside and blanked for this request only; the finally block puts it
            // back when it was non-empty.
            if (omitAuthorization) {
                bi.W(base.GetAccessToken());
                base.SetAccessToken("");
            }

            // The content type is saved and blanked, and restored in finally if it was non-empty.
            if (omitContentType) {
                bu.W(mJ());
                yj("");
            }

            av.W(xR());
            // A Path-Root header already present is left alone. Otherwise an explicit root wins,
            // then a namespace id, then the user's home namespace.
            if (addPathHeaders && !av.ty("Dropbox-API-Path-Root:")) {
                bv.W(xR());
                if (av.g() > 0 && !av.tU("\r\n")) { av.U("\r\n"); }
                // rootPath is checked before namespacePath, so when both are set only the root is
                // sent.
                if (rootPath.g() > 0) {
                    av.q("Dropbox-API-Path-Root: {\".tag\": \"root\", \"root\": \"%s\"}", new object[] { rootPath.A() });
                } else if (namespacePath.g() > 0) {
                    av.q("Dropbox-API-Path-Root: {\".tag\": \"namespace_id\", \"namespace_id\": \"%s\"}", new object[] { namespacePath.A() });
                } else {
                    av.U("Dropbox-API-Path-Root: {\".tag\": \"home\"}");
                }

                yE(av.A());
            }

            // Added only for a team-user call that does not already carry the Select-User header.
            if (selectTeamUser.g() > 0 && !av.ty("Dropbox-API-Select-User:")) {
                av.W(xR());
                if (av.g() > 0 && !av.tU("\r\n")) { av.U("\r\n"); }
                av.q("Dropbox-API-Select-User: %s", new object[] { selectTeamUser.A() });
                yE(av.A());
            }

            // The URL is built after the headers, because BuildUrl fills the query list that CZ
            // then uses.
            BuildUrl(ad, au);
            CZ(au.A());
            E(ai, 0, al);
            M(af, at);
        } finally {
            // The token is put back only if one was saved.
            if (bi.g() > 0) { base.SetAccessToken(bi.A()); }
            if (bu.g() > 0) { yj(bu.A()); }
            yE(bv.A());
            // cb() is skipped here while Upload or RefreshAccountInfo hold qye across several
            // requests.
            if (!qye) cb();
            ct();
            // Clears omitAuthorization, omitContentType and skipQueryParameters, so each call has
            // to set them again for its next request.
            ResetRequestFlags();
        }
    }

    /// <summary>
    /// Resets this class's three one-request flags and then lets the base class reset its own.
    /// </summary>
    protected internal override void ResetRequestFlags() { omitAuthorization = false; omitContentType = false; skipQueryParameters = false; base.ResetRequestFlags(); }

    /// <summary>
    /// Turns an error reply into an exception that carries the error tag and the user message or
    /// the error summary. Token errors get 603, all others 600, and a reply that cannot be parsed
    /// gives a fixed message.
    /// </summary>
    protected internal override void ThrowServerError(TextBuffer2 ad) {
        TextBuffer2 af = new TextBuffer2();
        k();
        try {
            j.D(ad.A());
            j.TT();
            // The error tag comes first in the message, so the token checks below match on it.
            j.r("/json/error/.tag");
            af.y("Server Error [%s]", new object[] { base.x() });
            // user_message is preferred; error_summary is used only when user_message is missing.
            if (U("/json/user_message")) {
                af.q(": %s", new object[] { base.x() });
            } else if (U("/json/error_summary")) {
                af.q(": %s", new object[] { base.x() });
                af.tr('.');
            }

            // An invalid_root error carries the correct root namespace id, and it is stored so
            // later Path-Root headers use it.
            if (U("/json/error/invalid_root/root_namespace_id")) {
                rootPath.W(base.x());
            }
        } catch (System.Exception) { af.W("Unable to parse the response error from the received data."); }

        // Token errors get their own code so callers can tell them apart and refresh or
        // re-authorize.
        if (af.ty("invalid_access_token") || af.ty("expired_access_token")) {
            throw new ApiException2(600 + 3, af.A());
        } else { throw new ApiException2(600, af.A()); }
    }

    /// <summary>
    /// The event is dropped when no listener was given to the constructor.
    /// </summary>
    public override void FireFragmentComplete(int ad, int af, bool[] ai) { if (events != null) { events.FireFragmentComplete(ad, af, ai); } }

    /// <summary>
    /// Raised once for each parsed entry, in list order, after the entry is added to
    /// resourceEntries.
    /// </summary>
    public void FireResourceList(string ad, string af, string ai, int al, string at, long au, int av, string bi, string bu, bool bv) { if (events != null) { events.FireResourceList(ad, af, ai, al, at, au, av, bi, bu, bv); } }

    public void FireSharedLinkList(string ad, string af, string ai, string al, int at, int au, string av) { if (events != null) { events.FireSharedLinkList(ad, af, ai, al, at, au, av); } }
}
}
