/*
 * Reads paged JSON responses and drives a chunked, resumable file transfer. Most paging methods
 * first read "odata.count" through ProcessResponseAsync. They then build the 1-based entry paths
 * "value/[1]/" to "value/[n]/" under the base URL and pass each path to a per-entry reader.
 * ReadResultPageAsync walks "/json/Results" the same way and keeps the running searchSkip offset.
 * RunSyncAsync sets up, runs and resets one transfer, and ProgressChunkAsync handles a single
 * chunk while advancing StartByte.
 */
using System;
using System.Threading.Tasks;
namespace CloudStorage {
internal sealed partial class ContentClient : DriveClientBase, ICloudStorageComponent, IEventSource, IStorageClient {
  /// <summary>
  /// Each field reaches the sink only when the awaited check for that item and field name returns
  /// true. Any field that fails its check is never set, so the sink keeps its earlier value.
  /// </summary>
  private async Task LoadItemInfoAsync(string itemId, IItemInfoSink sink) {
    if (await N(itemId, "CreatorFirstName")) {
      sink.SetCreatorFirstName(c());
    }
    if (await N(itemId, "CreatorLastName")) {
      sink.SetCreatorLastName(c());
    }
    if (await N(itemId, "CreationDate")) {
      sink.SetCreationDate(c());
    }
    if (await N(itemId, "ItemID")) {
      sink.SetItemId(c());
    }
    if (await N(itemId, "DisplayName")) {
      sink.SetDisplayName(c());
    }
    if (await N(itemId, "Path")) {
      sink.SetPath(c());
    }
    if (await N(itemId, "ItemType")) {
      sink.SetItemType(ParseItemType(c()));
    }
    if (await N(itemId, "Size")) {
      sink.SetSize(((DriveClientBase)this).W());
    }
    if (await N(itemId, "ParentID")) {
      sink.SetParentId(c());
    }
  }
  /// <summary>
  /// Uses the same check-then-set pattern as LoadItemInfoAsync. Sink calls happen in the order the
  /// checks are listed.
  /// </summary>
  private async Task LoadContactFieldsAsync(string contactId, IContactSink sink) {
    if (await N(contactId, "Id")) {
      sink.SetId(c());
    }
    if (await N(contactId, "FirstName")) {
      sink.SetFirstName(c());
    }
    if (await N(contactId, "LastName")) {
      sink.SetLastName(c());
    }
    if (await N(contactId, "Company")) {
      sink.SetCompany(c());
    }
    if (await N(contactId, "Email")) {
      sink.SetEmail(c());
    }
    if (await N(contactId, "CreatedDate")) {
      sink.SetCreatedDate(c());
    }
  }
  private async Task FetchPagedValuesAsync(string baseUrl) {
    requestHeaders.Clear();
    TextBuffer entryPath = new TextBuffer();
    TextBuffer count = new TextBuffer();
    // count.ToInt() is evaluated on every pass of the loop. For example, a count of 3 gives the
    // paths baseUrl+"value/[1]/", "[2]/" and "[3]/", which is why the loop uses pageIndex + 1.
    await ProcessResponseAsync(baseUrl, "odata.count", count);
    for (int pageIndex = 0; pageIndex < count.ToInt(); pageIndex++) {
      entryPath.Set(baseUrl);
      entryPath.Append("value/[");
      entryPath.AppendNumber(pageIndex + 1);
      entryPath.Append("]/");
      await ReadValueEntryAsync(entryPath.Text());
    }
  }
  private async Task CollectPagedItemsAsync(string baseUrl) {
    responseHeaders.Clear();
    TextBuffer entryPath = new TextBuffer();
    TextBuffer count = new TextBuffer();
    await ProcessResponseAsync(baseUrl, "odata.count", count);
    for (int pageIndex = 0; pageIndex < count.ToInt(); pageIndex++) {
      entryPath.Set(baseUrl);
      entryPath.Append("value/[");
      entryPath.AppendNumber(pageIndex + 1);
      entryPath.Append("]/");
      await ReadItemEntryAsync(entryPath.Text(), true);
    }
  }
  private async Task ReadPagedItemsAsync(string baseUrl) {
    formFields2.Clear();
    TextBuffer entryPath = new TextBuffer();
    TextBuffer count = new TextBuffer();
    await ProcessResponseAsync(baseUrl, "odata.count", count);
    for (int pageIndex = 0; pageIndex < count.ToInt(); pageIndex++) {
      entryPath.Set(baseUrl);
      entryPath.Append("value/[");
      entryPath.AppendNumber(pageIndex + 1);
      entryPath.Append("]/");
      await ReadPagedItemAsync(entryPath.Text());
    }
  }
  private async Task ReadResultPageAsync() {
    requestHeaders.Clear();
    TextBuffer entryPath = new TextBuffer();
    J("/json/Results");
    int resultCount = ((DriveClientBase)this).p();
    J("/json/PartialResults");
    // When this check passes, searchSkip grows by this page's count (0, then 50, then 100 for
    // pages of 50). Otherwise it resets to 0.
    if (((DriveClientBase)this).r())
      searchSkip += resultCount;
    else 
      searchSkip = 0;
    // Uses the count read above rather than an odata.count value, with the same 1-based path
    // indexes.
    for (int pageIndex = 0; pageIndex < resultCount; pageIndex++) {
      entryPath.Set("/json/");
      entryPath.Append("Results/[");
      entryPath.AppendNumber(pageIndex + 1);
      entryPath.Append("]/");
      await ReadResultEntryAsync(entryPath.Text());
    }
  }
  private async Task ReadScanPageAsync(string baseUrl) {
    formFields.Clear();
    TextBuffer entryPath = new TextBuffer();
    TextBuffer count = new TextBuffer();
    await ProcessResponseAsync(baseUrl, "odata.count", count);
    for (int pageIndex = 0; pageIndex < count.ToInt(); pageIndex++) {
      entryPath.Set(baseUrl);
      entryPath.Append("value/[");
      entryPath.AppendNumber(pageIndex + 1);
      entryPath.Append("]/");
      await ReadScanEntryAsync(entryPath.Text());
    }
  }
  private async Task RunSyncAsync() {
    // A run counts as resuming only when resume is enabled and StartByte is already past 0.
    bool resuming = ((ComponentSettings)this).ResumeEnabled && ((ComponentSettings)this).StartByte > (long)0;
    fileSize = FG(contentBuffer);
    bool usedTempFile = false;
    if (fileSize > (long)0 && wQ()) {
      // A resuming run skips this preparation and reuses the existing uploadId. In both cases
      // fileSize is then taken from uploadId.
      if (!resuming) {
        FB(uploadId);
        await M(uploadId.Text(), true, contentBuffer, ife);
      }
      usedTempFile = true;
      fileSize = Fr(uploadId.Text());
    }
    BeginTransfer();
    transferInProgress = true;
    try {
      // Operation 7 is started only for a transfer that begins at byte 0.
      if (((ComponentSettings)this).StartByte == (long)0) {
        await StartOperationAsync(7);
      }
      if (((ComponentSettings)this).ResumeEnabled) {
        // The whole-file hash is computed only while fileHashValue is empty, so a resumed run
        // keeps the earlier value.
        if (fileHashValue.Length() == (long)0) {
          ComputeMd5((ByteBuffer2)null, uploadId.Text(), fileHashValue);
        }
        await UploadFileAsync(fileSize, contentBuffer, uploadId.Text());
      }
      else {
        await StartOperationAsync(8);
      }
    }
    finally {
      // transferInProgress is always cleared, even when an exception is thrown. If one is thrown,
      // the cleanup and reset below do not run.
      if (!((ComponentSettings)this).ResumeEnabled)
        EndTransfer();
      transferInProgress = false;
    }
    if (usedTempFile) {
      FI(uploadId.Text());
      uploadId.Clear();
    }
    // These resets let the next run start with empty hashes, a fileSize of 0 and uploadFinished
    // false.
    da();
    responseBuffer.g();
    fileHash.Clear();
    fileHashValue.Clear();
    uploadFinished = false;
    fileSize = (long)0;
  }
  private async Task ProgressChunkAsync(ByteBuffer2 chunk, long total) {
    // Integer division gives the fragment index. For example, StartByte 10,000,000 with
    // fragmentSize 4,000,000 gives 2.
    fragmentIndex = (int)(((ComponentSettings)this).StartByte / fragmentSize);
    // This marks the last chunk once the remaining bytes are at most fragmentSize. For example,
    // total 10,000,000 with StartByte 8,000,000 leaves 2,000,000, so uploadFinished is set.
    if (!(total - ((ComponentSettings)this).StartByte > fragmentSize)) {
      uploadFinished = true;
    }
    ComputeMd5(chunk, "", fileHash);
    responseBuffer.S(chunk.Bytes());
    // StartByte advances by the chunk length only after this await completes. If the call throws,
    // StartByte stays where it was.
    await StartOperationAsync(8);
    ((ComponentSettings)this).StartByte += chunk.Length();
  }
}
}
