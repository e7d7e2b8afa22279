/*
 * Sends file data for the partial DropboxClient, either as one request or as a chunked upload
 * session whose id is held in SessionId and whose byte offset is held in the ComponentSettings
 * field m. UploadFile picks the route, and UploadChunk starts a session or appends to one.
 * UploadWhole and UploadChunk both send through SendRequest, which adds path-root and select-user
 * headers and restores stashed state in its finally block. ParseErrorResponse turns an error body
 * into an ApiException.
 */
namespace CloudStorage {
  using System;
  using System.IO;
  using System.Threading.Tasks;
  internal partial class DropboxClient : DriveClientBase, IFileOperations, IEventSource, IStorageClient {
    /// <summary>
    /// Does nothing when mK rejects the request text. Otherwise a second TextBuffer built from that
    /// text goes to S with a new UploadSession, and then to request.p together with that session's
    /// SessionId().
    /// </summary>
    public async Task ResolveUploadPath(TextBuffer request) {
      if (!mK(request.x()))
        return;
      TextBuffer pathHolder = new TextBuffer();
      var metadata = new UploadSession();
      pathHolder.E(request.x());
      pathHolder.U(0, pathHolder.mF('/'));
      await S(pathHolder.x(), metadata);
      request.p(pathHolder.x(), metadata.SessionId());
    }
    public async Task UploadFile(string path, string name) {
      TextBuffer args, headers, extraHeaders, argsBuffer;
      long offset;
      int chunkOffset = 0;
      bool sessionOpened = false;

      // Resuming with progress already counted in m but with SessionId.F() at 0 fails with code
      // 609 before any header or buffer state changes, so nothing needs restoring.
      if (ResumeEnabled && ((ComponentSettings)this).m > 0 && SessionId.F() == 0)
        throw new ApiException(609, "UploadSessionId must be set before attempting to resume an upload.");
      wo();
      args = new TextBuffer();

      offset = FG(UploadOptions);
      // sessionOpened makes the finally block call FI only when M ran here.
      if ((offset > 0 || ife != null) && wQ()) {
        FB(args);
        await M(args.x(), true, UploadOptions, ife);
        sessionOpened = true;
        offset = Fr(args.x());
      }
      headers = new TextBuffer();
      extraHeaders = new TextBuffer();

      // The values from xO, ma and mz are saved so the finally block can hand them back to JG, JJ
      // and Jb after this method overrides them.
      chunkOffset = xO();

      try {
        headers.E(ma());
        extraHeaders.E(mz());
        wr();
        JJ("application/octet-stream");
        // While IsHeaderReset is true, SendRequest's finally skips wr, so the setup made here
        // lasts for the whole upload.
        IsHeaderReset = true;
        argsBuffer = new TextBuffer();
        // Only a positive offset with ResumeEnabled takes the finish route and then calls
        // SessionId.T(). An offset of 0 goes through UploadWhole even when resuming is enabled.
        if (offset > 0 && ResumeEnabled) {
          JG(0);
          await B(offset, UploadOptions, args.x());
          await H(path, name, offset, argsBuffer);
          oQ("arg", argsBuffer.x());
          await M("https://content.dropboxapi.com/2/files/upload_session/finish", 2, "");
          SessionId.T();
        } else {
          await H(path, name, offset, argsBuffer);
          oQ("arg", argsBuffer.x());
          await UploadWhole(offset, args.x());
        }
        argsBuffer = null;
      } finally {
        if (sessionOpened)
          FI(args.x());
        JJ(headers.x());
        Jb(extraHeaders.x());
        JG(chunkOffset);
        IsHeaderReset = false;
        da();
      }
    }
    /// <summary>
    /// FY on the path chooses between SendRequest with the UploadOptions bytes, marked final, and M
    /// with an empty string; wx runs either way, even on failure.
    /// </summary>
    public async Task UploadWhole(long length, string path) {
      bool exists;

      try {
        FN(length);
        exists = await FY(path);
        if (exists)
          await SendRequest("https://content.dropboxapi.com/2/files/upload", 2, UploadOptions.v(), UploadOptions.H(), true);
        else
          await M("https://content.dropboxapi.com/2/files/upload", 2, "");
      } finally {
        wx();
      }
    }
    /// <summary>
    /// When SessionId.F() is 0 a session is started with no arg; otherwise append_v2 gets a cursor
    /// with the id and m as it stood before this chunk. For 1000-byte chunks from m = 0, the first
    /// starts the session and m becomes 1000, and the second appends at offset 1000 and m becomes
    /// 2000. m grows only after the send and the session-id check succeed.
    /// </summary>
    public override async Task UploadChunk(ByteBuffer2 chunk, long offset) {
      bool isStart;
      TextBuffer cursorBuffer;
      isStart = SessionId.F() == 0;
      if (!isStart) {
        cursorBuffer = new TextBuffer();
        cursorBuffer.O("{\"cursor\":{\"session_id\":\"%s\",\"offset\":%lld}}", SessionId.x(), ((ComponentSettings)this).m);
        oQ("arg", cursorBuffer.x());
        cursorBuffer = null;
      }
      await SendRequest(isStart ? "https://content.dropboxapi.com/2/files/upload_session/start" : "https://content.dropboxapi.com/2/files/upload_session/append_v2", 2, chunk.v(), chunk.H(), isStart);
      if (isStart) {
        var created = await I("/json/session_id");
        if (!created) {
          throw new ApiException(600, "Failed to create upload session.");
        }
        SessionId.E(c());
      }
      ((ComponentSettings)this).m = ((ComponentSettings)this).m + chunk.H();
    }

    /// <summary>
    /// Always throws. The text is the bracketed error tag followed by user_message or, failing
    /// that, error_summary and a period. An invalid_root namespace id goes into PathRootBuffer for
    /// later Path-Root headers, and any parse failure swaps in a fixed message.
    /// </summary>
    public async Task ParseErrorResponse(TextBuffer errorBody) {
      TextBuffer errorText = new TextBuffer();
      B();
      try {
        base.O.B(errorBody.x());
        await base.O.pX();
        base.O.q("/json/error/.tag");
        errorText.O("Server Error [%s]", c());
        var hasUserMessage = await I("/json/user_message");
        if (hasUserMessage) {
          errorText.k(": %s", c());
        }
        else {
          var hasSummary = await I("/json/error_summary");
          if (hasSummary) {
            errorText.k(": %s", c());
            errorText.md('.');
          }
        }
        var hasInvalidRoot = await I("/json/error/invalid_root/root_namespace_id");
        if (hasInvalidRoot) {
          PathRootBuffer.E(c());
        }
      }
      catch (Exception) {
        errorText.E("Unable to parse the response error from the received data.");
      }
      // A match by ma on either access-token tag gives code 603; every other error gives 600.
      if (errorText.ma("invalid_access_token") || errorText.ma("expired_access_token")) {
        throw new ApiException(603, errorText.x());
      }
      throw new ApiException(600, errorText.x());
    }
    public async Task SendRequest(string apiUrl, int chunkSize, byte[] bodyData, int bodyLength, bool isFinalChunk) {
      TextBuffer bodyBuffer, headerBuffer, pendingBody, pendingHeaders, rootHeaders;
      // A negative bodyLength means the whole bodyData array is sent.
      if (bodyLength < 0)
        bodyLength = bodyData.Length;
      if (ContentReader.y() && !HasPendingBody && SessionIdBuffer.F() == 0) {
        if (ContentReader.W())
          await ContentReader.M(false);
        SetAccountPath(ContentReader.r());
      }
      bodyBuffer = new TextBuffer();
      headerBuffer = new TextBuffer();
      pendingBody = new TextBuffer();
      pendingHeaders = new TextBuffer();
      rootHeaders = new TextBuffer();
      try {
        // Pending path and header values are stashed and cleared here, and are put back in finally
        // only if they were non-empty.
        if (HasPendingBody) {
          pendingBody.E(GetCurrentPath());
          SetAccountPath("");
        }
        if (HasPendingHeaders) {
          pendingHeaders.E(ma());
          JJ("");
        }
        headerBuffer.E(mz());
        rootHeaders.E(mz());
        // The header is added only when HasPathRoot is set and no Path-Root header is present,
        // choosing PathRootBuffer, then NamespaceIdBuffer, then the home form. A CRLF separator
        // goes first when earlier header text exists and mx finds no trailing one.
        if (HasPathRoot && !headerBuffer.ma("Dropbox-API-Path-Root:")) {
          rootHeaders.E(mz());
          if (headerBuffer.F() > 0 && !headerBuffer.mx("\r\n")) {
            headerBuffer.x("\r\n");
          }
          if (PathRootBuffer.F() > 0) {
            headerBuffer.k("Dropbox-API-Path-Root: {\".tag\": \"root\", \"root\": \"%s\"}", PathRootBuffer.x());
          } else {
            if (NamespaceIdBuffer.F() > 0) {
              headerBuffer.k("Dropbox-API-Path-Root: {\".tag\": \"namespace_id\", \"namespace_id\": \"%s\"}", NamespaceIdBuffer.x());
            } else {
              headerBuffer.x("Dropbox-API-Path-Root: {\".tag\": \"home\"}");
            }
          }
          Jb(headerBuffer.x());
        }
        if (SelectUserBuffer.F() > 0 && !headerBuffer.ma("Dropbox-API-Select-User:")) {
          headerBuffer.E(mz());
          if (headerBuffer.F() > 0 && !headerBuffer.mx("\r\n")) {
            headerBuffer.x("\r\n");
          }
          headerBuffer.k("Dropbox-API-Select-User: %s", SelectUserBuffer.x());
          Jb(headerBuffer.x());
        }
        z(apiUrl, bodyBuffer);
        co(bodyBuffer.x());
        g(bodyData, 0, bodyLength);
        await oN(chunkSize, isFinalChunk);
      } finally {
        if (pendingBody.F() > 0) {
          SetAccountPath(pendingBody.x());
        }
        if (pendingHeaders.F() > 0) {
          JJ(pendingHeaders.x());
        }
        // Jb always gets back the rootHeaders text saved before any header was added above.
        Jb(rootHeaders.x());
        if (!IsHeaderReset)
          wr();
        wl();
        da();
      }
    }

  }
}
