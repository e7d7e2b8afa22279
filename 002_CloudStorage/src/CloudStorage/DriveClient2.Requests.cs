/*
 * Builds and sends the client's upload and item-update requests to a Microsoft Graph style drive,
 * and turns error responses into exceptions. UploadChunk and UploadRange set a Content-Range,
 * switch on the three shared request flags, and then send bytes through SendContent. The field m
 * carries the next chunk's start offset from one UploadChunk call to the next. UpdateItem either
 * writes list-item fields or sends a JSON item patch, and RaiseServerError parses an error body
 * into an ApiException.
 */
namespace CloudStorage
{
    using System;
    using System.Threading.Tasks;

    internal partial class DriveClient2 : DriveClientBase, IDriveListener, IEventSource, IStorageClient
    {
        public async Task UploadChunk(ByteBuffer2 stream, long nextOffset)
        {
            // These flags are set before SendContent reads isResumable, so the chunk goes out
            // without the stored authorization value.
            isResumable = useCustomBase = encodeQueryValues = true;
            // The range runs from the current position m to the chunk's last byte, with nextOffset
            // as the third value. With m=0 and a 320-byte buffer, the range is 0 to 319.
            SetContentRangeHeader(m, m + stream.H() - 1, nextOffset);
            await SendContent(mimeType.x(), 5, stream.v(), stream.H(), true);
            // m advances only after the send returns, so a send that throws leaves the position at
            // the old chunk start.
            m = nextOffset;
            var response = new TextBuffer();
            response.E(xw());
            if (response.ma("202"))
                ParseUploadResponse();
        }

        public async Task UpdateItem(DriveItemRecord item)
        {
            var query = new TextBuffer();
            var headers = new TextBuffer();
            var logBuffer = new TextBuffer();
            var fields = new TextBuffer();

            logBuffer.E(mz());
            headers.E(mz());
            // The header text must end in CRLF so that an If-Match line added later starts on its
            // own line.
            if ((headers.F() > 0) && !headers.mx("\r\n"))
            {
                headers.x("\r\n");
            }

            // This branch is taken only when eqw is set, both identifiers are non-empty and
            // responseHeaders holds entries. It looks up the list id first, then posts the stored
            // fields.
            if (eqw && (siteIdentifier.F() > 0) && (drivePath.F() > 0) && (responseHeaders.x() > 0))
            {
                AppendDriveSegment(query);
                query.x("?select=id,list&expand=list");
                await M(query.x(), 1, "");
                var itemId = new TextBuffer();
                var hasId = await N("/json", "/list/id");
                if (hasId)
                {
                    itemId.E(c());
                }

                query.O("/sites/%s/lists/%s/items/%s/fields", siteIdentifier.x(), itemId.x(), drivePath.x());
                v();
                await ebf.pY();

                // responseHeaders holds alternating name and value entries, so the loop steps by
                // two and writes each pair as one JSON property.
                for (var index = 0; index < responseHeaders.x(); index += 2)
                {
                    await ebf.J(responseHeaders.eh(index), responseHeaders.eh(index + 1), 2);
                }

                await ebf.pD();
                // The pending field pairs are cleared once they are written, so a later call does
                // not send them again.
                responseHeaders.O();
            }
            else
            {
                if (W(item.v()) > 0)
                {
                    // A non-empty value from item.v() becomes an If-Match header, which makes the
                    // update conditional on that value.
                    headers.k("If-Match: %s\r\n", item.v());
                }

                BuildItemPathById("", item.r(), item.FF(), query);
                SetConflictBehavior();
                v();
                await ebf.pY();
                await ebf.J("@microsoft.graph.conflictBehavior", conflictBehavior.x(), 2);
                await ebf.J("name", item.c(), 2);
                await n("description", item.E(), 2);
                fields.E(item.x());
                await ResolveRootId(fields);

                // A resolved parent id wins over a path. A path is built under /drive/root: only
                // when no id is found.
                if (fields.F() > 0)
                {
                    await ebf.r("parentReference");
                    await ebf.pY();
                    await ebf.J("id", fields.x(), 2);
                    await ebf.pD();
                }
                else if (W(item.Fi()) > 0)
                {
                    fields.E("/drive/root:");
                    fields.x(item.Fi());
                    await ebf.r("parentReference");
                    await ebf.pY();
                    await ebf.J("path", fields.x(), 2);
                    await ebf.pD();
                }

                if ((createdBy.F() > 0) || (lastModified.F() > 0))
                {
                    await ebf.r("fileSystemInfo");
                    await ebf.pY();
                    await n("createdDateTime", createdBy.x(), 2);
                    await n("lastModifiedDateTime", lastModified.x(), 2);
                    await ebf.pD();
                }

                await ebf.pD();
            }

            // The finally block puts back the header text captured before the If-Match line was
            // added, even when the request throws.
            try
            {
                Jb(headers.x());
                await M(query.x(), 7, ebf.J());
            }
            finally
            {
                Jb(logBuffer.x());
            }

            // The timestamps sent in fileSystemInfo are also passed to the item after a successful
            // request.
            if (createdBy.F() > 0)
            {
                item.J(createdBy.x());
            }

            if (lastModified.F() > 0)
            {
                item.F(lastModified.x());
            }
        }

        public async Task UploadRange(long offset, string itemPath)
        {
            // The range covers bytes 0 to offset-1 out of offset, so an offset of 1000 gives 0 to
            // 999.
            SetContentRangeHeader(0, offset - 1, offset);
            var exists = await FY(itemPath);

            // When the item exists and there is nothing to send, no request is made and no cleanup
            // is needed.
            if (exists && (contentBytes.H() == 0))
            {
                return;
            }

            try
            {
                FN(offset);
                isResumable = useCustomBase = encodeQueryValues = true;

                if (exists)
                {
                    await SendContent(mimeType.x(), 5, contentBytes.v(), contentBytes.H(), true);
                }
                else
                {
                    await M(mimeType.x(), 5, "");
                }
            }
            finally
            {
                wx();
            }
        }

        public async Task SendContent(string name, int count, byte[] content, int length, bool isFinal)
        {
            // A negative length means the whole content array is sent.
            if (length < 0)
            {
                length = content.Length;
            }

            if (!isResumable && (accessToken.F() > 0) && (base.df().Length == 0))
            {
                base.jQ(accessToken.x());
            }

            if (authClient.y() && !isResumable && (accessToken.F() == 0))
            {
                if (authClient.W())
                {
                    await authClient.M(false);
                }

                base.jQ(authClient.r());
            }

            var headerBuffer = new TextBuffer();
            var savedText = new TextBuffer();

            try
            {
                // Resumable requests go out without the stored authorization value. It is saved
                // here and restored in finally only if it was non-empty.
                if (isResumable)
                {
                    savedText.E(base.df());
                    base.jQ("");
                }

                BuildRequestUrl(name, headerBuffer);
                co(headerBuffer.x());
                g(content, 0, length);
                await oN(count, isFinal);
            }
            finally
            {
                if (savedText.F() > 0)
                {
                    base.jQ(savedText.x());
                }

                if (!ifh)
                {
                    wr();
                }

                wl();
                da();
            }
        }

        public async Task RaiseServerError(TextBuffer request)
        {
            var k = new TextBuffer();

            B();

            try
            {
                O.B(request.x());
                await O.pX();
                k.E("Server Error");

                bool hasCode = await I("/json/error/code");

                if (hasCode)
                {
                    k.k(" [%s]: ", c());
                }
                else
                {
                    k.x(": ");
                }

                O.q("/json/error/message");
                k.x(O.T());
            }
            catch (Exception)
            {
                k.E("Unable to parse the response error from the received data.");
            }

            // Any of these three markers in the message yields code 603, and every other error
            // yields 600. The method throws in every case.
            if (k.ma("accessDenied") || k.ma("unauthenticated") || k.ma("Unauthorized"))
            {
                throw new ApiException(603, k.x());
            }
            throw new ApiException(600, k.x());
        }
    }
}
