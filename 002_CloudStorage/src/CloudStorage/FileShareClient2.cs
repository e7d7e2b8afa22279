/*
 * Provides a client for a network file service. It can create, copy, rename, delete, list,
 * download and upload files, directories and shares, work on file byte ranges, and build shared
 * access signatures. Each public operation first requires a share, then builds a URL. That URL
 * goes to the per-account file endpoint (BuildFileUrl) or to the management endpoint
 * (BuildManagementUrl), as UseManagementApi decides, and is then passed to js. The hs override
 * assembles query parameters, raw headers and authorization before handing off to the base class.
 * Results are kept in shared fields (entries, shares, ranges, metadata, copy status) that each
 * call replaces. Results are also forwarded to an optional event sink.
 */
namespace CloudStorage
{
	using System;

	#region FileShareClient2

	/// <summary>
	/// Most fields are per-instance settings or results of the last call, and every operation reads
	/// and overwrites them, so calls on one instance must not overlap.
	/// </summary>
	internal class FileShareClient2 : FileClientBase, IEventSink, IBoxRequestHandler, IBoxSessionEvents
	{
		/// <summary>
		/// Used by CreateShare only; 0 or less means no quota is sent in either the header or the
		/// JSON body.
		/// </summary>
		private int createShareQuota;
		private bool deleteShareSnapshots;
		/// <summary>
		/// -1 is the default and sends no page-size parameter; only values above 0 are sent by
		/// ListDirectory and ListShares.
		/// </summary>
		private int maxResults;
		private bool sendMetadata;
		/// <summary>
		/// Read only by CopyFile; sendMetadata governs the other create and set calls.
		/// </summary>
		private bool sendMetadataOnCopy;
		/// <summary>
		/// Chooses the scheme in both BuildFileUrl and BuildManagementUrl.
		/// </summary>
		private bool useHttps;
		private OAuthClient2 oauthClient;
		/// <summary>
		/// jsonWriter is used only to build request bodies (BuildSharePropertiesJson,
		/// WriteMetadataJson); jsonReader only to parse management responses (GetShareStats,
		/// ParseShareListJson).
		/// </summary>
		private DocumentCodec jsonWriter, jsonReader;
		private SharedKeySigner signer;
		/// <summary>
		/// Holds both input and output: AddMetadata appends entries to send, while
		/// ReadMetadataHeaders and ParseShareJson clear it and refill it from a response,
		/// discarding anything the caller added.
		/// </summary>
		private ResultList metadata = new ResultList();
		private ResultList queryParams = new ResultList();
		private ResultList ranges = new ResultList();
		private ResultList entries = new ResultList();
		private ResultList shares = new ResultList();
		private TextBuffer2 accessKey = new TextBuffer2();
		private TextBuffer2 accountName = new TextBuffer2();
		private TextBuffer2 subscriptionId = new TextBuffer2();
		private TextBuffer2 resourceGroupName = new TextBuffer2();
		/// <summary>
		/// These four buffers are refilled by ReadCopyHeaders after CopyFile and after file
		/// property reads; other calls leave them unchanged.
		/// </summary>
		private TextBuffer2 copyId = new TextBuffer2();
		private TextBuffer2 copyProgress = new TextBuffer2();
		private TextBuffer2 copyStatus = new TextBuffer2();
		private TextBuffer2 copyStatusDesc = new TextBuffer2();
		private TextBuffer2 endpointSuffix = new TextBuffer2();
		private TextBuffer2 prefix = new TextBuffer2();
		private ByteBuffer3 content = new ByteBuffer3();
		/// <summary>
		/// Continuation token for ListDirectory; after each call it holds the response's NextMarker
		/// or is emptied when none is present.
		/// </summary>
		private TextBuffer2 marker = new TextBuffer2();
		/// <summary>
		/// Written by SetDirectoryPath; every URL builder uses it as the share segment, and
		/// CheckShare rejects any call while it is empty.
		/// </summary>
		private TextBuffer2 share = new TextBuffer2();
		private TextBuffer2 sharedAccessSignature = new TextBuffer2();
		/// <summary>
		/// Continuation for ListShares in both modes: a full URL in management mode, a marker value
		/// in file-endpoint mode.
		/// </summary>
		private TextBuffer2 nextLink = new TextBuffer2();
		private TextBuffer2 rawHeaders = new TextBuffer2();
		/// <summary>
		/// When non-empty, it forces management mode in UseManagementApi, and Authorize uses it in
		/// place of OAuth or shared-key signing.
		/// </summary>
		private TextBuffer2 backupIntentToken = new TextBuffer2();
		private TextBuffer2 oauthProfile = new TextBuffer2();
		private TextBuffer2 tenantId = new TextBuffer2();

		#region private members

		/// <summary>
		/// Set only when the constructor's first argument implements IEventSink; while null, the
		/// Fire methods do nothing.
		/// </summary>
		private IEventSink eventSink = null;
		/// <summary>
		/// Built by UploadFile before the upload starts and read by jQ for every chunk written.
		/// </summary>
		private TextBuffer2 uploadUrl = new TextBuffer2();

		#endregion private members

		/// <summary>
		/// The signer, OAuth client and both codecs are created before ResetState runs, because
		/// ResetState calls into the signer and the OAuth client.
		/// </summary>
		public FileShareClient2(object ad, object af) : base(ad, af)
		{
			if (ad is IEventSink)
				eventSink = (IEventSink)ad;
			signer = new SharedKeySigner(af);
			oauthClient = new OAuthClient2(null, af, this);
			oauthClient.F("", "", "");
			jsonWriter = new DocumentCodec(ad, af);
			jsonReader = new DocumentCodec(ad, af);
			ResetState();
		}

		#region private methods

		/// <summary>
		/// Restores every setting and result to its default: HTTPS on, maxResults -1, the default
		/// endpoint suffix, the "files" OAuth profile, and every list and buffer emptied. It is run
		/// by the constructor and by Gm.
		/// </summary>
		private void ResetState()
		{
			this.createShareQuota = 0;
			deleteShareSnapshots = false;
			base.o = 4194304;
			maxResults = -1;
			sendMetadata = false;
			sendMetadataOnCopy = false;
			useHttps = true;
			accessKey.E();
			accountName.E();
			signer.F();
			copyId.E();
			copyProgress.E();
			copyStatus.E();
			copyStatusDesc.E();
			endpointSuffix.W(".core.windows.net");
			metadata.Clear();
			prefix.E();
			queryParams.Clear();
			ranges.Clear();
			this.entries.Clear();
			content.S();
			this.marker.E();
			share.E();
			sharedAccessSignature.E();
			shares.Clear();
			nextLink.E();
			uploadUrl.E();
			backupIntentToken.E();
			rawHeaders.E();
			subscriptionId.E();
			resourceGroupName.E();
			oauthProfile.W("files");
			this.tenantId.E();
			if (G)
				oauthClient.F("", "", "");
		}

		#endregion private methods

		#region public properties

		public string GetAccessKey()
		{
			return accessKey.A();
		}
		public void SetAccessKey(string ad)
		{
			accessKey.W(ad);
		}
		public string GetAccountName()
		{
			return accountName.A();
		}
		public void SetAccountName(string ad)
		{
			accountName.W(ad);
		}
		public string GetEndpointSuffix()
		{
			return endpointSuffix.A();
		}
		/// <summary>
		/// If the buffer is empty after v(), the default suffix is restored. Otherwise, when
		/// tU("/") holds, the buffer is cut to g() - 1 characters, so URLs built later do not get a
		/// doubled separator.
		/// </summary>
		public void SetEndpointSuffix(string ad)
		{
			endpointSuffix.W(ad);
			endpointSuffix.v();
			if (endpointSuffix.g() == 0)
			{
				endpointSuffix.W(".core.windows.net");
			}
			else if (endpointSuffix.tU("/"))
			{
				endpointSuffix.W(0, endpointSuffix.g() - 1);
			}
		}

		private int GetMaxResults()
		{
			return maxResults;
		}

		/// <summary>
		/// Accepts -1 or 1 through 5000 inclusive. For example, -1, 1 and 5000 are stored, while 0,
		/// -5 and 5001 throw code 202. It is reached from Re under the name "MaxResults".
		/// </summary>
		private void SetMaxResults(int ad)
		{
			if (!(ad == -1 || ad >= 1) || ad > 5000)
				throw new ApiException2(202, "Valid values for MaxResults are -1 or 1-5000 (inclusive).");
			maxResults = ad;
		}

		public ResultList GetMetadata()
		{
			return metadata;
		}

		public string GetRawHeaders()
		{
			return rawHeaders.A();
		}
		public void SetRawHeaders(string ad)
		{
			rawHeaders.W(ad);
		}
		public string GetPrefix()
		{
			return prefix.A();
		}
		public void SetPrefix(string ad)
		{
			prefix.W(ad);
		}
		public ResultList GetQueryParams()
		{
			return queryParams;
		}
		public override string aZ()
		{
			return C.A();
		}
		public override void CX(string ad)
		{
			C.W(ad);
		}
		public ResultList GetRanges()
		{
			return ranges;
		}

		public byte[] GetContent()
		{
			return content.B();
		}
		public void SetContent(byte[] ad)
		{
			content.T(ad);
		}
		public string GetMarker()
		{
			return this.marker.A();
		}
		public void SetMarker(string ad)
		{
			this.marker.W(ad);
		}
		public ResultList GetEntries()
		{
			return this.entries;
		}
		public string GetDirectoryPath()
		{
			return share.A();
		}
		public void SetDirectoryPath(string ad)
		{
			share.W(ad);
			share.n("/", "");
			share.L();
		}
		public string GetSharedAccessSignature()
		{
			return sharedAccessSignature.A();
		}
		public string GetNextLink()
		{
			return nextLink.A();
		}
		public void SetNextLink(string ad)
		{
			nextLink.W(ad);
		}
		public ResultList GetShares()
		{
			return shares;
		}
		public bool GetUseHttps()
		{
			return useHttps;
		}
		public void SetUseHttps(bool ad)
		{
			useHttps = ad;
		}
		public OAuth2Config GetOAuthToken()
		{
			return oauthClient.k();
		}
		public string GetBackupIntent()
		{
			return backupIntentToken.A();
		}
		public void SetBackupIntent(string ad)
		{
			backupIntentToken.W(ad);
		}
		/// <summary>
		/// Only "files" and "shares" are accepted; anything else throws 202. On success it empties
		/// client id, token file, redirect URI and scope on the OAuth config, so the next
		/// ConfigureOAuth fills in the scope that matches the new profile.
		/// </summary>
		private void SetOAuthProfile(string ad)
		{
			TextBuffer2 af = new TextBuffer2();
			af.W(ad);
			if (!af.F("files") && !af.F("shares"))
			{
				throw new ApiException2(202, "Valid values for OAuthProfile.");
			}
			oauthProfile.W(ad);
			oauthClient.k().SetClientId("");
			oauthClient.k().SetTokenFile("");
			oauthClient.k().SetRedirectUri("");
			oauthClient.k().SetScope("");
		}

		#endregion public properties

		#region public methods

		/// <summary>
		/// Runs the base reset first, then ResetState, so the fields of both levels return to their
		/// defaults.
		/// </summary>
		public override void Gm()
		{
			base.Gm();
			ResetState();
		}

		/// <summary>
		/// Dispatches on the name tested by ad.F. For most names the ad.H() branch returns the
		/// current value as text, and the other branch stores the value from ad and falls through
		/// to the final empty return. Names tested together with ad.H() (APIVersion, the copy
		/// fields, LastStringToSign) answer only in that mode. In the other mode they continue down
		/// the chain to the OAuth client or base.Re.
		/// </summary>
		protected internal override string Re(RequestArgs ad)
		{
			if (ad.F("APIVersion") && ad.H())
				{
					return "2022-11-02";
				}
					else if (ad.F("CopyId") && ad.H())
				{
					return copyId.A();
				}
					else if (ad.F("CopyProgress") && ad.H())
				{
					return copyProgress.A();
				}
					else if (ad.F("CopyStatus") && ad.H())
				{
					return copyStatus.A();
				}
					else if (ad.F("CopyStatusDesc") && ad.H())
				{
					return copyStatusDesc.A();
				}
					else if (ad.F("CreateShareQuota"))
				{
					if (ad.H())
						return this.createShareQuota.ToString() ?? "";
					this.createShareQuota = ad.L();
				}
					else if (ad.F("DeleteShareSnapshots"))
				{
					if (ad.H())
						return deleteShareSnapshots ? "True" : "False";
					deleteShareSnapshots = ad.J();
				}
					else if (ad.F("Endpoint"))
				{
					if (ad.H())
						return GetEndpointSuffix();
					SetEndpointSuffix(ad.U());
				}
					else if (ad.F("FragmentSize") && !ad.H())
				{
					return "";
				}
					else if (ad.F("LastStringToSign") && ad.H())
				{
					return signer.k();
				}
					else if (ad.F("MaxResults"))
				{
					if (ad.H())
						return GetMaxResults().ToString() ?? "";
					SetMaxResults(ad.L());
				}
					else if (ad.F("SendMetadata"))
				{
					if (ad.H())
						return sendMetadata ? "True" : "False";
					sendMetadata = ad.J();
				}
					else if (ad.F("SendMetadataOnCopy"))
				{
					if (ad.H())
						return sendMetadataOnCopy ? "True" : "False";
					sendMetadataOnCopy = ad.J();
				}
					else if (ad.F("SharedAccessSignature"))
				{
					if (ad.H())
						return sharedAccessSignature.A();
					sharedAccessSignature.W(ad.U());
				}
					else if (ad.F("SubscriptionID"))
				{
					if (ad.H())
						return subscriptionId.A();
					subscriptionId.W(ad.U());
				}
					else if (ad.F("ResourceGroupName"))
				{
					if (ad.H())
						return resourceGroupName.A();
					resourceGroupName.W(ad.U());
				}
					else if (ad.F("OAuthProfile"))
				{
					if (ad.H())
						return oauthProfile.A();
					SetOAuthProfile(ad.U());
				}
					else if (ad.F("TenantID"))
				{
					if (ad.H())
						return this.tenantId.A();
					this.tenantId.W(ad.U());
				}
					else if (oauthClient != null && oauthClient.k(ad))
				{
					return oauthClient.T(ad);
				}
					else if (ad.F("LogLevel"))
				{
					// Reading LogLevel is served by the base; setting it passes the value to the
					// OAuth client first and then to the base.
					if (ad.H())
						return base.Re(ad);
					oauthClient.T(ad);
					return base.Re(ad);
				}
					else if (ad.F("Range"))
				{
					if (ad.H())
						return C.A();
					C.W(ad.U());
				}
					else
				{
					return base.Re(ad);
				}
			return "";
		}

		/// <summary>
		/// The copy is aborted on the destination file URL. Both the path and the copy id must be
		/// non-empty, and the share is checked first.
		/// </summary>
		public void AbortCopy(string ad, string af)
		{
			CheckShare();
			jZ(ad, "DestFilePath must be specified when calling this method.", true);
			cN(af, "CopyId must be specified when calling this method.");
			TextBuffer2 ai = new TextBuffer2();
			BuildFileUrl(share.A(), ad, ai);
			this.cD("comp", "copy");
			this.cD("copyid", af);
			W("x-ms-copy-action", "abort");
			this.js(ai.A(), 5, "");
		}

		public void AddMetadata(string ad, string af)
		{
			MetadataEntry ai = new MetadataEntry();
			ai.E(ad);
			ai.v(af);
			metadata.Add((object)ai);
		}

		public void AddQueryParam(string ad, string af)
		{
			this.L(queryParams, ad, af, false);
		}

		/// <summary>
		/// Both bounds are inclusive and checked in order: First is at least 0, Last is at least 0,
		/// and Last is at least First. For example, First 0 and Last 511 give the range text
		/// "bytes=0-511". First 10 and Last 10 clear a single byte, and Last 9 with First 10 throws
		/// 202.
		/// </summary>
		public void ClearRange(string ad, long af, long ai)
		{
			CheckShare();
			jZ(ad, "DestFilePath must be specified when calling this method.", true);
			if (af < 0L)
				throw new ApiException2(202, "First must be greater than or equal to 0.");
			if (ai < 0L)
				throw new ApiException2(202, "Last must be greater than or equal to 0.");
			if (ai < af)
				throw new ApiException2(202, "Last must be greater than or equal to First.");
			TextBuffer2 al = new TextBuffer2();
			BuildFileUrl(share.A(), ad, al);
			this.cD("comp", "range");
			W("x-ms-write", "clear");
			X.y("bytes=%lld-%lld", new object[]{af, ai});
			W("x-ms-range", X.A());
			this.js(al.A(), 5, "");
		}

		/// <summary>
		/// The source URL comes from the current share. The destination share is ai unless W
		/// reports 0 for it, in which case the current share is used. A copy id is returned only
		/// while the copy status reads "pending"; a copy reported with any other status returns an
		/// empty string.
		/// </summary>
		public string CopyFile(string ad, string af, string ai)
		{
			CheckShare();
			jZ(ad, "FromFilePath must be specified when calling this method.", true);
			jZ(af, "ToFilePath must be specified when calling this method.", true);
			TextBuffer2 al = new TextBuffer2();
			al.W(((StringHelper)this).W(ai) > 0 ? ai : share.A());
			al.L();
			TextBuffer2 at = new TextBuffer2();
			BuildFileUrl(al.A(), af, at);
			BuildFileUrl(share.A(), ad, X);
			W("x-ms-copy-source", X.A());
			if (sendMetadataOnCopy) {
				this.AddMetadataHeaders();
			}
			this.js(at.A(), 5, "");
			this.ReadCopyHeaders();
			return copyStatus.F("pending") ? copyId.A() : "";
		}

		/// <summary>
		/// The length must be 0 or more. The path is passed through NormalizePath before the URL is
		/// built, and that normalized form is what the method returns.
		/// </summary>
		public string CreateFile(string ad, long af)
		{
			CheckShare();
			jZ(ad, "NewFilePath must be specified when calling this method.", true);
			if (af < 0L)
				throw new ApiException2(202, "FileLength must be greater than or equal to 0.");
			NormalizePath(ad, X);
			TextBuffer2 ai = new TextBuffer2();
			BuildFileUrl(share.A(), X.A(), ai);
			W("x-ms-type", "file");
			this.cs("x-ms-content-length", af);
			if (sendMetadata) {
				this.AddMetadataHeaders();
			}
			this.js(ai.A(), 5, "");
			return X.A();
		}

		/// <summary>
		/// Like CreateFile, it returns the normalized path, and it attaches metadata only when
		/// sendMetadata is set.
		/// </summary>
		public string CreateDirectory(string ad)
		{
			CheckShare();
			jZ(ad, "NewFolderPath must be specified when calling this method.", true);
			NormalizePath(ad, X);
			TextBuffer2 af = new TextBuffer2();
			BuildFileUrl(share.A(), X.A(), af);
			this.cD("restype", "directory");
			if (sendMetadata) {
				this.AddMetadataHeaders();
			}
			this.js(af.A(), 5, "");
			return X.A();
		}

		/// <summary>
		/// In management mode the quota and metadata travel in a JSON body built by
		/// BuildSharePropertiesJson. Otherwise they are sent as headers, and the quota header is
		/// added only when createShareQuota is above 0.
		/// </summary>
		public void CreateShare()
		{
			CheckShare();
			TextBuffer2 ad = new TextBuffer2();
			if (UseManagementApi()) {
				TextBuffer2 ai = new TextBuffer2();
				this.BuildManagementUrl(share.A(), ad);
				this.cD("api-version", "2023-01-01");
				BuildSharePropertiesJson(this.createShareQuota, ai);
				this.js(ad.A(), 5, ai.A());
			}
			else {
				BuildFileUrl(share.A(), "", ad);
				this.cD("restype", "share");
				if (this.createShareQuota > 0) {
					this.z("x-ms-share-quota", this.createShareQuota);
				}
				if (sendMetadata) {
					this.AddMetadataHeaders();
				}
				this.js(ad.A(), 5, "");
			}
		}

		/// <summary>
		/// The request targets the new path, and the old path's full URL goes in the rename-source
		/// header. The replace-if-exists header is added only when ReplaceFlag.B is set.
		/// </summary>
		public void RenameFile(string ad, string af)
		{
			CheckShare();
			jZ(ad, "OldFilePath must be specified when calling this method.", true);
			jZ(af, "NewFilePath must be specified when calling this method.", true);
			TextBuffer2 ai = new TextBuffer2();
			TextBuffer2 al = new TextBuffer2();
			BuildFileUrl(share.A(), af, ai);
			BuildFileUrl(share.A(), ad, al);
			this.cD("comp", "rename");
			W("x-ms-file-rename-source", al.A());
			if (((ReplaceFlag)this).B)
				W("x-ms-file-rename-replace-if-exists", "true");
			this.js(ai.A(), 5, "");
		}

		/// <summary>
		/// Same shape as RenameFile with the directory resource type, but it never sends the
		/// replace-if-exists header.
		/// </summary>
		public void RenameDirectory(string ad, string af)
		{
			CheckShare();
			jZ(ad, "oldDirPath must be specified when calling this method.", true);
			jZ(af, "newDirPath must be specified when calling this method.", true);
			TextBuffer2 ai = new TextBuffer2();
			TextBuffer2 al = new TextBuffer2();
			BuildFileUrl(share.A(), af, ai);
			BuildFileUrl(share.A(), ad, al);
			this.cD("comp", "rename");
			this.cD("restype", "directory");
			W("x-ms-file-rename-source", al.A());
			this.js(ai.A(), 5, "");
		}

		public void DeleteFile(string ad)
		{
			CheckShare();
			jZ(ad, "FilePath must be specified when calling this method.", true);
			TextBuffer2 af = new TextBuffer2();
			BuildFileUrl(share.A(), ad, af);
			this.js(af.A(), 6, "");
		}

		/// <summary>
		/// Differs from DeleteFile only by adding the directory resource type to the query.
		/// </summary>
		public void DeleteDirectory(string ad)
		{
			CheckShare();
			jZ(ad, "FilePath must be specified when calling this method.", true);
			TextBuffer2 af = new TextBuffer2();
			BuildFileUrl(share.A(), ad, af);
			this.cD("restype", "directory");
			this.js(af.A(), 6, "");
		}

		/// <summary>
		/// Snapshots are included only when deleteShareSnapshots is set: as a query value in
		/// management mode, or as a header on the file endpoint.
		/// </summary>
		public void DeleteShare()
		{
			CheckShare();
			TextBuffer2 ad = new TextBuffer2();
			if (UseManagementApi()) {
				this.BuildManagementUrl(share.A(), ad);
				this.cD("api-version", "2023-01-01");
				if (deleteShareSnapshots) {
					this.cD("$include", "snapshots");
				}
			}
			else {
				BuildFileUrl(share.A(), "", ad);
				this.cD("restype", "share");
				if (deleteShareSnapshots) {
					W("x-ms-delete-snapshots", "include");
				}
			}
			this.js(ad.A(), 6, "");
		}

		/// <summary>
		/// When the request fails with code 301, the method tries DR(content) but ignores any error
		/// from that attempt and rethrows the original exception. cV runs on every path, while
		/// p(content, true) runs only after a successful request.
		/// </summary>
		public void DownloadFile(string ad)
		{
			CheckShare();
			jZ(ad, "FilePath must be specified when calling this method.", true);
			TextBuffer2 af = new TextBuffer2();
			TextBuffer2 ai = new TextBuffer2();
			BuildFileUrl(share.A(), ad, af);
			this.Dk(ai);
			this.cc("x-ms-range", ai.A());
			try {
				try {
					this.DH(true);
					this.DN(true);
					this.J(af.A(), 1, "", false);
				}
				catch (ApiException2 al) {
					if (al.F() == 301) {
						try {
							this.DR(content);
						}
						catch (System.Exception) {}
					}
					throw al;
				}
			}
			finally {
				this.cV();
			}
			this.p(content, true);
		}

		public void GetFileProperties(string ad)
		{
			CheckShare();
			jZ(ad, "FilePath must be specified when calling this method.", true);
			// 0 selects file handling in FetchProperties, which includes copy-status headers;
			// GetDirectoryProperties passes 1.
			this.FetchProperties(ad, 0);
		}

		public void GetDirectoryProperties(string ad)
		{
			CheckShare();
			jZ(ad, "FilePath must be specified when calling this method.", true);
			this.FetchProperties(ad, 1);
		}

		/// <summary>
		/// Needs the account name and access key. Permissions and expiry may be empty only when a
		/// non-empty "si" query parameter exists. A path that normalizes to "/" is emptied, so the
		/// signature covers the whole share with resource "s"; any other path such as "dir/a.txt"
		/// gives resource "f". mG runs in the finally block even when signing fails.
		/// </summary>
		public string CreateSharedAccessSignature(string ad, string af, string ai, string al)
		{
			CheckShare();
			cN(accountName.A(), "The Account property must be set before calling this method.");
			cN(accessKey.A(), "The AccessKey property must be set before calling this method.");
			int at = cQ(queryParams, "si");
			if (at < 0 || ((StringHelper)this).W(((HeaderPair)queryParams[at]).n()) == 0) {
				cN(af, "Permissions must be specified when calling this method unless a non-empty \"si\" query parameter is present.");
				cN(al, "ExpiryTime must be specified when calling this method unless a non-empty \"si\" query parameter is present.");
			}
			TextBuffer2 au = new TextBuffer2();
			NormalizePath(ad, au);
			// Turns a share-level path into an empty one, so that the resource type becomes "s"
			// and the signed resource is the share name alone.
			if (au.F("/")) {
				au.E();
			}
			X.E();
			try {
				TextBuffer2 bu = new TextBuffer2();
				this.cD("sv", "2022-11-02");
				this.cy("sp", af);
				this.cy("st", ai);
				this.cy("se", al);
				this.cD("sr", au.g() > 0 ? "f" : "s");
				bu.W(share.A());
				if (au.g() > 0)
				{
					bu.U(au.A());
				}
				this.AddQueryParams(true);
				signer.c(accountName.A(), accessKey.A());
				signer.k("file", bu.A(), qyd, X);
				this.cD("sig", X.A());
				BuildFileUrl(share.A(), au.A(), bu);
				this.BuildRequestUrl(bu.A(), X);
			}
			finally {
				mG();
			}
			return X.A();
		}

		/// <summary>
		/// The ranges list is cleared before parsing, so a file with no ranges leaves it empty.
		/// Ranges are read by 1-based index up to the count returned by base.L().
		/// </summary>
		public void ListRanges(string ad)
		{
			CheckShare();
			jZ(ad, "FilePath must be specified when calling this method.", true);
			TextBuffer2 af = new TextBuffer2();
			BuildFileUrl(share.A(), ad, af);
			this.cD("comp", "rangelist");
			this.js(af.A(), 1, "");
			B("/Ranges");
			ranges.Clear();
			int ai = base.L();
			if (ai > 0) {
				for (int at = 1; !(at > ai); at++) {
					PageRangeInfo au = new PageRangeInfo();
					U("/Ranges", at, "/Start");
					au.B(base.F());
					U("/Ranges", at, "/End");
					au.q(base.F());
					ranges.Add((object)au);
				}
			}
		}

		/// <summary>
		/// qye is held true across the requests, and hs skips its own cb while it is set.
		/// Management mode makes one request with stats expanded and parses the JSON from /json/id.
		/// File mode makes two requests, for share properties and then for usage stats. Either way,
		/// shares ends with exactly this one item, and the event fires after qye is reset.
		/// </summary>
		public void GetShareStats()
		{
			CheckShare();
			ShareInfo ad = new ShareInfo();
			try {
				qye = true;
				cb();
				TextBuffer2 af = new TextBuffer2();
				if (UseManagementApi()) {
					TextBuffer2 al = new TextBuffer2();
					this.BuildManagementUrl(share.A(), af);
					this.cD("api-version", "2023-01-01");
					this.cD("$expand", "stats");
					this.js(af.A(), 1, "");
					this.jsonReader.TM();
					this.jsonReader.T(true);
					this.jsonReader.W(3);
					this.DC(al);
					if (al.g() > 0) {
						this.jsonReader.D(al.A());
						this.jsonReader.TT();
						this.jsonReader.r("/json/id");
						JsonNode2 au = this.jsonReader.q();
						this.ParseShareJson(au, ad);
					}
				}
				else {
					BuildFileUrl(share.A(), "", af);
					this.cD("restype", "share");
					this.js(af.A(), 3, "");
					this.ReadShareHeaders(share.A(), ad);
					this.ReadMetadataHeaders();
					this.cD("restype", "share");
					this.cD("comp", "stats");
					this.js(af.A(), 1, "");
					B("/ShareStats/ShareUsageBytes");
					ad.D(base.U());
				}
				shares.Clear();
				shares.Add((object)ad);
			}
			finally {
				qye = false;
			}
			FireShareList(ad.S(), ad.v(), ad.B(), ad.D());
		}

		/// <summary>
		/// The directory path is normalized before the URL is built. Entries are kept from earlier
		/// calls only when qxs is set and a marker was supplied; otherwise the list starts empty.
		/// The marker is then replaced by the response's NextMarker, or emptied, which ends paging.
		/// </summary>
		public void ListDirectory(string ad)
		{
			CheckShare();
			TextBuffer2 af = new TextBuffer2();
			TextBuffer2 ai = new TextBuffer2();
			NormalizePath(ad, af);
			BuildFileUrl(share.A(), af.A(), ai);
			this.cD("restype", "directory");
			this.cD("comp", "list");
			this.cD("include", "Timestamps,ETag,Attributes");
			this.cy("marker", this.marker.A());
			this.cy("prefix", prefix.A());
			if (maxResults > 0) {
				cJ("maxresults", maxResults);
			}
			this.js(ai.A(), 1, "");
			if (!qxs || this.marker.g() == 0) {
				this.entries.Clear();
			}
			this.ParseDirectoryEntries(share.A(), af.A());
			if (!this.D("/EnumerationResults/NextMarker", this.marker)) {
				this.marker.E();
			}
		}

		/// <summary>
		/// Management mode uses nextLink as the whole request URL when it is set; otherwise it
		/// builds the list URL, with prefix sent as the $filter value. File mode sends nextLink as
		/// the marker parameter. Neither mode calls CheckShare, because no share is involved.
		/// </summary>
		public void ListShares()
		{
			TextBuffer2 ad = new TextBuffer2();
			if (UseManagementApi()) {
				if (nextLink.g() > 0) {
					ad.W(nextLink.A());
				}
				else {
					this.BuildManagementUrl("", ad);
					this.cD("api-version", "2023-01-01");
					if (maxResults > 0) {
						cJ("maxpagesize", maxResults);
					}
					if (prefix.g() > 0) {
						this.cD("$filter", prefix.A());
					}
				}
				this.js(ad.A(), 1, "");
				if (!qxs || nextLink.g() == 0) {
					shares.Clear();
				}
				this.ParseShareListJson();
			}
			else {
				BuildFileUrl("", "", ad);
				this.cD("comp", "list");
				cy("marker", nextLink.A());
				cy("prefix", prefix.A());
				if (maxResults > 0) {
					cJ("maxresults", maxResults);
				}
				this.js(ad.A(), 1, "");
				if (!qxs || nextLink.g() == 0) {
					shares.Clear();
				}
				ParseShareListXml();
				if (!this.D("/EnumerationResults/NextMarker", nextLink)) {
					nextLink.E();
				}
			}
		}

		/// <summary>
		/// The offset must be 0 or more. Passing null to WriteRange makes it send the content
		/// buffer set through SetContent.
		/// </summary>
		public void UpdateRange(string ad, long af)
		{
			CheckShare();
			jZ(ad, "FilePath must be specified when calling this method.", true);
			if (af < 0L)
				throw new ApiException2(202, "WriteOffset must be greater than or equal to 0.");
			TextBuffer2 ai = new TextBuffer2();
			BuildFileUrl(share.A(), ad, ai);
			this.WriteRange(ai.A(), af, null);
		}

		public void ResizeFile(string ad, long af)
		{
			CheckShare();
			jZ(ad, "FilePath must be specified when calling this method.", true);
			if (af < 0L)
				throw new ApiException2(202, "NewSize must be greater than or equal to 0.");
			TextBuffer2 ai = new TextBuffer2();
			BuildFileUrl(share.A(), ad, ai);
			this.cD("comp", "properties");
			this.cs("x-ms-content-length", af);
			this.js(ai.A(), 5, "");
		}
		/// <summary>
		/// The quota must be at least 1. Management mode sends a JSON body with verb code 7; file
		/// mode sends the quota header on the properties request.
		/// </summary>
		public void SetShareQuota(int ad)
		{
			CheckShare();
			if (ad < 1)
				throw new ApiException2(202, "Quota must be greater than or equal to 1.");
			TextBuffer2 af = new TextBuffer2();
			if (this.UseManagementApi()) {
				TextBuffer2 at = new TextBuffer2();
				this.BuildManagementUrl(share.A(), af);
				this.cD("api-version", "2023-01-01");
				BuildSharePropertiesJson(ad, at);
				this.js(af.A(), 7, at.A());
			}
			else {
				BuildFileUrl(share.A(), "", af);
				this.cD("restype", "share");
				this.cD("comp", "properties");
				this.z("x-ms-share-quota", ad);
				this.js(af.A(), 5, "");
			}
		}

		/// <summary>
		/// ResourceType 0 is sent without a resource type, 1 as a directory and 2 as a share. For
		/// example, af = 1 with an empty path throws 604, while af = 2 ignores the path and targets
		/// the share itself.
		/// </summary>
		public void SetResourceMetadata(string ad, int af)
		{
			CheckShare();
			if (af < 0 || af > 2)
				throw new ApiException2(202, "ResourceType must be 0, 1, or 2.");
			if (af < 2 && ((object)ad == null || ((StringHelper)this).W(ad) == 0))
			{
				TextBuffer2 au = new TextBuffer2();
				au.y("Path must be specified when calling this method with a ResourceType of %d.", new object[]{af});
				throw new ApiException2(604, au.A());
			}
			else
			{
				TextBuffer2 ai = new TextBuffer2();
				if (af == 2 && this.UseManagementApi())
				{
					TextBuffer2 bi = new TextBuffer2();
					this.BuildManagementUrl(share.A(), ai);
					this.cD("api-version", "2023-01-01");
					// Passing 0 leaves shareQuota out of the body. The body then carries only
					// metadata.
					bool bu = sendMetadata;
					sendMetadata = true;
					try
					{
						this.BuildSharePropertiesJson(0, bi);
					}
					finally
					{
						sendMetadata = bu;
					}
					this.js(ai.A(), 7, bi.A());
				}
				else
				{
					BuildFileUrl(share.A(), af < 2 ? ad : "", ai);
					AddMetadataHeaders();
					this.cD("comp", "metadata");
					if (af == 1)
					{
						this.cD("restype", "directory");
					}
					else if (af == 2)
					{
						this.cD("restype", "share");
					}
					this.js(ai.A(), 5, "");
				}
			}
		}
		/// <summary>
		/// Despite its name, this normalizes the path and runs UploadFile with the current content,
		/// then returns X after tk(af).
		/// </summary>
		public string GetFileUri(string ad)
		{
			CheckShare();
			jZ(ad, "NewFilePath must be specified when calling this method.", true);
			TextBuffer2 af = new TextBuffer2();
			NormalizePath(ad, af);
			UploadFile(af.A());
			X.tk(af);
			return X.A();
		}

		/// <summary>
		/// Any name for which tt("x-ms-meta-") is false is sent with "x-ms-meta-" placed in front
		/// of it, so "owner" is sent as "x-ms-meta-owner".
		/// </summary>
		private void AddMetadataHeaders()
		{
			MetadataEntry ad;
			TextBuffer2 af = new TextBuffer2();
			for (int ai = 0; ai < metadata.Count; ai++) {
				ad = (MetadataEntry)metadata[ai];
				af.W(ad.c());
				if (!af.tt("x-ms-meta-")) {
					af.W("x-ms-meta-");
					af.U(ad.c());
				}
				W(af.A(), ad.J());
			}
		}

		/// <summary>
		/// Writes nothing when the list is empty, so the body then has no "metadata" member at all.
		/// </summary>
		private void WriteMetadataJson()
		{
			if (metadata.Count == 0)
				return;
			jsonWriter.F("metadata");
			jsonWriter.Ta();
			MetadataEntry ad;
			int ai = 0;
			for (; ai < metadata.Count; ai++) {
				ad = (MetadataEntry)metadata[ai];
				jsonWriter.M(ad.c(), ad.J(), 2);
			}
			jsonWriter.TI();
		}

		/// <summary>
		/// Produces a body shaped as properties containing an optional shareQuota and optional
		/// metadata. A quota of 0 or less is left out, which SetResourceMetadata relies on.
		/// </summary>
		private void BuildSharePropertiesJson(int ad, TextBuffer2 af)
		{
			jsonWriter.TM();
			jsonWriter.Ta();
			jsonWriter.F("properties");
			jsonWriter.Ta();
			if (ad > 0) {
				TextBuffer2 al = new TextBuffer2();
				al.I(ad);
				jsonWriter.M("shareQuota", al.A(), 3);
			}
			if (sendMetadata)
				WriteMetadataJson();
			jsonWriter.TI();
			jsonWriter.TI();
			af.W(jsonWriter.T());
		}

		/// <summary>
		/// The host is the account name, then ".file", then the endpoint suffix. The path is added
		/// only when the share is non-empty, is passed through SharedKeySigner.y, and loses a final
		/// "/". The shared access signature is always appended last, after the path.
		/// </summary>
		private void BuildFileUrl(string ad, string af, TextBuffer2 ai)
		{
			ai.W(useHttps ? "https://" : "http://");
			ai.U(accountName.A());
			ai.U(".file");
			ai.U(endpointSuffix.A());
			ai.n('/');
			if (((StringHelper)this).W(ad) > 0) {
				ai.U(ad);
				if (((StringHelper)this).W(af) > 0) {
					if (n("/", af, 1) != 0) {
						ai.n('/');
					}
					SharedKeySigner.y(af, ai);
					if (ai.tU("/")) {
						ai.W(0, ai.g() - 1);
					}
				}
			}
			AppendSharedAccessSignature(ai);
		}

		/// <summary>
		/// Builds the management resource path from subscription, resource group and account. The
		/// share segment is added only when ad is non-empty, and unlike BuildFileUrl no signature
		/// is appended.
		/// </summary>
		private void BuildManagementUrl(string ad, TextBuffer2 af)
		{
			af.W(useHttps ? "https://" : "http://");
			af.U("management.azure.com/subscriptions/");
			af.U(subscriptionId.A());
			af.U("/resourceGroups/");
			af.U(resourceGroupName.A());
			af.U("/providers/Microsoft.Storage/storageAccounts/");
			af.U(accountName.A());
			af.U("/fileServices/default/shares");
			if (((StringHelper)this).W(ad) > 0) {
				af.n('/');
				af.U(ad);
			}
		}
		/// <summary>
		/// Adds a leading "/" when n("/", ad, 1) is non-zero. A final "/" is cut only when the
		/// result is longer than one character, so a lone "/" survives; CreateSharedAccessSignature
		/// depends on that.
		/// </summary>
		private void NormalizePath(string ad, TextBuffer2 af)
		{
			af.E();
			if (n("/", ad, 1) != 0) {
				af.n('/');
			}
			af.U(ad);
			if (af.g() > 1 && af.tU("/")) {
				af.W(0, af.g() - 1);
			}
		}

		/// <summary>
		/// af is 0 for a file and 1 for a directory. Copy headers are read only for files. entries
		/// is replaced by this single item, and the resource event fires once.
		/// </summary>
		private void FetchProperties(string ad, int af)
		{
			TextBuffer2 ai = new TextBuffer2();
			NormalizePath(ad, X);
			BuildFileUrl(share.A(), X.A(), ai);
			if (af == 1) {
				this.cD("restype", "directory");
			}
			FileInfo al = new FileInfo();
			this.js(ai.A(), 3, "");
			ReadFileInfoHeaders(share.A(), X.A(), af, al);
			ReadMetadataHeaders();
			if (af == 0) {
				this.ReadCopyHeaders();
			}
			this.entries.Clear();
			this.entries.Add((object)al);
			FireResourceList(al.y(), al.r(), al.E(), al.A(), al.k(), al.W(), al.I());
		}
		private void ReadCopyHeaders()
		{
			copyId.W(this.DL("x-ms-copy-id"));
			copyProgress.W(this.DL("x-ms-copy-progress"));
			copyStatus.W(this.DL("x-ms-copy-status"));
			copyStatusDesc.W(this.DL("x-ms-copy-status-description"));
		}

		/// <summary>
		/// Clears metadata first, so a response without meta headers leaves it empty. The 10 passed
		/// to x matches the length of "x-ms-meta-".
		/// </summary>
		private void ReadMetadataHeaders()
		{
			metadata.Clear();
			TextBuffer2 ad = new TextBuffer2();
			ResultList af = xH();
			for (int ai = 0; ai < af.Count; ai++) {
				HeaderEntry al = (HeaderEntry)af[ai];
				ad.W(al.E());
				if (ad.tt("x-ms-meta-")) {
					ad.x(10);
					AddMetadata(ad.A(), al.v());
				}
			}
		}
		/// <summary>
		/// The name is taken from after the last '/' of af. An empty Content-Length header is
		/// recorded as 0, and the attribute header is split by ParseAttributes.
		/// </summary>
		private void ReadFileInfoHeaders(string ad, string af, int ai, FileInfo al)
		{
			TextBuffer2 at = new TextBuffer2();
			TextBuffer2 au = new TextBuffer2();

			al.x(DL("Content-MD5"));
			al.O(DL("Content-Type"));
			al.T(DL("ETag"));
			al.F(DL("Last-Modified"));
			al.c(DL("x-ms-file-creation-time"));
			al.v(DL("x-ms-file-last-write-time"));
			al.J(DL("x-ms-file-change-time"));

			at.W(af);
			at.x(at.tG('/') + 1);
			al.E(at.A());
			al.k(af);
			al.p(ad);

			at.W(DL("Content-Length"));
			al.L(at.g() > 0 ? at.rA() : 0L);
			al.U(ai);

			au.W(DL("x-ms-file-attributes"));
			ParseAttributes(au, al);
		}
		/// <summary>
		/// For each entry, the type is 0 when r() equals "File" and 1 otherwise. The full path is
		/// the directory path plus the entry name, with a '/' added when at.F("/") is false. A name
		/// whose Encoded attribute is "true" goes through rY first. Content length is read only for
		/// files.
		/// </summary>
		private void ParseDirectoryEntries(string ad, string af)
		{
			B("/EnumerationResults/Entries");
			int ai = base.L();
			int al;
			TextBuffer2 at = new TextBuffer2();
			TextBuffer2 au = new TextBuffer2();
			TextBuffer2 av = new TextBuffer2();
			TextBuffer2 bi = new TextBuffer2();
			TextBuffer2 bu = new TextBuffer2();
			TextBuffer2 bv = new TextBuffer2();
			TextBuffer2 by = new TextBuffer2();
			TextBuffer2 ci = new TextBuffer2();
			TextBuffer2 cv = new TextBuffer2();
			TextBuffer2 da = new TextBuffer2();

			for (int db = 1; !(db > ai); db++) {
				J("/EnumerationResults/Entries", db);
				al = ((StringHelper)this).x("File", this.r()) == 0 ? 0 : 1;
				at.W(af);
				if (!at.F("/"))
					at.n('/');
				U("/EnumerationResults/Entries", db, "/Name");
				au.W(I());
				if (!this.B(p(), "Encoded", da))
				{
					da.W("");
				}
				if (da.c("true"))
				{
					au.rY();
				}
				at.U(au.A());
				U("/EnumerationResults/Entries", db, "/Properties/Last-Modified");
				av.W(I());
				U("/EnumerationResults/Entries", db, "/Properties/CreationTime");
				bi.W(I());
				U("/EnumerationResults/Entries", db, "/Properties/LastAccessTime");
				bu.W(I());
				U("/EnumerationResults/Entries", db, "/Properties/LastWriteTime");
				bv.W(I());
				U("/EnumerationResults/Entries", db, "/Properties/ChangeTime");
				by.W(I());
				U("/EnumerationResults/Entries", db, "/Properties/Etag");
				cv.W(I());
				U("/EnumerationResults/Entries", db, "/Attributes");
				ci.W(I());
				FileInfo dd = new FileInfo();
				dd.E(au.A());
				dd.k(at.A());
				dd.p(ad);
				dd.U(al);
				dd.F(av.A());
				dd.c(bi.A());
				dd.H(bu.A());
				dd.v(bv.A());
				dd.J(by.A());
				dd.T(cv.A());
				ParseAttributes(ci, dd);
				if (al == 0) {
					U("/EnumerationResults/Entries", db, "/Properties/Content-Length");
					dd.L(base.F());
				}
				this.entries.Add((object)dd);
				FireResourceList(dd.y(), dd.r(), dd.E(), dd.A(), dd.k(), dd.W(), dd.I());
			}
		}
		/// <summary>
		/// Walks sibling nodes from ad. "etag" and "name" are read at the top level; quota, usage,
		/// modified time and metadata are read inside "properties". A metadata object replaces the
		/// whole metadata list.
		/// </summary>
		private void ParseShareJson(JsonNode2 ad, ShareInfo af)
		{
			for (; ad != null; ad = ad.k()) {
				if (((StringHelper)this).x(ad.r(), "etag") == 0) {
					af.F(ad.p());
				}
				else if (((StringHelper)this).x(ad.r(), "properties") == 0) {
					for (JsonNode2 at = ad.F(); at != null; at = at.k()) {
						if (((StringHelper)this).x(at.r(), "lastModifiedTime") == 0) {
							af.k(at.p());
						}
						else if (((StringHelper)this).x(at.r(), "shareUsageBytes") == 0) {
							// Parsing throws on a usage or quota value that is not an integer or
							// does not fit (usage is in bytes, a long; quota in GiB, an int).
							af.D(long.Parse(at.p()));
						}
						else if (((StringHelper)this).x(at.r(), "shareQuota") == 0) {
							af.T(int.Parse(at.p()));
						}
						else if (((StringHelper)this).x(at.r(), "metadata") == 0) {
							metadata.Clear();
							for (JsonNode2 bv = at.F(); bv != null; bv = bv.k()) {
								AddMetadata(bv.r(), bv.p());
							}
						}
					}
				}
				else if (((StringHelper)this).x(ad.r(), "name") == 0) {
					af.O(ad.p());
				}
			}
		}
		/// <summary>
		/// The share name comes from the argument, not the response. The quota header is converted
		/// with z().
		/// </summary>
		private void ReadShareHeaders(string ad, ShareInfo af)
		{
			TextBuffer2 ai = new TextBuffer2();
			af.F(DL("ETag"));
			af.k(DL("Last-Modified"));
			af.O(ad);
			ai.W(DL("x-ms-share-quota"));
			af.T(ai.z());
		}
		/// <summary>
		/// Returns at once on an empty body. Each element of /json/value is parsed from its first
		/// child. nextLink is emptied and then set only when the response carries one, so the final
		/// page stops further paging.
		/// </summary>
		private void ParseShareListJson()
		{
			TextBuffer2 ad = new TextBuffer2();
			jsonReader.TM();
			jsonReader.T(true);
			jsonReader.W(3);
			this.DC(ad);
			if (ad.g() == 0)
				return;
			jsonReader.D(ad.A());
			jsonReader.TT();
			jsonReader.r("/json/value");
			JsonNode2 af = jsonReader.q().F();
			bool ai;
			for (; af != null; af = af.k()) {
				ShareInfo at = new ShareInfo();
				JsonNode2 au = af.F();
				ParseShareJson(au, at);
				shares.Add((object)at);
				this.FireShareList(at.S(), at.v(), at.B(), at.D());
			}
			ai = false;
			ai = jsonReader.n("/json/nextLink");
			nextLink.E();
			if (ai) {
				nextLink.W(jsonReader.H());
			}
		}
		/// <summary>
		/// Reads shares by 1-based index, adds each to shares and raises one event per share.
		/// </summary>
		private void ParseShareListXml()
		{
			this.B("/EnumerationResults/Shares");
			for (int ad = base.L(), af = 1; !(af > ad); af++) {
				ShareInfo ai = new ShareInfo();
				U("/EnumerationResults/Shares", af, "/Properties/Etag");
				ai.F(I());
				U("/EnumerationResults/Shares", af, "/Properties/Last-Modified");
				ai.k(I());
				U("/EnumerationResults/Shares", af, "/Name");
				ai.O(I());
				U("/EnumerationResults/Shares", af, "/Properties/Quota");
				ai.T(base.U());
				shares.Add((object)ai);
				FireShareList(ai.S(), ai.v(), ai.B(), ai.D());
			}
		}
		/// <summary>
		/// The attribute text is split on "|", and each known name sets its own flag. For example,
		/// "ReadOnly|Archive" sets two flags, while unknown names are ignored.
		/// </summary>
		private void ParseAttributes(TextBuffer2 ad, FileInfo af)
		{
			string[] ai = Base64Utility.n(ad.A(), "|", true, false);
			for (int al = 0; al < ai.Length; al++) {
				string at = ai[al];
				if (O(at, "None") == 0) {
					af.z(true);
				}
				if (O(at, "ReadOnly") == 0) {
					af.mw(true);
				}
				if (O(at, "Hidden") == 0) {
					af.mm(true);
				}
				if (O(at, "System") == 0) {
					af.mx(true);
				}
				if (O(at, "Archive") == 0) {
					af.mO(true);
				}
				if (O(at, "Temporary") == 0) {
					af.mR(true);
				}
				if (O(at, "Offline") == 0) {
					af.mT(true);
				}
				if (O(at, "NotContentIndexed") == 0) {
					af.mF(true);
				}
				if (O(at, "NoScrubData") == 0) {
					af.mY(true);
				}
			}
		}
		/// <summary>
		/// The range end is offset plus length minus one. For example, 512 bytes at offset 1024
		/// give "bytes=1024-1535". A length of 0 gives "bytes=1024-1024" because the decrement is
		/// skipped. A given chunk ai is sent directly. Otherwise the content buffer is sent when
		/// De("") holds, and failing that the length goes to the signer and js sends the request.
		/// cl runs in every case.
		/// </summary>
		private void WriteRange(string ad, long af, ByteBuffer3 ai)
		{
			TextBuffer2 al = new TextBuffer2();
			long at = ai != null ? ai.D() : this.Di(content);
			long au = at;
			if (au > 0L)
				au--;
			au += af;
			this.cD("comp", "range");
			W("x-ms-write", "update");
			al.W("bytes=");
			al.E(af);
			al.n('-');
			al.E(au);
			W("x-ms-range", al.A());
			try {
				this.Dj(at);
				if (ai != null) {
					this.hs(ad, 5, ai.B(), ai.D(), false);
				}
				else {
					bool bu = this.De("");
					if (bu) {
						this.hs(ad, 5, content.B(), content.D(), false);
					}
					else {
						signer.c(at);
						this.js(ad, 5, "");
					}
				}
			}
			finally {
				cl();
			}
		}
		/// <summary>
		/// When the content is non-empty or qyc is set, and ce() holds, the data is first staged
		/// through Dt and A and the length is re-read from that staging. The file is created only
		/// when qxz is 0. uploadUrl must be set before jt runs, because jQ reads it. Any staged
		/// data is released by Dg in the finally block.
		/// </summary>
		private void UploadFile(string ad)
		{
			cp();
			TextBuffer2 af = new TextBuffer2();
			bool ai = false;
			long al = Di(content);
			if ((al > 0L || qyc != null) && ce()) {
				Dt(af);
				A(af.A(), true, content, qyc);
				ai = true;
				al = DF(af.A());
			}
			try {
				qye = true;
				cb();
				if (qxz == 0L) {
					CreateFile(ad, al);
				}
				BuildFileUrl(share.A(), ad, uploadUrl);
				jt(al, content, af.A());
			}
			finally {
				qye = false;
				if (ai) Dg(af.A());
				mG();
			}
		}
		/// <summary>
		/// Called first by nearly every public operation, so a missing share fails with 604 before
		/// any URL is built.
		/// </summary>
		private void CheckShare()
		{
			if (share.g() == 0)
				throw new ApiException2(604, "Share must be set before calling this method.");
		}
		/// <summary>
		/// qxz advances by the same ai.D() that WriteRange uses as the range size, so successive
		/// chunks form back-to-back ranges. For example, chunks of 3 and 2 bytes from 0 give
		/// bytes=0-2 and bytes=3-4.
		/// </summary>
		protected internal override void jQ(ByteBuffer3 ad, long af)
		{
			WriteRange(uploadUrl.A(), qxz, ad);
			qxz += ad.D();
		}
		/// <summary>
		/// Anything up to and including a '?' in the stored signature is dropped. The joiner is "?"
		/// when th('?') gives -1 on the URL and "&amp;" otherwise.
		/// </summary>
		private void AppendSharedAccessSignature(TextBuffer2 ad)
		{
			if (((StringHelper)this).W(GetSharedAccessSignature()) > 0) {
				TextBuffer2 ai = new TextBuffer2();
				ai.W(GetSharedAccessSignature());
				int al = ai.th('?');
				if (al > -1) {
					ai.x(al + 1);
				}
				al = ad.th('?');
				if (al == -1) {
					ad.U("?");
				}
				else {
					ad.U("&");
				}
				ad.U(ai.A());
			}
		}

		/// <summary>
		/// When ad is true, any name for which ce(qyd, name) holds is skipped.
		/// CreateSharedAccessSignature passes true, and hs passes false.
		/// </summary>
		private void AddQueryParams(bool ad)
		{
			int af = 0;
			while (af < queryParams.Count) {
				HeaderPair ai = (HeaderPair)queryParams[af];
				if (!ad || !ce(qyd, ai.B()))
					this.cD(ai.B(), ai.n());
				af++;
			}
		}
		/// <summary>
		/// A query already present in ad is split on "&amp;", each part is divided at its first
		/// '=', and the pieces are moved into the parameters. A part such as "k" or "k=" gives an
		/// empty value, and non-empty values pass through ro(). The final loop writes every qyd
		/// pair, joined by '?' first and then '&amp;'.
		/// </summary>
		private void BuildRequestUrl(string ad, TextBuffer2 af)
		{
			af.W(ad);
			af.n();
			int ai;
			for (int al = 0; al < queryParams.Count; al++) {
				HeaderPair at = (HeaderPair)queryParams[al];
				this.cD(at.B(), at.n());
			}
			ai = af.th('?');
			if (ai > -1) {
				StringList bi = new StringList();
				this.jV(af.tA(ai + 1), "&", bi);
				af.W(0, ai);
				TextBuffer2 bu = new TextBuffer2();
				TextBuffer2 bv = new TextBuffer2();
				int by = 0;
				while (by < bi.r()) {
					bu.W(bi.F(by));
					int ci = bu.th('=');
					if (ci < 0 || !(ci < bu.g() - 1)) {
						bv.E();
						if (ci > 0) bu.W(0, ci);
						this.cD(bu.A(), bv.A());
					}
					else if (ci > 0) {
						bv.W(bu.tA(ci + 1));
						bv.ro();
						bu.W(0, ci);
						this.cD(bu.A(), bv.A());
					}
					by++;
				}
			}
			for (int dd = 0; dd < qyd.Count; dd++) {
				HeaderPair de = (HeaderPair)qyd[dd];
				af.n(dd > 0 ? '&' : '?');
				af.tx(de.B());
				af.n('=');
				af.tx(de.n());
			}
		}
		/// <summary>
		/// Lines are split on CRLF. A line with ':' starts a header whose value is the trimmed text
		/// after the colon. A line without ':' is added, after a space, to the previous header's
		/// value. Lines before any header line are dropped.
		/// </summary>
		private void AddRawHeaders()
		{
			TextBuffer2 ad = new TextBuffer2();
			W("x-ms-version", "2022-11-02");
			LineReader af = new LineReader();
			ResponseHeader ai = null;
			af.F(rawHeaders.A(), "\r\n");
			af.c(true);
			while (af.T()) {
				ad.W(af.k());
				int al = ad.th(':');
				if (!(al < 0)) {
					ai = new ResponseHeader();
					ai.c(ad.A(), al);
					ad.tM(al + 1);
					ad.v();
					ai.I(ad.A());
					this.l.Add((object)ai);
				}
				else if (ai != null) {
					ad.v();
					ai.v(" ");
					ai.v(ad.A());
				}
			}
		}
		/// <summary>
		/// Priority order: a backup intent token first, then a non-empty OAuth value p(), and only
		/// then a shared-key signature over the verb, URL, qyd and headers l. Both token paths also
		/// add the backup request-intent header.
		/// </summary>
		private void Authorize(int ad, string af)
		{
			if (backupIntentToken.g() == 0)
			{
				if (((StringHelper)this).W(oauthClient.p()) > 0) {
					W("x-ms-file-request-intent", "backup");
					base.CP(oauthClient.p());
				}
				else {
					TextBuffer2 al = new TextBuffer2();
					TextBuffer2 at = new TextBuffer2();
					J(ad, al);
					signer.c(accountName.A(), accessKey.A());
					signer.k(al.A(), af, qyd, l, at);
					base.CP(at.A());
				}
			}
			else {
				W("x-ms-file-request-intent", "backup");
				base.CP(backupIntentToken.A());
			}
		}
		/// <summary>
		/// Each pair in l becomes "Name: value" followed by CRLF, and the joined text goes to yE.
		/// </summary>
		private void SetRequestHeaders()
		{
			TextBuffer2 ad = new TextBuffer2();
			HeaderPair af = null;
			for (int ai = 0; ai < l.Count; ai++) {
				af = (HeaderPair)l[ai];
				ad.U(af.B());
				ad.U(": ");
				ad.U(af.n());
				ad.U("\r\n");
			}
			yE(ad.A());
		}
		/// <summary>
		/// Checks run in order: a backup token or an OAuth audience means management. An account
		/// name together with an access key, or else a signature, means the file endpoint. Anything
		/// else means management. For example, an account name without a key and with no signature
		/// selects management.
		/// </summary>
		private bool UseManagementApi()
		{
			if (backupIntentToken.g() > 0)
				return true;
			else if (oauthClient.g() && oauthClient.k().GetAudience().Length > 0)
				return true;
			else if (accountName.g() > 0 && accessKey.g() > 0)
				return false;
			else if (sharedAccessSignature.g() > 0)
				return false;
			else
				return true;
		}
		/// <summary>
		/// Fills only the empty slots. The scope defaults by profile, with "{account}" replaced.
		/// The Username slot gets the authorize endpoint and the Password slot the token endpoint,
		/// each with "{tenant}" replaced by tenantId. It finishes by passing the OAuth value to
		/// base.CP.
		/// </summary>
		public void ConfigureOAuth()
		{
			TextBuffer2 ad = new TextBuffer2();
			TextBuffer2 af = new TextBuffer2();
			TextBuffer2 ai = new TextBuffer2();
			ad.W(oauthClient.k().GetScope());
			af.W(oauthClient.k().GetUsername());
			ai.W(oauthClient.k().GetPassword());
			if (ad.g() == 0) {
				if (oauthProfile.F("files")) {
					ad.W("offline_access https://{account}.file.core.windows.net/user_impersonation");
					ad.n("{account}", accountName.A());
				}
				else if (oauthProfile.F("shares")) {
					ad.W("https://management.azure.com/user_impersonation");
				}
			}
			if (af.g() == 0) {
				af.W("https://login.microsoftonline.com/{tenant}/oauth2/v2.0/authorize");
				af.n("{tenant}", this.tenantId.A());
			}
			if (ai.g() == 0) {
				ai.W("https://login.microsoftonline.com/{tenant}/oauth2/v2.0/token");
				ai.n("{tenant}", this.tenantId.A());
			}
			oauthClient.k().SetScope(ad.A());
			oauthClient.k().SetUsername(af.A());
			oauthClient.k().SetPassword(ai.A());
			oauthClient.x(true);
			base.CP(oauthClient.p());
		}
		/// <summary>
		/// A negative length means the whole array. Management requests without a backup token
		/// refresh the OAuth value first when oauthClient.H() holds. AddRawHeaders must run before
		/// Authorize, because the signer reads header list l. SetRequestHeaders runs after
		/// Authorize, so what Authorize adds is present when l is written out.
		/// </summary>
		protected internal override void hs(string ad, int af, byte[] ai, int al, bool at)
		{
			if (al < 0)
				al = ai.Length;
			if (backupIntentToken.g() == 0 && UseManagementApi() && oauthClient.H()) {
				oauthClient.x(false);
				base.CP(oauthClient.p());
			}
			try {
				TextBuffer2 bi = new TextBuffer2();
				this.AddQueryParams(false);
				BuildRequestUrl(ad, bi);
				AddRawHeaders();
				if (al > 0) {
					signer.c((long)al);
				}
				Authorize(af, bi.A());
				SetRequestHeaders();
				base.CZ(bi.A());
				E(ai, 0, al);
				M(af, at);
			}
			finally {
				// GetShareStats and UploadFile set qye across several requests and call cb
				// themselves, so cb here runs only for standalone requests.
				if (!qye) cb();
				ct();
				mG();
			}
		}
		/// <summary>
		/// Besides the base cleanup, it resets four base values to empty so that no authorization
		/// or header text carries into the next request.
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
		/// Does nothing without an x-ms-error-code header. If building the message throws, whatever
		/// text was already built is kept, and an empty message means no exception. A message
		/// containing "AuthenticationFailed" gives 603; any other gives 600.
		/// </summary>
		protected internal override void mC()
		{
			string ad = DL("x-ms-error-code");
			if (!(((StringHelper)this).W(ad) > 0))
				return;
			TextBuffer2 af = new TextBuffer2();
			try {
				af.y("Server Error [%s]: ", new object[]{ad});
				af.U(CM(xT()));
			}
			catch (System.Exception) {}
			if (af.g() == 0)
				return;
			if (af.ty("AuthenticationFailed"))
			{
				throw new ApiException2(603, af.A());
			}
			else
			{
				throw new ApiException2(600, af.A());
			}
		}
		/// <summary>
		/// Builds the message from the Code, Message, Reason and HeaderName elements of the error
		/// document. If parsing fails, the message becomes a fixed text instead. It always throws,
		/// with 603 for "AuthenticationFailed" and 600 otherwise.
		/// </summary>
		protected internal override void am(TextBuffer2 ad)
		{
			TextBuffer2 af = new TextBuffer2();
			D();
			try {
				base.A.O(ad.A());
				base.A.M();
				B("/Error/Code");
				af.y("Server Error [%s]", new object[]{I()});
				if (y("/Error/Message")) {
					af.U(": ");
					af.U(I());
				}
				if (y("/Error/Reason")) {
					af.U(" (Reason: ");
					af.U(I());
					af.n(')');
				}
				if (y("/Error/HeaderName")) {
					af.U(" (HeaderName: ");
					af.U(I());
					af.n(')');
				}
			}
			catch (System.Exception) {
				af.W("Unable to parse the response error from the received data.");
			}
			if (af.ty("AuthenticationFailed"))
			{
				throw new ApiException2(603, af.A());
			}
			else
			{
				throw new ApiException2(600, af.A());
			}
		}
		/// <summary>
		/// Like the two Fire methods below, it only forwards to eventSink when one was given to the
		/// constructor.
		/// </summary>
		public override void FireFragmentComplete(int ad, int af, bool[] ai)
		{
			if (eventSink != null) {
				eventSink.FireFragmentComplete(ad, af, ai);
			}
		}

		public void FireResourceList(string ad, string af, string ai, int al, string at, long au, string av)
		{
			if (eventSink != null)
			{
				eventSink.FireResourceList(ad, af, ai, al, at, au, av);
			}
		}

		public void FireShareList(string ad, string af, string ai, long al)
		{
			if (eventSink != null)
			{
				eventSink.FireShareList(ad, af, ai, al);
			}
		}

		#endregion public methods
	}
	#endregion
}
