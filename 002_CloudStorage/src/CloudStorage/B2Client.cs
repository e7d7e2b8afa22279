/*
 * Implements uploads, part uploads, file-info writes, ranged downloads, existence checks,
 * file-info lookups and paged listings against the B2 API. Most methods first call EnsureReady.
 * Each request is then assembled on the instance before it is sent: headers, query values and the
 * target URL or API name. Responses are read from paths such as /json/fileId. Paged listings keep
 * their cursors in dhc and dhl, and keep the last mode in dht, so a later call can resume from
 * them.
 */
using System;
using System.Threading.Tasks;

namespace CloudStorage {
    internal partial class B2Client : DriveClientBase , IB2Account , IEventSource , IStorageClient {
        ////////////////////////////// File Upload //////////////////////////////

        private async Task<string> UploadFile(string bucketId, string fileName) {
            await EnsureReady();

            c(bucketId, "BucketId must be specified when calling this method.", true);
            c(fileName, "FileName must be specified when calling this method.", true);

            // A dhj of -1 turns off the size check. Otherwise a file larger than dhj goes to O and
            // its result is returned at once. For example, with dhj 100, a 150-byte file goes to
            // O, while a 100-byte file stays on the single-request path.
            if(this.dhj != -1) {
                wo();
                long fileSize = FG(dhb);

                if(fileSize > this.dhj) {
                    string fileId = await O(bucketId, fileName, fileSize);
                    return fileId;
                }
            }

            // ifh is set inside the try and cleared in the finally, so a failed send cannot leave
            // it set for later requests.
            try {
                // Force raw headers to be added to the request.
                ifh = true;
                wr();

                TextBuffer startBuilder = new TextBuffer();
                TextBuffer endBuilder = new TextBuffer();
                TextBuffer nameBuilder = new TextBuffer();

                // Create request object and call API.
                await l(bucketId, false, startBuilder, endBuilder);
                // Specify metadata
                nameBuilder.mU(fileName);
                oo("X-Bz-File-Name", nameBuilder.x());
                // When dgz is empty, the content type falls back to "b2/x-auto".
                Av(dgz.F() > 0 ? dgz.x() : "b2/x-auto");
                of("X-Bz-Info-src_last_modified_millis", dgy.x());
                FileInfoEntry currentInfo = null;
                // Walks dgt in order and adds one header per entry. Each header name is built from
                // the X-Bz-Info- prefix and the entry's B() value, and its value comes from the
                // entry's J() value.
                for(int infoIndex = 0 ; infoIndex < dgt.Count ; ++infoIndex) {
                    currentInfo = (FileInfoEntry)dgt[infoIndex];
                    ifl.E("X-Bz-Info-");
                    ifl.x(currentInfo.B());
                    nameBuilder.T();
                    nameBuilder.mU(currentInfo.J());
                    oo(ifl.x(), nameBuilder.x());
                }

                C = 2;
                // Send request, and retrieve response.
                await S(startBuilder.x(), endBuilder.x(), true);
            }
            finally {
                // Reset raw headers.
                ifh = false;
                da();
            }

            // This line is reached only when the send returns normally, because an exception from
            // S leaves the method through the finally block.
            J("/json/fileId");
            return c();
        }

        private async Task UploadPart(string multipartFileId, int partNumber) {
            await EnsureReady();

            // Only the file id is checked here; partNumber is passed through as given.
            c(multipartFileId, "MultipartFileId must be specified when calling this method.", true);

            try {
                // Force raw headers to be added to the request.
                ifh = true;
                wr();

                TextBuffer headerBuilder = new TextBuffer();
                TextBuffer bodyBuilder = new TextBuffer();

                // Create request object and call API.
                await l(multipartFileId, true, headerBuilder, bodyBuilder);
                // Specify metadata
                oE("X-Bz-Part-Number", partNumber);

                C = 2;
                // Send request, and retrieve response.
                await S(headerBuilder.x(), bodyBuilder.x(), false);
            }
            finally {
                // Reset raw headers.
                ifh = false;
                da();
            }
        }

        private async Task WriteFileInfo(string fileId, bool includeAll) {
            bool hasInfo = s("fileInfo", fileId) == 0 && dgy.F() > 0;
            // Returns before any ebf call when includeAll is false, dgt is empty and hasInfo is
            // false. When includeAll is true, the ebf sequence runs even if there is nothing to
            // write.
            if(includeAll == false && dgt.Count == 0 && hasInfo == false) return;

            await ebf.r(fileId);
            await ebf.pY();

            // src_last_modified_millis, when present, is written before the dgt entries. It is the
            // same key the upload sends as a header.
            if(hasInfo == true) await ((DriveClientBase)this).c("src_last_modified_millis", dgy.x());

            FileInfoEntry currentEntry = null;
            for(int entryIndex = 0 ; entryIndex < dgt.Count ; entryIndex++) {
                currentEntry = (FileInfoEntry)dgt[entryIndex];
                await ((DriveClientBase)this).c(currentEntry.B(), currentEntry.J());
            }

            await ebf.pD();
        }

        /////////////////////////////// Downloads ///////////////////////////////

        private async Task EnsureReady() {
            // GD is called only while dhq is empty, so later calls skip it.
            if(dhq.F() == 0) await GD();
        }

        private async Task DownloadRange(string fileName, string rangeHeader) {
            // The Range header is set before the try. wi in the finally runs even if T throws, and
            // B(dhb, true) runs only after the request succeeds.
            FV(ifl);
            of("Range", ifl.x());

            try {
                Fp(true);
                Fq(true);
                Au(rangeHeader);
                await T(fileName, 1, "", false);
            }
            finally {
                wi();
            }

            await B(dhb, true);
        }

        ////////////////////////// Getting information //////////////////////////

        private async Task<bool> FileExists(string bucketId, string fileName) {
            TextBuffer urlBuilder = new TextBuffer();
            urlBuilder.E(G.x());
            urlBuilder.x("/file/");
            urlBuilder.mU(bucketId);
            urlBuilder.L('/');
            urlBuilder.mU(fileName);

            // Any ApiException from the request yields false. Other exceptions still propagate to
            // the caller.
            try {
                await M(urlBuilder.x(), 3, "");
                return true;
            }
            catch(ApiException) {
            }
            return false;
        }

        private async Task GetFileInfo(string fileId, FileInfo options) {
            TextBuffer queryBuilder = new TextBuffer();
            E("b2_get_file_info", queryBuilder);
            oQ("fileId", fileId);

            await M(queryBuilder.x(), 1, "");
            await L("/json", options);
        }

        /////////////////////////////// Helpers ///////////////////////////////

        private async Task ListFiles(int listMode, string bucketId) {
            TextBuffer requestBuilder = new TextBuffer();
            // A call counts as a continuation only when the previous mode in dht matches and that
            // mode's cursor is non-empty: dhl for mode 2, dhc for the others. For example, a mode
            // 1 call after a mode 0 call starts fresh even though the two modes share dhc.
            bool isContinuation = dht == listMode && (listMode == 2 ? dhl.F() > 0 : dhc.F() > 0);

            // dhh is filled from t.y() only while it is empty.
            if(((ComponentCore)this).W(t.y()) > 0 && dhh.F() == 0) dhh.E(t.y());

            oQ("bucketId", bucketId);
            // Mode 1 sends the prefix under "namePrefix"; the other modes use "prefix".
            oD(listMode == 1 ? "namePrefix" : "prefix", dhh.x());

            switch(listMode) {
            case 0: //ListFilesInFolder
                E("b2_list_file_names", requestBuilder);
                oD("delimiter", dha.x());
                S(a != -1, "maxFileCount", a);
                if(isContinuation) oQ("startFileName", dhc.x());
                break;
            case 1: //ListUnfinishedUploads
                E("b2_list_unfinished_large_files", requestBuilder);
                if(isContinuation) oQ("startFileId", dhc.x());
                break;
            case 2: //ListFileVersions
                E("b2_list_file_versions", requestBuilder);
                oD("delimiter", dha.x());
                S(a != -1, "maxFileCount", a);
                if(isContinuation) {
                    JsonWriter startParts = new JsonWriter();
                    // dhl holds a file name and, optionally, a file id joined by "<#[|]#>", as
                    // written below for mode 2. startFileId is added only when the split yields
                    // two parts.
                    q(dhl.x(), "<#[|]#>", startParts);
                    oQ("startFileName", startParts.eh(0));
                    I(startParts.x() == 2, "startFileId", startParts.eh(1));
                }
                break;
            }

            await M(requestBuilder.x(), 1, "");

            // Earlier results in dgs are kept only when b is set, the mode is unchanged and this
            // is a continuation. Every other combination clears them.
            if(!(((ComponentSettings)this).b && dht == listMode) || !isContinuation) dgs.Clear();

            await ListFilesAsync();

            switch(listMode) {
            case 0: //ListFilesInFolder
                // When the response has no next value, the cursor is cleared. The next call then
                // starts over instead of continuing.
                if(!await v("/json/nextFileName", true, dhc)) dhc.T();
                break;
            case 1: //ListUnfinishedUploads
                if(!await v("/json/nextFileId", true, dhc)) dhc.T();
                break;
            case 2: //ListFileVersions
                // The next file id is appended after the separator only when it is present and q()
                // is false. This gives the two-part cursor that is read back at the top of the
                // method.
                if(await v("/json/nextFileName", true, dhl)) {
                    if(await I("/json/nextFileId") && q() == false) {
                        dhl.x("<#[|]#>");
                        dhl.x(c());
                    }
                }
                else dhl.T();
                break;
            }

            // dht is updated only after a successful request, so a failed call leaves the previous
            // mode in place.
            dht = listMode;
        }

        private async Task ListAllVersions(string bucketId, string prefix, JsonWriter fileIds) {
            TextBuffer requestBuilder = new TextBuffer();
            TextBuffer startNameBuilder = new TextBuffer();
            TextBuffer startIdBuilder = new TextBuffer();
            E("b2_list_file_versions", requestBuilder);

            // The request is built once, and each pass adds the same parameters plus the current
            // cursors. On the first pass both cursors are empty.
            do {
                oQ("bucketId", bucketId);
                ol("maxFileCount", 10000);
                oQ("prefix", prefix);
                oD("startFileName", startNameBuilder.x());
                oD("startFileId", startIdBuilder.x());

                await M(requestBuilder.x(), 1, "");

                J("/json/files");
                int fileCount = ((DriveClientBase)this).p();
                // Result indexes run from 1 to fileCount. Only entries for which s(prefix,
                // fileName) returns 0 have their fileId added to fileIds.
                for(int index = 1 ; index <= fileCount ; index++) {
                    Q("/json/files", index, "/fileName");
                    if(s(prefix, c()) == 0) {
                        Q("/json/files", index, "/fileId");
                        fileIds.ed(c());
                    }
                }

                // Each cursor is cleared when the response lacks its next value. The loop ends
                // once both cursors are empty.
                if(!await v("/json/nextFileName", true, startNameBuilder)) startNameBuilder.T();
                if(!await v("/json/nextFileId", true, startIdBuilder)) startIdBuilder.T();
            } while(startNameBuilder.F() > 0 || startIdBuilder.F() > 0);
        }
    }
}
