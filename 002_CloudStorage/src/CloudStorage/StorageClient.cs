/*
 * Implements a client for a versioned cloud object-storage REST API whose operations are named
 * b2_*. It authorizes with an application key id and key, then builds operation URLs from the
 * returned API URL to list, create, delete, copy, download and upload buckets, files, parts and
 * keys. Configuration arrives through setters and ResolveSetting, and results land in shared lists
 * (buckets, files, parts, app keys, metadata) that are also echoed through the Fire* methods to an
 * owner implementing IClientEvents. Uploads above SimpleUploadLimit go through UploadLargeFile: it
 * starts a large file, sends parts through SendPayloadPart and UploadPart, then calls
 * FinishLargeFile. largeFileId, nextPartNumber and the part upload URL and token carry that
 * progress, so it can be saved and restored as ResumableUploadState. Errors are turned into
 * exception codes by ThrowErrorResponse according to authMode, and request methods end by calling
 * ResetRequestState.
 */
using System;

namespace CloudStorage {
  /// <summary>
  /// Keeps all per-client state in the fields below. The public operation methods, apart from
  /// Authorize2, SendRequest and DownloadFileByName, begin with EnsureAuthorized, so the first call
  /// made with an empty authToken authorizes on its own.
  /// </summary>
  internal class StorageClient : ApiClientBase, IClientEvents, IBoxRequestHandler, IBoxSessionEvents {
    //all private fields declared here.
    private bool listWithMetadata;

    /// <summary>
    /// -1 means maxKeyCount is left out of ListKeys; any other value must lie in 1 to 10000, as
    /// enforced by SetMaxAppKeyResults.
    /// </summary>
    private int maxAppKeyResults;

    /// <summary>
    /// Filled by ParseAuthorizeResponse. It supplies the value sent as accountId by later requests,
    /// the bucketId filter used by ListBuckets, and a default name prefix for ListFiles.
    /// </summary>
    private AccountInfo3 account=new AccountInfo3();

    /// <summary>
    /// -1 leaves maxPartCount out of ListParts; otherwise the value must lie in 1 to 1000.
    /// </summary>
    private int maxPartResults;

    /// <summary>
    /// Sent as maxFileCount by file-name and file-version listings unless it is -1; otherwise it
    /// must lie in 1 to 10000.
    /// </summary>
    private int maxResults;

    /// <summary>
    /// Only when this is true can CopyFile send REPLACE with this client's content type, modified
    /// time and metadata; otherwise the copy keeps the source metadata.
    /// </summary>
    private bool sendMetadataOnCopy;

    /// <summary>
    /// Payload size above which UploadFile switches to the large-file path. -1 disables the switch,
    /// and each authorization that adopts a recommended part size resets it to twice that size.
    /// </summary>
    protected internal long SimpleUploadLimit;

    /// <summary>
    /// Number of the next part UploadPart will send. It is 0 when no large upload is in progress,
    /// which makes GetResumableUploadState return an empty string.
    /// </summary>
    private int nextPartNumber;

    /// <summary>
    /// Tells ThrowErrorResponse which token the failing request used: 0 for authToken (also the
    /// value SendRequestBody treats as "use authToken"), 1 for the download token, 2 for an upload
    /// URL token, 3 for a part upload token, and -1 while Authorize2 runs.
    /// </summary>
    private int authMode;

    /// <summary>
    /// Set when a non-empty key id or key is replaced by a different value. It makes the next
    /// authorization adopt the server's recommended part size again, even if FragmentSize was
    /// already set.
    /// </summary>
    private bool credentialsChanged;

    /// <summary>
    /// True only while SendPayloadPart retries a part. During that time ResetRequestState clears
    /// just the two header lists instead of calling the base reset.
    /// </summary>
    private bool retryingPart;

    /// <summary>
    /// List type of the previous ListFiles call (0 names, 1 unfinished large files, 2 versions; -1
    /// before any call). A saved cursor is honored only when the next call uses the same type.
    /// </summary>
    private int lastListType;

    private ResultList appKeys=new ResultList();

    private ResultList buckets=new ResultList();

    private ResultList files=new ResultList();

    private ResultList metadata=new ResultList();

    private ResultList parts=new ResultList();

    /// <summary>
    /// Name/value pairs that BuildRequestUrl hands to cD for each request before it rebuilds the
    /// query string. Cleared during a part retry.
    /// </summary>
    private ResultList extraHeaders=new ResultList();

    /// <summary>
    /// Base of every BuildApiUrl result. It is set from the authorization response or through the
    /// APIURL/URL setting.
    /// </summary>
    private TextBuffer2 apiUrl=new TextBuffer2();

    /// <summary>
    /// Start key id for the next ListKeys page. It is emptied when the response gives no
    /// nextApplicationKeyId.
    /// </summary>
    private TextBuffer2 appKeyCursor=new TextBuffer2();

    private TextBuffer2 applicationKey=new TextBuffer2();

    private TextBuffer2 applicationKeyId=new TextBuffer2();

    private TextBuffer2 clientModifiedTime=new TextBuffer2();

    private TextBuffer2 contentType=new TextBuffer2();

    private TextBuffer2 delimiter=new TextBuffer2();

    /// <summary>
    /// DownloadFileByName uses this instead of authToken when it is set, and then requires
    /// downloadUrl to be set as well.
    /// </summary>
    private TextBuffer2 downloadAuthToken=new TextBuffer2();

    private TextBuffer2 downloadUrl=new TextBuffer2();

    /// <summary>
    /// Source bytes for uploads and destination for downloads and SendRequest responses.
    /// </summary>
    private ByteBuffer3 payload=new ByteBuffer3();

    /// <summary>
    /// Paging cursor for list types 0 (next file name) and 1 (next file id). Type 2 uses
    /// startFileState instead.
    /// </summary>
    private TextBuffer2 startFileCursor=new TextBuffer2();

    /// <summary>
    /// When non-empty, UpdateBucket sends it as ifRevisionIs.
    /// </summary>
    private TextBuffer2 ifRevision=new TextBuffer2();

    /// <summary>
    /// Next start part number for ListParts. It is empty when there are no more pages.
    /// </summary>
    private TextBuffer2 partCursor=new TextBuffer2();

    private TextBuffer2 namePrefix=new TextBuffer2();

    /// <summary>
    /// Raw header text, one header per CRLF-separated line. ReadResponseHeaders parses it into the
    /// header list that WriteRequestHeaders then writes for each request body that is sent.
    /// </summary>
    private TextBuffer2 responseHeadersText=new TextBuffer2();

    /// <summary>
    /// Continuation state for file-version listings: the next file name, optionally followed by the
    /// separator and the next file id.
    /// </summary>
    private TextBuffer2 startFileState=new TextBuffer2();

    /// <summary>
    /// Token and URL returned by b2_get_upload_part_url for largeFileId. They are cleared when a
    /// part upload hits an auth error, and reused across parts otherwise.
    /// </summary>
    private TextBuffer2 uploadPartAuthToken=new TextBuffer2();

    /// <summary>
    /// Id of the large file in progress. A non-empty value makes UploadLargeFile resume instead of
    /// starting a new file.
    /// </summary>
    private TextBuffer2 largeFileId=new TextBuffer2();

    private TextBuffer2 uploadPartUrl=new TextBuffer2();

    /// <summary>
    /// Stays null unless the owner implements IClientEvents; while it is null the Fire* methods do
    /// nothing.
    /// </summary>
    private IClientEvents events=null;

    /// <summary>
    /// Empty means not authorized: EnsureAuthorized then calls Authorize2. It is cleared when a
    /// request made with it fails with a bad or expired token error.
    /// </summary>
    private TextBuffer2 authToken=new TextBuffer2();

    //## init the object
    public StorageClient(object owner,object context)
    :base(owner,context) {
      //custom init needs to come first
      if (owner is IClientEvents) events=(IClientEvents)owner;
      // Init runs after events is captured and after base construction, so its defaults replace
      // whatever the base left in the shared members it sets.
      Init();
    }

    //## init method
    private void Init() {
      //defaults for base-level data members
      credentialsChanged=false;
      authMode=0;
      // -1 marks the fragment size as unset, so the first authorization adopts the server's
      // recommended part size.
      o=-1;
      lastListType=-1;
      listWithMetadata=false;
      maxAppKeyResults=-1;
      maxPartResults=-1;
      maxResults=-1;
      nextPartNumber=0;
      qyh=true;
      sendMetadataOnCopy=false;
      // With -1 no upload is diverted to the large-file path until an authorization or the setter
      // supplies a limit.
      SimpleUploadLimit=-1L;
      retryingPart=false;

      //defaults for object-level data members
      account.r();
      apiUrl.E();
      appKeyCursor.E();
      appKeys.Clear();
      applicationKey.E();
      applicationKeyId.E();
      authToken.E();
      uploadPartAuthToken.E();
      largeFileId.E();
      uploadPartUrl.E();
      buckets.Clear();
      clientModifiedTime.E();
      contentType.E();
      delimiter.E();
      downloadAuthToken.E();
      downloadUrl.E();
      payload.S();
      startFileCursor.E();
      files.Clear();
      ifRevision.E();
      metadata.Clear();
      partCursor.E();
      parts.Clear();
      namePrefix.E();
      extraHeaders.Clear();
      responseHeadersText.E();
      startFileState.E();
    }

    public AccountInfo3 GetAccount() {
      return account;
    }

    public string GetAppKeyCursor() {
      return appKeyCursor.A();
    }

    public void SetAppKeyCursor(string value) {
      appKeyCursor.W(value);
    }

    public ResultList GetAppKeyList() {
      return appKeys;
    }

    public string GetApplicationKey() {
      return applicationKey.A();
    }

    public void SetApplicationKey(string value) {
      // Only replacing a non-empty key with a different value counts as a change. The first
      // assignment, or assigning the same value again, leaves credentialsChanged untouched.
      if (applicationKey.g() > 0&&!applicationKey.F(value)) credentialsChanged=true;
      applicationKey.W(value);
    }

    public string GetApplicationKeyId() {
      return applicationKeyId.A();
    }

    public void SetApplicationKeyId(string value) {
      // Same rule as SetApplicationKey: a first assignment does not mark the credentials as
      // changed.
      if (applicationKeyId.g() > 0&&!applicationKeyId.F(value)) credentialsChanged=true;
      applicationKeyId.W(value);
    }

    public ResultList GetBucketList() {
      return buckets;
    }

    public string GetContentType() {
      return contentType.A();
    }

    public void SetContentType(string value) {
      contentType.W(value);
    }

    public string GetDelimiter() {
      return delimiter.A();
    }

    public void SetDelimiter(string value) {
      delimiter.W(value);
    }

    public byte[] GetPayload() {
      return payload.B();
    }

    public void SetPayload(byte[] value) {
      payload.T(value);
    }

    public string GetStartFileCursor() {
      return startFileCursor.A();
    }

    public void SetStartFileCursor(string value) {
      startFileCursor.W(value);
    }

    public ResultList GetFileList() {
      return files;
    }

    public override int GetFragmentSize() {
      return o;
    }

    public override void SetFragmentSize(int value) {
      // The lower bound is 5,242,880 bytes (5 MiB) and the upper bound is int.MaxValue. For
      // example 4,000,000 throws code 202, while 5,242,880 is accepted.
      if (value < 5242880||value > 2147483647) throw new ApiException2(202,"Valid values for FragmentSize are 5242880 to 2147483647, inclusive.");
      o=value;
    }

    private int GetMaxAppKeyResults() {
      return maxAppKeyResults;
    }

    private void SetMaxAppKeyResults(int value) {
      // 0 and negative values other than -1 are rejected, and -1 means the limit is not sent. For
      // example -1 and 10000 pass, while 0 and 10001 throw 202.
      if ((value != -1 &&value < 1)||value > 10000) throw new ApiException2(202,"Valid values for MaxAppKeyResults are -1 or 1-10000 (inclusive).");
      maxAppKeyResults=value;
    }

    private int GetMaxPartResults() {
      return maxPartResults;
    }

    private void SetMaxPartResults(int value) {
      // Parts use a tighter upper bound of 1000; -1 again means no maxPartCount parameter.
      if ((value != -1 &&value < 1)||value > 1000) throw new ApiException2(202,"Valid values for MaxPartResults are -1 or 1-1000 (inclusive).");
      maxPartResults=value;
    }

    private int GetMaxResults() {
      return maxResults;
    }

    private void SetMaxResults(int value) {
      if ((value != -1 &&value < 1)||value > 10000) throw new ApiException2(202,"Valid values for MaxResults are -1 or 1-10000 (inclusive).");
      maxResults=value;
    }

    public ResultList GetMetadataEntries() {
      return metadata;
    }

    public string GetResponseHeadersText() {
      return responseHeadersText.A();
    }

    public void SetResponseHeadersText(string value) {
      responseHeadersText.W(value);
    }

    public string GetPartCursor() {
      return this.partCursor.A();
    }

    public void SetPartCursor(string value) {
      this.partCursor.W(value);
    }

    public ResultList GetPartList() {
      return parts;
    }

    public string GetNamePrefix() {
      return namePrefix.A();
    }

    public void SetNamePrefix(string value) {
      namePrefix.W(value);
    }

    public ResultList GetExtraHeaders() {
      return this.extraHeaders;
    }

    public string GetRange() {
      // The value behind GetRange/SetRange is the one CopyFile and CopyPart send as range.
      return C.A();
    }

    public void SetRange(string value) {
      C.W(value);
    }

    public string GetResumableUploadState() {
      // No state exists until a large upload has both a file id and a positive next part number.
      if (nextPartNumber <= 0||largeFileId.g() == 0) return "";
      else {
        //StringBuilder
        base.X.tk(largeFileId);
        // The state is the large file id, the separator and the next part number. For example, id
        // F with next part 3 gives F, separator, 3.
        base.X.U("<#[|]#>");
        base.X.I(nextPartNumber);
        // The part upload URL and token are appended, each after a separator, only when both are
        // known. That makes a four-piece value; otherwise it has two pieces.
        if (uploadPartUrl.g() > 0&&uploadPartAuthToken.g() > 0) {
          base.X.U("<#[|]#>");
          base.X.U(uploadPartUrl.A());
          base.X.U("<#[|]#>");
          base.X.U(uploadPartAuthToken.A());
        }
        return base.X.A();
      }
    }

    public void SetResumableUploadState(string value) {
      //String[]
      StringList state=new StringList();
      // Splitting on the same separator that GetResumableUploadState writes lets a saved value
      // round-trip.
      this.jV(value,"<#[|]#>",state);
      // Only two-piece and four-piece values are accepted. A value with three pieces, or with the
      // URL without the token, throws 202.
      if (state.r() != 2&&!(state.r() == 4)) throw new ApiException2(202,"Invalid ResumableUploadState value.");
      largeFileId.W(state.F(0));
      nextPartNumber=state.D(1);
      // A part number of 0 or less is rejected. The large file id is already stored by this point,
      // so a rejected value still leaves it set.
      if (!(nextPartNumber > 0)) throw new ApiException2(202,"Invalid ResumableUploadState value.");
      // With only two pieces the existing part URL and token are kept rather than cleared.
      if (state.r() == 4) {
        uploadPartUrl.W(state.F(2));
        uploadPartAuthToken.W(state.F(3));
      }
    }

    public long GetSimpleUploadLimit() {
      return SimpleUploadLimit;
    }

    public void SetSimpleUploadLimit(long value) {
      // -1 disables large-file uploads. 0 sends every payload whose size is above zero down the
      // large-file path.
      if (value < -1) throw new ApiException2(202,"Invalid SimpleUploadLimit value.");
      SimpleUploadLimit=value;
    }

    public string GetStartFileState() {
      return startFileState.A();
    }

    public void SetStartFileState(string value) {
      startFileState.W(value);
    }

    //## init from def
    public override void Reset() {
      base.Reset();
      Init();
    }

    protected internal override string ResolveSetting(RequestArgs setting) {
      // Each recognized name either returns its current value as text, when the setting is a read,
      // or stores the setting's value. Stores fall through to the empty-string return at the end.
      if (setting.F("APIURL")||setting.F("URL")) {
        if (setting.H()) return apiUrl.A();
        apiUrl.W(setting.U());
      }
      else {
        // APIVersion can only be read, and reads always give v2. A write of APIVersion matches
        // none of the later names and is passed on to the base.
        if (setting.F("APIVersion")&&setting.H()) {
          return "v2";
        }
        else if (setting.F("ClientModifiedTime")) {
          if (setting.H()) return clientModifiedTime.A();
          clientModifiedTime.W(setting.U());
        }
        else if (setting.F("DownloadAuthToken")) {
          if (setting.H()) return downloadAuthToken.A();
          downloadAuthToken.W(setting.U());
        }
        else if (setting.F("DownloadURL")) {
          if (setting.H()) return downloadUrl.A();
          downloadUrl.W(setting.U());
        }
        else if (setting.F("FragmentSize")) {
          if (setting.H()) return GetFragmentSize().ToString()??"";
          // Writes go through the same validating setters as the public API, so out-of-range
          // values throw 202 here too.
          this.SetFragmentSize(setting.L());
        }
        else if (setting.F("IfRevision")) {
          if (setting.H()) return ifRevision.A();
          ifRevision.W(setting.U());
        }
        else if (setting.F("ListWithMetadata")) {
          // Booleans are read back as the strings True and False.
          if (setting.H()) return listWithMetadata ? "True" : "False";
          listWithMetadata=setting.J();
        }
        else if (setting.F("MaxAppKeyResults")) {
          if (setting.H()) return GetMaxAppKeyResults().ToString()??"";
          SetMaxAppKeyResults(setting.L());
        }
        else if (setting.F("MaxPartResults")) {
          if (setting.H()) return this.GetMaxPartResults().ToString()??"";
          SetMaxPartResults(setting.L());
        }
        else if (setting.F("MaxResults")) {
          if (setting.H()) return this.GetMaxResults().ToString()??"";
          SetMaxResults(setting.L());
        }
        else if (setting.F("ResumableUploadState")) {
          // Reading and writing ResumableUploadState use the same format, so a value read here can
          // be written back later to resume.
          if (setting.H()) return this.GetResumableUploadState();
          SetResumableUploadState(setting.U());
        }
        else if (setting.F("SendMetadataOnCopy")) {
          if (setting.H()) return sendMetadataOnCopy ? "True" : "False";
          sendMetadataOnCopy=setting.J();
        }
        else if (setting.F("SimpleUploadLimit")) {
          if (setting.H()) return this.GetSimpleUploadLimit().ToString()??"";
          this.SetSimpleUploadLimit(setting.T());
        }
        else {
          // Names this class does not know are delegated to the base implementation.
          return base.ResolveSetting(setting);
        }
      }
      return "";
    }

    //## methods section
    public void CancelLargeFile(string multipartFileId) {
      EnsureAuthorized();
      // The id is checked before the URL is built, so an empty id fails without any request being
      // made.
      jZ(multipartFileId,"MultipartFileId must be specified when calling this method.",true);
      //StringBuilder
      TextBuffer2 url=new TextBuffer2();
      BuildApiUrl("b2_cancel_large_file",url);
      this.cD("fileId",multipartFileId);
      this.js(url.A(),1,"");
    }

    public void AddMetadataEntry(string name,string value) {
      // Entries are appended without a duplicate check, so adding the same name twice sends both
      // entries in fileInfo and in X-Bz-Info headers.
      cN(name,"Name must be specified when calling this method.");
      MetadataEntry2 entry=new MetadataEntry2();
      entry.M(name);
      entry.p(value);
      metadata.Add((object)entry);
    }

    public void AddExtraHeader(string name,string value) {
      this.L(this.extraHeaders,name,value,false);
    }

    public void Authorize2() {
      // Both credentials must be non-empty; the first empty one throws before any request is made.
      cN(applicationKeyId.A(),"The ApplicationKeyId property must be set before calling this method.");
      cN(applicationKey.A(),"The ApplicationKey property must be set before calling this method.");
      yP(0);
      base.yk(applicationKeyId.A());
      base.yQ(applicationKey.A());
      // -1 matches no case in ThrowErrorResponse, so a bad-credentials error here keeps code 700
      // and clears no token.
      authMode=-1;
      // Authorization always goes to the fixed endpoint. Later calls use the API URL taken from
      // its response.
      this.js("https://api.backblazeb2.com/b2api/v2/b2_authorize_account",1,"");
      // Stores apiUrl, downloadUrl, authToken and account details, and may update the fragment
      // size and SimpleUploadLimit.
      this.ParseAuthorizeResponse();
    }

    public void FinishLargeFile(string multipartFileId) {
      EnsureAuthorized();
      jZ(multipartFileId,"MultipartFileId must be specified when calling this method.",true);
      try {
        // qye is raised for the whole multi-request operation, so SendRequestBody skips its
        // per-request cb() call. The finally block lowers it and resets request state even when a
        // request fails.
        qye=true;
        this.cb();
        //ArrayList
        ResultList partList=new ResultList();
        // The cursor starts empty, so the first ListPartsPage call clears partList. Later pages
        // find a non-empty cursor and append, and the loop ends when no nextPartNumber is
        // returned.
        base.X.E();
        do {
          this.ListPartsPage(multipartFileId,1000,false,partList,base.X);
        }
        while(base.X.g() > 0);
        //StringBuilder
        TextBuffer2 url=new TextBuffer2();
        BuildApiUrl("b2_finish_large_file",url);
        W();
        rqz.Ta();
        this.I("fileId",multipartFileId);
        rqz.F("partSha1Array");
        rqz.TC();
        //Part
        PartRecord part=null;
        int index=0;
        // Each listed part adds one entry to partSha1Array, in the order the listing returned the
        // parts.
        while(!(index >= partList.Count)) {
          part=(PartRecord)partList[index];
          rqz.M(part.H(),2);
          index++;
        }
        rqz.TJ();
        rqz.TI();
        this.js(url.A(),2,rqz.T());
      }
      finally {
        qye=false;
        ResetRequestState();
      }
    }

    public string CopyFile(string srcFileId,string destBucketId,string destFileName) {
      EnsureAuthorized();
      jZ(srcFileId,"SrcFileId must be specified when calling this method.",true);
      jZ(destFileName,"DestFileName must be specified when calling this method.",true);
      //StringBuilder
      TextBuffer2 url=new TextBuffer2();
      BuildApiUrl("b2_copy_file",url);
      W();
      rqz.Ta();
      this.I("sourceFileId",srcFileId);
      this.q("destinationBucketId",destBucketId,2);
      this.I("fileName",destFileName);
      this.q("range",C.A(),2);
      // REPLACE is sent only when sendMetadataOnCopy is true and at least one of content type,
      // modified time or metadata entries is present. For example, with the flag on but all three
      // empty, COPY is sent and the source metadata is kept.
      if (sendMetadataOnCopy&&(!(contentType.g() <= 0&&clientModifiedTime.g() <= 0)||metadata.Count > 0)) {
        this.I("metadataDirective","REPLACE");
        // An empty content type becomes b2/x-auto, the same default that StartLargeFile and
        // UploadFile use.
        this.I("contentType",contentType.g() > 0 ? contentType.A() : "b2/x-auto");
        // Passing false lets WriteFileInfo skip fileInfo when there is no metadata and no modified
        // time.
        WriteFileInfo("fileInfo",false);
      }
      else {
        this.I("metadataDirective","COPY");
      }
      rqz.TI();
      this.js(url.A(),2,rqz.T());
      H("/json/fileId");
      return base.x();
    }

    public void CopyPart(string srcFileId,string multipartFileId,int partNumber) {
      EnsureAuthorized();
      jZ(srcFileId,"SrcFileId must be specified when calling this method.",true);
      jZ(multipartFileId,"MultipartFileId must be specified when calling this method.",true);
      //StringBuilder
      TextBuffer2 url=new TextBuffer2();
      BuildApiUrl("b2_copy_part",url);
      W();
      rqz.Ta();
      this.I("sourceFileId",srcFileId);
      this.I("largeFileId",multipartFileId);
      T("partNumber",partNumber);
      this.q("range",C.A(),2);
      rqz.TI();
      this.js(url.A(),2,rqz.T());
    }

    public string CreateKey(string keyName,string capabilities,string allowedBucketId,string allowedPrefix,long validDuration) {
      EnsureAuthorized();
      cN(keyName,"KeyName must be specified when calling this method.");
      cN(capabilities,"Capabilities cannot be empty.");
      // A prefix limit needs a bucket limit. For example, an empty AllowedBucketId with prefix
      // logs/ throws 202, while both empty is accepted.
      if (((StringHelper)this).W(allowedBucketId) == 0&&((StringHelper)this).W(allowedPrefix) > 0) throw new ApiException2(202,"A value must be specified for AllowedBucketId in order to specify a value for AllowedPrefix.");
      //StringBuilder
      TextBuffer2 url=new TextBuffer2();
      //String[]
      StringList capabilityList=new StringList();
      BuildApiUrl("b2_create_key",url);
      // Capabilities come in as a comma-separated string and are sent as a JSON array.
      this.jV(capabilities,",",capabilityList);
      W();
      rqz.Ta();
      this.I("accountId",account.g());
      U("capabilities",capabilityList,2);
      this.I("keyName",keyName);
      // A duration of 0 or less leaves validDurationInSeconds out of the request.
      if (validDuration > 0) {
        B("validDurationInSeconds",validDuration);
      }
      this.q("bucketId",allowedBucketId,2);
      this.q("namePrefix",allowedPrefix,2);
      rqz.TI();
      this.js(url.A(),2,rqz.T());
      H("/json/applicationKeyId");
      // The result joins the new key id and the key secret with a newline, so callers must split
      // on the first newline to get both.
      base.X.W(base.x());
      base.X.n('\n');
      H("/json/applicationKey");
      base.X.U(base.x());
      return base.X.A();
    }

    public string CreateBucket(string bucketName,string bucketType) {
      EnsureAuthorized();
      jZ(bucketName,"BucketName must be specified when calling this method.",true);
      // An empty bucket type defaults to allPrivate.
      if (((StringHelper)this).W(bucketType) == 0) bucketType="allPrivate";
      //StringBuilder
      TextBuffer2 url=new TextBuffer2();
      BuildApiUrl("b2_create_bucket",url);
      W();
      rqz.Ta();
      this.I("accountId",account.g());
      this.I("bucketName",bucketName);
      this.I("bucketType",bucketType);
      // bucketInfo is written only when metadata entries or a modified time exist.
      WriteFileInfo("bucketInfo",false);
      rqz.TI();
      this.js(url.A(),2,rqz.T());
      H("/json/bucketId");
      return base.x();
    }

    public void DeleteKey(string keyId) {
      EnsureAuthorized();
      jZ(keyId,"KeyId must be specified when calling this method.",true);
      //StringBuilder
      TextBuffer2 url=new TextBuffer2();
      BuildApiUrl("b2_delete_key",url);
      this.cD("applicationKeyId",keyId);
      this.js(url.A(),1,"");
    }

    public void DeleteBucket(string bucketId) {
      EnsureAuthorized();
      jZ(bucketId,"BucketId must be specified when calling this method.",true);
      //StringBuilder
      TextBuffer2 url=new TextBuffer2();
      BuildApiUrl("b2_delete_bucket",url);
      this.cD("accountId",account.g());
      this.cD("bucketId",bucketId);
      this.js(url.A(),1,"");
    }

    public void DeleteFileVersions(string bucketId,string fileName) {
      EnsureAuthorized();
      jZ(bucketId,"BucketId must be specified when calling this method.",true);
      jZ(fileName,"FileName must be specified when calling this method.",true);
      try {
        qye=true;
        this.cb();
        //String[]
        StringList fileIds=new StringList();
        //StringBuilder
        TextBuffer2 url=new TextBuffer2();
        // Version ids are collected for the exact file name first, then deleted one request per
        // version, starting from the last id collected and ending with the first.
        this.CollectFileVersionIds(bucketId,fileName,fileIds);
        BuildApiUrl("b2_delete_file_version",url);
        int index=fileIds.r()-1;
        while(!(index < 0)) {
          this.cD("fileName",fileName);
          this.cD("fileId",fileIds.F(index));
          this.js(url.A(),1,"");
          index-=1;
        }
      }
      finally {
        qye=false;
        ResetRequestState();
      }
    }

    public void DeleteFileVersion(string fileId) {
      EnsureAuthorized();
      jZ(fileId,"FileId must be specified when calling this method.",true);
      try {
        qye=true;
        this.cb();
        //File
        FileRecord file=new FileRecord();
        //StringBuilder
        TextBuffer2 url=new TextBuffer2();
        // The delete call needs the file name as well as the id, so the name is looked up first.
        this.FetchFileInfo(fileId,file);
        BuildApiUrl("b2_delete_file_version",url);
        this.cD("fileName",file.M());
        this.cD("fileId",fileId);
        this.js(url.A(),1,"");
      }
      finally {
        qye=false;
        ResetRequestState();
      }
    }

    public void DownloadFileByName(string bucketName,string fileName) {
      // Without an auth token, the rules are: a download token without a download URL throws; a
      // download URL without a download token needs the key id or key in order to authorize;
      // neither set means authorize. Both set means no authorization at all.
      if (authToken.g() == 0) {
        if (downloadAuthToken.g() > 0&&downloadUrl.g() == 0) throw new ApiException2(202,"The DownloadURL config must be set if the DownloadAuthToken config is set.");
        if (downloadAuthToken.g() == 0&&downloadUrl.g() > 0) {
          // This throws only when both the key id and the key are empty. If just one is set,
          // Authorize2 raises its own missing-property error.
          if (applicationKeyId.g() == 0&&applicationKey.g() == 0) throw new ApiException2(202,"The DownloadAuthToken config must be set if the DownloadURL config is set.");
          this.Authorize2();
        }
        if (downloadAuthToken.g() == 0&&downloadUrl.g() == 0) {
          this.Authorize2();
        }
      }
      else if (downloadUrl.g() == 0) throw new ApiException2(202,"The DownloadURL config cannot be empty; call Authorize() or set it manually.");
      jZ(bucketName,"BucketName must be specified when calling this method.",true);
      jZ(fileName,"FileName must be specified when calling this method.",true);
      //StringBuilder
      TextBuffer2 url=new TextBuffer2();
      url.W(downloadUrl.A());
      url.U("/file/");
      url.tx(bucketName);
      url.n('/');
      url.tx(fileName);
      // authMode 1 makes token errors surface as 701 and keeps authToken from being cleared when
      // only the download token has gone bad.
      if (downloadAuthToken.g() > 0) authMode=1;
      this.Download(url.A(),downloadAuthToken.g() > 0 ? downloadAuthToken.A() : authToken.A());
    }

    public void DownloadFileById(string fileId) {
      EnsureAuthorized();
      jZ(fileId,"FileId must be specified when calling this method.",true);
      //StringBuilder
      TextBuffer2 url=new TextBuffer2();
      BuildApiUrl("b2_download_file_by_id",url);
      this.cD("fileId",fileId);
      // Download by id always uses the main auth token, unlike DownloadFileByName.
      this.Download(url.A(),authToken.A());
    }

    public void GetBucket(string bucketId) {
      EnsureAuthorized();
      jZ(bucketId,"BucketId must be specified when calling this method.",true);
      //StringBuilder
      TextBuffer2 url=new TextBuffer2();
      BuildApiUrl("b2_list_buckets",url);
      this.cD("accountId",account.g());
      this.cD("bucketId",bucketId);
      this.js(url.A(),1,"");
      H("/json/buckets");
      // When the response lists no bucket, the method throws code 600 rather than returning an
      // empty result.
      if (base.n() == 0) throw new ApiException2(600,"Server Error [not_found]: Bucket not found.");
      metadata.Clear();
      buckets.Clear();
      // keepMetadata is true, so the bucketInfo entries fill metadata, which was cleared just
      // before, and are also fired as events.
      ParseBuckets(true,true);
    }

    public string GetDownloadAuthorization(string bucketId,string fileNamePrefix,int validDuration) {
      EnsureAuthorized();
      cN(bucketId,"AllowedBucketId must be specified when calling this method.");
      cN(fileNamePrefix,"AllowedPrefix must be specified when calling this method.");
      // Duration is in seconds, from 1 second up to 604,800 (seven days); 0 or 604,801 throws 202.
      if (validDuration < 1||validDuration > 604800) throw new ApiException2(202,"ValidityDuration must be a value in the range 1 to 604800, inclusive");
      //StringBuilder
      TextBuffer2 url=new TextBuffer2();
      BuildApiUrl("b2_get_download_authorization",url);
      this.cD("bucketId",bucketId);
      this.cD("fileNamePrefix",fileNamePrefix);
      cJ("validDurationInSeconds",validDuration);
      this.js(url.A(),1,"");
      H("/json/authorizationToken");
      return base.x();
    }

    public void GetFileInfo(string fileId) {
      EnsureAuthorized();
      jZ(fileId,"FileId must be specified when calling this method.",true);
      //File
      FileRecord file=new FileRecord();
      this.FetchFileInfo(fileId,file);
      // files and metadata are cleared so they hold only this one file and its fileInfo entries
      // afterwards.
      files.Clear();
      files.Add((object)file);
      metadata.Clear();
      FireFileList(file.J(),file.M(),file.y(),file.D(),file.L(),file.T(),file.p(),file.W(),file.O());
      ParseMetadata("/json/fileInfo",file.y(),file.J(),metadata);
    }

    public string HideFile(string bucketId,string fileName) {
      EnsureAuthorized();
      jZ(bucketId,"BucketId must be specified when calling this method.",true);
      jZ(fileName,"FileName must be specified when calling this method.",true);
      //StringBuilder
      TextBuffer2 url=new TextBuffer2();
      BuildApiUrl("b2_hide_file",url);
      this.cD("bucketId",bucketId);
      this.cD("fileName",fileName);
      this.js(url.A(),1,"");
      H("/json/fileId");
      return base.x();
    }

    public void ListKeys() {
      EnsureAuthorized();
      //StringBuilder
      TextBuffer2 url=new TextBuffer2();
      BuildApiUrl("b2_list_keys",url);
      this.cD("accountId",account.g());
      // maxKeyCount is sent only when a limit is configured. startApplicationKeyId goes through
      // cy, like other optional values.
      jl(!(maxAppKeyResults == -1),"maxKeyCount",maxAppKeyResults);
      cy("startApplicationKeyId",appKeyCursor.A());
      this.js(url.A(),1,"");
      // Earlier keys are kept only when qxs is set and a cursor is being continued; any other call
      // starts the list fresh.
      if (!qxs||appKeyCursor.g() == 0) {
        appKeys.Clear();
      }
      ParseKeys();
      // When no next key id comes back the cursor is emptied, so the following ListKeys starts
      // over from the first key.
      if (!y("/json/nextApplicationKeyId",true,appKeyCursor)) {
        appKeyCursor.E();
      }
    }

    public void ListBuckets() {
      EnsureAuthorized();
      //StringBuilder
      TextBuffer2 url=new TextBuffer2();
      BuildApiUrl("b2_list_buckets",url);
      this.cD("accountId",account.g());
      // The bucketId comes from account, letting a key restricted to one bucket list just that
      // bucket.
      cy("bucketId",account.D());
      this.js(url.A(),1,"");
      // Bucket listings are never accumulated: each call replaces the list.
      buckets.Clear();
      ParseBuckets(listWithMetadata,false);
    }

    public void ListFileNames(string bucketId) {
      EnsureAuthorized();
      jZ(bucketId,"BucketId must be specified when calling this method.",true);
      ListFiles(0,bucketId);
    }

    public void ListFileVersions(string bucketId) {
      EnsureAuthorized();
      jZ(bucketId,"BucketId must be specified when calling this method.",true);
      ListFiles(2,bucketId);
    }

    public void ListUnfinishedLargeFiles(string bucketId) {
      EnsureAuthorized();
      jZ(bucketId,"BucketId must be specified when calling this method.",true);
      ListFiles(1,bucketId);
    }

    public void ListParts(string multipartFileId) {
      EnsureAuthorized();
      jZ(multipartFileId,"MultipartFileId must be specified when calling this method.",true);
      ListPartsPage(multipartFileId,maxPartResults,true,parts,this.partCursor);
    }

    public void SendRequest(string httpMethod,string operation,string body) {
      int method=c(httpMethod,1);
      if (method != 1&&method != 2&&method != 3) throw new ApiException2(202,"HttpMethod must be GET, HEAD, or POST.");
      cN(operation,"Operation must be specified when calling this method.");
      //StringBuilder
      TextBuffer2 url=new TextBuffer2();
      BuildApiUrl(operation,url);
      jP(false,-1L,false);
      J(url.A(),method,body,false);
      p(payload,false);
      if (base.H()) {
        //StringBuilder
        TextBuffer2 headers=new TextBuffer2();
        DC(headers);
        aX(headers);
      }
    }

    public string StartLargeFile(string bucketId,string fileName) {
      EnsureAuthorized();
      jZ(bucketId,"BucketId must be specified when calling this method.",true);
      jZ(fileName,"FileName must be specified when calling this method.",true);
      //StringBuilder
      TextBuffer2 url=new TextBuffer2();
      BuildApiUrl("b2_start_large_file",url);
      W();
      rqz.Ta();
      this.I("bucketId",bucketId);
      this.I("fileName",fileName);
      this.I("contentType",contentType.g() > 0 ? contentType.A() : "b2/x-auto");
      WriteFileInfo("fileInfo",false);
      rqz.TI();
      this.js(url.A(),2,rqz.T());
      H("/json/fileId");
      return base.x();
    }

    public void UpdateBucket(string bucketId,string bucketType,bool updateInfo) {
      if (((StringHelper)this).W(bucketType) == 0&&!updateInfo) return;
      EnsureAuthorized();
      jZ(bucketId,"BucketId must be specified when calling this method.",true);
      //StringBuilder
      TextBuffer2 url=new TextBuffer2();
      BuildApiUrl("b2_update_bucket",url);
      W();
      rqz.Ta();
      this.I("accountId",account.g());
      this.I("bucketId",bucketId);
      this.q("bucketType",bucketType,2);
      if (updateInfo) {
        WriteFileInfo("bucketInfo",true);
      }
      if (ifRevision.g() > 0) {
        B("ifRevisionIs",ifRevision.rA());
      }
      rqz.TI();
      this.js(url.A(),2,rqz.T());
    }

    public string UploadFile(string bucketId,string fileName) {
      EnsureAuthorized();
      jZ(bucketId,"BucketId must be specified when calling this method.",true);
      jZ(fileName,"FileName must be specified when calling this method.",true);
      if (!(SimpleUploadLimit == -1)) {
        this.cp();
        long size=Di(payload);
        if (size > SimpleUploadLimit) {
          return UploadLargeFile(bucketId,fileName,size);
        }
      }
      try {
        qye=true;
        this.cb();
        TextBuffer2 uploadUrl=new TextBuffer2();
        TextBuffer2 uploadToken=new TextBuffer2();
        //StringBuilder
        TextBuffer2 encoded=new TextBuffer2();
        GetUploadUrl(bucketId,false,uploadUrl,uploadToken);
        encoded.tx(fileName);
        W("X-Bz-File-Name",encoded.A());
        base.yj(contentType.g() > 0 ? contentType.A() : "b2/x-auto");
        this.cc("X-Bz-Info-src_last_modified_millis",clientModifiedTime.A());
        //Map
        MetadataEntry2 entry=null;
        for(int index=0; index<metadata.Count;index+=1) {
          entry=(MetadataEntry2)metadata[index];
          base.X.W("X-Bz-Info-");
          base.X.U(entry.U());
          encoded.E();
          encoded.tx(entry.B());
          W(base.X.A(),encoded.A());
        }
        authMode=2;
        UploadContent(uploadUrl.A(),uploadToken.A(),true);
      }
      finally {
        qye=false;
        ResetRequestState();
      }
      H("/json/fileId");
      return base.x();
    }

    public void UploadLargePart(string multipartFileId,int partNumber) {
      EnsureAuthorized();
      jZ(multipartFileId,"MultipartFileId must be specified when calling this method.",true);
      try {
        qye=true;
        this.cb();
        TextBuffer2 uploadUrl=new TextBuffer2();
        TextBuffer2 uploadToken=new TextBuffer2();
        GetUploadUrl(multipartFileId,true,uploadUrl,uploadToken);
        this.z("X-Bz-Part-Number",partNumber);
        authMode=2;
        UploadContent(uploadUrl.A(),uploadToken.A(),false);
      }
      finally {
        qye=false;
        ResetRequestState();
      }
    }

    private void WriteFileInfo(string name,bool always) {
      bool addModified=((StringHelper)this).x("fileInfo",name) == 0&&clientModifiedTime.g() > 0;
      if (!always&&metadata.Count == 0&&!addModified) return;
      rqz.F(name);
      rqz.Ta();
      if (addModified) {
        this.I("src_last_modified_millis",clientModifiedTime.A());
      }
      //Map.Entry
      MetadataEntry2 entry=null;
      for(int index=0; index<metadata.Count;index+=1) {
        entry=(MetadataEntry2)metadata[index];
        this.I(entry.U(),entry.B());
      }
      rqz.TI();
    }

    private void EnsureAuthorized() {
      if (authToken.g() == 0) this.Authorize2();
    }

    private void BuildApiUrl(string operation,TextBuffer2 url) {
      url.W(apiUrl.A());
      url.U("/b2api/");
      url.U("v2");
      url.n('/');
      url.U(operation);
    }

    private void Download(string url,string token) {
      this.Dk(base.X);
      this.cc("Range",base.X.A());
      try {
        DH(true);
        DN(true);
        base.CP(token);
        J(url,1,"",false);
      }
      finally {
        this.cV();
      }
      p(payload,true);
    }

    protected internal bool CanAccessFile(string bucketName,string fileName) {
      TextBuffer2 url=new TextBuffer2();
      url.W(downloadUrl.A());
      url.U("/file/");
      url.tx(bucketName);
      url.n('/');
      url.tx(fileName);
      bool accessible;
      try {
        this.js(url.A(),3,"");
        accessible=true;
      }
      catch(ApiException2) {
        accessible=false;
      }
      return accessible;
    }

    private void ComputeSha1(string tempFile,ByteBuffer3 buffer,TextBuffer2 result) {
      U("sha1",tempFile,buffer,payload,false,false,result);
    }

    private void FetchFileInfo(string fileId,FileRecord file) {
      TextBuffer2 url=new TextBuffer2();
      BuildApiUrl("b2_get_file_info",url);
      this.cD("fileId",fileId);
      this.js(url.A(),1,"");
      ReadFileRecord("/json",file);
    }

    private void ListFiles(int listType,string bucketId) {
      //StringBuilder
      TextBuffer2 url=new TextBuffer2();
      // A saved cursor is used only when the previous listing had the same type and that type's
      // cursor is non-empty. For example, after ListFileNames, a ListFileVersions call ignores
      // startFileCursor and begins from the start.
      bool continuing=lastListType == listType&&(listType == 2 ? startFileState.g() > 0 : startFileCursor.g() > 0);
      // A non-empty prefix from account fills namePrefix only when namePrefix is empty. The value
      // is stored, so it stays for later listings.
      if (((StringHelper)this).W(account.U()) > 0&&namePrefix.g() == 0) {
        namePrefix.W(account.U());
      }
      this.cD("bucketId",bucketId);
      // Unfinished large-file listings take the prefix as namePrefix; the other two types use
      // prefix.
      cy(listType == 1 ? "namePrefix" : "prefix",namePrefix.A());
      switch (listType) {
        case 0:
          BuildApiUrl("b2_list_file_names",url);
          cy("delimiter",delimiter.A());
          jl(!(maxResults == -1),"maxFileCount",maxResults);
          if (continuing) {
            this.cD("startFileName",startFileCursor.A());
          }
          break;
        case 1:
          BuildApiUrl("b2_list_unfinished_large_files",url);
          if (continuing) {
            this.cD("startFileId",startFileCursor.A());
          }
          break;
        case 2:
          BuildApiUrl("b2_list_file_versions",url);
          cy("delimiter",delimiter.A());
          jl(!(maxResults == -1),"maxFileCount",maxResults);
          if (continuing) {
            //String[]
            StringList state=new StringList();
            // startFileState is the next name, optionally followed by the separator and the next
            // id. startFileId is sent only when both pieces are present.
            this.jV(startFileState.A(),"<#[|]#>",state);
            this.cD("startFileName",state.F(0));
            jK(state.r() == 2,"startFileId",state.F(1));
          }
          break;
      }
      this.js(url.A(),1,"");
      // Existing entries are kept only when qxs is set, the previous call had the same type and a
      // cursor was continued; in every other case the list is cleared first.
      if (!(qxs&&lastListType == listType)||!continuing) {
        files.Clear();
      }
      ParseFiles();
      switch (listType) {
        case 0:
          if (!y("/json/nextFileName",true,startFileCursor)) {
            startFileCursor.E();
          }
          break;
        case 1:
          if (!y("/json/nextFileId",true,startFileCursor)) {
            startFileCursor.E();
          }
          break;
        case 2:
          if (y("/json/nextFileName",true,startFileState)) {
            if (U("/json/nextFileId")&&!rt()) {
              startFileState.U("<#[|]#>");
              startFileState.U(base.x());
            }
          }
          else {
            startFileState.E();
          }
          break;
      }
      // Recording the type here is what lets the next call decide whether it is continuing.
      lastListType=listType;
    }

    private void CollectFileVersionIds(string bucketId,string fileName,StringList fileIds) {
      //StringBuilder
      TextBuffer2 url=new TextBuffer2();
      //StringBuilder
      TextBuffer2 nextName=new TextBuffer2();
      //StringBuilder
      TextBuffer2 nextId=new TextBuffer2();
      BuildApiUrl("b2_list_file_versions",url);
      bool more;
      do {
        this.cD("bucketId",bucketId);
        // Pages of up to 10000 versions are requested using the file name as prefix.
        cJ("maxFileCount",10000);
        this.cD("prefix",fileName);
        cy("startFileName",nextName.A());
        cy("startFileId",nextId.A());
        this.js(url.A(),1,"");
        H("/json/files");
        int count=base.n();
        int index=1;
        while(!(index > count)) {
          k("/json/files",index,"/fileName");
          // The prefix also matches longer names; for example prefix a.txt returns a.txt.bak,
          // which is skipped here so only exact-name versions are collected.
          if (((StringHelper)this).x(fileName,base.x())!= 0) {
            index+=1;
            continue;
          }
          k("/json/files",index,"/fileId");
          fileIds.O(base.x());
          index+=1;
        }
        if (!y("/json/nextFileName",true,nextName)) {
          nextName.E();
        }
        if (!y("/json/nextFileId",true,nextId)) {
          nextId.E();
        }
        // Paging continues while either next cursor is non-empty, and stops once both are emptied.
        more=nextName.g() > 0||nextId.g() > 0;
      }
      while(more);
    }

    private void ListPartsPage(string multipartFileId,int maxCount,bool fireEvents,ResultList partList,TextBuffer2 cursor) {
      //StringBuilder
      TextBuffer2 url=new TextBuffer2();
      BuildApiUrl("b2_list_parts",url);
      this.cD("fileId",multipartFileId);
      // startPartNumber is sent only when continuing from a cursor; maxPartCount only when a limit
      // is configured.
      jl((cursor.g() > 0),"startPartNumber",cursor.z());
      jl(!(maxCount == -1),"maxPartCount",maxCount);
      this.js(url.A(),1,"");
      // With fireEvents false (FinishLargeFile) the list is cleared only on the first page. With
      // fireEvents true (ListParts) it is also cleared unless qxs is set.
      if ((fireEvents&&!qxs)||cursor.g() == 0) {
        partList.Clear();
      }
      ParseParts(fireEvents,partList);
      if (!y("/json/nextPartNumber",true,cursor)) {
        cursor.E();
      }
    }

    private void ParseAuthorizeResponse() {
      // Both URLs are mandatory. If either is missing the method throws 600, before any account
      // field or token is updated.
      if (!this.D("/json/apiUrl",apiUrl)||!this.D("/json/downloadUrl",downloadUrl)) throw new ApiException2(600,"The server's response did not include the required information.");
      if (this.U("/json/accountId")) {
        account.k(base.x());
      }
      if (this.U("/json/allowed/bucketId")&&!rt()) {
        account.g(base.x());
      }
      if (this.U("/json/allowed/bucketName")&&!rt()) {
        account.L(base.x());
      }
      if (this.U("/json/allowed/namePrefix")&&!rt()) {
        account.r(base.x());
      }
      // The same token is stored on account and in authToken, and authToken is what
      // EnsureAuthorized checks.
      if (this.U("/json/authorizationToken")) {
        account.x(base.x());
        authToken.W(base.x());
      }
      if (this.U("/json/allowed/capabilities")) {
        //String[]
        StringList capabilityList=new StringList();
        B(capabilityList);
        this.jw(capabilityList,",",base.X);
        account.p(base.X.A());
      }
      if (this.U("/json/absoluteMinimumPartSize")) {
        account.c(this.rr());
      }
      if (this.U("/json/recommendedPartSize")) {
        long partSize=this.rr();
        account.I(partSize);
        // The recommended size is adopted only when no fragment size is set yet or the credentials
        // changed. For example, 100,000,000 gives a fragment size of 100,000,000 and a
        // SimpleUploadLimit of 200,000,000; 3,000,000,000 caps the fragment size at 2,147,483,647
        // but sets the limit to 6,000,000,000.
        if (o == -1||credentialsChanged) {
          o=partSize > 2147483647L ? 2147483647 : (int)partSize;
          SimpleUploadLimit=2L*partSize;
          credentialsChanged=false;
        }
      }
    }

    private void ParseKeys() {
      //String[]
      StringList capabilityList=new StringList();
      H("/json/keys");
      //StringBuilder
      TextBuffer2 path=new TextBuffer2();
      //int
      int count=base.n();
      // Array elements are addressed from 1 through count inclusive. Each key is appended to
      // appKeys and fired once.
      for(int index=1; index<=count;index+=1) {
        x("/json/keys",index);
        path.W(base.I());
        //ApplicationKey
        AppKeyRecord key=new AppKeyRecord();
        if (base.v(path.A(),"/bucketId")) {
          key.D(base.x());
        }
        if (base.v(path.A(),"/namePrefix")) {
          key.I(base.x());
        }
        if (base.v(path.A(),"/capabilities")) {
          B(capabilityList);
          this.jw(capabilityList,",",base.X);
          key.J(base.X.A());
        }
        if (base.v(path.A(),"/expirationTimestamp")) {
          key.v(this.rr());
        }
        if (base.v(path.A(),"/applicationKeyId")) {
          key.c(base.x());
        }
        if (base.v(path.A(),"/keyName")) {
          key.p(base.x());
        }
        appKeys.Add((object)key);
        FireAppKeyList(key.I(),key.p(),key.D(),key.J(),key.F(),key.y());
      }
    }

    private void ParseBuckets(bool withInfo,bool keepMetadata) {
      H("/json/buckets");
      //StringBuilder
      TextBuffer2 path=new TextBuffer2();
      //int
      int count=base.n();
      for(int index=1; index<=count;index+=1) {
        x("/json/buckets",index);
        path.W(base.I());
        //Bucket
        BucketRecord bucket=new BucketRecord();
        if (base.v(path.A(),"/bucketId")) {
          bucket.A(base.x());
        }
        if (base.v(path.A(),"/bucketType")) {
          bucket.v(base.x());
        }
        if (base.v(path.A(),"/bucketName")) {
          bucket.y(base.x());
        }
        if (base.v(path.A(),"/revision")) {
          bucket.J(this.rr());
        }
        buckets.Add((object)bucket);
        FireBucketList(bucket.O(),bucket.F(),bucket.T(),bucket.c());
        // bucketInfo is read only for listings that ask for it and only when it has entries. The
        // entries go into metadata only when keepMetadata is set; otherwise they are only fired.
        if (withInfo&&base.v(path.A(),"/bucketInfo")&&base.n() > 0) {
          path.W(base.I());
          ParseMetadata(path.A(),bucket.O(),"",keepMetadata ? metadata : null);
        }
      }
    }

    private void ParseFiles() {
      H("/json/files");
      //StringBuilder
      TextBuffer2 path=new TextBuffer2();
      //int
      int count=base.n();
      for(int index=1; index<=count;index+=1) {
        x("/json/files",index);
        path.W(base.I());
        //File
        FileRecord file=new FileRecord();
        ReadFileRecord(path.A(),file);
        files.Add((object)file);
        FireFileList(file.J(),file.M(),file.y(),file.D(),file.L(),file.T(),file.p(),file.W(),file.O());
        // File metadata is fired but never stored (target is null), and only when listWithMetadata
        // is on and fileInfo has entries.
        if (listWithMetadata&&base.v(path.A(),"/fileInfo")&&base.n() > 0) {
          path.W(base.I());
          ParseMetadata(path.A(),file.y(),file.J(),null);
        }
      }
    }

    /// <summary>
    /// Each field is copied only if present. Fields that may be JSON null (content type, id, MD5,
    /// SHA1, modified time) are also skipped when null.
    /// </summary>
    private void ReadFileRecord(string path,FileRecord file) {
      if (base.v(path,"/bucketId")) {
        file.y(base.x());
      }
      if (base.v(path,"/contentType")&&!rt()) {
        file.B(base.x());
      }
      if (base.v(path,"/uploadTimestamp")) {
        file.O(this.rr());
      }
      if (base.v(path,"/fileId")&&!rt()) {
        file.I(base.x());
      }
      if (base.v(path,"/action")) {
        file.k(base.x());
      }
      if (base.v(path,"/contentMd5")&&!rt()) {
        file.W(base.x());
      }
      if (base.v(path,"/fileInfo/src_last_modified_millis")&&!rt()) {
        file.L(this.rr());
      }
      if (base.v(path,"/fileName")) {
        file.M(base.x());
      }
      // A contentSha1 equal to none is not stored, leaving the record's SHA1 unset.
      if (base.v(path,"/contentSha1")&&!rt()&&((StringHelper)this).O("none",base.x())!= 0) {
        file.E(base.x());
      }
      if (base.v(path,"/contentLength")) {
        file.x(this.rr());
      }
    }

    private void ParseMetadata(string path,string ownerId,string bucketId,ResultList target) {
      // Events fire only for a non-empty owner id. A null target means the entries are only fired,
      // not kept.
      bool fireEvents=((StringHelper)this).W(ownerId) > 0;
      H(path);
      //int
      int count=base.n();
      for(int index=1; index<=count;index+=1) {
        x(path,index);
        if (target != null) {
          //LocalMetadata
          MetadataEntry2 entry=new MetadataEntry2();
          entry.M(p());
          entry.p(base.x());
          target.Add((object)entry);
        }
        if (fireEvents) {
          FireMetadataList(ownerId,bucketId,p(),base.x());
        }
      }
    }

    private void ParseParts(bool fireEvents,ResultList partList) {
      H("/json/parts");
      //StringBuilder
      TextBuffer2 path=new TextBuffer2();
      //int
      int count=base.n();
      for(int index=1; index<=count;index+=1) {
        x("/json/parts",index);
        path.W(base.I());
        //Part
        PartRecord part=new PartRecord();
        if (base.v(path.A(),"/uploadTimestamp")) {
          part.c(this.rr());
        }
        if (base.v(path.A(),"/contentMd5")&&!rt()) {
          part.J(base.x());
        }
        if (base.v(path.A(),"/partNumber")) {
          part.F(rf());
        }
        if (base.v(path.A(),"/contentSha1")) {
          part.D(base.x());
        }
        if (base.v(path.A(),"/contentLength")) {
          part.c(this.rr());
        }
        partList.Add((object)part);
        if (fireEvents) {
          FirePartList(part.g(),part.D(),part.J(),part.v(),part.H());
        }
      }
    }

    private void GetUploadUrl(string id,bool forPart,TextBuffer2 url,TextBuffer2 token) {
      // The url buffer first holds the API operation URL and is then overwritten with the returned
      // upload URL, so on return url and token hold the upload target.
      BuildApiUrl(forPart ? "b2_get_upload_part_url" : "b2_get_upload_url",url);
      this.cD(forPart ? "fileId" : "bucketId",id);
      this.js(url.A(),1,"");
      H("/json/uploadUrl");
      url.W(base.x());
      H("/json/authorizationToken");
      token.W(base.x());
    }

    private string UploadLargeFile(string bucketId,string fileName,long size) {
      //StringBuilder
      TextBuffer2 tempFile=new TextBuffer2();
      bool tempCreated=false;
      try {
        qye=true;
        this.cb();
        // A large file id left over from a failed upload or from SetResumableUploadState makes
        // this call resume instead of starting a new file.
        bool resuming=largeFileId.g() > 0;
        if (!resuming) {
          // A fresh upload starts numbering parts at 1.
          largeFileId.W(StartLargeFile(bucketId,fileName));
          nextPartNumber=1;
        }
        // qxz accumulates the bytes UploadPart has sent, so parts are sent only while fewer than
        // size bytes have gone out.
        if (qxz < size) {
          if ((size > 0||qyc != null)&&this.ce()) {
            this.Dt(tempFile);
            this.A(tempFile.A(),true,payload,qyc);
            tempCreated=true;
            size=this.DF(tempFile.A());
          }
          // A part URL and token are fetched only when one is missing, for example after a
          // restored two-piece state or after an auth error cleared them.
          if (uploadPartUrl.g() == 0||uploadPartAuthToken.g() == 0) {
            this.GetUploadUrl(largeFileId.A(),true,uploadPartUrl,uploadPartAuthToken);
          }
          this.jt(size,payload,tempFile.A());
        }
        // Once the finish call has been made, the upload state is cleared so
        // GetResumableUploadState returns an empty string. If anything throws first, the state is
        // kept for a later resume.
        this.FinishLargeFile(largeFileId.A());
        base.X.W(largeFileId.A());
        qxz=0L;
        nextPartNumber=0;
        uploadPartUrl.E();
        uploadPartAuthToken.E();
        largeFileId.E();
        // The returned file id is the large file id.
        return base.X.A();
      }
      finally {
        qye=false;
        if (tempCreated) this.Dg(tempFile.A());
        ResetRequestState();
      }
    }

    private void UploadContent(string uploadUrl,string uploadAuthToken,bool allowTempFile) {
      this.cp();
      //StringBuilder
      TextBuffer2 tempFile=new TextBuffer2();
      bool tempCreated=false;
      long size=Di(payload);
      // A temporary file is made only for simple uploads (allowTempFile). Its size replaces the
      // payload size and it is deleted in the finally block.
      if (allowTempFile&&(size > 0||qyc != null)&&this.ce()) {
        this.Dt(tempFile);
        this.A(tempFile.A(),true,payload,qyc);
        tempCreated=true;
        size=this.DF(tempFile.A());
      }
      try {
        this.Dj(size);
        // The SHA1 of the content is sent in X-Bz-Content-Sha1 so the upload can be checked
        // against it.
        this.ComputeSha1(tempFile.A(),null,base.X);
        W("X-Bz-Content-Sha1",base.X.A());
        base.CP(uploadAuthToken);
        bool sendBuffer=this.De(tempFile.A());
        if (sendBuffer) {
          this.SendRequestBody(uploadUrl,2,payload.B(),payload.D(),true);
        }
        else {
          this.js(uploadUrl,2,"");
        }
      }
      finally {
        this.cl();
        if (tempCreated) this.Dg(tempFile.A());
      }
    }

    protected internal override void SendPayloadPart(ByteBuffer3 chunk,long offset) {
      //StringBuilder
      TextBuffer2 sha1=new TextBuffer2();
      try {
        // The SHA1 is computed once and reused if the part has to be resent.
        this.ComputeSha1("",chunk,sha1);
        UploadPart(chunk,sha1.A());
      }
      catch(ApiException2 ex) {
        // On code 702 (an auth error on the upload URL, or a busy service) the part is retried
        // once with a freshly fetched part URL and token; a second failure propagates.
        // retryingPart keeps ResetRequestState from calling the base reset during the retry.
        if (ex.F() == 702) {
          retryingPart=true;
          ResetRequestState();
          this.GetUploadUrl(largeFileId.A(),true,uploadPartUrl,uploadPartAuthToken);
          UploadPart(chunk,sha1.A());
        }
        else throw;
      }
      finally {
        retryingPart=false;
        ResetRequestState();
      }
    }

    private void UploadPart(ByteBuffer3 chunk,string sha1) {
      authMode=3;
      base.CP(uploadPartAuthToken.A());
      this.z("X-Bz-Part-Number",nextPartNumber);
      W("X-Bz-Content-Sha1",sha1);
      this.SendRequestBody(uploadPartUrl.A(),2,chunk.B(),chunk.D(),true);
      // The byte count and part number advance only after a successful send, so a retried part is
      // resent under the same number.
      qxz+=chunk.D();
      nextPartNumber+=1;
    }

    private void BuildRequestUrl(string url,TextBuffer2 result) {
      result.W(url);
      result.n();
      //Pair
      //int
      int queryStart;
      // extraHeaders pairs are handed to cD before any query string already in the URL is parsed.
      for(int index=0; index<this.extraHeaders.Count;index+=1) {
        HeaderPair header=(HeaderPair)this.extraHeaders[index];
        this.cD(header.B(),header.n());
      }
      queryStart=result.th('?');
      if (queryStart > -1) {
        //String[]
        StringList pairs=new StringList();
        this.jV(result.tA(queryStart+1),"&",pairs);
        // The URL is cut at the first question mark and its query string is rebuilt from qyd
        // below.
        result.W(0,queryStart);
        //StringBuilder
        TextBuffer2 name=new TextBuffer2();
        //StringBuilder
        TextBuffer2 value=new TextBuffer2();
        //int
        int pairIndex=0;
        while(!(pairIndex >= pairs.r())) {
          name.W(pairs.F(pairIndex));
          //int
          int separator=name.th('=');
          // A pair with no equals sign, or ending in one, gets an empty value. For example, a=
          // becomes name a with an empty value, and b becomes name b.
          if (separator < 0||!(separator < name.g()-1)) {
            value.E();
            if (separator > 0) name.W(0,separator);
            this.cD(name.A(),value.A());
          }
          else {
            // A pair with text after the equals sign is split at it, so a=1 gives name a, value 1.
            // A pair starting with the sign, such as =x, is dropped.
            if (separator > 0) {
              value.W(name.tA(separator+1));
              name.W(0,separator);
              this.cD(name.A(),value.A());
            }
          }
          pairIndex+=1;
        }
      }
      //Pair
      //int
      int paramIndex=0;
      while(!(paramIndex >= qyd.Count)) {
        HeaderPair param=(HeaderPair)qyd[paramIndex];
        // The first parameter is prefixed with a question mark and each later one with an
        // ampersand.
        result.n(paramIndex > 0 ? '&' : '?');
        result.tx(param.B());
        result.n('=');
        result.tx(param.n());
        paramIndex+=1;
      }
    }

    protected internal void ReadResponseHeaders() {
      //StringBuilder
      TextBuffer2 line=new TextBuffer2();
      LineReader reader=new LineReader();
      //Pair
      ResponseHeader header=null;
      reader.F(responseHeadersText.A(),"\r\n");
      reader.c(true);
      // A line with a colon starts a new header split at that colon. A line without one is a
      // continuation, joined to the previous header's value with a single space. Lines before any
      // header are ignored.
      while(reader.T()) {
        line.W(reader.k());
        //int
        int colon=line.th(':');
        if (!(colon < 0)) {
          header=new ResponseHeader();
          header.c(line.A(),colon);
          line.tM(colon+1);
          line.v();
          header.I(line.A());
          l.Add((object)header);
        }
        else if (header != null) {
          line.v();
          header.v(" ");
          header.v(line.A());
        }
      }
    }

    private void WriteRequestHeaders() {
      //StringBuilder
      TextBuffer2 text=new TextBuffer2();
      //Pair
      HeaderPair header=null;
      //int
      int index=0;
      // Each header is written as name, colon and space, value, then CRLF, in list order.
      while(!(index >= l.Count)) {
        header=(HeaderPair)l[index];
        text.U(header.B());
        text.U(": ");
        text.U(header.n());
        text.U("\r\n");
        index+=1;
      }
      base.yE(text.A());
    }

    protected internal override void SendRequestBody(string url,int method,byte[] data,int length,bool finish) {
      // A negative length means the whole array is sent.
      if (length < 0) length=data.Length;
      //StringBuilder
      TextBuffer2 requestUrl=new TextBuffer2();
      try {
        // Only authMode 0 installs the main auth token here. The other modes install their own
        // token before calling.
        if (authMode == 0) {
          CP(authToken.A());
        }
        BuildRequestUrl(url,requestUrl);
        ReadResponseHeaders();
        WriteRequestHeaders();
        CZ(requestUrl.A());
        E(data,0,length);
        M(method,finish);
      }
      finally {
        // Outside a multi-request operation cb() runs after every request; the request state is
        // always reset.
        if (!qye) cb();
        ct();
        ResetRequestState();
      }
    }

    protected internal override void ResetRequestState() {
      authMode=0;
      // During a part retry only the two header lists are cleared, and the base reset is skipped.
      if (retryingPart) {
        l.Clear();
        extraHeaders.Clear();
      }
      else base.ResetRequestState();
      // The credentials, token, content type and header text held by the base are blanked after
      // every reset, whichever branch ran.
      base.yk("");
      base.yQ("");
      base.CP("");
      base.yj("");
      base.yE("");
      base.CX("");
    }

    protected internal override void ThrowErrorResponse(TextBuffer2 response) {
      //StringBuilder
      TextBuffer2 message=new TextBuffer2();
      k();
      try {
        j.D(response.A());
        j.TT();
        j.r("/json/code");
        // The message takes the form Server Error [code], followed by a colon and the server
        // message when one exists and is not null.
        message.y("Server Error [%s]",new object[]{base.x()});
        if (U("/json/message")&&!rt()) {
          message.q(": %s",new object[]{base.x()});
        }
      }
      catch(System.Exception) {
        // When the body cannot be parsed, this fixed text matches none of the checks below, so the
        // error ends as 600.
        message.W("Unable to parse the response error from the received data.");
      }
      // Token errors are 700 by default. Mode 0 also clears authToken so the next call
      // reauthorizes; mode 1 maps to 701. Mode 2 maps to 702, and mode 3 also clears the part URL
      // and token and maps to 702, which SendPayloadPart retries.
      if (message.ty("bad_auth_token")||message.ty("expired_auth_token")) {
        int code=700;
        switch (authMode) {
          case 0:
            authToken.E();
            break;
          case 1:
            code=701;
            break;
          case 2:
            code=702;
            break;
          case 3:
            uploadPartAuthToken.E();
            uploadPartUrl.E();
            code=702;
            break;
        }
        throw new ApiException2(code,message.A());
      }
      // Both words must appear for a busy service to map to 702.
      if (message.ty("service_unavailable")&&message.ty("busy")) {
        throw new ApiException2(702,message.A());
      }
      // Permission and unsupported-operation errors map to 603; any other message maps to 600.
      if (message.ty("unauthorized")||message.ty("unsupported")) {
        throw new ApiException2(603,message.A());
      }
      throw new ApiException2(600,message.A());
    }

    /// <summary>
    /// Each Fire* method forwards to the owner's handler only when the owner implements
    /// IClientEvents.
    /// </summary>
    public void FireAppKeyList(string keyId,string keyName,string bucketId,string capabilities,string expirationTimestamp,long expirationTimestampMillis) {
      if (events != null) {
        events.FireAppKeyList(keyId,keyName,bucketId,capabilities,expirationTimestamp,expirationTimestampMillis);
      }
    }

    public void FireBucketList(string bucketId,string bucketInfo,string bucketName,long revision) {
      if (events != null) {
        events.FireBucketList(bucketId,bucketInfo,bucketName,revision);
      }
    }

    public void FireFileList(string bucketId,string contentType,string fileId,long contentLength,string contentMd5,long modifiedTime,long uploadTimestamp,string action,string fileName) {
      if (events != null) {
        events.FireFileList(bucketId,contentType,fileId,contentLength,contentMd5,modifiedTime,uploadTimestamp,action,fileName);
      }
    }

    public override void FireFragmentComplete(int fragment,int count,bool[] uploaded) {
      if (events != null) {
        events.FireFragmentComplete(fragment,count,uploaded);
      }
    }

    public void FireMetadataList(string key,string localFile,string filename,string value) {
      if (events != null) {
        events.FireMetadataList(key,localFile,filename,value);
      }
    }

    public void FirePartList(int partNumber,string contentMd5,long contentLength,long uploadTimestamp,string action) {
      if (events != null) {
        events.FirePartList(partNumber,contentMd5,contentLength,uploadTimestamp,action);
      }
    }
  }

}
