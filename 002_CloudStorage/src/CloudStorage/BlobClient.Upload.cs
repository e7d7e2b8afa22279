/*
 * Uploads blob data as blocks or pages and reads container listings from XML results.
 * AppendBytesAsync asks mK for a block id, sends the chunk through ComputeSignatureAsync, and adds
 * its length to the running total m. PutPageAsync sends any remaining range when m is below the
 * target length, commits the block list and resets m. ComputeSignatureAsync and
 * CreateContainerAsync both send through WriteChunkAsync, which restores request state in its
 * finally block. ParseContainerListAsync turns each listed container into a PageLayout, stores it
 * in metadata and fires events for it.
 */
using System;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace CloudStorage{
	internal partial class BlobClient : StorageClientBase, IComponentHost, IEventSource, IStorageClient {
		private async Task ComputeSignatureAsync(string blobName, string blockId, TextBuffer requestBody, ByteBuffer2 blockContent, bool hasCopySource) {
			TextBuffer blockBodyBuilder = new TextBuffer();
			BuildUrl(containerName2.x(), blobName, blockBodyBuilder);

			oQ("comp", "block");

			requestBody.T();
			// With encodeBlockIds set, the id goes through GT together with W's result for it;
			// otherwise it is stored unchanged, and either way the text becomes the blockid query
			// value.
			if (encodeBlockIds) {
				requestBody.GT(blockId, ((ComponentCore)this).W(blockId));
			} else {
				requestBody.E(blockId);
			}
			oQ("blockid", requestBody.x());

			of("x-ms-lease-id", snapshotId.x());

			if (hasCopySource) {
				oo("x-ms-copy-source", accessTier.x());
				// The source range header is added only when leaseId.F() is positive, formatted as
				// "bytes=" followed by leaseId's text.
				if (leaseId.F() > 0) {
					TextBuffer rangeBuilder = new TextBuffer();
					rangeBuilder.O("bytes=%s", new object[] {leaseId.x()});
					oo("x-ms-source-range", rangeBuilder.x());
				}

				// Copy requests carry no body: null data with length 0, which WriteChunkAsync
				// leaves as 0 because it swaps in data.Length only for negative lengths.
				await WriteChunkAsync(blockBodyBuilder.x(), 5, null, 0, false);
			} else if (blockContent != null) {
				await WriteChunkAsync(blockBodyBuilder.x(), 5, blockContent.v(), blockContent.H(), false);
			} else {
				await CreateContainerAsync(blockBodyBuilder.x(), false);
			}

			// AppendBytesAsync forces enableRetries on, so every block it sends is recorded here.
			if (enableRetries) {
				AddBlockToList(blockId, 1);
			}
		}

		private async Task ParseContainerListAsync() {
			k("/EnumerationResults/Containers");
			int ItemCount = D();

			TextBuffer Buffer = new TextBuffer();
			// Items are numbered from 1 to ItemCount; a count of 0 skips the loop.
			for(int ItemIndex = 1; ItemIndex <= ItemCount; ItemIndex++) {
				I("/EnumerationResults/Containers", ItemIndex);
				Buffer.E(((StorageClientBase)this).q());

				PageLayout CurrentEntry = new PageLayout();
				// A property that M does not find leaves that PageLayout field unset, yet the
				// entry is still stored and fired below.
				if (await M(Buffer.x(), "/Properties/Etag")) {
					CurrentEntry.SetHeader(O());
				}
				if (await M(Buffer.x(), "/Properties/HasImmutabilityPolicy")) {
					CurrentEntry.SetEnabled(((StorageClientBase)this).H());
				}
				if (await M(Buffer.x(), "/Properties/HasLegalHold")) {
					CurrentEntry.SetVisible(((StorageClientBase)this).H());
				}
				if (await M(Buffer.x(), "/Properties/LeaseStatus")) {
					// Modal is true only when s compares "locked" with the value and returns 0.
					CurrentEntry.SetModal(((ComponentCore)this).s("locked", O()) == 0);
				}
				if (await M(Buffer.x(), "/Properties/LeaseDuration")) {
					CurrentEntry.SetPending(((ComponentCore)this).s("infinite", O()) == 0);
				}
				if (await M(Buffer.x(), "/Properties/LeaseState")) {
					CurrentEntry.SetWidth(ParseLeaseState(O()));
				}
				if (await M(Buffer.x(), "/Properties/Last-Modified")) {
					CurrentEntry.SetFooter(EncodeMetadataValue(O(), "ddd, dd MMM yyyy HH':'mm':'ss 'GMT'", dateFormat));
				}
				if (await M(Buffer.x(), "/Name")) {
					CurrentEntry.SetBody(O());
				}
				if (await M(Buffer.x(), "/Properties/PublicAccess")) {
					CurrentEntry.SetHeight(ParseLeaseScope(O()));
				}
				if (await M(Buffer.x(), "/Deleted")) {
					CurrentEntry.SetFrozen(((StorageClientBase)this).H());
				}
				if (await M(Buffer.x(), "/Version")) {
					CurrentEntry.SetCaption(O());
				}
				metadata.Add(CurrentEntry);

				FireContainerList(CurrentEntry.GetBody(), CurrentEntry.GetFooter(), CurrentEntry.GetHeader(), CurrentEntry.IsModal(), CurrentEntry.GetWidth());

				// The && chain means metadata is read only for recursive listings, only if
				// "/Metadata" is found, and D() is evaluated only after that lookup succeeds.
				if (isRecursive && await M(Buffer.x(), "/Metadata") && D() > 0) {
					Buffer.E(((StorageClientBase)this).q());
					int Cursor = D();
					for(int Total = 1; Total <= Cursor; Total++) {
						I(Buffer.x(), Total);
						// Metadata entries whose name s matches to "x-ms-invalid-name" are
						// skipped.
						if (((ComponentCore)this).s("x-ms-invalid-name", g()) == 0) {
							continue;
						}
						FireMetadataList(CurrentEntry.GetBody(), "", "", g(), O());
					}
				}
			}
		}


		private async Task CreateContainerAsync(string blobName, bool overwrite) {
			wo();
			TextBuffer requestBuilder = new TextBuffer();
			bool written = false;
			long byteCount = FG(body);

			// The prepared-body path runs only when overwriting and there is content or ife is
			// set; byteCount is then replaced by Fr's result for the prepared body.
			if (overwrite && (byteCount > 0 || ife != null) && wQ()) {
				FB(requestBuilder);
				await M(requestBuilder.x(), true, body, ife);
				written = true;
				byteCount = Fr(requestBuilder.x());
			}
			bool hasContent = await FY(requestBuilder.x());

			try {
				FN(byteCount);
				if (hasContent) {
					await WriteChunkAsync(blobName, 5, body.v(), body.H(), false);
				} else {
					pathEncoder.x(byteCount);
					await M(blobName, 5, "");
				}
			} finally {
				// wx runs even if sending fails, and FI only undoes the preparation made above.
				wx();
				if (written) FI(requestBuilder.x());
			}
		}

		private async Task PutPageAsync(string blobName, long rangeLength) {
			TextBuffer requestBuilder = new TextBuffer();
			bool started = false;
			// isIncremental is swapped for isSealed before PutBlockList and restored in finally,
			// so the change never outlives this call.
			bool originalFlag = isIncremental;

			try {
				// While ifh is true, WriteChunkAsync's finally skips wr(); it is cleared in
				// finally.
				ifh = true;
				wr();
				// m counts bytes already appended. Example: m = 0, rangeLength = 1024 clears
				// blockList and sends the range; m = 1024, rangeLength = 1024 goes straight to
				// commit.
				if (((ComponentSettings)this).m < rangeLength) {
					if (((ComponentSettings)this).m == 0L) {
						blockList.Clear();
					}
					if ((rangeLength > 0 || ife != null) && wQ()) {
						FB(requestBuilder);
						await M(requestBuilder.x(), true, body, ife);
						started = true;
						rangeLength = Fr(requestBuilder.x());
					}
					stringBuffer.E(blobName);
					await B(rangeLength, body, requestBuilder.x());
				}
				isIncremental = isSealed;
				// m returns to 0 only when the commit succeeds; if PutBlockList throws, m keeps
				// its count.
				await PutBlockList(blobName, "");
				((ComponentSettings)this).m = 0L;
			} finally {
				isIncremental = originalFlag;
				ifh = false;
				stringBuffer.T();
				if (started) FI(requestBuilder.x());
				ResetRequest();
			}
		}

		protected internal override async Task AppendBytesAsync(ByteBuffer2 chunkContent, long chunkOffset) {
			bool savedFlagA = enableRetries;
			bool savedFlagB = encodeBlockIds;
			enableRetries = encodeBlockIds = true;

			try {
				TextBuffer requestBuilder = new TextBuffer();
				mK(requestBuilder);
				// The blob name comes from stringBuffer, which PutPageAsync fills; ifl is passed
				// as the buffer for the block id text. After the send, m grows by the chunk
				// length.
				await ComputeSignatureAsync(stringBuffer.x(), requestBuilder.x(), ifl, chunkContent, false);
				((ComponentSettings)this).m = ((ComponentSettings)this).m + chunkContent.H();
			} finally {
				enableRetries = savedFlagA;
				encodeBlockIds = savedFlagB;
			}
		}

		protected internal override async Task WriteChunkAsync(string blobName, int blockCount, byte[] data, int dataLength, bool compressed) {
			// A negative length means the whole array; 0 is kept, so null data with length 0 is
			// accepted.
			if (dataLength < 0) {
				dataLength = data.Length;
			}

			// Authorization is refreshed from extraResolver only when both continuationToken and
			// accountKey report F() as 0.
			if (extraResolver.y() && extraResolver.W() && continuationToken.F() == 0 && accountKey.F() == 0) {
				await extraResolver.M(false);
				SetAuthorization(extraResolver.r());
			}

			try {
				TextBuffer requestBuilder = new TextBuffer();
				ApplyHeaders(false);
				ParseUriQuery(blobName, requestBuilder);
				ParseResponseHeaders();
				if (dataLength > 0) {
					pathEncoder.x((long)dataLength);
				}
				SendRequest(blockCount, requestBuilder.x());
				WriteResponseHeaders();
				SetRawContent(requestBuilder.x());
				g(data, 0, dataLength);
				await oN(blockCount, compressed);
			} finally {
				// Cleanup runs even if sending fails.
				if (ifh==false) wr();
				wl();
				ResetRequest();
			}
		}
	}

}
