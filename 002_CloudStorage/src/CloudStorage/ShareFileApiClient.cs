/*
 * Implements a ShareFile REST API client. Each remote operation first checks that AccountSubdomain
 * is set, then stores its arguments in shared buffer fields and calls PerformAction with a numeric
 * action code. PerformAction passes that code through ClearResults, BuildRequestUrl,
 * BuildRequestBody, GetHttpMethod and ExecuteRequest, then parses the JSON reply into result
 * fields or into the items, links, users and permissions lists, raising list events for parsed
 * entries. Uploads go through DoUpload, which either posts the whole file or, on the streamed
 * path, leaves OnChunkSent to post each chunk; downloads first fetch item metadata to learn the
 * size. The request builders read fields rather than parameters, so every field must be set before
 * PerformAction runs, and several are cleared afterwards so they do not leak into later calls.
 */
using System;
using System.IO;
namespace CloudStorage {
/// <summary>
/// The class implements IShareFileEvents itself, so the Fire methods at the bottom can be called on
/// this object; each one only forwards to the events field.
/// </summary>
internal sealed class ShareFileApiClient : ApiClientBase, IShareFileEvents, IBoxRequestHandler, IBoxSessionEvents {
    bool createPermissionNotify;
    bool deleteChildItemsPermanently;
    bool deleteUserCompletely;
    bool forceSync;
    bool includeDeletedItems;
    bool includeExpiredLinks;
    /// <summary>
    /// Offset sent as the skip parameter of a search. ParseSearchResults moves it forward after a
    /// partial page and sets it back to zero otherwise, so repeated SearchItems calls walk through
    /// the pages.
    /// </summary>
    int skipCount;
    /// <summary>
    /// -1 means no maxResults parameter is sent at all. Any other stored value is at least 1,
    /// because SetMaxResults enforces that range.
    /// </summary>
    int maxResults;
    /// <summary>
    /// Set by OnChunkSent when the chunk being posted is the final one. It is sent as finish and
    /// decides whether filehash carries the full-file hash. DoUpload clears it when the upload
    /// ends.
    /// </summary>
    bool isLastChunk;
    /// <summary>
    /// Zero-based chunk number sent as the index parameter. OnChunkSent derives it from the byte
    /// offset qxz before each chunk post.
    /// </summary>
    int chunkIndex;
    /// <summary>
    /// Position in permissions chosen by UpdatePermission. BuildRequestBody reads it for action 22.
    /// </summary>
    int permissionIndex;
    /// <summary>
    /// Byte count of the data being uploaded. Action 7 sends it as fileSize, and LoadUploadData
    /// passes it on. DoUpload sets it back to 0 at the end.
    /// </summary>
    long uploadSize;
    /// <summary>
    /// Filled from FileSizeBytes by action 28 and handed on by DownloadItem before the download
    /// request runs.
    /// </summary>
    long downloadSize;
    /// <summary>
    /// Sent as the recursive query parameter for actions 21 and 22. SetAccessControl and
    /// UpdatePermission set it on every call.
    /// </summary>
    bool recursiveAccess;
    /// <summary>
    /// Settings for new shares. BuildShareJson reads title, expiry, access level, view-only and max
    /// downloads from it, and BuildRequestUrl takes the notify flag from its W().
    /// </summary>
    SharedLink sendLink = new SharedLink();
    /// <summary>
    /// Source of the permission flags for SetAccessControl. The principal and item ids in the JSON
    /// come from currentUserId and currentItemId instead.
    /// </summary>
    PermissionEntry permissionTemplate = new PermissionEntry();
    /// <summary>
    /// Extra query parameters added to every request except chunk posts (action 8). ResetState does
    /// not clear this list.
    /// </summary>
    ResultList queryParams = new ResultList();
    ResultList items = new ResultList();
    ResultList links = new ResultList();
    ResultList permissions = new ResultList();
    ResultList users = new ResultList();
    TextBuffer2 permissionNotifyMessage = new TextBuffer2();
    /// <summary>
    /// Holds the bytes given to SetUploadBytes and also receives downloaded content. ClearResults
    /// empties it before a download (action 9), so an earlier upload payload is gone after
    /// DownloadItem.
    /// </summary>
    ByteBuffer3 dataBuffer = new ByteBuffer3();
    TextBuffer2 listUsersType = new TextBuffer2();
    OAuthClient2 authSession;
    /// <summary>
    /// Chunk target for streamed uploads. Action 7 fills it only on the streamed path, and
    /// SetChunkUri can also set it. When it is set, BuildRequestUrl uses it in preference to
    /// uploadChunkUri for action 8.
    /// </summary>
    TextBuffer2 chunkUri = new TextBuffer2();
    TextBuffer2 accountSubdomain = new TextBuffer2();
    /// <summary>
    /// Raw body sent for chunk posts, share creation and SendRequest. LoadUploadData,
    /// BuildShareJson or SendRequest fills it, and BuildRequestBody sends it only when it is
    /// non-empty.
    /// </summary>
    ByteBuffer3 requestBody = new ByteBuffer3();
    /// <summary>
    /// Bytes of the chunk currently being posted, copied in by OnChunkSent. While it is non-empty,
    /// LoadUploadData sends these bytes instead of reading the whole file.
    /// </summary>
    ByteBuffer3 chunkData = new ByteBuffer3();
    TextBuffer2 accessToken = new TextBuffer2();
    TextBuffer2 uploadChunkUri = new TextBuffer2();
    TextBuffer2 userCompany = new TextBuffer2();
    TextBuffer2 userEmail = new TextBuffer2();
    TextBuffer2 shareSubject = new TextBuffer2();
    TextBuffer2 shareBody = new TextBuffer2();
    TextBuffer2 userFirstName = new TextBuffer2();
    /// <summary>
    /// currentItemId, currentLinkId and currentUserId replace the [ITEMID], [LINKID] and [USERID]
    /// placeholders in the URL. targetId holds a secondary id: the copy target, the new parent, or
    /// the folder of a share request.
    /// </summary>
    TextBuffer2 currentItemId = new TextBuffer2();
    TextBuffer2 targetId = new TextBuffer2();
    TextBuffer2 userLastName = new TextBuffer2();
    TextBuffer2 currentLinkId = new TextBuffer2();
    /// <summary>
    /// Uri of the share created by actions 10, 29, 30 and 31, returned by the share methods.
    /// </summary>
    TextBuffer2 shareUri = new TextBuffer2();
    TextBuffer2 currentUserId = new TextBuffer2();
    /// <summary>
    /// Id read from the reply of copy, create folder, chunk upload and create user. ClearResults
    /// empties it first, so a failed call cannot return the previous call's id.
    /// </summary>
    TextBuffer2 resultId = new TextBuffer2();
    TextBuffer2 newFolderName = new TextBuffer2();
    TextBuffer2 uploadFileName = new TextBuffer2();
    /// <summary>
    /// chunkHash is the MD5 of the current chunk, sent as hash. fileHash is the MD5 of the whole
    /// file, computed once per streamed upload and sent only with the last chunk.
    /// </summary>
    TextBuffer2 chunkHash = new TextBuffer2();
    TextBuffer2 fileHash = new TextBuffer2();
    TextBuffer2 customHttpMethod = new TextBuffer2();
    TextBuffer2 itemPath = new TextBuffer2();
    TextBuffer2 searchQuery = new TextBuffer2();
    TextBuffer2 customRequestPath = new TextBuffer2();
    UserEntry newUser = new UserEntry();
    /// <summary>
    /// Path of the file an upload is staged in. DoUpload creates it from dataBuffer when needed and
    /// clears it afterwards.
    /// </summary>
    TextBuffer2 tempFile = new TextBuffer2();
    /// <summary>
    /// Filled by splitting comma-separated arguments; for example "a1,b2" gives two entries. The
    /// share and bulk-delete builders loop over these lists.
    /// </summary>
    StringList itemIdList = new StringList();
    StringList emailList = new StringList();
    /* constructors */
    private IShareFileEvents events = null;
    public ShareFileApiClient(object parent,object settings): base (parent,settings) { 
        // The parent receives events only when it implements IShareFileEvents. With any other
        // parent, every Fire method does nothing.
        if (parent is IShareFileEvents) events = (IShareFileEvents)parent;
        // The session is built with a null parent and this object as its session event sink. It is
        // then pointed at the ShareFile authorize endpoint with access type mode 3, the same setup
        // ResetState repeats.
        authSession = new OAuthClient2((ApiClientBase)null,settings,(IBoxSessionEvents)this);
        authSession.F("https://secure.sharefile.com/oauth/authorize","","");
        authSession.k().SetAccessTypeMode(3);
        this.ResetState();
    }
    /* methods and event dispatchers */
    private void ResetState() {
        // Defaults: forceSync starts true and maxResults at -1 (no page size). The other fields
        // listed here go to false, zero or empty through their own clear calls. queryParams is not
        // touched here.
        createPermissionNotify = false;
        deleteChildItemsPermanently = false;
        deleteUserCompletely = false;
        downloadSize = 0;
        forceSync = true;
        isLastChunk = false;
        chunkIndex = 0;
        includeDeletedItems = false;
        includeExpiredLinks = false;
        recursiveAccess = false;
        skipCount = 0;
        maxResults = -1;
        uploadSize = 0;
        ya(1);
        yj("application/json");
        sendLink.F();
        permissionNotifyMessage.E();
        permissionTemplate.D();
        newUser.D();
        accountSubdomain.E();
        items.Clear();
        links.Clear();
        listUsersType.E();
        permissions.Clear();
        chunkUri.E();
        users.Clear();
        userCompany.E();
        userEmail.E();
        shareSubject.E();
        shareBody.E();
        userFirstName.E();
        currentItemId.E();
        targetId.E();
        userLastName.E();
        currentLinkId.E();
        shareUri.E();
        currentUserId.E();
        resultId.E();
        uploadChunkUri.E();
        newFolderName.E();
        uploadFileName.E();
        requestBody.S();
        dataBuffer.S();
        chunkData.S();
        chunkHash.E();
        fileHash.E();
        customHttpMethod.E();
        itemPath.E();
        searchQuery.E();
        customRequestPath.E();
        tempFile.E();
        accessToken.E();
        // When G holds, the authorization session is configured again exactly as in the
        // constructor, so a reset does not leave it without an endpoint.
        if (G) {
            authSession.F("https://secure.sharefile.com/oauth/authorize","","");
            authSession.k().SetAccessTypeMode(3);
        }
        itemIdList.S();
        emailList.S();
    }
    /// <summary>
    /// Returns the live object, so changes made through it shape the next share request.
    /// SetSendLink replaces it outright.
    /// </summary>
    public SharedLink GetSendLink() {
        return sendLink;
    }
    public void SetSendLink(SharedLink value) {
        sendLink = value;
    }
    public PermissionEntry GetPermissionTemplate() {
        return permissionTemplate;
    }
    public void SetPermissionTemplate(PermissionEntry value) {
        permissionTemplate = value;
    }
    public string GetAccountSubdomain() {
        return accountSubdomain.A();
    }
    public void SetAccountSubdomain(string value) {
        accountSubdomain.W(value);
    }
    /// <summary>
    /// Storing a token here matters because PerformAction consults authSession only while
    /// accessToken.g() is 0; a token set by hand therefore stops the session from supplying one.
    /// </summary>
    public void SetAccessToken(string value) {
        accessToken.W(value);
        accessToken.ro();
        CP(accessToken.A());
    }
    public string GetAccessToken() {
        return accessToken.A();
    }
    /// <summary>
    /// These getters return the live lists. The next operation of the same kind clears and refills
    /// them, so a caller must copy entries it wants to keep.
    /// </summary>
    public ResultList GetItems() {
        return items;
    }
    public ResultList GetLinks() {
        return links;
    }
    public ResultList GetPermissions() {
        return permissions;
    }
    public ResultList GetUsers() {
        return users;
    }
    public ResultList GetQueryParams() {
        return queryParams;
    }
    public string GetChunkUri() {
        return chunkUri.A();
    }
    public void SetChunkUri(string value) {
        chunkUri.W(value);
    }
    public int GetSkipCount() {
        return skipCount;
    }
    public void SetSkipCount(int value) {
        skipCount = value;
    }
    public int GetMaxResults() {
        return maxResults;
    }
    /// <summary>
    /// Accepts -1 or any value of 1 or more. For example 0 or -5 throws error 202 and keeps the
    /// previous value; 25 limits each search page to 25 results.
    /// </summary>
    public void SetMaxResults(int value) {
        if (value != -1 && value < 1) 
            throw new ApiException2(202,"Invalid values.");
        maxResults = value;
    }
    /// <summary>
    /// This is the same buffer that downloads fill, so after DownloadItem it returns the downloaded
    /// content.
    /// </summary>
    public byte[] GetUploadBytes() {
        return dataBuffer.B();
    }
    public void SetUploadBytes(byte[] value) {
        dataBuffer.T(value);
    }
    public OAuth2Config GetAuthorizationSession() {
        return authSession.k();
    }
    /// <summary>
    /// Base state is reset first, then the fields of this client.
    /// </summary>
    public override void Reset() {
        base.Reset();
        ResetState();
    }
    protected internal override string GetSettingValue(RequestArgs args) {
        // Each named setting has two branches. When args.H() holds, the current value is returned
        // as text, with flags written as "True" or "False". Otherwise the value from args is
        // stored and an empty string is returned.
        if (args.F("IncludeDeletedItems")) {
            if (args.H()) 
                return (includeDeletedItems ? "True" : "False");
            else {
                includeDeletedItems = args.J();
                return "";
            }
        }
        else if (args.F("IncludeExpiredLinks")) {
            if (args.H()) 
                return (includeExpiredLinks ? "True" : "False");
            else {
                includeExpiredLinks = args.J();
                return "";
            }
        }
        else if (args.F("DeleteUserCompletely")) {
            if (args.H()) 
                return (deleteUserCompletely ? "True" : "False");
            else {
                deleteUserCompletely = args.J();
                return "";
            }
        }
        else if (args.F("ListUsersType")) {
            if (args.H()) 
                return listUsersType.A();
            else {
                listUsersType.W(args.U());
                return "";
            }
        }
        else if (args.F("CreatePermissionNotify")) {
            if (args.H()) 
                return (createPermissionNotify ? "True" : "False");
            else {
                createPermissionNotify = args.J();
                return "";
            }
        }
        else if (args.F("CreatePermissionNotifyMessage")) {
            if (args.H()) 
                return permissionNotifyMessage.A();
            else {
                permissionNotifyMessage.W(args.U());
                return "";
            }
        }
        else if (args.F("DeleteChildItemsPermanently")) {
            if (args.H()) 
                return (deleteChildItemsPermanently ? "True" : "False");
            else {
                deleteChildItemsPermanently = args.J();
                return "";
            }
        }
        else if (args.F("ForceSync")) {
            if (args.H()) 
                return (forceSync ? "True" : "False");
            else {
                forceSync = args.J();
                return "";
            }
        }
        else if (args.F("SearchPageSize")) {
            // Goes through GetMaxResults and SetMaxResults, so the page size shares the
            // -1-or-at-least-1 rule: "0" throws and "-1" removes the maxResults parameter.
            if (args.H()) 
                return GetMaxResults() + "";
            else {
                SetMaxResults(args.L());
                return "";
            }
        }
        else if (authSession != null && authSession.k(args))
            return authSession.T(args);
        else if (args.F("LogLevel")) {
            // This branch is reached only when authSession has not claimed the setting, because
            // its k(args) test comes first. On the storing branch the value is passed to
            // authSession as well and then to base, so both receive the new level.
            if (args.H()) 
                return base.GetSettingValue(args);
            else
            {
                authSession.T(args);
                return base.GetSettingValue(args);
            }
        }
        else 
            return base.GetSettingValue(args);
    }
    /// <summary>
    /// Entries are stored with false as the last argument of L. BuildRequestUrl adds them to every
    /// request except chunk posts.
    /// </summary>
    public void AddQueryParam(string name,string value) {
        L(queryParams,name,value,false);
    }
    /// <summary>
    /// PerformAction calls authSession.x(false) only when authSession.H() holds; this method always
    /// calls it with true. It then copies authSession.p() into base.X and hands it to CP, the same
    /// steps PerformAction uses.
    /// </summary>
    public void RefreshAccessToken() {
        authSession.x(true);
        base.X.W(authSession.p());
        base.X.ro();
        CP(base.X.A());
    }
    /// <summary>
    /// fileName is stored in targetId and sent as the targetid query parameter of action 1. The
    /// returned value is the /json/id of the reply.
    /// </summary>
    public string CopyItem(string id,string fileName) {
        string functionReturnValue = "";
        CheckAccountSubdomain();
        cN(id,"Item id must be set before calling this method.");
        currentItemId.W(id);
        targetId.W(fileName);
        PerformAction(1);
        functionReturnValue = resultId.A();
        return functionReturnValue;
    }
    /// <summary>
    /// parentId may be empty but not null: null throws 202 before anything is sent. The name goes
    /// into the JSON body of action 2 and the parent into the URL.
    /// </summary>
    public string CreateFolder(string name,string parentId) {
        string functionReturnValue = "";
        CheckAccountSubdomain();
        cN(name,"Folder name must be set before calling this method.");
        if (parentId == null) {
            throw new ApiException2(202,"Parent id can not be null when calling this method.");
        }
        newFolderName.W(name);
        currentItemId.W(parentId);
        PerformAction(2);
        functionReturnValue = resultId.A();
        return functionReturnValue;
    }
    /// <summary>
    /// itemIds is comma-separated, e.g. "a1,b2". itemIdList is emptied in finally, so a failing
    /// request does not leave ids behind for the next share or bulk delete.
    /// </summary>
    public string ShareItems(string itemIds) {
        string functionReturnValue = "";
        CheckAccountSubdomain();
        cN(itemIds,"ItemIds must be set before calling this method.");
        this.jV(itemIds,",",itemIdList);
        try {
            PerformAction(10);
        } finally {
            itemIdList.S();
        } /*end try-finally*/
        functionReturnValue = shareUri.A();
        return functionReturnValue;
    }
    /// <summary>
    /// emailList is emptied before it is filled, so addresses do not pile up across calls;
    /// itemIdList is emptied after the request. body is not passed to cN, so it may be empty.
    /// Action 30 builds the email variant of the Send share.
    /// </summary>
    public string SendShareEmail(string itemIds,string emails,string subject,string body) {
        string functionReturnValue = "";
        CheckAccountSubdomain();
        cN(itemIds,"ItemIds must be set before calling this method.");
        cN(emails,"Emails must be set before calling this method.");
        cN(subject,"Subject must be set before calling this method.");
        shareSubject.W(subject);
        shareBody.W(body);
        this.jV(itemIds,",",itemIdList);
        emailList.S();
        this.jV(emails,",",emailList);
        try {
            PerformAction(30);
        } finally {
            itemIdList.S();
        } /*end try-finally*/
        functionReturnValue = shareUri.A();
        return functionReturnValue;
    }
    /// <summary>
    /// The folder id goes into targetId, and action 29 builds a Request share whose body names the
    /// folder as Parent.
    /// </summary>
    public string RequestShare(string folderId) {
        string functionReturnValue = "";
        CheckAccountSubdomain();
        cN(folderId,"FolderId must be set before calling this method.");
        targetId.W(folderId);
        PerformAction(29);
        functionReturnValue = shareUri.A();
        return functionReturnValue;
    }
    /// <summary>
    /// Same as RequestShare but through action 31. Its body uses FolderId instead of Parent and
    /// adds the Emails, Subject and Body fields.
    /// </summary>
    public string RequestFolderShare(string folderId,string emails,string subject,string body) {
        string functionReturnValue = "";
        CheckAccountSubdomain();
        cN(folderId,"FolderId must be set before calling this method.");
        cN(emails,"Emails must be set before calling this method.");
        cN(subject,"Subject must be set before calling this method.");
        targetId.W(folderId);
        shareSubject.W(subject);
        shareBody.W(body);
        emailList.S();
        this.jV(emails,",",emailList);
        PerformAction(31);
        functionReturnValue = shareUri.A();
        return functionReturnValue;
    }
    /// <summary>
    /// company may be empty but not null. The four values are staged in newUser for the action 16
    /// body, and newUser is cleared in finally whether or not the request succeeds.
    /// </summary>
    public string CreateUser(string firstName,string lastName,string email,string company) {
        string functionReturnValue = "";
        CheckAccountSubdomain();
        cN(firstName,"FirstName must be set before calling this method.");
        cN(lastName,"LastName must be set before calling this method.");
        cN(email,"Email must be set before calling this method.");
        if (company == null) {
            throw new ApiException2(202,"Company can not be null when calling this method.");
        }
        newUser.g(firstName);
        newUser.U(lastName);
        newUser.D(email);
        newUser.M(company);
        try {
            PerformAction(16);
        } finally {
            newUser.D();
        } /*end try-finally*/
        functionReturnValue = resultId.A();
        return functionReturnValue;
    }
    /// <summary>
    /// The permission body is built from permissionTemplate's flags, with this user and folder as
    /// principal and item, and recursive goes into the URL.
    /// </summary>
    public void SetAccessControl(string folderId,string userId,bool recursive) {
        CheckAccountSubdomain();
        cN(folderId,"Folder id must be set before calling this method.");
        cN(userId,"User id must be set before calling this method.");
        currentItemId.W(folderId);
        currentUserId.W(userId);
        recursiveAccess = recursive;
        PerformAction(21);
    }
    public void GetItem(string itemId) {
        CheckAccountSubdomain();
        cN(itemId,"Item id must be set before calling this method.");
        currentItemId.W(itemId);
        PerformAction(3);
    }
    /// <summary>
    /// ItemIds is comma-separated and becomes the JSON array body of action 33. Whether deletion is
    /// permanent and forced comes from the DeleteChildItemsPermanently and ForceSync settings.
    /// </summary>
    public void BulkDeleteItems(string ParentId,string ItemIds) {
        CheckAccountSubdomain();
        cN(ParentId,"Parent Id must be set before calling this method.");
        cN(ItemIds,"Item ids must be set before calling this method.");
        this.jV(ItemIds,",",itemIdList);
        currentItemId.W(ParentId);
        try {
            PerformAction(33);
        } finally {
            itemIdList.S();
        } /*end try-finally*/
    }
    public void GetLink(string linkId) {
        CheckAccountSubdomain();
        cN(linkId,"Link id must be set before calling this method.");
        currentLinkId.W(linkId);
        PerformAction(11);
    }
    /// <summary>
    /// folderId and userId fill both placeholders of the
    /// /AccessControls(principalid=...,itemid=...) URL used by action 32.
    /// </summary>
    public void RemoveAccessControl(string folderId,string userId) {
        CheckAccountSubdomain();
        cN(folderId,"Folder id must be set before calling this method.");
        cN(userId,"User id must be set before calling this method.");
        currentItemId.W(folderId);
        currentUserId.W(userId);
        PerformAction(32);
    }
    public void DeleteUser(string userId) {
        CheckAccountSubdomain();
        cN(userId,"Item id must be set before calling this method.");
        currentUserId.W(userId);
        PerformAction(17);
    }
    /// <summary>
    /// The download takes two requests. Action 28 first reads FileSizeBytes into downloadSize,
    /// which is passed to I(true, ...). Action 9 then runs with qye set, and qye is cleared in
    /// finally.
    /// </summary>
    public void DownloadItem(string fileId) {
        CheckAccountSubdomain();
        cN(fileId,"Item id must be set before calling this method.");
        currentItemId.W(fileId);
        PerformAction(28);
        I(true,downloadSize);
        cb();
        // While qye is true, ExecuteRequest skips its trailing cb() call, so cb and cV here wrap
        // the whole download instead.
        qye = true;
        try {
            PerformAction(9);
        } finally {
            cV();
            qye = false;
        } /*end try-finally*/
        // After the download, dataBuffer holds the content returned by GetUploadBytes.
        p(dataBuffer,true);
    }
    /// <summary>
    /// null throws 202, but an empty string is passed on to the request as it is.
    /// </summary>
    public void GetItemByIdOrPath(string id) {
        CheckAccountSubdomain();
        if (id == null) {
            throw new ApiException2(202,"Item id can not be null when calling this method.");
        }
        currentItemId.E();
        itemPath.E();
        // A '/' marks a path: "/Docs/a.txt" goes to /Items/ByPath?path=..., while "fo123" goes to
        // /Items(fo123). Both buffers are emptied first because action 5 chooses between the two
        // forms by testing currentItemId.
        if (id.IndexOf('/') == -1) {
            currentItemId.W(id);
        } else {
            itemPath.W(id);
        }
        PerformAction(5);
    }
    /// <summary>
    /// Action 13 sends includeExpired from the IncludeExpiredLinks setting and expands Settings.
    /// The parsed link raises a LinkList event, unlike links parsed from share replies.
    /// </summary>
    public void GetLinkIncludingExpired(string linkId) {
        CheckAccountSubdomain();
        cN(linkId,"Link id must be set before calling this method.");
        currentLinkId.W(linkId);
        PerformAction(13);
    }
    public void GetUser(string userId) {
        CheckAccountSubdomain();
        if (userId == null) {
            throw new ApiException2(202,"user id or email address can not be null when calling this method.");
        }
        if (userId.IndexOf('@') == -1) {
            currentUserId.W(userId);
            userEmail.E();
        } else {
            userEmail.W(userId);
        }
        // userEmail is cleared in finally so the address used for this lookup does not stay in the
        // field shared with UpdateUser.
        try {
            PerformAction(19);
        } finally {
            userEmail.E();
        } /*end try-finally*/
    }
    public void GetAccessControl(string folderId,string userId) {
        CheckAccountSubdomain();
        cN(folderId,"Folder id must be set before calling this method.");
        cN(userId,"User id must be set before calling this method.");
        currentItemId.W(folderId);
        currentUserId.W(userId);
        PerformAction(23);
    }
    /// <summary>
    /// The folder's children replace the items list. includeDeleted follows the IncludeDeletedItems
    /// setting.
    /// </summary>
    public void GetChildren(string folderId) {
        CheckAccountSubdomain();
        currentItemId.W(folderId);
        PerformAction(6);
    }
    public void ListLinks() {
        CheckAccountSubdomain();
        PerformAction(14);
    }
    public void ListLinkItems(string linkId) {
        CheckAccountSubdomain();
        cN(linkId,"Link id must be set before calling this method.");
        currentLinkId.W(linkId);
        PerformAction(15);
    }
    public void ListFolderPermissions(string folderId) {
        CheckAccountSubdomain();
        if (folderId == null) {
            throw new ApiException2(202,"Folder id can not be null when calling this method.");
        }
        currentItemId.W(folderId);
        PerformAction(24);
    }
    /// <summary>
    /// The type query parameter comes from the ListUsersType setting. Results replace the users
    /// list.
    /// </summary>
    public void ListAddressBook() {
        CheckAccountSubdomain();
        PerformAction(20);
    }
    /// <summary>
    /// parentId may be empty but not null. The body always carries the parent and includes Name
    /// only when name is non-empty, so passing "" keeps the current name.
    /// </summary>
    public void UpdateItem(string itemId,string parentId,string name) {
        CheckAccountSubdomain();
        cN(itemId,"Item id must be set before calling this method.");
        if (parentId == null) {
            throw new ApiException2(202,"Parent id can not be null when calling this method.");
        }
        currentItemId.W(itemId);
        targetId.W(parentId);
        uploadFileName.W(name);
        PerformAction(27);
    }
    /// <summary>
    /// The argument is sent as the query parameter of /Items/Search, together with skipCount and,
    /// when positive, maxResults.
    /// </summary>
    public void SearchItems(string folderId) {
        CheckAccountSubdomain();
        searchQuery.W(folderId);
        PerformAction(25);
    }
    /// <summary>
    /// Sends an arbitrary request through action 26. The method and path are stored, content
    /// becomes the body, and the reply is handed to p(dataBuffer, false).
    /// </summary>
    public void SendRequest(string method,string requestPath,string content) {
        CheckAccountSubdomain();
        if (method == null) {
            throw new ApiException2(202,"Invalid HTTP Method.");
        }
        // The method is kept when x reports 0 against one of GET, POST, HEAD, PUT, DELETE or
        // PATCH. An empty method becomes GET, and anything else throws 202.
        if (!(x(method,"GET") != 0 && x(method,"POST") != 0 && x(method,"HEAD") != 0 && x(method,"PUT") != 0 && x(method,"DELETE") != 0) || x(method,"PATCH") == 0) {
            customHttpMethod.W(method);
        }
        else if (x(method,"") == 0) {
            customHttpMethod.W("GET");
        } else {
            throw new ApiException2(202,"Invalid HTTP Method.");
        }
        // requestPath is appended to the base API URL, so it is given relative to /sf/v3, e.g.
        // "/Items(abc)".
        if (((StringHelper)this).W(requestPath) == 0) {
            throw new ApiException2(202,"RequestPath must not be empty.");
        }
        customRequestPath.W(requestPath);
        requestBody.O(content);
        jP(false,-1,false);
        PerformAction(26);
        p(dataBuffer,false);
        if (H()) {
            TextBuffer2 teResult1 = new TextBuffer2();
            DC(teResult1);
            aX(teResult1);
        }

    }
    /// <summary>
    /// The id must already be in items from an earlier listing, because action 4 builds its PATCH
    /// body from that stored entry. An unknown id throws 202 before any request is made.
    /// </summary>
    public void RenameItem(string itemId) {
        CheckAccountSubdomain();
        EnsureIdInList(itemId,4);
        currentItemId.W(itemId);
        PerformAction(4);
    }
    /// <summary>
    /// The link must already be in links. Action 12 builds its PATCH body from the stored entry, so
    /// a caller edits that entry first and then calls this method.
    /// </summary>
    public void UpdateLink(string linkId) {
        CheckAccountSubdomain();
        EnsureIdInList(linkId,12);
        currentLinkId.W(linkId);
        PerformAction(12);
    }
    /// <summary>
    /// index refers to permissions as last filled by ListFolderPermissions or GetAccessControl. An
    /// index at or past Count throws 202. Action 22 sends that entry's flags back with the given
    /// recursive value.
    /// </summary>
    public void UpdatePermission(int index,bool recursive) {
        CheckAccountSubdomain();
        if (index >= permissions.Count) {
            throw new ApiException2(202,"Invalid index.");
        }
        recursiveAccess = recursive;
        permissionIndex = index;
        PerformAction(22);
    }
    /// <summary>
    /// All four values are stored, but the action 18 body writes only the fields whose buffers test
    /// non-zero, so the PATCH touches just those fields.
    /// </summary>
    public void UpdateUser(string userId,string firstName,string lastName,string email,string company) {
        CheckAccountSubdomain();
        cN(userId,"User id must be set before calling this method.");
        currentUserId.W(userId);
        userFirstName.W(firstName);
        userLastName.W(lastName);
        userEmail.W(email);
        userCompany.W(company);
        PerformAction(18);
    }
    /// <summary>
    /// The bytes come from dataBuffer (SetUploadBytes) or a staged temp file. The returned id is
    /// read from the reply to the chunk post.
    /// </summary>
    public string UploadFile(string fileName,string parentId) {
        string functionReturnValue = "";
        CheckAccountSubdomain();
        cN(fileName,"File name must be set before calling this method.");
        if (parentId == null) {
            throw new ApiException2(202,"Parent id can not be null when calling this method.");
        }
        uploadFileName.W(fileName);
        currentItemId.W(parentId);
        DoUpload();
        functionReturnValue = resultId.A();
        return functionReturnValue;
    }
    /// <summary>
    /// ak is a JSON path prefix such as "/json/" or "/json/value/[3]/". The entry is appended to
    /// items before the ItemList event fires.
    /// </summary>
    private void AddItemFromJson(string ak) {
        ItemEntry ItemItem = new ItemEntry();
        ReadItem(ak,ItemItem);
        items.Add(ItemItem);
        FireItemList(ItemItem.S(),ItemItem.T(),ItemItem.A(),ItemItem.g(),ItemItem.D(),ItemItem.v(),ItemItem.I(),ItemItem.U(),ItemItem.O(),ItemItem.E(),ItemItem.x());
    }
    private void AddLinkFromJson(string ak,bool @checked) {
        SharedLink LinkItem = new SharedLink();
        ReadLink(ak,LinkItem);
        links.Add(LinkItem);
        if (@checked) {
            FireLinkList(LinkItem.g(),LinkItem.v(),LinkItem.L(),LinkItem.S(),LinkItem.E(),LinkItem.p(),LinkItem.B(),LinkItem.x(),LinkItem.D(),LinkItem.U(),LinkItem.W());
        }
    }
    private void AddUserFromJson(string ak) {
        UserEntry UserItem = new UserEntry();
        ReadUser(ak,UserItem);
        users.Add(UserItem);
        FireUserList(UserItem.p(),UserItem.U(),UserItem.L(),UserItem.q(),UserItem.y(),UserItem.O());
    }
    private void AddPermissionFromJson(string ak) {
        PermissionEntry aPermissionItem = new PermissionEntry();
        ReadPermission(ak,aPermissionItem);
        permissions.Add(aPermissionItem);
        FirePermissionList(aPermissionItem.J(),aPermissionItem.v(),aPermissionItem.y(),aPermissionItem.r(),aPermissionItem.A(),aPermissionItem.L(),aPermissionItem.q(),aPermissionItem.g(),aPermissionItem.F(),aPermissionItem.k());
    }
    private void AddSearchResultFromJson(string ak) {
        ItemEntry ItemItem = new ItemEntry();
        ReadSearchResult(ak,ItemItem);
        items.Add(ItemItem);
        FireItemList(ItemItem.S(),ItemItem.T(),ItemItem.A(),ItemItem.g(),ItemItem.D(),ItemItem.v(),ItemItem.I(),ItemItem.U(),ItemItem.O(),ItemItem.E(),ItemItem.x());
    }
    /// <summary>
    /// Every remote operation calls this first, because [SUBDOMAIN] in the base URL is replaced
    /// with this value.
    /// </summary>
    private void CheckAccountSubdomain() {
        cN(accountSubdomain.A(),"AccountSubdomain must be specified before performing this operation.");

    }
    /// <summary>
    /// dataType 4 looks the id up in items and dataType 12 in links. Any other value, or an id that
    /// is not found, falls through to the 202 error naming the id.
    /// </summary>
    private void EnsureIdInList(string id,int dataType) {
        TextBuffer2 message = new TextBuffer2();
        switch (dataType) {
            case 4:
                if (FindItem(id) != null) {
                    return;
                }
                break;
            case 12:
                if (FindLink(id) != null) {
                    return;
                }
                break;
        } 
        /*end switch*/
        message.y("Can't find id: \"%s\" in the list.",new object[] { id });
        throw new ApiException2(202,message.A());
    }
    /// <summary>
    /// Linear search on each entry's S(). The first match is returned, and null comes back for an
    /// id where W reports 0 or for no match.
    /// </summary>
    private ItemEntry FindItem(string id) {
        if (((StringHelper)this).W(id) == 0) {
            return null;
        }
        for (int i = 0; i < items.Count; i++) {
            ItemEntry ItemItem = (ItemEntry)items[i];
            if (x(id,ItemItem.S()) == 0) {
                return ItemItem;
            }
        }
        return null;
    }
    private SharedLink FindLink(string id) {
        if (((StringHelper)this).W(id) == 0) {
            return null;
        }
        for (int i = 0; i < links.Count; i++) {
            SharedLink LinkItem = (SharedLink)links[i];
            if (x(id,LinkItem.g()) == 0) {
                return LinkItem;
            }
        }
        return null;
    }
    /// <summary>
    /// Each type is accepted as the OData model name or its lowercase short form. Anything else
    /// maps to 0, the same code as a file.
    /// </summary>
    private int ParseItemType(string value) {
        if (x(value,"ShareFile.Api.Models.File") == 0 || x(value,"file") == 0) {
            return 0;
        }
        else if (x(value,"ShareFile.Api.Models.Folder") == 0 || x(value,"folder") == 0) {
            return 1;
        }
        else if (x(value,"ShareFile.Api.Models.Link") == 0 || x(value,"link") == 0) {
            return 2;
        }
        else if (x(value,"ShareFile.Api.Models.Note") == 0 || x(value,"note") == 0) {
            return 3;
        }
        else if (x(value,"ShareFile.Api.Models.SymbolicLink") == 0 || x(value,"symboliclink") == 0) {
            return 4;
        } else {
            return 0;
        }
    }
    /// <summary>
    /// "Send" gives 0 and "Request" gives 1. An unrecognized value also gives 0.
    /// </summary>
    private int ParseShareType(string value) {
        if (x(value,"Send") == 0) {
            return 0;
        }
        else if (x(value,"Request") == 0) {
            return 1;
        } else {
            return 0;
        }
    }
    /// <summary>
    /// The codes 0 to 3 match the order BuildShareJson uses when writing ShareAccessLevel back. An
    /// unknown level reads as 0.
    /// </summary>
    private int ParseShareAccessLevel(string value) {
        if (x(value,"Anonymous") == 0) {
            return 0;
        }
        else if (x(value,"RequireUserInfo") == 0) {
            return 1;
        }
        else if (x(value,"RequireLoginEmployeesAndClients") == 0) {
            return 2;
        }
        else if (x(value,"RequireLoginEmployeesOnly") == 0) {
            return 3;
        } else {
            return 0;
        }
    }
    /// <summary>
    /// base.s selects the streamed path. It also drives canResume in the upload URL and the chunk
    /// parameters of action 8.
    /// </summary>
    private string GetUploadMethod() {
        if (base.s)
            return "streamed";
        else
            return "standard";
    }
    /// <summary>
    /// Hashes with "md5" into hashBase64. OnChunkSent passes a chunk buffer with an empty path;
    /// DoUpload passes null with the temp file path for the full-file hash.
    /// </summary>
    private void ComputeHash(ByteBuffer3 dataBuff,string hash,TextBuffer2 hashBase64) {
        U("md5",hash,dataBuff,dataBuffer,false,false,hashBase64);
    }
    /// <summary>
    /// Every field is optional. temp builds the nested parent path, e.g. "/json/value/[2]/" becomes
    /// "/json/value/[2]/Parent/Id".
    /// </summary>
    private void ReadItem(string key,ItemEntry ItemItem) {
        TextBuffer2 temp = new TextBuffer2();
        if (v(key,"CreatorFirstName")) {
            ItemItem.D(base.x());
        }
        if (v(key,"CreatorLastName")) {
            ItemItem.I(base.x());
        }
        if (v(key,"CreationDate")) {
            ItemItem.J(base.x());
        }
        if (v(key,"Description")) {
            ItemItem.v(base.x());
        }
        if (v(key,"ExpirationDate")) {
            ItemItem.c(base.x());
        }
        if (v(key,"id")) {
            ItemItem.p(base.x());
        }
        if (v(key,"Name")) {
            ItemItem.g(base.x());
        }
        if (v(key,"path")) {
            ItemItem.T(base.x());
        }
        if (v(key,"odata.type")) {
            ItemItem.DD(ParseItemType(base.x()));
        }
        if (v(key,"FileSizeBytes")) {
            ItemItem.DQ(rr());
        }
        temp.W(key);
        temp.U("Parent/");
        if (v(temp.A(),"Id")) {
            ItemItem.B(base.x());
        }
    }
    /// <summary>
    /// Settings/NotifyOnUse is present only when the request expanded Settings, as actions 13 and
    /// 14 do.
    /// </summary>
    private void ReadLink(string key,SharedLink LinkItem) {
        if (v(key,"Id")) {
            LinkItem.J(base.x());
        }
        if (v(key,"Uri")) {
            LinkItem.H(base.x());
        }
        if (v(key,"Title")) {
            LinkItem.E(base.x());
        }
        if (v(key,"ShareType")) {
            LinkItem.g(ParseShareType(base.x()));
        }
        if (v(key,"ShareAccessLevel")) {
            LinkItem.A(ParseShareAccessLevel(base.x()));
        }
        if (v(key,"CreationDate")) {
            LinkItem.v(base.x());
        }
        if (v(key,"ExpirationDate")) {
            LinkItem.y(base.x());
        }
        if (v(key,"IsViewOnly")) {
            LinkItem.B(z());
        }
        if (v(key,"MaxDownloads")) {
            LinkItem.U(rf());
        }
        if (v(key,"Settings/NotifyOnUse")) {
            LinkItem.O(z());
        }
        if (v(key,"TotalDownloads")) {
            LinkItem.W(rf());
        }
    }
    /// <summary>
    /// The composite Id has the form BuildPermissionJson writes, "principalid=u1,itemid=f1". The
    /// principal is cut between '=' and ',' (u1) and the item id is taken after the other '=' (f1).
    /// </summary>
    private void ReadPermission(string key,PermissionEntry aPermissionItem) {
        TextBuffer2 id = new TextBuffer2();
        TextBuffer2 itemIdValue = new TextBuffer2();
        TextBuffer2 principalIdValue = new TextBuffer2();
        if (v(key,"CanUpload")) {
            aPermissionItem.I(z());
        }
        if (v(key,"CanDownload")) {
            aPermissionItem.B(z());
        }
        if (v(key,"CanView")) {
            aPermissionItem.k(z());
        }
        if (v(key,"CanDelete")) {
            aPermissionItem.y(z());
        }
        if (v(key,"CanManagePermissions")) {
            aPermissionItem.O(z());
        }
        if (v(key,"NotifyOnDownload")) {
            aPermissionItem.L(z());
        }
        if (v(key,"NotifyOnUpload")) {
            aPermissionItem.M(z());
        }
        if (v(key,"IsOwner")) {
            aPermissionItem.W(z());
        }
        GetJsonValue(key,"Id",id);
        itemIdValue.W(id.A());
        principalIdValue.W(id.A());
        principalIdValue.W(id.th('=') + 1,id.th(','));
        itemIdValue.x(id.tG('=') + 1);
        aPermissionItem.E(itemIdValue.A());
        aPermissionItem.x(principalIdValue.A());
    }
    /// <summary>
    /// Search results use different field names from item listings (ItemID, DisplayName, ItemType,
    /// Size, ParentID) but fill the same ItemEntry slots.
    /// </summary>
    private void ReadSearchResult(string key,ItemEntry ItemItem) {
        if (v(key,"CreatorFirstName")) {
            ItemItem.D(base.x());
        }
        if (v(key,"CreatorLastName")) {
            ItemItem.I(base.x());
        }
        if (v(key,"CreationDate")) {
            ItemItem.J(base.x());
        }
        if (v(key,"ItemID")) {
            ItemItem.p(base.x());
        }
        if (v(key,"DisplayName")) {
            ItemItem.g(base.x());
        }
        if (v(key,"Path")) {
            ItemItem.T(base.x());
        }
        if (v(key,"ItemType")) {
            ItemItem.DD(ParseItemType(base.x()));
        }
        if (v(key,"Size")) {
            ItemItem.DQ(rr());
        }
        if (v(key,"ParentID")) {
            ItemItem.B(base.x());
        }
    }
    private void ReadUser(string key,UserEntry UserItem) {
        if (v(key,"Id")) {
            UserItem.S(base.x());
        }
        if (v(key,"FirstName")) {
            UserItem.g(base.x());
        }
        if (v(key,"LastName")) {
            UserItem.U(base.x());
        }
        if (v(key,"Company")) {
            UserItem.M(base.x());
        }
        if (v(key,"Email")) {
            UserItem.D(base.x());
        }
        if (v(key,"CreatedDate")) {
            UserItem.p(base.x());
        }
    }
    /// <summary>
    /// The loop count comes from odata.count, and the JSON array paths are 1-based. With parentKey
    /// "/json/" the first entry is read at "/json/value/[1]/".
    /// </summary>
    private void ParseItemList(string parentKey) {
        items.Clear();
        TextBuffer2 key = new TextBuffer2();
        TextBuffer2 jsonLen = new TextBuffer2();
        GetJsonValue(parentKey,"odata.count",jsonLen);
        for (int i = 0; i < jsonLen.z(); i++) {
            key.W(parentKey);
            key.U("value/[");
            key.I(i + 1);
            key.U("]/");
            AddItemFromJson(key.A());
        }
    }
    private void ParseLinkList(string parentKey) {
        links.Clear();
        TextBuffer2 key = new TextBuffer2();
        TextBuffer2 jsonLen = new TextBuffer2();
        GetJsonValue(parentKey,"odata.count",jsonLen);
        for (int i = 0; i < jsonLen.z(); i++) {
            key.W(parentKey);
            key.U("value/[");
            key.I(i + 1);
            key.U("]/");
            AddLinkFromJson(key.A(),true);
        }
    }
    private void ParsePermissionList(string parentKey) {
        permissions.Clear();
        TextBuffer2 key = new TextBuffer2();
        TextBuffer2 jsonLen = new TextBuffer2();
        GetJsonValue(parentKey,"odata.count",jsonLen);
        for (int i = 0; i < jsonLen.z(); i++) {
            key.W(parentKey);
            key.U("value/[");
            key.I(i + 1);
            key.U("]/");
            AddPermissionFromJson(key.A());
        }
    }
    /// <summary>
    /// Results is counted at /json/Results. After a partial page skipCount grows by that count,
    /// e.g. 0 to 50 after 50 results, so the next call fetches the following page; a complete
    /// result sets it back to 0.
    /// </summary>
    private void ParseSearchResults() {
        int resultsLen = 0;
        TextBuffer2 key = new TextBuffer2();
        base.H("/json/Results");
        resultsLen = base.n();
        base.H("/json/PartialResults");
        if (base.z()) {
            skipCount += resultsLen;
        } else {
            skipCount = 0;
        }
        items.Clear();
        for (int i = 0; i < resultsLen; i++) {
            key.W("/json/");
            key.U("Results/[");
            key.I(i + 1);
            key.U("]/");
            AddSearchResultFromJson(key.A());
        }
    }
    private void ParseUserList(string parentKey) {
        users.Clear();
        TextBuffer2 key = new TextBuffer2();
        TextBuffer2 jsonLen = new TextBuffer2();
        GetJsonValue(parentKey,"odata.count",jsonLen);
        for (int i = 0; i < jsonLen.z(); i++) {
            key.W(parentKey);
            key.U("value/[");
            key.I(i + 1);
            key.U("]/");
            AddUserFromJson(key.A());
        }
    }
    /// <summary>
    /// Stages the data, starts the upload with action 7 unless it is resuming, then either streams
    /// chunks through jt or posts everything with action 8. It finally clears all per-upload state
    /// so the next upload starts fresh.
    /// </summary>
    private void DoUpload() {
        // True on the streamed path once qxz, the byte offset of the next chunk, is past zero. In
        // that case the data is not written to the temp file again.
        bool bUploadThruChunked = base.s && qxz > 0;
        bool useForStreamedUpload = false;
        uploadSize = Di(dataBuffer);
        useForStreamedUpload = false;
        // When there are bytes and ce() holds, the data is uploaded from tempFile, and uploadSize
        // is re-read from that file.
        if (uploadSize > 0 && ce()) {
            if (!bUploadThruChunked) {
                Dt(tempFile);
                A(tempFile.A(),true,dataBuffer,qyc);
            }
            useForStreamedUpload = true;
            uploadSize = DF(tempFile.A());
        }
        cb();
        qye = true;
        try {
            // Action 7 runs only at offset 0 and returns the ChunkUri that later posts use. When
            // resuming, the saved chunk URI is reused.
            if (qxz == 0) {
                PerformAction(7);
            }
            if (base.s) {
                // The full-file MD5 is computed only once per upload, so a resumed upload keeps
                // the hash already stored in fileHash.
                if (fileHash.g() == 0) {
                    ComputeHash(null,tempFile.A(),fileHash);
                }
                jt(uploadSize,dataBuffer,tempFile.A());
            } else {
                PerformAction(8);
            }
        } finally {
            // cl() is called only for the non-streamed post; the streamed path does not call it
            // here.
            if (!base.s) { 
                cl();
            }
            qye = false;
        } /*end try-finally*/
        // The temp file is removed only when this call staged the data in it.
        if (useForStreamedUpload) {
            Dg(tempFile.A());
            tempFile.E();
        }
        // These resets make sure no chunk bytes, hashes or last-chunk flag carry into the next
        // upload.
        mG();
        chunkData.S();
        chunkHash.E();
        fileHash.E();
        isLastChunk = false;
        uploadSize = 0;
    }
    /// <summary>
    /// Posts one chunk of a streamed upload through action 8. The offset qxz moves forward only
    /// after the post succeeds, so a failed post leaves it pointing at the same chunk.
    /// </summary>
    protected internal override void OnChunkSent(ByteBuffer3 cache,long fullSize) {
        // Example: with o of 1,000,000 and qxz at 2,000,000 the index is 2.
        chunkIndex = (int)(qxz / o);
        // With fullSize 2,500,000, qxz 2,000,000 and o 1,000,000 the 500,000 bytes left do not
        // exceed o, so this is the last chunk.
        if (!(fullSize - qxz > o)) {
            isLastChunk = true;
        }
        ComputeHash(cache,"",chunkHash);
        // Copying the bytes into chunkData makes LoadUploadData send this chunk instead of reading
        // the whole file.
        chunkData.T(cache.B());
        PerformAction(8);
        qxz += cache.D();
    }
    /// <summary>
    /// Empties only the outputs of the given action before its request, so a failure leaves them
    /// empty rather than holding the previous call's result.
    /// </summary>
    private void ClearResults(int uiAction) {
        switch (uiAction) {
            case 1:
            case 2:
            case 8:
            case 16:
                resultId.E();
                break;
            case 10:
            case 29:
            case 30:
            case 31:
                shareUri.E();
                break;
            case 7:
                uploadChunkUri.E();
                chunkUri.E();
                break;
            case 9:
                dataBuffer.S();
                break;
            case 28:
                downloadSize = 0;
                break;
        } 
        /*end switch*/
    }
    /// <summary>
    /// The URL is built in three steps: base address, query parameters collected in qyd, then
    /// placeholder substitution and appending of those parameters.
    /// </summary>
    private void BuildRequestUrl(int uiAction,TextBuffer2 request) {
        qyd.Clear();
        // Chunk posts go to the URI returned at upload start, taken from chunkUri when set and
        // otherwise from uploadChunkUri.
        if (uiAction == 8) {
            if (((StringHelper)this).W(chunkUri.A()) != 0) {
                request.W(chunkUri.A());
            } else {
                request.W(uploadChunkUri.A());
            }
        } else {
            // Every other action starts from this template, and the user's queryParams are added
            // to those requests only.
            request.W("https://[SUBDOMAIN].sf-api.com/sf/v3");
            for (int i = 0; i < queryParams.Count; i++)
            {
                HeaderPair parameterItem = (HeaderPair)queryParams[i];
                cD(parameterItem.B(),parameterItem.n());
            } /*next i*/
        } /*end if-else*/
        // A query string already on the URL, as a chunk URI can have, is cut off at '?', split at
        // '&' and registered again. It is then rebuilt together with the action's own parameters
        // at the end.
        int qMarkPos = request.th('?');
        if (qMarkPos > -1) {
            StringList arrParameters = new StringList();
            this.jV(request.tA(qMarkPos + 1),"&",arrParameters);
            request.W(0,qMarkPos);
            TextBuffer2 name = new TextBuffer2();
            TextBuffer2 value = new TextBuffer2();
            for (int i = 0; i < arrParameters.r(); i++) {
                name.W(arrParameters.F(i));
                int equalPos = name.th('=');
                // A value is taken only when '=' lies after the first character and before the
                // last. For "flag=" the value is emptied.
                if (equalPos > 0 && equalPos < name.g() - 1) {
                    value.W(name.tA(equalPos + 1));
                } else {
                    value.E();
                }
                name.W(0,equalPos);
                cD(name.A(),value.A());
            } /*next i*/
        } /*end if*/
        // The path suffix and query parameters for each action. The HTTP verb comes separately
        // from GetHttpMethod.
        switch (uiAction) {
            case 1:
                request.U("/Items([ITEMID])/Copy");
                cD("targetid",targetId.A());
                break;
            case 2:
                request.U("/Items([ITEMID])/Folder");
                break;
            case 3:
            case 4:
                request.U("/Items([ITEMID])");
                cD("forceSync",forceSync ? "true" : "false");
                break;
            case 5:
                // currentItemId is non-empty only for an id, because GetItemByIdOrPath emptied it
                // for paths.
                if (currentItemId.g() != 0) {
                    request.U("/Items([ITEMID])");
                    cD("includeDeleted",includeDeletedItems ? "true" : "false");
                } else {
                    request.U("/Items/ByPath");
                    cD("path",itemPath.A());
                }
                break;
            case 6:
                request.U("/Items([ITEMID])/Children");
                cD("includeDeleted",includeDeletedItems ? "true" : "false");
                break;
            case 7:
                request.U("/Items([ITEMID])/Upload");
                cD("method",GetUploadMethod());
                cD("canResume",base.s ? "true" : "false");
                cD("fileName",uploadFileName.A());
                cF("fileSize",uploadSize);
                cD("raw","true");
                // overwrite follows the B flag read through ReplaceFlag, so an existing file of
                // the same name is replaced only when it is set.
                cD("overwrite",((ReplaceFlag)this).B ? "true" : "false");
                break;
            // Chunk posts carry only fmt=json unless on the streamed path. Then they add index,
            // byte offset, chunk hash and finish, and filehash is non-empty only on the last
            // chunk.
            case 8:
                cD("fmt","json");
                if (base.s) {
                    cJ("index",chunkIndex);
                    cF("byteOffset",qxz);
                    cD("hash",chunkHash.A());
                    cD("finish",isLastChunk ? "true" : "false");
                    cy("filehash",(isLastChunk ? fileHash.A() : ""));
                }
                break;
            case 9:
                request.U("/Items([ITEMID])/Download");
                break;
            // notify for the four share actions comes from sendLink's W().
            case 10:
            case 29:
                request.U("/Shares");
                cD("notify",sendLink.W() ? "true" : "false");
                break;
            // Actions 13 and 14 expand Settings so that ReadLink can see Settings/NotifyOnUse.
            case 13:
                request.U("/Shares([LINKID])");
                cD("includeExpired",includeExpiredLinks ? "true" : "false");
                cD("$expand","Settings");
                break;
            case 11:
                request.U("/Shares([LINKID])");
                break;
            case 14:
                request.U("/Shares");
                cD("includeExpired",includeExpiredLinks ? "true" : "false");
                cD("$expand","Settings");
                break;
            case 15:
                request.U("/Shares([LINKID])/items");
                break;
            case 12:
                request.U("/Shares([LINKID])");
                break;
            case 16:
                request.U("/Users");
                break;
            case 17:
                request.U("/Users([USERID])");
                cD("completely",deleteUserCompletely ? "true" : "false");
                break;
            case 18:
                request.U("/Users([USERID])");
                break;
            // Looks a user up by email when GetUser put one in userEmail, otherwise by id.
            case 19:
                if (((StringHelper)this).W(userEmail.A()) == 0) {
                    request.U("/Users([USERID])");
                } else {
                    request.U("/Users");
                    cD("emailaddress",userEmail.A());
                }
                break;
            case 20:
                request.U("/Accounts/AddressBook");
                cy("type",listUsersType.A());
                break;
            // Adding (21) and updating (22) a permission post to the same path with the recursive
            // flag. Their bodies come from BuildPermissionJson.
            case 21:
            case 22:
                request.U("/Items([ITEMID])/AccessControls");
                cD("recursive",recursiveAccess ? "true" : "false");
                break;
            // Get (23) and remove (32) share this path and differ only in the verb.
            case 23:
            case 32:
                request.U("/AccessControls(principalid=[USERID],itemid=[ITEMID])");
                break;
            case 24:
                request.U("/Items([ITEMID])/AccessControls");
                break;
            case 25:
                request.U("/Items/Search");
                cD("query",searchQuery.A());
                cJ("skip",skipCount);
                // maxResults is left out while it is -1, so the server's default page size
                // applies.
                if (maxResults > 0) cJ("maxResults",maxResults);
                break;
            case 26:
                request.U(customRequestPath.A());
                break;
            case 27:
                request.U("/Items([ITEMID])");
                break;
            case 28:
                request.U("/Items([ITEMID])");
                break;
            case 30:
                request.U("/Shares/Send");
                cD("notify",sendLink.W() ? "true" : "false");
                break;
            case 31:
                request.U("/Shares/Request");
                cD("notify",sendLink.W() ? "true" : "false");
                break;
            case 33:
                request.U("/Items([ITEMID])/BulkDelete");
                cD("deletePermanently",deleteChildItemsPermanently ? "true" : "false");
                cD("forceSync",forceSync ? "true" : "false");
                break;
        } 
        /*end switch*/
        request.n("[SUBDOMAIN]",accountSubdomain.A());
        // Placeholders are replaced after the switch, so the suffixes above can use them. A
        // placeholder whose field is empty is replaced with an empty string.
        request.n("[ITEMID]",currentItemId.A());
        request.n("[LINKID]",currentLinkId.A());
        request.n("[USERID]",currentUserId.A());
        // The first parameter gets '?' and the rest '&'. Action 8 appends values with U, every
        // other action uses tx, and names always go through tx.
        for (int i = 0; i < qyd.Count; i++) {
            HeaderPair parameterItem = (HeaderPair)qyd[i];
            request.n((i > 0 ? '&' : '?'));
            request.tx(parameterItem.B());
            request.n('=');
            if (uiAction == 8) {
                request.U(parameterItem.n());
            } else {
                request.tx(parameterItem.n());
            }
        } /*next i*/
    }
    /// <summary>
    /// Sets the request body from the fields the public methods staged. Actions with no body of
    /// their own take the default branch, which sends the empty buffer.
    /// </summary>
    private void BuildRequestBody(int uiAction) {
        TextBuffer2 uiContent = new TextBuffer2();
        ItemEntry ItemItem = null;
        SharedLink LinkItem = null;
        PermissionEntry aPermissionItr = null;
        switch (uiAction) {
            case 2:
                uiContent.U("{\r\n");
                uiContent.U("\"name\":\"");
                uiContent.U(newFolderName.A());
                uiContent.U("\"\r\n}");
                yy(PayloadEncoder.S(uiContent.A()));
                break;
            // Builds a JSON array of ids; "a1,b2" becomes ["a1","b2"].
            case 33:
                uiContent.U("[");
                for (int i = 0; i < itemIdList.r(); i++) {
                    uiContent.U("\"");
                    uiContent.U(itemIdList.F(i));
                    uiContent.U("\"");
                    if (!(i == itemIdList.r() - 1)) {    
                        uiContent.U(",");
                    } else {
                        uiContent.U("]");
                    }
                } /*next i*/
                yy(PayloadEncoder.S(uiContent.A()));
                break;
            // Loads the chunk or the whole file into requestBody. Nothing is sent when it ends up
            // empty.
            case 8:
                LoadUploadData(uploadSize,tempFile.A());
                if (requestBody.D() > 0) yy(requestBody.B());
                break;
            // FindItem cannot return null here, because RenameItem ran EnsureIdInList with
            // dataType 4 first. Name, description, expiry and parent are taken from the stored
            // entry.
            case 4:
                ItemItem = FindItem(currentItemId.A());
                uiContent.U("{\r\n");
                uiContent.U("\"Name\":\"");
                uiContent.U(ItemItem.T());
                uiContent.U("\",\r\n\"Description\":\"");
                uiContent.U(ItemItem.U());
                uiContent.U("\",\r\n\"ExpirationDate\":\"");
                uiContent.U(ItemItem.O());
                uiContent.U("\",\r\n\"Parent\":{\r\n \"Id\":\"");
                uiContent.U(ItemItem.I());
                uiContent.U("\"\r\n}\r\n}");
                yy(PayloadEncoder.S(uiContent.A()));
                break;
            // The four share actions differ only in their BuildShareJson arguments: 10 is (Send,
            // plain), 30 is (Send, email), 29 is (Request, plain) and 31 is (Request, email).
            case 10:
                LinkItem = sendLink;
                BuildShareJson(0,false,LinkItem);
                if (requestBody.D() > 0) yy(requestBody.B());
                break;
            case 30:
                LinkItem = sendLink;
                BuildShareJson(0,true,LinkItem);
                if (requestBody.D() > 0) yy(requestBody.B());
                break;
            case 29:
                LinkItem = sendLink;
                BuildShareJson(1,false,LinkItem);
                if (requestBody.D() > 0) yy(requestBody.B());
                break;
            case 31:
                LinkItem = sendLink;
                BuildShareJson(1,true,LinkItem);
                if (requestBody.D() > 0) yy(requestBody.B());
                break;
            // FindLink is non-null because UpdateLink checked the id first.
            case 12:
                LinkItem = FindLink(currentLinkId.A());
                uiContent.U("{\r\n");
                uiContent.U("\"Title\":\"");
                uiContent.U(LinkItem.v());
                uiContent.U("\",\r\n\"ShareAccessLevel\":\"");
                // ShareAccessLevel is written here as the number from E(), while BuildShareJson
                // writes the level name.
                uiContent.I(LinkItem.E());
                uiContent.U("\",\r\n\"ExpirationDate\":\"");
                uiContent.U(LinkItem.p());
                uiContent.U("\",\r\n\"IsViewOnly\":\"");
                uiContent.U(LinkItem.x() ? "true" : "false");
                uiContent.U("\",\r\n\"NotifyOnUse\":\"");
                uiContent.U(LinkItem.W() ? "true" : "false");
                uiContent.U("\",\r\n\"MaxDownloads\":\"");
                uiContent.I(LinkItem.D());
                uiContent.U("\"\r\n}");
                yy(PayloadEncoder.S(uiContent.A()));
                break;
            // The values come from newUser, which CreateUser filled just before and clears after
            // the request.
            case 16:
                uiContent.q("{\r\n\"FirstName\":\"%s\",\r\n\"LastName\":\"%s\",\r\n\"Email\":\"%s\",\r\n\"Company\":\"%s\"}",new object[] { newUser.U(),newUser.L(),newUser.y(),newUser.q() });
                yy(PayloadEncoder.S(uiContent.A()));
                break;
            // Only fields whose buffers test non-zero are written into the JsonWriter2 object, so
            // unspecified fields are left out of the PATCH.
            case 18:
                base.W();
                JsonWriter2.Ta();
                if (userFirstName.g() != 0) base.I("FirstName", userFirstName.A());
                if (userLastName.g() != 0) base.I("LastName", userLastName.A());
                if (userEmail.g() != 0) base.I("Email", userEmail.A());
                if (userCompany.g() != 0) base.I("Company", userCompany.A());
                JsonWriter2.TI();
                uiContent.U(JsonWriter2.T());
                yy(PayloadEncoder.S(uiContent.A()));
                break;
            // Adding a permission uses the template with the current user and folder. Updating one
            // (22) reuses the entry chosen by permissionIndex, with its own ids.
            case 21:
                aPermissionItr = permissionTemplate;
                BuildPermissionJson(uiContent,aPermissionItr,true);
                yy(PayloadEncoder.S(uiContent.A()));
                break;
            case 22:
                aPermissionItr = (PermissionEntry)permissions[permissionIndex];
                BuildPermissionJson(uiContent,aPermissionItr,false);
                yy(PayloadEncoder.S(uiContent.A()));
                break;
            // SendRequest content is sent only when non-empty, so a GET with no content goes out
            // without a body.
            case 26:
                if (requestBody.D() > 0) yy(requestBody.B());
                break;
            // The Name field and its trailing comma are included only when a name was given. The
            // parent id from targetId is always written.
            case 27:
                uiContent.U("{\r\n");
                if (uploadFileName.g() > 0) {
                    uiContent.U("\"Name\":\"");
                    uiContent.U(uploadFileName.A());
                    uiContent.U("\",");
                }
                uiContent.U("\r\n\"Parent\":{\r\n \"Id\":\"");
                uiContent.U(targetId.A());
                uiContent.U("\"\r\n}\r\n}");
                yy(PayloadEncoder.S(uiContent.A()));
                break;
            default:
                yy(PayloadEncoder.S(uiContent.A()));
                break;
        } 
        /*end switch*/
    }
    /// <summary>
    /// Maps each action to its verb; unlisted codes fall back to GET. Action 26 takes the verb
    /// SendRequest checked and stored.
    /// </summary>
    private void GetHttpMethod(int uiAction,TextBuffer2 request) {
        switch (uiAction) {
            case 1:
                request.W("POST");
                break;
            case 2:
                request.W("POST");
                break;
            case 3:
                request.W("DELETE");
                break;
            case 4:
                request.W("PATCH");
                break;
            case 5:
                request.W("GET");
                break;
            case 6:
                request.W("GET");
                break;
            case 7:
                request.W("POST");
                break;
            case 8:
                request.W("POST");
                break;
            case 9:
                request.W("GET");
                break;
            case 10:
                request.W("POST");
                break;
            case 13:
                request.W("GET");
                break;
            case 11:
                request.W("DELETE");
                break;
            case 12:
                request.W("PATCH");
                break;
            case 14:
                request.W("GET");
                break;
            case 15:
                request.W("GET");
                break;
            case 16:
                request.W("POST");
                break;
            case 17:
                request.W("DELETE");
                break;
            case 18:
                request.W("PATCH");
                break;
            case 19:
                request.W("GET");
                break;
            case 20:
                request.W("GET");
                break;
            case 21:
                request.W("POST");
                break;
            case 22:
                request.W("PATCH");
                break;
            case 23:
                request.W("GET");
                break;
            case 32:
                request.W("DELETE");
                break;
            case 24:
                request.W("GET");
                break;
            case 25:
                request.W("GET");
                break;
            case 26:
                request.W(customHttpMethod.A());
                break;
            case 27:
                request.W("PATCH");
                break;
            case 28:
                request.W("GET");
                break;
            case 29:
                request.W("POST");
                break;
            case 30:
                request.W("POST");
                break;
            case 31:
                request.W("POST");
                break;
            case 33:
                request.W("POST");
                break;
            default:
                request.W("GET");
                break;
        } 
        /*end switch*/
    }
    /// <summary>
    /// Sends the request with the given verb. Failures are turned into errors that carry the
    /// server's message when one is available. After success the JSON reply is prepared for the
    /// parsers that PerformAction calls next.
    /// </summary>
    private void ExecuteRequest(TextBuffer2 method,string URL) {
        TextBuffer2 response = new TextBuffer2();
        TextBuffer2 errMsg = new TextBuffer2();
        try {
            // A verb outside these six sends nothing. SendRequest accepts only these six.
            if (method.F("GET")) ((IHttpMethods)this).I(URL);
            else if (method.F("POST")) ((IHttpMethods)this).W(URL);
            else if (method.F("PUT")) L(URL);
            else if (method.F("DELETE")) O(URL);
            else if (method.F("HEAD")) ((IHttpMethods)this).k(URL);
            else if (method.F("PATCH")) {
                // PATCH goes out through the PUT call L with yZ("PATCH") set. The finally block
                // resets it so later PUTs are not sent as PATCH.
                yZ("PATCH");
                L(URL);
            }
        } catch (ApiException2 err) {
            TextBuffer2 errStr = new TextBuffer2();
            base.k();
            DC(errMsg);
            // The error text is either read as JSON, combining code and message as "code:message",
            // or used as it is.
            if (errMsg.g() != 0) {
                if (response.ty("application/json")) {
                    base.j.D(errMsg.A());
                    base.j.TT();
                    TextBuffer2 code = new TextBuffer2();
                    base.j.r("/json/code");
                    code.W(base.j.H());
                    if (code.g() > 0) {
                        errStr.W(code.A());
                        errStr.n(':');
                    }
                    code.E();
                    base.j.r("/json/message");
                    errStr.U(base.j.H());
                } else {
                    errStr.W(errMsg.A());
                }
            }
            // With no error text the original exception is rethrown; otherwise a new error with
            // code 600 carries the text.
            if (errStr.g() == 0) {
                throw err;
            } else {
                throw new ApiException2(600,errStr.A());
            }
        } finally {
            yZ("");
        } /*end try-finally*/
        // A JSON reply is passed through DC and aX so that PerformAction's path lookups such as
        // "/json/id" can read it.
        response.W(ms());
        if (response.ty("application/json")) {
            DC(errMsg);
            aX(errMsg);
        }
        // cb() is skipped while qye is set, because DoUpload and DownloadItem call it themselves
        // around their requests.
        if (!qye) cb();
        ct();
    }
    /// <summary>
    /// A posted chunk takes priority. Otherwise fileSize goes to Dj, and dataBuffer becomes the
    /// body only when De(outfile) holds.
    /// </summary>
    private void LoadUploadData(long fileSize,string outfile) {
        requestBody.S();
        if (chunkData.D() > 0) {
            requestBody.T(chunkData.B());
        } else {
            Dj(fileSize);
            if (De(outfile)) {
                requestBody.T(dataBuffer.B());
            }
        }
    }
    /// <summary>
    /// type 0 builds a Send share listing items, type 1 a Request share naming the folder.
    /// linkAccessType selects the email variant, which writes item ids as plain strings and adds
    /// Emails, Subject and Body.
    /// </summary>
    private void BuildShareJson(int type,bool linkAccessType,SharedLink LinkItem) {
        requestBody.S();
        requestBody.F("{\r\n");
        requestBody.F("\"ShareType\":\"");
        requestBody.F(type == 0 ? "Send" : "Request");
        requestBody.F("\",\r\n");
        // For ids "a","b" the email variant writes "Items":["a","b"]. The plain one writes
        // "Items":[{"Id":"a"},{"Id":"b"}] with a line break between the entries.
        if (type == 0) {
            requestBody.F("\"Items\":[");
            for (int i = 0; i < itemIdList.r(); i++) {
                requestBody.F(linkAccessType ? "\"" : "{\"Id\":\"");
                requestBody.F(itemIdList.F(i));
                if (!(i == itemIdList.r() - 1)) {    
                    requestBody.F(linkAccessType ? "\"," : "\"},\r\n");
                } else {
                    requestBody.F(linkAccessType ? "\"],\r\n" : "\"}],\r\n");
                }
            } /*next i*/
        }
        else if (type == 1) {
            // The email variant names the folder as FolderId, the plain one as Parent.Id.
            if (linkAccessType) {
                requestBody.F("\"FolderId\":\"");
                requestBody.F(targetId.A());
                requestBody.F("\",\r\n");
            } else {
                requestBody.F("\"Parent\":{\"Id\":\"");
                requestBody.F(targetId.A());
                requestBody.F("\"},\r\n");
            }
        } /*end if-else*/
        // Subject and body go through JsonNode.Quote. The other values are inserted between
        // literal quotes.
        if (linkAccessType) {
            requestBody.F("\"Emails\":[");
            for (int i = 0; i < emailList.r(); i++) {
                requestBody.F("\"");
                requestBody.F(emailList.F(i));
                requestBody.F("\"");
                if (!(i == emailList.r() - 1)) {    
                    requestBody.F(",");
                } else {
                    requestBody.F("],\r\n");
                }
            } /*next i*/
            requestBody.F("\"Subject\":");
            requestBody.F(JsonNode.Quote(shareSubject.A()));
            requestBody.F(",\r\n\"Body\":");
            requestBody.F(JsonNode.Quote(shareBody.A()));
            requestBody.F(",\r\n");
        } /*end if*/
        // Title and ExpirationDate are sent only when set on the link.
        if (((StringHelper)this).W(LinkItem.v()) != 0) {
            requestBody.F("\"Title\":\"");
            requestBody.F(LinkItem.v());
            requestBody.F("\",\r\n");
        }
        if (((StringHelper)this).W(LinkItem.p()) != 0) {
            requestBody.F("\"ExpirationDate\":\"");
            requestBody.F(LinkItem.p());
            requestBody.F("\",\r\n");
        }
        // Levels 0 to 3 are written by name, in the same order ParseShareAccessLevel reads them.
        requestBody.F("\"ShareAccessLevel\":\"");
        switch (LinkItem.E()) {
            case 0:
                requestBody.F("Anonymous");
                break;
            case 1:
                requestBody.F("RequireUserInfo");
                break;
            case 2:
                requestBody.F("RequireLoginEmployeesAndClients");
                break;
            case 3:
                requestBody.F("RequireLoginEmployeesOnly");
                break;
        } 
        /*end switch*/
        requestBody.F("\",\r\n");
        // A view-only link adds the ViewOnline access right.
        if (LinkItem.x()) {
            requestBody.F("\"ShareAccessRight\":{\"ShareAccessRightType\":\"ViewOnline\"},\r\n");
        }
        // MaxDownloads is always sent, as a quoted number, and closes the object without a
        // trailing comma.
        requestBody.F("\"MaxDownloads\":\"");
        requestBody.k(LinkItem.D());
        requestBody.F("\"\r\n}");
    }
    /// <summary>
    /// addPermission true (action 21) takes the principal and item from currentUserId and
    /// currentItemId. False (22) uses the entry's own ids. The Id string uses the same
    /// "principalid=...,itemid=..." form ReadPermission parses.
    /// </summary>
    private void BuildPermissionJson(TextBuffer2 jsonStr,PermissionEntry aPermissionItr,bool addPermission) {
        jsonStr.E();
        jsonStr.q("{\r\n\"Principal\":{\"Id\":\"%s\"},\r\n\"Id\":\"principalid=%s,itemid=%s\",\r\n",new object[] { addPermission ? currentUserId.A() : aPermissionItr.v(),addPermission ? currentUserId.A() : aPermissionItr.v(),addPermission ? currentItemId.A() : aPermissionItr.J() });
        jsonStr.q("\"CanUpload\":\"%s\",\r\n\"CanDownload\":\"%s\",\r\n\"CanView\":\"%s\",\r\n\"CanDelete\":\"%s\",\r\n\"CanManagePermissions\":\"%s\"",new object[] { aPermissionItr.L() ? "true" : "false",aPermissionItr.r() ? "true" : "false",aPermissionItr.q() ? "true" : "false",aPermissionItr.y() ? "true" : "false",aPermissionItr.A() ? "true" : "false" });
        jsonStr.q(",\r\n\"NotifyOnUpload\":\"%s\",\r\n\"NotifyOnDownload\":\"%s\"",new object[] { aPermissionItr.k() ? "true" : "false",aPermissionItr.F() ? "true" : "false" });
        // A notification message is added only when the CreatePermissionNotify setting is on.
        if (createPermissionNotify) {
            jsonStr.U(",\r\n\"Message\":\"");
            jsonStr.U(permissionNotifyMessage.A());
            jsonStr.U("\"");
        }
        jsonStr.U("}");
    }
    /// <summary>
    /// Joins the two parts directly, e.g. "/json/" and "odata.count" give "/json/odata.count", so
    /// parentKey must end with '/'.
    /// </summary>
    private void GetJsonValue(string parentKey,string key,TextBuffer2 jsonValue) {
        TextBuffer2 temp = new TextBuffer2();
        temp.U(parentKey);
        temp.U(key);
        ReadJsonString(temp.A(),jsonValue);
    }
    /// <summary>
    /// The target is emptied first, so a key the reply lacks leaves it empty.
    /// </summary>
    private void ReadJsonString(string key,TextBuffer2 jsonValue) {
        jsonValue.E();
        if (U(key)) {
            jsonValue.W(base.x());
        }
    }
    /// <summary>
    /// Runs one action: get a token when needed, clear its old results, build and send the request,
    /// then parse the reply into fields and lists. mG() is then called for every action except
    /// chunk posts (8) and downloads (9), whose callers handle that step.
    /// </summary>
    private void PerformAction(int uiAction) {
        TextBuffer2 uiRequest = new TextBuffer2();
        TextBuffer2 uiMethod = new TextBuffer2();
        // A token is pulled from authSession only when authSession.g() holds and no token was set
        // by hand. It is copied into base.X and given to CP before the request.
        if (authSession.g() && accessToken.g() == 0) {
            if (authSession.H()) authSession.x(false);
            base.X.W(authSession.p());
            base.X.ro();
            CP(base.X.A());
        }
        ClearResults(uiAction);
        BuildRequestUrl(uiAction,uiRequest);
        BuildRequestBody(uiAction);
        GetHttpMethod(uiAction,uiMethod);
        ExecuteRequest(uiMethod,uiRequest.A());
        // Reads each action's reply. Actions not listed here (deletes, updates, custom requests
        // and downloads) parse nothing.
        switch (uiAction) {
            case 1:
                ReadJsonString("/json/id",resultId);
                break;
            case 2:
                ReadJsonString("/json/id",resultId);
                break;
            case 5:
                items.Clear();
                AddItemFromJson("/json/");
                break;
            case 6:
                ParseItemList("/json/");
                break;
            // Both URI fields receive ChunkUri, but chunkUri only on the streamed path, where
            // BuildRequestUrl prefers it.
            case 7:
                ReadJsonString("/json/ChunkUri",uploadChunkUri);
                if (base.s) ReadJsonString("/json/ChunkUri",chunkUri);
                break;
            case 8:
                ReadJsonString("/json/value/[1]/id",resultId);
                break;
            // A share reply is one link object. It replaces links without raising LinkList, and
            // its Uri becomes the method's return value.
            case 10:
            case 29:
            case 30:
            case 31:
                links.Clear();
                AddLinkFromJson("/json/",false);
                ReadJsonString("/json/Uri",shareUri);
                break;
            case 13:
                links.Clear();
                AddLinkFromJson("/json/",true);
                break;
            case 14:
                ParseLinkList("/json/");
                break;
            case 15:
                ParseItemList("/json/");
                break;
            case 16:
                ReadJsonString("/json/id",resultId);
                break;
            case 19:
                users.Clear();
                AddUserFromJson("/json/");
                break;
            case 20:
                ParseUserList("/json/");
                break;
            case 23:
                permissions.Clear();
                AddPermissionFromJson("/json/");
                break;
            case 24:
                ParsePermissionList("/json/");
                break;
            // Search paging state in skipCount is updated inside ParseSearchResults.
            case 25:
                ParseSearchResults();
                break;
            // The size is read through base.X and stored in downloadSize for DownloadItem's next
            // step.
            case 28:
                ReadJsonString("/json/FileSizeBytes",base.X);
                downloadSize = base.X.rA();
                break;
        } 
        /*end switch*/
        if (uiAction != 9 && uiAction != 8) mG();
    }
    protected internal override void OnDataReceived(string key,int length,byte[] valueBytes,int valueLen,bool multiFlag) {
    }
    protected internal override void OnMessage(TextBuffer2 evt) {
    }
    /// <summary>
    /// Each Fire method forwards its arguments to events only when the parent implemented
    /// IShareFileEvents.
    /// </summary>
    public override void FireFragmentComplete(int fragIndex,int fragNum,bool[] inResults) { if (events!= null) { events.FireFragmentComplete(fragIndex,fragNum,inResults);  }  }
    public void FireItemList(string id,string name,string displayName,string path,string type,int typeValue,string description,string expirationDate,string creator,string creationDate,long fileSizeBytes) { if (events!= null) { events.FireItemList(id,name,displayName,path,type,typeValue,description,expirationDate,creator,creationDate,fileSizeBytes);  }  }
    public void FireLinkList(string id,string url,string title,int customerType,int linkAccessType,string expirationDate,string email,bool includeViewOnline,int maxDownloads,int totalDownloadCount,bool viewOnlineAccess) { if (events!= null) { events.FireLinkList(id,url,title,customerType,linkAccessType,expirationDate,email,includeViewOnline,maxDownloads,totalDownloadCount,viewOnlineAccess);  }  }
    public void FirePermissionList(string principalID,string principalName,bool canDownload,bool canUpload,bool canView,bool canDelete,bool canManagePermission,bool notifyOnDownload,bool notifyOnUpload,bool isOwner) { if (events!= null) { events.FirePermissionList(principalID,principalName,canDownload,canUpload,canView,canDelete,canManagePermission,notifyOnDownload,notifyOnUpload,isOwner);  }  }
    public void FireUserList(string id,string userName,string firstName,string lastName,string email,string company) { if (events!= null) { events.FireUserList(id,userName,firstName,lastName,email,company);  }  }
}
}
