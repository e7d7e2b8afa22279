/*
 * Wraps the Drive v3 REST API on top of ApiClientBase, covering files, folders, revisions,
 * permissions, change feeds, shared drives and account quota. Each public operation checks its
 * arguments, lays out a path under /drive/v3 or /upload/drive/v3, and hands it with an integer
 * method code and an optional JSON body to base-class helpers. It then reads the reply through
 * path expressions such as /json/files/[1] into DriveEntry, PermissionRecord, ChangeRecord or
 * ItemRef objects. Parsed items are kept in ResultList fields and also reported through the
 * owner's IDriveEvents callbacks. Settings live in fields that ResetState restores and GetProperty
 * exposes by name, and uploads run through a resumable session URL whose offset CheckResumeOffset
 * can recover after a failed request.
 */
using System;

namespace CloudStorage {
	  /// <summary>
	  /// The class implements IDriveEvents itself; each Fire method at the end forwards to the
	  /// owner's handler when the owner implements that interface and does nothing otherwise.
	  /// </summary>
	  internal class DriveService : ApiClientBase, IDriveEvents, IBoxRequestHandler, IBoxSessionEvents {
		private bool includeFolderProperties = false;
		private bool includeItemsFromAllDrives = true;
		/// <summary>
		/// Picks the folder filter ListFiles adds as a q pair: 1 excludes the folder MIME type, 2
		/// keeps only it, and 0 adds no filter. SetListResourcesMode rejects anything outside 0 to
		/// 2.
		/// </summary>
		private int listResourcesMode = 0;
		/// <summary>
		/// Mapped by GetCorpora: 0 to user, 1 to domain, 2 to drive, 3 to allDrives. Scope 2 also
		/// needs sharedDriveId, or ListFiles throws 604 before any request is made.
		/// </summary>
		private int listResourcesScope = 0;
		/// <summary>
		/// -1 is the unset value for this and the other max*Results fields: the pageSize pair is
		/// passed to jl with a false condition, and the setters accept only -1 or a value in their
		/// range.
		/// </summary>
		private int maxPermissionResults = -1;
		private int maxResults = -1;
		private int maxRevisionResults = -1;
		private int maxSharedDriveResults = -1;
		/// <summary>
		/// Overwritten at the end of every ListFiles call from /json/incompleteSearch; it is
		/// readable only through GetProperty.
		/// </summary>
		private bool searchIncomplete = false;
		private bool transferOwnership = false;
		private bool useDomainAdminAccess = false;
		private OAuthClient2 authSession = null;
		/// <summary>
		/// When true, BuildUrl starts from an empty prefix instead of hostUrl, so the path argument
		/// (the resume URL taken from a Location header) forms the whole address. ClearUploadState
		/// sets it back to false.
		/// </summary>
		private bool useResumeUrl = false;
		/// <summary>
		/// While true, ClearUploadState leaves useResumeUrl and the base upload state alone;
		/// ExportResource holds it true across its first request so the state survives until the
		/// second.
		/// </summary>
		private bool keepUploadState = false;
		private AboutInfo aboutInfo = new AboutInfo();
		private ResultList changes = new ResultList();
		private ResultList searchResults = new ResultList();
		private ResultList permissions = new ResultList();
		private ResultList queryParams = new ResultList();
		private ResultList resources = new ResultList();
		private ResultList sharedDrives = new ResultList();
		private TextBuffer2 rootPath = new TextBuffer2();
		private TextBuffer2 pageToken = new TextBuffer2();
		private TextBuffer2 filesPageToken = new TextBuffer2();
		private TextBuffer2 docsExportFormat = new TextBuffer2();
		private TextBuffer2 drawingsExportFormat = new TextBuffer2();
		private TextBuffer2 sheetsExportFormat = new TextBuffer2();
		private TextBuffer2 slidesExportFormat = new TextBuffer2();
		private TextBuffer2 startPageToken = new TextBuffer2();
		private TextBuffer2 permissionsPageToken = new TextBuffer2();
		private ByteBuffer3 uploadBytes = new ByteBuffer3();
		private TextBuffer2 resourcesPageToken = new TextBuffer2();
		private TextBuffer2 revisionsPageToken = new TextBuffer2();
		private TextBuffer2 resumeUrl = new TextBuffer2();
		private TextBuffer2 sharedDriveId = new TextBuffer2();
		private TextBuffer2 sharedDrivesPageToken = new TextBuffer2();
		/// <summary>
		/// Holds "default", "*" or a caller-supplied field list. ApplyFields sends the operation's
		/// own list only while this holds "default"; otherwise this value is sent instead.
		/// </summary>
		private TextBuffer2 requestedFields = new TextBuffer2();
		private TextBuffer2 clientCreatedTime = new TextBuffer2();
		private TextBuffer2 clientModifiedTime = new TextBuffer2();
		private TextBuffer2 revisionId = new TextBuffer2();
		private TextBuffer2 updateResourceFields = new TextBuffer2();
		/// <summary>
		/// The field list ListFiles passes to ApplyFields; it names the same file fields
		/// ListResources asks for, wrapped in files(...) together with nextPageToken and
		/// incompleteSearch.
		/// </summary>
		private TextBuffer2 fileListFields = new TextBuffer2();
		private IDriveEvents events = null; //used for events
		private TextBuffer2 hostUrl = new TextBuffer2();
		
		/// <summary>
		/// The owner becomes the event target only if it implements IDriveEvents. The OAuth
		/// endpoints and drive scope are registered before ResetState runs, and ResetState
		/// registers them again when G is true.
		/// </summary>
		public DriveService(object owner, object config) : base(owner, config) {
			if (owner is IDriveEvents)
				this.events = (IDriveEvents)owner;
		  
			this.authSession = new OAuthClient2(null, config, this);
			this.authSession.F("https://accounts.google.com/o/oauth2/auth", "https://accounts.google.com/o/oauth2/token", "https://www.googleapis.com/auth/drive");
			this.authSession.k().SetAccessTypeMode(1);
		  
			this.ResetState();
		}
		/// <summary>
		/// Restores every setting and clears every cached list and token to its construction-time
		/// value; the constructor and ResetSession both call it, so the two start from the same
		/// state.
		/// </summary>
		private void ResetState() {
		  this.useResumeUrl = false;
		  this.includeFolderProperties = false;
		  this.includeItemsFromAllDrives = true;
		  this.listResourcesMode = 0;
		  this.listResourcesScope = 0;
		  this.maxPermissionResults = -1;
		  this.maxResults = -1;
		  this.maxSharedDriveResults = -1;
		  this.searchIncomplete = false;
		  this.keepUploadState = false;
		  this.transferOwnership = false;
		  this.useDomainAdminAccess = false;
		  this.maxRevisionResults = -1;
		
		  this.yj("application/json");
		
		  this.aboutInfo.B();
		  this.changes.Clear();
		
		  this.searchResults.Clear();
		
		  this.pageToken.E();
		  this.filesPageToken.E();
		
		  // These four defaults must stay names GetExportFormat accepts for their type, or
		  // downloading a native document throws 202.
		  this.docsExportFormat.W("docx");
		  this.drawingsExportFormat.W("png");
		  this.sheetsExportFormat.W("xlsx");
		  this.slidesExportFormat.W("pptx");
		
		  this.hostUrl.W("https://www.googleapis.com");
		
		  this.startPageToken.E();
		
		  this.permissions.Clear();
		
		  this.permissionsPageToken.E();
		
		  this.queryParams.Clear();
		
		  this.resources.Clear();
		
		  this.uploadBytes.S();
		
		  this.resourcesPageToken.E();
		
		  this.requestedFields.W("default");
		
		  this.resumeUrl.E();
		
		  this.sharedDriveId.E();
		
		  this.sharedDrives.Clear();
		
		  this.sharedDrivesPageToken.E();
		
		  this.clientCreatedTime.E();
		  this.clientModifiedTime.E();
		
		  this.revisionsPageToken.E();
		
		  this.revisionId.E();
		
		  this.rootPath.E();
		
		  this.updateResourceFields.E();
		
		  // ListFiles passes this to ApplyFields, so with RequestedFields at "default" every
		  // listed file carries these fields, nextPageToken and incompleteSearch.
		  this.fileListFields.W("files(copyRequiresWriterPermission,createdTime,description,fullFileExtension,iconLink,id,md5Checksum,mimeType,modifiedTime,name,originalFilename,owners(displayName,emailAddress),parents,driveId,resourceKey,size,starred,trashed,viewedByMe,webViewLink),nextPageToken,incompleteSearch");
		  
		  // Re-registers the OAuth endpoints and access-type mode when G is true, repeating what
		  // the constructor does.
		  if (this.G) {
		    this.authSession.F("https://accounts.google.com/o/oauth2/auth", "https://accounts.google.com/o/oauth2/token", "https://www.googleapis.com/auth/drive");
		    this.authSession.k().SetAccessTypeMode(1);
		  }
		}
		  
		public AboutInfo GetAboutInfo() {
			return this.aboutInfo;
		}
		/// <summary>
		/// The local copy matters: SendRequestBody takes the root path from authSession only while
		/// rootPath.g() is 0.
		/// </summary>
		public override void SetRootPath(string path) {
		  this.rootPath.W(path);
		
		  base.SetRootPath(path);
		}
		public override string GetRootPath() {
			return this.rootPath.A();
		}
		public string GetPageToken() {
			return this.pageToken.A();
		}
		/// <summary>
		/// Keeps at most one of pageToken and startPageToken set: a non-empty page token clears a
		/// present start token, and SetStartPageToken does the reverse. The nested call passes an
		/// empty string, so it does not clear this field again. ListChanges then sends whichever
		/// token remains.
		/// </summary>
		public void SetPageToken(string token) {
		  if (this.W(token) > 0 && this.W(this.GetStartPageToken()) > 0) {
		    this.SetStartPageToken("");
		  }
		
		  this.pageToken.W(token);
		}
		public string GetFilesPageToken() {
			return this.filesPageToken.A();
		}
		public void SetFilesPageToken(string token) {
		  this.filesPageToken.W(token);
		}
		public ResultList GetChanges() {
			return this.changes;
		}
		public ResultList GetSearchResults() {
			return this.searchResults;
		}
		public int GetListResourcesMode() {
			return this.listResourcesMode;
		}
		/// <summary>
		/// Values outside 0 to 2 raise error 202 and leave the current mode unchanged.
		/// </summary>
		public void SetListResourcesMode(int mode) {
		  if ((mode < 0) || (mode > 2))
		    throw new ApiException2(202, "ListResourcesMode must be set to 0, 1, or 2.");
		
		  this.listResourcesMode = mode;
		}
		public int GetListResourcesScope() {
			return this.listResourcesScope;
		}
		public void SetListResourcesScope(int scope) {
		  if ((scope < 0) || (scope > 3))
		    throw new ApiException2(202, "ListResourcesScope must be set to 0, 1, 2, or 3.");
		
		  this.listResourcesScope = scope;
		}
		public int GetMaxPermissionResults() {
			return this.maxPermissionResults;
		}
		/// <summary>
		/// The permission and shared drive limits cap at 100 while MaxResults caps at 1000; -1 is
		/// accepted as the unset value and 0 is rejected.
		/// </summary>
		public void SetMaxPermissionResults(int value) {
		  if ((((value != -1) && (value < 1))) || (value > 100))
		    throw new ApiException2(202, "Valid values for MaxPermissionResults are -1 or 1-100 (inclusive).");
		
		  this.maxPermissionResults = value;
		}
		public int GetMaxResults() {
			return this.maxResults;
		}
		public void SetMaxResults(int value) {
		  if ((((value != -1) && (value < 1))) || (value > 1000))
		    throw new ApiException2(202, "Valid values for MaxResults are -1 or 1-1000 (inclusive).");
		
		  this.maxResults = value;
		}
		public void SetRevisionsPageToken(string token) {
		  this.revisionsPageToken.W(token);
		}
		public int GetMaxSharedDriveResults() {
			return this.maxSharedDriveResults;
		}
		public void SetMaxSharedDriveResults(int value) {
		  if ((((value != -1) && (value < 1))) || (value > 100))
		    throw new ApiException2(202, "Valid values for MaxSharedDriveResults are -1 or 1-100 (inclusive).");
		
		  this.maxSharedDriveResults = value;
		}
		public string GetStartPageToken() {
			return this.startPageToken.A();
		}
		public void SetStartPageToken(string token) {
		  if (this.W(token) > 0 && this.W(this.GetPageToken()) > 0) {
		    this.SetPageToken("");
		  }
		
		  this.startPageToken.W(token);
		}
		public string GetPermissionsPageToken() {
			return this.permissionsPageToken.A();
		}
		public void SetPermissionsPageToken(string token) {
		  this.permissionsPageToken.W(token);
		}
		public ResultList GetPermissions() {
			return this.permissions;
		}
		public ResultList GetQueryParams() {
			return this.queryParams;
		}
		public override string GetRange() {
			return base.C.A();
		}
		/// <summary>
		/// The range lives in base.C, which DownloadContent also checks when deciding whether to
		/// add a Range header.
		/// </summary>
		public override void SetRange(string range) {
			base.C.W(range);
		}
		/// <summary>
		/// Returns the buffer's contents; DownloadContent and ExportResource fill it when no output
		/// target is set, and UploadResource sends it.
		/// </summary>
		public byte[] GetUploadBytes() {
			return this.uploadBytes.B();
		}
		public void SetUploadBytes(byte[] data) {
		  this.uploadBytes.T(data);
		}
		public string GetResourcesPageToken() {
			return this.resourcesPageToken.A();
		}
		public void SetResourcesPageToken(string token) {
		  this.resourcesPageToken.W(token);
		}
		public ResultList GetResources() {
			return this.resources;
		}
		public string GetResumeUrl() {
			return this.resumeUrl.A();
		}
		public void SetResumeUrl(string url) {
		  this.resumeUrl.W(url);
		}
		public string GetSharedDriveId() {
			return this.sharedDriveId.A();
		}
		public void SetSharedDriveId(string driveId) {
		  this.sharedDriveId.W(driveId);
		}
		public string GetSharedDrivesPageToken() {
			return this.sharedDrivesPageToken.A();
		}
		public void SetSharedDrivesPageToken(string token) {
		  this.sharedDrivesPageToken.W(token);
		}
		public ResultList GetSharedDrives() {
			return this.sharedDrives;
		}
		public OAuth2Config GetAuthOptions() {
			return this.authSession.k();
		}
		/// <summary>
		/// The base session is reset first, then every Drive-specific setting and list via
		/// ResetState.
		/// </summary>
		public override void ResetSession() {
		  base.ResetSession();
		
		  this.ResetState();
		}
		/// <summary>
		/// Dispatches a named property: each branch returns the current value when request.H() is
		/// true, and otherwise stores a value taken from request.U(), J() or L(), after which the
		/// method returns an empty string. Numeric writes go through the public setters, so their
		/// range checks apply here too. Names without a branch fall to authSession and then to
		/// base.GetProperty.
		/// </summary>
		protected internal override string GetProperty(RequestArgs request) {
		  if (request.F("ClientCreatedTime")) {
		    if (request.H())
		      return this.clientCreatedTime.A();
		    
		    this.clientCreatedTime.W(request.U());
		  } else if (request.F("ClientModifiedTime")) {
		    if (request.H())
		      return this.clientModifiedTime.A();
		    
		    this.clientModifiedTime.W(request.U());
		  } else if (request.F("DocsExportFormat")) {
		    if (request.H())
		      return this.docsExportFormat.A();
		    
		    this.docsExportFormat.W(request.U());
		  } else if (request.F("DrawingsExportFormat")) {
		    if (request.H())
		      return this.drawingsExportFormat.A();
		    
		    this.drawingsExportFormat.W(request.U());
		  } else if (request.F("HostName") || request.F("URL")) {
		    if (request.H())
		      return this.hostUrl.A();
		    
		    this.hostUrl.W(request.U());
		  } else if (request.F("IconLink") && request.H()) {
		    // IconLink, NormalizedFileName and ResourceKey index into the resources list only,
		    // never into searchResults; an index below 0 or at or past the count throws 605. When
		    // H() is false these names match no branch and fall through to the later ones.
		    int iconIndex = request.F();
		    if ((iconIndex < 0) || (iconIndex >= this.resources.Count))
		      throw new ApiException2(605, "Invalid index.");
		
		    return ((DriveEntry)(this.resources[iconIndex])).r();
		  } else if (request.F("IncludeFolderProperties")) {
		    if (request.H())
		      return this.includeFolderProperties? "True": "False";
		    
		    this.includeFolderProperties = request.J();
		  } else if (request.F("IncludeItemsFromAllDrives")) {
		    if (request.H())
		      return this.includeItemsFromAllDrives ? "True": "False";
		    
		    this.includeItemsFromAllDrives = request.J();
		  } else if (request.F("ListResourcesMode")) {
		    if (request.H())
		      return this.GetListResourcesMode().ToString() ?? "";
		    
		    this.SetListResourcesMode(request.L());
		  } else if (request.F("ListResourcesScope")) {
		    if (request.H())
		      return this.GetListResourcesScope().ToString() ?? "";
		    
		    this.SetListResourcesScope(request.L());
		  } else if (request.F("MaxPermissionResults")) {
		    if (request.H())
		      return this.GetMaxPermissionResults().ToString() ?? "";
		    
		    this.SetMaxPermissionResults(request.L());
		  } else if (request.F("MaxResults")) {
		    if (request.H())
		      return this.GetMaxResults().ToString() ?? "";
		    
		    this.SetMaxResults(request.L());
		  } else if (request.F("MaxSharedDriveResults")) {
		    if (request.H())
		      return this.GetMaxSharedDriveResults().ToString() ?? "";
		    
		    this.SetMaxSharedDriveResults(request.L());
		  } else if (request.F("NormalizedFileName") && request.H()) {
		    int nameIndex = request.F();
		    if ((nameIndex < 0) || (nameIndex >= this.resources.Count))
		      throw new ApiException2(605, "Invalid index.");
		
		    TextBuffer2 fileName = new TextBuffer2();
		    this.GetNormalizedFileName((DriveEntry)(this.resources[nameIndex]), fileName);
		
		    return fileName.A();
		  } else if (request.F("ResourceKey") && request.H()) {
		    int keyIndex = request.F();
		    if ((keyIndex < 0) || (keyIndex >= this.resources.Count))
		      throw new ApiException2(605, "Invalid index.");
		
		    return ((DriveEntry)(this.resources[keyIndex])).vU();
		  } else if (request.F("SearchIncomplete") && request.H()) {
		    return this.searchIncomplete ? "True" : "False";
		  } else if (request.F("SharedDriveId")) {
		    if (request.H())
		      return this.GetSharedDriveId();
		    
		    this.SetSharedDriveId(request.U());
		  } else if (request.F("SheetsExportFormat")) {
		    if (request.H())
		      return this.sheetsExportFormat.A();
		    
		    this.sheetsExportFormat.W(request.U());
		  } else if (request.F("SlidesExportFormat")) {
		    if (request.H())
		      return this.slidesExportFormat.A();
		    
		    this.slidesExportFormat.W(request.U());
		  } else if (request.F("TransferOwnership")) {
		    if (request.H())
		      return this.transferOwnership ? "True" : "False";
		    
		    this.transferOwnership = request.J();
		  } else if (request.F("UseDomainAdminAccess")) {
		    if (request.H())
		      return this.useDomainAdminAccess ? "True" : "False";
		    
		    this.useDomainAdminAccess = request.J();
		  } else if (request.F("IncludeAllFields")) {
		    if (request.H())
		      return this.requestedFields.F("*") ? "True" : "False";
		
		    if (request.J())
		      this.requestedFields.W("*");
		    else
		      this.requestedFields.W("default");
		  } else if (request.F("RequestedFields")) {
		    if (request.H())
		      return this.requestedFields.A();
		    
		    this.requestedFields.W(request.U());
		  } else if (request.F("RevisionId")) {
		    if (request.H())
		      return this.revisionId.A();
		    
		    this.revisionId.W(request.U());
		  } else if (request.F("UpdateResourceFields")) {
		    if (request.H())
		      return this.updateResourceFields.A();
		    
		    this.updateResourceFields.W(request.U());
		  } else if ((this.authSession != null) && (this.authSession.k(request))) {
		    return this.authSession.T(request);
		  } else if (request.F("LogLevel")) {
		    if (request.H())
		      return base.GetProperty(request);
		    
		    this.authSession.T(request);
		    return base.GetProperty(request);
		  } else if (request.F("Range")) {
		    if (request.H())
		      return base.C.A();
		    
		    base.C.W(request.U());
		  } else {
		    return base.GetProperty(request);
		  }
		
		  return "";
		}
		/// <summary>
		/// Adding parents is an UpdateParents call with an empty removal list; when parentIds is
		/// also empty, UpdateParents returns without a request.
		/// </summary>
		public void AddResourceParent(string resourceId, string parentIds) {
		    this.jZ(resourceId, "Must specify a resource Id when calling this method.", true);
		    this.UpdateParents(resourceId, "", parentIds);
		}
		/// <summary>
		/// Filters collected here are merged into the request by BuildQueryParams, where extra q
		/// values are joined to any existing q with "and".
		/// </summary>
		public void AddQueryFilter(string name, string value) {
			this.L(this.queryParams, name, value, false);
		}
		/// <summary>
		/// Role 3 (owner in GetRoleName) is refused here and handled by SetPermissionOwner instead.
		/// Only types 0 and 1 pass, and for those ApplyPermissionChange writes emailAddress.
		/// permission.M is called with 1 before the change is applied, and the new Id is read from
		/// /json/id afterwards.
		/// </summary>
		public string CreatePermission(string resourceId, int role, int type, string email) {
		  this.jZ(resourceId, "Must specify a shared drive Id when calling this method.", true);
		  this.cN(email, "Must specify an email when calling this method.");
		
		  if (((role < 0) || (role > 5)) || (role == 3))
		    throw new ApiException2(202, "Invalid role, must be 0, 1, 2, 4, or 5.");
		  else if ((type < 0) || (type > 1))
		    throw new ApiException2(202, "Invalid permission type, must be 0 or 1.");
		
		  PermissionRecord permission = new PermissionRecord();
		  permission.J(role);
		  permission.y(type);
		  permission.F(email);
		  permission.M(1);
		
		  this.ApplyPermissionChange(resourceId, permission);
		
		  this.H("/json/id");
		  return this.x();
		}
		/// <summary>
		/// With offline access on and no prompt parameter yet, prompt=consent is added before
		/// authorizing; the root path is then taken from the session.
		/// </summary>
		public void ConfirmAuthorization() {
		  if (this.authSession.k().IsOfflineAccess() && this.authSession.pu("prompt").Length == 0) {
		    this.authSession.z().Add((Object)(new QueryPair("prompt", "consent")));
		  }
		
		  this.authSession.x(true);
		  base.SetRootPath(this.authSession.p());
		}
		/// <summary>
		/// parentIds is split on commas into the parents array; modifiedTime comes from
		/// ClientModifiedTime. A supportsAllDrives=true pair goes with the request, and the new
		/// copy's Id is read back from /json/id.
		/// </summary>
		public string CopyResource(string resourceId, string newName, string parentIds) {
		  this.jZ(resourceId, "Must specify a resource Id when calling this method.", true);
		  this.cN(newName, "Must specify a new name when calling this method.");
		
		  TextBuffer2 url = new TextBuffer2();
		  StringList parents = new StringList();
		
		  url.W("/drive/v3/files");
		  url.n('/');
		  url.tx(resourceId);
		  url.U("/copy");
		
		  this.jV(parentIds, ",", parents);
		
		  this.cD("supportsAllDrives", "true");
		
		  this.W();
		  this.rqz.Ta();
		  base.I("name", newName);
		  this.B("parents", parents, 2);
		  this.q("modifiedTime", this.clientModifiedTime.A(), 2);
		  this.rqz.TI();
		
		  this.js(url.A(), 2, this.rqz.T());
		
		  this.H("/json/id");
		  return this.x();
		}
		/// <summary>
		/// Creates a resource with the folder MIME type under the comma-separated parents and
		/// returns the new Id read from /json/id.
		/// </summary>
		public string CreateFolder(string name, string parentIds) {
		  this.cN(name, "Must specify a name when calling this method.");
		
		  StringList parents = new StringList();
		  this.jV(parentIds, ",", parents);
		
		  this.cD("supportsAllDrives", "true");
		
		  this.W();
		  this.rqz.Ta();
		  base.I("kind", "drive#file");
		  base.I("name", name);
		  base.I("mimeType", "application/vnd.google-apps.folder");
		  this.B("parents", parents, 2);
		  this.q("createdTime", this.clientCreatedTime.A(), 2);
		  this.q("modifiedTime", this.clientModifiedTime.A(), 2);
		
		  // With IncludeFolderProperties on, description, starred and times are copied from the
		  // first entry in resources. An entry's created or modified time is used only when the
		  // matching client time has g() equal to 0; otherwise an empty string is passed in its
		  // place.
		  if (this.includeFolderProperties == true && this.resources.Count > 0) {
		    DriveEntry entry = (DriveEntry)(this.resources[0]);
		
		    this.q("createdTime", this.clientCreatedTime.g() > 0? "": entry.n(), 2);
		    this.q("description", entry.S(), 2);
		    this.q("modifiedTime", this.clientModifiedTime.g() > 0? "": entry.y(), 2);
		    this.q("starred", entry.vn()? "true": "", 4);
		  }
		
		  this.rqz.TI();
		
		  this.js("/drive/v3/files", 2, this.rqz.T());
		
		  this.H("/json/id");
		  return this.x();
		}
		/// <summary>
		/// Both arguments are required; requestId goes with the request as a pair of that name, and
		/// the new drive's Id is returned from /json/id.
		/// </summary>
		public string CreateSharedDrive(string name, string requestId) {
		  this.cN(name, "Must specify a name when calling this method.");
		  this.cN(requestId, "Must specify a non-empty request Id when calling this method.");
		
		  this.cD("requestId", requestId);
		
		  this.W();
		  this.rqz.Ta();
		  base.I("kind", "drive#drive");
		  base.I("name", name);
		
		  this.rqz.TI();
		
		  this.js("/drive/v3/drives", 2, this.rqz.T());
		
		  this.H("/json/id");
		  return this.x();
		}
		/// <summary>
		/// When revisionId is set, the path gains /revisions/ and that Id, so the request targets
		/// one revision of the file instead of the file itself.
		/// </summary>
		public void DeleteResource(string resourceId) {
		  this.jZ(resourceId, "Must specify a resource Id when calling this method.", true);
		
		  TextBuffer2 url = new TextBuffer2();
		
		  url.W("/drive/v3/files");
		  url.n('/');
		  url.tx(resourceId);
		
		  this.cD("supportsAllDrives", "true");
		
		  if (this.revisionId.g() > 0) {
		    url.U("/revisions/");
		    url.tx(this.revisionId.A());
		  }
		
		  this.js(url.A(), 6, "");
		}
		public void DeleteSharedDrive(string driveId) {
		  this.jZ(driveId, "Must specify a shared drive Id when calling this method.", true);
		
		  TextBuffer2 url = new TextBuffer2();
		
		  url.W("/drive/v3/drives");
		  url.n('/');
		  url.tx(driveId);
		
		  this.js(url.A(), 6, "");
		}
		/// <summary>
		/// Fetches only mimeType and size first, and refuses when entry.vK() is 1. An empty
		/// exportMimeType lets GetExportFormat derive the export MIME type and file extension from
		/// the resource's own MIME type. A non-empty result routes to ExportResource, and an empty
		/// one (a type with no export mapping) to DownloadContent with the known size.
		/// </summary>
		public void DownloadResource(string resourceId, string exportMimeType) {
		  this.jZ(resourceId, "Must specify a resource Id when calling this method.", true);
		
		  DriveEntry entry = new DriveEntry();
		  this.QueryResource(resourceId, "mimeType,size", entry);
		  if (1 == entry.vK())
		    throw new ApiException2(607, "The specified resource is a folder and cannot be downloaded.");
		
		  TextBuffer2 mimeType = new TextBuffer2();
		  TextBuffer2 extension = new TextBuffer2();
		  mimeType.W(exportMimeType);
		
		  if (0 == mimeType.g()) {
		    mimeType.W(entry.J());
		    this.GetExportFormat(mimeType, extension);
		  }
		
		  // The local file name is changed only when an extension came from GetExportFormat and
		  // the current name, compared after M() on both buffers, does not already end with it;
		  // for example a Docs file saved as Report becomes Report.docx under the default format.
		  // An explicit exportMimeType leaves the extension empty, so no rename happens.
		  if (mimeType.g() > 0) {	
		    if ((base.Q.k() > 0) && (extension.g() > 0)) {
		      TextBuffer2 currentName = new TextBuffer2();
		      TextBuffer2 newExtension = new TextBuffer2();
		
		      currentName.W(base.Q.r());
		      newExtension.tk(extension);
		      currentName.M();
		      newExtension.M();
		
		      if (currentName.tU(newExtension.A()) == false) {
		        base.Q.E(extension.A());
		        this.aY(base.Q);
		      }
		    }
		    this.ExportResource(resourceId, mimeType.A());
		  } else {
		    this.DownloadContent(resourceId, entry.vv());
		  }
		}
		/// <summary>
		/// Uses method code 6, the same code DeleteResource and DeleteSharedDrive use, on
		/// /drive/v3/files/trash.
		/// </summary>
		public void EmptyTrash() {
		  TextBuffer2 url = new TextBuffer2();
		
		  url.W("/drive/v3/files");
		  url.U("/trash");
		
		  this.js(url.A(), 6, "");
		}
		/// <summary>
		/// aboutInfo is reset after the request and before parsing, so any field missing from the
		/// reply keeps its reset value instead of the previous call's.
		/// </summary>
		public void GetAbout() {
		  this.ApplyFields("canCreateDrives,storageQuota(usageInDrive,limit,usage,usageInDriveTrash),user(emailAddress,displayName,permissionId)");
		  
		  this.js("/drive/v3/about", 1, "");
		
		  this.aboutInfo.B();
		
		  if (this.U("/json/canCreateDrives")) {
		    this.aboutInfo.D(this.z());
		  }
		  if (this.U("/json/storageQuota/usageInDrive")) {
		    this.aboutInfo.y(this.rr());
		  }
		  if (this.U("/json/user/emailAddress")) {
		    this.aboutInfo.r(this.x());
		  }
		  if (this.U("/json/user/displayName")) {
		    this.aboutInfo.A(this.x());
		  }
		  if (this.U("/json/user/permissionId")) {
		    this.aboutInfo.L(this.x());
		  }
		  if (this.U("/json/storageQuota/limit")) {
		    this.aboutInfo.q(this.rr());
		  }
		  if (this.U("/json/storageQuota/usage")) {
		    this.aboutInfo.g(this.rr());
		  }
		  if (this.U("/json/storageQuota/usageInDriveTrash")) {
		    this.aboutInfo.F(this.rr());
		  }
		}
		/// <summary>
		/// Storing the token through SetStartPageToken also clears any page token, so the next
		/// ListChanges starts from this point.
		/// </summary>
		public void FetchStartPageToken() {
		  TextBuffer2 url = new TextBuffer2();
		
		  url.W("/drive/v3/changes");
		  url.U("/startPageToken");
		
		  this.cD("supportsAllDrives", "true");
		  this.cy("driveId", this.sharedDriveId.A());
		
		  this.js(url.A(), 1, "");
		
		  this.H("/json/startPageToken");
		  this.SetStartPageToken(this.x());
		}
		/// <summary>
		/// Replaces the whole permissions list with this one record and clears the permissions page
		/// token, so a later ListPermissions starts from the first page.
		/// </summary>
		public void GetPermission(string resourceId, string permissionId) {
		  this.jZ(resourceId, "Must specify a file, folder, or shared drive Id when calling this method.", true);
		  this.jZ(permissionId, "Must specify a permission Id when calling this method.", true);
		
		  TextBuffer2 url = new TextBuffer2();
		  PermissionRecord permission = new PermissionRecord();
		
		  url.W("/drive/v3/files");
		  url.n('/');
		  url.tx(resourceId);
		  url.U("/permissions/");
		  url.tx(permissionId);
		
		  this.cD("supportsAllDrives", "true");
		
		  this.ApplyFields("allowFileDiscovery,domain,emailAddress,id,role,type");
		
		  this.jK(this.useDomainAdminAccess, "useDomainAdminAccess", "true");
		
		  this.js(url.A(), 1, "");
		
		  this.ParsePermission("/json", permission);
		
		  this.permissions.Clear();
		  this.SetPermissionsPageToken("");
		  this.permissions.Add((Object)permission);
		
		  this.FirePermissionList(permission.I(), permission.L(), permission.O(), permission.g(), 
			permission.D(), permission.J());
		}
		/// <summary>
		/// Each Id from the comma-separated list is fetched in turn into a temporary list, and
		/// resources is replaced only after all fetches succeed, so a failure partway leaves the
		/// previous list in place. With revisionId set, each Id is read as a revision of that file
		/// with the smaller revision field set, and the revisions page token is cleared instead of
		/// the resources one.
		/// </summary>
		public void ListResources(string resourceIds) {
		  StringList ids = new StringList();
		  bool useRevision = this.revisionId.g() > 0;
		
		  this.jV(resourceIds, ",", ids);
		
		  try {
		    ResultList entries = new ResultList();
		
		    for (int index = 0; index < ids.r(); index++) {
		      DriveEntry entry = new DriveEntry();
		      TextBuffer2 fields = new TextBuffer2();
		
		      if (this.requestedFields.F("default")) {
		        fields.W((useRevision? "id,mimeType,modifiedTime,originalFilename,md5Checksum,size": 
					"copyRequiresWriterPermission,createdTime,description,fullFileExtension," +
					"iconLink,id,md5Checksum,mimeType,modifiedTime,name,originalFilename,owners" +
					"(displayName,emailAddress),parents,driveId,resourceKey,size,starred,trashed,v" +
					"iewedByMe,webViewLink"));
		      }
		      else {
		        fields.W(this.requestedFields.A());
		      }
		
		      this.QueryResource(ids.F(index), fields.A(), entry);
		      entries.Add((Object)entry);
		    }
		
		    this.resources.Clear();
		
		    if (useRevision) {
		      this.SetRevisionsPageToken("");
		    }
		    else {
		      this.SetResourcesPageToken("");
		    }
		
		    for (int index = 0; index < entries.Count; index++) {
		      DriveEntry entry = (DriveEntry)(entries[index]);
		      this.resources.Add((Object)entry);
		      this.FireResourceList(entry.c(), entry.M(), entry.p(), entry.S(), 
				entry.vK(), entry.vf(), entry.n(), entry.y(), entry.vv(), entry.vS());
		    }
		  }
		  finally {
		    // Runs even when a fetch throws, so upload state never outlasts this call.
		    this.ClearUploadState();
		  }
		}
		/// <summary>
		/// Like GetPermission, this leaves sharedDrives holding only the fetched drive and clears
		/// its page token.
		/// </summary>
		public void GetSharedDrive(string driveId) {
		  this.jZ(driveId, "Must specify a shared drive Id when calling this method.", true);
		  
		  TextBuffer2 url = new TextBuffer2();
		  ItemRef drive = new ItemRef();
		
		  url.W("/drive/v3/drives");
		  url.n('/');
		  url.tx(driveId);
		
		  this.ApplyFields("capabilities,createdTime,hidden,id,name,restrictions");
		
		  this.jK(this.useDomainAdminAccess, "useDomainAdminAccess", "true");
		
		  this.js(url.A(), 1, "");
		
		  this.ParseSharedDrive("/json", drive);
		
		  this.sharedDrives.Clear();
		
		  this.SetSharedDrivesPageToken("");
		  this.sharedDrives.Add((Object)drive);
		
		  this.FireSharedDriveList(drive.U(), drive.O(), drive.D(), drive.E(), drive.g(), 
			drive.S());
		}
		public void ResumeUpload() {
		  this.cN(this.resumeUrl.A(), "ResumeURL must be set before calling this method.");
		
		  int timeout = this.xc();
		  TextBuffer2 savedHeaders = new TextBuffer2();
		  TextBuffer2 headers = new TextBuffer2();
		
		  savedHeaders.W(this.xR());
		
		  headers.U("Content-Length: 0\r\n");
		  headers.U("Content-Range: bytes */*\r\n");
		
		  this.ya(0);
		  this.yE(headers.A());
		
		  try {
		    this.useResumeUrl = true;
		    this.js(this.resumeUrl.A(), 5, "");
		  }
		  catch (ApiException2) {
		    if (this.CheckResumeOffset() > 0)
		      throw;
		  }
		  finally {
		    this.ya(timeout);
		    this.yE(savedHeaders.A());
		    this.useResumeUrl = false;
		  }
		}
		/// <summary>
		/// Fetches a start token first when neither token is set, then sends pageToken if it has
		/// content and startPageToken otherwise. The changes list is cleared unless qxs is true and
		/// a page token was used, so consecutive pages accumulate. A nextPageToken becomes the new
		/// pageToken; otherwise newStartPageToken becomes the start token, and through the setters
		/// only one of the two stays set.
		/// </summary>
		public void ListChanges() {
		  if (this.pageToken.g() == 0 && this.startPageToken.g() == 0) {
		    this.FetchStartPageToken();
		  }
		
		  this.cD("pageToken", (this.pageToken.g() > 0)? this.pageToken.A(): this.startPageToken.A());
		
		  this.cD("supportsAllDrives", "true");
		  if (this.includeItemsFromAllDrives) {
		    this.cD("includeItemsFromAllDrives", "true");
		    this.cy("driveId", this.sharedDriveId.A());
		  }
		
		  this.jl(this.maxResults != -1, "pageSize", this.maxResults);
		
		  this.js("/drive/v3/changes", 1, "");
		
		  if (this.qxs == false || this.pageToken.g() == 0) {
		    this.changes.Clear();
		  }
		
		  this.ParseChanges();
		
		  if (this.U("/json/nextPageToken")) {
		    this.SetPageToken(this.x());
		  }
		  else if (this.U("/json/newStartPageToken")) {
		    this.SetStartPageToken(this.x());
		  }
		}
		/// <summary>
		/// Builds one q clause such as 'a' in parents or 'b' in parents for folderIds a,b and
		/// throws 604 when the list is empty. Results go to searchResults and use filesPageToken,
		/// since ListFiles is called with true.
		/// </summary>
		public void QueryByParents(string folderIds) {
		  StringList ids = new StringList();
		
		  this.jV(folderIds, ",", ids);
		  if (ids.r() == 0)
		    throw new ApiException2(604, "Must supply at least one folder Id when calling this method.");
		
		  TextBuffer2 query = new TextBuffer2();
		  for (int index = 0; index < ids.r(); index++) {
		    if (index > 0) {
		      query.U(" or ");
		    }
		
		    query.n('\'');
		    query.U(ids.F(index));
		    query.U("' in parents");
		  }
		
		  // BuildQueryParams later wraps this clause in parentheses and joins it with "and" to any
		  // other q pair, so the "or" here stays grouped.
		  this.L(this.qyd, "q", query.A(), true);
		
		  this.ListFiles(true);
		}
		/// <summary>
		/// Reads the resource's parents and then loads those parent Ids into resources through
		/// ListResources. While qye is true, SendRequestBody skips its cb() call after each
		/// request; finally resets qye so later requests get it again.
		/// </summary>
		public void ListFolderContents(string resourceId) {
		  this.jZ(resourceId, "Must specify a resource Id when calling this method.", true);
		
		  DriveEntry entry = new DriveEntry();
		
		  try {
		    this.qye = true;
		    this.cb();
		
		    this.QueryResource(resourceId, "parents", entry);
		
		    this.ListResources(entry.z());
		  }
		  finally {
		    this.qye = false;
		  }
		}
		/// <summary>
		/// Permissions accumulate across pages only while qxs is true and a permissions page token
		/// was sent; the stored token becomes empty when the reply has no nextPageToken.
		/// </summary>
		public void ListPermissions(string resourceId) {
		  this.jZ(resourceId, "Must specify a file, folder, or shared drive Id when calling this method.", true);
		
		  TextBuffer2 url = new TextBuffer2();
		  
		  url.W("/drive/v3/files");
		  url.n('/');
		  url.tx(resourceId);
		  url.U("/permissions");
		
		  this.cD("supportsAllDrives", "true");
		
		  this.ApplyFields("permissions(allowFileDiscovery,domain,emailAddress,id,role,type),nextPageToken");
		
		  this.cy("pageToken", this.permissionsPageToken.A());
		  this.jl(this.maxPermissionResults != -1, "pageSize", this.maxPermissionResults);
		
		  this.jK(this.useDomainAdminAccess, "useDomainAdminAccess", "true");
		
		  this.js(url.A(), 1, "");
		
		  if (this.qxs == false || this.permissionsPageToken.g() == 0) {
		    this.permissions.Clear();
		  }
		
		  this.ParsePermissions();
		
		  this.SetPermissionsPageToken(this.U("/json/nextPageToken")? this.x(): "");
		}
		/// <summary>
		/// Goes through ListFiles with false, so results land in resources and paging uses
		/// resourcesPageToken.
		/// </summary>
		public void SearchFiles() {
		  this.ListFiles(false);
		}
		/// <summary>
		/// Revisions are parsed into the resources list, the same list ListFiles fills, and paging
		/// uses revisionsPageToken.
		/// </summary>
		public void ListRevisions(string fileId) {
		  this.jZ(fileId, "Must specify a file Id when calling this method.", true);
		
		  TextBuffer2 url = new TextBuffer2();
		
		  url.W("/drive/v3/files");
		  url.n('/');
		  url.tx(fileId);
		  url.U("/revisions");
		
		  this.jl(this.maxRevisionResults != -1, "pageSize", this.maxRevisionResults);
		  this.cy("pageToken", this.revisionsPageToken.A());
		
		  this.ApplyFields("revisions(id,mimeType,modifiedTime,originalFilename,md5Checksum,size),nextPageToken");
		
		  this.js(url.A(), 1, "");
		
		  if (this.qxs == false || this.revisionsPageToken.g() == 0) {
		    this.resources.Clear();
		  }
		
		  this.ParseRevisions();
		
		  this.SetRevisionsPageToken(this.U("/json/nextPageToken")? this.x(): "");
		}
		/// <summary>
		/// No Id is needed; the shared drive page limit, page token and useDomainAdminAccess all
		/// come from fields.
		/// </summary>
		public void ListSharedDrives() {
		  this.ApplyFields("drives(capabilities,createdTime,hidden,id,name,restrictions),nextPageToken");
		
		  this.cy("pageToken", this.sharedDrivesPageToken.A());
		  this.jl(this.maxSharedDriveResults != -1, "pageSize", this.maxSharedDriveResults);
		
		  this.jK(this.useDomainAdminAccess, "useDomainAdminAccess", "true");
		
		  this.js("/drive/v3/drives", 1, "");
		
		  if (this.qxs == false || this.sharedDrivesPageToken.g() == 0) {
		    this.sharedDrives.Clear();
		  }
		
		  this.ParseSharedDrives();
		
		  this.SetSharedDrivesPageToken(this.U("/json/nextPageToken")? this.x(): "");
		}
		/// <summary>
		/// Current parents are read first and all of them are passed as the removal list, so the
		/// resource ends up under newParentIds only. qye stays true across both requests and is
		/// reset in finally.
		/// </summary>
		public void MoveResource(string resourceId, string newParentIds) {
		  this.jZ(resourceId, "Must specify a resource Id when calling this method.", true);
		
		  DriveEntry entry = new DriveEntry();
		
		  try {
		    this.qye = true;
		    this.cb();
		
		    this.QueryResource(resourceId, "parents", entry);
		
		    this.UpdateParents(resourceId, entry.z(), newParentIds);
		  }
		  finally {
		    this.qye = false;
		  }
		}
		public void RemoveParents(string resourceId, string parentIds) {
			this.jZ(resourceId, "Must specify a resource Id when calling this method.", true);
			this.UpdateParents(resourceId, parentIds, "");
		}
		/// <summary>
		/// Calls permission.M with 3 and sets only the permission Id, so ApplyPermissionChange
		/// appends that Id to the path and builds no JSON body.
		/// </summary>
		public void SetPermissionOwner(string driveId, string permissionId) {
		    this.jZ(driveId, "Must specify a shared drive Id when calling this method.", true);
		    this.jZ(permissionId, "Must specify a permission Id when calling this method.", true);
		
		    PermissionRecord permission = new PermissionRecord();
		
		    permission.r(permissionId);
		    permission.M(3);
		
		    this.ApplyPermissionChange(driveId, permission);
		}
		public void UntrashResource(string resourceId) {
			this.jZ(resourceId, "Must specify a resource Id when calling this method.", true);
			this.SetTrashed(resourceId, false);
		}
		/// <summary>
		/// c(httpMethod, 1) must yield one of the six codes listed below; anything else throws 202.
		/// A path without a leading slash gets one, so files and /files both become
		/// /drive/v3/files.
		/// </summary>
		public void SendRequest(string httpMethod, string requestPath, string body) {
		  int method = this.c(httpMethod, 1);
		  switch (method) {
		  case 1:
		  case 3:
		  case 2:
		  case 5:
		  case 7:
		  case 6:
		    break;
		  default:
		    throw new ApiException2(202, "HttpMethod must be GET, HEAD, POST, PUT, PATCH, or DELETE.");
		  }
		  
		  if (this.W(requestPath) == 0)
		    throw new ApiException2(202, "RequestPath must not be empty.");
		
		  TextBuffer2 path = new TextBuffer2();
		  path.W("/drive/v3");
		  if (!(requestPath[0] == '/'))
		    path.n('/');
		  path.U(requestPath);
		
		  // requestPath is indexed only after the emptiness check above has thrown for an empty
		  // path.
		  this.jP(false, -1L, false);
		
		  this.J(path.A(), method, body, false);
		
		  this.p(this.uploadBytes, false);
		
		  if (this.H()) {
		    TextBuffer2 text = new TextBuffer2();
		
		    this.DC(text);
		    this.aX(text);
		  }
		}
		/// <summary>
		/// Selects /hide or /unhide from the flag and sends no body with method code 2.
		/// </summary>
		public void HideSharedDrive(string driveId, bool hide) {
		    this.jZ(driveId, "Must specify a shared drive Id when calling this method.", true);
		
		    TextBuffer2 url = new TextBuffer2();
		
		    url.W("/drive/v3/drives");
		    url.n('/');
		    url.tx(driveId);
		    url.U(hide? "/hide": "/unhide");
		
		    this.js(url.A(), 2, "");
		}
		public void TrashResource(string resourceId) {
			this.jZ(resourceId, "Must specify a resource Id when calling this method.", true);
			this.SetTrashed(resourceId, true);
		}
		/// <summary>
		/// Applies every record in permissions to one resource in list order. A failure stops the
		/// loop and is rethrown with the failing index prepended, while keeping the original error
		/// code from ApiException2.J. Records handled before the failure have already had
		/// permission.M(0) called by ApplyPermissionChange.
		/// </summary>
		public void BatchUpdatePermissions(string resourceId) {
		    this.jZ(resourceId, "Must specify a resource Id when calling this method.", true);
		    this.cb();
		    this.qye = true;
		
		    for (int index = 0; index < this.permissions.Count; index++) {
		      PermissionRecord permission = (PermissionRecord)(this.permissions[index]);
		      try {
		        this.ApplyPermissionChange(resourceId, permission);
		      }
		      catch (System.Exception error) {
		        this.qye = false;
		
		        TextBuffer2 message = new TextBuffer2();
		        message.W("The following error occurred while processing the Permission item at index ");
		        message.I(index);
		        message.U(": ");
		        message.U(ApiException2.c(error));
		
		        throw new ApiException2(ApiException2.J(error), message.A());
		      }
		    }
		
		    this.qye = false;
		}
		/// <summary>
		/// Only an entry already in resources can be updated; its metadata and any upload bytes are
		/// sent through UploadResource in update mode, and a missing Id throws 604.
		/// </summary>
		public void ApplyResourceUpdate(string resourceId) {
		  this.jZ(resourceId, "Must specify a resource Id when calling this method.", true);
		
		  DriveEntry entry = this.FindResource(resourceId);
		  if (entry == null) {
		    TextBuffer2 message = new TextBuffer2();
		
		    message.W("Could not find an item in the Resource");
		    message.U("s collection property");
		    message.U(" with the specified resource Id.");
		
		    throw new ApiException2(604, message.A());
		  }
		
		  this.UploadResource("", "", entry, true);
		}
		/// <summary>
		/// Flags: 1 adminManagedRestrictions, 2 copyRequiresWriterPermission, 4 domainUsersOnly, 8
		/// driveMembersOnly, the same bits ParseSharedDrive reads. An empty name with both masks 0
		/// returns with no request. Any bit above 8 fails the mask-of-15 check, and a bit in both
		/// masks throws. For example set 5 and unset 2 pass because 5|15 and 2|15 are 15 and
		/// 5&amp;2 is 0; changed is then 7.
		/// </summary>
		public void UpdateSharedDriveRestrictions(string driveId, string name, int setRestrictions, int unsetRestrictions) {
		    this.jZ(driveId, "Must specify a shared drive Id when calling this method.", true);
		    if (0 == this.W(name) && 0 == setRestrictions && 0 == unsetRestrictions) return;
		
		    if ((setRestrictions | 15) != 15)
		      throw new ApiException2(202, "Invalid flag present in SetRestrictions value.");
		    else if ((unsetRestrictions | 15) != 15)
		      throw new ApiException2(202, "Invalid flag present in UnsetRestrictions value.");
		    else if (0 != (setRestrictions & unsetRestrictions))
		      throw new ApiException2(202, "No flag may be present in both SetRestrictions and UnsetRestrictions.");
		
		    TextBuffer2 url = new TextBuffer2();
		
		    url.W("/drive/v3/drives");
		    url.n('/');
		    url.tx(driveId);
		
		    this.jK(this.useDomainAdminAccess, "useDomainAdminAccess", "true");
		
		    this.W();
		    this.rqz.Ta();
		
		    this.q("name", name, 2);
		
		    if (setRestrictions != 0 || unsetRestrictions != 0) {
		      this.rqz.F("restrictions");
		      this.rqz.Ta();
		
		      // Only flags present in changed are written, so restrictions in neither mask keep
		      // their server value.
		      int changed = setRestrictions | unsetRestrictions;
		      if (this.cI(changed, 1))
		        this.A("adminManagedRestrictions", this.cI(setRestrictions, 1));
		
		      if (this.cI(changed, 2))
		        this.A("copyRequiresWriterPermission", this.cI(setRestrictions, 2));
		
		      if (this.cI(changed, 4))
		        this.A("domainUsersOnly", this.cI(setRestrictions, 4));
		
		      if (this.cI(changed, 8))
		        this.A("driveMembersOnly", this.cI(setRestrictions, 8));
		
		      this.rqz.TI();
		    }
		
		    this.rqz.TI();
		    this.js(url.A(), 7, this.rqz.T());
	    }
		/// <summary>
		/// Same role rule as CreatePermission: 0, 1, 2, 4 or 5. permission.M is called with 2, so
		/// ApplyPermissionChange sends only the role field to the path ending in permissionId.
		/// </summary>
		public void SetPermissionRole(string resourceId, string permissionId, int role) {
		    this.jZ(resourceId, "Must specify a shared drive Id when calling this method.", true);
		    this.jZ(permissionId, "Must specify a permission Id when calling this method.", true);
		
		    if ((role < 0) || (role > 5) || (role == 3))
		      throw new ApiException2(202, "Invalid role, must be 0, 1, 2, 4, or 5.");
		
		    PermissionRecord permission = new PermissionRecord();
		
		    permission.r(permissionId);
		    permission.J(role);
		    permission.M(2);
		
		    this.ApplyPermissionChange(resourceId, permission);
		}
		/// <summary>
		/// Calls UploadResource in create mode with the given name, using the first entry in
		/// resources as the metadata source when there is one; the returned Id is written into that
		/// entry through entry.M and returned.
		/// </summary>
		public string RenameResource(string name, string mimeType) {
		    this.cN(name, "Must specify a file name to use as the new resource name when calling this method.");
		
		    DriveEntry entry = (this.resources.Count > 0)? (DriveEntry)(this.resources[0]): null;
		    this.UploadResource(name, mimeType, entry, false);
		
		    this.H("/json/id");
		    if (entry != null) {
		      entry.M(this.x());
		    }
		
		    return this.x();
		}
		/// <summary>
		/// Keeps a single rule for all callers: each operation's own field list applies only while
		/// requestedFields is "default", and any other value (such as "*") replaces it.
		/// </summary>
		private void ApplyFields(string fields) {
		  if (this.requestedFields.F("default"))
		    this.cD("fields", fields);
		  else
		    this.cy("fields", this.requestedFields.A());
		}
		/// <summary>
		/// The value from permission.q() picks the request. 0 returns at once without a request; 2
		/// and above append the permission Id to the path. Values 1 and 2 write a role body, and 1
		/// also writes the type and its address fields. Method code 2 is used for 1, 7 for 2 and 6
		/// for anything else. After the request, permission.M(0) is called, and for 1 the new Id is
		/// stored through permission.r.
		/// </summary>
		private void ApplyPermissionChange(string resourceId, PermissionRecord permission) {
		  int action = permission.q();
		  if (0 == action)
		    return;
		
		  TextBuffer2 url = new TextBuffer2();
		  url.W("/drive/v3/files");
		  url.n('/');
		  url.tx(resourceId);
		  url.U("/permissions");
		  if (action >= 2) {
		    url.n('/');
		    url.tx(permission.I());
		  }
		
		  this.cD("supportsAllDrives", "true");
		  this.jK(this.useDomainAdminAccess, "useDomainAdminAccess", "true");
		
		  this.W();
		  if (1 == action || 2 == action) {
		    this.jK(this.transferOwnership, "transferOwnership", "true");
		
		    TextBuffer2 value = new TextBuffer2();
		    this.rqz.Ta();
		
		    this.GetRoleName(permission.L(), value);
		    base.I("role", value.A());
		
		    if (1 == action) {
		      this.GetPermissionTypeName(permission.O(), value);
		      base.I("type", value.A());
		
		      // Types 0 and 1 carry an emailAddress; type 2 carries a domain; types 2 and 3 both
		      // carry allowFileDiscovery.
		      if (permission.O() <= 1) {
		        base.I("emailAddress", permission.g());
		      }
		      else {
		        if (2 == permission.O()) {
		          base.I("domain", permission.D());
		        }
		        this.A("allowFileDiscovery", permission.J());
		      }
		    }
		
		    this.rqz.TI();
		  }
		
		  this.js(url.A(), (1 == action)? 2: (2 == action? 7: 6), this.rqz.T());
		
		  permission.M(0);
		  if (1 == action) {
		    this.H("/json/id");
		    permission.r(this.x());
		  }
		}
		private void WriteResourceMetadata(string name, string mimeType, DriveEntry entry, bool isUpdate) {
		  StringList fieldsToUpdate = new StringList();
		  if (isUpdate)
		    this.jV(this.updateResourceFields.A(), ",", fieldsToUpdate);
		
		  this.W();
		  this.rqz.Ta();
		  base.I("kind", "drive#file");
		  base.I("name", name);
		  this.c("mimeType", mimeType, 2, fieldsToUpdate);
		  if (entry != null) {
		    if (1 != entry.vK()) {
		      this.I("copyRequiresWriterPermission", entry.v(), fieldsToUpdate);
		    }
		    this.c("description", entry.S(), 2, fieldsToUpdate);  
		    this.c("modifiedTime", (this.clientModifiedTime.g() > 0)? "": entry.y(), 2, fieldsToUpdate);
		    this.I("starred", entry.vn(), fieldsToUpdate);
		
		    // Parents and created time are sent only when creating, since the update paths in this
		    // class change parents through UpdateParents instead.
		    if (false == isUpdate) {
		      StringList parents = new StringList();
		      this.q("createdTime", (this.clientCreatedTime.g() > 0)? "": entry.n(), 2);
		      this.jV(entry.z(), ",", parents);
		      this.B("parents", parents, 2);
		    }
		
		    if (isUpdate) {
		      this.I("trashed", entry.vS(), fieldsToUpdate);
		    }
		  }
		  if (false == isUpdate) {
		    this.q("createdTime", this.clientCreatedTime.A(), 2);
		  }
		  this.c("modifiedTime", this.clientModifiedTime.A(), 2, fieldsToUpdate);
		  this.rqz.TI();
		}
		/// <summary>
		/// Sends alt=media so the reply is the file content. A Range header is appended to the
		/// existing extra headers, with a CRLF added first if missing, when qxz is positive or
		/// base.C has text. The extra headers are restored in finally. A size of 0 or more is
		/// passed to jP with a true last flag, and a negative size with false.
		/// </summary>
		public void DownloadContent(string resourceId, long size) {
		  TextBuffer2 url = new TextBuffer2();
		  TextBuffer2 headers = new TextBuffer2();
		  TextBuffer2 savedHeaders = new TextBuffer2();
		
		  try {
		    url.W("/drive/v3/files");
		    url.n('/');
		    url.tx(resourceId);
		    this.cD("alt", "media");
		    this.cD("supportsAllDrives", "true");
		
		    this.DH(true);
		
		    if (this.revisionId.g() > 0) {
		      url.U("/revisions/");
		      url.tx(this.revisionId.A());
		    }
		
		    savedHeaders.W(this.xR());
		    if (this.qxz > 0 || base.C.g() > 0) {
		      headers.W(this.xR());
		
		      if ((headers.g() > 0) && false == headers.tU("\r\n"))
		        headers.U("\r\n");
		
		      TextBuffer2 range = new TextBuffer2();
		      this.Dk(range);
		      headers.U("Range: ");
		      headers.U(range.A());
		      headers.U("\r\n");
		
		      this.yE(headers.A());
		    }
		
		    this.jP(true, size, (size >= 0));
		    this.J(url.A(), 1, "", false);
		  }
		  finally {
		    this.yE(savedHeaders.A());
		    this.cV();
		  }
		
		  this.p(this.uploadBytes, true);
		}
		/// <summary>
		/// Two requests go to the export path. The first uses code 3 with keepUploadState true, so
		/// the ClearUploadState that SendRequestBody runs in finally keeps the upload state. Its
		/// Content-Length header is then passed to I, and the second request uses code 1. finally
		/// clears keepUploadState even when either request throws.
		/// </summary>
		private void ExportResource(string resourceId, string mimeType) {
		  this.cA();
		  TextBuffer2 url = new TextBuffer2();
		
		  try {
		    url.W("/drive/v3/files");
		    url.n('/');
		    url.tx(resourceId);
		    url.U("/export");
		
		    this.cD("mimeType", mimeType);
		    this.cD("supportsAllDrives", "true");
		
		    this.W("Range", "bytes=0-");
		    this.W("Accept-Encoding", "identity");
		
		    this.keepUploadState = true;
		    this.J(url.A(), 3, "", false);
		    this.keepUploadState = false;
		
		    this.I(false, this.z(base.DL("Content-Length")));
		    this.J(url.A(), 1, "", false);
		  }
		  finally {
		    this.keepUploadState = false;
		    this.cV();
		  }
		
		  // When base.Q.k() is 0 and qyb is null, the received data goes to uploadBytes through
		  // Da.
		  if (base.Q.k() == 0 && this.qyb == null) {
		    this.Da(this.uploadBytes);
		  }
		}
		/// <summary>
		/// Linear search in list order; the first entry whose c() value gives x 0 against
		/// resourceId is returned, and null when none does.
		/// </summary>
		protected internal DriveEntry FindResource(string resourceId) {
		    for (int index = 0; index < this.resources.Count; index++) {
		      DriveEntry entry = (DriveEntry)(this.resources[index]);
		      if (0 == x(resourceId, entry.c()))
		        return entry;
		    }
		
		    return null;
		}
		/// <summary>
		/// Returns 1 when x(value, "drive") is 0, and 0 in every other case, including an empty
		/// value.
		/// </summary>
		private int ParseChangeType(string value) {
		  int changeType;
		
		  if (0 != x(value, "drive"))
		    changeType = 0;
		  else
		    changeType = 1;
		
		  return changeType;
		}
		/// <summary>
		/// Any scope other than 1, 2 or 3 maps to user, though SetListResourcesScope only stores 0
		/// to 3.
		/// </summary>
		private void GetCorpora(int scope, TextBuffer2 corpora) {
		  switch (scope) {
		  case 3:
		    corpora.W("allDrives");
		    break;
		  case 2:
		    corpora.W("drive");
		    break;
		  case 1:
		    corpora.W("domain");
		    break;
		  default:
		    corpora.W("user");
		    break;
		  }
		}
		/// <summary>
		/// Appends the export extension to the entry's name when its MIME type has one and the
		/// name, compared after M() on both buffers, does not already end with it; for example
		/// Budget with the spreadsheet type and default format becomes Budget.xlsx. An empty name
		/// or MIME type leaves the name as read.
		/// </summary>
		private void GetNormalizedFileName(DriveEntry entry, TextBuffer2 fileName) {
		  TextBuffer2 mimeType = new TextBuffer2();
		  TextBuffer2 extension = new TextBuffer2();
		
		  fileName.W(entry.M());
		  mimeType.W(entry.J());
		
		  if (fileName.g() > 0 && mimeType.g() > 0) {
		    this.GetExportFormat(mimeType, extension);
		
		    if (mimeType.g() > 0 && extension.g() > 0) {
		      TextBuffer2 lowerName = new TextBuffer2();
		      TextBuffer2 lowerExtension = new TextBuffer2();
		
		      lowerName.tk(fileName);
		      lowerExtension.tk(extension);
		      lowerName.M();
		      lowerExtension.M();
		
		      if (lowerName.tU(lowerExtension.A()) == false) {
		        fileName.U(extension.A());
		      }
		    }
		  }
		}
		/// <summary>
		/// Each name checked here returns the number GetRoleName writes for it, so the two
		/// round-trip; anything unmatched, reader included, gives 0.
		/// </summary>
		private int ParseRole(string value) {
		  if (0 == x(value, "organizer"))
		    return 5;
		  else if (0 == x(value, "fileOrganizer"))
		    return 4;
		  else if (0 == x(value, "owner"))
		    return 3;
		  else if (0 == x(value, "writer"))
		    return 2;
		  else if (0 == x(value, "commenter"))
		    return 1;
		  else
		    return 0;
		}
		private void GetRoleName(int role, TextBuffer2 name) {
		  switch (role) {
		  case 5:
		    name.W("organizer");
		    break;
		  case 4:
		    name.W("fileOrganizer");
		    break;
		  case 3:
		    name.W("owner");
		    break;
		  case 2:
		    name.W("writer");
		    break;
		  case 1:
		    name.W("commenter");
		    break;
		  default:
		    name.W("reader");
		    break;
		  }
		}
		/// <summary>
		/// The reverse of GetPermissionTypeName: anyone 3, domain 2, group 1, and everything else,
		/// user included, 0.
		/// </summary>
		private int ParsePermissionType(string value) {
		  if (0 == x(value, "anyone"))
		    return 3;
		  else if (0 == x(value, "domain"))
		    return 2;
		  else if (0 == x(value, "group"))
		    return 1;
		  else
		    return 0;
		}
		private void GetPermissionTypeName(int type, TextBuffer2 name) {
		  switch (type) {
		  case 3:
		    name.W("anyone");
		    break;
		  case 2:
		    name.W("domain");
		    break;
		  case 1:
		    name.W("group");
		    break;
		  default:
		    name.W("user");
		    break;
		  }
		}
		/// <summary>
		/// Wraps QueryResource with qye held true, so SendRequestBody skips its cb() call for this
		/// fetch.
		/// </summary>
		protected internal void FetchResource(string resourceId, string fields, DriveEntry entry) {
		  try {
		    this.qye = true;
		    this.cb();
		
		    this.QueryResource(resourceId, fields, entry);
		  }
		  finally {
		    this.qye = false;
		  }
		}
		/// <summary>
		/// With revisionId set, the path targets that revision and the reply is parsed with
		/// ParseRevision; otherwise supportsAllDrives=true is sent and ParseFile is used. The same
		/// revisionId check decides both choices.
		/// </summary>
		private void QueryResource(string resourceId, string fields, DriveEntry entry) {
		  TextBuffer2 url = new TextBuffer2();
		  url.W("/drive/v3/files");
		  url.n('/');
		  url.tx(resourceId);
		
		  this.cy("fields", fields);
		
		  if (this.revisionId.g() > 0) {
		    url.U("/revisions/");
		    url.tx(this.revisionId.A());
		  }
		  else {
		    this.cD("supportsAllDrives", "true");
		  }
		
		  this.js(url.A(), 1, "");
		
		  if (this.revisionId.g() > 0) {
		    this.ParseRevision("/json", entry);
		  }
		  else {
		    this.ParseFile("/json", entry);
		  }
		}
		/// <summary>
		/// Sends corpora from the scope and forces includeItemsFromAllDrives for scopes 2 and 3
		/// even when that setting is off; driveId goes only with scope 2. useSearchResults selects
		/// the list, the page token and its setter together, so search and resource paging never
		/// share a token. A list is cleared unless qxs is true and its token was non-empty.
		/// </summary>
		private void ListFiles(bool useSearchResults) {
		  if (this.listResourcesScope == 2 && this.sharedDriveId.g() == 0)
		    throw new ApiException2(604, "SharedDrive must be set to a valid shared drive Id when ListResourcesScope is set to 2.");
		
		  TextBuffer2 corpora = new TextBuffer2();
		  this.cD("supportsAllDrives", "true");
		  this.GetCorpora(this.listResourcesScope, corpora);
		
		  this.cD("corpora", corpora.A());
		
		  this.ApplyFields(this.fileListFields.A());
		
		  this.cy("pageToken", useSearchResults? this.filesPageToken.A() : this.resourcesPageToken.A());
		
		  this.jl(this.maxResults != -1, "pageSize", this.maxResults);
		
		  this.jK(this.listResourcesScope >= 2 || this.includeItemsFromAllDrives, "includeItemsFromAllDrives", "true");
		  this.jK(this.listResourcesScope == 2, "driveId", this.sharedDriveId.A());
		
		  // Added to qyd as a separate q pair; BuildQueryParams joins it with any other q, such as
		  // the parent clause from QueryByParents, using "and".
		  if (this.listResourcesMode == 1) {
		    this.L(this.qyd, "q", "mimeType != 'application/vnd.google-apps.folder'", true);
		  }
		  else if (this.listResourcesMode == 2) {
		    this.L(this.qyd, "q", "mimeType = 'application/vnd.google-apps.folder'", true);
		  }
		
		  this.js("/drive/v3/files", 1, "");
		  
		  if (useSearchResults && (this.qxs == false || this.filesPageToken.g() == 0)) {
		    this.searchResults.Clear();
		  } 
		  else if (this.qxs == false || this.resourcesPageToken.g() == 0) {
		    this.resources.Clear();
		  }
		
		  this.ParseFiles(useSearchResults);
		
		  if (useSearchResults) {
		    this.SetFilesPageToken(this.U("/json/nextPageToken")? this.x(): "");
		  }
		  else {
		    this.SetResourcesPageToken(this.U("/json/nextPageToken")? this.x(): "");
		  }
		
		  this.searchIncomplete = this.U("/json/incompleteSearch") && this.z();
		}
		/// <summary>
		/// Both lists go through jQ with commas; when both come out empty no request is made. The
		/// body carries modifiedTime only when clientModifiedTime has content, and the reply asks
		/// only for id and parents.
		/// </summary>
		private void UpdateParents(string resourceId, string removeIds, string addIds) {
		  TextBuffer2 removeList = new TextBuffer2();
		  TextBuffer2 addList = new TextBuffer2();
		  this.jQ(removeIds, ",", removeList);
		  this.jQ(addIds, ",", addList);
		
		  if (removeList.g() == 0 && addList.g() == 0) {
		    return;
		  }
		
		  TextBuffer2 url = new TextBuffer2();
		  url.W("/drive/v3/files");
		  url.n('/');
		  url.tx(resourceId);
		
		  this.cD("supportsAllDrives", "true");
		  this.cD("fields", "id,parents");
		
		  this.cy("removeParents", removeList.A());
		  this.cy("addParents", addList.A());
		
		  this.W();
		  if (this.clientModifiedTime.g() > 0) {
		    this.rqz.Ta();
		    this.q("modifiedTime", this.clientModifiedTime.A(), 2);
		    this.rqz.TI();
		  }
		
		  this.js(url.A(), 7, this.rqz.T());
	    }
		/// <summary>
		/// The array count comes from n() after H on /json/changes, and elements are addressed from
		/// 1, so the third change is /json/changes/[3]. Changes are appended to the list, with an
		/// event for each.
		/// </summary>
		private void ParseChanges() {
		  TextBuffer2 path = new TextBuffer2();
		  path.W("/json/changes");
		
		  this.H(path.A());
		
		  for (int count = this.n(), index = 0; index < count; index++) {
		    ChangeRecord change = new ChangeRecord();
		
		    path.W("/json/changes");
		    path.U("/[");
		    path.I(index + 1);
		    path.n(']');
		
		    this.ParseChange(path.A(), change);
		    this.changes.Add((Object)change);
		    this.FireChangeList(change.F(), change.D(), change.J(), change.y(), 
				change.I());
		  }
		}
		private void ParseChange(string path, ChangeRecord change) {
		  if (this.v(path, "/removed"))
		    change.D(this.z());
		  if (this.v(path, "/fileId"))
		    change.I(this.x());
		  if (this.v(path, "/driveId"))
		    change.J(this.x());
		  if (this.v(path, "/time"))
		    change.v(this.x());
		  if (this.v(path, "/changeType"))
		    change.c(this.ParseChangeType(this.x()));
		}
		private void ParsePermissions() {
		  TextBuffer2 path = new TextBuffer2();
		  path.W("/json/permissions");
		
		  this.H(path.A());
		
		  for (int count = this.n(), index = 0; index < count; index++) {
		    PermissionRecord permission = new PermissionRecord();
		
		    path.W("/json/permissions");
		    path.U("/[");
		    path.I(index + 1);
		    path.n(']');
		
		    this.ParsePermission(path.A(), permission);
		    this.permissions.Add((Object)permission);
		    this.FirePermissionList(permission.I(), permission.L(), permission.O(), permission.g(), 
				permission.D(), permission.J());
		  }
		}
		/// <summary>
		/// permission.M(0) is called first so a record read from the server goes into a request
		/// only after a later M call; fields missing from the reply keep the record's initial
		/// values.
		/// </summary>
		private void ParsePermission(string path, PermissionRecord permission) {
		  permission.M(0);
		  if (this.v(path, "/allowFileDiscovery"))
		    permission.B(this.z());
		  if (this.v(path, "/domain"))
		    permission.n(this.x());
		  if (this.v(path, "/emailAddress"))
		    permission.F(this.x());
		  if (this.v(path, "/id"))
		    permission.r(this.x());
		  if (this.v(path, "/role"))
		    permission.J(this.ParseRole(this.x()));
		  if (this.v(path, "/type"))
		    permission.y(this.ParsePermissionType(this.x()));
		}
		private void ParseRevisions() {
		  TextBuffer2 path = new TextBuffer2();
		  path.W("/json/revisions");
		
		  this.H(path.A());
		
		  for (int count = this.n(), index = 0; index < count; index++) {
		    DriveEntry entry = new DriveEntry();
		
		    path.W("/json/revisions");
		    path.U("/[");
		    path.I(index + 1);
		    path.n(']');
		
		    this.ParseRevision(path.A(), entry);
		    this.resources.Add((Object)entry);
		    this.FireResourceList(entry.c(), entry.M(), entry.p(), entry.S(), 
				entry.vK(), entry.vf(), entry.n(), entry.y(), entry.vv(), entry.vS());
		  }
		}
		/// <summary>
		/// FV(2) marks the entry as a revision, separate from the 0 or 1 ParseFile sets from the
		/// MIME type.
		/// </summary>
		private void ParseRevision(string path, DriveEntry entry) {
		  entry.FV(2);
		  if (this.v(path, "/id"))
		    entry.M(this.x());
		  if (this.v(path, "/mimeType"))
		    entry.T(this.x());
		  if (this.v(path, "/modifiedTime"))
		    entry.n(this.x());
		  if (this.v(path, "/originalFilename"))
		    entry.FK(this.x());
		  if (this.v(path, "/md5Checksum"))
		    entry.J(this.x());
		  if (this.v(path, "/size"))
		    entry.Fo(this.rr());
		}
		/// <summary>
		/// Entries go to searchResults or resources according to the flag, but a FireResourceList
		/// event is raised either way.
		/// </summary>
		private void ParseFiles(bool useSearchResults) {
		  TextBuffer2 path = new TextBuffer2();
		  path.W("/json/files");
		
		  this.H(path.A());
		
		  for (int count = this.n(), index = 0; index < count; index++) {
		    DriveEntry entry = new DriveEntry();
		
		    path.W("/json/files");
		    path.U("/[");
		    path.I(index + 1);
		    path.n(']');
		
		    this.ParseFile(path.A(), entry);
		
		    if (useSearchResults) {
		      this.searchResults.Add((Object)entry);
		    }
		    else {
		      this.resources.Add((Object)entry);
		    }
		    this.FireResourceList(entry.c(), entry.M(), entry.p(), entry.S(), 
				entry.vK(), entry.vf(), entry.n(), entry.y(), 
				entry.vv(), entry.vS());
		  }
		}
		private void ParseFile(string path, DriveEntry entry) {
		  if (this.v(path, "/copyRequiresWriterPermission"))
		    entry.F(false == this.z());
		  if (this.v(path, "/createdTime"))
		    entry.D(this.x());
		  if (this.v(path, "/description"))
		    entry.W(this.x());
		  if (this.v(path, "/fullFileExtension"))
		    entry.r(this.x());
		  if (this.v(path, "/iconLink"))
		    entry.E(this.x());
		  if (this.v(path, "/id"))
		    entry.M(this.x());
		  if (this.v(path, "/md5Checksum"))
		    entry.J(this.x());
		  // The type is set right after the MIME type: 1 when x(entry.J(), folder type) is 0, else
		  // 0; files whose reply omits mimeType keep the entry's initial type.
		  if (this.v(path, "/mimeType")) {
		    entry.T(this.x());
		    entry.FV(0 != x(entry.J(), "application/vnd.google-apps.folder")? 0: 1);
		  }
		  if (this.v(path, "/modifiedTime"))
		    entry.n(this.x());
		  if (this.v(path, "/name"))
		    entry.A(this.x());
		  if (this.v(path, "/originalFilename"))
		    entry.FK(this.x());
		  if (this.v(path, "/owners/[1]/displayName"))
		    entry.FF(this.x());
		  if (this.v(path, "/owners/[1]/emailAddress"))
		    entry.FD(this.x());
		  // The parents array is read element by element from index 1 to n() and joined with
		  // commas into one string, the same form the methods taking parentIds split with jV.
		  if (this.v(path, "/parents")) {
		    TextBuffer2 parentsPath = new TextBuffer2();
		    parentsPath.W(path);
		    parentsPath.U("/parents");
		
		    StringList parents = new StringList();
		    int count = this.n();
		    for (int index = 1; index <= count; index++) {
		      this.x(parentsPath.A(), index);
		      parents.O(this.x());
		    }
		    this.jw(parents, ",", parentsPath);
		    entry.Fs(parentsPath.A());
		  }
		  if (this.v(path, "/driveId"))
		    entry.Fr(this.x());
		  if (this.v(path, "/resourceKey"))
		    entry.FC(this.x());
		  if (this.v(path, "/size"))
		    entry.Fo(this.rr());
		  if (this.v(path, "/starred"))
		    entry.FW(this.z());
		  if (this.v(path, "/trashed"))
		    entry.FX(this.z());
		  if (this.v(path, "/viewedByMe"))
		    entry.Fi(this.z());
		  if (this.v(path, "/webViewLink"))
		    entry.Fb(this.x());
		}
		private void ParseSharedDrives() {
		  TextBuffer2 path = new TextBuffer2();
		  path.W("/json/drives");
		
		  this.H(path.A());
		
		  for (int count = this.n(), index = 0; index < count; index++) {
		    ItemRef drive = new ItemRef();
		
		    path.W("/json/drives");
		    path.U("/[");
		    path.I(index + 1);
		    path.n(']');
		
		    this.ParseSharedDrive(path.A(), drive);
		    this.sharedDrives.Add((Object)drive);
		    this.FireSharedDriveList(drive.U(), drive.O(), drive.D(), drive.E(), 
				drive.g(), drive.S());
		  }
		}
		private void ParseSharedDrive(string path, ItemRef drive) {
		  // Each true capability sets one bit, from 1 for canAddChildren doubling up to 131072 for
		  // canTrashChildren; a drive able only to add children and copy gets 1|64 = 65. A
		  // capability missing from the reply leaves its bit at 0.
		  if (this.v(path, "/capabilities")) {
		    TextBuffer2 capabilitiesPath = new TextBuffer2();
		    capabilitiesPath.W(path);
		    capabilitiesPath.U("/capabilities");
		
		    int capabilities = 0;
		    if (this.v(capabilitiesPath.A(), "/canAddChildren") && 
				this.z())
		      capabilities |= 1;
		    if (this.v(capabilitiesPath.A(), 
				"/canChangeCopyRequiresWriterPermissionRestriction") && 
				this.z())
		      capabilities |= 2;
		    if (this.v(capabilitiesPath.A(), "/canChangeDomainUsersOnlyRestriction") && 
				this.z())
		      capabilities |= 4;
		    if (this.v(capabilitiesPath.A(), "/canChangeDriveBackground") && 
				this.z())
		      capabilities |= 8;
		    if (this.v(capabilitiesPath.A(), 
				"/canChangeDriveMembersOnlyRestriction") && 
				this.z())
		      capabilities |= 16;
		    if (this.v(capabilitiesPath.A(), "/canComment") && 
				this.z())
		      capabilities |= 32;
		    if (this.v(capabilitiesPath.A(), "/canCopy") && 
				this.z())
		      capabilities |= 64;
		    if (this.v(capabilitiesPath.A(), 
				"/canDeleteChildren") && 
				this.z())
		      capabilities |= 128;
		    if (this.v(capabilitiesPath.A(), "/canDeleteDrive") && 
				this.z())
		      capabilities |= 256;
		    if (this.v(capabilitiesPath.A(), "/canDownload") && 
				this.z())
		      capabilities |= 512;
		    if (this.v(capabilitiesPath.A(), "/canEdit") && 
				this.z())
		      capabilities |= 1024;
		    if (this.v(capabilitiesPath.A(), 
				"/canListChildren") && 
				this.z())
		      capabilities |= 2048;
		    if (this.v(capabilitiesPath.A(), "/canManageMembers") && 
				this.z())
		      capabilities |= 4096;
		    if (this.v(capabilitiesPath.A(), "/canReadRevisions") && 
				this.z())
		      capabilities |= 8192;
		    if (this.v(capabilitiesPath.A(), "/canRename") && 
				this.z())
		      capabilities |= 16384;
		    if (this.v(capabilitiesPath.A(), "/canRenameDrive") && 
				this.z())
		      capabilities |= 32768;
		    if (this.v(capabilitiesPath.A(), "/canShare") && 
				this.z())
		      capabilities |= 65536;
		    if (this.v(capabilitiesPath.A(), 
				"/canTrashChildren") && 
				this.z())
		      capabilities |= 131072;
		    drive.p(capabilities);
		  }
		  if (this.v(path, "/createdTime"))
		    drive.J(this.x());
		  if (this.v(path, "/hidden"))
		    drive.D(this.z());
		  if (this.v(path, "/id"))
		    drive.g(this.x());
		  if (this.v(path, "/name"))
		    drive.I(this.x());
		  // Same four bits UpdateSharedDriveRestrictions writes: 1 admin-managed, 2 copy needs
		  // writer, 4 domain users only, 8 drive members only.
		  if (this.v(path, "/restrictions")) {
		    TextBuffer2 restrictionsPath = new TextBuffer2();
		    restrictionsPath.W(path);
		    restrictionsPath.U("/restrictions");
		
		    int restrictions = 0;
		    if (this.v(restrictionsPath.A(), 
				"/adminManagedRestrictions") && 
				this.z())
		      restrictions |= 1;
		    if (this.v(restrictionsPath.A(), 
				"/copyRequiresWriterPermission") && 
				this.z())
		      restrictions |= 2;
		    if (this.v(restrictionsPath.A(), "/domainUsersOnly") && 
				this.z())
		      restrictions |= 4;
		    if (this.v(restrictionsPath.A(), "/driveMembersOnly") && 
				this.z())
		      restrictions |= 8;
		    drive.q(restrictions);
		  }
		}
		/// <summary>
		/// Returns 0 only when the status text has "308" past its first character and a Range
		/// header has a dash past its first character; qxz is then set to rA() of the text after
		/// the dash plus one. Every other case returns 600, which makes the callers rethrow.
		/// UploadChunk and ResumeUpload use the 0 result to continue from qxz.
		/// </summary>
		private int CheckResumeOffset() {
		  TextBuffer2 range = new TextBuffer2();
		
		  TextBuffer2 status = new TextBuffer2();
		  status.W(this.xT());
		
		  if (status.tq("308") > 0) {
		    range.W(base.DL("Range"));
		    if (range.g() > 0) {
		      int dash = range.tq("-");
		      if (dash > 0) {
		        range.x(dash + 1);
		        this.qxz = range.rA() + 1;
		        return 0;
		      }
		    }
		  }
		
		  return 600;
		}
		/// <summary>
		/// Adds X-Upload-Content-Length only when base.s is true and X-Upload-Content-Type only for
		/// a non-empty contentType. Method code 2 is used without a resourceId and 7 with one, and
		/// the body is the JSON already built in rqz. The session URL is read from the Location
		/// header; an empty one throws 600.
		/// </summary>
		private void CreateUploadSession(long length, string contentType, string resourceId) {
		  TextBuffer2 url = new TextBuffer2();
		  TextBuffer2 headers = new TextBuffer2();
		  TextBuffer2 savedHeaders = new TextBuffer2();
		
		  savedHeaders.W(this.xR());
		  headers.W(this.xR());
		
		  if ((headers.g() > 0) && false == headers.tU("\r\n"))
		    headers.U("\r\n");
		
		  if (base.s) {
		    headers.U("X-Upload-Content-Length");
		    headers.U(": ");
		    headers.E(length);
		    headers.U("\r\n");
		  }
		
		  if (this.W(contentType) != 0) {
		    headers.U("X-Upload-Content-Type");
		    headers.U(": ");
		    headers.U(contentType);
		    headers.U("\r\n");
		  }
		
		  url.W("/upload/drive/v3/files");
		  if (this.W(resourceId) > 0) {
		    url.n('/');
		    url.tx(resourceId);
		  }
		
		  this.cD("supportsAllDrives", "true");
		  this.cD("uploadType", "resumable");
		
		  this.yE(headers.A());
		  try {
		    this.J(url.A(), 0 == this.W(resourceId)? 2: 7, this.rqz.T(), false);
		  }
		  finally {
		    this.yE(savedHeaders.A());
		  }
		
		  this.resumeUrl.W(base.DL("Location"));
		  if ((this.resumeUrl.g() == 0))
		    throw new ApiException2(600, "Failed to create upload session.");
		}
		/// <summary>
		/// Resuming (base.s true with qxz above 0) requires ResumeURL, or 609 is thrown before
		/// anything is sent. When ce() is true, data from uploadBytes or qyc is first written to a
		/// temporary file and its length is used. A length of 0 sends metadata only; otherwise a
		/// session is created unless one is being resumed, and the data follows through jt or
		/// UploadSingle.
		/// </summary>
		private void UploadResource(string name, string mimeType, DriveEntry entry, bool isUpdate) {
		  if (base.s && this.qxz > 0 && this.resumeUrl.g() == 0)
		    throw new ApiException2(609, "ResumeURL must be set before attempting to resume an upload.");
		
		  this.cp();
		
		  TextBuffer2 tempPath = new TextBuffer2();
		  bool usedTempFile = false;
		  long length = this.Di(this.uploadBytes);
		  if ((length > 0 || this.qyc != null) && this.ce()) {
		    this.Dt(tempPath);
		    this.A(tempPath.A(), true, this.uploadBytes, this.qyc);
		    usedTempFile = true;
		    length = this.DF(tempPath.A());
		  }
		
		  TextBuffer2 savedContentType = new TextBuffer2();
		  TextBuffer2 savedHeaders = new TextBuffer2();
		  int timeout = this.xc();
		
		  try {
		    savedContentType.W(this.mJ());
		    savedHeaders.W(this.xR());
		
		    this.cb();
		    this.qye = true;
		
		    if (isUpdate) {
		      // In update mode the entry's MIME type is sent only when there is data; a
		      // metadata-only update passes an empty string.
		      this.WriteResourceMetadata(entry.M(), length > 0? entry.J(): "", entry, true);
		    }
		    else {
		      this.WriteResourceMetadata(name, mimeType, entry, false);
		    }
		
		    if (length == 0) {
		      TextBuffer2 url = new TextBuffer2();
		      url.W("/drive/v3/files");
		      if (isUpdate) {
		        url.n('/');
		        url.tx(entry.c());
		
		        if (this.revisionId.g() > 0) {
		          url.U("/revisions/");
		          url.tx(this.revisionId.A());
		        }
		      }
		      else {
		        this.Dj(0);
		      }
		
		      this.cD("supportsAllDrives", "true");
		
		      this.js(url.A(), isUpdate? 7 : 2, this.rqz.T());
		    }
		    else {
		      if (base.s == false || this.qxz <= 0) {
		        this.CreateUploadSession(length, mimeType, isUpdate? entry.c(): "");
		      }
		  
		      this.yj(mimeType);
		
		      if (base.s) {
		        this.ya(0);
		        this.jt(length, this.uploadBytes, tempPath.A());
		      }
		      else {
		        this.UploadSingle(length, tempPath.A());
		      }
		    }
		  }
		  finally {
		    // finally deletes any temporary file and restores the content type, extra headers and
		    // the value read from xc(), so a failed upload leaves the client settings as they
		    // were.
		    if (usedTempFile)
		      this.Dg(tempPath.A());
		    this.yj(savedContentType.A());
		    this.yE(savedHeaders.A());
		    this.ya(timeout);
		    this.qye = false;
		
		    this.ClearUploadState();
		  }
		}
		/// <summary>
		/// Shared by TrashResource and UntrashResource: the body holds only trashed, and the reply
		/// asks for id and trashed only.
		/// </summary>
		private void SetTrashed(string resourceId, bool trashed) {
		  TextBuffer2 url = new TextBuffer2();
		
		  url.W("/drive/v3/files");
		  url.n('/');
		  url.tx(resourceId);
		
		  this.cD("supportsAllDrives", "true");
		
		  this.cD("fields", "id,trashed");
		
		  this.W();
		  this.rqz.Ta();
		  this.A("trashed", trashed);
		  this.rqz.TI();
		
		  this.js(url.A(), 7, this.rqz.T());
		}
		/// <summary>
		/// Rewrites mimeType to the export type and sets extension to a dot plus the format for the
		/// five native document types listed. A leading dot in a setting is dropped, and a value
		/// with a comma supplies its own MIME type after the comma, so .svg reads as svg and
		/// md,text/markdown gives text/markdown with extension .md. Forms and scripts have fixed
		/// formats. Unknown settings throw 202, and other types leave both buffers empty.
		/// </summary>
		private void GetExportFormat(TextBuffer2 mimeType, TextBuffer2 extension) {
		  TextBuffer2 format = new TextBuffer2();
		
		  if (mimeType.F("application/vnd.google-apps.document")) {
		    format.W(this.docsExportFormat.A());
		    if (format.th('.') == 0) {
		      format.x(1);
		    }
		
		    int comma;
		    if ((comma = format.th(',')) != -1) {
		      mimeType.W(format.tA(comma + 1));
		      format.W(0, comma);
		    }
		    else {
		      if (0 == this.O(format.A(), "docx"))
		        mimeType.W("application/vnd.openxmlformats-officedocument.wordprocessingml.document");
		      else if (0 == this.O(format.A(), "epub"))
		        mimeType.W("application/epub+zip");
		      else if (0 == this.O(format.A(), "htm") || 0 == this.O(format.A(), "html"))
		        mimeType.W("text/html");
		      else if (0 == this.O(format.A(), "odt"))
		        mimeType.W("application/vnd.oasis.opendocument.text");
		      else if (0 == this.O(format.A(), "pdf"))
		        mimeType.W("application/pdf");
		      else if (0 == this.O(format.A(), "rtf"))
		        mimeType.W("application/rtf");
		      else if (0 == this.O(format.A(), "txt"))
		        mimeType.W("text/plain");
		      else if (0 == this.O(format.A(), "zip"))
		        mimeType.W("application/zip");
		      else
		        throw new ApiException2(202, "Invalid value set for DocsExportFormat setting.");
		    }
		  }
		  else if (mimeType.F("application/vnd.google-apps.drawing")) {
		    format.W(this.drawingsExportFormat.A());
		    if (format.th('.') == 0) {
		      format.x(1);
		    }
		
		    int comma;
		    if ((comma = format.th(',')) != -1) {
		      mimeType.W(format.tA(comma + 1));
		      format.W(0, comma);
		    }
		    else {
		      if (0 == this.O(format.A(), "jpg") || 0 == this.O(format.A(), "jpeg"))
		        mimeType.W("image/jpeg");
		      else if (0 == this.O(format.A(), "pdf"))
		        mimeType.W("application/pdf");
		      else if (0 == this.O(format.A(), "png"))
		        mimeType.W("image/png");
		      else if (0 == this.O(format.A(), "svg"))
		        mimeType.W("image/svg+xml");
		      else
		        throw new ApiException2(202, "Invalid value set for DrawingsExportFormat setting.");
		    }
		  }
		  else if (mimeType.F("application/vnd.google-apps.form")) {
		    mimeType.W("application/zip");
		    format.W("zip");
		  }
		  else if (mimeType.F("application/vnd.google-apps.script")) {
		    mimeType.W("application/vnd.google-apps.script+json");
		    format.W("json");
		  }
		  else if (mimeType.F("application/vnd.google-apps.spreadsheet")) {
		    format.W(this.sheetsExportFormat.A());
		    if (format.th('.') == 0) {
		      format.x(1);
		    }
	
		    int comma;
		    if ((comma = format.th(',')) != -1) {
		      mimeType.W(format.tA(comma + 1));
		      format.W(0, comma);
		    }
		    else {
		      if (0 == this.O(format.A(), "csv"))
		        mimeType.W("text/csv");
		      else if (0 == this.O(format.A(), "ods"))
		        mimeType.W("application/vnd.oasis.opendocument.spreadsheet");
		      else if (0 == this.O(format.A(), "pdf"))
		        mimeType.W("application/pdf");
		      else if (0 == this.O(format.A(), "tsv"))
		        mimeType.W("text/tab-separated-values");
		      else if (0 == this.O(format.A(), "xlsx"))
		        mimeType.W("application/vnd.openxmlformats-officedocument.spreadsheetml.sheet");
		      else if (0 == this.O(format.A(), "zip"))
		        mimeType.W("application/zip");
		      else
		        throw new ApiException2(202, "Invalid value set for SheetsExportFormat setting.");
		    }
		  }
		  else if (mimeType.F("application/vnd.google-apps.presentation")) {
		    format.W(this.slidesExportFormat.A());
		    if (format.th('.') == 0) {
		      format.x(1);
		    }
	
		    int comma;
		    if ((comma = format.th(',')) != -1) {
		      mimeType.W(format.tA(comma + 1));
		      format.W(0, comma);
		    }
		    else {
		      if (0 == this.O(format.A(), "odp"))
		        mimeType.W("application/vnd.oasis.opendocument.presentation");
		      else if (0 == this.O(format.A(), "pdf"))
		        mimeType.W("application/pdf");
		      else if (0 == this.O(format.A(), "pptx"))
		        mimeType.W("application/vnd.openxmlformats-officedocument.presentationml.presentation");
		      else if (0 == this.O(format.A(), "txt"))
		        mimeType.W("text/plain");
		      else
		        throw new ApiException2(202, "Invalid value set for SlidesExportFormat setting.");
		    }
		  }
		  else {
		    mimeType.E();
		    extension.E();
		  }
		
		  if (format.g() > 0) {
		    extension.W(".");
		    extension.U(format.A());
		  }
		}
		/// <summary>
		/// Declares the whole payload in one Content-Range, so 1000 bytes give bytes 0-999/1000.
		/// When base.De reports the data is in memory and uploadBytes.D() is 0, nothing is sent.
		/// In-memory data goes through SendRequestBody; otherwise the request goes through js to
		/// the same resume URL. cl() runs in finally.
		/// </summary>
		private void UploadSingle(long length, string tempPath) {
		  this.SetContentRangeHeaders(length, 0L, length - 1L, length);
		
		  bool fromMemory = base.De(tempPath);
		
		  if (fromMemory && this.uploadBytes.D() == 0) {
		    return;
		  }
		
		  try {
		    this.Dj(length);
		
		    this.useResumeUrl = true;
		
		    if (fromMemory) {
		      this.SendRequestBody(this.resumeUrl.A(), 5, this.uploadBytes.B(), this.uploadBytes.D(), true);
		    }
		    else {
		      this.js(this.resumeUrl.A(), 5, "");
		    }
		  }
		  finally {
		    this.cl();
		  }
		}
		/// <summary>
		/// The range starts at qxz, so a 262144-byte chunk at qxz 262144 of 1000000 is bytes
		/// 262144-524287/1000000. qxz advances only after a request that succeeds; on failure
		/// CheckResumeOffset may instead set qxz from the server's Range and suppress the error.
		/// </summary>
		protected internal override void UploadChunk(ByteBuffer3 chunk, long total) {
		  this.useResumeUrl = true;
		  this.SetContentRangeHeaders(chunk.D(), this.qxz, this.qxz + chunk.D() - 1, total);
		  try {
		    this.SendRequestBody(this.resumeUrl.A(), 5, chunk.B(), chunk.D(), true);
		    this.qxz += chunk.D();
		  }
		  catch (ApiException2) {
		    this.useResumeUrl = false;
		    if (this.CheckResumeOffset() > 0)
		      throw;
		  }
		}
		/// <summary>
		/// Writes only Content-Length and Content-Range, each ending in CRLF, and hands the block
		/// to yE; the callers here save and later restore the previous header text themselves.
		/// </summary>
		private void SetContentRangeHeaders(long length, long first, long last, long total) {
		  TextBuffer2 headers = new TextBuffer2();
	
		  headers.W("Content-Length: ");
		  headers.E(length);
		
		  headers.U("\r\nContent-Range: bytes ");
		  headers.E(first);
		  headers.n('-');
		  headers.E(last);
		  headers.n('/');
		  headers.E(total);
		  headers.U("\r\n");
		
		  this.yE(headers.A());
		}
		/// <summary>
		/// Pulls every q pair out of qyd, walking backwards, and joins them as parenthesised
		/// clauses with "and", so q x then q y becomes (y) and (x). The result goes back as one q,
		/// and queryIndex records where. Then q filters from AddQueryFilter with a non-empty value
		/// are folded into that pair as (existing) and (new). Without an earlier q, the first
		/// filter's q is added as-is and its index kept for the ones after it; other names are
		/// added unchanged.
		/// </summary>
		private void BuildQueryParams() {
		    TextBuffer2 query = new TextBuffer2();
		
		    int queryIndex;
	    
		    for (int index = this.qyd.Count - 1; index >= 0; index--) {
		      HeaderPair param = (HeaderPair)(this.qyd[index]);
		      if (0 != x(param.B(), "q"))
		        continue;
	
		      if (query.g() > 0) {
		        query.U(" and ");
		      }
	
		      query.n('(');
		      query.U(param.n());
		      query.n(')');
	
		      this.qyd.RemoveAt(index);
		    }
	
		    queryIndex = -1;
		    if (query.g() > 0) {
		      queryIndex = this.qyd.Count;
		      this.cD("q", query.A());
		    }
	
		    for (int index = 0; index < this.queryParams.Count; index++) {
		      HeaderPair param = (HeaderPair)(this.queryParams[index]);
		
		      if (0 == x(param.B(), "q")) {
		        if (queryIndex >= 0) {
		          if (this.W(param.n()) > 0) {
		            HeaderPair existing = (HeaderPair)(this.qyd[queryIndex]);
		            TextBuffer2 combined = new TextBuffer2();
		
		            combined.n('(');
		            combined.U(existing.n());
		            combined.U(") and (");
		            combined.U(param.n());
		            combined.n(')');
		
		            existing.I(combined.A());
		          }
		
		          continue;
		        }
		        else {
		          queryIndex = this.qyd.Count;
		        }
		      }
		
		      this.cD(param.B(), param.n());
		    }
		}
		/// <summary>
		/// Starts from hostUrl without its trailing slash, or from nothing when useResumeUrl is
		/// set, then appends the path. Any query text after a ? in the path is split on &amp; and
		/// re-added through cD: a=1 gives a with 1, a or a= gives a with an empty value, and a pair
		/// starting with = is dropped. All pairs in qyd are then written after ? and &amp; through
		/// tx.
		/// </summary>
		private void BuildUrl(string path, TextBuffer2 url) {
		    if (false == this.useResumeUrl) {
		      url.W(this.hostUrl.A());
		      if (url.tU("/")) {
		        url.W(0, url.g() - 1);
		      }
		    }
		    else {
		      url.E();
		    }
	
		    url.U(path);
		    url.n();
		
		    this.BuildQueryParams();
		
		    int queryStart = url.th('?');
		    if (queryStart > -1) {
		      StringList pairs = new StringList();
		      this.jV(url.tA(queryStart + 1), "&", pairs);
		      url.W(0, queryStart);
		
		      TextBuffer2 name = new TextBuffer2();
		      TextBuffer2 value = new TextBuffer2();
		      for (int index = 0; index < pairs.r(); index++) {
		        name.W(pairs.F(index));
		        int equals = name.th('=');
		        if ((equals < 0) || (equals >= name.g() - 1)) {
		          value.E();
		          if (equals > 0) name.W(0, equals);
		        }
		        else if (equals > 0) {
		          value.W(name.tA(equals + 1));
		          name.W(0, equals);
		        }
		        else {
		          continue;
		        }
		    
		        this.cD(name.A(), value.A());
		      }
		    }
		
		    for (int index = 0; index < this.qyd.Count; index++) {
		      HeaderPair param = (HeaderPair)(this.qyd[index]);
		      url.n(index > 0? '&' : '?');
		      url.tx(param.B());
		      url.n('=');
		      url.tx(param.n());
		    }
		}
		/// <summary>
		/// A negative length means the whole array is sent. When authSession.g() is true and no
		/// root path is stored locally, the session is refreshed if H() is true and its root path
		/// passed to the base. The URL is built just before sending, so pairs added by the calling
		/// method are included.
		/// </summary>
		protected internal override void SendRequestBody(string path, int method, byte[] data, int length, 
			bool flag) {
		  if (length < 0) 
		    length = data.Length;
		
		  if (this.authSession.g() && this.rootPath.g() == 0) {
		    if (this.authSession.H()) {
		      this.authSession.x(false);
		    }
		    base.SetRootPath(this.authSession.p());
		  }
		
		  TextBuffer2 url = new TextBuffer2();
		  try {
		    this.BuildUrl(path, url);
		    base.CZ(url.A());
		    this.E(data, 0, length);
		    this.M(method, flag);
		  }
		  finally {
		    // Runs on success and failure alike; cb() is skipped while qye is true, which the
		    // multi-request methods use to keep their state between calls.
		    if (!qye)
		      this.cb();
		    this.ct();
		    this.ClearUploadState();
		  }
		}
		/// <summary>
		/// Does nothing while keepUploadState is true; otherwise it resets useResumeUrl before
		/// clearing the base upload state.
		/// </summary>
		protected internal override void ClearUploadState() {
		    if (false == this.keepUploadState) {
		      this.useResumeUrl = false;
		      base.ClearUploadState();
		    }
		}
	    /// <summary>
	    /// Always throws: 603 when the error message contains Invalid Credentials or Login
	    /// Required, and 600 otherwise. A reply that cannot be parsed gets a fixed message instead
	    /// of the server's text.
	    /// </summary>
	    protected internal override void ParseError(TextBuffer2 response) {
		  TextBuffer2 message = new TextBuffer2();
		  base.k();
		  try {
		    base.j.D(response.A());
		    base.j.TT();
		    base.j.r("/json/error/message");
		    message.W(base.j.H());
		  }
		  catch (System.Exception) {
		    message.W("Unable to parse the response error from the received data.");
		  }
		
		  if (message.ty("Invalid Credentials") || message.ty("Login Required")) {
		    throw new ApiException2(603, message.A());
		  }
		  else {
		    throw new ApiException2(600, message.A());
		  }
	    }
		//Methods to invoke events
		public void FireChangeList(string fileId, string driveId, bool removed, string time, int changeType)
		{   if(this.events != null) {
		      this.events.FireChangeList(fileId, driveId, removed, time, changeType);
		    }
		}
		
		/// <summary>
		/// Overrides the base hook so fragment progress reaches the owner; the cancel array is
		/// passed through, so the owner's handler can set it.
		/// </summary>
		public override void FireFragmentComplete(int fragment, int fragmentCount, bool[] cancel)
		{   if(this.events != null) {
		      this.events.FireFragmentComplete(fragment, fragmentCount, cancel);
		    }
		}
		
		public void FirePermissionList(string permissionId, int role, int type, string email, string domain, 
			bool allowFileDiscovery)
		{   if(this.events != null) {
		      this.events.FirePermissionList(permissionId, role, type, email, domain, allowFileDiscovery);
		    }
		}
		
		public void FireResourceList(string resourceId, string name, string extension, string description, int resourceType, 
			string mimeType, string modifiedTime, string createdTime, long size, bool trashed)
		{	if (this.events != null)
				this.events.FireResourceList(resourceId, name, extension, description, resourceType, mimeType, modifiedTime, createdTime, size, trashed);
		}
		
		public void FireSharedDriveList(string driveId, string name, string createdTime, bool hidden, int capabilities, 
			int restrictions)
		{   if(this.events != null) {
		      this.events.FireSharedDriveList(driveId, name, createdTime, hidden, capabilities, restrictions);
		    }
		}
	}
}
