/*
 * Blob and container operations for BlobClient. Each method checks its arguments, builds a request
 * path into a TextBuffer through v, adds query parameters through oQ and headers through of or oo,
 * and then awaits M. AppendBlockAsync and CreateBlobAsync may instead send through the
 * two-argument CreateContainerAsync overload or through PutPageAsync. Instance fields such as cvj,
 * cvx, cvr, cvl and cwi are read by many methods, so their values at call time shape each request.
 * BatchDeleteAsync builds a multipart/mixed body of raw DELETE subrequests, one for each parsed
 * blob name and no more than 256.
 */
using System;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace CloudStorage {
    internal partial class BlobClient : StorageClientBase, IComponentHost, IEventSource, IStorageClient {
        async Task SetBlobNameAsync(string containerName, string blobName) {
            this.I(this.u, containerName, blobName, false);
        }

        async Task CommitAsync() {
            // cwq.M(true) is awaited first so that oK only receives cwq.r() after that call has
            // finished.
            await cwq.M(true);
            oK(cwq.r());
        }

		// <summary>
		// Appends a block to an append blob.
		// </summary>
		// <param name="blobName">The name of the target append blob.</param>
        async Task AppendBlockAsync(string blobName) {
            BB();
            c(blobName, "AppendBlob must be specified when calling this method.", true);
            TextBuffer request = new TextBuffer();
            v(cvj.x(), blobName, request);
            oQ("comp", "appendblock");
            of("x-ms-lease-id", cvx.x());
            of("If-Match", cvr.x());
            // When cvl is non-empty the block comes from that copy source, and a source range is
            // added only if iew is also non-empty. That header is "bytes=" followed by the text of
            // iew.
            if(cvl.F() > 0) {
                oo("x-ms-copy-source", cvl.x());
                if(iew.F() > 0) {
                    ifl.E("bytes=");
                    ifl.x(iew.x());
                    oo("x-ms-source-range", ifl.x());
                }
                await M(request.x(), 5, "");
            }
            else
                await CreateContainerAsync(request.x(), false);
        }

		// <summary>
		// Clears a range of pages in order to free the space in a page blob.
		// </summary>
		// <param name="blobName">The name of the page blob.</param>
		// <param name="byteOffset">The offset of a page, which is measured in number of bytes from the beginning of the page blob. Must be a multiple of 512.</param>
		// <param name="pageCount">The number of pages to be cleared. Must be greater than 0.</param>
        async Task ClearPagesAsync(string blobName, long byteOffset, long pageCount) {
            BB();
            c(blobName, "PageBlob must be specified when calling this method.", true);
            // Offsets must fall on a 512-byte boundary, so 1000 is rejected and 1024 is accepted.
            if (byteOffset < 0 || (byteOffset % 512) != 0) {
                throw new ApiException(202, "ByteOffset must be greater than or equal to 0, and a multiple of 512.");
            }

            if(pageCount < 1) {
                throw new ApiException(202, "PageCount must be greater than or equal to 1.");
            }

            TextBuffer request = new TextBuffer();
            // The end offset is inclusive. For example, byteOffset 1024 with pageCount 2 gives
            // 1024 + 1024 - 1 = 2047, so the range header is bytes=1024-2047.
            long endOffset = byteOffset + (pageCount * 512) - 1;

            v(cvj.x(), blobName, request);
            oQ("comp", "page");
            oo("x-ms-page-write", "clear");

            ifl.O("bytes=%lld-%lld", byteOffset, endOffset);
            oo("x-ms-range", ifl.x());

            of("x-ms-lease-id", cvx.x());
            of("If-Match", cvr.x());
            await M(request.x(), 5, "");
        }

		// <summary>
		// Asynchronously copies a blob to a destination within the storage account.
		// </summary>
		// <param name="sourceBlob">The name of the source blob.</param>
		// <param name="destBlob">The name of the destination blob.</param>
		// <param name="destContainer">The destination container. Performing a copy operation against another container overrides the Container property.</param>
        async Task<string> CopyBlobAsync(string sourceBlob, string destBlob, string destContainer = "") {
            // Without cvl, the source is a blob in the cvj container and must be named. With cvl
            // set, no source name is needed, but a destination container must still come from
            // either cvj or destContainer.
            if (cvl.F() == 0) {
                BB();
                c(sourceBlob, "SrcBlob must be specified when calling this method.", true);
            }
            else if (cvj.F() == 0 && ((ComponentCore)this).W(destContainer) == 0) {
                throw new ApiException(202, "The destination container must be specified using the Container property or DestContainer when CopySourceURL is set.");
            }

            c(destBlob, "DestBlob must be specified when calling this method.", true);
            TextBuffer request = new TextBuffer();
            if (cvl.F() > 0) {
                oo("x-ms-copy-source", cvl.x());
            }
            else {
                // cwm is forced to true only while v builds the source path. The finally block
                // restores the caller's value even if v throws.
                bool savedWriteFlag = cwm;
                cwm = true;
                try { 
                    v(cvj.x(), sourceBlob, request);
                } finally {
                    cwm = savedWriteFlag;
                }

                // When cwi is non-empty, ?snapshot= and the value of cwi are appended to the
                // source path, so the copy reads that snapshot.
                if (cwi.F() > 0) {
                    request.x("?snapshot=");
                    request.mU(cwi.x());
                }
                
                oo("x-ms-copy-source", request.x());
            }

            // A non-empty destContainer takes precedence over cvj for the destination path.
            ifl.E(((ComponentCore)this).W(destContainer) > 0 ? destContainer : cvj.x());
            ifl.J();

            v(ifl.x(), destBlob, request);
            of("x-ms-lease-id", cvx.x());
            // Metadata headers from cvb are added only when cwe is set.
            if (cwe) {
                AppendMetadataHeaders(cvb);
            }

            // When ieu is false, If-None-Match: * makes the request conditional on the destination
            // not existing yet. Otherwise the request is conditioned on the value of cvr through
            // If-Match.
            if (!ieu) {
                oo("If-None-Match", "*");
            }
            else {
                of("If-Match", cvr.x());
            }

            await M(request.x(), 5, "");
            Bn();
            // Returns d.x() only when cvn.mw("pending") is true after Bn runs, and an empty string
            // otherwise.
            return (cvn.mw("pending")) ? d.x() : "";
        }

		// <summary>
		// Creates a blob in the specified container.
		// </summary>
		// <param name="blobName">The name of the blob to create.</param>
		// <param name="blobType">Specifies the type of blob to create.</param>
		// <param name="pageBlobSize">The size of a page blob; must be a multiple of 512.</param>
        async Task CreateBlobAsync(string blobName, int blobType = 0, long pageBlobSize = 0) {
            BB();
            c(blobName, "Blob must be specified when calling this method.", true);
            // A copy source is allowed only with blobType 0, which the message calls BlockBlob.
            // This check runs before the range check, so blobType 5 with cvl set reports the
            // BlockBlob error.
            if (cvl.F() > 0 && blobType != 0) {
                throw new ApiException(202, "When creating a blob from url, the blob type must be BlockBlob.");
            }

            if (blobType < 0 || blobType > 2) {
                throw new ApiException(202, "BlobType must be 0, 1, or 2.");
            }

            long dataSize;

            if (blobType == 1) {
                // For blobType 1 the size must be a non-negative multiple of 512, so 0 and 1024
                // pass and 1000 fails.
                if (pageBlobSize < 0 || (pageBlobSize % 512) != 0) {
                    throw new ApiException(202, "When creating a page blob, PageBlobSize must be greater than or equal to 0, and a multiple of 512.");
                }
            }

            dataSize = 0;

            if (blobType == 0 && cvl.F() == 0) {
                wo();
                dataSize = FG(cvf);
                // 5368709120 is 5 × 1024³ bytes, the 5 GB named in the message. The limit is
                // enforced only when cwh is -1.
                if (cwh == -1 && dataSize > 5368709120) {
                    TextBuffer errorRequest = new TextBuffer();
                    errorRequest.E("When performing a direct upload,  upload data size cannot be greater than ");
                    errorRequest.H(5);
                    errorRequest.x(" GB.");
                    throw new ApiException(202, errorRequest.x());
                }

                // When m is positive, control passes straight to PutPageAsync and no blob-type
                // request is sent from here.
                if(((ComponentSettings)this).m > 0) {
                    await PutPageAsync(blobName, dataSize);
                    return;
                }
            }

            TextBuffer request = new TextBuffer();

            v(cvj.x(), blobName, request);
            WriteBlobType(blobType, ifl);

            oo("x-ms-blob-type", ifl.x());
            of("x-ms-lease-id", cvx.x());

            if (blobType == 1) {
                ov("x-ms-blob-content-length", pageBlobSize);
            }

            if (cwd) {
                AppendMetadataHeaders(cvb);
            }

            if (!ieu) {
                oo("If-None-Match", "*");
            }
            else {
                of("If-Match", cvr.x());
            }

            // cvq.T() runs before any send, and cvq.E receives FZ("ETag") only after the awaited
            // calls return.
            cvq.T();
            if(blobType == 0) {
                // For type 0 with a copy source, only the single request is sent, and the ETag is
                // stored before the early return.
                if(cvl.F()>0) {
                    oo("x-ms-copy-source", cvl.x());
                    await M(request.x(), 5, "");
                    cvq.E(FZ("ETag"));
                    return;
                }
                else if (dataSize <= cwh || cwh == -1) {
                    await M(request.x(), 5, "");
                    await PutPageAsync(blobName, dataSize);
                }
                else {
                    await CreateContainerAsync(request.x(), true);
                }
            }
            else {
                // Types 1 and 2 send only the header request, carrying no data.
                await M(request.x(), 5, "");
            }
            cvq.E(FZ("ETag"));
        }

		// <summary>
		// Creates the current container.
		// </summary>
		async Task CreateContainerAsync() {
			BB();
			var request = new TextBuffer();
			v(cvj.x(), "", request);
			// restype=container makes this a container-level request, with an empty blob name
			// passed to v.
			oQ("restype", "container");
			if(cwd) {
				AppendMetadataHeaders(cvb);
			}

			await M(request.x(), 5, "");
		}

		// <summary>
		// Creates a read-only snapshot of a blob.
		// </summary>
		// <param name="blobName">The name of the blob to snapshot.</param>
		async Task<string> CreateSnapshotAsync(string blobName) {
			BB();
			c(blobName, "Blob must be specified when calling this method.", true);
			TextBuffer request = new TextBuffer();
			v(cvj.x(), blobName, request);

			oQ("comp", "snapshot");

			of("x-ms-lease-id", cvx.x());
			of("If-Match", cvr.x());
			// Metadata is attached to the snapshot only when cwg is set.
			if(cwg) {
				AppendMetadataHeaders(cvb);
			}

			await M(request.x(), 5, "");
			// The returned string is the value FZ gives for x-ms-snapshot, read after M completes.
			return FZ("x-ms-snapshot");
		}

		// <summary>
		// Marks the specified blob or blob snapshot for deletion.
		// </summary>
		// <param name="blobName">The name of the blob to delete.</param>
		// <param name="deleteAction">Specifies how to delete a blob that has snapshots.</param>
		async Task DeleteBlobAsync(string blobName, int deleteAction = 0) {
			BB();
			c(blobName, "Blob must be specified when calling this method.", true);
			// deleteAction is validated only when cwi is empty. With cwi set, the snapshot query
			// is sent and deleteAction is ignored even if it is out of range.
			if (cwi.F() == 0) {
				if (deleteAction < 0 || deleteAction > 2) {
					throw new ApiException(202, "DeleteAction must be 0, 1, or 2.");
				}
			}

			TextBuffer request = new TextBuffer();
			v(cvj.x(), blobName, request);
			of("x-ms-lease-id", cvx.x());
			of("If-Match", cvr.x());
			if(cwi.F()>0) {
				oQ("snapshot", cwi.x());
			}
			else if(deleteAction > 0) {
				// 1 maps to "only" and 2 to "include", while 0 sends no snapshot header.
				oo("x-ms-delete-snapshots", deleteAction == 1 ? "only" : "include");
			}

			// When cwn is set, deletetype=permanent is added to the query.
			if(cwn) {
				oQ("deletetype", "permanent");
			}

			await M(request.x(), 6, "");
		}

		async Task DeleteContainerAsync() {
			// The container in cvj is deleted with the same lease and If-Match headers that the
			// blob operations use.
			BB();
			TextBuffer request = new TextBuffer();
			v(cvj.x(), "", request);
			oQ("restype", "container");
			of("x-ms-lease-id", cvx.x());
			of("If-Match", cvr.x());
			await M(request.x(), 6, "");
		}

		// <summary>
		// Batch delete blobs/blob snapshots.
		// </summary>
		// <param name="containerName">A list of blobs to delete.</param>
		// <param name="deleteAction">Specifies how to delete a blob that has snapshots.</param>
		async Task BatchDeleteAsync(string containerName, int deleteAction = 0) {
			BB();
			c(containerName, "Blob list must be specified when calling this method.", true);
			if (deleteAction < 0 || deleteAction > 2) {
				throw new ApiException(202, "DeleteAction must be 0, 1, or 2.");
			}

			NameValueList blobNames = new NameValueList();
			TextBuffer urlBuilder = new TextBuffer();
			// containerName holds the blob list text. ParseBlobList fills blobNames, and each item
			// is read back as a TextBuffer.
			ParseBlobList(containerName, blobNames);
			// Both an empty list and one over 256 names are rejected before any request is built.
			// For example, 300 names gives the message with 256 and 300.
			if (blobNames.Count == 0) {
				throw new ApiException(202, "Batch delete at least one target blob");
			}
			if (blobNames.Count > 256) {
				urlBuilder.O("Each batch delete request supports a maximum of %d subrequests, but was %d.", 256, blobNames.Count);
				throw new ApiException(202, urlBuilder.x());
			}
			TextBuffer containerRequest = new TextBuffer();
			string containerPath = cvj.x();
			v(containerPath, "", containerRequest);
			oQ("restype", "container");
			oQ("comp", "batch");
			BatchRequest batchBody = new BatchRequest(null, bcm);
			batchBody.k(blobNames.Count);
			batchBody.JB("multipart/mixed");
			for (int index = 0; index < blobNames.Count; index++) {
				TextBuffer blobItem = (TextBuffer)blobNames[index];
				NameValueList subHeaders = new NameValueList();
				NameValueList subParams = new NameValueList();
				TextBuffer authorization = new TextBuffer();
				TextBuffer subUrl = new TextBuffer();
				TextBuffer queryString = new TextBuffer();
				TextBuffer dateValue = new TextBuffer();
				TextBuffer subRequest = new TextBuffer();
				// Each part is declared as application/http, and its text is a raw request: DELETE
				// /container/, then what SignatureBuilder.F writes for the blob, the optional
				// query, HTTP/1.1, and then the header lines.
				batchBody.cp().Add(batchBody.cu());
				batchBody.r(index, "application/http");
				batchBody.A(index, 4);
				// The permanent flag goes into both subParams and the request text, so N is given
				// the same query that the subrequest line carries.
				if (cwn) {
					I(subParams, "deletetype", "permanent", false);
					queryString.E("?deletetype=permanent");
				}
				subRequest.k("DELETE /%s/", containerPath);
				CloudStorage.SignatureBuilder.F(blobItem.x(), subRequest);
				subRequest.k("%s HTTP/1.1\r\n", queryString.x());
				if (deleteAction > 0) {
					string snapshotsOption = deleteAction == 1 ? "only" : "include";
					subRequest.k("x-ms-delete-snapshots: %s\r\n", snapshotsOption);
					I(subHeaders, "x-ms-delete-snapshots", snapshotsOption, false);
				}
				v(containerPath, blobItem.x(), subUrl);
				// N receives the parameters and headers gathered so far and fills authorization.
				// After it runs, the loop below copies the first x-ms-date found in subHeaders
				// into the request text.
				N(6, subUrl.x(), subParams, subHeaders, true, authorization);
				for (int headerIndex = 0; headerIndex < subHeaders.Count; headerIndex++) {
					NameValuePair header = (NameValuePair)subHeaders[headerIndex];
					if (((ComponentCore)this).s(header.F(), "x-ms-date") == 0) {
						dateValue.E(header.E());
						subRequest.k("x-ms-date: %s\r\n", header.E());
						break;
					}
				}

				subRequest.k("Authorization: %s\r\n", authorization.x());
				subRequest.x("Content-Length: 0\r\n");
				// Each subrequest ends with Content-Length: 0 because a delete carries no body.
				batchBody.y(index, subRequest.O());
			}

			TextBuffer headers = new TextBuffer();
			// cs must finish before cy and ce are read. Only the first Content-Type part is copied
			// onto the outer request.
			await batchBody.cs();
			headers.T(batchBody.cy());
			NameValueList parts = batchBody.ce();
			for (int partIndex = 0; partIndex < parts.Count; partIndex++) {
				HeaderEntry part = (HeaderEntry)parts[partIndex];
				if (part.r("Content-Type")) {
					oo(part.J(), part.U());
					break;
				}
			}

			await M(containerRequest.x(), 2, headers.x());
			// rd receives the same blobNames list after the batch request returns.
			await rd(blobNames);
		}
	}
}
