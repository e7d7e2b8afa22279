/*
 * Uploads file content to the Box upload endpoint, either as one request to the content path or
 * through an upload session that is created, sent the data and then committed with a SHA-1 digest
 * header and a JSON parts list. A second method reads a file's size through a fields query.
 * UploadAsync saves the content type and headers before changing them, then restores them, clears
 * ifh and re-applies the checksum setting in a finally block, so this happens even when a step
 * throws.
 */
using System.Threading.Tasks;

namespace CloudStorage
{
	internal partial class BoxApiClient : DriveClientBase, IFileSource, IEventSource, IStorageClient
	{
		private async Task UploadAsync(MetadataSink Item, bool IsUpdate)
		{
			bool Uploaded;
			long BytesUploaded;
			bool IsChunked;
			long Checkpoint;
			TextBuffer RequestBody;
			TextBuffer Body;
			TextBuffer DigestHeader;
			TextBuffer DigestValue;
			TextBuffer UrlBuilder;
			// Resuming needs R set and a positive m, and then also a non-empty dmc, or error 609
			// is thrown.
			bool IsResume = R && ((ComponentSettings)this).m > 0L;

			if (IsResume && dmc.F() == 0)
				throw new ApiException(609, "UploadSessionId must be set before attempting to resume an upload.");

			wo();
			Body = new TextBuffer();
			Uploaded = false;
			BytesUploaded = FG(dma);

			// Returns without uploading when Item.it() is nonzero, or for an update with zero
			// bytes.
			bool num1 = Item.it() != 0 || (IsUpdate && BytesUploaded == 0L);
			if (num1)
				return;
			bool num2 = (BytesUploaded > 0L || ife != null) && wQ();

			if (num2)
			{
				FB(Body);
				await M(Body.x(), true, dma, ife);
				Uploaded = true;
				BytesUploaded = Fr(Body.x());
			}

			// For example, R true with 5000 bytes takes the session path, while R false with 5000
			// bytes sends one request to /content.
			IsChunked = IsResume || (R && BytesUploaded > 0L);
			Checkpoint = -1;
			// Checkpoint stays -1 unless the upload is chunked, the block above did not run and
			// ife is set; only a value above -1 leads to cV(false) later.
			if (IsChunked && !Uploaded && ife != null)
			{
				Checkpoint = wg();
			}
			bool ChecksumEnabled = BQ();
			TextBuffer SavedContentType = new TextBuffer();
			TextBuffer SavedHeaders = new TextBuffer();
			try
			{
				SavedContentType.E(ma());
				SavedHeaders.E(mz());
				wr();
				ifh = true;
				RequestBody = new TextBuffer();

				if (!IsResume)
				{
					v();
					await ebf.pY();
					bool num3 = !IsUpdate;
					if (num3)
					{
						// Session creation names the file with file_name, a direct upload uses
						// name, and updates omit both.
						await c(IsChunked ? "file_name" : "name", Item.io());
					}
					if (IsChunked)
					{
						await D("file_size", BytesUploaded);
						bool num4 = !IsUpdate;
						if (num4)
						{
							await c("folder_id", RI(Item.ij()));
						}
					} else
					{
						await n("content_modified_at", u.x(), 2);
						bool num5 = !IsUpdate;
						if (num5)
						{
							await n("content_created_at", dmg.x(), 2);
							await ebf.r("parent");
							await ebf.pY();
							await c("id", RI(Item.ij()));
							await ebf.pD();
						}
					}
					await ebf.pD();
					RequestBody.E(ebf.J());
					bool num7 = RequestBody.mw("{}");
					if (num7)
					{
						RequestBody.T();
					}
				}

				UrlBuilder = new TextBuffer();
				UrlBuilder.E("https://upload.box.com/api/2.0/files");
				// Updates put the file ID in the path, except when resuming, where the commit URL
				// comes from dmc instead.
				bool num8 = IsUpdate && !IsResume;
				if (num8)
				{
					UrlBuilder.k("/%s", new object[] { RI(Item.dV()) });
				}
				if (IsChunked)
				{
					bool num9 = !IsResume;
					if (num9)
					{
						UrlBuilder.x("/upload_sessions");
						await SendJsonAsync(UrlBuilder.x(), RequestBody.x());
					}
					bool num10 = Checkpoint > -1;
					if (num10)
					{
						cV(false);
					}

					await B(BytesUploaded, dma, Body.x());
					DigestHeader = new TextBuffer();
					DigestValue = new TextBuffer();
					FA(Checkpoint);
					y("sha1", Body.x(), (ByteBuffer2)null, dma, ChecksumEnabled, true, DigestValue);
					DigestHeader.O("Digest: sha=%s\r\n", new object[] { DigestValue.x() });
					// If-Match is added only for updates whose dN value gives a positive W result.
					bool num12 = IsUpdate && ((ComponentCore)this).W(Item.dN()) > 0;
					if (num12)
					{
						DigestHeader.k("If-Match: %s\r\n", new object[] { Item.dN() });
					}

					Jb(DigestHeader.x());

					await CommitResumableUploadAsync(DigestValue);
					JJ("application/json");

					v();
					await ebf.pY();
					bool num13 = u.F() > 0;
					if (num13)
					{
						await ebf.r("attributes");
						await ebf.pY();
						await c("content_modified_at", u.x());
						await ebf.pD();
					}
					// DigestValue is written inside the parts array, after
					// attributes.content_modified_at when u is non-empty.
					await ebf.r("parts");
					await ebf.pV();
					await ebf.E(DigestValue.x());
					await ebf.pb();
					await ebf.pD();

					UrlBuilder.E(dmc.x());
					UrlBuilder.x("/commit");
					isResumed = true;
					await M(UrlBuilder.x(), 2, ebf.J());
					DigestHeader = null;
					DigestValue = null;
				} else
				{
					UrlBuilder.x("/content");
					await ExecuteRequestAsync(UrlBuilder.x(), Item.io(), IsUpdate ? Item.dN() : "", RequestBody, Body.x());
				}
				RequestBody = null;
				UrlBuilder = null;
			} finally
			{
				// FI runs only when the earlier Body block set Uploaded.
				if (Uploaded)
					FI(Body.x());
				JJ(SavedContentType.x());
				Jb(SavedHeaders.x());
				ifh = false;
				da();
				cV(ChecksumEnabled);
			}
		}


		private async Task<long> GetSizeAsync(string FileId, string VersionId)
		{
			long Size;
			bool SizeFound;
			TextBuffer Url;

			Size = -1L;

			// An ID that fails RX returns -1 with no request made.
			bool num1 = !RX(FileId);
			if (num1)
				return Size;

			Url = new TextBuffer();
			N("", FileId, Url);
			oD("version", VersionId);
			oQ("fields", "size");
			try
			{
				await M(Url.x(), 1, "");
				SizeFound = await I("/json/size");
				bool num2 = SizeFound;
				if (num2) Size = W();
			} catch (ApiException)
			{
			}
			return Size;
		}

	} // class BoxApiClient

} // namespace CloudStorage
