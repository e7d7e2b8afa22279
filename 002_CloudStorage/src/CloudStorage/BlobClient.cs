/*
 * Keeps request settings and response state for a blob storage client and converts between them
 * and the text forms used on the wire. Setters check or normalise their input: result and upload
 * limits are range-checked, and the endpoint suffix and container name are cleaned before being
 * stored. ResetState2 puts the shared fields back to their defaults and runs at the end of
 * construction. BuildUrl joins scheme, account, endpoint suffix, container and blob into a request
 * address. ParseBlockList and AddBlockToList fill the block list, the Parse and Write helpers map
 * header strings to small integer codes and back, and ReadBlobProperties copies header values into
 * a ReportState.
 */
namespace CloudStorage {

  internal partial class BlobClient : StorageClientBase, IComponentHost, IEventSource, IStorageClient {
    private long resumeOffset;
    private bool enableRetries;
    private bool encodeBlockIds;
    private bool isSnapshotRequest;
    private bool includeSnapshots;
    private bool includeDeleted;
    private bool includeMetadata;
    private int partNumber;
    private bool isRecursive;
    private int maxResults;
    private bool isSealed;
    private bool isAppendOnly;
    private bool isIncremental;
    private bool isRangeRequest;
    private long simpleUploadLimit;
    private bool autoRetry;
    private bool useHttps;
    private bool isClosed;
    private SignatureBuilder pathEncoder;
    private OAuthClient extraResolver;
    private NameValueList requestHeaders = new NameValueList();
    private NameValueList blobItems = new NameValueList();
    private NameValueList blockList = new NameValueList();
    private NameValueList metadata = new NameValueList();
    private NameValueList tags = new NameValueList();
    private NameValueList pageRanges = new NameValueList();
    private NameValueList headers = new NameValueList();
    private TextBuffer accountKey = new TextBuffer();
    private TextBuffer accountName = new TextBuffer();
    private TextBuffer apiVersion = new TextBuffer();
    private ByteBuffer2 body = new ByteBuffer2();
    private TextBuffer blobName = new TextBuffer();
    private TextBuffer containerName = new TextBuffer();
    /// <summary>
    /// Separator that ParseBlockList splits block list strings on; ResetState2 sets it to ",".
    /// </summary>
    private TextBuffer listSeparator = new TextBuffer();
    private TextBuffer containerName2 = new TextBuffer();
    private TextBuffer marker = new TextBuffer();
    private TextBuffer copyIdHolder = new TextBuffer();
    private TextBuffer copyProgressHolder = new TextBuffer();
    private TextBuffer accessTier = new TextBuffer();
    private TextBuffer leaseId = new TextBuffer();
    private TextBuffer copyStatusHolder = new TextBuffer();
    private TextBuffer copyStatusDescriptionHolder = new TextBuffer();
    private TextBuffer endpointSuffix = new TextBuffer();
    private TextBuffer contentType = new TextBuffer();
    private TextBuffer contentEncoding = new TextBuffer();
    private TextBuffer snapshotId = new TextBuffer();
    /// <summary>
    /// Target format for Last-Modified values in ReadBlobProperties; while empty, the header text
    /// is kept unchanged.
    /// </summary>
    private TextBuffer dateFormat = new TextBuffer();
    private TextBuffer requestId = new TextBuffer();
    private JsonWriter segments = new JsonWriter();
    private TextBuffer contentLanguage = new TextBuffer();
    private TextBuffer sourceUrl = new TextBuffer();
    private TextBuffer encryptionKey = new TextBuffer();
    private TextBuffer continuationToken = new TextBuffer();
    private TextBuffer responseHeaderText = new TextBuffer();
    /// <summary>
    /// Set only when the host passed to the constructor implements IComponentHost; otherwise it
    /// stays null.
    /// </summary>
    private IComponentHost eventListener = null;
    private TextBuffer stringBuffer = new TextBuffer();

    /// <summary>
    /// ResetState2 runs last, after pathEncoder and extraResolver exist, because its final step can
    /// call into extraResolver.
    /// </summary>
    public BlobClient(object host, object context) : base(host, context) {
      if (host is IComponentHost)
        eventListener = (IComponentHost)host;
      pathEncoder = new SignatureBuilder(context);
      extraResolver = new OAuthClient(null, context, this);
      extraResolver.B("", "", "");
      this.ResetState2();
    }

    private void ResetState2() {
      // Negative sentinels: resumeOffset, partNumber and maxResults start at -1, which
      // SetMaxResults also accepts as a valid value.
      resumeOffset = -1L;
      enableRetries = true;
      encodeBlockIds = true;
      iet = 104857600;
      isSnapshotRequest = false;
      includeSnapshots = false;
      includeDeleted = false;
      includeMetadata = false;
      partNumber = -1;
      isRecursive = false;
      maxResults = -1;
      segments.O();
      ifk = true;
      isSealed = false;
      isAppendOnly = false;
      isIncremental = false;
      isRangeRequest = false;
      // Default simple upload limit of 256 MiB (268435456 bytes), inside the range that
      // SetSimpleUploadLimit enforces.
      simpleUploadLimit = 268435456L;
      autoRetry = false;
      useHttps = true;
      isClosed = false;
      accountKey.T();
      requestHeaders.Clear();
      accountName.T();
      apiVersion.E("2023-11-03");
      blobItems.Clear();
      body.g();
      blobName.T();
      containerName.T();
      blockList.Clear();
      listSeparator.E(",");
      containerName2.T();
      metadata.Clear();
      marker.T();
      copyIdHolder.T();
      copyProgressHolder.T();
      accessTier.T();
      leaseId.T();
      copyStatusHolder.T();
      copyStatusDescriptionHolder.T();
      dateFormat.T();
      endpointSuffix.E(".core.windows.net");
      contentType.T();
      contentEncoding.T();
      snapshotId.T();
      tags.Clear();
      stringBuffer.T();
      requestId.T();
      contentLanguage.T();
      pageRanges.Clear();
      headers.Clear();
      sourceUrl.T();
      encryptionKey.T();
      continuationToken.T();
      responseHeaderText.T();
      if (ifa)
        extraResolver.B("", "", "");
    }

    public string GetAccountName() {
      return accountName.x();
    }

    public void SetAccountName(string value) {
      accountName.E(value);
    }

    /// <summary>
    /// Returns the live list held by the client, so callers' changes to it persist until
    /// ResetState2 clears it; the other list getters behave the same way.
    /// </summary>
    public NameValueList GetRequestHeaders() {
      return requestHeaders;
    }

    public string GetAccountKey() {
      return accountKey.x();
    }

    public void SetAccountKey(string value) {
      accountKey.E(value);
    }

    public string GetApiVersion() {
      return apiVersion.x();
    }

    public void SetApiVersion(string value) {
      apiVersion.E(value);
    }

    public string GetContinuationToken() {
      return continuationToken.x();
    }

    public void SetContinuationToken(string value) {
      continuationToken.E(value);
    }

    public NameValueList GetBlobItems() {
      return blobItems;
    }

    public byte[] GetBody() {
      return body.v();
    }

    public void SetBody(byte[] value) {
      body.S(value);
    }

    public string GetBlobName() {
      return blobName.x();
    }

    public void SetBlobName(string value) {
      blobName.E(value);
    }

    public string GetContainerName() {
      return containerName2.x();
    }

    /// <summary>
    /// The value goes through p("/", "") and J() before it is stored, so the getter can return
    /// something different from what was passed in.
    /// </summary>
    public void SetContainerName(string value) {
      containerName2.E(value);
      containerName2.p("/", "");
      containerName2.J();
    }

    public NameValueList GetBlockList() {
      return blockList;
    }

    public string GetPrefix() {
      return containerName.x();
    }

    public void SetPrefix(string value) {
      containerName.E(value);
    }

    public NameValueList GetMetadata() {
      return metadata;
    }

    public string GetMarker() {
      return marker.x();
    }

    public void SetMarker(string value) {
      marker.E(value);
    }

    public string GetEndpointSuffix() {
      return endpointSuffix.x();
    }

    /// <summary>
    /// An empty result falls back to ".core.windows.net"; otherwise one final character is dropped
    /// when mx("/") holds. BuildUrl writes '/' straight after the suffix.
    /// </summary>
    public void SetEndpointSuffix(string value) {
      endpointSuffix.E(value);
      endpointSuffix.c();
      if (endpointSuffix.F() == 0) {
        endpointSuffix.E(".core.windows.net");
      }
      else if (endpointSuffix.mx("/")) {
        endpointSuffix.U(0, endpointSuffix.F() - 1);
      }
    }

    public string GetSnapshotId() {
      return snapshotId.x();
    }

    public void SetSnapshotId(string value) {
      snapshotId.E(value);
    }

    private int GetMaxResultsValue() {
      return maxResults;
    }

    private void SetMaxResults(int value) {
      // Accepts -1 or 1 through 5000. For example, 0 and -5 fail the first test, 5001 fails the
      // upper bound, and 5000 is stored.
      if (!(value == -1 || value >= 1) || value > 5000)
        throw new ApiException(202, "Valid values for MaxResults are -1 or 1-5000 (inclusive).");
      maxResults = value;
    }

    public NameValueList GetTags() {
      return tags;
    }

    public string GetVersionId() {
      return responseHeaderText.x();
    }

    public void SetVersionId(string value) {
      responseHeaderText.E(value);
    }

    public NameValueList GetQueryParameters() {
      return pageRanges;
    }

    public string GetRequestId() {
      return requestId.x();
    }

    public void SetRequestId(string value) {
      requestId.E(value);
    }

    public NameValueList GetPageRanges() {
      return headers;
    }

    public string GetLeaseId() {
      return iew.x();
    }

    public void SetLeaseId(string value) {
      iew.E(value);
    }

    public string GetSourceUrl() {
      return this.sourceUrl.x();
    }

    public long GetSimpleUploadLimit() {
      return simpleUploadLimit;
    }

    public void SetSimpleUploadLimit(long value) {
      // Range is -1 through 5368709120 (5 GiB) inclusive; -2 or 5368709121 throws error 202.
      if (value < -1L || value > 5368709120L)
        throw new ApiException(202, "Invalid SimpleUploadLimit value.");
      simpleUploadLimit = value;
    }

    public string GetEncryptionKey() {
      return encryptionKey.x();
    }

    public void SetEncryptionKey(string value) {
      encryptionKey.E(value);
    }

    public bool IsAutoRetry() {
      return autoRetry;
    }

    public void SetAutoRetry(bool value) {
      autoRetry = value;
    }

    public bool GetUseHttps() {
      return useHttps;
    }

    public void SetUseHttps(bool value) {
      useHttps = value;
    }

    public OAuthData GetLastResponse() {
      return extraResolver.E();
    }

    /// <summary>
    /// Entries are appended in call order and duplicates are kept. The type codes are 0, 1 and 2,
    /// which WriteBlockListType renders as Committed, Uncommitted and Latest.
    /// </summary>
    public void AddBlockToList(string id, int blockListType) {
      oP(id, "Id must be specified when calling this method.");
      if (blockListType < 0 || blockListType > 2)
        throw new ApiException(202, "BlockListType must be 0, 1, or 2.");
      RetryState entry = new RetryState();
      entry.SetValue(id);
      entry.SetLimit(blockListType);
      blockList.Add(entry);
    }

    private void AppendMetadataHeaders(NameValueList items) {
      MetadataEntry entry;
      TextBuffer name = new TextBuffer();
      for (int index = 0; index < items.Count; index++) {
        entry = (MetadataEntry)items[index];
        name.E(entry.c());
        // The prefix is added only when mO does not find it already, so "color" and
        // "x-ms-meta-color" both produce the header name "x-ms-meta-color".
        if (!name.mO("x-ms-meta-")) {
          name.E("x-ms-meta-");
          name.x(entry.c());
        }
        this.oo(name.x(), entry.J());
      }
    }

    internal void BuildUrl(string container, string blob, TextBuffer url) {
      if (accountName.F() == 0)
        throw new ApiException(603, "Account must be set.");
      url.E(useHttps ? "https://" : "http://");
      url.x(accountName.x());
      url.x(".blob");
      url.x(endpointSuffix.x());
      url.L('/');
      // The blob segment is written only inside the container branch, so a blob given without a
      // container adds nothing. AppendQueryString always runs last, after the path.
      if (W(container) > 0) {
        url.x(container);
        if (W(blob) > 0) {
          url.L('/');
          SignatureBuilder.F(blob, url);
        }
      }
      this.AppendQueryString(url);
    }

    private void ParseBlobList(string value, NameValueList names) {
      // Input for which W reports 0 returns early and leaves names as it was. Otherwise names is
      // cleared only after the split produced parts.
      if (W(value) == 0)
        return;
      JsonWriter parts = new JsonWriter();
      A(value, ",", parts, false, false, true);
      if (parts.x() == 0)
        throw new ApiException(202, "Malformed blob list string.");
      names.Clear();
      for (int index = 0; index < parts.x(); index++) {
        TextBuffer name = new TextBuffer();
        name.E(parts.eh(index));
        if (!(name.F() > 0))
          throw new ApiException(202, "Blob name can not be empty.");
        names.Add(name);
      }
    }

    private void ParseBlockList(string value) {
      if (W(value) == 0)
        return;
      JsonWriter parts = new JsonWriter();
      A(value, listSeparator.x(), parts, false, false, true);
      if (parts.x() == 0)
        throw new ApiException(202, "Malformed block list string.");
      // Clearing waits until the split has succeeded, so a string that yields no parts keeps the
      // previous list. An item failing later leaves the list partly rebuilt.
      blockList.Clear();
      for (int index = 0; index < parts.x(); index++) {
        string item = parts.eh(index);
        int blockListType;
        // Each item must start with "C:", "U:" or "L:", giving codes 0, 1 and 2. For example,
        // "C:a1,U:b2" with separator "," adds a1 as committed and b2 as uncommitted. A bare "C:"
        // passes this check but then fails the length test below.
        if (B("C:", item, 2) == 0)
          blockListType = 0;
        else if (B("U:", item, 2) == 0)
          blockListType = 1;
        else if (B("L:", item, 2) == 0)
          blockListType = 2;
        else
          throw new ApiException(202, "Malformed block list string; each item must begin with \"C:\", \"U:\", or \"L:\".");
        if (!(W(item) > 2))
          throw new ApiException(202, "Malformed block string; each item must include a block Id.");
        AddBlockToList(ByteSegmentFactory.cN(item, 2), blockListType);
      }
    }

    private ReportState FindBlobItem(string name) {
      for (int index = 0; index < blobItems.Count; index++) {
        ReportState item = (ReportState)blobItems[index];
        // Only items whose Uri is empty are matched, and the first one whose Code matches name
        // wins. Null means no match.
        if (W(item.GetUri()) == 0 && s(name, item.GetCode()) == 0)
          return item;
      }
      return null;
    }

    private string EncodeMetadataValue(string value, string format, TextBuffer targetFormat) {
      // The value is returned unchanged when no target format is set or the value is empty.
      // Otherwise ValueTransformer reformats it from the given pattern into targetFormat.
      if (targetFormat.F() == 0 || value.Length == 0)
        return value;
      else {
        ValueTransformer transformer = new ValueTransformer(value, format);
        return transformer.r(targetFormat.x());
      }
    }

    /// <summary>
    /// Only "AppendBlob" (2) and "PageBlob" (1) are recognised. Any other text, including
    /// "BlockBlob" or an empty header, gives 0, which WriteBlobType writes back as "BlockBlob".
    /// </summary>
    private int ParseBlobType(string value) {
      if (s(value, "AppendBlob") == 0) {
        return 2;
      }
      else if (s(value, "PageBlob") == 0) {
        return 1;
      }
      else
        return 0;
    }

    private void WriteBlobType(int blobType, TextBuffer output) {
      switch (blobType) {
        case 2:
          output.E("AppendBlob");
          break;
        case 1:
          output.E("PageBlob");
          break;
        default:
          output.E("BlockBlob");
          break;
      }
    }

    /// <summary>
    /// forQuery selects lowercase query values over capitalised element names. Code 2 becomes "all"
    /// in a query but "Latest" otherwise, and codes outside 1–2 fall to the committed form.
    /// </summary>
    private void WriteBlockListType(int blockListType, bool forQuery, TextBuffer output) {
      switch (blockListType) {
        case 2:
          output.E(forQuery ? "all" : "Latest");
          break;
        case 1:
          output.E(forQuery ? "uncommitted" : "Uncommitted");
          break;
        default:
          output.E(forQuery ? "committed" : "Committed");
          break;
      }
    }

    /// <summary>
    /// Codes 1 to 4 map to renew, change, release and break. Code 0, and any code outside that
    /// range, becomes "acquire".
    /// </summary>
    private void WriteLeaseAction(int action, TextBuffer output) {
      switch (action) {
        case 4:
          output.E("break");
          break;
        case 3:
          output.E("release");
          break;
        case 2:
          output.E("change");
          break;
        case 1:
          output.E("renew");
          break;
        default:
          output.E("acquire");
          break;
      }
    }

    /// <summary>
    /// Each test is a whole-string comparison through s, so "breaking" is not caught by the
    /// "broken" branch. Text that is not recognised, including "available", maps to 0.
    /// </summary>
    private int ParseLeaseState(string value) {
      if (s(value, "broken") == 0)
        return 4;
      else if (s(value, "breaking") == 0)
        return 3;
      else if (s(value, "expired") == 0)
        return 2;
      else if (s(value, "leased") == 0)
        return 1;
      else
        return 0;
    }

    /// <summary>
    /// Text other than "container" or "blob" gives scope 0.
    /// </summary>
    private int ParseLeaseScope(string value) {
      if (s(value, "container") == 0)
        return 2;
      else if (s(value, "blob") == 0)
        return 1;
      else
        return 0;
    }

    /// <summary>
    /// Codes 1 to 3 give "increment", "update" and "max". Code 0 and unknown codes call T() on
    /// output instead of writing a word.
    /// </summary>
    private void WritePageWriteMode(int mode, TextBuffer output) {
      switch (mode) {
        case 3:
          output.E("max");
          break;
        case 2:
          output.E("update");
          break;
        case 1:
          output.E("increment");
          break;
        default:
          output.T();
          break;
      }
    }

    private void ReadBlobProperties(string name, string uri, ReportState item) {
      // Reset runs first so that properties missing from this response do not keep values from an
      // earlier one.
      item.Reset();
      item.SetTitle(FZ("x-ms-access-tier"));
      item.SetDescription(FZ("x-ms-access-tier-change-time"));
      // Each flag is true only when c finds the header equal to the literal: "true" for Active,
      // "locked" for Deleted, "infinite" for Hidden.
      item.SetActive(c("true", FZ("x-ms-access-tier-inferred")) == 0);
      item.SetCategory(FZ("x-ms-archive-status"));
      item.SetLabel(FZ("Cache-Control"));
      // Notes comes from the container name stored by SetContainerName, not from a response
      // header.
      item.SetNotes(containerName2.x());
      item.SetSource(FZ("Content-Disposition"));
      item.SetTarget(FZ("Content-Encoding"));
      item.SetOwner(FZ("Content-Language"));
      item.SetTimestamp(ByteSegmentFactory.FT(FZ("Content-Length")));
      item.SetLocation(FZ("Content-MD5"));
      item.SetReference(FZ("Content-Type"));
      item.SetSummary(FZ("x-ms-creation-time"));
      item.SetTag(FZ("ETag"));
      item.SetDeleted(c("locked", FZ("x-ms-lease-status")) == 0);
      item.SetHidden(c("infinite", FZ("x-ms-lease-duration")) == 0);
      item.SetPriority(this.ParseLeaseState(FZ("x-ms-lease-state")));
      // Last-Modified is read with an RFC 1123 pattern and reformatted only when dateFormat is
      // non-empty; see EncodeMetadataValue.
      item.SetPath(EncodeMetadataValue(FZ("Last-Modified"), "ddd, dd MMM yyyy HH':'mm':'ss 'GMT'", this.dateFormat));
      item.SetCode(name);
      item.SetUri(uri);
      item.SetLevel(this.ParseBlobType(FZ("x-ms-blob-type")));
      // The sequence number is read only for level 1 (PageBlob). Other blob types keep whatever
      // Reset left in Duration.
      if (item.GetLevel() == 1) {
        item.SetDuration(ByteSegmentFactory.FT(FZ("x-ms-blob-sequence-number")));
      }
    }
  }
}
