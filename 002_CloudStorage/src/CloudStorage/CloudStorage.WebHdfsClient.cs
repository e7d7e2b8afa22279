/*
 * Implements a WebHDFS client. Each public operation checks its required arguments and has
 * PrepareOperation build the home-directory-plus-path URL and queue the op parameter. It then
 * sends the request and reads the JSON reply into the content summary, into FileStatus entries in
 * the resource list, or into a true/false check. Listings and status lookups also forward each
 * entry to an owner that implements IResourceListener2. Uploads and appends take two requests:
 * RequestRedirect obtains a data-node Location, then WriteFile sends the content there with
 * sendingData set, so that URL is left untouched until CompleteRequest clears the flag.
 */
using System;
using System.IO;
using System.Net.Sockets;
using nsoftware.CloudStorage;
using System.Runtime.CompilerServices;

namespace CloudStorage {
	internal class WebHdfsClient : ApiClientBase, IResourceListener2, IBoxRequestHandler, IBoxSessionEvents {
		/// <summary>
		/// Without a listener-capable owner, FireResourceList does nothing.
		/// </summary>
		public WebHdfsClient(object owner, object context) : base(owner, context) {
			if (owner is IResourceListener2) listener = (IResourceListener2)owner;
			Initialize();
		}
		/// <summary>
		/// A read length of -1 leaves the length parameter off downloads. The authentication
		/// setting matches what UpdateAuthentication picks for mechanism 0.
		/// </summary>
		private void Initialize() {
			sendingData = false;
			authMechanism = 0;
			readLength = (long)-1;
			recursiveDelete = true;
			yP(3);
			createPermission.E();
			contentSummary.Reset();
			userName.E();
			password.E();
			homeDirectory.E();
			authUser.E();
			fileContent.S();
			extraParameters.Clear();
			resources.Clear();
		}
		public string GetUserName() {
			return userName.A();
		}
		public void SetUserName(string value) {
			// Authentication is recomputed only when the new value differs, so repeating the same
			// user name changes nothing in the base class.
			if (!userName.F(value)) {
				userName.W(value);
				UpdateAuthentication();
			}
		}
		public override int GetAuthMechanism() { //AuthMechanism.get
			return authMechanism;
		}
		public void SetAuthMechanism(int value) { //AuthMechanism.set
			// The range is checked before anything changes, so an invalid value leaves the old
			// mechanism in place.
			if ((value < 0) || (value > 5)) throw new ApiException2(202, "AuthMechanism must be set to 0, 1, 2, 3, 4, or 5.");
			if (authMechanism != value) {
				authMechanism = value;
				UpdateAuthentication();
			}
		}
		public ContentSummary GetContentSummary() { //ContentSummary.get
			return contentSummary;
		}
		public string GetPassword() {
			return password.A();
		}
		public void SetPassword(string value) {
			if (!password.F(value)) {
				password.W(value);
				UpdateAuthentication();
			}
		}
		public ResultList GetExtraParameters() {
			return extraParameters;
		}
		public long GetReadLength() { //Length.get
			return readLength;
		}
		public void SetReadLength(long value) { //Length.set
			readLength = value;
		}
        public byte[] GetFileContent() {
            return fileContent.B();
        }
        public void SetFileContent(byte[] value) {
			fileContent.T(value);
		}
		public ResultList GetResourceList() { //Resources.get
			return resources;
		}
		public string GetHomeDirectory() {
			return homeDirectory.A();
		}
		/// <summary>
		/// A trailing '/' is removed so that PrepareOperation, which adds its own separator before
		/// the path, does not produce a double slash; "/webhdfs/v1/" is stored as "/webhdfs/v1".
		/// </summary>
		public void SetHomeDirectory(string value) {
			homeDirectory.W(value);
			if (homeDirectory.g() > 0) { // then there is a string to work with
				if (homeDirectory.tU("/")) {
					homeDirectory.W(0, homeDirectory.g() - 1);
				}
				if (!homeDirectory.ty("")) {
					homeDirectory.U("");
				}
			}
		}
		public string GetAuthUser() {
			return authUser.A();
		}
		public void SetAuthUser(string value) {
			if (!authUser.F(value)) {
				authUser.W(value);
				UpdateAuthentication();
			}
		}
        public override void ResetConnection() { //Reset
            base.ResetConnection();
            Initialize();
        }
		/// <summary>
		/// Handles three property names here and passes every other name to the base.
		/// CreatePermission and RecursiveDelete either return their value or store a new one.
		/// HomeDir is read-only and issues a GETHOMEDIRECTORY request on each read; a write to it
		/// falls through to the base.
		/// </summary>
		protected internal override string GetProperty(RequestArgs args) {
			if (args.F("CreatePermission")) {
				if (args.H()) return createPermission.A();
				createPermission.W(args.U());
			}
			else if (args.F("HomeDir") && args.H()) {
				FetchHomeDirectory(X); // HomeDirectory
				return X.A();
			}
			else if (args.F("RecursiveDelete")) { // Folders
				if (args.H()) return (recursiveDelete ? "True" : "False");
				recursiveDelete = args.J();
			}
			else {
				return base.GetProperty(args);
			}
			return "";
		}
		/// <summary>
		/// Stored parameters are added to every later request through AddCommonHeaders, except
		/// while upload data is being sent.
		/// </summary>
		public void SetParameter(string name, string value) {
			L(extraParameters, name, value, false);
		}
		public void AppendFile(string filePath) { //Append
			jZ(filePath, "FilePath must be specified when calling this method.", true);
			// Unlike CreateFile, the path is used as given and no temporary file is allowed.
			WriteFile(filePath, true, false);
		}
		public void DeletePath(string path) {
			jZ(path, "Path must be specified when calling this method.", true);
			// DELETE /home/user/path-to-folder/foldername?user.name=uname&op=DELETE&recursive=true
			TextBuffer2 url = new TextBuffer2();
			PrepareOperation("DELETE", path, url);
			cD("recursive", (recursiveDelete ? "true" : "false"));
			js(url.A(), 6, "");
		}
		public void DownloadFile(string filePath) { //Download
			jZ(filePath, "FilePath must be specified when calling this method.", true);
			// if this is a file, then only a GET is needed
			FileStatus status = new FileStatus();
			// The status may come from the last listing instead of a new request; only its type is
			// needed to reject folders.
			LookupFileStatus(filePath, status);
			if (status.GetFileType() == 1) throw new ApiException2(607, "The specified resource is a folder and cannot be downloaded");
			DownloadContent(filePath);
		}
		public void ExecuteHttpOperation(string httpMethod, string path, string op) {
			cN(op, "Op must be specified when calling this method.");
			// Method codes follow the rest of the class: 1 GET, 2 POST, 5 PUT and 6 DELETE. Any
			// other code is rejected before a request is sent.
			int method = c(httpMethod, 1);
			if ((method != 1) && (method != 2) && (method != 5) && (method != 6)) throw new ApiException2(202, "HttpMethod must be GET, POST, PUT, or DELETE.");
			TextBuffer2 url = new TextBuffer2();
			PrepareOperation(op, path, url);
			js(url.A(), method, "");
			if (base.H()) {
				TextBuffer2 buffer = new TextBuffer2();
				DC(buffer);
				aX(buffer);
			}
		}
		public void FetchContentSummary(string path) { //GetContentSummary
			TextBuffer2 url = new TextBuffer2();
			PrepareOperation("GETCONTENTSUMMARY", path, url);
			js(url.A(), 1, "");
			// Resetting only after the request returns means a failed call keeps the previous
			// summary. A successful call drops any fields and type entries the new reply leaves
			// out.
			contentSummary.Reset();
			ParseContentSummary(contentSummary);
		}
		public void RefreshFileStatus(string path) { //GetFileStatus
			// Cleared before the lookup, so a failed lookup leaves the list empty and a successful
			// one leaves only this entry for FindResource.
			resources.Clear();
			FileStatus status = new FileStatus();
			FetchFileStatus(path, status);
			resources.Add(status);
			FireResourceList(status.GetPathSuffix(), status.GetFullPath(), status.GetFileType(), status.GetModificationTime(), status.GetAccessTime(), status.GetLength(), 
				status.GetPermission(), status.GetOwner(), status.GetGroup(), status.GetReplication());
		}
		public void ConcatFiles(string targetPath, string sourcePaths) {
			jZ(targetPath, "TargetFilePath must be specified when calling this method", true);
			jZ(sourcePaths, "SourceFilePaths must be specified when calling this method", true);
			TextBuffer2 target = new TextBuffer2();
			StringList sources = new StringList();
			// The target and each source get a leading '/' when missing, and the sources are
			// joined with commas, so "a.txt,/d/b.txt" is sent as "/a.txt,/d/b.txt".
			if (n("/", targetPath, 1) != 0) target.n((char)47);
			target.U(targetPath);
			M(sourcePaths, ",", sources, true, false, true);
			if (sources.r() == 0) throw new ApiException2(202, "Invalid SourceFilePaths value; must contain at least one non-empty path.");
			for (int index = 0; index < sources.r(); index++) {
				if (n("/", sources.F(index), 1) != 0) { // leafname only (no leading '/')
					X.W("/");
					X.U(sources.F(index));
					sources.k(index, X.A());
				}
			}
			jw(sources, ",", X);
			TextBuffer2 url = new TextBuffer2();
			PrepareOperation("CONCAT", target.A(), url);
			cD("sources", X.A());
			js(url.A(), 2, "");
		}
		public void ListDirectory(string path) { //ListFileStatus
			TextBuffer2 url = new TextBuffer2();
			PrepareOperation("LISTSTATUS", path, url);
			js(url.A(), 1, "");
			// The list is cleared only after the request returns, so a failed request keeps the
			// previous listing.
			resources.Clear();
			ParseFileStatusList(path);
		}
		public string CreateDirectory(string path) { //MkDirs
			jZ(path, "NewDirPath must be specified when calling this method.", true);
			// The normalised path, such as "/new" for "new/", is both the one created and the one
			// returned.
			BuildPath(path, X);
			TextBuffer2 url = new TextBuffer2();
			PrepareOperation("MKDIRS", X.A(), url);
			cy("permission", createPermission.A());
			js(url.A(), 5, "");
			CheckBooleanResult();
			return X.A();
		}
		public void RenameFile(string fromPath, string toPath) {
			jZ(fromPath, "FromPath must be specified when calling this method.", true);
			jZ(toPath, "ToPath must be specified when calling this method.", true);
			TextBuffer2 url = new TextBuffer2();
			PrepareOperation("RENAME", fromPath, url);
			cD("destination", toPath);
			js(url.A(), 5, "");
			CheckBooleanResult();
		}
		public void SetReplication(string filePath, int replication) { //SetFileReplication
			jZ(filePath, "FilePath must be specified when calling this method.", true);
			// Int16.MaxValue is 32767. A value of 0 sends the request without any replication
			// parameter.
			if ((replication < 0) || (replication > Int16.MaxValue)) throw new ApiException2(202, "Replication must be a value in the range 0-32767 (inclusive).");
			TextBuffer2 url = new TextBuffer2();
			PrepareOperation("SETREPLICATION", filePath, url);
			if (replication > 0) cJ("replication", replication); // if 0, this param is disallowed
			js(url.A(), 5, "");
			CheckBooleanResult();
		}
		public void SetOwner(string path, string owner, string group) { //SetOwner
			jZ(path, "Path must be specified when calling this method.", true);
			if ((((StringHelper)this).W(owner) == 0) && (((StringHelper)this).W(group) == 0)) return; // no changes specified which is allowed (see spec)
			TextBuffer2 url = new TextBuffer2();
			PrepareOperation("SETOWNER", path, url);
			cy("owner", owner);
			cy("group", group);
			js(url.A(), 5, "");
		}
		public void SetPermission(string path, string permission) { //SetPermission
			jZ(path, "Path must be specified when calling this method.", true);
			TextBuffer2 url = new TextBuffer2();
			PrepareOperation("SETPERMISSION", path, url);
			cy("permission", permission);
			js(url.A(), 5, "");
		}
		public void SetTimes(string path, long modificationTime, long accessTime) { //SetTimes
			jZ(path, "Path must be specified when calling this method.", true);
			// A negative time means that time is left unchanged, so (-1, 5000) sends only
			// accesstime=5000. When both are negative, no request is sent.
			if ((modificationTime < 0) && (accessTime < 0)) return; // no changes specified which is allowed (see spec)
			TextBuffer2 url = new TextBuffer2();
			PrepareOperation("SETTIMES", path, url);
			if (modificationTime >= 0) cF("modificationtime", modificationTime);
			if (accessTime >= 0) cF("accesstime", accessTime);
			js(url.A(), 5, "");
		}
		public bool TruncateFile(string filePath, long newLength) { //Truncate
			jZ(filePath, "FilePath must be specified when calling this method.", true);
			if (newLength < 0) throw new ApiException2(202, "NewSize must be greater than or equal to 0.");
			TextBuffer2 url = new TextBuffer2();
			PrepareOperation("TRUNCATE", filePath, url);
			cF("newlength", newLength);
			js(url.A(), 2, "");
			H("/json/boolean");
			// Unlike CheckBooleanResult, this returns the server's false instead of throwing.
			return z();
		}
		public string CreateFile(string filePath) { // Upload
			jZ(filePath, "NewFilePath must be specified when calling this method.", true);
			BuildPath(filePath, X);
			WriteFile(X.A(), false, true);
			return X.A();
		}
		/// <summary>
		/// The URL starts with the home directory and gets a '/' when the path lacks one. The
		/// encoded path follows, with encoded slashes turned back into '/'. The op value is queued
		/// as a parameter that BuildRequestUrl later writes after the '?'.
		/// </summary>
		private void PrepareOperation(string op, string path, TextBuffer2 url) { // path - path supplied by app
			TextBuffer2 encodedPath = new TextBuffer2();
			encodedPath.W(path);
			url.W(homeDirectory.A());
			if (n("/", path, 1) != 0) url.n((char)47); // path separator that doesn't start path value
			url.tx(encodedPath.A());
			url.n("%2F", "/");
			cD("op", op);
		}
		/// <summary>
		/// Adds a leading '/' and strips one trailing '/', so "dir/sub/" becomes "/dir/sub", while
		/// "/" alone stays "/" because of the length check.
		/// </summary>
		private void BuildPath(string path, TextBuffer2 result) { // return constructed full path in result
			// path is leaf name or partial path -> result with lead path root 
			result.E();
			if (n("/", path, 1) != 0) result.n((char)47);
			result.U(path);
			// strip ending slash to avoid WebHDFS issues
			if ((result.g() > 1) && result.tU("/")) result.W(0, result.g() - 1);
		}
		/// <summary>
		/// Offset is sent only when positive, and length only when ReadLength is 0 or more. The
		/// finally step runs even when the request fails, and the call after the try runs only on
		/// success.
		/// </summary>
		private void DownloadContent(string filePath) { // Download
			try {
				TextBuffer2 url = new TextBuffer2();
				PrepareOperation("OPEN", filePath, url);
				DH(true);
				if (qxz > 0) cF("offset", qxz);
				if (readLength > -1) cF("length", readLength);
				DN(true);
				ya(1);
				J(url.A(), 1, "", false);
            }
            finally {
				cV();
			}
			p(fileContent, true);
		}
		/// <summary>
		/// Returns the first cached entry whose full path compares equal to the given path, or null
		/// when none does.
		/// </summary>
		private FileStatus FindResource(string path) { // linear search with assumption that resource list isn't long
			for (int index = 0; index < resources.Count; index++) {
				FileStatus status = (FileStatus)resources[index];
				if (x(path, status.GetFullPath()) == 0) return status;
			}
			return null;
		}
		/// <summary>
		/// A cached entry is copied into the caller's object, so changing the result never alters
		/// the list.
		/// </summary>
		private void LookupFileStatus(string path, FileStatus status) { // look for the value in resources first - assume the hash for this value is href
			FileStatus cached = FindResource(path); // look for the value in resources first; assume the hash for this value is href
			if (cached != null) status.CopyFrom(cached); else FetchFileStatus(path, status);
		}
		private void FetchHomeDirectory(TextBuffer2 result) {
			TextBuffer2 url = new TextBuffer2();
			PrepareOperation("GETHOMEDIRECTORY", "", url);
			js(url.A(), 1, "");
			H("/json/Path"); // expected value field
			result.W(x());
		}
		/// <summary>
		/// The full path is the normalised request path, and the suffix is the part after the last
		/// '/', so "d/a.txt" gives "/d/a.txt" and "a.txt". For "/" the suffix step is skipped, and
		/// any suffix from the reply remains.
		/// </summary>
		protected internal void FetchFileStatus(string path, FileStatus status) {
			TextBuffer2 fullPath = new TextBuffer2();
			TextBuffer2 url = new TextBuffer2();
			BuildPath(path, fullPath);
			PrepareOperation("GETFILESTATUS", fullPath.A(), url);
			js(url.A(), 1, "");
			ParseFileStatus("/json/FileStatus", status);
			status.SetFullPath(fullPath.A());
			int slash;
			if ((fullPath.g() > 1) && ((slash = fullPath.tG('/')) > -1)) {
				fullPath.x(slash + 1);
				status.SetPathSuffix(fullPath.A());
			}
		}
		/// <summary>
		/// Fields missing from the reply keep the values Reset gave them. Type quota entries are
		/// read with 1-based indexes, and each supplies a name, a quota and a consumed value that
		/// are appended together.
		/// </summary>
		private void ParseContentSummary(ContentSummary summary) {
			if (U("/json/ContentSummary/directoryCount")) {
				summary.SetDirectoryCount(rr());
			}
			if (U("/json/ContentSummary/fileCount")) {
				summary.SetFileCount(rr());
			}
			if (U("/json/ContentSummary/quota")) {
				summary.SetQuota(rr());
			}
			if (U("/json/ContentSummary/length")) {
				summary.SetLength(rr());
			}
			if (U("/json/ContentSummary/spaceQuota")) {
				summary.SetSpaceQuota(rr());
			}
			if (U("/json/ContentSummary/spaceConsumed")) {
				summary.SetSpaceConsumed(rr());
			}
			if (U("/json/ContentSummary/typeQuota")) {
				for (int count = n(), index = 1; index <= count; index++) {
					TextBuffer2 typeName = new TextBuffer2();
					x("/json/ContentSummary/typeQuota", index);
					typeName.W(x());
					k("/json/ContentSummary/typeQuota", index, "/quota");
					long quota = rr();
					k("/json/ContentSummary/typeQuota", index, "/consumed");
					long consumed = rr();
					summary.AddTypeQuota(quota, typeName.A(), consumed);
				}
			}
		}
		/// <summary>
		/// The parent is made to start and end with '/', so listing "dir" turns entry "a.txt" into
		/// "/dir/a.txt". Entries are addressed as [1] to [count], and each is stored and fired in
		/// reply order.
		/// </summary>
		private void ParseFileStatusList(string path) {
			TextBuffer2 parentPath = new TextBuffer2();
			if (n("/", path, 1) != 0) parentPath.n((char)47);
			parentPath.U(path);
			if (!parentPath.tU("/")) parentPath.n((char)47);
			TextBuffer2 itemPath = new TextBuffer2();
			H("/json/FileStatuses/FileStatus");
			int count = n();
			for (int index = 1; index <= count; index++) {
				FileStatus status = new FileStatus();
				itemPath.y("/json/FileStatuses/FileStatus/[%d]", index);
				ParseFileStatus(itemPath.A(), status);
				status.BuildFullPath(parentPath.A());
				resources.Add(status);
				FireResourceList(status.GetPathSuffix(), status.GetFullPath(), status.GetFileType(), status.GetModificationTime(), status.GetAccessTime(), status.GetLength(), 
					status.GetPermission(), status.GetOwner(), status.GetGroup(), status.GetReplication());
			}
		}
		/// <summary>
		/// Fields absent from the reply keep the FileStatus defaults; a type other than DIRECTORY
		/// or SYMLINK becomes 0.
		/// </summary>
		private void ParseFileStatus(string path, FileStatus status) { // modeled on HttpFileStatus in Hadoop (java) (which also has lastZeroPath field...)
			if (v(path, "/accessTime")) {
				status.SetAccessTime(rr());
			}
			if (v(path, "/blockSize")) {
				status.SetBlockSize(rr());
			}
			if (v(path, "/childrenNum")) {
				status.SetChildrenNum(rr());
			}
			if (v(path, "/group")) {
				status.SetGroup(x());
			}
			if (v(path, "/modificationTime")) {
				status.SetModificationTime(rr());
			}
			if (v(path, "/pathSuffix")) {
				TextBuffer2 suffix = new TextBuffer2();
				suffix.W(x());
				status.SetPathSuffix(suffix.A());
			}
			if (v(path, "/owner")) {
				status.SetOwner(x());
			}
			if (v(path, "/permission")) {
				status.SetPermission(x());
			}
			if (v(path, "/replication")) {
				status.SetReplication(rf());
			}
			if (v(path, "/length")) {
				status.SetLength(rr());
			}
			if (v(path, "/symlink")) {
				status.SetSymlink(x());
			}
			if (v(path, "/type")) {
				if (O("DIRECTORY", x()) == 0) { // case-insenstive comparison
					status.SetFileType(1); // folder
				}
				else if (O("SYMLINK", x()) == 0) {
					status.SetFileType(2); // link
				}
				else {
					status.SetFileType(0); // file
				}
			}
		}
		/// <summary>
		/// CREATE uses PUT, OPEN uses GET, and anything else, such as APPEND, uses POST.
		/// noredirect=true makes the server return the data-node address in the JSON body, which
		/// then overwrites location. A missing or empty Location throws error 600.
		/// </summary>
		protected internal void RequestRedirect(string path, string op, TextBuffer2 location) {
			int method = 2; // POST
			if (x(op, "CREATE") == 0) method = 5; // PUT
			else if (x(op, "OPEN") == 0) method = 1; // otherwise GET
			PrepareOperation(op, path, location);
			if (x(op, "CREATE") == 0) {
				cD("overwrite", ((ReplaceFlag)this).B ? "true" : "false");
				cy("permission", createPermission.A());
			}
			cD("noredirect", "true");
			js(location.A(), method, "");
			if (!D("/json/Location", location) || (location.g() == 0)) throw new ApiException2(600, "Server didn't redirect to a data node.");
		}
		/// <summary>
		/// The size handed on comes from the content buffer, or from the temporary file when one is
		/// made. The finally block always clears qye and completes the request, even after a failed
		/// redirect.
		/// </summary>
		private void WriteFile(string filePath, bool append, bool allowTempFile) {
			cp();
			TextBuffer2 source = new TextBuffer2();// src
			bool tempCreated = false;
			long size = Di(fileContent);
			if (allowTempFile && ((size > 0) || qyc != null) && ce()) {
				Dt(source);
				A(source.A(), true, fileContent, qyc);
				tempCreated = true;
				size = DF(source.A());
			}
			try {
				// While qye is true, SendRequest skips its own cb call, so the state set up here
				// by cb lasts from the redirect request through the data request.
				qye = true; // true until redirect passes in substitute url
				TextBuffer2 location = new TextBuffer2(); // dest - redirect url
				cb();
				RequestRedirect(filePath, append ? "APPEND" : "CREATE", location);
				bool hasSource = De(source.A());
				int method = append ? 2 : 5;
				// With sendingData set, BuildRequestUrl copies the data-node URL as it came back
				// and adds no user name, extra parameters or queued query values.
				sendingData = true;
				Dj(size);
				if (hasSource) SendRequest(location.A(), method, fileContent.B(), fileContent.D(), true); else js(location.A(), method, "");
			}
			finally {
				qye = false;
				cl();
				if (tempCreated) Dg(source.A());
				CompleteRequest();
			}
		}
		private void CheckBooleanResult() {
			H("/json/boolean");
			if (!z()) throw new ApiException2(600, "The operation failed for an unspecified reason (the server returned 'false')");
		}
		/// <summary>
		/// Mechanisms 0 and 1 map to 3, 2 to 0, 3 to 4, 4 to 5 and 5 to 6. Mechanism 5 passes the
		/// user name to the base, while 2 to 4 pass the auth user and password. Mechanism 1 instead
		/// sends the auth user as user.name in BuildRequestUrl.
		/// </summary>
		private void UpdateAuthentication() {
			if ((authMechanism == 0) || (authMechanism == 1)) {
				yP(3);
			}
			else if (authMechanism == 5) {
				yP(6);
				base.CP(userName.A());
			}
			else {
				if (authMechanism == 2) {
					yP(0);
				}
				else if (authMechanism == 3) {
					yP(4);
				}
				else if (authMechanism == 4) {
					yP(5);
				}
				else throw new ApiException2(202, "Unknown AuthMechanism.");
				base.yk(authUser.A());
				base.yQ(password.A());
			}
		}
		/// <summary>
		/// Called only with false in this class, so every extra parameter is queued with its name
		/// and value.
		/// </summary>
		private void AddCommonHeaders(bool skipQueryParams) { // commonHeaders
			int index = 0;
			while (index < extraParameters.Count) {
				HeaderPair header = (HeaderPair)extraParameters[index];
				if (skipQueryParams && ce(qyd, header.B())) {} // only allowed as query param for WebHDFS
				else cD(header.B(), header.n());
				index++;
			}
		}
		/// <summary>
		/// The path is copied first. Unless data is being sent, user.name, the extra parameters and
		/// any query string already in the path are then queued, and every queued parameter is
		/// written out as ?name=value&amp;name=value.
		/// </summary>
		private void BuildRequestUrl(string path, TextBuffer2 url) {
			url.W(path);
			url.n();
			if (sendingData) return;
			if ((authMechanism == 1) && (authUser.g() > 0)) {
				cD("user.name", authUser.A());
			}
			AddCommonHeaders(false);
			int queryStart = url.th('?');
			// Each pair is requeued: "a=1" gives a with 1, "flag" or "flag=" gives flag with an
			// empty value, and "=z" is dropped. So "/x?a=1&flag&=z" ends up as /x with a and flag
			// queued.
			if (queryStart > -1) { // caller supplied their own queryString in the path
				StringList pairs = new StringList();
				jV(url.tA(queryStart + 1), "&", pairs);
				url.W(0, queryStart);
				TextBuffer2 name = new TextBuffer2();
				TextBuffer2 value = new TextBuffer2();
				for (int index = 0; index < pairs.r(); index++) {
					name.W(pairs.F(index));
					int equals = name.th('=');
					if (equals < 0 || equals >= (name.g() - 1)) {
						value.E();
						if (equals > 0) name.W(0, equals);
					} else if (equals > 0) {
						value.W(name.tA(equals + 1));
						name.W(0, equals);
					}
					else continue;
					cD(name.A(), value.A());
				}
			}
			for (int index = 0; index < qyd.Count; index++) {
				HeaderPair parameter = (HeaderPair)qyd[index];
				url.n((index > 0) ? '&' : '?');
				url.tx(parameter.B());
				url.n('=');
				url.tx(parameter.n());
			}
		}
		protected internal override void SendRequest(string url, int method, byte[] data, int length, bool flag) { // http write/upload
			// A negative length means the whole array is sent.
			if (length < 0) length = data.Length;
			TextBuffer2 requestUrl = new TextBuffer2();
			try {
				BuildRequestUrl(url, requestUrl); // constructs URL
				Re(Base64Utility.Fx(requestUrl.A()) ? "EncodeURL=FALSE" : "EncodeURL=TRUE");
				CZ(requestUrl.A());
				E(data, 0, length);
				M(method, flag);
			} finally {
				// qye is true only inside WriteFile, which calls cb itself before the redirect
				// request.
				if (!qye) cb();
				ct();
				CompleteRequest();
			}
		}
		/// <summary>
		/// Clears sendingData so the next request builds its URL normally again.
		/// </summary>
		protected internal override void CompleteRequest() {
			sendingData = false;
			ya(0);
			base.CompleteRequest();
		}
		/// <summary>
		/// Always throws. The text is "Server Error [exception]", plus ": message" when the reply
		/// has one, or a fixed text when parsing fails. Text containing SecurityException or
		/// AccessControlException gives error 603, and anything else gives 600.
		/// </summary>
		protected internal override void ParseRemoteException(TextBuffer2 response) {
			TextBuffer2 message = new TextBuffer2();
			base.k();
			try {
				j.D(response.A());
				j.TT();
				j.r("/json/RemoteException/exception");
				message.y("Server Error [%s]", new object[] { x() });
				if (U("/json/RemoteException/message")) {
					message.U(": ");
					message.U(x());
				}
			} catch (Exception ) {
				message.W("Unable to parse the response error from the received data.");
			}
			if (message.ty("SecurityException") || message.ty("AccessControlException")) {
				throw new ApiException2(603, message.A());
			}
			throw new ApiException2(600, message.A());
		}
        public void FireResourceList(string pathSuffix, string fullPath, int fileType, long modificationTime, long accessTime,
                long length, string permission, string owner, string group, int replication) {
            if (listener != null) {
                listener.FireResourceList(pathSuffix, fullPath, fileType, modificationTime, accessTime, length, permission, owner, group, replication);
            }
        }
		private int authMechanism;
        private long readLength;
        private bool recursiveDelete;
        private bool sendingData;
        private ContentSummary contentSummary = new ContentSummary();
		private ResultList extraParameters = new ResultList();
		/// <summary>
		/// FileStatus entries from the last listing or status lookup; FindResource searches them
		/// before a status request is made.
		/// </summary>
		private ResultList resources = new ResultList();
		private TextBuffer2 createPermission = new TextBuffer2();
		private TextBuffer2 userName = new TextBuffer2();
		private TextBuffer2 password = new TextBuffer2();
		private TextBuffer2 homeDirectory = new TextBuffer2();
        private TextBuffer2 authUser = new TextBuffer2();
        private ByteBuffer3 fileContent = new ByteBuffer3();
		private IResourceListener2 listener = null;
	}
}
