using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace CloudStorage {
  /// <summary>
  /// BlobClient's fields, signing and events: the fields its other files use under their short names (most are
  /// the fields BlobClient.cs declares: the files use both names for one value), the request signing,
  /// the SAS query, the events it hands to its host, and the lookups its upload and copy code use.
  /// </summary>
  internal partial class BlobClient {
    // The same values under the names the request files use.
    internal TextBuffer cvj => containerName2;
    internal TextBuffer container => containerName2;
    internal TextBuffer cvx => snapshotId;
    internal TextBuffer cvl => accessTier;
    internal TextBuffer copySource => accessTier;
    internal TextBuffer iew => leaseId;
    internal TextBuffer rangeValue => leaseId;
    internal NameValueList cvb => metadata;
    internal bool metadataSet => metadata.Count > 0;
    internal ByteBuffer2 cvf => body;
    internal ByteBuffer2 contentLength => body;
    internal long cwh => simpleUploadLimit;
    internal TextBuffer cvn => copyStatusHolder;
    internal TextBuffer d => copyIdHolder;
    internal OAuthClient cwq => extraResolver;
    internal NameValueList blobList => blobItems;
    internal NameValueList cuz => accessPolicies;
    internal object bcm => context;

    // Fields of their own.
    /// <summary>The If-Match value of conditional requests.</summary>
    internal TextBuffer cvr = new TextBuffer();
    internal TextBuffer ifMatch => cvr;
    /// <summary>The snapshot a request addresses.</summary>
    internal TextBuffer cwi = new TextBuffer();
    internal TextBuffer snapshot => cwi;
    /// <summary>The ETag of the last blob written.</summary>
    internal TextBuffer cvq = new TextBuffer();
    internal TextBuffer eTag => cvq;
    internal NameValueList accessPolicies = new NameValueList();
    internal NameValueList u = new NameValueList();
    internal Base64Text blockIdDecoder = new Base64Text();
    /// <summary>Send the metadata with create container (cwd), copy (cwe) and snapshot (cwg).</summary>
    internal bool cwd = true, cwe = true, cwg = true;
    /// <summary>The source path of a copy is being built.</summary>
    internal bool cwm;
    /// <summary>Deletes are permanent (deletetype=permanent).</summary>
    internal bool cwn;
    /// <summary>An existing blob may be overwritten (the Overwrite setting; else If-None-Match: *).</summary>
    internal bool ieu => ((ComponentSettings)this).T();
    /// <summary>Reset also resets the OAuth settings.</summary>
    internal bool ifa;
    internal bool ifk;

    /// <summary>Base64 text: Decode replaces it with the text it encodes (block ids in a block list reply).</summary>
    internal sealed class Base64Text : TextBuffer {
      public void Decode() {
        try { E(ByteSegmentFactory.Fn(Convert.FromBase64String(x()))); }
        catch (FormatException) { }
      }
    }

    /// <summary>
    /// The SAS (SharedAccessSignature setting) goes last in every URL; without one the URL is left
    /// as it is and requests are signed with the account key (N).
    /// </summary>
    private void AppendQueryString(TextBuffer url) {
      if (continuationToken.F() == 0) return;
      string sas = continuationToken.x().TrimStart('?');
      url.L(url.x().IndexOf('?') < 0 ? '?' : '&');
      url.x(sas);
    }

    /// <summary>
    /// Signs a request of its own or a batch subrequest (subrequest: true): the shared-key
    /// Authorization (adding x-ms-date when headers have none) when an access key is set and no SAS
    /// is used; otherwise authorization is left empty.
    /// </summary>
    private void N(int method, string url, NameValueList queryParams, NameValueList headers, bool subrequest, TextBuffer authorization) {
      authorization.T();
      if (accountKey.F() == 0 || continuationToken.F() > 0)
        return;
      pathEncoder.SetCredentials(accountName.x(), accountKey.x());
      pathEncoder.Sign(GetVerbName(method), url, queryParams, headers, authorization);
    }

    /// <summary>The URL of a blob (BuildUrl), under the name the request files use.</summary>
    internal void v(string container, string blob, TextBuffer url) => BuildUrl(container, blob, url);

    // ---- the steps of WriteChunkAsync ----

    /// <summary>Adds the caller's query parameters (skipExisting: not those the request already has).</summary>
    private void ApplyHeaders(bool skipExisting) {
      foreach (NameValuePair param in pageRanges) {
        bool present = false;
        foreach (NameValuePair existing in queryParameters)
          present |= s(existing.GetName(), param.GetName()) == 0;
        if (!(skipExisting && present))
          oQ(param.GetName(), param.GetValue());
      }
    }

    /// <summary>
    /// The request URL: a query already in url (the SAS) joins the query parameters, and all of them
    /// are written back encoded.
    /// </summary>
    private void ParseUriQuery(string url, TextBuffer result) {
      string address = url ?? "";
      int question = address.IndexOf('?');
      if (question >= 0) {
        foreach (string part in address.Substring(question + 1).Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)) {
          int equals = part.IndexOf('=');
          oQ(Uri.UnescapeDataString(equals < 0 ? part : part.Substring(0, equals)), equals < 0 ? "" : Uri.UnescapeDataString(part.Substring(equals + 1)));
        }
        address = address.Substring(0, question);
      }
      result.E(address);
      for (int index = 0; index < queryParameters.Count; index++) {
        NameValuePair param = (NameValuePair)queryParameters[index];
        result.L(index > 0 ? '&' : '?');
        result.x(Uri.EscapeDataString(param.GetName()));
        result.L('=');
        result.x(Uri.EscapeDataString(param.GetValue()));
      }
    }

    /// <summary>x-ms-version, then the caller's header lines (OtherHeaders), join the request's headers.</summary>
    private void ParseResponseHeaders() {
      oo("x-ms-version", apiVersion.x());
      foreach (string line in otherHeaders.x().Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries)) {
        int colon = line.IndexOf(':');
        if (colon > 0)
          oo(line.Substring(0, colon).Trim(), line.Substring(colon + 1).Trim());
      }
    }

    /// <summary>
    /// Authorizes the request for method and url once its query and headers are final: signed with
    /// the access key, else nothing with a SAS, else the OAuth token held.
    /// </summary>
    private void SendRequest(int method, string url) {
      TextBuffer authorization = new TextBuffer();
      N(method, url, queryParameters, base.requestHeaders, false, authorization);
      if (authorization.F() == 0 && continuationToken.F() == 0)
        authorization.E(extraResolver.r());
      if (authorization.F() > 0)
        SetAuthorization(authorization.x());
    }

    /// <summary>The request's headers as the header lines sent.</summary>
    private void WriteResponseHeaders() {
      System.Text.StringBuilder text = new System.Text.StringBuilder();
      foreach (NameValuePair header in base.requestHeaders)
        text.Append(header.GetName()).Append(": ").Append(header.GetValue()).Append("\r\n");
      SetOtherHeaders(text.ToString());
    }

    private void SetRawContent(string url) => SetResourcePath(url);

    /// <summary>After a request nothing of it (query, headers, Authorization) goes with the next.</summary>
    protected internal override void ResetRequest() {
      base.ResetRequest();
      SetAuthorization("");
      SetOtherHeaders("");
    }

    /// <summary>Reads the copy id and state a copy request answered.</summary>
    private void Bn() {
      copyIdHolder.E(FZ("x-ms-copy-id"));
      copyStatusHolder.E(FZ("x-ms-copy-status"));
      copyProgressHolder.E(FZ("x-ms-copy-progress"));
      copyStatusDescriptionHolder.E(FZ("x-ms-copy-status-description"));
    }

    /// <summary>A version id for the request (versionid query parameter).</summary>
    private void ApplyVersion(string versionId) => oD("versionid", versionId);

    /// <summary>The properties of a blob (HEAD), read into item.</summary>
    private async Task GetBlobInfo(string blobName, string snapshot, ReportState item) {
      TextBuffer url = new TextBuffer();
      BuildUrl(cvj.x(), blobName, url);
      oD("snapshot", snapshot);
      await M(url.x(), 3, "");
      ReadBlobProperties(blobName, snapshot, item);
    }

    /// <summary>The x-ms-meta- headers of the last response, as metadata entries.</summary>
    private void GetMetadata(NameValueList items) {
      items.Clear();
      foreach (HeaderEntry header in GetResponseHeaderList())
        if (header.J().StartsWith("x-ms-meta-", StringComparison.OrdinalIgnoreCase))
          items.Add(new MetadataEntry(header.J().Substring(10), header.U()));
    }

    /// <summary>The next block id of an upload: its offset, so ids sort and are all one length.</summary>
    private void mK(TextBuffer blockId) => blockId.E(((ComponentSettings)this).m.ToString("D20", CultureInfo.InvariantCulture));

    /// <summary>Lists the blobs of the container whose names start with prefix into blobList, without events.</summary>
    private async Task ListBlobs(string prefix) {
      BB();
      TextBuffer url = new TextBuffer();
      BuildUrl(cvj.x(), "", url);
      oQ("restype", "container");
      oQ("comp", "list");
      oD("prefix", prefix);
      await M(url.x(), 1, "");
      blobItems.Clear();
      await ReadBlobEntries();
    }

    /// <summary>Reads the Blob entries of the list reply into blobItems (AccessPolicyStateMachine).</summary>
    private Task ReadBlobEntries() {
      AccessPolicyStateMachine machine = new AccessPolicyStateMachine();
      machine.Client = this;
      machine.Builder = AsyncTaskMethodBuilder.Create();
      machine.State = -1;
      machine.Builder.Start(ref machine);
      return machine.Builder.Task;
    }

    /// <summary>Checks the subresponses of the batch just sent, one per name.</summary>
    private Task rd(NameValueList blobNames) {
      DeleteBlobBatchStateMachine machine = new DeleteBlobBatchStateMachine();
      machine.Client = this;
      machine.BlobNames = blobNames;
      machine.Builder = AsyncTaskMethodBuilder.Create();
      machine.State = -1;
      machine.Builder.Start(ref machine);
      return machine.Builder.Task;
    }

    // ---- events, handed to the host ----

    public void FireBlobList(string name, string container, int blobType, string snapshot, long size, string contentType, string created, string modified, string etag, bool deleted, bool leased, int leaseState) {
      eventListener?.FireBlobList(name, container, blobType, snapshot, size, contentType, created, modified, etag, deleted, leased, leaseState);
    }
    public void FireBlockList(string id, int blockType, int size) => eventListener?.FireBlockList(id, blockType, size);
    public void FireContainerList(string name, string modified, string etag, bool leased, int leaseState) => eventListener?.FireContainerList(name, modified, etag, leased, leaseState);
    public void FireMetadataList(string container, string blob, string snapshot, string name, string value) => eventListener?.FireMetadataList(container, blob, snapshot, name, value);
    public void FirePrefixList(string prefix) => eventListener?.FirePrefixList(prefix);
    public void FireError(int code, string description) => eventListener?.FireError(code, description);
  }
}
