using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting.Contexts;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

using Thread = System.Threading.Thread;
using Encoding = System.Text.Encoding;

namespace CloudStorage
{
    internal partial class BoxApiClient : DriveClientBase, IFileSource, IEventSource, IStorageClient
    {
        /// <summary>
        /// Fills the metadata sink with every field that has a populated datum in the JSON response to the resource request.
        /// </summary>
        /// <param name="resourceId">Id of the resource whose response is parsed.</param>
        /// <param name="sink">Receives the parsed metadata values.</param>
        /// <returns>returns nothing, asynchronously fills all represented properties in the sink.</returns>
        private async Task FetchItemAsync(String resourceId, MetadataSink sink)
        {
            var responder = new TextBuffer();
            J(resourceId + "/type");
            responder.E(c());

            // Remembers whether the type is "file_version", because the "/id" step below branches
            // on it.
            bool conditionalV = responder.mw("file_version"), conditionalC;

            // A file version is stored as type 0, the same as a file; any other type stops parsing
            // here.
            if (conditionalV || responder.mO("file")) sink.ct(0);
            else if (responder.mw("folder")) sink.ct(1);
            else throw new ApiException(600, "Couldn't parse resource; unsupported type.");

            conditionalC = await N(resourceId, "/content_created_at");
            // Each field is stored only when its path is present; date and link fields are also
            // skipped when q() is true.
            if (conditionalC && !((DriveClientBase)this).q()) sink.c(c());

            conditionalC = await N(resourceId, "/content_modified_at");
            if (conditionalC && !((DriveClientBase)this).q()) sink.J(c());

            conditionalC = await N(resourceId, "/created_by/login");
            if (conditionalC) sink.F(c());

            conditionalC = await N(resourceId, "/created_at");
            if (conditionalC && !((DriveClientBase)this).q()) sink.D(c());

            conditionalC = await N(resourceId, "/description");
            if (conditionalC) sink.y(c());

            conditionalC = await N(resourceId, "/etag");
            if (conditionalC && !((DriveClientBase)this).q()) sink.I(c());

            conditionalC = await N(resourceId, "/expires_at");
            if (conditionalC && !((DriveClientBase)this).q()) sink.p(c());

            conditionalC = await N(resourceId, "/sha1");
            if (conditionalC) sink.A(c());

            conditionalC = await N(resourceId, "/id");
            if (conditionalC)
            {
                // For a file version, the top-level id is stored through cb; for anything else it
                // is turned into a path, passing whether the type set above was 0.
                if (conditionalV) sink.cb(c());
                else sink.M(L(c(), sink.it() == 0));
            }

            conditionalC = await N(resourceId, "/modified_by/login");
            if (conditionalC) sink.W(c());

            conditionalC = await N(resourceId, "/modified_at");
            if (conditionalC) sink.z(c());

            conditionalC = await N(resourceId, "/name");
            if (conditionalC) sink.cs(c());

            conditionalC = await N(resourceId, "/owned_by/login");
            if (conditionalC) sink.cc(c());

            conditionalC = await N(resourceId, "/parent/id");
            if (conditionalC) sink.cJ(L(c(), false));

            conditionalC = await N(resourceId, "/purged_at");
            if (conditionalC && !((DriveClientBase)this).q()) sink.drg(c());

            conditionalC = await N(resourceId, "/shared_link");
            // The shared link fields are read only when "/shared_link" is present and q() is
            // false.
            if (conditionalC && !((DriveClientBase)this).q())
            {
                conditionalC = await N(resourceId, "/shared_link/url");
                if (conditionalC) sink.cD(c());

                conditionalC = await N(resourceId, "/shared_link/effective_access");
                if (conditionalC) sink.cy(Ru(c()));

                conditionalC = await N(resourceId, "/shared_link/permissions/can_download");
                if (conditionalC) sink.ce(((DriveClientBase)this).r());

                conditionalC = await N(resourceId, "/shared_link/download_url");
                if (conditionalC && !((DriveClientBase)this).q()) sink.cQ(c());

                conditionalC = await N(resourceId, "/shared_link/unshared_at");
                if (conditionalC && !((DriveClientBase)this).q()) sink.cI(c());

                conditionalC = await N(resourceId, "/shared_link/is_password_enabled");
                if (conditionalC) sink.cN(((DriveClientBase)this).r());
            }

            conditionalC = await N(resourceId, "/size");
            if (conditionalC) sink.cp(W());

            conditionalC = await N(resourceId, "/sync_state");
            if (conditionalC) sink.cA(Re(c()));

            conditionalC = await N(resourceId, "/tags");
            if (conditionalC)
            {
                JsonWriter builder = new JsonWriter();
                F(builder);
                W(builder, ",", responder);
                sink.cV(responder.x());
            }

            conditionalC = await N(resourceId, "/item_status");
            if (conditionalC) sink.cu(s("active", c()) != 0);

            conditionalC = await N(resourceId, "/trashed_at");
            if (conditionalC && !((DriveClientBase)this).q()) sink.cl(c());

            // Runs last, so a nested file version id replaces any id stored through cb earlier.
            conditionalC = await N(resourceId, "/file_version/id");
            if (conditionalC) sink.cb(c());
        }

        /// <summary>
        /// Retrieves the resource Id from the JSON response object supplied by a recent request.
        /// </summary>
        /// <param name="includeParent">Passed on when building the path of the resource from its Id.</param>
        /// <returns>Returns a path to the resource whose Id has been retrieved;
        /// otherwise throws an exception if unable to parse a resource Id from responses provided by the API.</returns>
        internal async Task<String> ResolveResourceIdAsync(bool includeParent)
        {
            String resourceIdPath;

            // A top-level id takes priority; otherwise the id of the first item in "entries" is
            // used.
            if (await I("/json/id")) resourceIdPath = L(c(), includeParent);
            else if (await N("/json/entries", "/[1]/id")) resourceIdPath = L(c(), includeParent);
            else throw new ApiException(600, "Cannot parse resource Id from response.");
            return resourceIdPath;
        }

        /// <summary>
        /// Sends a request with a JSON body to the specified path.
        /// </summary>
        /// <param name="path">Path of the request.</param>
        /// <param name="body">JSON body of the request.</param>
        private async Task SendJsonAsync(String path, String body)
        {
            // Set before the request is sent, the same way each upload page request does.
            isResumed = true;
            JJ("application/json");
            await M(path, 2, body);
            CG();
        }

        /// <summary>
        /// Collects the list of already uploaded fragments of a resumable upload, page by page, into the specified writer.
        /// </summary>
        /// <param name="writer">Receives the comma-separated list of uploaded parts.</param>
        private async Task CommitResumableUploadAsync(TextBuffer writer)
        {
            TextBuffer resumer = new TextBuffer();

            // The parts URL is built from this value, so it has to be set before any page is
            // fetched.
            oP(dmc.x(), "ResumeURL must be set before attempting to retrieve list of already uploaded fragments.");
            resumer.E(dmc.x());
            resumer.x("/parts");
            JJ("");
            // The writer is emptied first, so a repeated call never adds to an earlier list.
            writer.T();

            TextBuffer destination = new TextBuffer();
            do
            {
                // Set again on every pass, before each page request is sent.
                isResumed = true;
                // The first request carries no offset; later pages pass the buffer's current
                // contents as the offset.
                if (destination.F() > 0) oQ("offset", destination.x());
                await M(resumer.x(), 1, "");
                ((DriveClientBase)this).O.U(true);

                if (!await I("/json/entries", destination)) throw new ApiException(600, "Failed to commit resumable upload.");

                // Keeps only the text between the first '[' and the last ']' of the entries array,
                // so each page adds its bare items to the list without brackets.
                destination.U(destination.mF('[') + 1, destination.mc(']'));
                destination.c();
                // A comma goes in only once the list already holds something, so the joined result
                // never starts with a separator.
                if (writer.F() > 0) writer.L(',');
                writer.x(destination.x());

                // The loop stops once the buffer comes back empty from RR, which is the only exit
                // other than the exception above.
                await RR(destination);
            } while (destination.F() > 0);
        }
    }
}
