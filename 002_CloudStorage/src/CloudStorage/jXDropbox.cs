/*
 * Five plain state records: upload options, upload sessions, retries, file metadata and errors.
 * Each keeps numbers in fields and text in TextBuffer fields, exposed as overloaded pairs: the
 * no-argument form returns x(), and the one-argument form passes the value to E. Every constructor
 * calls Reset, which sets the numbers and calls T on every buffer. FileMetadata alone uses -1
 * there rather than 0. Each Clone is MemberwiseClone, and only UploadSession also offers CopyFrom.
 */
namespace CloudStorage {
  using System;

  /// <summary>
  /// Clone is a shallow field-by-field copy made without calling any TextBuffer method, so it
  /// differs from copying each value through the setters.
  /// </summary>
  internal sealed class UploadOptions : System.ICloneable {
    public object Clone() {
      return MemberwiseClone();
    }
    /// <summary>
    /// Offsets, total size and uploaded count are plain longs with no range check; the setters
    /// store any value, negative ones included.
    /// </summary>
    private long startOffset, endOffset, totalBytes;
    private int retryCount;
    private long bytesUploaded;
    private TextBuffer pathText = new TextBuffer(), bodyText = new TextBuffer(), contentType = new TextBuffer(), authHeader = new TextBuffer(), argText = new TextBuffer(), hostName = new TextBuffer(), namespaceId = new TextBuffer(), urlText = new TextBuffer(), boundary = new TextBuffer(), cursorText = new TextBuffer(), tokenText = new TextBuffer(), userAgent = new TextBuffer();
    /// <summary>
    /// The constructor runs Reset, so the same code sets both the initial values and the reset
    /// values.
    /// </summary>
    public UploadOptions() { Reset(); }
    /// <summary>
    /// Numbers go to 0 and each of the twelve buffers gets T, so a buffer field added later needs a
    /// matching call here.
    /// </summary>
    public void Reset() {
      startOffset = endOffset = totalBytes = 0; retryCount = 0; bytesUploaded = 0;
      pathText.T(); bodyText.T(); contentType.T(); authHeader.T(); argText.T(); hostName.T(); namespaceId.T(); urlText.T(); boundary.T(); cursorText.T(); tokenText.T(); userAgent.T();
    }
    /// <summary>
    /// Text accessors never hand out a buffer: reads return x(), and writes go through E on the
    /// field this object owns.
    /// </summary>
    public string PathText() { return pathText.x(); }
    public void PathText(string d) { pathText.E(d); }
    public string BodyText() { return bodyText.x(); }
    public void BodyText(string d) { bodyText.E(d); }
    public string ContentType() { return contentType.x(); }
    public void ContentType(string d) { contentType.E(d); }
    public string AuthHeader() { return authHeader.x(); }
    public void AuthHeader(string d) { authHeader.E(d); }
    public string ArgText() { return argText.x(); }
    public void ArgText(string d) { argText.E(d); }
    public string HostName() { return hostName.x(); }
    public void HostName(string d) { hostName.E(d); }
    public string NamespaceId() { return namespaceId.x(); }
    public void NamespaceId(string d) { namespaceId.E(d); }
    public string UrlText() { return urlText.x(); }
    public void UrlText(string d) { urlText.E(d); }
    public string Boundary() { return boundary.x(); }
    public void Boundary(string d) { boundary.E(d); }
    public string CursorText() { return cursorText.x(); }
    public void CursorText(string d) { cursorText.E(d); }
    public string TokenText() { return tokenText.x(); }
    public void TokenText(string d) { tokenText.E(d); }
    public string UserAgent() { return userAgent.x(); }
    public void UserAgent(string d) { userAgent.E(d); }
    /// <summary>
    /// Numeric accessors read and write the fields directly, with no validation.
    /// </summary>
    public long StartOffset() { return startOffset; }
    public void StartOffset(long d) { startOffset = d; }
    public long EndOffset() { return endOffset; }
    public void EndOffset(long d) { endOffset = d; }
    public long TotalBytes() { return totalBytes; }
    public void TotalBytes(long d) { totalBytes = d; }
    public int RetryCount() { return retryCount; }
    public void RetryCount(int d) { retryCount = d; }
    public long BytesUploaded() { return bytesUploaded; }
    public void BytesUploaded(long d) { bytesUploaded = d; }
  }
  /// <summary>
  /// ResolveUploadPath creates one of these new and reads SessionId() from it after S runs.
  /// </summary>
  internal sealed class UploadSession : System.ICloneable {
    public object Clone() {
      return MemberwiseClone();
    }
    /// <summary>
    /// chunkIndex, isFinal, sessionOffset and attemptCount are the non-text state, and Reset sets
    /// them to 0 or false.
    /// </summary>
    private int chunkIndex;
    private bool isFinal;
    /// <summary>
    /// Ten text buffers; Reset clears each one, and CopyFrom copies each one.
    /// </summary>
    private TextBuffer fileName = new TextBuffer(), fileId = new TextBuffer(), rootPath = new TextBuffer(), revText = new TextBuffer(), clientModified = new TextBuffer(), serverPath = new TextBuffer(),
        contentHash = new TextBuffer(), sessionId = new TextBuffer(), errorText = new TextBuffer(), tagText = new TextBuffer();
    private long sessionOffset;
    private int attemptCount;
    public UploadSession() { Reset(); }
    public void Reset() {
      chunkIndex = 0; isFinal = false; sessionOffset = 0; attemptCount = 0;
      fileName.T(); fileId.T(); rootPath.T(); revText.T(); clientModified.T(); serverPath.T();
      contentHash.T(); sessionId.T(); errorText.T(); tagText.T();
    }
    public int ChunkIndex() { return chunkIndex; }
    public void ChunkIndex(int d) { chunkIndex = d; }
    public string FileName() { return fileName.x(); }
    public void FileName(string d) { fileName.E(d); }
    public bool IsFinal() { return isFinal; }
    public void IsFinal(bool d) { isFinal = d; }
    public string FileId() { return fileId.x(); }
    public void FileId(string d) { fileId.E(d); }
    public string RootPath() { return rootPath.x(); }
    public void RootPath(string d) { rootPath.E(d); }
    public string RevText() { return revText.x(); }
    public void RevText(string d) { revText.E(d); }
    public string ClientModified() { return clientModified.x(); }
    public void ClientModified(string d) { clientModified.E(d); }
    public string ServerPath() { return serverPath.x(); }
    public void ServerPath(string d) { serverPath.E(d); }
    public string ContentHash() { return contentHash.x(); }
    public void ContentHash(string d) { contentHash.E(d); }
    public string SessionId() { return sessionId.x(); }
    public void SessionId(string d) { sessionId.E(d); }
    public string ErrorText() { return errorText.x(); }
    public void ErrorText(string d) { errorText.E(d); }
    public string TagText() { return tagText.x(); }
    public void TagText(string d) { tagText.E(d); }
    public long SessionOffset() { return sessionOffset; }
    public void SessionOffset(long d) { sessionOffset = d; }
    public int AttemptCount() { return attemptCount; }
    public void AttemptCount(int d) { attemptCount = d; }
    /// <summary>
    /// Copies all fourteen values through the setters, so this object keeps its own TextBuffer
    /// fields and takes d's values through E, unlike Clone. A null d throws on the first call.
    /// </summary>
    public void CopyFrom(UploadSession d) {
      ChunkIndex(d.ChunkIndex()); FileName(d.FileName()); IsFinal(d.IsFinal()); FileId(d.FileId()); RootPath(d.RootPath());
      RevText(d.RevText()); ClientModified(d.ClientModified()); ServerPath(d.ServerPath()); ContentHash(d.ContentHash()); SessionId(d.SessionId()); ErrorText(d.ErrorText()); TagText(d.TagText());
      SessionOffset(d.SessionOffset()); AttemptCount(d.AttemptCount());
    }
  }
  /// <summary>
  /// Tracks attempts and maxAttempts plus header, body, response, error and status text. Nothing
  /// here compares the two counts, so any limit check falls to callers.
  /// </summary>
  internal sealed class RetryState2 : System.ICloneable {
    public object Clone() {
      return MemberwiseClone();
    }
    private bool isDirty;
    private int attempts;
    private int maxAttempts;
    private TextBuffer headerText = new TextBuffer(), bodyBuffer = new TextBuffer(), responseText = new TextBuffer(), errorMessage = new TextBuffer(), statusText = new TextBuffer();
    public RetryState2() { Reset(); }
    /// <summary>
    /// maxAttempts also goes to 0, so a limit must be set again after each reset.
    /// </summary>
    public void Reset() {
      isDirty = false; attempts = 0; maxAttempts = 0;
      headerText.T(); bodyBuffer.T(); responseText.T(); errorMessage.T(); statusText.T();
    }
    public bool IsDirty() { return isDirty; }
    public void IsDirty(bool c) { isDirty = c; }
    public string HeaderText() { return headerText.x(); }
    public void HeaderText(string c) { headerText.E(c); }
    public string BodyBuffer() { return bodyBuffer.x(); }
    public void BodyBuffer(string c) { bodyBuffer.E(c); }
    public string ResponseText() { return responseText.x(); }
    public void ResponseText(string c) { responseText.E(c); }
    public string ErrorMessage() { return errorMessage.x(); }
    public void ErrorMessage(string c) { errorMessage.E(c); }
    public int Attempts() { return attempts; }
    public void Attempts(int c) { attempts = c; }
    public string StatusText() { return statusText.x(); }
    public void StatusText(string c) { statusText.E(c); }
    public int MaxAttempts() { return maxAttempts; }
    public void MaxAttempts(int c) { maxAttempts = c; }
  }
  /// <summary>
  /// Record of one file's id, path, hash, size, revision, timestamp, last offset and deleted flag.
  /// </summary>
  internal sealed class FileMetadata : System.ICloneable {
    public object Clone() {
      return MemberwiseClone();
    }
    private bool isDeleted;
    private long timestamp, fileSize, fileRevision, lastOffset;
    private TextBuffer idText = new TextBuffer(), pathValue = new TextBuffer(), hashValue = new TextBuffer();
    public FileMetadata() { Reset(); }
    public void Reset() {
      // The chained assignment gives all four numbers -1 rather than 0. A real zero size, offset,
      // revision or timestamp therefore stays distinguishable from one that was never set.
      isDeleted = false; lastOffset = fileRevision = fileSize = timestamp = -1;
      idText.T(); pathValue.T(); hashValue.T();
    }
    public bool IsDeleted() { return isDeleted; }
    public void IsDeleted(bool c) { isDeleted = c; }
    public long Timestamp() { return timestamp; }
    public void Timestamp(long c) { timestamp = c; }
    public string IdText() { return idText.x(); }
    public void IdText(string c) { idText.E(c); }
    public string PathValue() { return pathValue.x(); }
    public void PathValue(string c) { pathValue.E(c); }
    public string HashValue() { return hashValue.x(); }
    public void HashValue(string c) { hashValue.E(c); }
    public long FileSize() { return fileSize; }
    public void FileSize(long c) { fileSize = c; }
    public long FileRevision() { return fileRevision; }
    public void FileRevision(long c) { fileRevision = c; }
    public long LastOffset() { return lastOffset; }
    public void LastOffset(long c) { lastOffset = c; }
  }
  /// <summary>
  /// Record of an error: status code, retryable flag and three text parts. Nothing here derives
  /// isRetryable from the status code, so callers set both.
  /// </summary>
  internal sealed class ErrorInfo : System.ICloneable {
    public object Clone() {
      return MemberwiseClone();
    }
    private bool isRetryable;
    private int statusCode;
    private TextBuffer messageText = new TextBuffer(), detailText = new TextBuffer(), codeText = new TextBuffer();
    public ErrorInfo() { Reset(); }
    /// <summary>
    /// statusCode starts at 0 and isRetryable at false, so a fresh ErrorInfo reads as not
    /// retryable.
    /// </summary>
    public void Reset() {
      isRetryable = false; statusCode = 0;
      messageText.T(); detailText.T(); codeText.T();
    }
    public bool IsRetryable() { return isRetryable; }
    public void IsRetryable(bool c) { isRetryable = c; }
    public string MessageText() { return messageText.x(); }
    public void MessageText(string c) { messageText.E(c); }
    public string DetailText() { return detailText.x(); }
    public void DetailText(string c) { detailText.E(c); }
    public string CodeText() { return codeText.x(); }
    public void CodeText(string c) { codeText.E(c); }
    public int StatusCode() { return statusCode; }
    public void StatusCode(int c) { statusCode = c; }
  }
}
