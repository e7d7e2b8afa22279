/*
 * Wraps the Box REST API at api.box.com and upload.box.com behind one client whose resource IDs
 * carry an "f:" (file) or "d:" (folder) prefix, which BuildResourceUrl turns into a files or
 * folders URL. Request bodies are assembled as JSON through rqz, sent with a method code, and the
 * replies are read back through paths such as "/json/id". Settings arrive through typed setters or
 * through GetRequestField, which falls back to the OAuth client and then the base class.
 * Per-request flags are raised just before a call and dropped by ClearRequestState, while headers
 * and content type are saved and restored in finally blocks. Listings accumulate in resources and
 * metadata and are reported to the owner through the IBoxEventListener callbacks. Uploads go
 * either as one multipart request or as a session of chunks that is committed with the list of
 * uploaded parts.
 */
using System;

namespace CloudStorage {
/// <summary>
/// Implements the listener interface itself so that the Fire* methods at the end can forward events
/// to an owner that also implements it.
/// </summary>
internal class BoxResourceClient : ApiClientBase, IBoxEventListener, IBoxRequestHandler, IBoxSessionEvents {
    /// <summary>
    /// Shared-link access level, 0 to 2, which FormatLinkAccess maps to "open", "company" or
    /// "collaborators" when SetSharedLink builds the body.
    /// </summary>
    private int createLinkAccess;
    private bool createLinkAllowDownloads;
    /// <summary>
    /// 0 downloads file content and 1 downloads a thumbnail, as chosen in DownloadContent.
    /// </summary>
    private int downloadType;
    private bool hashSimpleUploads;
    /// <summary>
    /// -1 means no "limit" parameter is sent; ListItems adds one only when the value is above zero.
    /// </summary>
    private int maxResults;
    /// <summary>
    /// Same convention as maxResults, but used only for search listings (mode 1), with 200 as the
    /// upper bound.
    /// </summary>
    private int maxSearchResults;
    /// <summary>
    /// 0 selects a "jpg" thumbnail and 1 a "png" one, as mapped by FormatThumbnailExtension.
    /// </summary>
    private int thumbnailFormat;
    /// <summary>
    /// An index from 0 to 6 that FormatThumbnailDimension maps to a pixel size between 32 and 320.
    /// </summary>
    private int thumbnailSize;
    private MultipartContent multipart;
    private OAuthClient2 oauth;
    /// <summary>
    /// When set, SendUploadRequest blanks the content type for one request and then puts back the
    /// saved value.
    /// </summary>
    private bool omitContentType;
    /// <summary>
    /// When set, BuildRequestUrl leaves out the user query parameters from queryParams; used for
    /// upload and session URLs that already carry their own addressing.
    /// </summary>
    private bool skipQueryParams;
    /// <summary>
    /// The ListItems mode of the previous listing; -1 after a reset, so the first listing never
    /// continues from a marker.
    /// </summary>
    private int lastListMode;
    /// <summary>
    /// While true, ClearRequestState does nothing, which lets FetchResource keep its request state
    /// across a retry.
    /// </summary>
    private bool holdRequestState;
    private UserInfo account = new UserInfo();
    /// <summary>
    /// MetadataOperation entries, filled by ListMetadata and consumed by SendMetadata, which picks
    /// entries by index.
    /// </summary>
    private ResultList metadata = new ResultList();
    private ResultList queryParams = new ResultList();
    /// <summary>
    /// ResourceItem entries from the last listing or info call; FindResource and LoadResource
    /// search this list by ID.
    /// </summary>
    private ResultList resources = new ResultList();
    /// <summary>
    /// Holds only a token given through SetAccessToken; SendUploadRequest pulls a token from the
    /// OAuth client only while this is empty.
    /// </summary>
    private TextBuffer2 accessToken = new TextBuffer2();
    private TextBuffer2 createLinkExpiration = new TextBuffer2();
    private TextBuffer2 createLinkPassword = new TextBuffer2();
    private TextBuffer2 defaultAccountFields = new TextBuffer2();
    private TextBuffer2 defaultResourceFields = new TextBuffer2();
    /// <summary>
    /// A comma-separated list of indexes into metadata that, when non-empty, sets the order of
    /// operations in a patch request.
    /// </summary>
    private TextBuffer2 metadataUpdateOrder = new TextBuffer2();
    private ByteBuffer3 uploadData = new ByteBuffer3();
    /// <summary>
    /// Paging marker for folder and trash listings: a "marker" value for mode 0 and an "offset"
    /// value for mode 2.
    /// </summary>
    private TextBuffer2 resourceMarker = new TextBuffer2();
    /// <summary>
    /// The upload session status URL taken from the session reply; the parts list, chunk uploads
    /// and the commit are all sent relative to it.
    /// </summary>
    private TextBuffer2 resumeUrl = new TextBuffer2();
    /// <summary>
    /// The Retry-After header from the last thumbnail download; a non-empty value makes
    /// DownloadContent throw 700.
    /// </summary>
    private TextBuffer2 retryAfter = new TextBuffer2();
    /// <summary>
    /// Offset for the next page of search results, advanced by ComputeNextOffset after each search.
    /// </summary>
    private TextBuffer2 searchMarker = new TextBuffer2();
    private TextBuffer2 clientCreatedTime = new TextBuffer2();
    private TextBuffer2 clientModifiedTime = new TextBuffer2();
    private TextBuffer2 uploadExpDate = new TextBuffer2();
    private TextBuffer2 versionId = new TextBuffer2();
    /// <summary>
    /// Offset for the next page of file versions, advanced by ComputeNextOffset after each version
    /// listing.
    /// </summary>
    private TextBuffer2 versionMarker = new TextBuffer2();
    /// <summary>
    /// Stays null unless the owner passed to the constructor implements IBoxEventListener; the
    /// Fire* methods skip forwarding when it is null.
    /// </summary>
    private IBoxEventListener listener = null;
    private TextBuffer2 uploadTempFile = new TextBuffer2();
    /// <summary>
    /// Sets up the multipart helper and the OAuth client with the Box authorize and token
    /// endpoints, then calls ResetState so that every field starts from the same defaults a later
    /// Reset would give.
    /// </summary>
    public BoxResourceClient(Object owner, Object config) : base(owner, config) {
        if (owner is IBoxEventListener) {
            this.listener=(IBoxEventListener)owner;
        }
        this.multipart=new MultipartContent(owner, config);
        // Passes this instance as the third argument, which makes it available to the OAuth client
        // for its callbacks.
        this.oauth=new OAuthClient2(null, config, this);
        this.oauth.F("https://app.box.com/api/oauth2/authorize", "https://api.box.com/oauth2/token", "");
        this.oauth.k().SetAccessTypeMode(3);
        this.ResetState();
    }
    /// <summary>
    /// Puts every setting, buffer and list back to its default; both the constructor and Reset call
    /// it.
    /// </summary>
    private void ResetState() {
        this.createLinkAccess=0;
        this.createLinkAllowDownloads=true;
        this.downloadType=0;
        // o holds the chunk size; -1 stands until ParseUploadSession stores the part_size of a
        // session.
        this.o=-1;
        this.hashSimpleUploads=false;
        this.omitContentType=false;
        this.skipQueryParams=false;
        this.lastListMode=-1;
        this.maxResults=-1;
        this.maxSearchResults=-1;
        this.holdRequestState=false;
        this.thumbnailFormat=0;
        this.thumbnailSize=0;
        this.yj("application/json");
        this.ya(1);
        this.account.ms();
        this.createLinkExpiration.E();
        this.createLinkPassword.E();
        // These are the fields requested by LoadCurrentUser, and ParseUserInfo reads each of them.
        this.defaultAccountFields.W("address,created_at,enterprise,id,login,max_upload_size,modified_at,my_tags,name,phone,role,space_amount,space_used,status,type");
        // This list is sent as "fields" by FetchResource, ListItems (except version listings) and
        // UpdateResourceInfo, so ParseResource can rely on these keys being present.
        this.defaultResourceFields.W("content_created_at,content_modified_at,created_at,created_by,description,etag,expires_at,file_version,id,item_status,modified_at,modified_by,name,owned_by,parent,purged_at,sha1,shared_link,size,sync_state,tags,trashed_at,type");
        this.metadata.Clear();
        this.metadataUpdateOrder.E();
        this.multipart.H();
        this.queryParams.Clear();
        this.resources.Clear();
        this.uploadData.S();
        this.resourceMarker.E();
        this.resumeUrl.E();
        this.retryAfter.E();
        this.searchMarker.E();
        this.uploadTempFile.E();
        this.clientCreatedTime.E();
        this.clientModifiedTime.E();
        this.uploadExpDate.E();
        this.versionId.E();
        this.versionMarker.E();
        this.accessToken.E();
        // Applies the Box endpoints again when G is set, in the same way as the constructor does.
        if (this.G) {
            this.oauth.F("https://app.box.com/api/oauth2/authorize", "https://api.box.com/oauth2/token", "");
            this.oauth.k().SetAccessTypeMode(3);
        }
    }
    public UserInfo GetAccount() {
        return this.account;
    }
    /// <summary>
    /// Stores the token locally as well, so GetAccessToken returns it and SendUploadRequest stops
    /// pulling tokens from the OAuth client.
    /// </summary>
    public override void SetAccessToken(String token) {
        this.accessToken.W(token);
        base.SetAccessToken(token);
    }
    /// <summary>
    /// Returns only the locally stored token; a token obtained through RefreshAccessToken or the
    /// OAuth client is not reflected here.
    /// </summary>
    public override String GetAccessToken() {
        return this.accessToken.A();
    }
    public int GetCreateLinkAccess() {
        return this.createLinkAccess;
    }
    /// <summary>
    /// Out-of-range values raise error 202 and leave the current value unchanged; the same holds
    /// for the other range-checked setters below.
    /// </summary>
    public void SetCreateLinkAccess(int value) {
        if (value < 0 || value > 2) {
            throw new ApiException2(202, "CreateLinkAccess must be set to 0, 1, or 2.");
        }
        this.createLinkAccess=value;
    }
    public int GetDownloadType() {
        return this.downloadType;
    }
    public void SetDownloadType(int value) {
        if (value < 0 || value > 1) {
            throw new ApiException2(202, "DownloadType must be set to 0 or 1.");
        }
        this.downloadType=value;
    }
    public int GetMaxResults() {
        return this.maxResults;
    }
    public void SetMaxResults(int value) {
        // Example: -1 and 500 pass, while 0 and 1001 both raise 202.
        if ((value != -1 && value < 1) || value > 1000) {
            throw new ApiException2(202, "Valid values for MaxResults are -1 or 1-1000 (inclusive).");
        }
        this.maxResults=value;
    }
    public int GetMaxSearchResults() {
        return this.maxSearchResults;
    }
    public void SetMaxSearchResults(int value) {
        if ((value != -1 && value < 1) || value > 200) {
            throw new ApiException2(202, "Valid values for MaxSearchResults are -1 or 1-200 (inclusive).");
        }
        this.maxSearchResults=value;
    }
    public ResultList MetadataOperations() {
        return this.metadata;
    }
    public ResultList GetQueryParams() {
        return this.queryParams;
    }
    /// <summary>
    /// The same buffer is the upload source read by UploadResource and UploadSimple and the
    /// destination that downloads and custom requests write into.
    /// </summary>
    public byte[] UploadBytes() {
        return this.uploadData.B();
    }
    public void SetUploadBytes(byte[] data) {
        this.uploadData.T(data);
    }
    public String GetResourceMarker() {
        return this.resourceMarker.A();
    }
    /// <summary>
    /// Stores the given text as the folder or trash listing marker that ListItems sends with the
    /// next page request.
    /// </summary>
    public void RefreshFile(String marker) {
        this.resourceMarker.W(marker);
    }
    public ResultList GetResources() {
        return this.resources;
    }
    public String GetResumeUrl() {
        return this.resumeUrl.A();
    }
    public void SetResumeUrl(String url) {
        this.resumeUrl.W(url);
    }
    /// <summary>
    /// Returns the search offset marker that ListItems mode 1 sends and ComputeNextOffset updates.
    /// </summary>
    public String LinkPassword() {
        return this.searchMarker.A();
    }
    public void SetSearchMarker(String marker) {
        this.searchMarker.W(marker);
    }
    public int ThumbnailFormat() {
        return this.thumbnailFormat;
    }
    public void SetThumbnailFormat(int value) {
        if (value < 0 || value > 1) {
            throw new ApiException2(202, "ThumbnailFormat must be set to 0 or 1");
        }
        this.thumbnailFormat=value;
    }
    public int ThumbnailSize() {
        return this.thumbnailSize;
    }
    public void SetThumbnailSize(int value) {
        if (value < 0 || value > 6) {
            throw new ApiException2(202, "ThumbnailSize must be set to a value in the range 0-6 (inclusive).");
        }
        this.thumbnailSize=value;
    }
    /// <summary>
    /// Returns the version-listing offset marker.
    /// </summary>
    public String DefaultFields() {
        return this.versionMarker.A();
    }
    public void SetVersionMarker(String marker) {
        this.versionMarker.W(marker);
    }
    public OAuth2Config GetOAuthClient() {
        return this.oauth.k();
    }
    public override void Reset() {
        base.Reset();
        this.ResetState();
    }
    /// <summary>
    /// Dispatches a named setting: in each branch the H() path returns the current value and the
    /// other path stores the value from args. Integer settings go through the typed setters, so
    /// their range checks also apply here. Names that have only a read branch fall through to the
    /// later branches when written, and the final fallbacks are the OAuth client and then the base
    /// class. A branch that only stores a value reaches the trailing return of an empty string.
    /// </summary>
    protected internal override String GetRequestField(RequestArgs args) {
        // Read-only: a write to this name falls through the remaining branches to the base class.
        if (args.F("AccountMaxFileSize") && args.H()) {
            return this.account.mw().ToString();
        }
        else if (args.F("ClientCreatedTime")) {
            if (args.H()) {
                return this.clientCreatedTime.A();
            }
            else {
                this.clientCreatedTime.W(args.U());
            }
        }
        else if (args.F("ClientModifiedTime")) {
            if (args.H()) {
                return this.clientModifiedTime.A();
            }
            else {
                this.clientModifiedTime.W(args.U());
            }
        }
        else if (args.F("CreateLinkAccess")) {
            if (args.H()) {
                return this.GetCreateLinkAccess().ToString();
            }
            else {
                this.SetCreateLinkAccess(args.L());
            }
        }
        else if (args.F("CreateLinkAllowDownloads")) {
            if (args.H()) {
                return this.createLinkAllowDownloads ? "True" : "False";
            }
            else {
                this.createLinkAllowDownloads=args.J();
            }
        }
        else if (args.F("CreateLinkExpiration")) {
            if (args.H()) {
                return this.createLinkExpiration.A();
            }
            else {
                this.createLinkExpiration.W(args.U());
            }
        }
        else if (args.F("CreateLinkPassword")) {
            if (args.H()) {
                return this.createLinkPassword.A();
            }
            else {
                this.createLinkPassword.W(args.U());
            }
        }
        else if (args.F("DefaultAccountFields")) {
            if (args.H()) {
                return this.defaultAccountFields.A();
            }
            else {
                this.defaultAccountFields.W(args.U());
            }
        }
        else if (args.F("DefaultResourceFields")) {
            if (args.H()) {
                return this.defaultResourceFields.A();
            }
            else {
                this.defaultResourceFields.W(args.U());
            }
        }
        else if (args.F("HashSimpleUploads")) {
            if (args.H()) {
                return this.hashSimpleUploads ? "True" : "False";
            }
            else {
                this.hashSimpleUploads=args.J();
            }
        }
        else if (args.F("MaxResults")) {
            if (args.H()) {
                return this.GetMaxResults().ToString();
            }
            else {
                this.SetMaxResults(args.L());
            }
        }
        else if (args.F("MaxSearchResults")) {
            if (args.H()) {
                return this.GetMaxSearchResults().ToString();
            }
            else {
                this.SetMaxSearchResults(args.L());
            }
        }
        else if (args.F("MetadataUpdateOrder")) {
            if (args.H()) {
                return this.metadataUpdateOrder.A();
            }
            else {
                this.metadataUpdateOrder.W(args.U());
            }
        }
        else if (args.F("ResourceClientCreatedTime") && args.H()) {
            int index = args.F();
            if (index < 0 || !(index < this.resources.Count)) {
                throw new ApiException2(605, "Invalid index.");
            }
            return ((ResourceItem)(this.resources[index])).M();
        }
        else if (args.F("ResourceClientModifiedTime") && args.H()) {
            int index = args.F();
            if (index < 0 || !(index < this.resources.Count)) {
                throw new ApiException2(605, "Invalid index.");
            }
            return ((ResourceItem)(this.resources[index])).q();
        }
        else if (args.F("ResourceExpirationTime") && args.H()) {
            int index = args.F();
            if (index < 0 || !(index < this.resources.Count)) {
                throw new ApiException2(605, "Invalid index.");
            }
            return ((ResourceItem)(this.resources[index])).W();
        }
        else if (args.F("ResourcePurgeTime") && args.H()) {
            int index = args.F();
            if (index < 0 || !(index < this.resources.Count)) {
                throw new ApiException2(605, "Invalid index.");
            }
            return ((ResourceItem)(this.resources[index])).CI();
        }
        else if (args.F("ResourceSharedLinkCanDownload") && args.H()) {
            int index = args.F();
            if (index < 0 || !(index < this.resources.Count)) {
                throw new ApiException2(605, "Invalid index.");
            }
            return ((ResourceItem)(this.resources[index])).bV() ? "True" : "False";
        }
        else if (args.F("ResourceSharedLinkDownloadURL") && args.H()) {
            int index = args.F();
            if (index < 0 || !(index < this.resources.Count)) {
                throw new ApiException2(605, "Invalid index.");
            }
            return ((ResourceItem)(this.resources[index])).bC();
        }
        else if (args.F("ResourceSharedLinkExpiration") && args.H()) {
            int index = args.F();
            if (index < 0 || !(index < this.resources.Count)) {
                throw new ApiException2(605, "Invalid index.");
            }
            return ((ResourceItem)(this.resources[index])).bb();
        }
        else if (args.F("RetryAfter")) {
            if (args.H()) {
                return this.retryAfter.A();
            }
            else {
                this.retryAfter.W(args.U());
            }
        }
        else if (args.F("ThumbnailFormat")) {
            if (args.H()) {
                return this.ThumbnailFormat().ToString();
            }
            else {
                this.SetThumbnailFormat(args.L());
            }
        }
        else if (args.F("ThumbnailSize")) {
            if (args.H()) {
                return this.ThumbnailSize().ToString();
            }
            else {
                this.SetThumbnailSize(args.L());
            }
        }
        else if (args.F("UploadExpDate") && args.H()) {
            return this.uploadExpDate.A();
        }
        else if (args.F("UploadFragmentSize") || args.F("FragmentSize")) {
            if (args.H()) {
                return this.o.ToString();
            }
        }
        else if (args.F("UploadTempFile")) {
            if (args.H()) {
                return this.uploadTempFile.A();
            }
            else {
                this.uploadTempFile.W(args.U());
            }
        }
        else if (args.F("VersionId")) {
            if (args.H()) {
                return this.versionId.A();
            }
            else {
                this.versionId.W(args.U());
            }
        }
        else if (this.oauth != null && this.oauth.k(args)) {
            return this.oauth.T(args);
        }
        else if (args.F("LogLevel")) {
            if (args.H()) {
                return base.GetRequestField(args);
            }
            else {
                this.oauth.T(args);
                return base.GetRequestField(args);
            }
        }
        else {
            return base.GetRequestField(args);
        }
        return "";
    }
    /// <summary>
    /// Sends method code 6 to the session URL without the user query parameters, then clears the
    /// session URL, its expiry, the byte offset qxz and the chunk size, so a later upload starts a
    /// new session.
    /// </summary>
    public void ResumeUpload() {
        this.cN(this.resumeUrl.A(), "ResumeURL must be set before calling this method.");
        this.skipQueryParams=true;
        this.J(this.resumeUrl.A(), 6, "", false);
        this.resumeUrl.E();
        this.uploadExpDate.E();
        this.qxz=0L;
        this.o=-1;
    }
    /// <summary>
    /// Entries added here are appended to every request URL by BuildRequestUrl, except for requests
    /// that set skipQueryParams; search also rewrites an "ancestor_folder_ids" entry.
    /// </summary>
    public void AddQueryParam(String name, String value) {
        this.L(this.queryParams, name, value, false);
    }
    /// <summary>
    /// Forces a refresh through the OAuth client and passes the new token to the base class only;
    /// the locally stored accessToken is left unchanged.
    /// </summary>
    public void RefreshAccessToken() {
        this.oauth.x(true);
        base.SetAccessToken(this.oauth.p());
    }
    /// <summary>
    /// The copy goes to "/copy" on the source item with the new name, the parent ID without its
    /// prefix (the root folder "0" when parentId is empty) and, for files only, the stored
    /// versionId. The new ID gets the same kind of prefix as the source.
    /// </summary>
    public String CopyResource(String resourceId, String parentId, String newName) {
        this.ValidateResourceId("ResourceId", resourceId, true, true, false);
        this.ValidateResourceId("ParentId", parentId, false, true, true);
        TextBuffer2 url = new TextBuffer2();
        bool isFile = this.IsFileId(resourceId);
        this.BuildResourceUrl("/copy", resourceId, url);
        this.W();
        this.rqz.Ta();
        this.q("name", newName, 2);
        this.rqz.F("parent");
        this.rqz.Ta();
        // Example: parentId "d:42" is sent as "42", and an empty parentId becomes "d:0", which is
        // sent as "0", the Box root folder.
        this.I("id", this.StripIdPrefix(((StringHelper)this).W(parentId) > 0 ? parentId : "d:0"));
        this.rqz.TI();
        this.q("version", isFile ? this.versionId.A() : "", 2);
        this.rqz.TI();
        this.js(url.A(), 2, this.rqz.T());
        return this.ParseResultId(isFile);
    }
    /// <summary>
    /// The folder is created at the fixed folders endpoint, and the returned ID always gets the
    /// "d:" prefix.
    /// </summary>
    public String CreateFolder(String folderName, String parentId) {
        this.cN(folderName, "FolderName must be specified when calling this method.");
        this.ValidateResourceId("ParentId", parentId, false, true, true);
        this.W();
        this.rqz.Ta();
        this.I("name", folderName);
        this.rqz.F("parent");
        this.rqz.Ta();
        this.I("id", this.StripIdPrefix(((StringHelper)this).W(parentId) > 0 ? parentId : "d:0"));
        this.rqz.TI();
        this.rqz.TI();
        this.js("https://api.box.com/2.0/folders", 2, this.rqz.T());
        return this.ParseResultId(false);
    }
    /// <summary>
    /// An empty resourceId targets the root folder "d:0". The link settings come from the
    /// CreateLink* fields through SetSharedLink, and the URL is read from the shared_link object in
    /// the reply.
    /// </summary>
    public String CreateSharedLink(String resourceId) {
        this.ValidateResourceId("ResourceId", resourceId, true, true, true);
        this.SetSharedLink(((StringHelper)this).W(resourceId) > 0 ? resourceId : "d:0", false);
        this.H("/json/shared_link/url");
        return this.x();
    }
    public void CreateMetadata(String resourceId, String scope, String template) {
        this.ValidateResourceId("ResourceId", resourceId, true, true, false);
        this.SendMetadata(resourceId, ((StringHelper)this).W(scope) > 0 ? scope : "global", ((StringHelper)this).W(template) > 0 ? template : "properties", false);
    }
    /// <summary>
    /// Requests only the expiring_embed_link field of a file and returns that link's URL; the file
    /// content is not transferred.
    /// </summary>
    public String DownloadFile(String fileId) {
        this.ValidateResourceId("FileId", fileId, true, false, false);
        TextBuffer2 url = new TextBuffer2();
        this.BuildResourceUrl("", fileId, url);
        this.cD("fields", "expiring_embed_link");
        this.skipQueryParams=true;
        this.js(url.A(), 1, "");
        this.H("/json/expiring_embed_link/url");
        return this.I();
    }
    /// <summary>
    /// Scope and template default to "global" and "properties". Example: "f:7" with empty scope and
    /// template gives ".../files/7/metadata/global/properties".
    /// </summary>
    public void DeleteMetadata(String resourceId, String scope, String template) {
        this.ValidateResourceId("ResourceId", resourceId, true, true, false);
        TextBuffer2 url = new TextBuffer2();
        this.BuildResourceUrl("/metadata", resourceId, url);
        url.q("/%s/%s", new Object[]{
        ((StringHelper)this).W(scope) > 0 ? scope : "global",
        ((StringHelper)this).W(template) > 0 ? template : "properties"});
        this.js(url.A(), 6, "");
    }
    /// <summary>
    /// Uses the cached entry in resources when one exists, so its etag and trashed state can be
    /// used without a request. A trashed item is deleted from the trash URL, and a folder is
    /// deleted with recursive=true. The caller's headers are put back whatever the outcome.
    /// </summary>
    public void DeleteItem(String resourceId) {
        this.ValidateResourceId("ResourceId", resourceId, true, true, false);
        ResourceItem item = new ResourceItem();
        TextBuffer2 url = new TextBuffer2();
        TextBuffer2 headers = new TextBuffer2();
        TextBuffer2 savedHeaders = new TextBuffer2();
        this.LoadResource(resourceId, item);
        this.BuildResourceUrl("", resourceId, url);
        // The current headers are saved so the If-Match line added below applies to this one
        // request only.
        savedHeaders.W(this.xR());
        try {
            if (item.bq()) {
                url.U("/trash");
            }
            // Sending the etag makes the delete conditional on the item not having changed since
            // it was read.
            if (((StringHelper)this).W(item.I()) > 0) {
                headers.y("If-Match: %s\r\n", new Object[]{item.I()});
            }
            if (this.IsFolderId(resourceId)) {
                this.cD("recursive", "true");
            }
            this.yE(headers.A());
            this.js(url.A(), 6, "");
        }
        finally {
            this.yE(savedHeaders.A());
            this.ClearRequestState();
        }
    }
    /// <summary>
    /// Type 0 first asks for the file size (or -1 if that request fails) and downloads "/content"
    /// for the stored version. Type 1 downloads a thumbnail whose width and height both come from
    /// ThumbnailSize. Example: "f:9" with format 1 and size 3 requests ".../files/9/thumbnail.png"
    /// with min_height and min_width of 128.
    /// </summary>
    public void DownloadContent(String fileId) {
        if (((StringHelper)this).W(fileId) == 0) {
            throw new ApiException2(604, "FileId must be specified when calling this method.");
        }
        if (!this.IsFileId(fileId)) {
            throw new ApiException2(607, "The specified resource is a folder and cannot be downloaded.");
        }
        TextBuffer2 path = new TextBuffer2();
        bool isContent;
        long expectedSize = -1L;
        if (this.downloadType == 0) {
            expectedSize=this.GetFileSize(fileId, this.versionId.A());
            path.W("/content");
            this.cy("version", this.versionId.A());
            isContent=true;
        }
        else {
            TextBuffer2 option = new TextBuffer2();
            this.FormatThumbnailExtension(this.thumbnailFormat, option);
            path.y("/thumbnail.%s", new Object[]{option.A()});
            this.FormatThumbnailDimension(this.thumbnailSize, option);
            this.cD("min_height", option.A());
            this.cD("min_width", option.A());
            // Cleared before the request so that a value left over from an earlier thumbnail
            // download cannot trigger the not-ready error.
            this.retryAfter.E();
            isContent=false;
        }
        TextBuffer2 url = new TextBuffer2();
        this.BuildResourceUrl(path.A(), fileId, url);
        this.DownloadToOutput(url.A(), isContent, expectedSize);
        // A Retry-After header on a thumbnail reply is treated as "not ready": it is kept in
        // retryAfter for the caller and reported as error 700.
        if (this.downloadType == 1) {
            this.retryAfter.W(this.DL("Retry-After"));
            if (this.retryAfter.g() > 0) {
                throw new ApiException2(700, "The thumbnail is not ready yet; retry the request later.");
            }
        }
    }
    /// <summary>
    /// The user reply is read into a cleared account object, so fields that are missing from the
    /// reply do not keep values from an earlier call.
    /// </summary>
    public void LoadCurrentUser() {
        this.omitContentType=true;
        this.cD("fields", this.defaultAccountFields.A());
        this.js("https://api.box.com/2.0/users/me", 1, "");
        this.account.ms();
        this.ParseUserInfo(this.account);
    }
    /// <summary>
    /// An empty ID means the root folder. The result replaces the whole resources list with this
    /// one item and is also reported through FireResourceList.
    /// </summary>
    public void GetResourceInfo(String resourceId) {
        this.ValidateResourceId("ResourceId", resourceId, true, true, true);
        ResourceItem item = new ResourceItem();
        this.FetchResource(((StringHelper)this).W(resourceId) > 0 ? resourceId : "d:0", item);
        this.resources.Clear();
        this.resources.Add(item);
        this.FireResourceList(item.CA(), item.Cx(), item.J(), item.bN(), item.p(), item.Cq(), item.bA(), item.bx(), item.I(), item.z(), item.bq(), item.CW());
    }
    /// <summary>
    /// Without scope and template, every metadata instance under "/metadata" is listed; with both,
    /// a single instance is read. The metadata list is cleared only after the request returns, so a
    /// failed request leaves the previous list in place.
    /// </summary>
    public void ListMetadata(String resourceId, String scope, String template) {
        this.ValidateResourceId("ResourceId", resourceId, true, true, false);
        if ((((StringHelper)this).W(scope) > 0 && ((StringHelper)this).W(template) == 0) || (((StringHelper)this).W(scope) == 0 && ((StringHelper)this).W(template) > 0)) {
            throw new ApiException2(202, "Scope and Schema must be specified together or not at all when calling this method.");
        }
        bool listAll = ((StringHelper)this).W(scope) == 0;
        TextBuffer2 url = new TextBuffer2();
        this.BuildResourceUrl("/metadata", resourceId, url);
        if (!listAll) {
            url.q("/%s/%s", new Object[]{scope, template});
        }
        this.js(url.A(), 1, "");
        this.metadata.Clear();
        if (listAll) {
            this.ParseMetadataEntries();
        }
        else {
            this.ParseMetadataInstance("/json");
        }
    }
    /// <summary>
    /// A folderId that matches "trash" under the O comparison lists the trash (mode 2); any other
    /// value lists the items of that folder (mode 0), with an empty value meaning the root.
    /// </summary>
    public void DeleteResource(String folderId) {
        if (((StringHelper)this).O("trash", folderId) == 0) {
            this.ListItems(2, "d:trash");
            return;
        }
        this.ValidateResourceId("ResourceId", folderId, false, true, true);
        this.ListItems(0, ((StringHelper)this).W(folderId) > 0 ? folderId : "d:0");
    }
    public void ListVersions(String fileId) {
        this.ValidateResourceId("FileId", fileId, true, false, false);
        this.ListItems(3, fileId);
    }
    /// <summary>
    /// The body is a "lock" object with type "lock", the expiry text and is_download_prevented set
    /// to the opposite of allowDownload, sent with method code 5.
    /// </summary>
    public void LockFile(String fileId, String expiresAt, bool allowDownload) {
        this.ValidateResourceId("FileId", fileId, true, false, false);
        TextBuffer2 url = new TextBuffer2();
        this.BuildResourceUrl("", fileId, url);
        this.W();
        this.rqz.Ta();
        this.rqz.F("lock");
        this.rqz.Ta();
        this.I("type", "lock");
        this.q("expires_at", expiresAt, 2);
        this.A("is_download_prevented", !allowDownload);
        this.rqz.TI();
        this.rqz.TI();
        this.js(url.A(), 5, this.rqz.T());
    }
    /// <summary>
    /// Builds a detached item carrying only ID, type, new parent and name, and sends it through
    /// UpdateResourceInfo with nameOnly true, so only the parent and name are written.
    /// </summary>
    public void MoveResource(String resourceId, String parentId, String newName) {
        this.ValidateResourceId("ResourceId", resourceId, true, true, false);
        this.ValidateResourceId("ParentId", parentId, false, true, true);
        ResourceItem item = new ResourceItem();
        item.v(resourceId);
        item.jS(this.IsFileId(resourceId) ? 0 : 1);
        item.c(((StringHelper)this).W(parentId) > 0 ? parentId : "d:0");
        item.L(newName);
        this.UpdateResourceInfo(item, true);
    }
    /// <summary>
    /// Reads the session status and, through ParseUploadSession, refreshes the session URL, its
    /// expiry, the chunk size and the byte offset from which a resumed upload continues.
    /// </summary>
    public void GetUploadProgress() {
        this.cN(this.resumeUrl.A(), "ResumeURL must be set before calling this method.");
        this.skipQueryParams=true;
        this.js(this.resumeUrl.A(), 1, "");
        this.ParseUploadSession();
    }
    /// <summary>
    /// The version ID is placed into the JSON text unchanged, and the request goes to
    /// "/versions/current" of the file with method code 2.
    /// </summary>
    public void RestoreVersion(String fileId, String version) {
        this.ValidateResourceId("FileId", fileId, true, false, false);
        this.cN(version, "VersionId must be specified when calling this method.");
        TextBuffer2 url = new TextBuffer2();
        TextBuffer2 body = new TextBuffer2();
        this.BuildResourceUrl("/versions/current", fileId, url);
        body.y("{\"type\":\"file_version\",\"id\":\"%s\"}", new Object[]{version});
        this.js(url.A(), 2, body.A());
    }
    /// <summary>
    /// The body holds the name and, when given, the parent. If that leaves an empty "{}" object,
    /// W() is called and the content type is left off.
    /// </summary>
    public void UpdateResource(String resourceId, String parentId, String newName) {
        this.ValidateResourceId("ResourceId", resourceId, true, true, false);
        this.ValidateResourceId("ParentId", parentId, false, true, true);
        TextBuffer2 url = new TextBuffer2();
        this.BuildResourceUrl("", resourceId, url);
        this.W();
        this.rqz.Ta();
        this.q("name", newName, 2);
        if (((StringHelper)this).W(parentId) > 0) {
            this.rqz.F("parent");
            this.rqz.Ta();
            this.I("id", this.StripIdPrefix(parentId));
            this.rqz.TI();
        }
        this.rqz.TI();
        if (((StringHelper)this).x("{}", this.rqz.T()) == 0) {
            this.W();
            this.omitContentType=true;
        }
        this.js(url.A(), 2, this.rqz.T());
    }
    public void RemoveSharedLink(String resourceId) {
        this.ValidateResourceId("ResourceId", resourceId, true, true, true);
        this.SetSharedLink(((StringHelper)this).W(resourceId) > 0 ? resourceId : "d:0", true);
    }
    /// <summary>
    /// Runs a search (mode 1) with the given text as the "query" parameter.
    /// </summary>
    public void ListFolderItems(String query) {
        this.ListItems(1, query);
    }
    public void SendCustomRequest(String httpMethod, String requestPath, String body) {
        int method = this.c(httpMethod, 1);
        switch (method) {
        case 1:
        case 3:
        case 2:
        case 5:
        case 6:
            break;
        default:
            throw new ApiException2(202, "HttpMethod must be GET, HEAD, POST, PUT, or DELETE.");
        }
        if (((StringHelper)this).W(requestPath) == 0) {
            throw new ApiException2(202, "RequestPath must not be empty.");
        }
        TextBuffer2 url = new TextBuffer2();
        url.W("https://api.box.com/2.0");
        if (requestPath[0] != '/') {
            url.n('/');
        }
        url.U(requestPath);
        if (((StringHelper)this).W(body) == 0) {
            this.omitContentType=true;
        }
        this.jP(false, -1L, false);
        this.J(url.A(), method, body, false);
        this.p(this.uploadData, false);
        if (this.H()) {
            TextBuffer2 response = new TextBuffer2();
            this.DC(response);
            this.aX(response);
        }
    }
    /// <summary>
    /// Clears the lock by sending a "lock" field of null with method code 5.
    /// </summary>
    public void UnlockFile(String fileId) {
        this.ValidateResourceId("FileId", fileId, true, false, false);
        TextBuffer2 url = new TextBuffer2();
        this.BuildResourceUrl("", fileId, url);
        this.js(url.A(), 5, "{\"lock\":null}");
    }
    /// <summary>
    /// Sends the queued metadata operations for the resource as a patch (SendMetadata with patch
    /// true), with the same "global" and "properties" defaults as CreateMetadata.
    /// </summary>
    public void UpdateSharedLink(String resourceId, String scope, String template) {
        this.ValidateResourceId("ResourceId", resourceId, true, true, false);
        this.SendMetadata(resourceId, ((StringHelper)this).W(scope) > 0 ? scope : "global", ((StringHelper)this).W(template) > 0 ? template : "properties", true);
    }
    /// <summary>
    /// Works only on an item already in resources and writes its name, description, tags and sync
    /// state. For a file, the item read back from that reply, which carries the new etag, is then
    /// used as the target of a replacing upload of the current upload source. Folders stop after
    /// the update.
    /// </summary>
    public void GetFirstResource(String resourceId) {
        this.ValidateResourceId("ResourceId", resourceId, true, true, true);
        ResourceItem item = this.FindResource(((StringHelper)this).W(resourceId) > 0 ? resourceId : "d:0");
        if (item == null) {
            TextBuffer2 message = new TextBuffer2();
            message.W("Could not find an item in the Resource");
            message.U("s collection property");
            message.U(" with the specified resource Id.");
            throw new ApiException2(604, message.A());
        }
        this.UpdateResourceInfo(item, false);
        if (item.bN() != 0) {
            return;
        }
        ResourceItem updated = new ResourceItem();
        this.ParseResource("/json", updated);
        // Using the fresh item here means the If-Match header in UploadResource carries the etag
        // returned by the update, not the one in the cache.
        this.UploadResource(updated, true);
    }
    /// <summary>
    /// The parent defaults to the root folder. The new ID is read from the upload reply and always
    /// gets the "f:" prefix.
    /// </summary>
    public String UploadFile(String fileName, String parentId) {
        this.cN(fileName, "FileName must be specified when calling this method.");
        this.ValidateResourceId("ParentId", parentId, false, true, true);
        ResourceItem item = new ResourceItem();
        item.L(fileName);
        item.c(((StringHelper)this).W(parentId) > 0 ? parentId : "d:0");
        this.UploadResource(item, false);
        return this.ParseResultId(true);
    }
    /// <summary>
    /// Writes one JSON Patch object: "op", a "path" made of "/" and the escaped key, then "value"
    /// for add, replace and test, or "from" for copy and move; remove carries only the path.
    /// Example: a replace of key "a/b" gives {"op":"replace","path":"/a~1b","value":...}.
    /// </summary>
    private void WritePatchOperation(MetadataOperation operation, bool plainValues) {
        TextBuffer2 text = new TextBuffer2();
        this.rqz.Ta();
        this.FormatOperation(operation.J(), text);
        this.I("op", text.A());
        text.W("/");
        text.U(this.EscapeJsonPointer(operation.O()));
        this.I("path", text.A());
        switch (operation.J()) {
        case 1:
        case 2:
        case 6:
            this.rqz.F("value");
            this.WriteMetadataValue(operation, plainValues);
            break;
        case 3:
        case 4:
            text.W("/");
            text.U(this.EscapeJsonPointer(operation.g()));
            this.I("from", text.A());
            break;
        }
        this.rqz.TI();
    }
    /// <summary>
    /// Outside the global/properties template, value type 2 is split on commas into an array, and
    /// type 1 is written with kind 3 instead of 2. Inside global/properties every value is written
    /// with kind 2.
    /// </summary>
    private void WriteMetadataValue(MetadataOperation operation, bool plainValues) {
        if (!plainValues && operation.y() == 2) {
            StringList values = new StringList();
            this.jV(operation.L(), ",", values);
            this.U("", values, 2);
        }
        else {
            int kind = (!plainValues && operation.y() == 1) ? 3 : 2;
            this.rqz.M(operation.L(), kind);
        }
    }
    private void BuildResourceUrl(String suffix, String resourceId, TextBuffer2 url) {
        if (this.IsFileId(resourceId)) {
            url.W("https://api.box.com/2.0/files");
        }
        else if (this.IsFolderId(resourceId)) {
            url.W("https://api.box.com/2.0/folders");
        }
        else {
            throw new ApiException2(604, "Invalid resource Id; missing resource type prefix (\"f:\" or \"d:\").");
        }
        url.n('/');
        url.U(this.StripIdPrefix(resourceId));
        url.U(suffix);
    }
    /// <summary>
    /// The marker is cleared first and set again only when total_count, limit and offset are all
    /// present and offset plus limit is still below total_count. Example: offset 0, limit 100,
    /// total 250 gives 100, and then 200; at offset 200 the sum of 300 is not below 250, so the
    /// marker stays empty and paging ends.
    /// </summary>
    private void ComputeNextOffset(TextBuffer2 marker) {
        marker.E();
        if (this.g("/json/total_count") && this.g("/json/limit") && base.U("/json/offset")) {
            int next = this.rf();
            this.H("/json/limit");
            next+=this.rf();
            this.H("/json/total_count");
            if (next > 0 && next < this.rf()) {
                marker.I(next);
            }
        }
    }
    /// <summary>
    /// A value passes if any allowed form matches: empty (when allowEmpty), an "f:" ID or a "d:"
    /// ID. Example: with files only allowed, "d:5" and a bare "f:" both raise 604.
    /// </summary>
    private void ValidateResourceId(String paramName, String value, bool allowFile, bool allowFolder, bool allowEmpty) {
        if ((allowEmpty && ((StringHelper)this).W(value) == 0) || (allowFile && this.IsFileId(value)) || (allowFolder && this.IsFolderId(value))) {
            return;
        }
        TextBuffer2 message = new TextBuffer2();
        message.y("Invalid value \"%s\" provided for the \'%s\' parameter.", new Object[]{value, paramName});
        throw new ApiException2(604, message.A());
    }
    /// <summary>
    /// Builds one request for all matching queued operations. A patch is a JSON array sent with the
    /// json-patch content type and method code 5; a create is a plain object of key-value pairs
    /// sent with method code 2. The indexes of sent operations are recorded, and after a successful
    /// send each of those operations is reset with D(0).
    /// </summary>
    private void SendMetadata(String resourceId, String scope, String template, bool patch) {
        TextBuffer2 url = new TextBuffer2();
        // plainValues is true only for the global/properties template, which makes
        // WriteMetadataValue write every value with kind 2.
        bool plainValues = ((StringHelper)this).x("global", scope) == 0 && ((StringHelper)this).x("properties", template) == 0;
        this.BuildResourceUrl("/metadata", resourceId, url);
        url.q("/%s/%s", new Object[]{scope, template});
        this.W();
        MetadataPatch sent = new MetadataPatch();
        if (patch) {
            this.rqz.TC();
        }
        else {
            this.rqz.Ta();
        }
        // With an order list, only the listed indexes are sent and in that order; an index that is
        // out of range or does not match returns null and is skipped.
        if (patch && this.metadataUpdateOrder.g() > 0) {
            StringList order = new StringList();
            this.jV(this.metadataUpdateOrder.A(), ",", order);
            MetadataOperation operation = null;
            int position = 0;
            while (position < order.r()) {
                int index = order.D(position);
                operation=this.GetMatchingMetadata(index, resourceId, scope, template, true);
                if (operation != null) {
                    this.WritePatchOperation(operation, plainValues);
                    sent.A(index);
                }
                position++;
            }
        }
        else {
            MetadataOperation operation = null;
            int index = 0;
            while (index < this.metadata.Count) {
                // For a create, only operations with code 1 match; a patch accepts any code above
                // zero.
                operation=this.GetMatchingMetadata(index, resourceId, scope, template, patch);
                if (operation != null) {
                    if (patch) {
                        this.WritePatchOperation(operation, plainValues);
                    }
                    else {
                        this.rqz.F(operation.O());
                        this.WriteMetadataValue(operation, plainValues);
                    }
                    sent.A(index);
                }
                index++;
            }
        }
        if (patch) {
            this.rqz.TJ();
        }
        else {
            this.rqz.TI();
        }
        // The check compares with "[]", which only an empty patch array can produce, and it runs
        // before the content type is changed.
        if (((StringHelper)this).x("[]", this.rqz.T()) == 0) {
            throw new ApiException2(701, "No valid metadata item modification operations to send.");
        }
        TextBuffer2 savedContentType = new TextBuffer2();
        savedContentType.W(this.mJ());
        // The original content type is restored in finally even when the request throws.
        try {
            if (patch) {
                this.yj("application/json-patch+json");
            }
            this.js(url.A(), patch ? 5 : 2, this.rqz.T());
            int sentIndex = 0;
            while (sentIndex < sent.L()) {
                ((MetadataOperation)(this.metadata[sent.T(sentIndex)])).D(0);
                sentIndex++;
            }
        }
        finally {
            this.yj(savedContentType.A());
        }
    }
    /// <summary>
    /// Saves the headers and adds a Range header when qxz is above zero, so a partial download
    /// continues from that byte. Example: qxz 5000 adds "Range: bytes=5000-" after the existing
    /// headers, inserting a line break first if needed. The saved headers are restored before the
    /// body is handed to p for uploadData.
    /// </summary>
    private void DownloadToOutput(string url, bool isContent, long expectedSize) {
        TextBuffer2 headers = new TextBuffer2();
        TextBuffer2 savedHeaders = new TextBuffer2();
        try {
            this.DH(isContent);
            savedHeaders.W(this.xR());
            if (this.qxz > 0L) {
                headers.W(this.xR());
                if (headers.g() > 0 && !headers.tU("\r\n")) {
                    headers.U("\r\n");
                }
                headers.U("Range: bytes=");
                headers.E(this.qxz);
                headers.U("-\r\n");
                this.yE(headers.A());
            }
            this.omitContentType=true;
            this.I(isContent, expectedSize);
            this.J(url, 1, "", false);
        }
        finally {
            this.yE(savedHeaders.A());
            this.cV();
        }
        this.p(this.uploadData, isContent);
    }
    /// <summary>
    /// A linear search of resources for an exact ID match; an empty ID returns null at once.
    /// </summary>
    private ResourceItem FindResource(string resourceId) {
        if (((StringHelper)this).W(resourceId) == 0) {
            return null;
        }
        int index = 0;
        while (index < this.resources.Count) {
            ResourceItem item = (ResourceItem)this.resources[index];
            if (((StringHelper)this).x(resourceId, item.CA()) == 0) {
                return item;
            }
            index++;
        }
        return null;
    }
    /// <summary>
    /// A cached entry is copied into item through jr; otherwise the item is fetched from the
    /// server.
    /// </summary>
    private void LoadResource(String resourceId, ResourceItem item) {
        ResourceItem cached = this.FindResource(resourceId);
        if (cached != null) {
            item.jr(cached);
        }
        else {
            this.FetchResource(resourceId, item);
        }
    }
    /// <summary>
    /// Any role other than "admin" or "coadmin" maps to 0.
    /// </summary>
    private int ParseRole(string value) {
        if (((StringHelper)this).x(value, "admin") == 0) {
            return 2;
        }
        else if (((StringHelper)this).x(value, "coadmin") == 0) {
            return 1;
        }
        return 0;
    }
    /// <summary>
    /// The longer "cannot_delete_edit_upload" is tested before "cannot_delete_edit"; any other
    /// value maps to 0.
    /// </summary>
    private int ParseStatus(string value) {
        if (((StringHelper)this).x(value, "cannot_delete_edit_upload") == 0) {
            return 3;
        }
        else if (((StringHelper)this).x(value, "cannot_delete_edit") == 0) {
            return 2;
        }
        else if (((StringHelper)this).x(value, "inactive") == 0) {
            return 1;
        }
        else {
            return 0;
        }
    }
    /// <summary>
    /// Any value other than "collaborators" or "company" maps to 0, which FormatLinkAccess writes
    /// back as "open".
    /// </summary>
    private int ParseLinkAccess(string value) {
        if (((StringHelper)this).x(value, "collaborators") == 0) {
            return 2;
        }
        else if (((StringHelper)this).x(value, "company") == 0) {
            return 1;
        }
        else {
            return 0;
        }
    }
    private void FormatLinkAccess(int access, TextBuffer2 result) {
        switch (access) {
        case 1:
            result.W("company");
            return;
        case 2:
            result.W("collaborators");
            return;
        default:
            result.W("open");
            return;
        }
    }
    /// <summary>
    /// Returns null for an out-of-range index or for an operation that does not match the resource,
    /// scope and template. With anyOperation false, only code 1 qualifies.
    /// </summary>
    private MetadataOperation GetMatchingMetadata(int index, string resourceId, string scope, string template, bool anyOperation) {
        if (index < 0 || !(index < this.metadata.Count)) {
            return null;
        }
        MetadataOperation operation = (MetadataOperation)this.metadata[index];
        return ((anyOperation && operation.J() > 0) || operation.J() == 1) && operation.M(resourceId, scope, template) ? operation : null;
    }
    /// <summary>
    /// Codes 1 to 6 map to the six JSON Patch operation names; any other code leaves the result
    /// empty.
    /// </summary>
    private void FormatOperation(int operation, TextBuffer2 result) {
        switch (operation) {
        case 1:
            result.W("add");
            return;
        case 2:
            result.W("replace");
            return;
        case 3:
            result.W("copy");
            return;
        case 4:
            result.W("move");
            return;
        case 5:
            result.W("remove");
            return;
        case 6:
            result.W("test");
            return;
        default:
            result.E();
            return;
        }
    }
    /// <summary>
    /// Adds the default field list unless the caller already set a "fields" parameter. If the plain
    /// URL fails with 702, which ParseErrorResponse raises for "[trashed]" errors, the same request
    /// is repeated on the "/trash" URL. holdRequestState keeps the per-request state in place for
    /// that retry, and finally clears it once.
    /// </summary>
    protected internal void FetchResource(string resourceId, ResourceItem item) {
        TextBuffer2 url = new TextBuffer2();
        this.BuildResourceUrl("", resourceId, url);
        if (!this.ce(this.qyd, "fields")) {
            this.cD("fields", this.defaultResourceFields.A());
        }
        try {
            this.holdRequestState=true;
            this.js(url.A(), 1, "");
        }
        catch (ApiException2 error) {
            if (error.F() == 702) {
                url.U("/trash");
                this.js(url.A(), 1, "");
            }
            else {
                throw;
            }
        }
        finally {
            this.holdRequestState=false;
            this.ClearRequestState();
        }
        this.ParseResource("/json", item);
    }
    /// <summary>
    /// A value that matches none of the three names maps to 0.
    /// </summary>
    private int ParseSyncState(string value) {
        if (((StringHelper)this).x(value, "partially_synced") == 0) {
            return 3;
        }
        else if (((StringHelper)this).x(value, "not_synced") == 0) {
            return 2;
        }
        else if (((StringHelper)this).x(value, "synced") == 0) {
            return 1;
        }
        return 0;
    }
    /// <summary>
    /// Only codes 1 and 2 have names here, so 0 and the partially-synced code 3 from ParseSyncState
    /// both produce empty text.
    /// </summary>
    private void FormatSyncState(int state, TextBuffer2 result) {
        switch (state) {
        case 1:
            result.W("synced");
            return;
        case 2:
            result.W("not_synced");
            return;
        default:
            result.E();
            break;
        }
    }
    private void FormatThumbnailExtension(int format, TextBuffer2 result) {
        if (format == 1) {
            result.W("png");
        }
        else {
            result.W("jpg");
        }
    }
    /// <summary>
    /// Index 0 and any unlisted value give 32 pixels; example: ThumbnailSize 5 gives "256".
    /// </summary>
    private void FormatThumbnailDimension(int size, TextBuffer2 result) {
        switch (size) {
        case 1:
            result.W("64");
            break;
        case 2:
            result.W("94");
            break;
        case 3:
            result.W("128");
            break;
        case 4:
            result.W("160");
            break;
        case 5:
            result.W("256");
            break;
        case 6:
            result.W("320");
            break;
        default:
            result.W("32");
            break;
        }
    }
    /// <summary>
    /// Passes the algorithm name "sha1" to U; the data argument or the file name selects the
    /// source, and encode is passed through.
    /// </summary>
    private void ComputeSha1(ByteBuffer3 data, string fileName, bool streamFlag, bool encode, TextBuffer2 result) {
        this.U("sha1", fileName, data, this.uploadData, streamFlag, encode, result);
    }
    /// <summary>
    /// Needs more than two characters, so a bare "d:" is not treated as a folder ID.
    /// </summary>
    private bool IsFolderId(String resourceId) {
        return ((StringHelper)this).W(resourceId) > 2 && this.n("d:", resourceId, 2) == 0;
    }
    private bool IsFileId(string resourceId) {
        return ((StringHelper)this).W(resourceId) > 2 && this.n("f:", resourceId, 2) == 0;
    }
    /// <summary>
    /// Escapes a key as a JSON Pointer token (RFC 6901). "~" must be replaced before "/", because
    /// the other order would turn the "~1" from a slash into "~01". Example: "a~/b" becomes
    /// "a~0~1b". The result comes from the shared buffer X.
    /// </summary>
    private string EscapeJsonPointer(string value) {
        this.X.W(value);
        this.X.n("~", "~0");
        this.X.n("/", "~1");
        return this.X.A();
    }
    /// <summary>
    /// One listing routine with four modes: 0 lists folder items, 1 searches, 2 lists trash and 3
    /// lists versions. Each mode sends its own paging value and advances its own marker after the
    /// reply. Results are appended only when qxs is set, the mode matches the previous call and a
    /// marker was sent; otherwise the list is rebuilt.
    /// </summary>
    private void ListItems(int mode, string target) {
        TextBuffer2 url = new TextBuffer2();
        bool paging = false;
        switch (mode) {
        case 0:
        case 2:
            this.BuildResourceUrl("/items", target, url);
            if (this.maxResults > 0) {
                this.cJ("limit", this.maxResults);
            }
            if (mode == 0) {
                this.cD("usemarker", "true");
            }
            // Folder and trash listings share resourceMarker, so it is used only when the previous
            // listing had the same mode; switching modes starts from the first page.
            paging=this.lastListMode == mode && this.resourceMarker.g() > 0;
            if (paging) {
                this.cD((mode == 0) ? "marker" : "offset", this.resourceMarker.A());
            }
            break;
        case 1:
            url.W("https://api.box.com/2.0/search");
            this.cD("query", target);
            if (this.maxSearchResults > 0) {
                this.cJ("limit", this.maxSearchResults);
            }
            paging=this.searchMarker.g() > 0;
            if (paging) {
                this.cD("offset", this.searchMarker.A());
            }
            // Search takes folder IDs without prefixes, so "d:" is removed from a user-supplied
            // ancestor_folder_ids value in place. Example: "d:1,d:2" becomes "1,2".
            int ancestorIndex = this.cQ(this.queryParams, "ancestor_folder_ids");
            if (ancestorIndex > -1) {
                HeaderPair ancestors = (HeaderPair)this.queryParams[ancestorIndex];
                TextBuffer2 ids = new TextBuffer2();
                ids.W(ancestors.n());
                ids.n("d:", "");
                ancestors.I(ids.A());
            }
            break;
        case 3:
            this.BuildResourceUrl("/versions", target, url);
            if (this.maxResults > 0) {
                this.cJ("limit", this.maxResults);
            }
            paging=this.versionMarker.g() > 0;
            if (paging) {
                this.cD("offset", this.versionMarker.A());
            }
            break;
        }
        // Version listings use the fields the server returns by default.
        if (mode != 3) {
            this.cD("fields", this.defaultResourceFields.A());
        }
        this.omitContentType=true;
        this.js(url.A(), 1, "");
        if (!this.qxs || this.lastListMode != mode || !paging) {
            this.resources.Clear();
        }
        // For versions the file ID is passed down, so each version item keeps the file's ID and
        // stores its version ID separately.
        this.ParseResourceEntries(mode == 3 ? target : "");
        switch (mode) {
        case 0:
            // Folder listings page by the server's next_marker value; the other modes compute an
            // offset.
            this.RefreshFile((base.U("/json/next_marker") && !this.rt()) ? this.x() : "");
            break;
        case 1:
            this.ComputeNextOffset(this.searchMarker);
            break;
        case 2:
            this.ComputeNextOffset(this.resourceMarker);
            break;
        case 3:
            this.ComputeNextOffset(this.versionMarker);
            break;
        }
        this.lastListMode=mode;
    }
    /// <summary>
    /// Removes the prefix only when the second character is ':', so an ID without a prefix is
    /// returned as given; the result comes from the shared buffer X.
    /// </summary>
    private string StripIdPrefix(string resourceId) {
        this.X.W(resourceId);
        if (this.X.tj(1) == ':') {
            this.X.x(2);
        }
        return this.X.A();
    }
    /// <summary>
    /// Only keys present in the reply are copied, so anything missing keeps the value it had after
    /// the reset in LoadCurrentUser.
    /// </summary>
    private void ParseUserInfo(UserInfo user) {
        if (base.U("/json/address")) {
            user.k(this.x());
        }
        if (base.U("/json/created_at")) {
            user.B(this.x());
        }
        if (base.U("/json/login")) {
            user.v(this.x());
        }
        if (base.U("/json/enterprise/id")) {
            user.S(this.x());
        }
        if (base.U("/json/id")) {
            user.D(this.x());
        }
        if (base.U("/json/max_upload_size")) {
            user.x(this.rr());
        }
        if (base.U("/json/modified_at")) {
            user.n(this.x());
        }
        if (base.U("/json/name")) {
            user.H(this.x());
        }
        if (base.U("/json/phone")) {
            user.y(this.x());
        }
        if (base.U("/json/role")) {
            user.M(this.ParseRole(this.x()));
        }
        if (base.U("/json/status")) {
            user.r(this.ParseStatus(this.x()));
        }
        // The tag array is turned into one comma-separated string before it is stored.
        if (base.U("/json/my_tags")) {
            StringList tags = new StringList();
            this.B(tags);
            this.jw(tags, ",", this.X);
            user.E(this.X.A());
        }
        if (base.U("/json/space_amount")) {
            user.g(this.rr());
        }
        if (base.U("/json/space_used")) {
            user.z(this.rr());
        }
    }
    /// <summary>
    /// Entries are addressed from 1, so the loop runs from 1 to the count inclusive.
    /// </summary>
    private void ParseMetadataEntries() {
        TextBuffer2 path = new TextBuffer2();
        this.H("/json/entries");
        int count = base.n();
        int index = 1;
        while (index <= count) {
            path.y("/json/entries/[%d]", new Object[]{index});
            this.ParseMetadataInstance(path.A());
            index++;
        }
    }
    /// <summary>
    /// Reads the $parent, $scope and $template of one instance, then turns each other key into a
    /// MetadataOperation, which is added to metadata and reported through FireMetadataList. The
    /// parent is given the client's prefix form. Example: "file_123" becomes "f:123" and "folder_5"
    /// becomes "d:5".
    /// </summary>
    private void ParseMetadataInstance(string path) {
        TextBuffer2 parent = new TextBuffer2();
        TextBuffer2 scope = new TextBuffer2();
        TextBuffer2 template = new TextBuffer2();
        this.p(path, "/$parent");
        parent.W(this.x());
        parent.n("file_", "f:");
        parent.n("folder_", "d:");
        this.p(path, "/$scope");
        scope.W(this.x());
        this.p(path, "/$template");
        template.W(this.x());
        this.H(path);
        JsonNode2 node = base.j.q().F();
        while (node != null) {
            // Keys that begin with "$" are the instance's own attributes and are not stored as
            // entries.
            if (this.n("$", node.r(), 1) != 0) {
                MetadataOperation item = new MetadataOperation();
                item.v(parent.A());
                item.S(scope.A());
                item.I(template.A());
                item.F(node.r());
                this.ParseMetadataValue(node, item);
                this.metadata.Add(item);
                this.FireMetadataList(item.O(), item.L(), item.y(), item.T(), item.I(), item.q());
            }
            node=node.k();
        }
    }
    /// <summary>
    /// Node kinds 2 and 4 keep the text with the default value type; kind 3 is marked type 1, kind
    /// 1 is marked type 2 with its non-empty child values joined by commas, and kind 5 leaves the
    /// value unset. Any other kind raises 600.
    /// </summary>
    private void ParseMetadataValue(JsonNode2 node, MetadataOperation item) {
        switch (node.y()) {
        case 2:
        case 4:
            item.g(node.p());
            break;
        case 5:
            break;
        case 3:
            item.B(1);
            item.g(node.p());
            break;
        case 1:
            item.B(2);
            TextBuffer2 values = new TextBuffer2();
            JsonNode2 child = node.F();
            while (child != null) {
                if (((StringHelper)this).W(child.p()) > 0) {
                    if (values.g() > 0) {
                        values.n(',');
                    }
                    values.U(child.p());
                }
                child=child.k();
            }
            item.g(values.A());
            break;
        default:
            throw new ApiException2(600, "Could not parse metadata item type.");
        }
    }
    /// <summary>
    /// Entries of type "web_link" are skipped, so the size of resources can be smaller than the
    /// entry count.
    /// </summary>
    private void ParseResourceEntries(string fileId) {
        TextBuffer2 path = new TextBuffer2();
        this.H("/json/entries");
        int count = base.n();
        int index = 1;
        while (index <= count) {
            path.y("/json/entries/[%d]", new Object[]{index});
            this.p(path.A(), "/type");
            if (((StringHelper)this).x("web_link", this.x()) != 0) {
                ResourceItem item = new ResourceItem();
                item.v(fileId);
                this.ParseResource(path.A(), item);
                this.resources.Add(item);
                this.FireResourceList(item.CA(), item.Cx(), item.J(), item.bN(), item.p(), item.Cq(), item.bA(), item.bx(), item.I(), item.z(), item.bq(), item.CW());
            }
            index++;
        }
    }
    /// <summary>
    /// The type decides the kind and the ID form: "file_version" and types beginning with "file"
    /// become 0, "folder" becomes 1, and anything else raises 600. A version's /id is stored
    /// through jL, so the item keeps the ID set by its caller. Other IDs get "f:" or "d:" from the
    /// kind, and a parent ID always gets "d:".
    /// </summary>
    private void ParseResource(string path, ResourceItem item) {
        TextBuffer2 text = new TextBuffer2();
        this.p(path, "/type");
        text.W(this.x());
        bool isVersion = text.F("file_version");
        if (isVersion || text.tt("file")) {
            item.jS(0);
        }
        else if (text.F("folder")) {
            item.jS(1);
        }
        else {
            throw new ApiException2(600, "Couldn\'t parse resource; unsupported type.");
        }
        if (this.v(path, "/content_created_at") && !this.rt()) {
            item.F(this.x());
        }
        if (this.v(path, "/content_modified_at") && !this.rt()) {
            item.E(this.x());
        }
        if (this.v(path, "/created_by/login")) {
            item.B(this.x());
        }
        if (this.v(path, "/created_at") && !this.rt()) {
            item.p(this.x());
        }
        if (this.v(path, "/description")) {
            item.g(this.x());
        }
        if (this.v(path, "/etag") && !this.rt()) {
            item.x(this.x());
        }
        if (this.v(path, "/expires_at") && !this.rt()) {
            item.D(this.x());
        }
        if (this.v(path, "/sha1")) {
            item.W(this.x());
        }
        if (this.v(path, "/id")) {
            if (isVersion) {
                item.jL(this.x());
            }
            else {
                item.v(this.AddIdPrefix(this.x(), item.bN() == 0));
            }
        }
        if (this.v(path, "/modified_by/login")) {
            item.U(this.x());
        }
        if (this.v(path, "/modified_at")) {
            item.S(this.x());
        }
        if (this.v(path, "/name")) {
            item.L(this.x());
        }
        if (this.v(path, "/owned_by/login")) {
            item.r(this.x());
        }
        if (this.v(path, "/parent/id")) {
            item.c(this.AddIdPrefix(this.x(), false));
        }
        if (this.v(path, "/purged_at") && !this.rt()) {
            item.n(this.x());
        }
        // The shared_link sub-fields are read only when the shared_link value passes the rt()
        // check.
        if (this.v(path, "/shared_link") && !this.rt()) {
            if (this.v(path, "/shared_link/url")) {
                item.z(this.x());
            }
            if (this.v(path, "/shared_link/effective_access")) {
                item.jF(this.ParseLinkAccess(this.x()));
            }
            if (this.v(path, "/shared_link/permissions/can_download")) {
                item.jE(base.z());
            }
            if (this.v(path, "/shared_link/download_url") && !this.rt()) {
                item.jB(this.x());
            }
            if (this.v(path, "/shared_link/unshared_at") && !this.rt()) {
                item.jp(this.x());
            }
            if (this.v(path, "/shared_link/is_password_enabled")) {
                item.jg(base.z());
            }
        }
        if (this.v(path, "/size")) {
            item.jx(this.rr());
        }
        if (this.v(path, "/sync_state")) {
            item.jD(this.ParseSyncState(this.x()));
        }
        if (this.v(path, "/tags")) {
            StringList tags = new StringList();
            this.B(tags);
            this.jw(tags, ",", text);
            item.jW(text.A());
        }
        if (this.v(path, "/item_status")) {
            // The flag is set true for any item_status other than "active".
            item.jv(((StringHelper)this).x("active", this.x()) != 0);
        }
        if (this.v(path, "/trashed_at") && !this.rt()) {
            item.jU(this.x());
        }
        // For files, the current version ID is also taken from file_version.
        if (this.v(path, "/file_version/id")) {
            item.jL(this.x());
        }
    }
    /// <summary>
    /// Create and copy replies carry /json/id, and upload replies carry the new item as the first
    /// element of entries; the ID is prefixed according to isFile.
    /// </summary>
    private string ParseResultId(bool isFile) {
        if (base.U("/json/id")) {
            return this.AddIdPrefix(this.x(), isFile);
        }
        else if (this.v("/json/entries", "/[1]/id")) {
            return this.AddIdPrefix(this.x(), isFile);
        }
        else {
            throw new ApiException2(600, "Cannot parse resource Id from response.");
        }
    }
    /// <summary>
    /// Stores the session status URL and expiry, the part size in o, and the resume offset qxz as
    /// part_size times num_parts_processed. Example: a part size of 1000 with 3 parts processed
    /// gives qxz 3000.
    /// </summary>
    private void ParseUploadSession() {
        this.H("/json/session_endpoints/status");
        this.resumeUrl.W(this.x());
        this.H("/json/session_expires_at");
        this.uploadExpDate.W(this.x());
        this.H("/json/part_size");
        this.o=this.rf();
        this.H("/json/num_parts_processed");
        this.qxz=this.o * this.rr();
    }
    /// <summary>
    /// Builds the prefixed ID in the shared buffer X. Example: ("55", true) gives "f:55".
    /// </summary>
    private string AddIdPrefix(string id, bool isFile) {
        this.X.W(isFile ? "f:" : "d:");
        this.X.U(id);
        return this.X.A();
    }
    /// <summary>
    /// Opens a chunked upload session with the JSON attributes and loads the session details from
    /// the reply.
    /// </summary>
    private void CreateUploadSession(string url, string body) {
        this.skipQueryParams=true;
        this.yj("application/json");
        this.js(url, 2, body);
        this.ParseUploadSession();
    }
    /// <summary>
    /// Collects the uploaded part entries into one comma-separated list, page by page. The page
    /// buffer is used twice: it is first cut down to the text inside the entries brackets, then
    /// ComputeNextOffset replaces it with the next offset, and an empty buffer ends the loop.
    /// </summary>
    private void ListUploadedParts(TextBuffer2 parts) {
        TextBuffer2 url = new TextBuffer2();
        this.cN(this.resumeUrl.A(), "ResumeURL must be set before attempting to retrieve list of already uploaded fragments.");
        url.W(this.resumeUrl.A());
        url.U("/parts");
        this.yj("");
        parts.E();
        TextBuffer2 page = new TextBuffer2();
        do {
            this.skipQueryParams=true;
            if (page.g() > 0) {
                this.cD("offset", page.A());
            }
            this.js(url.A(), 1, "");
            base.j.I(true);
            if (!this.D("/json/entries", page)) {
                throw new ApiException2(600, "Failed to commit resumable upload.");
            }
            page.W(page.th('[') + 1, page.tG(']'));
            page.v();
            if (parts.g() > 0) {
                parts.n(',');
            }
            parts.U(page.A());
            this.ComputeNextOffset(page);
        }while(page.g() > 0);
    }
    /// <summary>
    /// An item that is not a file returns at once, as does a replace with no data. The upload is
    /// chunked when resuming or when base.s is set and the size is above zero; otherwise it is a
    /// single multipart request. A chunked upload creates a session unless it is resuming, hands
    /// the data to jt, sends a Digest header with the SHA-1 of the whole content, collects the part
    /// list and commits it. The finally block undoes the temp file, content type, headers, qye and
    /// request state whatever the outcome.
    /// </summary>
    private void UploadResource(ResourceItem item, bool replace) {
        bool resuming = base.s && this.qxz > 0L;
        // A resume needs the session URL from an earlier session, because no new session is
        // created on that path.
        if (resuming && this.resumeUrl.g() == 0) {
            throw new ApiException2(609, "UploadSessionId must be set before attempting to resume an upload.");
        }
        this.cp();
        TextBuffer2 tempFile = new TextBuffer2();
        bool usedTempFile = false;
        long size = this.Di(this.uploadData);
        // The non-short-circuit & still evaluates both sides; the result is the same as &&, since
        // both are plain comparisons.
        if (item.bN() != 0 || (size == 0L & replace)) {
            return;
        }
        // When ce() is true, the source is first copied to a temp file, and the size is taken from
        // that file.
        if ((size > 0L || this.qyc != null) && this.ce()) {
            this.Dt(tempFile);
            this.A(tempFile.A(), true, this.uploadData, this.qyc);
            usedTempFile=true;
            size=this.DF(tempFile.A());
        }
        bool chunked = resuming || (base.s && size > 0L);
        long streamPosition = -1L;
        // A stream sent in chunks has its position recorded so it can be passed to DP before
        // hashing.
        if (chunked && !usedTempFile && this.qyc != null) {
            streamPosition=this.cy();
        }
        bool streamFlag = this.Fr();
        TextBuffer2 savedContentType = new TextBuffer2();
        TextBuffer2 savedHeaders = new TextBuffer2();
        try {
            savedContentType.W(this.mJ());
            savedHeaders.W(this.xR());
            this.cb();
            // qye stays true for the whole upload so that SendUploadRequest skips cb() between the
            // requests of a session.
            this.qye=true;
            TextBuffer2 attributes = new TextBuffer2();
            if (!resuming) {
                this.W();
                this.rqz.Ta();
                // A replace addresses an existing file by ID in the URL, so name and parent are
                // written only for new files.
                if (!replace) {
                    this.I(chunked ? "file_name" : "name", item.Cx());
                }
                if (chunked) {
                    this.B("file_size", size);
                    if (!replace) {
                        this.I("folder_id", this.StripIdPrefix(item.CJ()));
                    }
                }
                else {
                    this.q("content_modified_at", this.clientModifiedTime.A(), 2);
                    if (!replace) {
                        this.q("content_created_at", this.clientCreatedTime.A(), 2);
                        this.rqz.F("parent");
                        this.rqz.Ta();
                        this.I("id", this.StripIdPrefix(item.CJ()));
                        this.rqz.TI();
                    }
                }
                this.rqz.TI();
                attributes.W(this.rqz.T());
                // An attributes object with nothing in it is dropped, so UploadSimple sends no
                // attributes part.
                if (attributes.F("{}")) {
                    attributes.E();
                }
            }
            TextBuffer2 url = new TextBuffer2();
            url.W("https://upload.box.com/api/2.0/files");
            if (replace && !resuming) {
                url.q("/%s", new Object[]{this.StripIdPrefix(item.CA())});
            }
            if (chunked) {
                if (!resuming) {
                    url.U("/upload_sessions");
                    this.CreateUploadSession(url.A(), attributes.A());
                }
                if (streamPosition > -1L) {
                    this.Nh(false);
                }
                this.jt(size, this.uploadData, tempFile.A());
                TextBuffer2 headers = new TextBuffer2();
                TextBuffer2 digest = new TextBuffer2();
                this.DP(streamPosition);
                // digest first holds the whole-file hash for the Digest header; ListUploadedParts
                // then clears it and refills it with the parts list, after the header text has
                // already been set.
                this.ComputeSha1(null, tempFile.A(), streamFlag, true, digest);
                headers.y("Digest: sha=%s\r\n", new Object[]{digest.A()});
                if (replace && ((StringHelper)this).W(item.I()) > 0) {
                    headers.q("If-Match: %s\r\n", new Object[]{item.I()});
                }
                this.yE(headers.A());
                this.ListUploadedParts(digest);
                this.yj("application/json");
                this.W();
                this.rqz.Ta();
                // The commit body has an optional attributes object with content_modified_at and a
                // "parts" array built from the collected part entries. It is sent to the session
                // URL plus "/commit".
                if (this.clientModifiedTime.g() > 0) {
                    this.rqz.F("attributes");
                    this.rqz.Ta();
                    this.I("content_modified_at", this.clientModifiedTime.A());
                    this.rqz.TI();
                }
                this.rqz.F("parts");
                this.rqz.TC();
                this.rqz.M(digest.A());
                this.rqz.TJ();
                this.rqz.TI();
                url.W(this.resumeUrl.A());
                url.U("/commit");
                this.skipQueryParams=true;
                this.js(url.A(), 2, this.rqz.T());
            }
            else {
                url.U("/content");
                this.UploadSimple(url.A(), item.Cx(), replace ? item.I() : "", attributes, tempFile.A());
            }
        }
        finally {
            if (usedTempFile) this.Dg(tempFile.A());
            this.yj(savedContentType.A());
            this.yE(savedHeaders.A());
            this.qye=false;
            this.ClearRequestState();
            this.Nh(streamFlag);
        }
    }
    /// <summary>
    /// Any ApiException2 from the size request is caught, so callers get -1 instead of an error; a
    /// non-file ID also returns -1 without a request.
    /// </summary>
    private long GetFileSize(string fileId, string version) {
        long size = -1L;
        if (!this.IsFileId(fileId)) {
            return size;
        }
        TextBuffer2 url = new TextBuffer2();
        this.BuildResourceUrl("", fileId, url);
        this.cy("version", version);
        this.cD("fields", "size");
        try {
            this.js(url.A(), 1, "");
            if (base.U("/json/size")) {
                size=this.rr();
            }
        }
        catch (ApiException2) {
        }
        return size;
    }
    /// <summary>
    /// Sends the item's fields with method code 5 and an If-Match header when the item has an etag.
    /// nameOnly writes just the name; otherwise the body also holds description, tags split on
    /// commas, and sync_state for folders. A parent is added whenever the item has one. The default
    /// field list is requested, so the reply can be parsed as a full resource.
    /// </summary>
    private void UpdateResourceInfo(ResourceItem item, bool nameOnly) {
        TextBuffer2 value = new TextBuffer2();
        this.W();
        this.rqz.Ta();
        value.W(this.StripIdPrefix(item.CJ()));
        if (value.g() > 0) {
            this.rqz.F("parent");
            this.rqz.Ta();
            this.I("id", value.A());
            this.rqz.TI();
        }
        if (nameOnly) {
            this.q("name", item.Cx(), 2);
        }
        else {
            StringList tags = new StringList();
            this.I("name", item.Cx());
            this.I("description", item.J());
            this.jV(item.bM(), ",", tags);
            this.U("tags", tags, 2);
            if (item.bN() == 1) {
                // The value buffer, which held the parent ID, is reused for the sync state name.
                this.FormatSyncState(item.bR(), value);
                this.q("sync_state", value.A(), 2);
            }
        }
        this.rqz.TI();
        TextBuffer2 url = new TextBuffer2();
        TextBuffer2 headers = new TextBuffer2();
        TextBuffer2 savedHeaders = new TextBuffer2();
        this.BuildResourceUrl("", item.CA(), url);
        savedHeaders.W(this.xR());
        if (((StringHelper)this).W(item.I()) > 0) {
            headers.y("If-Match: %s\r\n", new Object[]{item.I()});
        }
        try {
            this.skipQueryParams=true;
            this.yE(headers.A());
            this.cD("fields", this.defaultResourceFields.A());
            this.js(url.A(), 5, this.rqz.T());
        }
        finally {
            this.yE(savedHeaders.A());
            this.ClearRequestState();
        }
    }
    /// <summary>
    /// Removing writes the shared_link field through x. Creating writes access, unshared_at and a
    /// password. A stored password of "null" is written through x instead of as text, and the
    /// permissions object is written only when access is not 2 (collaborators). The request asks
    /// only for the shared_link field of the reply.
    /// </summary>
    private void SetSharedLink(string resourceId, bool remove) {
        this.W();
        this.rqz.Ta();
        if (remove) {
            this.x("shared_link");
        }
        else {
            TextBuffer2 access = new TextBuffer2();
            this.FormatLinkAccess(this.createLinkAccess, access);
            this.rqz.F("shared_link");
            this.rqz.Ta();
            this.I("access", access.A());
            this.q("unshared_at", this.createLinkExpiration.A(), 2);
            if (this.createLinkPassword.F("null")) {
                this.x("password");
            }
            else if (this.createLinkPassword.g() > 0) {
                this.I("password", this.createLinkPassword.A());
            }
            if (this.createLinkAccess != 2) {
                this.rqz.F("permissions");
                this.rqz.Ta();
                this.A("can_download", this.createLinkAllowDownloads);
                this.rqz.TI();
            }
            this.rqz.TI();
        }
        this.rqz.TI();
        TextBuffer2 url = new TextBuffer2();
        this.BuildResourceUrl("", resourceId, url);
        this.cD("fields", "shared_link");
        this.skipQueryParams=true;
        this.js(url.A(), 5, this.rqz.T());
    }
    /// <summary>
    /// Builds a multipart body with an optional JSON "attributes" part ahead of the "file" part.
    /// The file content comes from the first available source: the temp file, the stream qyc, the
    /// name from A(), or uploadData. The body is either written to uploadTempFile and sent from
    /// there, or built in memory and sent with its length. The content type names the boundary of
    /// this body, and hashSimpleUploads adds a Content-MD5 header holding the value from
    /// ComputeSha1.
    /// </summary>
    private void UploadSimple(string url, string fileName, string etag, TextBuffer2 attributes, string localFile) {
        TextBuffer2 headers = new TextBuffer2();
        if (this.hashSimpleUploads) {
            TextBuffer2 hash = new TextBuffer2();
            this.ComputeSha1(null, localFile, false, false, hash);
            headers.y("Content-MD5: %s\r\n", new Object[]{hash.A()});
        }
        // An etag is passed only when replacing, so the replace succeeds only if the file is
        // unchanged.
        if (((StringHelper)this).W(etag) > 0) {
            headers.q("If-Match: %s\r\n", new Object[]{etag});
        }
        this.multipart.H();
        if (attributes.g() > 0) {
            MultipartPart attributesPart = new MultipartPart();
            attributesPart.O(4);
            attributesPart.Qy("Content-Disposition: form-data; name=\"attributes\"\r\nContent-Type: application/json\r\n");
            attributesPart.Qa(Base64Utility.Fj(attributes.A()));
            this.multipart.TJ().Add(attributesPart);
        }
        MultipartPart filePart = new MultipartPart();
        if (((StringHelper)this).W(localFile) > 0) {
            filePart.Qh(localFile);
        }
        else if (this.qyc != null) {
            filePart.QG(this.qyc);
        }
        else if (base.Q.k() > 0) {
            filePart.Qh(this.A());
        }
        else if (this.uploadData.D() > 0) {
            filePart.rah = this.uploadData.B();
        }
        TextBuffer2 disposition = new TextBuffer2();
        disposition.y("Content-Disposition: form-data; name=\"file\"; filename=\"%s\"\r\nContent-Type: application/octet-stream\r\n", new Object[]{fileName});
        filePart.O(4);
        filePart.Qy(disposition.A());
        this.multipart.TJ().Add(filePart);
        bool useTempFile = false;
        try {
            if (this.uploadTempFile.g() > 0) {
                useTempFile=true;
                this.multipart.J(this.uploadTempFile.A());
                this.multipart.y();
                this.T(this.uploadTempFile.A());
            }
            else {
                this.multipart.p();
            }
            TextBuffer2 contentType = new TextBuffer2();
            contentType.y("multipart/form-data; boundary=\"%s\"", new Object[]{this.multipart.z()});
            this.yj(contentType.A());
            this.yE(headers.A());
            this.skipQueryParams=true;
            // The temp-file path reports the file's size and sends an empty body argument, while
            // the in-memory path passes the bytes straight to SendUploadRequest.
            if (useTempFile) {
                this.Dj(this.DF(this.uploadTempFile.A()));
                this.js(url, 2, "");
            }
            else {
                byte[] body = this.multipart.TM();
                this.Dj(body.Length);
                this.SendUploadRequest(url, 2, body, body.Length, true);
            }
        }
        finally {
            if (useTempFile) this.Dg(this.uploadTempFile.A());
        }
    }
    /// <summary>
    /// Sends one chunk to the session URL with method code 5. The Content-Range covers bytes qxz to
    /// qxz plus the chunk length minus 1, out of the total, and the Digest header holds that
    /// chunk's own SHA-1. qxz advances only after the send returns. Example: qxz 0, chunk 1000,
    /// total 2500 gives "bytes 0-999/2500" and then qxz 1000.
    /// </summary>
    protected internal override void jQ(ByteBuffer3 chunk, long totalSize) {
        this.skipQueryParams=true;
        TextBuffer2 digest = new TextBuffer2();
        TextBuffer2 headers = new TextBuffer2();
        this.ComputeSha1(chunk, "", false, true, digest);
        headers.y("Content-Range: bytes %lld-%lld/%lld\r\nDigest: sha=%s\r\n", new Object[]{this.qxz, this.qxz + chunk.D() - 1L, totalSize, digest.A()});
        this.yE(headers.A());
        this.yj("application/octet-stream");
        this.SendUploadRequest(this.resumeUrl.A(), 5, chunk.B(), chunk.D(), true);
        this.qxz+=chunk.D();
    }
    /// <summary>
    /// Starts from the given URL and adds the user query parameters unless skipQueryParams is set.
    /// Any query already in the URL is split off into separate name=value pairs, which go through
    /// cD like the user parameters. The URL is then rebuilt from everything in qyd: '?' before the
    /// first pair and '&amp;' before each later one.
    /// </summary>
    private void BuildRequestUrl(String url, TextBuffer2 result) {
        result.W(url);
        result.n();
        if (!this.skipQueryParams) {
            int paramIndex = 0;
            while (paramIndex < this.queryParams.Count) {
                HeaderPair param = (HeaderPair)this.queryParams[paramIndex];
                this.cD(param.B(), param.n());
                paramIndex++;
            }
        }
        int queryStart = result.th('?');
        if (queryStart > -1) {
            StringList pairs = new StringList();
            this.jV(result.tA(queryStart + 1), "&", pairs);
            result.W(0, queryStart);
            TextBuffer2 name = new TextBuffer2();
            TextBuffer2 value = new TextBuffer2();
            int pairIndex = 0;
            while (pairIndex < pairs.r()) {
                name.W(pairs.F(pairIndex));
                int separator = name.th('=');
                // A missing "=" or one at the very end leaves the value empty and the text before
                // it as the name.
                if (separator < 0 || !(separator < name.g() - 1)) {
                    value.E();
                    if (separator > 0) name.W(0, separator);
                }
                else if (separator > 0) {
                    value.W(name.tA(separator + 1));
                    name.W(0, separator);
                }
                else {
                    pairIndex++;
                    continue;
                }
                this.cD(name.A(), value.A());
                pairIndex++;
            }
        }
        int index = 0;
        while (index < this.qyd.Count) {
            HeaderPair param = (HeaderPair)this.qyd[index];
            result.n((index > 0) ? '&' : '?');
            result.tx(param.B());
            result.n('=');
            result.tx(param.n());
            index++;
        }
    }
    /// <summary>
    /// A negative length means "use the whole array". While the OAuth client reports true from g()
    /// and no explicit token is stored, it supplies the token, refreshing first when H() is true.
    /// omitContentType blanks the content type for this call only. The finally block restores it,
    /// calls cb() unless a session upload holds qye, and clears the per-request flags.
    /// </summary>
    protected internal override void SendUploadRequest(string url, int method, byte[] data, int length, bool flag) {
        if (length < 0) {
            length=data.Length;
        }
        if (this.oauth.g() && this.accessToken.g() == 0) {
            if (this.oauth.H()) {
                this.oauth.x(false);
            }
            base.SetAccessToken(this.oauth.p());
        }
        TextBuffer2 requestUrl = new TextBuffer2();
        TextBuffer2 savedContentType = new TextBuffer2();
        try {
            if (this.omitContentType) {
                savedContentType.W(this.mJ());
                this.yj("");
            }
            this.BuildRequestUrl(url, requestUrl);
            this.CZ(requestUrl.A());
            this.E(data, 0, length);
            this.M(method, flag);
        }
        finally {
            // Restores only when a value was saved, which happens only on the omitContentType
            // path.
            if (savedContentType.g() > 0) {
                this.yj(savedContentType.A());
            }
            if (!this.qye) this.cb();
            this.ct();
            this.ClearRequestState();
        }
    }
    /// <summary>
    /// Resets the two local flags and the base state together; while holdRequestState is set, all
    /// of them are left as they are.
    /// </summary>
    protected internal override void ClearRequestState() {
        if (!this.holdRequestState) {
            this.omitContentType=false;
            this.skipQueryParams=false;
            base.ClearRequestState();
        }
    }
    /// <summary>
    /// Reads code and message from the JSON error body, or falls back to a fixed message when the
    /// body cannot be parsed. Authorization texts map to 603 and "[trashed]" maps to 702, which
    /// FetchResource catches to retry on the trash URL; anything else is 600. The method always
    /// throws.
    /// </summary>
    protected internal override void ParseErrorResponse(TextBuffer2 response) {
        TextBuffer2 message = new TextBuffer2();
        base.k();
        try {
            base.j.D(response.A());
            base.j.TT();
            base.j.r("/json/code");
            message.y("Server Error [%s]", new Object[]{this.x()});
            if (base.U("/json/message")) {
                message.q(": %s", new Object[]{this.x()});
            }
        }
        catch (Exception) {
            message.W("Unable to parse the response error from the received data.");
        }
        if (message.ty("unauthorized") || message.ty("invalid_grant") || message.ty("access_denied_insufficient_permissions")) {
            throw new ApiException2(603, message.A());
        }
        else if (message.ty("[trashed]")) {
            throw new ApiException2(702, message.A());
        }
        else {
            throw new ApiException2(600, message.A());
        }
    }
    /// <summary>
    /// The Fire* methods only forward to the owner's listener, and nothing happens when the owner
    /// does not implement IBoxEventListener.
    /// </summary>
    public override void FireFragmentComplete(int fragmentNumber, int fragmentCount, bool[] interrupt) {
        if (this.listener != null) {
            this.listener.FireFragmentComplete(fragmentNumber, fragmentCount, interrupt);
        }
    }
    public void FireMetadataList(string key, string value, int valueType, string scope, string template, string parentId) {
        if (this.listener != null) {
            this.listener.FireMetadataList(key, value, valueType, scope, template, parentId);
        }
    }
    public void FireResourceList(string resourceId, string name, string description, int resourceType, string createdTime, string modifiedTime, long size, string modifiedBy, string etag, string sharedLink, bool trashed, string versionId) {
        if (this.listener != null) {
            this.listener.FireResourceList(resourceId, name, description, resourceType, createdTime, modifiedTime, size, modifiedBy, etag, sharedLink, trashed, versionId);
        }
    }
}
}
