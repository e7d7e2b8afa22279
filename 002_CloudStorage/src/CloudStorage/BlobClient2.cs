/*
 * Talks to a blob storage REST service. Each public operation checks its arguments and stored
 * options, builds the target URL with BuildUrl and sends the request. It then parses the reply
 * into shared lists such as blobs, containers, blockList and metadata, and reports parsed items to
 * the owner through the Fire methods. Options stay in fields until Gm calls ResetState, and Re
 * reads or writes many of them by name. The hs override assembles query, headers and
 * authorization, then clears per-request state through mG. Large block uploads run through
 * UploadInBlocks, whose chunks jQ puts as blocks before PutBlockList commits them.
 */
using System;

namespace CloudStorage
{
	/// <summary>
	/// Acts as its own IBlobListener. The Fire methods at the end forward to the owner only when
	/// the owner implements that interface, so a client built with any other owner still parses
	/// replies but raises no events.
	/// </summary>
	internal class BlobClient2 : FileClientBase, IBlobListener, IAuthenticator, IDriveDataSink
	{
		/// <summary>
		/// Null unless the constructor's owner implements IBlobListener; every Fire method checks
		/// it before forwarding.
		/// </summary>
		private IBlobListener listener = null;
		/// <summary>
		/// Stays -1 until FetchBlobProperties parses the committed block count header; Re exposes
		/// it read-only as AppendedBlockCount.
		/// </summary>
		private long appendedBlockCount;
		private bool autoAddBlocks;
		private bool encodeBlockIds;
		private bool includeSnapshots;
		private bool includeSoftDeleted;
		private bool includeSystemContainers;
		private bool includeUncommittedBlobs;
		/// <summary>
		/// Holds -1 except right after ManageLease runs a break (action 4), when it holds the
		/// parsed x-ms-lease-time value.
		/// </summary>
		private int leaseBreakPeriod;
		private bool includeMetadata;
		/// <summary>
		/// -1 means the list calls send no maxresults value, since ListBlobs and ListContainers
		/// pass it only when it is above zero; SetMaxResults admits only -1 or 1 to 5000.
		/// </summary>
		private int maxResults;
		private bool sendMetadata;
		private bool sendMetadataOnCopy;
		private bool sendMetadataOnPutBlockList;
		private bool sendMetadataOnSnapshot;
		/// <summary>
		/// Content larger than this is uploaded in blocks. -1 turns splitting off in CreateBlob,
		/// which then rejects content above 5368709120 bytes instead.
		/// </summary>
		private long simpleUploadLimit;
		private SharedKeySigner signer;
		/// <summary>
		/// When true, ListBlobs stores BlobPrefix names in prefixList and keeps them across pages
		/// while a continuation marker is set.
		/// </summary>
		private bool storePrefixList;
		private bool useHttps;
		private bool deletePermanently;
		private AuthSession authSession;
		/// <summary>
		/// Holds the target blob only while UploadInBlocks runs; jQ reads it for each chunk, and
		/// the finally block in UploadInBlocks empties it.
		/// </summary>
		private TextBuilder uploadBlobName = new TextBuilder();
		private ItemList signedIdentifiers = new ItemList();
		private ItemList blobs = new ItemList();
		private ItemList blockList = new ItemList();
		private ItemList containers = new ItemList();
		private ItemList metadata = new ItemList();
		private ItemList pageRanges = new ItemList();
		/// <summary>
		/// Caller-added pairs. hs merges all of them into each request, while
		/// CreateSharedAccessSignature merges only names not already present.
		/// </summary>
		private ItemList queryParameters = new ItemList();
		private TextBuilder accessKey = new TextBuilder();
		private TextBuilder accountName = new TextBuilder();
		private TextBuilder apiVersion = new TextBuilder();
		private ByteBuffer contentData = new ByteBuffer();
		private TextBuilder delimiter = new TextBuilder();
		private TextBuilder marker = new TextBuilder();
		/// <summary>
		/// The separator ParseBlockListString uses to split the PutBlockList string; it defaults to
		/// a comma.
		/// </summary>
		private TextBuilder blockListSeparator = new TextBuilder();
		private TextBuilder containerName = new TextBuilder();
		private TextBuilder containerMarker = new TextBuilder();
		private TextBuilder copyId = new TextBuilder();
		private TextBuilder copyProgress = new TextBuilder();
		private TextBuilder copySourceUrl = new TextBuilder();
		private TextBuilder copySourceRange = new TextBuilder();
		private TextBuilder copyStatus = new TextBuilder();
		private TextBuilder copyStatusDescription = new TextBuilder();
		private TextBuilder endpoint = new TextBuilder();
		private TextBuilder etag = new TextBuilder();
		private TextBuilder ifMatch = new TextBuilder();
		private TextBuilder leaseId = new TextBuilder();
		private TextBuilder dateFormat = new TextBuilder();
		private TextBuilder prefix = new TextBuilder();
		private StringList prefixList = new StringList();
		private TextBuilder previousSnapshot = new TextBuilder();
		private TextBuilder sharedAccessSignature = new TextBuilder();
		private TextBuilder snapshot = new TextBuilder();
		/// <summary>
		/// When non-empty, ComputeAuthorization uses this text as the whole authorization value,
		/// and hs skips the auth session step. The Get/SetRequestUrlOverride pair reads and writes
		/// it.
		/// </summary>
		private TextBuilder authorizationOverride = new TextBuilder();
		/// <summary>
		/// Raw header lines separated by CRLF, which AddRequestHeaders turns into request headers;
		/// PutBlockList sets them aside during its property probe.
		/// </summary>
		private TextBuilder extraHeaders = new TextBuilder();

		/// <summary>
		/// The signer and auth session are created before ResetState runs last, because ResetState
		/// uses authSession again when G holds.
		/// </summary>
		public BlobClient2(object owner, object context) : base(owner, context)
		{
			if (owner is IBlobListener)
				listener = (IBlobListener)owner;
			signer = new SharedKeySigner(context);
			authSession = new AuthSession(null, context, this);
			authSession.F("", "", "");
			ResetState();
		}

		/// <summary>
		/// Restores every option to its default and empties each list and text field, so one client
		/// can be reused; the constructor and Gm call it. Flags start off except autoAddBlocks,
		/// encodeBlockIds and useHttps, and numeric options that use -1 for unset start at -1.
		/// </summary>
		private void ResetState()
		{
			appendedBlockCount = -1L;
			autoAddBlocks = true;
			encodeBlockIds = true;
			base.o = 104857600;
			includeSnapshots = false;
			includeSoftDeleted = false;
			includeSystemContainers = false;
			includeUncommittedBlobs = false;
			leaseBreakPeriod = -1;
			includeMetadata = false;
			maxResults = -1;
			prefixList.S();
			qyh = true;
			sendMetadata = false;
			sendMetadataOnCopy = false;
			sendMetadataOnPutBlockList = false;
			sendMetadataOnSnapshot = false;
			// The default lies inside the -1 to 5368709120 range that SetSimpleUploadLimit
			// enforces.
			simpleUploadLimit = 268435456L;
			storePrefixList = false;
			useHttps = true;
			deletePermanently = false;
			accessKey.E();
			signedIdentifiers.Clear();
			accountName.E();
			// AddRequestHeaders sends this value as x-ms-version on every request.
			apiVersion.W("2023-11-03");
			blobs.Clear();
			contentData.S();
			delimiter.E();
			marker.E();
			blockList.Clear();
			// With a comma, a list like "C:id1,U:id2" splits into two items in
			// ParseBlockListString.
			blockListSeparator.W(",");
			containerName.E();
			containers.Clear();
			containerMarker.E();
			copyId.E();
			copyProgress.E();
			copySourceUrl.E();
			copySourceRange.E();
			copyStatus.E();
			copyStatusDescription.E();
			dateFormat.E();
			// This is the default suffix; SetEndpoint writes it back whenever the value it is
			// given leaves the endpoint empty.
			endpoint.W(".core.windows.net");
			etag.E();
			ifMatch.E();
			leaseId.E();
			metadata.Clear();
			uploadBlobName.E();
			prefix.E();
			previousSnapshot.E();
			pageRanges.Clear();
			queryParameters.Clear();
			sharedAccessSignature.E();
			snapshot.E();
			authorizationOverride.E();
			extraHeaders.E();
			if (G)
				authSession.F("", "", "");
		}

		public string GetAccessKey()
		{
			return accessKey.A();
		}

		public void SetAccessKey(string value)
		{
			accessKey.W(value);
		}

		public ItemList GetSignedIdentifiers()
		{
			return signedIdentifiers;
		}

		public string GetAccountName()
		{
			return accountName.A();
		}

		public void SetAccountName(string value)
		{
			accountName.W(value);
		}

		public string GetApiVersion()
		{
			return apiVersion.A();
		}

		public void SetApiVersion(string value)
		{
			apiVersion.W(value);
		}

		public string GetRequestUrlOverride()
		{
			return authorizationOverride.A();
		}

		public void SetRequestUrlOverride(string value)
		{
			authorizationOverride.W(value);
		}

		public ItemList GetBlobs()
		{
			return blobs;
		}

		public byte[] GetContentBytes()
		{
			return contentData.B();
		}

		public void SetContentBytes(byte[] value)
		{
			contentData.T(value);
		}

		public string GetDelimiter()
		{
			return delimiter.A();
		}

		public void SetDelimiter(string value)
		{
			delimiter.W(value);
		}

		public string GetMarker()
		{
			return marker.A();
		}

		public void SetMarker(string value)
		{
			marker.W(value);
		}

		public ItemList GetBlockList()
		{
			return blockList;
		}

		public string GetContainerName()
		{
			return containerName.A();
		}

		/// <summary>
		/// The value passes through n("/", "") and L after being written, so GetContainerName may
		/// not return the input exactly. StartCopyFromUrl runs the same L step on an explicit
		/// destination container.
		/// </summary>
		public void SetContainerName(string value)
		{
			containerName.W(value);
			containerName.n("/", "");
			containerName.L();
		}

		public ItemList GetContainers()
		{
			return containers;
		}

		public string GetContainerMarker()
		{
			return containerMarker.A();
		}

		public void SetContainerMarker(string value)
		{
			containerMarker.W(value);
		}

		public string GetEndpoint()
		{
			return endpoint.A();
		}

		/// <summary>
		/// If the endpoint is empty after v(), it falls back to the default suffix. Otherwise a
		/// value for which tU("/") holds is cut back by one character through W(0, g() - 1),
		/// because BuildUrl passes its own '/' right after the endpoint.
		/// </summary>
		public void SetEndpoint(string value)
		{
			endpoint.W(value);
			endpoint.v();
			if (endpoint.g() == 0)
			{
				endpoint.W(".core.windows.net");
			}
			else if (endpoint.tU("/"))
			{
				endpoint.W(0, endpoint.g() - 1);
			}
		}

		public string GetLeaseId()
		{
			return leaseId.A();
		}

		public void SetLeaseId(string value)
		{
			leaseId.W(value);
		}

		private int GetMaxResults()
		{
			return maxResults;
		}

		/// <summary>
		/// Rejects 0, negatives other than -1 and anything above 5000 with error 202. For example,
		/// 0 fails the first test and 6000 the second, while -1 and 5000 pass.
		/// </summary>
		private void SetMaxResults(int value)
		{
			if (!(value == -1 || value >= 1) || value > 5000)
				throw new StorageException(202, "Valid values for MaxResults are -1 or 1-5000 (inclusive).");
			maxResults = value;
		}

		public ItemList GetMetadata()
		{
			return metadata;
		}

		public string GetExtraHeaders()
		{
			return extraHeaders.A();
		}

		public void SetExtraHeaders(string value)
		{
			extraHeaders.W(value);
		}

		public ItemList GetPageRanges()
		{
			return pageRanges;
		}

		public string GetPrefix()
		{
			return prefix.A();
		}

		public void SetPrefix(string value)
		{
			prefix.W(value);
		}

		public ItemList GetQueryParameters()
		{
			return queryParameters;
		}

		public string GetRange()
		{
			return base.C.A();
		}

		public void SetRange(string value)
		{
			base.C.W(value);
		}

		public string GetSharedAccessSignature()
		{
			return sharedAccessSignature.A();
		}

		public long GetSimpleUploadLimit()
		{
			return simpleUploadLimit;
		}

		/// <summary>
		/// -1 is allowed and disables splitting in CreateBlob. The upper bound equals the
		/// direct-upload cap that CreateBlob checks when the limit is -1.
		/// </summary>
		public void SetSimpleUploadLimit(long value)
		{
			if (value < -1L || value > 5368709120L)
				throw new StorageException(202, "Invalid SimpleUploadLimit value.");
			simpleUploadLimit = value;
		}

		public string GetSnapshot()
		{
			return snapshot.A();
		}

		public void SetSnapshot(string value)
		{
			snapshot.W(value);
		}

		public bool GetStorePrefixList()
		{
			return storePrefixList;
		}

		public void SetStorePrefixList(bool value)
		{
			storePrefixList = value;
		}

		public bool GetUseHttps()
		{
			return useHttps;
		}

		public void SetUseHttps(bool value)
		{
			useHttps = value;
		}

		public OAuth2Config GetLogInfo()
		{
			return authSession.k();
		}

		/// <summary>
		/// Runs the base reset first, then restores this class's own fields.
		/// </summary>
		public override void Gm()
		{
			base.Gm();
			ResetState();
		}

		/// <summary>
		/// Reads or writes a property by name. Each branch tests request.F with a name. Where
		/// request.H() holds, it returns the current value as text; otherwise it stores the value
		/// from request.U, J, L or T and falls to the empty result at the end. Names tested only
		/// together with H(), such as AppendedBlockCount or ETag, are read-only. A write to one of
		/// them passes the remaining tests, where the auth session may claim it, and otherwise
		/// reaches base.Re, as unknown names do.
		/// </summary>
		protected internal override string Re(PropertyRequest request)
		{
			if (request.F("APIVersion"))
			{
				if (request.H())
					return GetApiVersion();
				SetApiVersion(request.U());
			}
			else
			{
				if (request.F("AppendedBlockCount") && request.H())
				{
					return appendedBlockCount.ToString() ?? "";
				}
				if (request.F("AutoAddBlocks"))
				{
					if (request.H())
						return autoAddBlocks ? "True" : "False";
					autoAddBlocks = request.J();
				}
				else
				{
					if (request.F("BlobAccessTier") && request.H())
					{
						// Per-blob properties take an index from request.F() that must lie in 0 to
						// blobs.Count - 1; with three listed blobs, index 3 throws error 605.
						int index = request.F();
						if (index < 0 || !(index < blobs.Count))
							throw new StorageException(605, "Invalid index.");
						return ((BlobInfo)blobs[index]).r();
					}
					if (request.F("BlobAccessTierChanged") && request.H())
					{
						int index = request.F();
						if (index < 0 || !(index < blobs.Count))
							throw new StorageException(605, "Invalid index.");
						return ((BlobInfo)blobs[index]).E();
					}
					if (request.F("BlobAccessTierInferred") && request.H())
					{
						int index = request.F();
						if (index < 0 || !(index < blobs.Count))
							throw new StorageException(605, "Invalid index.");
						return ((BlobInfo)blobs[index]).g() ? "True" : "False";
					}
					if (request.F("BlobArchiveStatus") && request.H())
					{
						int index = request.F();
						if (index < 0 || !(index < blobs.Count))
							throw new StorageException(605, "Invalid index.");
						return ((BlobInfo)blobs[index]).v();
					}
					// Unlike the read-only per-blob names, cache control and content language can
					// be written. The value goes into the BlobInfo held in blobs, the same object
					// that SetBlobProperties later finds and sends n() and rA() from.
					if (request.F("BlobCacheControl"))
					{
						int index = request.F();
						if (index < 0 || !(index < blobs.Count))
							throw new StorageException(605, "Invalid index.");
						BlobInfo blob = (BlobInfo)blobs[index];
						if (request.H())
							return blob.n();
						blob.aV(request.U());
					}
					else if (request.F("BlobContentLanguage"))
					{
						int index = request.F();
						if (index < 0 || !(index < blobs.Count))
							throw new StorageException(605, "Invalid index.");
						BlobInfo blob = (BlobInfo)blobs[index];
						if (request.H())
							return blob.rA();
						blob.Yh(request.U());
					}
					else
					{
						if (request.F("BlobRetentionDaysLeft") && request.H())
						{
							int index = request.F();
							if (index < 0 || !(index < blobs.Count))
								throw new StorageException(605, "Invalid index.");
							return ((BlobInfo)blobs[index]).rf()
								.ToString() ?? "";
						}
						if (request.F("BlobSoftDeleteTime") && request.H())
						{
							int index = request.F();
							if (index < 0 || !(index < blobs.Count))
								throw new StorageException(605, "Invalid index.");
							return ((BlobInfo)blobs[index]).ri();
						}
						if (request.F("BlobResourceType") && request.H())
						{
							int index = request.F();
							if (index < 0 || !(index < blobs.Count))
								throw new StorageException(605, "Invalid index.");
							return ((BlobInfo)blobs[index]).rP();
						}
						if (request.F("BlockListStringSeparator"))
						{
							if (request.H())
								return blockListSeparator.A();
							blockListSeparator.W(request.U());
						}
						else
						{
							if (request.F("CopyId") && request.H())
							{
								return copyId.A();
							}
							if (request.F("CopyProgress") && request.H())
							{
								return copyProgress.A();
							}
							if (request.F("CopyStatus") && request.H())
							{
								return copyStatus.A();
							}
							if (request.F("CopySourceURL"))
							{
								if (request.H())
									return copySourceUrl.A();
								copySourceUrl.W(request.U());
							}
							else if (request.F("CopySourceRange"))
							{
								if (request.H())
									return copySourceRange.A();
								copySourceRange.W(request.U());
							}
							else
							{
								// A write-only action. StringSplitter.cF splits the value on
								// commas, and parts 0, 1 and 2 become blob, block id and source
								// URL. So "dest,blk01,src" calls PutBlockFromUrl("dest", "blk01",
								// "src") and returns the block id it sent.
								if (request.F("PutBlockFromURL") && !request.H())
								{
									string[] parts = StringSplitter.cF(request.U(),
										",");
									return PutBlockFromUrl(parts[0], parts[1], parts[2]);
								}
								if (request.F("CopyStatusDesc") && request.H())
								{
									return copyStatusDescription.A();
								}
								if (request.F("EncodeBlockIds"))
								{
									if (request.H())
										return encodeBlockIds ? "True" : "False";
									encodeBlockIds = request.J();
								}
								else if (request.F("Endpoint"))
								{
									if (request.H())
										return GetEndpoint();
									SetEndpoint(request.U());
								}
								else
								{
									if (request.F("ETag") && request.H())
									{
										return etag.A();
									}
									if (request.F("IfMatch"))
									{
										if (request.H())
											return ifMatch.A();
										ifMatch.W(request.U());
									}
									else if (request.F("IncludeSnapshots"))
									{
										if (request.H())
											return includeSnapshots ? "True" : "False";
										includeSnapshots = request.J();
									}
									else if (request.F("IncludeSoftDeleted"))
									{
										if (request.H())
											return includeSoftDeleted ? "True" : "False";
										includeSoftDeleted = request.J();
									}
									else if (request.F("IncludeUncommittedBlobs"))
									{
										if (request.H())
											return includeUncommittedBlobs ? "True" : "False";
										includeUncommittedBlobs = request.J();
									}
									else
									{
										// Exposes what signer.k() reports about the text the
										// shared key signer last signed.
										if (request.F("LastStringToSign") && request.H())
										{
											return signer.k();
										}
										if (request.F("LeaseBreakPeriod") && request.H())
										{
											return leaseBreakPeriod.ToString() ?? "";
										}
										if (request.F("IncludeMetadata"))
										{
											if (request.H())
												return includeMetadata ? "True" : "False";
											includeMetadata = request.J();
										}
										else if (request.F("MaxResults"))
										{
											if (request.H())
												return GetMaxResults().ToString() ?? "";
											SetMaxResults(request.L());
										}
										else
										{
											if (request.F("PageRangeCleared") && request.H())
											{
												int index = request.F();
												// Page range indexes are checked against pageRanges,
												// which ListPageRanges fills.
												if (index < 0 || !(index < pageRanges.Count))
													throw new StorageException(605, "Invalid index.");
												return ((PageRangeInfo)pageRanges[index]).O()
													? "True"
													: "False";
											}
											if (request.F("Prefix") && request.H())
											{
												int index = request.F();
												// Prefix indexes count against prefixList, which
												// ListBlobs fills only when storePrefixList is on.
												if (index < 0 || !(index < prefixList.r()))
													throw new StorageException(605, "Invalid index.");
												return prefixList.F(index);
											}
											if (request.F("PrefixCount") && request.H())
											{
												return prefixList.r()
													.ToString() ?? "";
											}
											if (request.F("PreviousSnapshot"))
											{
												if (request.H())
													return previousSnapshot.A();
												previousSnapshot.W(request.U());
											}
											else if (request.F("SendMetadata"))
											{
												if (request.H())
													return sendMetadata ? "True" : "False";
												sendMetadata = request.J();
											}
											else if (request.F("SendMetadataOnCopy"))
											{
												if (request.H())
													return sendMetadataOnCopy ? "True" : "False";
												sendMetadataOnCopy = request.J();
											}
											else if (request.F("SendMetadataOnPutBlockList"))
											{
												if (request.H())
													return sendMetadataOnPutBlockList ? "True" : "False";
												sendMetadataOnPutBlockList = request.J();
											}
											else if (request.F("SendMetadataOnSnapshot"))
											{
												if (request.H())
													return sendMetadataOnSnapshot ? "True" : "False";
												sendMetadataOnSnapshot = request.J();
											}
											else if (request.F("SharedAccessSignature"))
											{
												if (request.H())
													return sharedAccessSignature.A();
												sharedAccessSignature.W(request.U());
											}
											else if (request.F("SimpleUploadLimit"))
											{
												if (request.H())
													return GetSimpleUploadLimit()
														.ToString() ?? "";
												SetSimpleUploadLimit(request.T());
											}
											else if (request.F("StorePrefixList"))
											{
												if (request.H())
													return GetStorePrefixList() ? "True" : "False";
												SetStorePrefixList(request.J());
											}
											else if (request.F("DateFormat"))
											{
												if (request.H())
													return dateFormat.A();
												dateFormat.W(request.U());
											}
											else
											{
												// The auth session is asked before the remaining
												// names; when authSession.k(request) claims a
												// property, authSession.T handles both reads and
												// writes.
												if (authSession != null &&
												    authSession.k(request))
												{
													return authSession.T(request);
												}
												else if (request.F("LogLevel"))
												{
													// LogLevel is shared: a write goes to the auth
													// session and to the base class, while a read comes
													// from the base class only.
													if (request.H())
														return base.Re(request);
													authSession.T(request);
													return base.Re(request);
												}
												else if (request.F(
													"DeletePermanently"))
												{
													if (request.H())
														return deletePermanently
															? "True"
															: "False";
													deletePermanently = request.J();
												}
												else
												{
													if (request.F(
														    "IncludeSystemContainers"))
													{
														if (request.H())
															return includeSystemContainers
																? "True"
																: "False";
														includeSystemContainers = request.J();
													}
													else if (request.F(
														"BatchDeleteBlob") && !request.H())
													{
														// A write-only action that deletes the
														// comma-separated names in request.A() as one batch,
														// always with delete action 2, so each part carries
														// x-ms-delete-snapshots: include.
														BatchDeleteBlobs(request.A(), 2);
													}
													else
													{
														return base.Re(request);
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
			// Every write handled by a branch above ends at this empty result.
			return "";
		}

		/// <summary>
		/// Validates the container, destination blob and copy id, then sends the abort request for
		/// that copy id to the destination blob together with the current lease id.
		/// </summary>
		public void AbortCopyBlob(string destBlob,
			string id)
		{
			RequireContainer();
			jZ(destBlob, "DestBlob must be specified when calling this method.",
				true);
			cN(id, "CopyId must be specified when calling this method.");
			TextBuilder url = new TextBuilder();
			BuildUrl(containerName.A(), destBlob, url);
			cD("comp", "copy");
			cD("copyid", id);
			W("x-ms-copy-action", "abort");
			cc("x-ms-lease-id", leaseId.A());
			js(url.A(), 5, "");
		}

		/// <summary>
		/// Block types 0, 1 and 2 match the "C:", "U:" and "L:" prefixes in ParseBlockListString
		/// and the Committed, Uncommitted and Latest element names from WriteBlockListType.
		/// Anything else throws 202 before blockList changes.
		/// </summary>
		public void AddBlockListEntry(string id, int blockType)
		{
			cN(id, "Id must be specified when calling this method.");
			if (blockType < 0 || blockType > 2)
				throw new StorageException(202, "BlockListType must be 0, 1, or 2.");
			BlockEntry entry = new BlockEntry();
			entry.v(id);
			entry.S(blockType);
			blockList.Add((object)entry);
		}

		/// <summary>
		/// Entries are appended without any duplicate check; AddMetadataHeaders later adds the
		/// x-ms-meta- prefix to names that lack it.
		/// </summary>
		public void AddMetadata(string name, string value)
		{
			MetadataEntry entry = new MetadataEntry();
			entry.E(name);
			entry.v(value);
			metadata.Add((object)entry);
		}

		public void AddQueryParameter(string name, string value)
		{
			this.L(queryParameters, name, value, false);
		}

		/// <summary>
		/// Has two paths. With CopySourceURL set, it appends from that URL and sends no body,
		/// adding a source range made of "bytes=" and the Range value, so Range "0-511" gives
		/// "bytes=0-511". Otherwise the content goes through UploadContent with temp files off.
		/// </summary>
		public void AppendBlock(string appendBlob)
		{
			RequireContainer();
			jZ(appendBlob, "AppendBlob must be specified when calling this method.",
				true);
			TextBuilder url = new TextBuilder();
			BuildUrl(containerName.A(), appendBlob, url);
			cD("comp", "appendblock");
			cc("x-ms-lease-id", leaseId.A());
			cc("If-Match", ifMatch.A());
			if (copySourceUrl.g() > 0)
			{
				W("x-ms-copy-source", copySourceUrl.A());
				if (base.C.g() > 0)
				{
					base.X.W("bytes=");
					base.X.U(base.C.A());
					W("x-ms-source-range", base.X.A());
				}

				js(url.A(), 5, "");
			}
			else
			{
				UploadContent(url.A(), false);
			}
		}

		/// <summary>
		/// Runs the same authSession.x and base.CP(authSession.p()) pair that hs runs before a
		/// request, here passing true instead of false.
		/// </summary>
		public void FlushLogBuffer()
		{
			authSession.x(true);
			base.CP(authSession.p());
		}

		public void ClearPages(string pageBlob, long offset, long pageCount)
		{
			RequireContainer();
			jZ(pageBlob, "PageBlob must be specified when calling this method.",
				true);
			// Offset must be a non-negative multiple of 512, and at least one page must be given,
			// or 202 is thrown before any URL is built.
			if (offset < 0L || offset % 512L != 0L)
				throw new StorageException(202, "ByteOffset must be greater than or equal to 0, and a multiple of 512.");
			if (pageCount < 1L)
				throw new StorageException(202, "PageCount must be greater than or equal to 1.");
			TextBuilder url = new TextBuilder();
			// The last byte is inclusive: offset 1024 with pageCount 2 gives 1024 + 2 * 512 - 1 =
			// 2047, sent as "bytes=1024-2047".
			long lastByte = offset + pageCount * 512L - 1L;
			BuildUrl(containerName.A(), pageBlob, url);
			cD("comp", "page");
			W("x-ms-page-write", "clear");
			base.X.y("bytes=%lld-%lld", new object[] { offset, lastByte });
			W("x-ms-range", base.X.A());
			cc("x-ms-lease-id", leaseId.A());
			cc("If-Match", ifMatch.A());
			js(url.A(), 5, "");
		}

		/// <summary>
		/// Copies into destBlob either from CopySourceURL or, when that is empty, from srcBlob in
		/// the current container. The first form needs a destination container through Container or
		/// destContainer; the second needs Container and srcBlob. The copy id is returned only when
		/// the reply's copy status is "pending"; otherwise the result is empty.
		/// </summary>
		public string StartCopyFromUrl(string srcBlob, string destBlob, string destContainer)
		{
			if (copySourceUrl.g() == 0)
			{
				RequireContainer();
				jZ(srcBlob, "SrcBlob must be specified when calling this method.",
					true);
			}
			else if (containerName.g() == 0 &&
			         ((StringHelper)this).W(destContainer) == 0)
				throw new StorageException(202, "The destination container must be specified using the Container property or DestContainer when CopySourceURL is set.");
			jZ(destBlob, "DestBlob must be specified when calling this method.",
				true);
			TextBuilder url = new TextBuilder();
			if (copySourceUrl.g() > 0)
			{
				W("x-ms-copy-source", copySourceUrl.A());
			}
			else
			{
				// The source URL is always built with https. The saved flag is restored in the
				// finally block, so a throw from BuildUrl cannot leave useHttps changed.
				bool previousUseHttps = useHttps;
				useHttps = true;
				try
				{
					BuildUrl(containerName.A(), srcBlob, url);
				}
				finally
				{
					useHttps = previousUseHttps;
				}

				// A Snapshot value makes the source that snapshot of srcBlob by adding it to the
				// source URL's query.
				if (snapshot.g() > 0)
				{
					url.U("?snapshot=");
					url.tx(snapshot.A());
				}

				// The source URL text is taken here, before BuildUrl below reuses the same builder
				// for the destination.
				W("x-ms-copy-source", url.A());
			}

			// A non-empty destContainer takes precedence over Container, and either passes through
			// the same L step that SetContainerName applies.
			base.X.W(((StringHelper)this).W(destContainer) > 0 ? destContainer : containerName.A());
			base.X.L();
			BuildUrl(base.X.A(), destBlob, url);
			cc("x-ms-lease-id", leaseId.A());
			if (sendMetadataOnCopy)
			{
				AddMetadataHeaders(metadata);
			}

			// When ((ISecureConfig)this).B is false, the request carries If-None-Match: *, which
			// under HTTP conditional rules succeeds only if the destination does not exist yet.
			// Otherwise the IfMatch value is passed.
			if (!((ISecureConfig)this).B)
			{
				W("If-None-Match", "*");
			}
			else
			{
				cc("If-Match", ifMatch.A());
			}

			js(url.A(), 5, "");
			ReadCopyHeaders();
			return copyStatus.F("pending") ? copyId.A() : "";
		}

		/// <summary>
		/// Creates a block (0), page (1) or append (2) blob, the codes that WriteBlobType turns
		/// into names. Page blobs need a size that is a non-negative multiple of 512, so 1000 fails
		/// and 1024 passes. Creating from a URL is allowed only for block blobs.
		/// </summary>
		public void CreateBlob(string blob, int blobType, long pageBlobSize)
		{
			RequireContainer();
			jZ(blob, "Blob must be specified when calling this method.",
				true);
			if (copySourceUrl.g() > 0 && blobType != 0)
				throw new StorageException(202, "When creating a blob from url, the blob type must be BlockBlob.");
			if (blobType < 0 || blobType > 2)
				throw new StorageException(202, "BlobType must be 0, 1, or 2.");
			if (blobType == 1 && (pageBlobSize < 0L || pageBlobSize % 512L != 0L))
				throw new StorageException(202, "When creating a page blob, PageBlobSize must be greater than or equal to 0, and a multiple of 512.");
			long dataSize = 0L;
			TextBuilder url;
			// For block blobs with local content, the size decides the path, and with the limit at
			// -1, content over 5368709120 bytes is rejected. A qxz above zero sends control
			// straight to UploadInBlocks, so an unfinished block upload continues; jQ raises qxz
			// per block, and UploadInBlocks zeroes it only after committing.
			if (blobType == 0 && copySourceUrl.g() == 0)
			{
				this.cp();
				dataSize = Di(contentData);
				if (simpleUploadLimit == -1L && dataSize > 5368709120L)
				{
					TextBuilder message = new TextBuilder();
					message.W("When performing a direct upload,  upload data size cannot be greater than ");
					message.y(5L);
					message.U(" GB.");
					throw new StorageException(202, message.A());
				}
				if (qxz > 0L)
				{
					UploadInBlocks(blob, dataSize);
					return;
				}
			}

			url = new TextBuilder();
			BuildUrl(containerName.A(), blob, url);
			WriteBlobType(blobType, base.X);
			W("x-ms-blob-type", base.X.A());
			cc("x-ms-lease-id", leaseId.A());
			if (blobType == 1)
			{
				this.cs("x-ms-blob-content-length", pageBlobSize);
			}

			if (sendMetadata)
			{
				AddMetadataHeaders(metadata);
			}

			if (!((ISecureConfig)this).B)
			{
				W("If-None-Match", "*");
			}
			else
			{
				cc("If-Match", ifMatch.A());
			}

			// The ETag is cleared before any send, so a failed request leaves it empty rather than
			// holding an older value.
			etag.E();
			if (blobType == 0)
			{
				if (copySourceUrl.g() > 0)
				{
					W("x-ms-copy-source", copySourceUrl.A());
					js(url.A(), 5, "");
					etag.W(DL("ETag"));
					return;
				}
				// Content above a limit other than -1 is split. With the default limit, 300000000
				// bytes go through UploadInBlocks after an initial send with no body, while 1000
				// bytes go in one request through UploadContent with temp files allowed.
				if (dataSize > simpleUploadLimit && !(simpleUploadLimit == -1L))
				{
					js(url.A(), 5, "");
					UploadInBlocks(blob, dataSize);
				}
				else
				{
					UploadContent(url.A(), true);
				}
			}
			else
			{
				js(url.A(), 5, "");
			}

			etag.W(DL("ETag"));
		}

		public void CreateContainer()
		{
			RequireContainer();
			TextBuilder url = new TextBuilder();
			BuildUrl(containerName.A(), "", url);
			cD("restype", "container");
			if (sendMetadata)
			{
				AddMetadataHeaders(metadata);
			}

			js(url.A(), 5, "");
		}

		/// <summary>
		/// Returns the x-ms-snapshot value from the reply; metadata is sent along only when
		/// sendMetadataOnSnapshot is set.
		/// </summary>
		public string CreateSnapshot(string blob)
		{
			RequireContainer();
			jZ(blob, "Blob must be specified when calling this method.",
				true);
			TextBuilder url = new TextBuilder();
			BuildUrl(containerName.A(), blob, url);
			cD("comp", "snapshot");
			cc("x-ms-lease-id", leaseId.A());
			cc("If-Match", ifMatch.A());
			if (sendMetadataOnSnapshot)
			{
				AddMetadataHeaders(metadata);
			}

			js(url.A(), 5, "");
			return DL("x-ms-snapshot");
		}

		/// <summary>
		/// With Snapshot set, only that snapshot is targeted, and deleteAction is neither checked
		/// nor used. Otherwise 0 sends no snapshot option, 1 sends "only" and 2 sends "include" as
		/// x-ms-delete-snapshots. DeletePermanently adds deletetype=permanent in either case.
		/// </summary>
		public void DeleteBlob(string blob, int deleteAction)
		{
			RequireContainer();
			jZ(blob, "Blob must be specified when calling this method.",
				true);
			if (snapshot.g() == 0 && (deleteAction < 0 || deleteAction > 2))
				throw new StorageException(202, "DeleteAction must be 0, 1, or 2.");
			TextBuilder url = new TextBuilder();
			BuildUrl(containerName.A(), blob, url);
			cc("x-ms-lease-id", leaseId.A());
			cc("If-Match", ifMatch.A());
			if (snapshot.g() > 0)
			{
				cD("snapshot", snapshot.A());
			}
			else if (!(deleteAction < 1))
			{
				W("x-ms-delete-snapshots", deleteAction == 1 ? "only" : "include");
			}

			if (deletePermanently)
			{
				cD("deletetype", "permanent");
			}

			js(url.A(), 6, "");
		}

		/// <summary>
		/// Deletes up to 256 blobs with one multipart/mixed request. Each part is a raw HTTP DELETE
		/// for "/container/blob" with its own date and its own authorization from
		/// ComputeAuthorization, so every part is signed separately. An empty list or one with more
		/// than 256 names throws 202 before anything is sent.
		/// </summary>
		private void BatchDeleteBlobs(string blobList,
			int deleteAction)
		{
			RequireContainer();
			jZ(blobList, "Blob list must be specified when calling this method.",
				true);
			if (deleteAction < 0 || deleteAction > 2)
				throw new StorageException(202, "DeleteAction must be 0, 1, or 2.");
			ItemList targets = new ItemList();
			TextBuilder message = new TextBuilder();
			ParseBlobList(blobList, targets);
			// When blobList is empty, ParseBlobList returns without adding targets, so this check
			// is what rejects it.
			if (targets.Count == 0)
				throw new StorageException(202, "Batch delete at least one target blob");
			if (targets.Count > 256)
			{
				message.y("Each batch delete request supports a maximum of %d subrequests, but was %d.", new object[] { 256, targets.Count });
				throw new StorageException(202, message.A());
			}

			TextBuilder url = new TextBuilder();
			string container = containerName.A();
			BuildUrl(container, "", url);
			cD("restype", "container");
			cD("comp", "batch");
			MultipartWriter multipart = new MultipartWriter(null, ((StringHelper)this).U);
			multipart.q(targets.Count);
			multipart.B("multipart/mixed");
			TextBuilder body;
			ItemList bodyHeaders;
			for (int index = 0; index < targets.Count; index++)
			{
				TextBuilder blobName = (TextBuilder)targets[index];
				ItemList requestHeaders = new ItemList();
				ItemList requestParameters = new ItemList();
				TextBuilder authorization = new TextBuilder();
				TextBuilder blobUrl = new TextBuilder();
				TextBuilder query = new TextBuilder();
				TextBuilder date = new TextBuilder();
				TextBuilder part = new TextBuilder();
				multipart.TJ()
					.Add((object)multipart.TX());
				multipart.A(index, "application/http");
				multipart.p(index, 4);
				// The permanent flag goes both into requestParameters, which the signature covers,
				// and into the part's request line, so the signed query and the sent query match.
				if (deletePermanently)
				{
					this.L(requestParameters, "deletetype", "permanent", false);
					query.W("?deletetype=permanent");
				}

				// For container "c" and blob "a" with a permanent delete, the part starts "DELETE
				// /c/a?deletetype=permanent HTTP/1.1". The blob name passes through
				// SharedKeySigner.y, as in BuildUrl.
				part.q("DELETE /%s/", new object[] { container });
				SharedKeySigner.y(blobName.A(), part);
				part.q("%s HTTP/1.1\r\n", new object[] { query.A() });
				if (!(deleteAction < 1))
				{
					string snapshotsOption = deleteAction == 1 ? "only" : "include";
					part.q("x-ms-delete-snapshots: %s\r\n", new object[] { snapshotsOption });
					this.L(requestHeaders, "x-ms-delete-snapshots", snapshotsOption, false);
				}

				BuildUrl(container, blobName.A(), blobUrl);
				ComputeAuthorization(6, blobUrl.A(), requestParameters, requestHeaders, true, authorization);
				// Copies into the part the x-ms-date entry that requestHeaders holds after
				// ComputeAuthorization, so the part carries the date used for signing; the loop
				// stops at the first match.
				for (int headerIndex = 0; headerIndex < requestHeaders.Count; headerIndex++)
				{
					IParameter header = (IParameter)requestHeaders[headerIndex];
					if (((StringHelper)this).x(header.B(), "x-ms-date") == 0)
					{
						date.W(header.n());
						part.q("x-ms-date: %s\r\n", new object[] { header.n() });
						break;
					}
				}

				part.q("Authorization: %s\r\n", new object[] { authorization.A() });
				part.U("Content-Length: 0\r\n");
				multipart.F(index, part.r());
			}

			body = new TextBuilder();
			multipart.p();
			body.q(multipart.TM());
			bodyHeaders = multipart.TT();
			// Only the Content-Type header of the multipart body is carried onto the outer
			// request; the other entries from TT() are not used.
			for (int headerIndex = 0; headerIndex < bodyHeaders.Count; headerIndex++)
			{
				HeaderEntry entry = (HeaderEntry)bodyHeaders[headerIndex];
				if (entry.T("Content-Type"))
				{
					W(entry.E(), entry.v());
					break;
				}
			}

			// Sent with method code 2 and the whole multipart text as body; ParseBatchResponse
			// then pairs reply parts with targets by position.
			js(url.A(), 2, body.A());
			ParseBatchResponse(targets);
		}

		public void DeleteContainer()
		{
			RequireContainer();
			TextBuilder url = new TextBuilder();
			BuildUrl(containerName.A(), "", url);
			cD("restype", "container");
			cc("x-ms-lease-id", leaseId.A());
			cc("If-Match", ifMatch.A());
			js(url.A(), 6, "");
		}

		/// <summary>
		/// DH and DN are turned on just for this download, and cV runs in the finally block even if
		/// J throws. The response content then goes through p into contentData.
		/// </summary>
		public void DownloadBlob(string blob)
		{
			RequireContainer();
			jZ(blob, "Blob must be specified when calling this method.",
				true);
			TextBuilder url = new TextBuilder();
			TextBuilder range = new TextBuilder();
			BuildUrl(containerName.A(), blob, url);
			cy("snapshot", snapshot.A());
			cc("x-ms-lease-id", leaseId.A());
			cc("If-Match", ifMatch.A());
			Dk(range);
			cc("x-ms-range", range.A());
			try
			{
				DH(true);
				DN(true);
				etag.E();
				J(url.A(), 1, "", false);
				etag.W(DL("ETag"));
			}
			finally
			{
				cV();
			}

			p(contentData, true);
		}

		/// <summary>
		/// Replaces blobs with a single entry and metadata with the reply's metadata, so both lists
		/// describe only this blob afterward. The lease id is sent only when no snapshot is
		/// targeted. BuildCopyRanges relies on this method leaving the fetched blob at blobs[0].
		/// </summary>
		public void FetchBlobProperties(string blobName)
		{
			RequireContainer();
			jZ(blobName, "Blob must be specified when calling this method.",
				true);
			cc("If-Match", ifMatch.A());
			if (snapshot.g() == 0)
			{
				cc("x-ms-lease-id", leaseId.A());
			}

			BlobInfo blob = new BlobInfo();
			ReadBlobProperties(blobName, snapshot.A(), blob);
			ReadCopyHeaders();
			appendedBlockCount = ((StringHelper)this).z(DL("x-ms-blob-committed-block-count"));
			blobs.Clear();
			blobs.Add((object)blob);
			metadata.Clear();
			ReadMetadataHeaders(metadata);
			FireBlobList(blob.ru(), blob.M(), blob.rb(), blob.rn(), blob.rr(),
				blob.rY(), blob.rK(),
				blob.rv(), blob.rC(), blob.rQ(), blob.rE(), blob.rg());
			MetadataEntry entry = null;
			for (int index = 0; index < metadata.Count; index++)
			{
				entry = (MetadataEntry)metadata[index];
				FireMetadataList(containerName.A(), blob.ru(),
					blob.rn(),
					entry.c(), entry.J());
			}
		}

		/// <summary>
		/// Replaces signedIdentifiers with those in the reply. Through ParsePublicAccess it returns
		/// 2 for "container", 1 for "blob" and 0 for any other value.
		/// </summary>
		public int GetContainerAccessPolicy()
		{
			RequireContainer();
			TextBuilder url = new TextBuilder();
			BuildUrl(containerName.A(), "", url);
			cD("restype", "container");
			cD("comp", "acl");
			cc("x-ms-lease-id", leaseId.A());
			js(url.A(), 1, "");
			signedIdentifiers.Clear();
			ParseSignedIdentifiers();
			return ParsePublicAccess(DL("x-ms-blob-public-access"));
		}

		/// <summary>
		/// Sent with method code 3. ParseContainerHeaders then reads the reply headers, and
		/// containers and metadata are replaced with this single container's values.
		/// </summary>
		public void GetContainerProperties()
		{
			RequireContainer();
			TextBuilder url = new TextBuilder();
			BuildUrl(containerName.A(), "", url);
			cD("restype", "container");
			cc("x-ms-lease-id", leaseId.A());
			js(url.A(), 3, "");
			ContainerInfo container = new ContainerInfo();
			ParseContainerHeaders(containerName.A(), container);
			containers.Clear();
			metadata.Clear();
			containers.Add((object)container);
			ReadMetadataHeaders(metadata);
			FireContainerList(container.U(), container.L(), container.T(), container.O(), container.F());
			MetadataEntry entry = null;
			for (int index = 0; index < metadata.Count; index++)
			{
				entry = (MetadataEntry)metadata[index];
				FireMetadataList(container.U(), "", "", entry.c(), entry.J());
			}
		}

		/// <summary>
		/// Builds a signed URL locally; no request is sent. Account and AccessKey must be set, and
		/// permissions and expiry may be left out only when a non-empty "si" query parameter is
		/// present. The resource type is "bs" for a blob snapshot, "b" for a blob and "c" for a
		/// container, over the signed resource "container" or "container/blob". mG in the finally
		/// block runs even if signing throws.
		/// </summary>
		public string CreateSharedAccessSignature(string blob,
			string permissions,
			string startTime,
			string expiryTime)
		{
			RequireContainer();
			cN(accountName.A(),
				"The Account property must be set before calling this method.");
			cN(accessKey.A(),
				"The AccessKey property must be set before calling this method.");
			int identifierIndex = cQ(queryParameters, "si");
			if (identifierIndex < 0 || ((StringHelper)this).W(((IParameter)queryParameters[identifierIndex]).n()) == 0)
			{
				cN(permissions,
					"Permissions must be specified when calling this method unless a non-empty \"si\" query parameter is present.");
				cN(expiryTime,
					"ExpiryTime must be specified when calling this method unless a non-empty \"si\" query parameter is present.");
			}

			base.X.E();
			try
			{
				TextBuilder resource = new TextBuilder();
				cD("sv", apiVersion.A());
				cy("sp", permissions);
				cy("st", startTime);
				cy("se", expiryTime);
				if (((StringHelper)this).W(blob) > 0)
				{
					if (snapshot.g() > 0)
					{
						cD("snapshot", snapshot.A());
						cD("sr", "bs");
					}
					else
					{
						cD("sr", "b");
					}
				}
				else
				{
					cD("sr", "c");
				}

				resource.W(containerName.A());
				if (((StringHelper)this).W(blob) > 0)
				{
					resource.n('/');
					resource.U(blob);
				}

				// Caller query parameters are merged after sv, sp, st, se and sr, and names
				// already present are skipped, so a caller pair cannot replace those.
				AddQueryParameters(true);
				signer.c(accountName.A(), accessKey.A());
				// The signature over account, resource and the parameters collected in qyd goes
				// into base.X and is added as sig. BuildRequestUrl then writes the full URL into
				// base.X, which becomes the return value.
				signer.k("blob", resource.A(), qyd, base.X);
				cD("sig", base.X.A());
				BuildUrl(containerName.A(), blob, resource);
				BuildRequestUrl(resource.A(), base.X);
			}
			finally
			{
				mG();
			}

			return base.X.A();
		}

		/// <summary>
		/// Always throws error 601, whatever the arguments.
		/// </summary>
		public void ReservedOperation(string first,
			string second)
		{
			throw new StorageException(601, "This method is not implemented; it is reserved for future use.");
		}

		/// <summary>
		/// Lease actions are 0 acquire, 1 renew, 2 change, 3 release and 4 break, the names that
		/// WriteLeaseAction writes. An empty blob targets the container lease. Acquire takes a
		/// duration of -1 or 15 to 60 seconds, and break takes a period of -1 or 0 to 60. Renew,
		/// change and release need LeaseId set first.
		/// </summary>
		public void ManageLease(string blob,
			int leaseAction,
			string proposedLeaseId,
			int duration)
		{
			if (leaseAction < 0 || leaseAction > 4)
				throw new StorageException(202, "LeaseAction must be 0, 1, 2, 3, or 4.");
			if (leaseAction >= 1 && leaseAction <= 3 && leaseId.g() == 0)
				throw new StorageException(202, "The LeaseId property must be set before calling this method with a LeaseAction of 1, 2, or 3.");
			if (leaseAction == 2 && ((StringHelper)this).W(proposedLeaseId) == 0)
				throw new StorageException(202, "When LeaseAction is 2, NewLeaseId must be specified.");
			if (leaseAction == 0 && duration != -1 && (duration < 15 || duration > 60))
				throw new StorageException(202, "When LeaseAction is 0, Duration must be -1 (infinite), or a number of seconds in the range 15 to 60.");
			if (leaseAction == 4 && duration != -1 && (duration < 0 || duration > 60))
				throw new StorageException(202, "When LeaseAction is 4, Duration must be -1 (unspecified), or a number of seconds in the range 0 to 60.");
			TextBuilder url = new TextBuilder();
			BuildUrl(containerName.A(), blob, url);
			cD("comp", "lease");
			WriteLeaseAction(leaseAction, base.X);
			W("x-ms-lease-action", base.X.A());
			if (((StringHelper)this).W(blob) == 0)
			{
				cD("restype", "container");
			}
			else
			{
				cc("If-Match", ifMatch.A());
			}

			if (leaseAction >= 1 && !(leaseAction > 3))
			{
				W("x-ms-lease-id", leaseId.A());
			}

			if (leaseAction == 0 || leaseAction == 2)
			{
				cc("x-ms-proposed-lease-id", proposedLeaseId);
			}

			if (leaseAction == 0)
			{
				this.z("x-ms-lease-duration", duration);
			}

			if (leaseAction == 4 && !(duration == -1))
			{
				this.z("x-ms-lease-break-period", duration);
			}

			js(url.A(), 5, "");
			// Keeps LeaseId in step with the reply: acquire and renew take the id the reply
			// returns, change adopts the proposed id, release clears it, and break leaves it
			// unchanged. For example, acquiring with duration 30 stores the returned id, which
			// later calls send as x-ms-lease-id.
			if (!(leaseAction > 1))
			{
				leaseId.W(DL("x-ms-lease-id"));
			}
			else if (leaseAction == 2)
			{
				leaseId.W(proposedLeaseId);
			}
			else if (leaseAction == 3)
			{
				leaseId.E();
			}

			// Only a break records a period; every other action resets it to -1.
			leaseBreakPeriod = leaseAction == 4 ? ((StringHelper)this).k(DL("x-ms-lease-time")) : -1;
		}

		/// <summary>
		/// Lists one page of blobs in Container. The include value joins the enabled options in the
		/// order deleted, metadata, snapshots, uncommittedblobs, so IncludeMetadata plus
		/// IncludeSnapshots gives "metadata,snapshots".
		/// </summary>
		public void ListBlobs()
		{
			RequireContainer();
			TextBuilder url = new TextBuilder();
			BuildUrl(containerName.A(), "", url);
			cD("restype", "container");
			cD("comp", "list");
			cy("marker", marker.A());
			cy("prefix", prefix.A());
			cy("delimiter", delimiter.A());
			jl(maxResults > 0, "maxresults", maxResults);
			StringList include = new StringList();
			if (includeSoftDeleted)
			{
				include.O("deleted");
			}

			if (includeMetadata)
			{
				include.O("metadata");
			}

			if (includeSnapshots)
			{
				include.O("snapshots");
			}

			if (includeUncommittedBlobs)
			{
				include.O("uncommittedblobs");
			}

			jw(include, ",", base.X);
			cy("include", base.X.A());
			js(url.A(), 1, "");
			// blobs is emptied unless qxs holds and a marker was sent, so continuation pages can
			// add to earlier ones. prefixList keeps its entries only when storePrefixList is on
			// and a marker was sent.
			if (!qxs || marker.g() == 0)
			{
				blobs.Clear();
			}

			if (!storePrefixList || marker.g() == 0)
				prefixList.S();
			ParseBlobListResponse();
			// The next marker replaces the one just sent, or the marker is cleared when the reply
			// has none, so calling ListBlobs until Marker is empty walks every page.
			if (!this.D("/EnumerationResults/NextMarker", marker))
			{
				marker.E();
			}
		}

		/// <summary>
		/// Sends with method code 1 and reads the blob's block list back into blockList through
		/// ParseBlockListResponse; neither blockList nor the content is sent. Without a snapshot,
		/// blockListType 0, 1 or 2 becomes "committed", "uncommitted" or "all". With a snapshot,
		/// the snapshot is sent in place of the type, and the type is not checked.
		/// </summary>
		public void CommitBlockList(string blockBlob,
			int blockListType)
		{
			RequireContainer();
			jZ(blockBlob, "BlockBlob must be specified when calling this method.",
				true);
			if (snapshot.g() == 0 && (blockListType < 0 || blockListType > 2))
				throw new StorageException(202, "BlockListType must be 0, 1, or 2.");
			TextBuilder url = new TextBuilder();
			BuildUrl(containerName.A(), blockBlob, url);
			cD("comp", "blocklist");
			cc("x-ms-lease-id", leaseId.A());
			if (snapshot.g() > 0)
			{
				cD("snapshot", snapshot.A());
			}
			else
			{
				WriteBlockListType(blockListType, true, base.X);
				cD("blocklisttype", base.X.A());
			}

			js(url.A(), 1, "");
			ParseBlockListResponse();
		}

		/// <summary>
		/// Pages through containers the same way ListBlobs pages through blobs, but with
		/// containerMarker; the include order is metadata, deleted, system.
		/// </summary>
		public void ListContainers()
		{
			TextBuilder url = new TextBuilder();
			StringList include = new StringList();
			BuildUrl("", "", url);
			cD("comp", "list");
			cy("marker", containerMarker.A());
			cy("prefix", prefix.A());
			jl(maxResults > 0, "maxresults", maxResults);
			if (includeMetadata)
			{
				include.O("metadata");
			}

			if (includeSoftDeleted)
			{
				include.O("deleted");
			}

			if (includeSystemContainers)
			{
				include.O("system");
			}

			jw(include, ",", base.X);
			cy("include", base.X.A());
			js(url.A(), 1, "");
			if (!qxs || containerMarker.g() == 0)
			{
				containers.Clear();
			}

			ParseContainerListResponse();
			if (!this.D("/EnumerationResults/NextMarker", containerMarker))
			{
				containerMarker.E();
			}
		}

		/// <summary>
		/// Replaces pageRanges with the reply's ranges. A Range of "0-1023" goes out as
		/// "bytes=0-1023", and Snapshot and PreviousSnapshot go out under the snapshot and
		/// prevsnapshot names.
		/// </summary>
		public void ListPageRanges(string pageBlob)
		{
			RequireContainer();
			jZ(pageBlob, "PageBlob must be specified when calling this method.",
				true);
			TextBuilder url = new TextBuilder();
			BuildUrl(containerName.A(), pageBlob, url);
			cD("comp", "pagelist");
			cy("snapshot", snapshot.A());
			cy("prevsnapshot", previousSnapshot.A());
			cc("x-ms-lease-id", leaseId.A());
			cc("If-Match", ifMatch.A());
			if (base.C.g() > 0)
			{
				base.X.W("bytes=");
				base.X.U(base.C.A());
				cc("x-ms-range", base.X.A());
			}

			js(url.A(), 1, "");
			ParsePageRanges();
		}

		/// <summary>
		/// Returns the block id as sent, which PutBlockInternal writes into base.X after any
		/// encoding; the block body is contentData, sent through UploadContent.
		/// </summary>
		public string PutBlock(string blockBlob,
			string blockId)
		{
			RequireContainer();
			jZ(blockBlob, "BlockBlob must be specified when calling this method.",
				true);
			cN(blockId, "BlockId must be specified when calling this method.");
			PutBlockInternal(blockBlob, blockId, base.X, null, false);
			return base.X.A();
		}

		/// <summary>
		/// Only the PutBlockFromURL action in Re calls this. copySourceUrl is set so that
		/// PutBlockInternal, called with fromUrl true, uses it as the copy source.
		/// </summary>
		private string PutBlockFromUrl(string blockBlob,
			string blockId,
			string sourceUrl)
		{
			RequireContainer();
			jZ(blockBlob, "BlockBlob must be specified when calling this method.",
				true);
			cN(blockId, "BlockId must be specified when calling this method.");
			cN(sourceUrl,
				"The CopySourceURL property must be set before calling this method.");
			copySourceUrl.W(sourceUrl);
			// The source URL is set only for this call and then cleared, also when it fails, so
			// later operations do not copy by accident.
			try
			{
				PutBlockInternal(blockBlob, blockId, base.X, null, true);
			}
			finally
			{
				copySourceUrl.W("");
			}
			return base.X.A();
		}

		/// <summary>
		/// Commits blockList to a block blob while carrying over what the existing blob already
		/// has. It first reads the blob's current properties and metadata, then sends a BlockList
		/// body with one element per entry and stores the new ETag. If qye is off on entry, it is
		/// turned on and cb runs; the finally block always turns qye off and runs mG.
		/// </summary>
		public void PutBlockList(string blockBlob,
			string blockListString)
		{
			RequireContainer();
			jZ(blockBlob, "BlockBlob must be specified when calling this method.",
				true);
			try
			{
				if (!qye)
				{
					qye = true;
					cb();
				}
				TextBuilder savedHeaders = new TextBuilder();
				BlobInfo blob = new BlobInfo();
				ItemList existingMetadata = new ItemList();
				cc("If-Match", ifMatch.A());
				// The extra headers are set aside so they do not go out with the probe. They are
				// put back even when the probe fails, because its exceptions are swallowed.
				savedHeaders.tk(extraHeaders);
				extraHeaders.E();
				try
				{
					// Any failure here is ignored, so a blob that does not exist yet can still be
					// committed.
					ReadBlobProperties(blockBlob, "", blob);
					ReadMetadataHeaders(existingMetadata);
				}
				catch (Exception)
				{
				}

				extraHeaders.tk(savedHeaders);
				// A probed blob with non-empty ru() whose rb(), the value FireBlobList receives as
				// blobType, is not 0 (block) is refused with 604 before anything is written.
				if (((StringHelper)this).W(blob.ru()) > 0 &&
				    blob.rb() != 0)
				{
					throw new StorageException(604, "The specified blob is not a block blob.");
				}

				// A non-empty blockListString replaces blockList. An empty one leaves it as it is,
				// which UploadInBlocks relies on to commit the blocks that jQ added.
				ParseBlockListString(blockListString);
				TextBuilder url = new TextBuilder();
				BuildUrl(containerName.A(), blockBlob, url);
				cD("comp", "blocklist");
				// A non-empty rC() from the probe, the value FireBlobList receives as blobEtag,
				// takes precedence over IfMatch for the commit.
				cc("If-Match", ((StringHelper)this).W(blob.rC()) > 0
					? blob.rC()
					: ifMatch.A());
				// The commit carries either the current metadata list or, by default, the metadata
				// read in the probe, so existing metadata is resent unless
				// sendMetadataOnPutBlockList is set.
				AddMetadataHeaders(sendMetadataOnPutBlockList ? metadata : existingMetadata);
				// The lease id is sent only when the probed blob's rE() holds.
				if (blob.rE())
				{
					cc("x-ms-lease-id", leaseId.A());
				}

				// The probed blob's content headers are copied forward unless
				// extraHeaders.ty("x-ms-blob-") holds, in which case only the caller's headers are
				// sent.
				if (!extraHeaders.ty("x-ms-blob-"))
				{
					cc("x-ms-blob-cache-control", blob.n());
					cc("x-ms-blob-content-disposition", blob.L());
					cc("x-ms-blob-content-encoding", blob.z());
					cc("x-ms-blob-content-language", blob.rA());
					cc("x-ms-blob-content-md5", blob.ro());
					cc("x-ms-blob-content-type", blob.rY());
				}

				n();
				rha.r("BlockList", "");
				TextBuilder elementName = new TextBuilder();
				for (int index = 0; index < blockList.Count; index++)
				{
					BlockEntry entry = (BlockEntry)blockList[index];
					// Each entry becomes an element named Committed, Uncommitted or Latest. With
					// encodeBlockIds on, the id is written through entry.U, because blockList
					// holds ids as the caller gave them.
					WriteBlockListType(entry.E(), false, elementName);
					if (encodeBlockIds)
					{
						entry.U(base.X);
						c(elementName.A(), base.X.A());
					}
					else
					{
						c(elementName.A(), entry.g());
					}
				}

				rha.W();
				rha.n();
				etag.E();
				js(url.A(), 5, rha.J());
				etag.W(DL("ETag"));
			}
			finally
			{
				qye = false;
				mG();
			}
		}

		/// <summary>
		/// Works out the destination and source byte ranges for a page copy from CopySourceURL. A
		/// Range of "100-199" gives source start 100 and length 100, so with writeOffset 512 the
		/// ranges are "bytes=512-611" and "bytes=100-199". A missing or leading dash throws, and so
		/// does a range whose end lies before its start, since the length comes out zero or less.
		/// </summary>
		private void BuildCopyRanges(long writeOffset,
			TextBuilder destRange,
			TextBuilder sourceRange)
		{
			long sourceStart = 0L;
			long length = 0L;
			if (base.C.g() > 0)
			{
				int dashIndex = base.C.th('-');
				if (!(dashIndex > 0))
					throw new StorageException(202, "The Range property's value is not formatted correctly.");
				TextBuilder rangePart = new TextBuilder();
				rangePart.tk(base.C);
				rangePart.W(0, dashIndex);
				sourceStart = rangePart.rA();
				if (base.C.g() > dashIndex + 1)
				{
					rangePart.W(base.C.tA(dashIndex + 1));
					length = rangePart.rA() - sourceStart + 1L;
					if (!(length > 0L))
						throw new StorageException(202, "The StartByte property must be less than the size of the byte range specified by the Range property.");
				}
			}

			// With no Range, or an open end such as "100-", the length is the source blob's rr(),
			// read by running FetchBlobProperties on the source container and blob. That call
			// replaces blobs and metadata and fires events as a side effect. Container is restored
			// in the finally block even if it throws.
			if (length == 0L)
			{
				TextBuilder sourcePath = new TextBuilder();
				UriHelper.J(copySourceUrl.A(), sourcePath);
				TextBuilder sourceContainer = new TextBuilder();
				TextBuilder sourceBlob = new TextBuilder();
				ISecureConfig.S(sourcePath.A(), sourceContainer, sourceBlob, true);
				string savedContainer = containerName.A();
				containerName.W(sourceContainer.A());
				try
				{
					FetchBlobProperties(sourceBlob.A());
				}
				finally
				{
					containerName.W(savedContainer);
				}
				BlobInfo sourceInfo;
				if (blobs.Count == 0)
				{
					TextBuilder message = new TextBuilder();
					message.y("Cannot get info from this url [%s]: ", new object[] { copySourceUrl.A() });
					throw new StorageException(202, message.A());
				}

				sourceInfo = (BlobInfo)blobs[0];
				length = sourceInfo.rr();
			}

			destRange.y("bytes=%lld-%lld", new object[] { writeOffset, writeOffset + length - 1L });
			sourceRange.y("bytes=%lld-%lld", new object[] { sourceStart, sourceStart + length - 1L });
		}

		/// <summary>
		/// Writes pages at writeOffset, which must be a non-negative multiple of 512. Without
		/// CopySourceURL, the range covers the local content, so 1024 bytes at offset 0 become
		/// "bytes=0-1023". With it, BuildCopyRanges supplies both ranges and no body is sent.
		/// </summary>
		public void UpdatePages(string pageBlob,
			long writeOffset)
		{
			RequireContainer();
			jZ(pageBlob, "PageBlob must be specified when calling this method.",
				true);
			if (writeOffset < 0L || writeOffset % 512L != 0L)
				throw new StorageException(202, "WriteOffset must be greater than or equal to 0, and a multiple of 512.");
			TextBuilder destRange = new TextBuilder();
			TextBuilder sourceRange = new TextBuilder();
			TextBuilder url;
			if (copySourceUrl.g() == 0)
			{
				this.cp();
				long dataSize = Di(contentData);
				destRange.y("bytes=%lld-%lld", new object[] { writeOffset, writeOffset + dataSize - 1L });
			}
			else
			{
				BuildCopyRanges(writeOffset, destRange, sourceRange);
			}

			url = new TextBuilder();
			BuildUrl(containerName.A(), pageBlob, url);
			cD("comp", "page");
			W("x-ms-page-write", "update");
			W("x-ms-range", destRange.A());
			cc("x-ms-lease-id", leaseId.A());
			cc("If-Match", ifMatch.A());
			if (copySourceUrl.g() > 0)
			{
				W("x-ms-copy-source", copySourceUrl.A());
				W("x-ms-source-range", sourceRange.A());
				js(url.A(), 5, "");
			}
			else
			{
				UploadContent(url.A(), false);
			}
		}

		/// <summary>
		/// Sends a general request to a blob, a container or the account root, depending on which
		/// names are empty. The five accepted method codes are checked in the same order in which
		/// the error message names GET, HEAD, POST, PUT and DELETE. The reply body goes into
		/// contentData and its ETag into etag; when q() holds, the response headers are collected
		/// through DC and handed to aX.
		/// </summary>
		public void ExecuteBlobRequest(string httpMethod,
			string blob,
			string body)
		{
			if (containerName.g() == 0 &&
			    ((StringHelper)this).W(blob) > 0)
				throw new StorageException(202, "The Container property must be set if Blob is non-empty.");
			int method = base.c(httpMethod, 1);
			if (!(method == 1 ||
			      method == 3 ||
			      method == 2 ||
			      method == 5 ||
			      method == 6))
				throw new StorageException(202, "HttpMethod must be GET, HEAD, POST, PUT, or DELETE.");
			TextBuilder url = new TextBuilder();
			BuildUrl(containerName.A(), blob, url);
			if (((StringHelper)this).W(blob) > 0)
			{
				cy("snapshot", snapshot.A());
			}

			cc("x-ms-lease-id", leaseId.A());
			cc("If-Match", ifMatch.A());
			jP(false, -1L, false);
			etag.E();
			J(url.A(), method, body, false);
			p(contentData, false);
			etag.W(DL("ETag"));
			if (this.q())
			{
				TextBuilder responseHeaders = new TextBuilder();
				DC(responseHeaders);
				aX(responseHeaders);
			}
		}

		/// <summary>
		/// Sends the public access level and the whole signedIdentifiers list as the body in one
		/// request. 0 sends no access header, 1 sends "blob" and 2 sends "container", the reverse
		/// of ParsePublicAccess; any other value throws 202.
		/// </summary>
		public void SetContainerAccessPolicy(int publicAccess)
		{
			RequireContainer();
			if (publicAccess < 0 || publicAccess > 2)
				throw new StorageException(202, "PublicAccess must be 0, 1, or 2.");
			TextBuilder url = new TextBuilder();
			BuildUrl(containerName.A(), "", url);
			cD("restype", "container");
			cD("comp", "acl");
			cc("x-ms-lease-id", leaseId.A());
			if (publicAccess > 0)
			{
				W("x-ms-blob-public-access",
					publicAccess == 1 ? "blob" : "container");
			}

			n();
			rha.r("SignedIdentifiers", "");
			SettingsStore identifier;
			int index = 0;
			for (; index < signedIdentifiers.Count; index++)
			{
				// The SettingsStore slots map as ParseSignedIdentifiers fills them: second is Id,
				// fourth Start, first Expiry and third Permission. So GetContainerAccessPolicy
				// followed by this call writes the same identifiers back.
				identifier = (SettingsStore)signedIdentifiers[index];
				rha.r("SignedIdentifier", "");
				c("Id", identifier.GetSecondValue());
				rha.r("AccessPolicy", "");
				c("Start", identifier.GetFourthValue());
				c("Expiry", identifier.GetFirstValue());
				c("Permission", identifier.GetThirdValue());
				rha.W();
				rha.W();
			}

			rha.W();
			rha.n();
			js(url.A(), 5, rha.J());
		}

		public void UndeleteBlob(string blob)
		{
			RequireContainer();
			jZ(blob, "Blob must be specified when calling this method.",
				true);
			TextBuilder url = new TextBuilder();
			BuildUrl(containerName.A(), blob, url);
			cD("comp", "undelete");
			js(url.A(), 5, "");
		}

		/// <summary>
		/// Needs no Container property: the container name comes from the argument and is sent
		/// again with its deleted version under the x-ms-deleted-container names.
		/// </summary>
		public void UndeleteContainer(string container,
			string version)
		{
			jZ(container, "Container must be specified when calling this method.",
				true);
			TextBuilder url = new TextBuilder();
			BuildUrl(container, "", url);
			cD("restype", "container");
			cD("comp", "undelete");
			W("x-ms-deleted-container-name", container);
			W("x-ms-deleted-container-version", version);
			js(url.A(), 5, "");
		}

		/// <summary>
		/// Sends the content properties held by the matching entry in blobs, so the blob must first
		/// be loaded through FetchBlobProperties or ListBlobs and may be edited through Re in
		/// between. FindBlob skips snapshot entries, and when nothing matches, 604 is thrown.
		/// </summary>
		public void SetBlobProperties(string blobName)
		{
			RequireContainer();
			jZ(blobName, "Blob must be specified when calling this method.",
				true);
			BlobInfo blob = FindBlob(blobName);
			if (blob == null)
			{
				TextBuilder message = new TextBuilder();
				message.W("Could not find an item in the Blob");
				message.U("s collection property");
				message.U(" with the specified blob name.");
				throw new StorageException(604, message.A());
			}

			TextBuilder url = new TextBuilder();
			BuildUrl(containerName.A(), blobName, url);
			cD("comp", "properties");
			cc("x-ms-lease-id", leaseId.A());
			cc("If-Match", ifMatch.A());
			cc("x-ms-blob-cache-control", blob.n());
			cc("x-ms-blob-content-disposition", blob.L());
			cc("x-ms-blob-content-encoding", blob.z());
			cc("x-ms-blob-content-language", blob.rA());
			cc("x-ms-blob-content-md5", blob.ro());
			cc("x-ms-blob-content-type", blob.rY());
			js(url.A(), 5, "");
		}

		/// <summary>
		/// An empty blob name targets the container, since jK receives the empty-name test together
		/// with restype=container; the whole metadata list is sent.
		/// </summary>
		public void SetBlobMetadata(string blob)
		{
			RequireContainer();
			TextBuilder url = new TextBuilder();
			BuildUrl(containerName.A(), blob, url);
			jK(((StringHelper)this).W(blob) == 0, "restype", "container");
			cD("comp", "metadata");
			cc("x-ms-lease-id", leaseId.A());
			AddMetadataHeaders(metadata);
			js(url.A(), 5, "");
		}

		/// <summary>
		/// newSize -1 leaves the size alone; any other value must be a non-negative multiple of
		/// 512. Sequence action 0 changes nothing, and 1 sends "increment" without a number.
		/// Actions 2 ("update") and 3 ("max") also send newSequenceNum, which must then be 0 or
		/// more.
		/// </summary>
		public void SetPageBlobProperties(string pageBlob,
			long newSize,
			int sequenceNumAction,
			long newSequenceNum)
		{
			RequireContainer();
			jZ(pageBlob, "PageBlob must be specified when calling this method.",
				true);
			if (newSize != -1L &&
			    (newSize < 0L || newSize % 512L != 0L))
				throw new StorageException(202, "NewSize must be -1, or a value that is greater than or equal to 0 and a multiple of 512.");
			if (sequenceNumAction < 0 || sequenceNumAction > 3)
				throw new StorageException(202, "SequenceNumAction must be 0, 1, 2, or 3.");
			if (sequenceNumAction >= 2 && newSequenceNum < 0L)
				throw new StorageException(202, "When SequenceNumAction is 2 or 3, NewSequenceNum must be a value in the range 0 to 2^63 - 1.");
			TextBuilder url = new TextBuilder();
			BuildUrl(containerName.A(), pageBlob, url);
			cD("comp", "properties");
			cc("x-ms-lease-id", leaseId.A());
			cc("If-Match", ifMatch.A());
			if (!(newSize == -1L))
			{
				this.cs("x-ms-blob-content-length", newSize);
			}

			if (sequenceNumAction != 0)
			{
				WriteSequenceNumberAction(sequenceNumAction, base.X);
				W("x-ms-sequence-number-action", base.X.A());
				if (!(sequenceNumAction < 2))
				{
					this.cs("x-ms-blob-sequence-number", newSequenceNum);
				}
			}

			js(url.A(), 5, "");
		}

		/// <summary>
		/// Names without the "x-ms-meta-" prefix gain it, so "owner" goes out as "x-ms-meta-owner";
		/// names that already start with it go out unchanged.
		/// </summary>
		private void AddMetadataHeaders(ItemList entries)
		{
			MetadataEntry entry;
			TextBuilder headerName = new TextBuilder();
			for (int index = 0; index < entries.Count; index++)
			{
				entry = (MetadataEntry)entries[index];
				headerName.W(entry.c());
				if (!headerName.tt("x-ms-meta-"))
				{
					headerName.W("x-ms-meta-");
					headerName.U(entry.c());
				}

				W(headerName.A(), entry.J());
			}
		}

		/// <summary>
		/// Builds the scheme, account, ".blob", endpoint and '/', then the container and, only when
		/// a container is given, '/' and the blob passed through SharedKeySigner.y. Account "acct",
		/// container "c" and blob "b" give the https scheme, "acct.blob", the endpoint suffix, then
		/// "/c/b". An empty account throws 603, and any SharedAccessSignature is appended last.
		/// </summary>
		private void BuildUrl(string container,
			string blob,
			TextBuilder url)
		{
			if (accountName.g() == 0)
				throw new StorageException(603, "Account must be set.");
			url.W(useHttps ? "https://" : "http://");
			url.U(accountName.A());
			url.U(".blob");
			url.U(endpoint.A());
			url.n('/');
			if (((StringHelper)this).W(container) > 0)
			{
				url.U(container);
				if (((StringHelper)this).W(blob) > 0)
				{
					url.n('/');
					SharedKeySigner.y(blob, url);
				}
			}

			AppendSharedAccessSignature(url);
		}

		/// <summary>
		/// Rebuilds the whole reply text from xT, xd and the body so that MultipartWriter can split
		/// it into parts. The part count must equal the number of targets, and parts are paired
		/// with targets by position.
		/// </summary>
		private void ParseBatchResponse(ItemList targets)
		{
			MultipartWriter multipart = new MultipartWriter(null, ((StringHelper)this).U);
			TextBuilder response = new TextBuilder();
			multipart.q(256);
			response.U(xT() + "\r\n" + xd() +
				"\r\n" +
				StringSplitter.FE(xa()));
			multipart.W(response.r());
			multipart.L();
			int partCount = multipart.TO();
			TextBuilder errors = new TextBuilder();
			if (!(partCount == targets.Count))
			{
				errors.y("Batch delete mismatch: expected %d, got %d.", new object[] { partCount, targets.Count });
				throw new StorageException(0, errors.A());
			}

			bool failed = false;
			for (int index = 0; index < multipart.TO(); index++)
			{
				TextBuilder blobName = (TextBuilder)targets[index];
				TextBuilder statusLine = new TextBuilder();
				MultipartPart2 part = multipart.M(index);
				statusLine.q(part.p());
				TextBuilder statusCode = new TextBuilder();
				TextBuilder statusText = new TextBuilder();
				// The status code lies between the first and second spaces of the part's status
				// line, and the text runs from the second space to the CRLF, so "HTTP/1.1 404 The
				// specified blob does not exist." gives 404. Any code other than 202 fires an
				// error and is recorded, and all failures are thrown together as 600 after the
				// loop.
				int firstSpace = statusLine.th(' ');
				int secondSpace = statusLine.v(' ', firstSpace + 1);
				int lineEnd = statusLine.tq("\r\n");
				statusCode.tk(statusLine);
				statusText.tk(statusLine);
				statusCode.W(firstSpace + 1, secondSpace);
				statusText.W(secondSpace + 1, lineEnd);
				if (!(statusCode.z() == 202))
				{
					errors.q("Failed to delete blob '%s'. Details: %s %s.\n", new object[] { blobName.A(), statusCode.A(), statusText.A() });
					FireError(statusCode.z(), errors.A());
					failed = true;
				}
			}

			if (failed)
				throw new StorageException(600, errors.A());
		}

		/// <summary>
		/// An empty value returns without touching targets. Otherwise the names are split on
		/// commas, each must be non-empty, and targets is replaced with them.
		/// </summary>
		private void ParseBlobList(string value,
			ItemList targets)
		{
			if (((StringHelper)this).W(value) == 0)
				return;
			StringList names = new StringList();
			M(value, ",", names, false, false, true);
			if (names.r() == 0)
				throw new StorageException(202, "Malformed blob list string.");
			targets.Clear();
			for (int index = 0; index < names.r(); index++)
			{
				TextBuilder name = new TextBuilder();
				name.W(names.F(index));
				if (!(name.g() > 0))
					throw new StorageException(202, "Blob name can not be empty.");
				targets.Add((object)name);
			}
		}

		/// <summary>
		/// Each item starts with "C:", "U:" or "L:" for block type 0, 1 or 2, and the rest is the
		/// block id, so "C:abc,U:def" gives (abc, 0) and (def, 1). An item of just "C:", or one
		/// without a known prefix, throws 202. An empty value leaves blockList untouched.
		/// </summary>
		private void ParseBlockListString(string value)
		{
			if (((StringHelper)this).W(value) == 0)
				return;
			StringList items = new StringList();
			M(value, blockListSeparator.A(), items, false, false, true);
			if (items.r() == 0)
				throw new StorageException(202, "Malformed block list string.");
			blockList.Clear();
			for (int index = 0; index < items.r(); index++)
			{
				string item = items.F(index);
				int blockType;
				if (n("C:", item, 2) ==
				    0)
					blockType = 0;
				else if (n("U:", item, 2) ==
				         0)
					blockType = 1;
				else if (n("L:", item, 2) ==
				         0)
					blockType = 2;
				else
					throw new StorageException(202, "Malformed block list string; each item must begin with \"C:\", \"U:\", or \"L:\".");
				if (((StringHelper)this).W(item) > 2)
				{
					AddBlockListEntry(StringSplitter.cN(item, 2), blockType);
				}
				else
				{
					throw new StorageException(202, "Malformed block string; each item must include a block Id.");
				}
			}
		}

		/// <summary>
		/// Returns the first entry whose name matches and whose rn(), the value FireBlobList
		/// receives as snapshotName, is empty; otherwise it returns null.
		/// </summary>
		private BlobInfo FindBlob(string name)
		{
			for (int index = 0; index < blobs.Count; index++)
			{
				BlobInfo blob = (BlobInfo)blobs[index];
				if (((StringHelper)this).W(blob.rn()) == 0 &&
				    ((StringHelper)this).x(name, blob.ru()) == 0)
					return blob;
			}

			return null;
		}

		/// <summary>
		/// Returns the value unchanged when no DateFormat is set or the value is empty. Otherwise
		/// DateFormatter parses it with inputFormat and renders it in the configured format.
		/// </summary>
		private string FormatDate(string value,
			string inputFormat,
			TextBuilder outputFormat)
		{
			if (outputFormat.g() == 0 || value.Length == 0)
			{
				return value;
			}
			else
			{
				DateFormatter formatter = new DateFormatter(value, inputFormat);
				return formatter.I(outputFormat.A());
			}
		}

		/// <summary>
		/// Reads a blob's properties with method code 3 and the given snapshot, then fills blob
		/// from the reply headers. FetchBlobProperties and the PutBlockList probe both use it.
		/// </summary>
		protected internal void ReadBlobProperties(string blobName,
			string snapshotName,
			BlobInfo blob)
		{
			TextBuilder url = new TextBuilder();
			BuildUrl(containerName.A(), blobName, url);
			cy("snapshot", snapshotName);
			js(url.A(), 3, "");
			ParseBlobHeaders(blobName, snapshotName, blob);
		}

		/// <summary>
		/// "AppendBlob" maps to 2 and "PageBlob" to 1; anything else, including "BlockBlob" and an
		/// empty value, maps to 0.
		/// </summary>
		private int ParseBlobType(string value)
		{
			if (((StringHelper)this).x(value, "AppendBlob") == 0)
			{
				return 2;
			}
			else if (((StringHelper)this).x(value, "PageBlob") == 0)
			{
				return 1;
			}
			else
				return 0;
		}

		private void WriteBlobType(int blobType,
			TextBuilder output)
		{
			switch (blobType)
			{
				case 2:
					output.W("AppendBlob");
					break;
				case 1:
					output.W("PageBlob");
					break;
				default:
					output.W("BlockBlob");
					break;
			}
		}

		/// <summary>
		/// With forQuery, the lowercase blocklisttype values are used, where type 2 is "all";
		/// otherwise the element names Committed, Uncommitted and Latest are used.
		/// </summary>
		private void WriteBlockListType(int blockType,
			bool forQuery,
			TextBuilder output)
		{
			switch (blockType)
			{
				case 2:
					output.W(forQuery ? "all" : "Latest");
					break;
				case 1:
					output.W(forQuery ? "uncommitted" : "Uncommitted");
					break;
				default:
					output.W(forQuery ? "committed" : "Committed");
					break;
			}
		}

		private void WriteLeaseAction(int leaseAction,
			TextBuilder output)
		{
			switch (leaseAction)
			{
				case 4:
					output.W("break");
					break;
				case 3:
					output.W("release");
					break;
				case 2:
					output.W("change");
					break;
				case 1:
					output.W("renew");
					break;
				default:
					output.W("acquire");
					break;
			}
		}

		/// <summary>
		/// Maps the lease state text to 4 for broken, 3 for breaking, 2 for expired, 1 for leased
		/// and 0 for any other value.
		/// </summary>
		private int ParseLeaseState(string value)
		{
			if (((StringHelper)this).x(value, "broken") ==
			    0)
				return 4;
			else if (((StringHelper)this).x(value, "breaking") ==
			         0)
				return 3;
			else if (((StringHelper)this).x(value, "expired") ==
			         0)
				return 2;
			else if (((StringHelper)this).x(value, "leased") ==
			         0)
				return 1;
			else
				return 0;
		}

		private int ParsePublicAccess(string value)
		{
			if (((StringHelper)this).x(value, "container") == 0)
				return 2;
			else if (((StringHelper)this).x(value, "blob") == 0)
				return 1;
			else
				return 0;
		}

		/// <summary>
		/// Action 0 empties output, but SetPageBlobProperties calls this only for actions 1 to 3.
		/// </summary>
		private void WriteSequenceNumberAction(int action,
			TextBuilder output)
		{
			switch (action)
			{
				case 3:
					output.W("max");
					break;
				case 2:
					output.W("update");
					break;
				case 1:
					output.W("increment");
					break;
				default:
					output.E();
					break;
			}
		}

		/// <summary>
		/// Identifiers are addressed from 1 to the count that base.L() gives. Id is read for each,
		/// while Expiry, Permission and Start are set only when present, in the slots that
		/// SetContainerAccessPolicy reads back.
		/// </summary>
		private void ParseSignedIdentifiers()
		{
			if (base.y("/SignedIdentifiers"))
			{
				for (int count = base.L(), index = 1; !(index > count); index++)
				{
					SettingsStore identifier = new SettingsStore();
					U("/SignedIdentifiers", index, "/Id");
					identifier.SetSecondValue(I());
					if (q("/SignedIdentifiers", index, "/AccessPolicy/Expiry"))
					{
						identifier.SetFirstValue(I());
					}

					if (q("/SignedIdentifiers", index,
						"/AccessPolicy/Permission"))
					{
						identifier.SetThirdValue(I());
					}

					if (q("/SignedIdentifiers", index, "/AccessPolicy/Start"))
					{
						identifier.SetFourthValue(I());
					}

					signedIdentifiers.Add((object)identifier);
				}
			}
		}

		/// <summary>
		/// Fills blob from the headers of the last reply. Boolean fields come from text tests:
		/// lease status "locked", lease duration "infinite" and access tier inferred "true". The
		/// sequence number is read only when the parsed type is 1.
		/// </summary>
		private void ParseBlobHeaders(string blobName,
			string snapshotName,
			BlobInfo blob)
		{
			blob.A();
			blob.al(DL("x-ms-access-tier"));
			blob.aN(DL("x-ms-access-tier-change-time"));
			blob.aK(O("true",
				DL("x-ms-access-tier-inferred")) == 0);
			blob.aw(DL("x-ms-archive-status"));
			blob.aV(DL("Cache-Control"));
			blob.aQ(containerName.A());
			blob.aZ(DL("Content-Disposition"));
			blob.Yo(DL("Content-Encoding"));
			blob.Yh(DL("Content-Language"));
			blob.Yj(((StringHelper)this).z(DL("Content-Length")));
			blob.Yd(DL("Content-MD5"));
			blob.Yi(DL("Content-Type"));
			blob.Ye(DL("x-ms-creation-time"));
			blob.YR(DL("ETag"));
			blob.YG(O("locked",
				DL("x-ms-lease-status")) == 0);
			blob.YC(O("infinite",
				DL("x-ms-lease-duration")) == 0);
			blob.Ya(ParseLeaseState(DL("x-ms-lease-state")));
			blob.Ym(FormatDate(DL("Last-Modified"), "ddd, dd MMM yyyy HH':'mm':'ss 'GMT'", dateFormat));
			blob.YX(blobName);
			blob.YP(snapshotName);
			blob.Yu(ParseBlobType(DL("x-ms-blob-type")));
			if (blob.rb() == 1)
			{
				blob.Yf(((StringHelper)this).z(DL("x-ms-blob-sequence-number")));
			}
		}

		/// <summary>
		/// Each entry under Blobs is either a Blob, which becomes a BlobInfo in blobs and fires
		/// FireBlobList, or a BlobPrefix, whose name fires FirePrefixList and is stored only with
		/// storePrefixList. The container name comes from the reply's ContainerName attribute and
		/// falls back to Container. Entries are addressed from index 1.
		/// </summary>
		private void ParseBlobListResponse()
		{
			TextBuilder listContainer = new TextBuilder();
			if (!B("/EnumerationResults", "ContainerName", listContainer))
			{
				listContainer.tk(containerName);
			}

			base.B("/EnumerationResults/Blobs");
			int count = base.L();
			TextBuilder path = new TextBuilder();
			for (int index = 1; !(index > count); index++)
			{
				base.J("/EnumerationResults/Blobs", index);
				if (((StringHelper)this).x("Blob", r()) == 0)
				{
					path.W(p());
					BlobInfo blob = new BlobInfo();
					blob.aQ(listContainer.A());
					if (y(path.A(), "/Properties/AccessTier"))
					{
						blob.al(I());
					}

					if (y(path.A(),
						"/Properties/AccessTierChangeTime"))
					{
						blob.aN(I());
					}

					if (y(path.A(),
						"/Properties/AccessTierInferred"))
					{
						blob.aK(T());
					}

					if (y(path.A(),
						"/Properties/ArchiveStatus"))
					{
						blob.aw(I());
					}

					if (y(path.A(), "/Properties/Cache-Control"))
					{
						blob.aV(I());
					}

					if (y(path.A(),
						"/Properties/Content-Disposition"))
					{
						blob.aZ(I());
					}

					if (y(path.A(), "/Properties/Content-Encoding"))
					{
						blob.Yo(I());
					}

					if (y(path.A(), "/Properties/Content-Language"))
					{
						blob.Yh(I());
					}

					if (y(path.A(), "/Properties/Content-Length"))
					{
						blob.Yj(F());
					}

					if (y(path.A(), "/Properties/Content-MD5"))
					{
						blob.Yd(I());
					}

					if (y(path.A(), "/Properties/Content-Type"))
					{
						blob.Yi(I());
					}

					if (y(path.A(), "/Properties/Creation-Time"))
					{
						blob.Ye(I());
					}

					if (y(path.A(), "/Properties/Etag"))
					{
						blob.YR(I());
					}

					if (y(path.A(), "/Properties/LeaseStatus"))
					{
						blob.YG(((StringHelper)this).x("locked", I()) ==
						      0);
					}

					if (y(path.A(), "/Properties/LeaseDuration"))
					{
						blob.YC(((StringHelper)this).x("infinite", I()) ==
						      0);
					}

					if (y(path.A(), "/Properties/LeaseState"))
					{
						blob.Ya(ParseLeaseState(I()));
					}

					if (y(path.A(),
						"/Properties/RemainingRetentionDays"))
					{
						blob.YY(base.U());
					}

					if (y(path.A(), "/Properties/Last-Modified"))
					{
						blob.Ym(FormatDate(I(), "ddd, dd MMM yyyy HH':'mm':'ss 'GMT'", dateFormat));
					}

					if (y(path.A(), "/Name"))
					{
						blob.YX(I());
					}

					if (y(path.A(),
						"/Properties/x-ms-blob-sequence-number"))
					{
						blob.Yf(F());
					}

					if (y(path.A(), "/Snapshot"))
					{
						blob.YP(I());
					}

					if (y(path.A(), "/Deleted"))
					{
						blob.Yt(T());
					}

					if (y(path.A(), "/Properties/DeletedTime"))
					{
						blob.Ys(I());
					}

					if (y(path.A(), "/Properties/BlobType"))
					{
						blob.Yu(ParseBlobType(I()));
					}

					if (y(path.A(), "/Properties/ResourceType"))
					{
						blob.Yb(I());
					}

					blobs.Add((object)blob);
					FireBlobList(blob.ru(), blob.M(), blob.rb(), blob.rn(),
						blob.rr(),
						blob.rY(), blob.rK(), blob.rv(), blob.rC(), blob.rQ(),
						blob.rE(),
						blob.rg());
					// Metadata events fire only when includeMetadata is on and the blob has
					// metadata children; entries named x-ms-invalid-name are skipped.
					if (includeMetadata && y(path.A(), "/Metadata") && base.L() > 0)
					{
						path.W(p());
						int metadataCount = base.L();
						int metadataIndex = 1;
						while (!(metadataIndex > metadataCount))
						{
							base.J(path.A(), metadataIndex);
							if (((StringHelper)this).x("x-ms-invalid-name", r()) != 0)
								FireMetadataList(blob.M(), blob.ru(),
									blob.rn(),
									r(), I());
							metadataIndex++;
						}
					}
				}
				else if (((StringHelper)this).x("BlobPrefix", r()) == 0)
				{
					U("/EnumerationResults/Blobs", index, "/Name");
					if (storePrefixList)
					{
						prefixList.O(I());
					}

					FirePrefixList(I());
				}
			}
		}

		/// <summary>
		/// Clears blockList, then adds committed blocks as type 0 before uncommitted blocks as type
		/// 1, so committed entries always come first.
		/// </summary>
		private void ParseBlockListResponse()
		{
			blockList.Clear();
			ParseBlocks("/BlockList/CommittedBlocks", 0);
			ParseBlocks("/BlockList/UncommittedBlocks", 1);
		}

		private void ParseBlocks(string path,
			int blockType)
		{
			if (base.y(path))
			{
				for (int count = base.L(), index = 1; !(index > count); index++)
				{
					BlockEntry block = new BlockEntry();
					U(path, index, "/Name");
					// With encodeBlockIds on, the name passes through base.X.rr() before it is
					// stored, the counterpart of the encoding branch in PutBlockInternal.
					if (encodeBlockIds)
					{
						base.X.W(I());
						base.X.rr();
						block.v(base.X.A());
					}
					else
					{
						block.v(I());
					}

					U(path, index, "/Size");
					block.n(base.U());
					block.S(blockType);
					blockList.Add((object)block);
					FireBlockList(block.g(), block.E(), block.D());
				}
			}
		}

		/// <summary>
		/// Fills container from the last reply's headers with the same locked, infinite and
		/// lease-state rules that ParseBlobHeaders uses.
		/// </summary>
		private void ParseContainerHeaders(string name,
			ContainerInfo container)
		{
			container.q();
			container.B(DL("ETag"));
			container.J(O("true",
				DL("x-ms-has-immutability-policy")) == 0);
			container.U(O("true",
				DL("x-ms-has-legal-hold")) == 0);
			container.y(O("locked",
				DL("x-ms-lease-status")) == 0);
			container.k(O("infinite",
				DL("x-ms-lease-duration")) == 0);
			container.H(ParseLeaseState(DL("x-ms-lease-state")));
			container.n(FormatDate(DL("Last-Modified"), "ddd, dd MMM yyyy HH':'mm':'ss 'GMT'", dateFormat));
			container.c(name);
			container.E(ParsePublicAccess(DL("x-ms-blob-public-access")));
		}

		/// <summary>
		/// Each Containers entry becomes a ContainerInfo in containers and fires FireContainerList;
		/// metadata events follow the same rules as for blobs.
		/// </summary>
		private void ParseContainerListResponse()
		{
			base.B("/EnumerationResults/Containers");
			int count = base.L();
			TextBuilder path = new TextBuilder();
			for (int index = 1; !(index > count); index++)
			{
				base.J("/EnumerationResults/Containers", index);
				path.W(p());
				ContainerInfo container = new ContainerInfo();
				if (y(path.A(), "/Properties/Etag"))
				{
					container.B(I());
				}

				if (y(path.A(),
					"/Properties/HasImmutabilityPolicy"))
				{
					container.J(T());
				}

				if (y(path.A(), "/Properties/HasLegalHold"))
				{
					container.U(T());
				}

				if (y(path.A(), "/Properties/LeaseStatus"))
				{
					container.y(((StringHelper)this).x("locked", I()) ==
					     0);
				}

				if (y(path.A(), "/Properties/LeaseDuration"))
				{
					container.k(((StringHelper)this).x("infinite", I()) ==
					     0);
				}

				if (y(path.A(), "/Properties/LeaseState"))
				{
					container.H(ParseLeaseState(I()));
				}

				if (y(path.A(), "/Properties/Last-Modified"))
				{
					container.n(FormatDate(I(), "ddd, dd MMM yyyy HH':'mm':'ss 'GMT'", dateFormat));
				}

				if (y(path.A(), "/Name"))
				{
					container.c(I());
				}

				if (y(path.A(), "/Properties/PublicAccess"))
				{
					container.E(ParsePublicAccess(I()));
				}

				if (y(path.A(), "/Deleted"))
				{
					container.I(T());
				}

				if (y(path.A(), "/Version"))
				{
					container.r(I());
				}

				containers.Add((object)container);
				FireContainerList(container.U(), container.L(), container.T(), container.O(),
					container.F());
				if (includeMetadata && y(path.A(), "/Metadata") && base.L() > 0)
				{
					path.W(p());
					int metadataCount = base.L();
					int metadataIndex = 1;
					while (!(metadataIndex > metadataCount))
					{
						base.J(path.A(), metadataIndex);
						if (((StringHelper)this).x("x-ms-invalid-name", r()) != 0)
							FireMetadataList(container.U(), "", "", r(),
								I());
						metadataIndex++;
					}
				}
			}
		}

		/// <summary>
		/// All four copy fields are overwritten together from the last reply, after
		/// StartCopyFromUrl and FetchBlobProperties.
		/// </summary>
		private void ReadCopyHeaders()
		{
			copyId.W(DL("x-ms-copy-id"));
			copyProgress.W(DL("x-ms-copy-progress"));
			copyStatus.W(DL("x-ms-copy-status"));
			copyStatusDescription.W(DL("x-ms-copy-status-description"));
		}

		/// <summary>
		/// Adds one entry per header starting with "x-ms-meta-", with those 10 prefix characters
		/// dropped, so "x-ms-meta-owner" becomes "owner". Entries are appended, which is why
		/// callers clear the list first.
		/// </summary>
		private void ReadMetadataHeaders(ItemList entries)
		{
			TextBuilder headerName = new TextBuilder();
			ItemList headers = xH();
			for (int index = 0; index < headers.Count; index++)
			{
				HeaderEntry header = (HeaderEntry)headers[index];
				headerName.W(header.E());
				if (headerName.tt("x-ms-meta-"))
				{
					headerName.x(10);
					MetadataEntry entry = new MetadataEntry();
					entry.E(headerName.A());
					entry.v(header.v());
					entries.Add((object)entry);
				}
			}
		}

		/// <summary>
		/// Each PageList child is a page range or, when its element name is ClearRange, a cleared
		/// range; Start and End are read for both.
		/// </summary>
		private void ParsePageRanges()
		{
			pageRanges.Clear();
			base.B("/PageList");
			for (int count = base.L(), index = 1; !(index > count); index++)
			{
				PageRangeInfo range = new PageRangeInfo();
				base.J("/PageList", index);
				range.U(((StringHelper)this).x("ClearRange", r()) == 0);
				U("/PageList", index, "/Start");
				range.B(F());
				U("/PageList", index, "/End");
				range.q(F());
				pageRanges.Add((object)range);
			}
		}

		/// <summary>
		/// Puts one block and writes the id as sent into encodedId. The body comes from the copy
		/// source URL, with none sent and an optional source range of "bytes=" plus
		/// CopySourceRange; from data when it is given; or from contentData through UploadContent.
		/// </summary>
		private void PutBlockInternal(string blockBlob,
			string blockId,
			TextBuilder encodedId,
			ByteBuffer data,
			bool fromUrl)
		{
			TextBuilder url = new TextBuilder();
			BuildUrl(containerName.A(), blockBlob, url);
			cD("comp", "block");
			encodedId.E();
			if (encodeBlockIds)
			{
				encodedId.F(blockId, ((StringHelper)this).W(blockId));
			}
			else
			{
				encodedId.W(blockId);
			}

			cD("blockid", encodedId.A());
			cc("x-ms-lease-id", leaseId.A());
			if (fromUrl)
			{
				W("x-ms-copy-source", copySourceUrl.A());
				if (copySourceRange.g() > 0)
				{
					TextBuilder sourceRange = new TextBuilder();
					sourceRange.y("bytes=%s", new object[] { copySourceRange.A() });
					W("x-ms-source-range", sourceRange.A());
				}

				hs(url.A(), 5, (byte[])null, 0, false);
			}
			else
			{
				if (data != null)
				{
					hs(url.A(), 5, data.B(), data.D(), false);
				}
				else
				{
					UploadContent(url.A(), false);
				}
			}

			// The block is recorded only after the put returns, as type 1 with the raw id, so a
			// failed put adds nothing, and PutBlockList encodes the id when committing.
			if (autoAddBlocks)
			{
				AddBlockListEntry(blockId, 1);
			}
		}

		/// <summary>
		/// Sends contentData. When a temp file is allowed, there is data or a qyc source, and ce()
		/// holds, the content is first copied into a temp file and the size is taken from that
		/// file. De on the temp path chooses between sending the bytes from memory and sending
		/// through js with the size given to the signer. cl always runs afterward, and Dg receives
		/// the temp path only when one was made.
		/// </summary>
		private void UploadContent(string url,
			bool allowTempFile)
		{
			this.cp();
			TextBuilder tempFile = new TextBuilder();
			bool usedTempFile = false;
			long dataSize = Di(contentData);
			if (allowTempFile &&
			    (dataSize > 0L || qyc != null) && ce())
			{
				Dt(tempFile);
				A(tempFile.A(), true, contentData, qyc);
				usedTempFile = true;
				dataSize = DF(tempFile.A());
			}

			bool sendInMemory = De(tempFile.A());
			try
			{
				Dj(dataSize);
				if (sendInMemory)
				{
					hs(url, 5, contentData.B(), contentData.D(), false);
				}
				else
				{
					signer.c(dataSize);
					js(url, 5, "");
				}
			}
			finally
			{
				cl();
				if (usedTempFile)
					Dg(tempFile.A());
			}
		}

		/// <summary>
		/// Uploads the remaining data as blocks and commits them. qye stays on so that the finally
		/// block in hs skips cb between blocks. When qxz is zero the block list starts empty, while
		/// a nonzero qxz below dataSize continues the earlier upload. qxz resets to 0 only after
		/// PutBlockList succeeds, so a failure leaves it set and the next CreateBlob resumes here.
		/// </summary>
		private void UploadInBlocks(string blobName, long dataSize)
		{
			TextBuilder tempFile = new TextBuilder();
			bool usedTempFile = false;
			bool savedSendMetadata = sendMetadataOnPutBlockList;
			try
			{
				qye = true;
				cb();
				if (qxz < dataSize)
				{
					if (qxz == 0L)
					{
						blockList.Clear();
					}

					if ((dataSize > 0L || qyc != null) && ce())
					{
						Dt(tempFile);
						A(tempFile.A(), true, contentData, qyc);
						usedTempFile = true;
						dataSize = DF(tempFile.A());
					}

					uploadBlobName.W(blobName);
					jt(dataSize, contentData, tempFile.A());
				}

				// The commit uses the metadata choice of CreateBlob, and the caller's
				// sendMetadataOnPutBlockList returns in the finally block. The empty block string
				// makes PutBlockList commit the blocks already in blockList.
				sendMetadataOnPutBlockList = sendMetadata;
				PutBlockList(blobName, "");
				qxz = 0L;
			}
			finally
			{
				sendMetadataOnPutBlockList = savedSendMetadata;
				qye = false;
				uploadBlobName.E();
				if (usedTempFile)
					Dg(tempFile.A());
				mG();
			}
		}

		/// <summary>
		/// Shared precondition for container-scoped operations; it throws 604 before any URL is
		/// built.
		/// </summary>
		private void RequireContainer()
		{
			if (containerName.g() == 0)
				throw new StorageException(604, "The Container property must be set before calling this method.");
		}

		/// <summary>
		/// Puts one chunk as the next block of uploadBlobName, with a block id from Dz.
		/// autoAddBlocks and encodeBlockIds are forced on so that every chunk lands in blockList
		/// for the commit, and the caller's settings return in the finally block. qxz grows by
		/// chunk.D() only after the put returns.
		/// </summary>
		protected internal override void jQ(ByteBuffer chunk,
			long offset)
		{
			bool savedAutoAddBlocks = autoAddBlocks;
			bool savedEncodeBlockIds = encodeBlockIds;
			autoAddBlocks = encodeBlockIds = true;
			try
			{
				TextBuilder blockId = new TextBuilder();
				Dz(blockId);
				PutBlockInternal(uploadBlobName.A(), blockId.A(), base.X, chunk, false);
				qxz += chunk.D();
			}
			finally
			{
				autoAddBlocks = savedAutoAddBlocks;
				encodeBlockIds = savedEncodeBlockIds;
			}
		}

		/// <summary>
		/// With skipExisting, a parameter whose name ce finds in qyd is left out, so values already
		/// set for the request keep precedence; without it, every pair is added.
		/// </summary>
		private void AddQueryParameters(bool skipExisting)
		{
			int index = 0;
			while (index < queryParameters.Count)
			{
				IParameter parameter = (IParameter)queryParameters[index];
				if (!(skipExisting && ce(qyd, parameter.B())))
					cD(parameter.B(), parameter.n());
				index++;
			}
		}

		/// <summary>
		/// Everything up to and including a '?' in the stored signature is dropped, and the rest is
		/// joined with '?' or '&amp;' depending on whether the URL has a query yet. The signature
		/// "?sv=x&amp;sig=y" on ".../c/b" gives ".../c/b?sv=x&amp;sig=y".
		/// </summary>
		private void AppendSharedAccessSignature(TextBuilder url)
		{
			if (((StringHelper)this).W(GetSharedAccessSignature()) > 0)
			{
				TextBuilder signature = new TextBuilder();
				signature.W(GetSharedAccessSignature());
				int questionIndex = signature.th('?');
				if (questionIndex > -1)
				{
					signature.x(questionIndex + 1);
				}

				questionIndex = url.th('?');
				if (questionIndex == -1)
				{
					url.U("?");
				}
				else
				{
					url.U("&");
				}

				url.U(signature.A());
			}
		}

		/// <summary>
		/// Moves any query already in requestUrl into qyd and rewrites the query from qyd, so every
		/// parameter the signer sees is also in the URL. ".../c/b?a=1&amp;flag" adds a with value 1
		/// and flag with an empty value, and the URL then ends "?a=1&amp;flag=". A pair such as
		/// "=x", with an empty name, is dropped.
		/// </summary>
		private void BuildRequestUrl(string requestUrl,
			TextBuilder url)
		{
			url.W(requestUrl);
			url.n();
			int queryIndex = url.th('?');
			if (queryIndex > -1)
			{
				StringList pairs = new StringList();
				jV(url.tA(queryIndex + 1), "&", pairs);
				url.W(0, queryIndex);
				TextBuilder name = new TextBuilder();
				TextBuilder value = new TextBuilder();
				for (int index = 0; index < pairs.r(); index++)
				{
					name.W(pairs.F(index));
					int equalsIndex = name.th('=');
					if (equalsIndex < 0 || !(equalsIndex < name.g() - 1))
					{
						value.E();
						if (equalsIndex > 0) name.W(0, equalsIndex);
					}
					else if (equalsIndex > 0)
					{
						value.W(name.tA(equalsIndex + 1));
						value.ro();
						name.W(0, equalsIndex);
					}
					else
					{
						continue;
					}

					cD(name.A(), value.A());
				}
			}

			for (int parameterIndex = 0; parameterIndex < qyd.Count; parameterIndex++)
			{
				IParameter parameter = (IParameter)qyd[parameterIndex];
				url.n(parameterIndex > 0 ? '&' : '?');
				url.tx(parameter.B());
				url.n('=');
				url.tx(parameter.n());
			}
		}

		/// <summary>
		/// Adds x-ms-version, then one header for each extraHeaders line that has a colon, named by
		/// the text before it, with the rest as the value. A line without a colon is joined after a
		/// space to the previous header, and one before any header is ignored. Headers go into l,
		/// the list that SetAuthorization signs and WriteOtherHeaders writes.
		/// </summary>
		private void AddRequestHeaders()
		{
			TextBuilder line = new TextBuilder();
			W("x-ms-version", apiVersion.A());
			HeaderReader reader = new HeaderReader();
			RequestHeader header = null;
			reader.F(extraHeaders.A(), "\r\n");
			reader.c(true);
			while (reader.T())
			{
				line.W(reader.k());
				int colonIndex = line.th(':');
				if (!(colonIndex < 0))
				{
					header = new RequestHeader();
					header.c(line.A(), colonIndex);
					line.tM(colonIndex + 1);
					line.v();
					header.I(line.A());
					l.Add((object)header);
				}
				else if (header != null)
				{
					line.v();
					header.v(" ");
					header.v(line.A());
				}
			}
		}

		private void SetAuthorization(int method,
			string url)
		{
			TextBuilder authorization = new TextBuilder();
			ComputeAuthorization(method, url, qyd, l, false, authorization);
			base.CP(authorization.A());
		}

		/// <summary>
		/// Picks the authorization text in this order: a non-empty authorizationOverride, then a
		/// non-empty authSession.p(), then a shared key signature over account, access key, method,
		/// URL, parameters and headers. zeroContentLength passes 0 to the signer first, as the
		/// bodiless batch parts need.
		/// </summary>
		private void ComputeAuthorization(int method,
			string url,
			ItemList parameters,
			ItemList headers,
			bool zeroContentLength,
			TextBuilder result)
		{
			if (authorizationOverride.g() == 0)
			{
				if (((StringHelper)this).W(authSession.p()) > 0)
				{
					result.W(authSession.p());
				}
				else
				{
					TextBuilder methodName = new TextBuilder();
					TextBuilder signature = new TextBuilder();
					J(method, methodName);
					if (zeroContentLength)
						signer.c(0L);
					signer.c(accountName.A(), accessKey.A());
					signer.k(methodName.A(), url, parameters, headers, signature);
					result.W(signature.A());
				}
			}
			else
			{
				result.W(authorizationOverride.A());
			}
		}

		/// <summary>
		/// Writes each entry in l as "Name: value" plus CRLF and hands the whole text to yE.
		/// </summary>
		private void WriteOtherHeaders()
		{
			TextBuilder text = new TextBuilder();
			IParameter header = null;
			for (int index = 0; index < l.Count; index++)
			{
				header = (IParameter)l[index];
				text.U(header.B());
				text.U(": ");
				text.U(header.n());
				text.U("\r\n");
			}

			base.yE(text.A());
		}

		/// <summary>
		/// A negative length means the whole data array. When authSession.g() and H() hold and
		/// neither an override nor an access key is set, authSession.x(false) runs and CP receives
		/// the session's p() first. Query and headers are gathered before SetAuthorization because
		/// the signature covers both, and the length reaches the signer before signing. The finally
		/// block runs cb unless qye holds, then ct and mG.
		/// </summary>
		protected internal override void hs(string url,
			int method,
			byte[] data,
			int length,
			bool option)
		{
			if (length < 0)
				length = data.Length;
			if (authSession.g() && authSession.H() &&
			    authorizationOverride.g() == 0 && accessKey.g() == 0)
			{
				authSession.x(false);
				base.CP(authSession.p());
			}

			try
			{
				TextBuilder requestUrl = new TextBuilder();
				AddQueryParameters(false);
				BuildRequestUrl(url, requestUrl);
				AddRequestHeaders();
				if (length > 0)
				{
					signer.c((long)length);
				}

				SetAuthorization(method, requestUrl.A());
				WriteOtherHeaders();

				base.CZ(requestUrl.A());
				E(data, 0, length);
				M(method, option);
			}
			finally
			{
				if (!qye)
					cb();
				ct();
				mG();
			}
		}

		/// <summary>
		/// After the base reset, blanks the values this class passes to CP, yj, yE and CX, so the
		/// authorization and header text of one request do not carry into the next.
		/// </summary>
		protected internal override void mG()
		{
			base.mG();
			base.CP("");
			base.yj("");
			base.yE("");
			base.CX("");
		}

		/// <summary>
		/// Acts only when the reply has an x-ms-error-code. Failures while building the message are
		/// swallowed, so if one occurs before any text is added, nothing is thrown. Otherwise a
		/// message containing AuthenticationFailed raises 603, and any other raises 600.
		/// </summary>
		protected internal override void mC()
		{
			string errorCode = DL("x-ms-error-code");
			if (!(((StringHelper)this).W(errorCode) > 0))
				return;
			TextBuilder message = new TextBuilder();
			try
			{
				message.y("Server Error [%s]: ", new object[] { errorCode });
				message.U(CM(xT()));
			}
			catch (Exception)
			{
			}

			if (message.g() > 0)
			{
				if (message.ty("AuthenticationFailed"))
				{
					throw new StorageException(603, message.A());
				}
				else
				{
					throw new StorageException(600, message.A());
				}
			}
		}

		/// <summary>
		/// Turns an XML error body into "Server Error [Code]: Message", followed by any Reason,
		/// HeaderName or QueryParameterName in parentheses. For example, code InvalidRange with
		/// message "x" gives "Server Error [InvalidRange]: x" and raises 600, while a message
		/// containing AuthenticationFailed raises 603. A body that cannot be parsed returns without
		/// throwing.
		/// </summary>
		protected internal override void am(TextBuilder response)
		{
			TextBuilder message = new TextBuilder();
			this.D();
			try
			{
				base.A.O(response.A());
				base.A.M();
				base.B("/Error/Code");
				message.y("Server Error [%s]", new object[] { I() });
				if (base.y("/Error/Message"))
				{
					message.U(": ");
					message.U(I());
				}

				if (base.y("/Error/Reason"))
				{
					message.U(" (Reason: ");
					message.U(I());
					message.n(')');
				}

				if (base.y("/Error/HeaderName"))
				{
					message.U(" (HeaderName: ");
					message.U(I());
					message.n(')');
				}

				if (base.y("/Error/QueryParameterName"))
				{
					message.U(" (QueryParameterName: ");
					message.U(I());
					message.n(')');
				}
			}
			catch (Exception)
			{
				return;
			}

			if (message.ty("AuthenticationFailed"))
			{
				throw new StorageException(603, message.A());
			}
			else
			{
				throw new StorageException(600, message.A());
			}
		}

		/// <summary>
		/// Each Fire method forwards to the owner only when listener is set, that is, when the
		/// owner implements IBlobListener; otherwise it does nothing.
		/// </summary>
		public void FireBlobList(string name,
			string container,
			int blobType,
			string snapshotName,
			long size,
			string contentType,
			string lastModified,
			string leaseState,
			string blobEtag,
			bool leased,
			bool infiniteLease,
			int leaseStatus)
		{
			if (listener != null)
			{
				listener.FireBlobList(name, container, blobType, snapshotName, size, contentType, lastModified, leaseState, blobEtag, leased, infiniteLease,
					leaseStatus);
			}
		}

		public void FireBlockList(string id,
			int blockType,
			int size)
		{
			if (listener != null)
			{
				listener.FireBlockList(id, blockType, size);
			}
		}

		public void FireContainerList(string name,
			string containerEtag,
			string lastModified,
			bool leased,
			int publicAccess)
		{
			if (listener != null)
			{
				listener.FireContainerList(name, containerEtag, lastModified, leased, publicAccess);
			}
		}

		/// <summary>
		/// Overrides the base hook and follows the same null-listener rule as the other Fire
		/// methods.
		/// </summary>
		public override void FireFragmentComplete(int fragment,
			int fragmentCount,
			bool[] interrupt)
		{
			if (listener != null)
			{
				listener.FireFragmentComplete(fragment, fragmentCount, interrupt);
			}
		}

		public void FireMetadataList(string container,
			string blob,
			string snapshotName,
			string name,
			string value)
		{
			if (listener != null)
			{
				listener.FireMetadataList(container, blob, snapshotName, name, value);
			}
		}

		public void FirePrefixList(string value)
		{
			if (listener != null)
			{
				listener.FirePrefixList(value);
			}
		}
	}
}
