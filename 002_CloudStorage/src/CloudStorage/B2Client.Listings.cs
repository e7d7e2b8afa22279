/*
 * Sends a part-listing request, walks the JSON arrays of keys, buckets and files, and reads the
 * account authorization response. Each array loop positions on the array path, reads its element
 * count, then for indexes 1 through that count selects the element, copies it into a buffer and
 * probes fields by relative path. Only fields that are found are set on a new info object, which
 * is stored in its list and then passed to the matching Fire event.
 */
using System;
using System.Threading.Tasks;

namespace CloudStorage {
internal partial class B2Client : DriveClientBase, IB2Account, IEventSource, IStorageClient {
  /// <summary>
  /// Lists a file's parts one page at a time; partCursor carries the next start part between calls,
  /// and maxPartCount of -1 leaves the limit out of the request.
  /// </summary>
  public async Task FindPartsAsync(string fileId,int maxPartCount,bool forceRefresh,NameValueList parts,TextBuffer partCursor) {
    TextBuffer requestBody = new TextBuffer();
    E("b2_list_parts",requestBody);
    oQ("fileId",fileId);
    // startPartNumber is only sent once partCursor.F() is positive, so a call whose cursor gives
    // zero starts from the first part.
    S(partCursor.F() > 0,"startPartNumber",partCursor.E());
    S(maxPartCount != -1,"maxPartCount",maxPartCount);
    await M(requestBody.x(),1,"");
    // parts is emptied when the cursor gives zero, or when forceRefresh is set and the b setting
    // is off; otherwise the new page is added to what parts already holds.
    if((forceRefresh && !((ComponentSettings)this).b) || partCursor.F() == 0)
      parts.Clear();
    await U(forceRefresh,parts);
    // partCursor is handed to v for the nextPartNumber value; when v reports false, partCursor.T()
    // runs instead.
    if(!await v("/json/nextPartNumber",true,partCursor))
      partCursor.T();
  }
  private async Task ListKeysAsync() {
    JsonWriter keyWriter = new JsonWriter();
    this.J("/json/keys");
    TextBuffer requestBody = new TextBuffer();
    int keyCount = ((DriveClientBase)this).p();
    for(int keyIndex = 1;keyIndex <= keyCount;keyIndex++){
      this.Q("/json/keys",keyIndex);
      requestBody.E(this.F());
      AppKeyInfo appKeyInfo = new AppKeyInfo();
      if(await ((DriveClientBase)this).N(requestBody.x(),"/bucketId"))
        appKeyInfo.E(this.c());
      if(await ((DriveClientBase)this).N(requestBody.x(),"/namePrefix"))
        appKeyInfo.v(this.c());
      if(await ((DriveClientBase)this).N(requestBody.x(),"/capabilities")){
        this.F(keyWriter);
        // The capability values are joined with commas into ifl, and that single string is stored
        // on the key.
        this.W(keyWriter,",",this.ifl);
        appKeyInfo.D(this.ifl.x());
      }
      if(await ((DriveClientBase)this).N(requestBody.x(),"/expirationTimestamp"))
        appKeyInfo.g(this.W());
      if(await ((DriveClientBase)this).N(requestBody.x(),"/applicationKeyId"))
        appKeyInfo.H(this.c());
      if(await ((DriveClientBase)this).N(requestBody.x(),"/keyName"))
        appKeyInfo.J(this.c());
      dgq.Add(appKeyInfo);
      FireAppKeyList(appKeyInfo.H(),appKeyInfo.v(),appKeyInfo.F(),appKeyInfo.O(),appKeyInfo.T(),appKeyInfo.c());
    }
  }
  private async Task ListBucketsAsync(bool listAll,bool withBucketInfo) {
    J("/json/buckets");
    TextBuffer requestBody = new TextBuffer();
    int bucketCount = ((DriveClientBase)this).p();
    for(int bucketIndex = 1;bucketIndex <= bucketCount;bucketIndex++){
      Q("/json/buckets",bucketIndex);
      requestBody.E(F());
      BucketInfo bucket = new BucketInfo();
      if(await ((DriveClientBase)this).N(requestBody.x(),"/bucketId"))
        bucket.F(c());
      if(await ((DriveClientBase)this).N(requestBody.x(),"/bucketType"))
        bucket.k(c());
      if(await ((DriveClientBase)this).N(requestBody.x(),"/bucketName"))
        bucket.O(c());
      if(await ((DriveClientBase)this).N(requestBody.x(),"/revision"))
        bucket.T(W());
      dgr.Add(bucket);
      FireBucketList(bucket.I(),bucket.F(),bucket.D(),bucket.v());
      // Per-bucket info is only read when listAll is set and bucketInfo has at least one entry;
      // dgt is passed only when withBucketInfo is set, otherwise null.
      if(listAll && await ((DriveClientBase)this).N(requestBody.x(),"/bucketInfo") && ((DriveClientBase)this).p() > 0){
        requestBody.E(F());
        S(requestBody.x(),bucket.I(),"",withBucketInfo ? dgt : null);
      }
    }
  }
  private async Task ListFilesAsync() {
    J("/json/files");
    TextBuffer requestBody = new TextBuffer();
    int fileCount = ((DriveClientBase)this).p();
    for(int fileIndex = 1;fileIndex <= fileCount;fileIndex++){
      Q("/json/files",fileIndex);
      requestBody.E(F());
      FileInfo fileInfo = new FileInfo();
      await L(requestBody.x(),fileInfo);
      dgs.Add(fileInfo);
      FireFileList(fileInfo.J(),fileInfo.M(),fileInfo.y(),fileInfo.D(),fileInfo.L(),fileInfo.T(),fileInfo.p(),fileInfo.W(),fileInfo.O());
      // The dhd field decides whether each file's fileInfo entries are read.
      if(dhd && await ((DriveClientBase)this).N(requestBody.x(),"/fileInfo") && ((DriveClientBase)this).p() > 0){
        requestBody.E(F());
        S(requestBody.x(),fileInfo.y(),fileInfo.J(),(NameValueList)null);
      }
    }
  }
  internal async Task AuthorizeAccountAsync() {
    // Both URLs must be present; if either is missing the call fails with code 600 before any
    // other field is read.
    if(!await I("/json/apiUrl",i) || !await I("/json/downloadUrl",G))
      throw new ApiException(600,"The server's response did not include the required information.");
    if(await I("/json/accountId"))
      t.k(c());
    // The allowed bucket and prefix fields are stored only while q() is false.
    if(await I("/json/allowed/bucketId") && !q()) {
      t.B(c());
    }
    if(await I("/json/allowed/bucketName") && !q()) {
      t.v(c());
    }
    if(await I("/json/allowed/namePrefix") && !q())
      t.S(c());
    if(await I("/json/authorizationToken")) {
      t.D(c());
      // The token is written to both t and dhq.
      dhq.E(c());
    }
    if(await I("/json/allowed/capabilities")) {
      JsonWriter capabilityWriter = new JsonWriter();
      F(capabilityWriter);
      W(capabilityWriter,",",ifl);
      t.x(ifl.x());
    }
    if(await I("/json/absoluteMinimumPartSize")) {
      t.n(W());
    }
    if(await I("/json/recommendedPartSize")) {
      long recommendedSize = W();
      t.H(recommendedSize);
      // iet is replaced only while it is -1 or dhr is set, and dhr is then cleared. For example,
      // 100,000,000 gives iet 100,000,000 and dhj 200,000,000. 3,000,000,000 is clamped to
      // int.MaxValue (2,147,483,647) for iet, while dhj gets 6,000,000,000 from the unclamped
      // value.
      if(iet == -1 || dhr) {
        iet = recommendedSize > int.MaxValue ? int.MaxValue : (int)recommendedSize;
        dhj = 2 * recommendedSize;
        dhr = false;
      }
    }
  }
}
}
