/*
 * Holds the settings and per-call values of a storage client as many fields, grouped as flags,
 * counters, text buffers, byte buffers and name/value lists. The constructor wires an OAuthClient
 * transport to this instance and then calls ResetState, which puts those fields back to their
 * starting values. Lookup helpers scan the two lists for a matching id, and the parse helpers turn
 * type, mode and access-level strings into small integer codes. HandleStatusCode resets only the
 * group of fields tied to a given numeric code.
 */
using System;
using System.IO;
namespace CloudStorage {
internal sealed partial class ContentClient : DriveClientBase, ICloudStorageComponent, IEventSource, IStorageClient {
  /// <summary>
  /// Initializers are overridden by ResetState in the constructor, so forceSync ends up true after
  /// construction even though it is declared false here.
  /// </summary>
  private bool createPermissionNotify = false;
  private bool deleteChildItemsPermanently;
  private bool deleteUserCompletely = false;
  private bool forceSync = false;
  private bool includeDeletedItems = false;
  private bool includeExpiredLinks = false;
  private int searchSkip = 0;
  /// <summary>
  /// -1 is the value ResetState assigns, and it is the only value below 1 that SetMaxResults
  /// accepts.
  /// </summary>
  private int maxResults;
  private JsonWriter itemIds = new JsonWriter();
  private JsonWriter emails = new JsonWriter();
  private bool uploadFinished;
  private int fragmentIndex = 0;
  private LinkOptionsEngine shareSettings = new LinkOptionsEngine();
  private PermissionOptionsEngine currentUser = new PermissionOptionsEngine();
  private int errorCode;
  private long fileSize;
  private long byteCounter;
  private bool recursiveAccess;
  private OAuthClient httpTransport;
  private NameValueList queryParams = new NameValueList();
  private NameValueList requestHeaders = new NameValueList();
  private NameValueList responseHeaders = new NameValueList();
  private NameValueList formFields2 = new NameValueList();
  private NameValueList formFields = new NameValueList();
  private TextBuffer createPermissionMessage = new TextBuffer();
  private ByteBuffer2 contentBuffer = new ByteBuffer2();
  private TextBuffer listUsersType = new TextBuffer();
  private TextBuffer primaryId = new TextBuffer();
  private TextBuffer subdomain = new TextBuffer();
  private ByteBuffer2 jsonWriter = new ByteBuffer2();
  private ByteBuffer2 responseBuffer = new ByteBuffer2();
  private TextBuffer currentPath = new TextBuffer();
  private TextBuffer fallbackId = new TextBuffer();
  private TextBuffer accountId = new TextBuffer();
  private TextBuffer emailAddress = new TextBuffer();
  private TextBuffer emailSubject = new TextBuffer();
  private TextBuffer emailBody = new TextBuffer();
  private TextBuffer descriptionText = new TextBuffer();
  private TextBuffer itemId = new TextBuffer();
  private TextBuffer targetId = new TextBuffer();
  private TextBuffer parentId = new TextBuffer();
  private TextBuffer linkId = new TextBuffer();
  private TextBuffer linkStatus = new TextBuffer();
  private TextBuffer userId = new TextBuffer();
  private TextBuffer itemStatus = new TextBuffer();
  private TextBuffer folderId = new TextBuffer();
  private TextBuffer fileName = new TextBuffer();
  private TextBuffer fileHash = new TextBuffer();
  private TextBuffer fileHashValue = new TextBuffer();
  private TextBuffer customMethod = new TextBuffer();
  private TextBuffer itemPath = new TextBuffer();
  private TextBuffer searchQuery = new TextBuffer();
  private TextBuffer customPath = new TextBuffer();
  private TextBuffer uploadId = new TextBuffer();
  private PathSet session = new PathSet();
  /// <summary>
  /// Set only when the first constructor argument implements ICloudStorageComponent; otherwise it
  /// stays null.
  /// </summary>
  private ICloudStorageComponent eventSink = null;
  /// <summary>
  /// httpTransport must be assigned before ResetState runs, because ResetState may call it again
  /// when ifa is true.
  /// </summary>
  public ContentClient (Object ad, Object af) : base(ad, af) {
    if (ad is ICloudStorageComponent) eventSink = (ICloudStorageComponent) ad;
    httpTransport = new OAuthClient(null, af, this);
    httpTransport.B("https://secure.sharefile.com/oauth/authorize", "", "");
    httpTransport.E ().mm (3);
    ResetState ();
  }
  public LinkOptionsEngine GetAccount () { return shareSettings; }
  public void SetAccount (LinkOptionsEngine ad) { shareSettings = ad; }
  public PermissionOptionsEngine GetUser () { return currentUser; }
  public void SetUser (PermissionOptionsEngine ad) { currentUser = ad; }
  public string GetAccountSubdomain () { return subdomain.x (); }
  public void SetAccountSubdomain (string ad) { subdomain.E (ad); }
  /// <summary>
  /// The text is stored, L is applied, and the value read back from the buffer is what reaches the
  /// base class through jQ.
  /// </summary>
  public void SetCurrentPath (string ad) { currentPath.E (ad); currentPath.L (); base.jQ (currentPath.x ()); }
  public string GetCurrentPath () { return currentPath.x (); }
  public NameValueList GetRequestHeaders () { return requestHeaders; }
  public NameValueList GetResponseHeaders () { return responseHeaders; }
  /// <summary>
  /// The list accessors return these fields: GetFormFields gives formFields2, GetQueryParameters
  /// gives formFields, and GetExtraParameters gives queryParams.
  /// </summary>
  public NameValueList GetFormFields () { return formFields2; }
  public NameValueList GetQueryParameters () { return formFields; }
  public NameValueList GetExtraParameters () { return queryParams; }
  public string GetAccessToken () { return primaryId.x (); }
  public void SetAccessToken (string ad) { primaryId.E (ad); }
  /// <summary>
  /// The retry count lives in searchSkip, which ResetState sets back to 0.
  /// </summary>
  public int GetRetryCount () { return searchSkip; }
  public void SetRetryCount (int ad) { searchSkip = ad; }
  public int GetMaxResults () { return maxResults; }
  public void SetMaxResults (int ad) {
    // For example, 0 or -5 throws ApiException 202, while -1, 1 and 50 are stored.
    if ((ad != (-1)) && (ad < 1)) throw new ApiException (202, "Invalid values.");
    maxResults = ad;
  }
  public byte[] GetContent () { return contentBuffer.v (); }
  public void SetContent (byte[] ad) { contentBuffer.S (ad); }
  public OAuthData GetHttpClient () { return httpTransport.E (); }
  /// <summary>
  /// Some fields are left unchanged, for example errorCode and queryParams, so their values persist
  /// across resets.
  /// </summary>
  private void ResetState () {
    createPermissionNotify = false;
    deleteChildItemsPermanently = false;
    deleteUserCompletely = false;
    byteCounter = 0;
    // Reset sets this flag to true, not false.
    forceSync = true;
    uploadFinished = false;
    fragmentIndex = 0;
    includeDeletedItems = false;
    includeExpiredLinks = false;
    recursiveAccess = false;
    searchSkip = 0;
    this.maxResults = (-1);
    fileSize = 0;
    JG (1);
    JJ ("application/json");
    shareSettings.Reset ();
    createPermissionMessage.T ();
    currentUser.Reset ();
    session.Reset ();
    subdomain.T ();
    requestHeaders.Clear ();
    responseHeaders.Clear ();
    listUsersType.T ();
    formFields2.Clear ();
    primaryId.T ();
    formFields.Clear ();
    accountId.T ();
    emailAddress.T ();
    emailSubject.T ();
    emailBody.T ();
    descriptionText.T ();
    itemId.T ();
    targetId.T ();
    parentId.T ();
    linkId.T ();
    linkStatus.T ();
    userId.T ();
    itemStatus.T ();
    fallbackId.T ();
    folderId.T ();
    fileName.T ();
    jsonWriter.g ();
    contentBuffer.g ();
    responseBuffer.g ();
    fileHash.T ();
    fileHashValue.T ();
    customMethod.T ();
    itemPath.T ();
    searchQuery.T ();
    customPath.T ();
    uploadId.T ();
    currentPath.T ();
    // The transport is configured again only when ifa is true; otherwise its current setup is
    // kept.
    if (ifa) {
      httpTransport.B ("https://secure.sharefile.com/oauth/authorize", "", "");
      httpTransport.E ().mm (3);
    }
    itemIds.O ();
    emails.O ();
  }
  private void RequireAccountSubdomain () {
    oP (subdomain.x (), "AccountSubdomain must be specified before performing this operation.");
  }
  /// <summary>
  /// af picks the list: 4 searches requestHeaders through FindItem and 12 searches responseHeaders
  /// through FindAccount. Any other af falls through to the throw, so it always fails. For example,
  /// id "abc" with af 4 and no match throws ApiException 202 with a message naming "abc".
  /// </summary>
  private void EnsureItemExists (string ad, int af) {
    switch (af) {
      case 4: {
        if (FindItem (ad) != null) return;
        break;
      }
      case 12: {
        if (FindAccount (ad) != null) return;
        break;
      }
    }
    TextBuffer ai = new TextBuffer ();
    ai.O ("Can't find id: \"%s\" in the list.", new Object[] { ad });
    throw new ApiException (202, ai.x ());
  }
  /// <summary>
  /// Returns null before scanning when W gives 0 for the id. Otherwise it is a linear scan where s
  /// returning 0 counts as a match, so with duplicate ids the first entry wins.
  /// </summary>
  private TransferState FindItem (string ad) {
    if (W (ad) == 0) return null;
    for (int ai = 0; ai < requestHeaders.Count; ai ++) {
      TransferState al;
      al = (TransferState) requestHeaders[ai];
      if (s(ad, al.Value ()) == 0) return al;
    }
    return null;
  }
  /// <summary>
  /// Same pattern as FindItem, but it compares against Source() of the entries in responseHeaders.
  /// </summary>
  private LinkOptionsEngine FindAccount (string ad) {
    if (W (ad) == 0) return null;
    for (int ai = 0; ai < responseHeaders.Count; ai ++) {
      LinkOptionsEngine al;
      al = (LinkOptionsEngine) responseHeaders[ai];
      if (s(ad, al.Source ()) == 0) return al;
    }
    return null;
  }
  /// <summary>
  /// Both the full model type name and the short lowercase name are accepted. Anything unrecognised
  /// gives 0, the same as a file, so "folder" gives 1 and "Unknown" gives 0.
  /// </summary>
  private int ParseItemType (string ad) {
    if ((s(ad, "ShareFile.Api.Models.File") == 0) || (s(ad, "file") == 0)) return 0;
    if ((s(ad, "ShareFile.Api.Models.Folder") == 0) || (s(ad, "folder") == 0)) return 1;
    if ((s(ad, "ShareFile.Api.Models.Link") == 0) || (s(ad, "link") == 0)) return 2;
    if ((s(ad, "ShareFile.Api.Models.Note") == 0) || (s(ad, "note") == 0)) return 3;
    if ((s(ad, "ShareFile.Api.Models.SymbolicLink") == 0) || (s(ad, ""
    + "symboliclink") == 0)) return 4;
    return 0;
  }
  /// <summary>
  /// Unrecognised values fall back to 0, the same as "Send".
  /// </summary>
  private int ParseRequestMode (string ad) {
    if (s(ad, "Send") == 0) return 0;
    if (s(ad, "Request") == 0) return 1;
    return 0;
  }
  /// <summary>
  /// Unrecognised values fall back to 0, the same as "Anonymous".
  /// </summary>
  private int ParseAccessLevel (string ad) {
    if (s(ad, "Anonymous") == 0) return 0;
    if (s(ad, "RequireUserInfo") == 0) return 1;
    if (s(ad, "RequireLoginEmployeesAndClients") == 0) return 2;
    if (s(ad, "RequireLoginEmployeesOnly") == 0) return 3;
    return 0;
  }
  /// <summary>
  /// Chooses "streamed" when the base flag R is true and "standard" otherwise.
  /// </summary>
  private string GetTransferMode () {
    if (base.R) return "streamed";
    return "standard";
  }
  /// <summary>
  /// Passes the algorithm name "md5" and contentBuffer to the base helper y, together with the
  /// caller's buffers.
  /// </summary>
  private void ComputeMd5 (ByteBuffer2 ad, string af, TextBuffer ai) {
    y ("md5", af, ad, contentBuffer, false, false, ai);
  }
  /// <summary>
  /// Each code affects only its own group of fields, and codes not listed leave everything
  /// unchanged. For example, 7 resets both fallbackId and primaryId, the value GetAccessToken
  /// reads.
  /// </summary>
  private void HandleStatusCode (int ad) {
    switch (ad) {
      case 1:
      case 2:
      case 8:
      case 16: {
        itemStatus.T ();
        break;
      }
      case 10:
      case 29:
      case 30:
      case 31: {
        linkStatus.T ();
        break;
      }
      case 7: {
        fallbackId.T ();
        primaryId.T ();
        break;
      }
      case 9: {
        // The buffer reset here is the one GetContent and SetContent use.
        contentBuffer.g ();
        break;
      }
      case 28: {
        // Only the byte counter is zeroed; fileSize is kept.
        byteCounter = 0;
        break;
      }
    }
  }
}
}
