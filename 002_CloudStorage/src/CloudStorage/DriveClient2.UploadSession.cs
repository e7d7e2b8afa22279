/*
 * Creates Microsoft Graph upload sessions, uploads item content and looks up the drive root id,
 * all through the shared request state of DriveClient2. UploadContent picks a route by byte count:
 * a nonzero count goes through CreateUploadSession and then a ranged or resumed transfer, and zero
 * goes through one request to the item's "content" path. Both upload methods change shared
 * headers, the ifh flag and the chunk size, and put them back in finally blocks.
 */
using System;
using System.Threading.Tasks;

namespace CloudStorage
{
    internal partial class DriveClient2 : DriveClientBase, IDriveListener, IEventSource, IStorageClient
    {
        private async Task CreateUploadSession(ResourceInfo Sink, bool IsPending)
        {
            // ValuePathBuilder and ChildPathBuilder start from the same mz() value.
            // ValuePathBuilder collects extra header lines for the request, and ChildPathBuilder
            // keeps the unchanged copy that is put back afterwards.
            TextBuffer PathBuilder = new TextBuffer();
            TextBuffer ValuePathBuilder = new TextBuffer();
            TextBuffer ChildPathBuilder = new TextBuffer();
            ChildPathBuilder.E(mz());
            ValuePathBuilder.E(mz());
            // A non-empty header block gets a trailing CRLF first, so the If-Match line starts on
            // its own line.
            if (ValuePathBuilder.F() > 0 && !ValuePathBuilder.mx("\r\n"))
            {
                ValuePathBuilder.x("\r\n");
            }
            // If-Match is sent only for existing items whose Sink.v() value gives a positive W
            // result, never for pending ones.
            if (!IsPending && ((ComponentCore)this).W(Sink.v()) > 0)
            {
                ValuePathBuilder.k("If-Match: %s\r\n", Sink.v());
            }
            // Pending items are addressed by name, the same Sink.c() later written as "name".
            // Existing items are addressed by Sink.FF() through BuildItemPathById.
            if (IsPending)
            {
                BuildSelectedItemPath("createUploadSession", Sink.c(), PathBuilder);
            }
            else
            {
                BuildItemPathById("createUploadSession", "", Sink.FF(), PathBuilder);
            }
            SetConflictBehavior();
            v();
            await ebf.pY();
            await ebf.r("item");
            await ebf.pY();
            // Pending items use the configured conflictBehavior, while existing items are always
            // sent "replace".
            await ebf.J("@microsoft.graph.conflictBehavior", IsPending ? conflictBehavior.x() : "replace", 2);
            if (IsPending)
            {
                await ebf.J("name", Sink.c(), 2);
                // fileSystemInfo is written only when createdBy or lastModified is non-empty, and
                // then both timestamps are written.
                if (createdBy.F() > 0 || lastModified.F() > 0)
                {
                    await ebf.r("fileSystemInfo");
                    await ebf.pY();
                    await n("createdDateTime", createdBy.x(), 2);
                    await n("lastModifiedDateTime", lastModified.x(), 2);
                    await ebf.pD();
                }
            }
            // These two calls close the two nesting levels opened around "item".
            await ebf.pD();
            await ebf.pD();
            // The finally block puts back the unchanged header value even if the request throws,
            // so If-Match does not stay on later requests.
            try
            {
                Jb(ValuePathBuilder.x());
                await M(PathBuilder.x(), 2, ebf.J());
            }
            finally
            {
                Jb(ChildPathBuilder.x());
            }
            // The response must contain both expirationDateTime and uploadUrl, or error 600 is
            // thrown. If expirationDateTime is missing, uploadUrl is not checked. The uploadUrl
            // check uses mimeType, which UploadContent treats as the resume URL.
            bool IsReady = await I("/json/expirationDateTime", expirationDateTime);
            bool IsActive = !IsReady;
            if (IsActive || !await I("/json/uploadUrl", mimeType))
            {
                throw new ApiException(600, "Failed to create upload session.");
            }
        }

        private async Task UploadContent(ResourceInfo Item, bool ForceResume)
        {
            // In resume mode (R set and m positive), an empty resume URL fails with 609 before any
            // state is changed.
            if (((ComponentSettings)this).R && ((ComponentSettings)this).m > 0L)
            {
                if (mimeType.F() == 0)
                {
                    throw new ApiException(609, "ResumeURL must be set before attempting to resume an upload.");
                }
            }
            wo();
            TextBuffer ResumeHeaders = new TextBuffer();
            bool ResumeAttempted = false;
            long UploadedBytes = FG(contentBytes);
            // Nothing is sent unless Item.FT() is zero and there is either a nonzero byte count or
            // ForceResume.
            if (Item.FT() == 0 && (UploadedBytes != 0L || ForceResume))
            {
                // After a resume request, UploadedBytes is recomputed from the returned headers,
                // and ResumeAttempted makes the finally block call FI.
                if ((UploadedBytes > 0L || ife != null) && wQ())
                {
                    FB(ResumeHeaders);
                    await M(ResumeHeaders.x(), true, contentBytes, ife);
                    ResumeAttempted = true;
                    UploadedBytes = Fr(ResumeHeaders.x());
                }
                TextBuffer ContentHeaders = new TextBuffer();
                TextBuffer CleanupHeaders = new TextBuffer();
                // The chunk size is saved because the R path sets it to 0 through JG(0).
                int SavedChunkSize = xO();
                try
                {
                    ContentHeaders.E(ma());
                    CleanupHeaders.E(mz());
                    wr();
                    this.ifh = true;
                    if (UploadedBytes != 0L)
                    {
                        // A new session is created unless resume mode already supplies the upload
                        // URL.
                        if (!(((ComponentSettings)this).R && ((ComponentSettings)this).m > 0L))
                        {
                            await CreateUploadSession(Item, ForceResume);
                        }
                        JJ("application/octet-stream");
                        if (((ComponentSettings)this).R)
                        {
                            JG(0);
                            await B(UploadedBytes, contentBytes, ResumeHeaders.x());
                        }
                        else
                        {
                            await UploadRange(UploadedBytes, ResumeHeaders.x());
                            // This return still runs the outer finally, so headers and flags are
                            // put back.
                            return;
                        }
                    }
                    else
                    {
                        // With zero uploaded bytes the content goes in one request to the
                        // "content" path, addressed by name, with the conflict behavior as a query
                        // value.
                        TextBuffer BodyHeaders = new TextBuffer();
                        BuildSelectedItemPath("content", Item.c(), BodyHeaders);
                        SetConflictBehavior();
                        oQ("@microsoft.graph.conflictBehavior", conflictBehavior.x());
                        JJ("application/octet-stream");
                        try
                        {
                            FN(0L);
                            await M(BodyHeaders.x(), 5, "");
                        }
                        finally
                        {
                            wx();
                        }
                    }
                }
                finally
                {
                    // Whatever the outcome, this block puts back the headers, the chunk size and
                    // ifh, and then calls da.
                    if (ResumeAttempted)
                    {
                        FI(ResumeHeaders.x());
                    }
                    JJ(ContentHeaders.x());
                    Jb(CleanupHeaders.x());
                    JG(SavedChunkSize);
                    this.ifh = false;
                    da();
                }
            }
        }

        public async Task ResolveRootId(TextBuffer ResultBuffer)
        {
            // Only when the buffer passes the mm check against "root" is the drive root queried
            // with $select=id, and its id written into ResultBuffer.
            if (ResultBuffer.mm("root"))
            {
                TextBuffer PathHeaders = new TextBuffer();
                AppendDriveSegment(PathHeaders);
                PathHeaders.x("/root");
                oQ("$select", "id");
                await M(PathHeaders.x(), 1, "");
                J("/json/id");
                ResultBuffer.E(c());
            }
        }
    }
}
