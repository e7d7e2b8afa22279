/*
 * Drives requests to the Amazon Glacier REST API for vaults, archives, jobs, notifications and
 * multipart uploads. Each public async method stores its arguments in fields, sets the operation
 * code and calls SendRequestAsync. SendRequestAsync clears earlier results for that operation,
 * builds the URL, headers and body, signs the request, sends it through ExecuteAsync, and then
 * parses the JSON or XML reply into the vault, job, part and upload lists, passing each listed
 * item to the owner through the Fire methods. All request state sits in shared fields, so one call
 * has to finish before the next starts. A multipart upload runs CreateMultipartUploadAsync, then
 * AppendPartAsync once per part, then CompleteMultipartUploadAsync, which needs the part hashes
 * and size gathered along the way.
 */
using CloudStorage;

namespace CloudStorage {
	/// <summary>
	/// Holds every setting, request field and parsed result in instance fields and reuses them
	/// across calls, so the public methods are meant to be used one at a time on one instance.
	/// </summary>
	internal sealed class CloudGlacierCore : ComponentSettings {
		private bool useSsl;
		private int jobCompletionFilter;
		private int jobStatusFilter;
		private int jobType;
		private int partNumber;
		private int maxVaultResults;
		private int maxJobResults;
		private int maxPartResults;
		private int maxUploadResults;
		/// <summary>
		/// Selects the request kind; every public async method sets it before SendRequestAsync, and
		/// ClearResults, BuildUrl, BuildHeaders, GetHttpMethod, BuildBodyAsync and the reply
		/// parsing in SendRequestAsync all switch on it.
		/// </summary>
		private int operation;
		private int inventoryFormat;
		/// <summary>
		/// Part size in megabytes; BuildHeaders and BuildBodyAsync multiply it by 1024 * 1024, so
		/// the default of 1 means 1048576 bytes per part.
		/// </summary>
		private int partSize;
		/// <summary>
		/// Running byte total of the parts appended to the current multipart upload;
		/// CreateMultipartUploadAsync sets it to zero, AppendPart adds each body length, and
		/// CompleteMultipartUpload sends it as x-amz-archive-size.
		/// </summary>
		private long archiveSize;

		/// <summary>
		/// Jobs from ListJobsAsync or GetJobDescriptionAsync; ClearResults decides whether a new
		/// call replaces or extends the list.
		/// </summary>
		private CloudStorage.NameValueList jobs = new CloudStorage.NameValueList();
		private CloudStorage.NameValueList multipartUploads = new CloudStorage.NameValueList();
		private CloudStorage.NameValueList parts = new CloudStorage.NameValueList();
		private CloudStorage.NameValueList vaults = new CloudStorage.NameValueList();
		private CloudStorage.GlacierNotification notifications = new CloudStorage.GlacierNotification();
		/// <summary>
		/// Paging markers: ParseVaultList, ParseJobList, ParseUploadList and ParsePartList read the
		/// reply's Marker into them, BuildUrl sends them as the marker parameter, and the
		/// Is...Paged methods report whether one is non-empty.
		/// </summary>
		private CloudStorage.TextBuffer vaultMarker = new CloudStorage.TextBuffer();
		private CloudStorage.ByteBuffer2 transferredData = new CloudStorage.ByteBuffer2();
		private CloudStorage.TextBuffer uploadMarker = new CloudStorage.TextBuffer();
		private CloudStorage.TextBuffer jobMarker = new CloudStorage.TextBuffer();
		private CloudStorage.TextBuffer partMarker = new CloudStorage.TextBuffer();
		private CloudStorage.TextBuffer requestId = new CloudStorage.TextBuffer();
		private CloudStorage.TextBuffer outputText = new CloudStorage.TextBuffer();
		private CloudStorage.TextBuffer archiveId = new CloudStorage.TextBuffer();
		private CloudStorage.TextBuffer snsTopic = new CloudStorage.TextBuffer();
		private CloudStorage.TextBuffer vaultName = new CloudStorage.TextBuffer();
		private CloudStorage.TextBuffer archiveDescription = new CloudStorage.TextBuffer();
		private CloudStorage.TextBuffer treeHash = new CloudStorage.TextBuffer();
		private CloudStorage.TextBuffer uploadId = new CloudStorage.TextBuffer();
		private CloudStorage.TextBuffer jobId = new CloudStorage.TextBuffer();
		private CloudStorage.TextBuffer retrievalByteRange = new CloudStorage.TextBuffer();
		private CloudStorage.TextBuffer jobDescription = new CloudStorage.TextBuffer();
		private CloudStorage.TextBuffer outputByteRange = new CloudStorage.TextBuffer();
		private CloudStorage.TextBuffer payloadHash = new CloudStorage.TextBuffer();
		private CloudStorage.TextBuffer location = new CloudStorage.TextBuffer();
		/// <summary>
		/// Per-part hashes kept in order for the current multipart upload; AppendPart adds one per
		/// part, CollectPartHashes can rebuild them from the parts list, and ComputeArchiveTreeHash
		/// combines them into the archive hash.
		/// </summary>
		private CloudStorage.JsonWriter partHashes = new CloudStorage.JsonWriter();
		private CloudStorage.TextBuffer url = new CloudStorage.TextBuffer();
		private CloudStorage.TextBuffer otherHeaders = new CloudStorage.TextBuffer();
		private CloudStorage.TextBuffer region = new CloudStorage.TextBuffer();
		private CloudStorage.TextBuffer accessKey = new CloudStorage.TextBuffer();
		private CloudStorage.TextBuffer secretKey = new CloudStorage.TextBuffer();
		/// <summary>
		/// Builds the Authorization value; ResetSigner reloads it with the current access key,
		/// secret key and the service name glacier before every signing.
		/// </summary>
		private HeaderUtil signer;
		private CloudStorage.XmlTextParser xmlParser;
		private CloudStorage.JsonParser jsonParser;
		/// <summary>
		/// Set by ExecuteAsync from the reply's Content-Type; ReadValue and CountItems read from
		/// the JSON parser when it is true and from the XML parser otherwise.
		/// </summary>
		private bool isJson;
		/// <summary>
		/// Stays null when the component is not a CloudGlacier, and the Fire methods then forward
		/// nothing.
		/// </summary>
		private CloudGlacier owner = null;

		public CloudGlacierCore(
			object component,
			object settings
		) : base(component, settings) {
			if( component is CloudGlacier ) owner = (CloudGlacier)component;
			signer = new HeaderUtil(settings);
			xmlParser = new XmlTextParser(null, this);
			jsonParser = new JsonParser(null, this);
			// Reset runs last because it calls SetRegion and ResetSigner, which need the signer
			// already constructed.
			this.Reset();
		}

		/// <summary>
		/// Restores every setting to its default and empties the request fields and result lists;
		/// ja calls it again after the base class has reset.
		/// </summary>
		private void Reset() {
			jobStatusFilter = 0;
			jobCompletionFilter = 0;
			this.operation = 0;
			jobType = 0;
			partNumber = 0;
			// A limit of 1000 counts as no limit: BuildUrl only sends limit for values from 1 to
			// 999.
			maxVaultResults = 1000;
			maxJobResults = 1000;
			maxPartResults = 1000;
			maxUploadResults = 1000;
			inventoryFormat = 0;
			partSize = 1;
			archiveSize = 0L;
			// useSsl has to be set before SetRegion below, because SetRegion calls UpdateUrl,
			// which reads it to pick between http and https.
			useSsl = true;
			isJson = false;
			this.jobs.Clear();
			this.multipartUploads.Clear();
			this.parts.Clear();
			this.vaults.Clear();
			this.notifications.D();
			this.vaultMarker.T();
			this.transferredData.g();
			this.outputText.T();
			this.requestId.T();
			this.jobMarker.T();
			this.partMarker.T();
			this.uploadMarker.T();
			this.archiveId.T();
			this.snsTopic.T();
			this.vaultName.T();
			this.archiveDescription.T();
			this.treeHash.T();
			this.uploadId.T();
			this.jobId.T();
			this.retrievalByteRange.T();
			this.outputByteRange.T();
			this.jobDescription.T();
			this.location.T();
			this.otherHeaders.T();
			this.accessKey.T();
			this.secretKey.T();
			this.SetRegion("us-east-1");
			Fb(64000);
			JG(1);
			// Runs after the access and secret keys are reset, so the signer starts out with the
			// reset key values.
			ResetSigner();
		}

		public string GetAccessKey() {
			return accessKey.x();
		}

		public void SetAccessKey(string value) {
			accessKey.E(value);
			accessKey.c();
		}

		public byte[] GetTransferredData() {
			return transferredData.v();
		}

		public void SetTransferredData(byte[] value) {
			transferredData.S(value);
		}

		public string GetUrl() {
			return url.x();
		}

		public void SetUrl(string value) {
			url.E(value);
			url.H();
			if( url.mx("/") ) {
				url.U(0, url.F() - 1);
			}
		}

		/// <summary>
		/// Returns outputText, the text of a non-binary job output stored by GetJobOutputAsync,
		/// converted to bytes.
		/// </summary>
		public byte[] GetOutputData() {
			return CloudStorage.ByteSegmentFactory.Fv(this.outputText.x());
		}

		public CloudStorage.NameValueList GetJobs() {
			return this.jobs;
		}

		public string GetJobMarker() {
			return jobMarker.x();
		}

		public void SetJobMarker(string value) {
			this.jobMarker.E(value);
		}

		public string GetUploadMarker() {
			return uploadMarker.x();
		}

		public void SetUploadMarker(string value) {
			uploadMarker.E(value);
		}

		public CloudStorage.NameValueList GetMultipartUploads() {
			return multipartUploads;
		}

		public CloudStorage.GlacierNotification GetNotifications() {
			return this.notifications;
		}

		public void SetNotifications(CloudStorage.GlacierNotification value) {
			this.notifications = value;
		}

		public string GetOtherHeaders() {
			return otherHeaders.x();
		}

		public void SetOtherHeaders(string value) {
			otherHeaders.E(value);
		}

		public string GetPartMarker() {
			return this.partMarker.x();
		}

		public void SetPartMarker(string value) {
			this.partMarker.E(value);
		}

		public CloudStorage.NameValueList GetParts() {
			return this.parts;
		}

		public string GetRegion() {
			return this.region.x();
		}

		/// <summary>
		/// An empty region falls back to us-east-1, and any value for which mw("eu") holds is
		/// replaced with eu-west-1. UpdateUrl then rebuilds the URL, so this replaces any URL set
		/// earlier with SetUrl.
		/// </summary>
		public void SetRegion(string value) {
			this.region.E(value);
			this.region.J();
			if( this.region.F() == 0 ) {
				this.region.E("us-east-1");
			}
			else if( this.region.mw("eu") ) {
				this.region.E("eu-west-1");
			}
			UpdateUrl();
		}

		public string GetSecretKey() {
			return secretKey.x();
		}

		public void SetSecretKey(string value) {
			secretKey.E(value);
			secretKey.c();
		}

		public bool GetSsl() {
			return useSsl;
		}

		/// <summary>
		/// Rebuilds the URL from the region as well, so a custom URL set through SetUrl is lost
		/// when SSL is changed afterwards.
		/// </summary>
		public void SetSsl(bool value) {
			useSsl = value;
			UpdateUrl();
		}

		public CloudStorage.NameValueList GetVaults() {
			return this.vaults;
		}

		public string GetVaultMarker() {
			return this.vaultMarker.x();
		}

		public void SetVaultMarker(string value) {
			this.vaultMarker.E(value);
		}

		public async override System.Threading.Tasks.Task ja() {
			await base.ja();
			Reset();
		}

		/// <summary>
		/// Reads or writes settings by name. For each name below, when request.H() holds the
		/// current value is returned as text; otherwise the value from request.L() or request.U()
		/// is stored and an empty string is returned. Read-only names ignore writes by falling
		/// through, and names not handled here go to base.P.
		/// </summary>
		protected internal async override System.Threading.Tasks.Task<string> P(CloudStorage.CommandRequest request) {
			if( request.F("RequestId") && request.H() ) {
				return this.requestId.x();
			}
			if( request.F("LocationURI") && request.H() ) {
				return this.location.x();
			}
			if( request.F("IsVaultPaged") && request.H() ) {
				return IsVaultPaged() ? "True" : "False";
			}
			if( request.F("IsJobPaged") && request.H() ) {
				return IsJobPaged() ? "True" : "False";
			}
			if( request.F("IsPartPaged") && request.H() ) {
				return IsPartPaged() ? "True" : "False";
			}
			if( request.F("IsMultipartUploadPaged") && request.H() ) {
				return IsUploadPaged() ? "True" : "False";
			}
			if( request.F("MaxListVaultResults") ) {
				if( request.H() ) {
					// The value is cast to int? so the null-coalescing form always compiles, but
					// the result is never null, so the fallback to an empty string is not reached.
					return ((int?)this.maxVaultResults).ToString() ?? "";
				}
				this.maxVaultResults = request.L();
				return "";
			}
			if( request.F("MaxListJobResults") ) {
				if( request.H() ) {
					return ((int?)this.maxJobResults).ToString() ?? "";
				}
				this.maxJobResults = request.L();
				return "";
			}
			if( request.F("MaxListPartResults") ) {
				if( request.H() ) {
					return ((int?)this.maxPartResults).ToString() ?? "";
				}
				this.maxPartResults = request.L();
				return "";
			}
			if( request.F("MaxListMultipartUploadResults") ) {
				if( request.H() ) {
					return ((int?)this.maxUploadResults).ToString() ?? "";
				}
				this.maxUploadResults = request.L();
				return "";
			}
			if( request.F("JobRetrievalByteRange") ) {
				if( request.H() ) {
					return this.retrievalByteRange.x();
				}
				this.retrievalByteRange.E(request.U());
				return "";
			}
			if( request.F("JobOutputByteRange") ) {
				if( request.H() ) {
					return this.outputByteRange.x();
				}
				this.outputByteRange.E(request.U());
				return "";
			}
			if( request.F("JobDescription") ) {
				if( request.H() ) {
					return this.jobDescription.x();
				}
				this.jobDescription.E(request.U());
				return "";
			}
			if( request.F("JobInventoryFormat") ) {
				if( request.H() ) {
					return ((int?)this.inventoryFormat).ToString() ?? "";
				}
				this.inventoryFormat = request.L();
				return "";
			}
			if( request.F("PartSize") ) {
				if( request.H() ) {
					return ((int?)this.partSize).ToString() ?? "";
				}
				this.partSize = request.L();
				return "";
			}
			if( request.F("JobCompletionFilter") ) {
				if( request.H() ) {
					return ((int?)this.jobCompletionFilter).ToString() ?? "";
				}
				this.jobCompletionFilter = request.L();
				return "";
			}
			if( request.F("JobStatusFilter") ) {
				if( request.H() ) {
					return ((int?)this.jobStatusFilter).ToString() ?? "";
				}
				this.jobStatusFilter = request.L();
				return "";
			}
			if( request.F("URL") ) {
				if( request.H() ) {
					return GetUrl();
				}
				SetUrl(request.U());
				return "";
			}
			if( request.F("RawRequest") || request.F("FullRequest") ) {
				// Both request names are refused with error 602 unless mv() holds, whether reading
				// or writing.
				if( !mv() ) throw new CloudStorage.ApiException(602, "You must set TransferredRequest to On first.");
				if( request.H() ) {
					return ByteSegmentFactory.Fn(this.fmd) + ByteSegmentFactory.Fn(this.fme.F());
				}
				return "";
			}
			if( request.F("RawResponse") || request.F("FullResponse") ) {
				if( request.H() ) {
					// Joins three parts with CRLF: the result of xw(), the result of xY(), and the
					// text made from the bytes xF() returns.
					return xw() + "\r\n" + xY() + "\r\n" + ByteSegmentFactory.FE(xF());
				}
				return "";
			}
			if( request.F("LastCanonicalRequest") && request.H() ) {
				return this.signer.O();
			}
			if( request.F("LastStringToSign") && request.H() ) {
				return this.signer.T();
			}
			string result;
			// Any other setting name is handled by the base class.
			result = await base.P(request);
			return result;
		}

		public async System.Threading.Tasks.Task AbortMultipartUploadAsync(string vault, string upload) {
			// Operation 16 maps to DELETE on /-/vaults/{vault}/multipart-uploads/{upload}. The
			// fields are written before validation, so a rejected vault name still replaces
			// vaultName.
			this.operation = 16;
			this.vaultName.E(vault);
			this.uploadId.E(upload);
			ValidateVaultName(vault);
			await this.SendRequestAsync();
		}

		public async System.Threading.Tasks.Task<string> CompleteMultipartUploadAsync(string vault, string upload) {
			string result;
			result = "";
			this.operation = 15;
			this.vaultName.E(vault);
			this.uploadId.E(upload);
			this.ValidateVaultName(vault);
			// When the parts list is filled (after ListPartsAsync), CollectPartHashes rebuilds the
			// archive size and part hashes from it; when it is empty, the values collected by
			// earlier AppendPartAsync calls are sent instead.
			this.CollectPartHashes();
			await this.SendRequestAsync();
			// archiveId is filled by SendRequestAsync from the x-amz-archive-id reply value for
			// operation 15.
			result = this.archiveId.x();
			return result;
		}

		public async System.Threading.Tasks.Task<string> InitiateJobAsync(string vault, int type, string archive, string topic) {
			string result;
			result = "";
			this.operation = 10;
			// BuildBodyAsync uses 0 for an archive-retrieval body and 1 for an inventory-retrieval
			// body; any other value sends an empty body.
			this.jobType = type;
			this.vaultName.E(vault);
			this.archiveId.E(archive);
			this.snsTopic.E(topic);
			this.ValidateVaultName(vault);
			await this.SendRequestAsync();
			// jobId is filled from the x-amz-job-id reply value for operation 10.
			result = this.jobId.x();
			return result;
		}

		public async System.Threading.Tasks.Task CreateVaultAsync(string vault) {
			this.operation = 1;
			this.vaultName.E(vault);
			ValidateVaultName(vault);
			await this.SendRequestAsync();
		}

		public async System.Threading.Tasks.Task DeleteArchiveAsync(string vault, string archive) {
			this.operation = 9;
			this.vaultName.E(vault);
			this.archiveId.E(archive);
			ValidateVaultName(vault);
			await this.SendRequestAsync();
		}

		public async System.Threading.Tasks.Task DeleteNotificationsAsync(string vault) {
			this.operation = 7;
			this.vaultName.E(vault);
			ValidateVaultName(vault);
			await this.SendRequestAsync();
		}

		public async System.Threading.Tasks.Task DeleteVaultAsync(string vault) {
			this.operation = 2;
			this.vaultName.E(vault);
			ValidateVaultName(vault);
			await this.SendRequestAsync();
		}

		public async System.Threading.Tasks.Task GetJobDescriptionAsync(string vault, string job) {
			this.operation = 11;
			this.vaultName.E(vault);
			this.jobId.E(job);
			ValidateVaultName(vault);
			await this.SendRequestAsync();
		}

		public async System.Threading.Tasks.Task GetJobOutputAsync(string vault, string job) {
			this.operation = 12;
			this.vaultName.E(vault);
			this.jobId.E(job);
			ValidateVaultName(vault);
			// Fq(true) is set before the request and wi() runs in the finally block, so wi() runs
			// even when the request throws.
			Fq(true);
			this.transferredData.g();
			try {
				await this.SendRequestAsync();
			}
			finally {
				this.wi();
			}
			CloudStorage.TextBuffer contentType = new CloudStorage.TextBuffer();
			contentType.E(FZ("Content-Type"));
			// isText is false only when ma finds application/octet-stream in the Content-Type;
			// only a binary reply stores its tree hash.
			bool isText = ! contentType.ma("application/octet-stream");
			if( ! isText ) {
				this.treeHash.E(FZ("x-amz-sha256-tree-hash"));
			}
			// This step applies only when X is empty, ifd is null and K.E() is positive; wU()
			// runs, and then the buffer matching the reply kind (outputText for text,
			// transferredData for binary) is passed to its own member.
			if( ( this.X.F() == 0 ) && ( this.ifd == null ) ) {
				if( this.K.E() > 0 ) {
					wU();
					if( isText ) {
						this.outputText.T();
					}
					else {
						this.transferredData.g();
					}
				}
			}
			// When X holds a value, both result buffers are reset, M is called with X's value and
			// transferredData, FI receives the same value, and X is then reset.
			if( this.X.F() > 0 ) {
				this.transferredData.g();
				this.outputText.T();
				await M(this.X.x(), false, this.transferredData, null);
				FI(this.X.x());
				this.X.T();
			}
		}

		public async System.Threading.Tasks.Task GetNotificationsAsync(string vault) {
			this.operation = 6;
			this.vaultName.E(vault);
			ValidateVaultName(vault);
			await this.SendRequestAsync();
		}

		/// <summary>
		/// Unlike the other vault calls, this one skips ValidateVaultName, so an empty or odd name
		/// is sent as it is.
		/// </summary>
		public async System.Threading.Tasks.Task GetVaultDataAsync(string vault) {
			this.operation = 3;
			this.vaultName.E(vault);
			await this.SendRequestAsync();
		}

		public async System.Threading.Tasks.Task ListJobsAsync(string vault) {
			this.operation = 13;
			this.vaultName.E(vault);
			ValidateVaultName(vault);
			await this.SendRequestAsync();
		}

		public async System.Threading.Tasks.Task ListMultipartUploadsAsync(string vault) {
			this.operation = 18;
			this.vaultName.E(vault);
			ValidateVaultName(vault);
			await this.SendRequestAsync();
		}

		public async System.Threading.Tasks.Task ListPartsAsync(string vault, string upload) {
			this.operation = 17;
			this.vaultName.E(vault);
			this.uploadId.E(upload);
			ValidateVaultName(vault);
			await this.SendRequestAsync();
		}

		/// <summary>
		/// Uses the stored vaultMarker and maxVaultResults, so paging continues from the marker
		/// left by the previous call unless SetVaultMarker changes it.
		/// </summary>
		public async System.Threading.Tasks.Task ListVaultsAsync() {
			this.operation = 4;
			await this.SendRequestAsync();
		}

		public async System.Threading.Tasks.Task SetNotificationsAsync(string vault) {
			this.operation = 5;
			this.vaultName.E(vault);
			ValidateVaultName(vault);
			// Fails with 202 before sending unless the notification topic passes CheckSnsTopic;
			// the events sent come from the same notifications object.
			CheckSnsTopic();
			await this.SendRequestAsync();
		}

		public async System.Threading.Tasks.Task<string> CreateMultipartUploadAsync(string vault, string description) {
			string result;
			result = "";
			this.operation = 14;
			// Starts a fresh multipart upload: the size counter and the part-hash list are emptied
			// here so that the following AppendPartAsync calls build up only this upload's values.
			this.archiveSize = 0L;
			this.partHashes.O();
			this.vaultName.E(vault);
			this.archiveDescription.E(description);
			this.ValidateVaultName(vault);
			await this.SendRequestAsync();
			result = this.uploadId.x();
			return result;
		}

		public async System.Threading.Tasks.Task<string> UploadArchiveAsync(string vault, string description) {
			string result;
			result = "";
			this.operation = 8;
			this.vaultName.E(vault);
			this.archiveDescription.E(description);
			this.ValidateVaultName(vault);
			await this.SendRequestAsync();
			result = this.archiveId.x();
			return result;
		}

		public async System.Threading.Tasks.Task AppendPartAsync(string vault, string upload, int index) {
			// Refused with 601 when wQ() holds, before any field is touched.
			if( wQ() ) {
				throw new CloudStorage.ApiException(601, "Encryption is not supported for multipart uploads.");
			}
			this.operation = 19;
			// index is the zero-based part position; BuildBodyAsync multiplies it by the part size
			// in bytes to get the Content-Range start.
			this.partNumber = index;
			this.vaultName.E(vault);
			this.uploadId.E(upload);
			this.ValidateVaultName(vault);
			await this.SendRequestAsync();
		}

		/// <summary>
		/// Works through the shared ifl buffer, so each call overwrites what the previous one left
		/// there; the string is taken out at once.
		/// </summary>
		private string UrlEncode(string value) {
			this.ifl.T();
			HeaderUtil.p(value, this.ifl);
			return ifl.x();
		}

		/// <summary>
		/// Appends the whole content of one source to target in 65536-byte reads. A non-empty path
		/// is opened as a new MemoryContent, otherwise ife is used, or, when ife is null and K.E()
		/// is positive, a MemoryContent over r(). Only a source created here is released
		/// afterwards.
		/// </summary>
		private async System.Threading.Tasks.Task<int> ReadBodyAsync(CloudStorage.TextBuffer target, string path) {
			CloudStorage.ConnectionSettings source = this.ife;
			bool ownsSource = false;
			try {
				if( this.W(path) > 0 ) {
					source = new CloudStorage.MemoryContent(path);
					ownsSource = true;
				} else if( ( source == null ) && ( this.K.E() > 0 ) ) {
					source = new CloudStorage.MemoryContent(this.r());
					ownsSource = true;
				}
				byte[] buffer = new byte[65536];
				int count = 0;
				// Reading stops on the first call to df that returns zero or less.
				while( ( count = await source.df(buffer) ) > 0 ) {
					target.v(buffer, count);
				}
				buffer = null;
			}
			catch(System.Exception) {
				// Every failure, including one on open or read, becomes error 2801, and the
				// original exception is not kept.
				throw new CloudStorage.ApiException(2801, "Error encrypting object.");
			}
			finally {
				if( ownsSource && ( source != null ) ) {
					try {
						// Errors while releasing the source are ignored, so they cannot hide the
						// result or the 2801 error.
						source.iY();
					}
					catch(System.Exception) {
					}
				}
			}
			// Always returns 0; callers use only the appended target.
			return 0;
		}

		/// <summary>
		/// Joins the stored part hashes in upload order and reduces them with CombineHashes to one
		/// hex value. The order matters, since changing it changes the result.
		/// </summary>
		private void ComputeArchiveTreeHash(CloudStorage.TextBuffer result) {
			CloudStorage.TextBuffer hashes = new CloudStorage.TextBuffer();
			for( int index = 0;index < partHashes.x();index++ ) {
				hashes.T(partHashes.eh(index), partHashes.eR(index));
			}
			CombineHashes(hashes, result, true);
		}

		/// <summary>
		/// Splits data into 1048576-byte chunks, passes each through HeaderUtil.cs, and joins the
		/// results for CombineHashes. For example, 2621440 bytes give chunks of 1048576, 1048576
		/// and 524288, so three chunk results. Empty data gives no chunks, and CombineHashes then
		/// gets empty input.
		/// </summary>
		private void ComputeTreeHash(CloudStorage.TextBuffer data, CloudStorage.TextBuffer result, bool hex) {
			CloudStorage.TextBuffer remaining = new CloudStorage.TextBuffer();
			CloudStorage.TextBuffer chunkHashes = new CloudStorage.TextBuffer();
			CloudStorage.TextBuffer chunk = new CloudStorage.TextBuffer();
			int chunkSize = 1048576;
			remaining.M(data.x(), data.F());
			while( remaining.F() > 0 ) {
				int length = chunkSize > remaining.F() ? remaining.F() : chunkSize;
				chunk.M(remaining.x(), length);
				// result is reused as scratch space for each chunk's value and is overwritten by
				// CombineHashes at the end.
				HeaderUtil.cs(chunk, result);
				chunkHashes.T(result.x(), result.F());
				// The last chunk takes the whole of remaining; otherwise the first length
				// characters are passed to z before the next pass.
				if( length == remaining.F() ) {
					remaining.T();
				}
				else {
					remaining.z(length);
				}
			}
			CombineHashes(chunkHashes, result, hex);
		}

		/// <summary>
		/// Reduces a run of fixed-width entries level by level: each pass takes 64-wide pairs from
		/// the current level, passes each pair through HeaderUtil.cs and appends the output; a
		/// leftover shorter than 64 moves up unchanged. With 32-wide entries, three entries (96)
		/// become the pair's output plus the leftover (64), then one output (32), and the loop
		/// stops.
		/// </summary>
		private void CombineHashes(CloudStorage.TextBuffer hashes, CloudStorage.TextBuffer result, bool hex) {
			CloudStorage.TextBuffer level = new CloudStorage.TextBuffer();
			CloudStorage.TextBuffer next = new CloudStorage.TextBuffer();
			CloudStorage.TextBuffer pair = new CloudStorage.TextBuffer();
			result.T();
			next.M(hashes.x(), hashes.F());
			// Stops once 32 or fewer remain, which with 32-wide entries means one entry; a single
			// input entry is returned without being hashed again.
			while( next.F() > 32 ) {
				level.M(next.x(), next.F());
				next.T();
				while( ! ( level.F() < 64 ) ) {
					pair.M(level.x(), 64);
					HeaderUtil.cs(pair, result);
					next.T(result.x(), result.F());
					if( 64 == level.F() ) {
						level.T();
					}
					else {
						level.z(64);
					}
				}
				next.T(level.x(), level.F());
			}
			// hex selects HeaderUtil.M output for headers; false keeps the raw value so that
			// AppendPart can store it in partHashes for the later archive hash.
			if( hex ) {
				HeaderUtil.M(next, result);
			}
			else {
				result.M(next.x(), next.F());
			}
		}

		/// <summary>
		/// Rebuilds the size and hashes from the parts list, using part.J() and part.c(), which
		/// FirePartList receives as partLength and partTreeHash. HeaderUtil.A turns each stored hex
		/// hash into the form partHashes holds. An empty list leaves the AppendPart totals
		/// untouched.
		/// </summary>
		private void CollectPartHashes() {
			if( parts.Count == 0 ) {
				return;
			}
			archiveSize = 0L;
			partHashes.O();
			for( int index = 0;index < parts.Count;index++ ) {
				CloudStorage.GlacierPart part = (CloudStorage.GlacierPart)parts[index];
				CloudStorage.TextBuffer hash = new CloudStorage.TextBuffer();
				CloudStorage.TextBuffer hexHash = new CloudStorage.TextBuffer();
				archiveSize += part.J();
				hexHash.E(part.c());
				HeaderUtil.A(hexHash, hash);
				partHashes.k(hash.x(), hash.F());
			}
		}

		/// <summary>
		/// Checks the topic held by notifications, the same value BuildBodyAsync writes as SNSTopic
		/// for operation 5, against the arn:aws:sns start, and throws 202 if it fails.
		/// </summary>
		private void CheckSnsTopic() {
			CloudStorage.TextBuffer topic = new CloudStorage.TextBuffer();
			topic.E(this.notifications.y());
			topic.J();
			if( ! topic.mO("arn:aws:sns") ) {
				throw new CloudStorage.ApiException(202, "A valid SNS Topic must be set before attempting this operation.");
			}
		}

		/// <summary>
		/// Accepts 1 to 255 units of text made only of ASCII letters, digits, dot, dash and
		/// underscore; for example my vault fails on the space, and the message quotes that
		/// character. All failures use code 202.
		/// </summary>
		private void ValidateVaultName(string vault) {
			if( ( vault == null ) || ( this.W(vault) == 0 ) ) throw new CloudStorage.ApiException(202, "Vault name cannot be empty.");
			if( this.W(vault) > 255 ) throw new CloudStorage.ApiException(202, "Vault name is too long (must be <= 255).");
			CloudStorage.TextBuffer name = new CloudStorage.TextBuffer();
			name.E(vault);
			for( int index = 0;index < name.F();index++ ) {
				char ch = name.mk(index);
				if( ( ( ch >= '0' ) && ( ch <= '9' ) ) || ( ( ch >= 'a' ) && ( ch <= 'z' ) ) || ( ( ch >= 'A' ) && ( ch <= 'Z' ) ) || ( ch == '.' ) || ( ch == '-' ) || ( ch == '_' ) ) {
					continue;
				}
				CloudStorage.TextBuffer message = new CloudStorage.TextBuffer();
				message.x("Invalid character '");
				message.L(ch);
				message.x("' present in vault name.");
				throw new CloudStorage.ApiException(202, message.x());
			}
		}

		private void UpdateUrl() {
			CloudStorage.TextBuffer address = new CloudStorage.TextBuffer();
			address.E("http");
			if( useSsl ) {
				address.L('s');
			}
			address.x("://glacier.");
			if( this.region.F() == 0 ) {
				this.region.E("us-east-1");
			}
			address.x(this.region.x());
			address.x(".amazonaws.com");
			this.SetUrl(address.x());
		}

		/// <summary>
		/// Maps the completion filter for the completed query parameter: 1 gives true, 2 gives
		/// false, and any other value gives an empty string.
		/// </summary>
		private string CompletionFilterText() {
			if( jobCompletionFilter == 1 ) {
				return "true";
			}
			else if( jobCompletionFilter == 2 ) {
				return "false";
			}
			return "";
		}

		private string InventoryFormatText() {
			if( inventoryFormat == 0 ) return "JSON"; else if( inventoryFormat == 1 ) return "CSV"; else return "";
		}

		/// <summary>
		/// Turns the job StatusCode text into 1, 2 or 3 in the same order StatusFilterText uses;
		/// unknown text gives 0.
		/// </summary>
		private int ParseStatusCode(string status) {
			if( s(status, "InProgress") == 0 ) return 1; else if( s(status, "Succeeded") == 0 ) return 2; else if( s(status, "Failed") == 0 ) return 3; else return 0;
		}

		private string StatusFilterText() {
			if( jobStatusFilter == 1 ) {
				return "InProgress";
			}
			else if( jobStatusFilter == 2 ) {
				return "Succeeded";
			}
			else if( jobStatusFilter == 3 ) {
				return "Failed";
			}
			return "";
		}

		/// <summary>
		/// ArchiveRetrieval and any unknown action both give 0, so only InventoryRetrieval is told
		/// apart as 1.
		/// </summary>
		private int ParseAction(string action) {
			if( s(action, "ArchiveRetrieval") == 0 ) return 0; else if( s(action, "InventoryRetrieval") == 0 ) return 1; else return 0;
		}

		/// <summary>
		/// Gives 1 when only archiveretrievalcompleted matches, 2 when only
		/// inventoryretrievalcompleted matches, and 0 both when both match and when neither does.
		/// </summary>
		private int ParseEvents(string events) {
			CloudStorage.TextBuffer text = new CloudStorage.TextBuffer();
			text.E(events);
			text.J();
			bool archive = text.ma("archiveretrievalcompleted");
			bool inventory = text.ma("inventoryretrievalcompleted");
			if( archive && ! inventory ) return 1; else if( ! archive & inventory ) return 2; else if( archive & inventory ) return 0; else return 0;
		}

		/// <summary>
		/// Turns 1 and 2 into one-event arrays; every other value, including 0 from ParseEvents,
		/// sends both events, so a configuration read with no events is written back with both.
		/// </summary>
		private string EventsText(int events) {
			switch( events ) {
				case 1:
					{
						return "[\"ArchiveRetrievalCompleted\"]";
					}
				case 2:
					{
						return "[\"InventoryRetrievalCompleted\"]";
					}
				default:
					{
						break;
					}
			}
			return "[\"ArchiveRetrievalCompleted\", \"InventoryRetrievalCompleted\"]";
		}

		/// <summary>
		/// Length of an inclusive byte range written as start-end: for 0-1048575 the end 1048575
		/// minus start 0 plus 1 gives 1048576. When no dash is found after the first character, the
		/// same whole text is used for both ends, so the length is 1.
		/// </summary>
		private long RangeLength(string range) {
			CloudStorage.TextBuffer text = new CloudStorage.TextBuffer();
			text.E(range);
			int dash = text.mT("-");
			if( dash > 0 ) {
				text.z(dash + 1);
			}
			long end = text.k();
			long start = RangeStart(range);
			return end - start + 1L;
		}

		/// <summary>
		/// Takes the part before the dash as the start of the range, or the whole text when the
		/// dash is missing or comes first.
		/// </summary>
		private long RangeStart(string range) {
			CloudStorage.TextBuffer text = new CloudStorage.TextBuffer();
			text.E(range);
			int dash = text.mT("-");
			if( dash > 0 ) {
				text.U(0, dash);
			}
			return text.k();
		}

		/// <summary>
		/// Called before each signing so that changed access or secret keys take effect on the next
		/// request.
		/// </summary>
		private void ResetSigner() {
			this.signer.F();
			this.signer.S(this.GetAccessKey(), GetSecretKey(), "glacier");
		}

		/// <summary>
		/// A job marker left by the last ListJobsAsync means more results are waiting; the same
		/// rule holds for the upload, part and vault markers below.
		/// </summary>
		public bool IsJobPaged() {
			return this.jobMarker.F() > 0;
		}

		public bool IsUploadPaged() {
			return this.uploadMarker.F() > 0;
		}

		public bool IsPartPaged() {
			return this.partMarker.F() > 0;
		}

		public bool IsVaultPaged() {
			return this.vaultMarker.F() > 0;
		}

		/// <summary>
		/// Reads the marker first and then each JobList element by its one-based index, for example
		/// /json/JobList/[1]/ for the first. Jobs are appended, because ClearResults has already
		/// decided whether to keep earlier pages.
		/// </summary>
		private void ParseJobList() {
			CloudStorage.TextBuffer path = new CloudStorage.TextBuffer();
			this.ReadValue("/json/Marker", jobMarker);
			int count = this.CountItems("/json/JobList");
			for( int index = 0;index < count;index++ ) {
				path.E("/json/JobList/");
				path.x("[");
				path.F(index + 1);
				path.x("]/");
				ParseJob(path.x(), false, true);
			}
		}

		/// <summary>
		/// Builds one GlacierJob from the fields under path. clear empties the list first (used for
		/// a single job description), and fire passes the job to the owner (used for list pages).
		/// </summary>
		private void ParseJob(string path, bool clear, bool fire) {
			if( clear ) this.jobs.Clear();
			CloudStorage.GlacierJob job = new CloudStorage.GlacierJob();
			CloudStorage.TextBuffer actionText = new CloudStorage.TextBuffer();
			CloudStorage.TextBuffer archiveIdText = new CloudStorage.TextBuffer();
			CloudStorage.TextBuffer archiveSizeText = new CloudStorage.TextBuffer();
			CloudStorage.TextBuffer archiveHashText = new CloudStorage.TextBuffer();
			CloudStorage.TextBuffer completedText = new CloudStorage.TextBuffer();
			CloudStorage.TextBuffer completionDateText = new CloudStorage.TextBuffer();
			CloudStorage.TextBuffer creationDateText = new CloudStorage.TextBuffer();
			CloudStorage.TextBuffer inventorySizeText = new CloudStorage.TextBuffer();
			CloudStorage.TextBuffer descriptionText = new CloudStorage.TextBuffer();
			CloudStorage.TextBuffer jobIdText = new CloudStorage.TextBuffer();
			CloudStorage.TextBuffer rangeText = new CloudStorage.TextBuffer();
			CloudStorage.TextBuffer treeHashText = new CloudStorage.TextBuffer();
			CloudStorage.TextBuffer topicText = new CloudStorage.TextBuffer();
			CloudStorage.TextBuffer statusCodeText = new CloudStorage.TextBuffer();
			CloudStorage.TextBuffer statusMessageText = new CloudStorage.TextBuffer();
			CloudStorage.TextBuffer vaultArnText = new CloudStorage.TextBuffer();
			ReadItem(path, "Action", actionText);
			ReadItem(path, "ArchiveId", archiveIdText);
			ReadItem(path, "ArchiveSizeInBytes", archiveSizeText);
			ReadItem(path, "ArchiveSHA256TreeHash", archiveHashText);
			ReadItem(path, "Completed", completedText);
			ReadItem(path, "CompletionDate", completionDateText);
			ReadItem(path, "CreationDate", creationDateText);
			ReadItem(path, "InventorySizeInBytes", inventorySizeText);
			ReadItem(path, "JobDescription", descriptionText);
			ReadItem(path, "JobId", jobIdText);
			ReadItem(path, "RetrievalByteRange", rangeText);
			ReadItem(path, "SHA256TreeHash", treeHashText);
			ReadItem(path, "SNSTopic", topicText);
			ReadItem(path, "StatusCode", statusCodeText);
			ReadItem(path, "StatusMessage", statusMessageText);
			ReadItem(path, "VaultARN", vaultArnText);
			job.M(ParseAction(actionText.x()));
			job.D(archiveIdText.x());
			job.x(archiveSizeText.k());
			job.S(archiveHashText.x());
			// Completed is true only when the text equals true by mm; a missing field gives false.
			job.I(completedText.mm("true"));
			job.O(completionDateText.x());
			job.r(creationDateText.x());
			job.k(inventorySizeText.k());
			job.q(descriptionText.x());
			job.J(jobIdText.x());
			job.B(treeHashText.x());
			job.U(topicText.x());
			job.F(ParseStatusCode(statusCodeText.x()));
			job.W(statusMessageText.x());
			job.A(vaultArnText.x());
			this.jobs.Add(job);
			if( fire ) FireJobList(job.cc(), job.J(), job.cD(), job.F(), job.cJ(), job.D(), job.y(), job.I(), job.p(), job.A(), job.M(), job.cs(), job.W(), job.z(), job.cF());
		}

		/// <summary>
		/// Reads each element of the array at path (one-based) into result, one after another,
		/// collects them, and joins them with commas inside brackets, so the text left in result is
		/// [a,b]. result doubles as the per-item buffer, so its earlier content is lost.
		/// </summary>
		private void ReadArray(string path, CloudStorage.TextBuffer result) {
			CloudStorage.JsonWriter items = new CloudStorage.JsonWriter();
			CloudStorage.TextBuffer itemPath = new CloudStorage.TextBuffer();
			int count = this.CountItems(path);
			CloudStorage.TextBuffer joined;
			for( int index = 1;index <= count;index++ ) {
				itemPath.E(path);
				itemPath.L('[');
				itemPath.F(index);
				itemPath.L(']');
				itemPath.L('/');
				ReadValue(itemPath.x(), result);
				items.ed(result.x());
			}
			joined = new CloudStorage.TextBuffer();
			this.W(items, ",", joined);
			result.E("[");
			result.x(joined.x());
			result.x("]");
		}

		/// <summary>
		/// Appends one GlacierMultipartUpload per UploadsList element and passes each to the owner.
		/// The size in bytes is divided down to megabytes: 4194304 becomes 4, and a value below
		/// 1048576 becomes 0.
		/// </summary>
		private void ParseUploadList() {
			CloudStorage.TextBuffer descriptionText = new CloudStorage.TextBuffer();
			CloudStorage.TextBuffer creationDateText = new CloudStorage.TextBuffer();
			CloudStorage.TextBuffer uploadIdText = new CloudStorage.TextBuffer();
			CloudStorage.TextBuffer partSizeText = new CloudStorage.TextBuffer();
			CloudStorage.TextBuffer vaultArnText = new CloudStorage.TextBuffer();
			CloudStorage.TextBuffer path = new CloudStorage.TextBuffer();
			this.ReadValue("/json/Marker", uploadMarker);
			int count = this.CountItems("/json/UploadsList");
			for( int index = 0;index < count;index++ ) {
				CloudStorage.GlacierMultipartUpload upload = new CloudStorage.GlacierMultipartUpload();
				path.E("/json/UploadsList/");
				path.x("[");
				path.F(index + 1);
				path.x("]/");
				this.ReadItem(path.x(), "ArchiveDescription", descriptionText);
				this.ReadItem(path.x(), "CreationDate", creationDateText);
				this.ReadItem(path.x(), "MultipartUploadId", uploadIdText);
				this.ReadItem(path.x(), "PartSizeInBytes", partSizeText);
				this.ReadItem(path.x(), "VaultARN", vaultArnText);
				upload.A(descriptionText.x());
				upload.J(creationDateText.x());
				upload.L(uploadIdText.x());
				upload.S(vaultArnText.x());
				upload.F((int)(partSizeText.k() / 1024L / 1024L));
				this.multipartUploads.Add(upload);
				FireMultipartUploadList(upload.J(), upload.L(), upload.S(), upload.F(), upload.O());
			}
		}

		/// <summary>
		/// Rebuilds the notifications object from SNSTopic and the Events array; the array is
		/// joined to text first so that ParseEvents can search it.
		/// </summary>
		private void ParseNotifications() {
			CloudStorage.TextBuffer events = new CloudStorage.TextBuffer();
			CloudStorage.TextBuffer topic = new CloudStorage.TextBuffer();
			ReadValue("/json/SNSTopic", topic);
			ReadArray("/json/Events", events);
			this.notifications.F(topic.x());
			this.notifications.k(this.ParseEvents(events.x()));
		}

		/// <summary>
		/// The description, creation date, upload id and ARN are read once at the top of the reply
		/// and copied into every part. The reply's part size also overwrites the partSize setting
		/// in megabytes, which changes later CreateMultipartUpload headers and AppendPart ranges.
		/// </summary>
		private void ParsePartList() {
			CloudStorage.TextBuffer descriptionText = new CloudStorage.TextBuffer();
			CloudStorage.TextBuffer creationDateText = new CloudStorage.TextBuffer();
			CloudStorage.TextBuffer uploadIdText = new CloudStorage.TextBuffer();
			CloudStorage.TextBuffer partSizeText = new CloudStorage.TextBuffer();
			CloudStorage.TextBuffer rangeText = new CloudStorage.TextBuffer();
			CloudStorage.TextBuffer treeHashText = new CloudStorage.TextBuffer();
			CloudStorage.TextBuffer vaultArnText = new CloudStorage.TextBuffer();
			CloudStorage.TextBuffer path = new CloudStorage.TextBuffer();
			this.ReadValue("/json/ArchiveDescription", descriptionText);
			this.ReadValue("/json/CreationDate", creationDateText);
			this.ReadValue("/json/MultipartUploadId", uploadIdText);
			this.ReadValue("/json/Marker", this.partMarker);
			this.ReadValue("/json/PartSizeInBytes", partSizeText);
			this.ReadValue("/json/VaultARN", vaultArnText);
			partSize = partSizeText.E() / 1024 / 1024;
			int count = this.CountItems("/json/Parts");
			for( int index = 0;index < count;index++ ) {
				CloudStorage.GlacierPart part = new CloudStorage.GlacierPart();
				path.E("/json/Parts/");
				path.x("[");
				path.F(index + 1);
				path.x("]/");
				this.ReadItem(path.x(), "RangeInBytes", rangeText);
				this.ReadItem(path.x(), "SHA256TreeHash", treeHashText);
				part.D(descriptionText.x());
				part.y(creationDateText.x());
				part.r(uploadIdText.x());
				// Each part's range text, such as 0-1048575, gives its length and start through
				// RangeLength and RangeStart.
				part.g(this.RangeLength(rangeText.x()));
				part.q(this.RangeStart(rangeText.x()));
				part.L(vaultArnText.x());
				part.A(treeHashText.x());
				this.parts.Add(part);
				FirePartList(part.O(), part.T(), part.F(), part.v(), part.J(), part.c(), part.H());
			}
		}

		/// <summary>
		/// Reads the marker and appends each VaultList element, with paths built one-based the same
		/// way as in ParseJobList.
		/// </summary>
		private void ParseVaultList() {
			CloudStorage.TextBuffer path = new CloudStorage.TextBuffer();
			ReadValue("/json/Marker", vaultMarker);
			int count = CountItems("/json/VaultList");
			for( int index = 0;index < count;index++ ) {
				path.E("/json/VaultList/");
				path.x("[");
				path.F(index + 1);
				path.x("]/");
				ParseVault(path.x(), false, true);
			}
		}

		/// <summary>
		/// Builds one GlacierVault from the fields under path. clear is used by GetVaultDataAsync
		/// for a single vault, and fire is used for list pages.
		/// </summary>
		private void ParseVault(string path, bool clear, bool fire) {
			if( clear ) vaults.Clear();
			CloudStorage.GlacierVault vault = new CloudStorage.GlacierVault();
			CloudStorage.TextBuffer creationDateText = new CloudStorage.TextBuffer();
			CloudStorage.TextBuffer inventoryDateText = new CloudStorage.TextBuffer();
			CloudStorage.TextBuffer archiveCountText = new CloudStorage.TextBuffer();
			CloudStorage.TextBuffer sizeText = new CloudStorage.TextBuffer();
			CloudStorage.TextBuffer vaultArnText = new CloudStorage.TextBuffer();
			CloudStorage.TextBuffer vaultNameText = new CloudStorage.TextBuffer();
			ReadItem(path, "CreationDate", creationDateText);
			ReadItem(path, "LastInventoryDate", inventoryDateText);
			ReadItem(path, "NumberOfArchives", archiveCountText);
			ReadItem(path, "SizeInBytes", sizeText);
			ReadItem(path, "VaultARN", vaultArnText);
			ReadItem(path, "VaultName", vaultNameText);
			vault.v(creationDateText.x());
			vault.S(inventoryDateText.x());
			vault.D(archiveCountText.E());
			vault.x(sizeText.k());
			vault.k(vaultArnText.x());
			vault.B(vaultNameText.x());
			this.vaults.Add(vault);
			if( fire ) FireVaultList(vault.D(), vault.y(), vault.J(), vault.F(), vault.I(), vault.p());
		}

		/// <summary>
		/// Rebuilds the request header list from scratch for the current operation and then adds
		/// the user's extra headers. BuildBodyAsync adds the hash headers after this, and signing
		/// reads the finished list, so this must run before both.
		/// </summary>
		private void BuildHeaders() {
			CloudStorage.TextBuffer value = new CloudStorage.TextBuffer();
			this.iff.Clear();
			this.oo("x-amz-glacier-version", "2012-06-01");
			if( this.operation == 8 ) {
				this.oo("x-amz-archive-description", this.archiveDescription.x());
			}
			else if( this.operation == 12 ) {
				if( this.outputByteRange.F() > 0 ) {
					value.E("bytes=");
					value.x(this.outputByteRange.x());
					this.oo("Range", value.x());
				}
			}
			else if( this.operation == 14 ) {
				// Part size is sent in bytes: the default 1 megabyte becomes 1048576.
				value.F(this.partSize * 1024 * 1024);
				this.oo("x-amz-archive-description", this.archiveDescription.x());
				this.oo("x-amz-part-size", value.x());
			}
			else if( this.operation == 19 ) {
				this.oo("Content-Type", "application/octet-stream");
			}
			else if( this.operation == 15 ) {
				// Completion sends the total size and the hash built from all part hashes, so
				// partHashes and archiveSize must already be in place, either from AppendPart
				// calls or from CollectPartHashes.
				CloudStorage.TextBuffer hash = new CloudStorage.TextBuffer();
				value.J(archiveSize);
				ComputeArchiveTreeHash(hash);
				this.oo("x-amz-sha256-tree-hash", hash.x());
				this.oo("x-amz-archive-size", value.x());
			}
			CloudStorage.HeaderReader reader = new CloudStorage.HeaderReader();
			CloudStorage.HeaderEntry2 header = null;
			// otherHeaders is split on CRLF. A line with a colon starts a new header, with the
			// name before the colon and the value after it. A line without a colon is added to the
			// previous header's value after a space, and such lines before any header are dropped.
			reader.hN(otherHeaders.x(), "\r\n");
			reader.D(true);
			while( reader.g() ) {
				value.E(reader.v());
				int colon = value.mF(':');
				if( ! ( colon < 0 ) ) {
					header = new CloudStorage.HeaderEntry2();
					header.c(value.x(), colon);
					value.mp(colon + 1);
					value.c();
					header.B(value.x());
					this.iff.Add(header);
				}
				else if( header != null ) {
					value.c();
					header.k(" ");
					header.k(value.x());
				}
			}
		}

		/// <summary>
		/// Maps each operation to its HTTP verb: creating a vault, setting notifications and
		/// appending a part use PUT; deletes and aborting an upload use DELETE; uploading, starting
		/// a job, starting and completing a multipart upload use POST; everything else, including
		/// unknown codes, uses GET.
		/// </summary>
		private void GetHttpMethod(CloudStorage.TextBuffer method) {
			switch( this.operation ) {
				case 3:
					{
						method.E("GET");
						break;
					}
				case 18:
					{
						method.E("GET");
						break;
					}
				case 13:
					{
						method.E("GET");
						break;
					}
				case 4:
					{
						method.E("GET");
						break;
					}
				case 1:
					{
						method.E("PUT");
						break;
					}
				case 6:
					{
						method.E("GET");
						break;
					}
				case 2:
					{
						method.E("DELETE");
						break;
					}
				case 5:
					{
						method.E("PUT");
						break;
					}
				case 7:
					{
						method.E("DELETE");
						break;
					}
				case 11:
					{
						method.E("GET");
						break;
					}
				case 8:
					{
						method.E("POST");
						break;
					}
				case 12:
					{
						method.E("GET");
						break;
					}
				case 9:
					{
						method.E("DELETE");
						break;
					}
				case 10:
					{
						method.E("POST");
						break;
					}
				case 17:
					{
						method.E("GET");
						break;
					}
				case 14:
					{
						method.E("POST");
						break;
					}
				case 15:
					{
						method.E("POST");
						break;
					}
				case 16:
					{
						method.E("DELETE");
						break;
					}
				case 19:
					{
						method.E("PUT");
						break;
					}
				default:
					{
						method.E("GET");
						break;
					}
			}
		}

		/// <summary>
		/// Writes the finished header list as Name: value lines, each ending in CRLF, and hands the
		/// whole text to Jb. It runs after signing, so the headers go out in the form that was
		/// signed.
		/// </summary>
		private void ApplyHeaders() {
			CloudStorage.TextBuffer text = new CloudStorage.TextBuffer();
			CloudStorage.NameValuePair header = null;
			for( int index = 0;index < this.iff.Count;index++ ) {
				header = (CloudStorage.NameValuePair)this.iff[index];
				text.x(header.F());
				text.x(": ");
				text.x(header.E());
				text.x("\r\n");
			}
			base.Jb(text.x());
		}

		/// <summary>
		/// Produces the body for the operations that send one: notification settings as JSON, job
		/// requests as JSON, and the payload for archive uploads and parts. Every other operation
		/// sends an empty body. The body is passed to Jc, and its hash always goes into payloadHash
		/// for signing.
		/// </summary>
		private async System.Threading.Tasks.Task BuildBodyAsync() {
			CloudStorage.TextBuffer body = new CloudStorage.TextBuffer();
			CloudStorage.TextBuffer hash = new CloudStorage.TextBuffer();
			CloudStorage.TextBuffer work = new CloudStorage.TextBuffer();
			switch( this.operation ) {
				case 5:
					{
						body.x("{\r\n");
						body.x("\"SNSTopic\":\"");
						body.x(this.notifications.y());
						body.x("\",\r\n\"Events\":");
						body.x(this.EventsText(this.notifications.r()));
						body.x("\r\n}");
						break;
					}
				case 8:
					{
						// The tree hash covers the entire payload in 1048576-byte chunks and is
						// added as a header after BuildHeaders has run.
						await this.LoadPayloadAsync(body);
						this.ComputeTreeHash(body, hash, true);
						this.oo("x-amz-sha256-tree-hash", hash.x());
						break;
					}
				case 10:
					{
						// Inventory jobs leave out ArchiveId and the byte range; the range line is
						// written only when one is set.
						if( this.jobType == 0 ) {
							body.x("{\r\n");
							body.x("\"Type\":\"archive-retrieval\",\r\n");
							body.x("\"ArchiveId\":\"");
							body.x(this.archiveId.x());
							body.x("\",\r\n\"Description\":\"");
							body.x(this.jobDescription.x());
							body.x("\",\r\n");
							if( this.retrievalByteRange.F() > 0 ) {
								body.x("\"RetrievalByteRange\":\"");
								body.x(this.retrievalByteRange.x());
								body.x("\",\r\n");
							}
							body.x("\"SNSTopic\":\"");
							body.x(this.snsTopic.x());
							body.x("\"\r\n}");
						}
						else if( this.jobType == 1 ) {
							body.x("{\r\n");
							body.x("\"Type\":\"inventory-retrieval\",\r\n");
							body.x("\"Description\":\"");
							body.x(this.jobDescription.x());
							body.x("\",\r\n\"Format\":\"");
							body.x(this.InventoryFormatText());
							body.x("\",\r\n\"SNSTopic\":\"");
							body.x(this.snsTopic.x());
							body.x("\"\r\n}");
						}
						break;
					}
				case 19:
					{
						await this.LoadPayloadAsync(body);
						long partBytes = this.partSize * 1024 * 1024;
						long start = this.partNumber * partBytes;
						long end = body.F() + start - 1L;
						this.archiveSize = this.archiveSize + body.F();
						// The raw tree hash is kept in partHashes for CompleteMultipartUpload, and
						// its hex form is sent with this part.
						this.ComputeTreeHash(body, work, false);
						this.partHashes.k(work.x(), work.F());
						HeaderUtil.M(work, hash);
						this.oo("x-amz-sha256-tree-hash", hash.x());
						work.E("bytes ");
						work.J(start);
						work.x("-");
						work.J(end);
						work.x("/*");
						this.oo("Content-Range", work.x());
						break;
					}
				default:
					{
						break;
					}
			}
			this.Jc(CloudStorage.ByteSegmentFactory.Fv(body.x()));
			HeaderUtil.W(body, this.payloadHash);
			// Only payload-carrying operations send the x-amz-content-sha256 header; payloadHash
			// is still computed for all operations because SignRequest uses it.
			if( this.operation == 8 || this.operation == 19 ) {
				this.oo("x-amz-content-sha256", this.payloadHash.x());
			}
		}

		/// <summary>
		/// Builds the full request URL and the query parameter list in ifg, which signing also
		/// reads. Any query already in the stored URL is moved into ifg, the path for the operation
		/// is appended, the placeholders are filled with the encoded vault, archive, job and upload
		/// ids, and ifg is written back as ?name=value&amp;name=value.
		/// </summary>
		private void BuildUrl(CloudStorage.TextBuffer target) {
			this.ifg.Clear();
			target.E(GetUrl());
			int query = target.mF('?');
			if( query > -1 ) {
				CloudStorage.JsonWriter pairs = new CloudStorage.JsonWriter();
				this.q(target.mQ(query + 1), "&", pairs);
				target.U(0, query);
				CloudStorage.TextBuffer name = new CloudStorage.TextBuffer();
				CloudStorage.TextBuffer value = new CloudStorage.TextBuffer();
				for( int index = 0;index < pairs.x();index++ ) {
					name.E(pairs.eh(index));
					int equals = name.mF('=');
					// A pair with nothing after its equals sign gets an empty value.
					if( equals > 0 && equals < name.F() - 1 ) {
						value.E(name.mQ(equals + 1));
					}
					else {
						value.T();
					}
					name.U(0, equals);
					oQ(name.x(), value.x());
				}
			}
			switch( this.operation ) {
				case 1:
				case 2:
				case 3:
					{
						target.x("/-/vaults/[VAULTNAME]");
						break;
					}
				case 4:
					{
						target.x("/-/vaults");
						this.oD("marker", this.vaultMarker.x());
						// The limit goes out only for values from 1 to 999; with maxVaultResults
						// 50 a limit=50 parameter is added, and with the default 1000 none is.
						if( maxVaultResults > 0 && maxVaultResults < 1000 ) {
							ol("limit", maxVaultResults);
						}
						break;
					}
				case 5:
				case 6:
				case 7:
					{
						target.x("/-/vaults/[VAULTNAME]/notification-configuration");
						break;
					}
				case 8:
					{
						target.x("/-/vaults/[VAULTNAME]/archives");
						break;
					}
				case 9:
					{
						target.x("/-/vaults/[VAULTNAME]/archives/[ARCHIVEID]");
						break;
					}
				case 10:
					{
						target.x("/-/vaults/[VAULTNAME]/jobs");
						break;
					}
				case 13:
					{
						target.x("/-/vaults/[VAULTNAME]/jobs");
						this.oD("completed", this.CompletionFilterText());
						this.oD("marker", this.jobMarker.x());
						this.oD("statuscode", this.StatusFilterText());
						if( maxJobResults > 0 && maxJobResults < 1000 ) {
							ol("limit", maxJobResults);
						}
						break;
					}
				case 11:
					{
						target.x("/-/vaults/[VAULTNAME]/jobs/[JOBID]");
						break;
					}
				case 12:
					{
						target.x("/-/vaults/[VAULTNAME]/jobs/[JOBID]/output");
						break;
					}
				case 14:
					{
						target.x("/-/vaults/[VAULTNAME]/multipart-uploads");
						break;
					}
				case 18:
					{
						target.x("/-/vaults/[VAULTNAME]/multipart-uploads");
						this.oD("marker", this.uploadMarker.x());
						if( maxUploadResults > 0 && maxUploadResults < 1000 ) {
							ol("limit", maxUploadResults);
						}
						break;
					}
				case 15:
				case 16:
				case 19:
					{
						target.x("/-/vaults/[VAULTNAME]/multipart-uploads/[MULUPLOADID]");
						break;
					}
				case 17:
					{
						target.x("/-/vaults/[VAULTNAME]/multipart-uploads/[MULUPLOADID]");
						this.oD("marker", this.partMarker.x());
						if( maxPartResults > 0 && maxPartResults < 1000 ) {
							ol("limit", maxPartResults);
						}
						break;
					}
			}
			// Every placeholder is replaced whether or not the operation's path contains it, so
			// stale ids from an earlier call are harmless.
			target.p("[VAULTNAME]", UrlEncode(this.vaultName.x()));
			target.p("[ARCHIVEID]", UrlEncode(this.archiveId.x()));
			target.p("[JOBID]", UrlEncode(this.jobId.x()));
			target.p("[MULUPLOADID]", UrlEncode(this.uploadId.x()));
			for( int index = 0;index < this.ifg.Count;index++ ) {
				CloudStorage.NameValuePair parameter = (CloudStorage.NameValuePair)this.ifg[index];
				target.L(index > 0 ? '&' : '?');
				target.mU(parameter.F());
				target.L('=');
				target.mU(parameter.E());
			}
		}

		/// <summary>
		/// Collects the bytes to send into payload from the first source that applies: when wQ()
		/// holds, a temporary file that M fills from transferredData and ife; otherwise the ife
		/// stream; otherwise the file named by r() when K.E() is positive; otherwise
		/// transferredData. FN then receives the payload length.
		/// </summary>
		private async System.Threading.Tasks.Task LoadPayloadAsync(CloudStorage.TextBuffer payload) {
			CloudStorage.TextBuffer tempFile = new CloudStorage.TextBuffer();
			if( this.wQ() ) {
				this.FB(tempFile);
				await this.M(tempFile.x(), true, this.transferredData, this.ife);
				await this.ReadBodyAsync(payload, tempFile.x());
				this.FI(tempFile.x());
			}
			else if( this.ife != null ) {
				await this.ReadBodyAsync(payload, "");
			}
			else if( this.K.E() > 0 ) {
				CloudStorage.LocalFile file = new CloudStorage.LocalFile(this.r());
				// The file is checked with r() before reading, and a failure gives error 611 with
				// the file name, not the generic 2801 from ReadBodyAsync.
				if( ! file.r() ) {
					throw new CloudStorage.ApiException(611, "Cannot open file \"" + this.r() + "\" for reading.");
				}
				await this.ReadBodyAsync(payload, "");
			}
			else {
				payload.k(this.transferredData.v());
			}
			this.FN(payload.F());
		}

		/// <summary>
		/// Clears only the results the coming operation will refill. The list calls (vaults, jobs,
		/// parts, uploads) keep their earlier entries when base.b holds and a marker is set, so
		/// fetching the next page adds to the list instead of replacing it. requestId is always
		/// cleared.
		/// </summary>
		private void ClearResults() {
			switch( this.operation ) {
				case 1:
					{
						this.location.T();
						break;
					}
				case 4:
					{
						if( ! base.b || this.vaultMarker.F() == 0 ) {
							this.vaults.Clear();
						}
						break;
					}
				case 3:
					{
						this.vaults.Clear();
						break;
					}
				case 6:
				case 7:
					{
						this.notifications.D();
						break;
					}
				case 8:
					{
						this.location.T();
						this.archiveId.T();
						break;
					}
				case 10:
					{
						this.location.T();
						this.jobId.T();
						break;
					}
				case 11:
					{
						this.jobs.Clear();
						break;
					}
				case 13:
					{
						if( ! base.b || this.jobMarker.F() == 0 ) {
							this.jobs.Clear();
						}
						break;
					}
				case 14:
					{
						this.location.T();
						this.uploadId.T();
						this.parts.Clear();
						break;
					}
				case 17:
					{
						if( ! base.b || this.partMarker.F() == 0 ) {
							this.parts.Clear();
						}
						break;
					}
				case 18:
					{
						if( ! base.b || this.uploadMarker.F() == 0 ) {
							this.multipartUploads.Clear();
						}
						break;
					}
				// Completing an upload clears the archive id and location, so a failed completion
				// cannot leave a value from an earlier upload to be read.
				case 15:
					{
						this.location.T();
						this.archiveId.T();
						break;
					}
			}
			this.requestId.T();
		}

		private void ReadResponseText(CloudStorage.TextBuffer target) {
			target.k(this.xF());
		}

		private void ExtractRegion(string host, CloudStorage.TextBuffer target) {
			try {
				target.E(host);
				target.J();
				target.U(target.mT("glacier.") + 8, target.mT(".amazonaws.com"));
			}
			catch(System.Exception) {
				target.E(this.region.F() > 0 ? this.region.x() : "us-east-1");
			}
		}

		/// <summary>
		/// Must run after BuildUrl, BuildHeaders and BuildBodyAsync, because it signs ifg, iff and
		/// payloadHash as they stand; the resulting Authorization value goes to jQ.
		/// </summary>
		private void SignRequest(string method, string target) {
			CloudStorage.TextBuffer signingRegion = new CloudStorage.TextBuffer();
			CloudStorage.TextBuffer authorization = new CloudStorage.TextBuffer();
			ExtractRegion(target, signingRegion);
			ResetSigner();
			this.signer.B(false, method, signingRegion.x(), target, this.ifg, this.iff, this.payloadHash.x(), authorization);
			jQ(authorization.x());
		}

		/// <summary>
		/// Runs one request from start to end: clear old results, build URL, headers and body,
		/// choose the verb, sign, apply headers, send, and then store the reply values for the
		/// operation. wx() runs in finally, so it runs even when sending fails; the reply handling
		/// after it is skipped on failure, because the exception passes through.
		/// </summary>
		private async System.Threading.Tasks.Task SendRequestAsync() {
			CloudStorage.TextBuffer contentType = new CloudStorage.TextBuffer();
			CloudStorage.TextBuffer target = new CloudStorage.TextBuffer();
			CloudStorage.TextBuffer method = new CloudStorage.TextBuffer();
			this.ClearResults();
			this.BuildUrl(target);
			this.BuildHeaders();
			await this.BuildBodyAsync();
			try {
				this.GetHttpMethod(method);
				this.SignRequest(method.x(), target.x());
				this.ApplyHeaders();
				await this.ExecuteAsync(method, target.x());
			}
			finally {
				this.wx();
			}
			// The request id is taken for every operation, so it is available through the
			// RequestId setting after a successful call.
			this.requestId.E(FZ("x-amzn-RequestId"));
			switch( this.operation ) {
				case 1:
					{
						this.location.E(FZ("Location"));
						break;
					}
				case 3:
					{
						this.ParseVault("/json/", true, false);
						break;
					}
				case 4:
					{
						this.ParseVaultList();
						break;
					}
				case 6:
					{
						this.ParseNotifications();
						break;
					}
				case 8:
					{
						this.location.E(FZ("Location"));
						this.archiveId.E(FZ("x-amz-archive-id"));
						break;
					}
				case 10:
					{
						this.location.E(FZ("Location"));
						this.jobId.E(FZ("x-amz-job-id"));
						break;
					}
				case 11:
					{
						this.ParseJob("/json/", true, false);
						break;
					}
				case 12:
					{
						contentType.E(FZ("Content-Type"));
						// A binary reply is handed to FS with transferredData and its tree hash is
						// kept, but only when wQ() does not hold. Any other reply is stored as
						// text in outputText, and transferredData is reset.
						if( contentType.ma("application/octet-stream") ) {
							if( ! this.wQ() ) {
								this.FS(this.transferredData);
								this.outputText.T();
								this.treeHash.E(FZ("x-amz-sha256-tree-hash"));
							}
						}
						else {
							this.ReadResponseText(this.outputText);
							this.transferredData.g();
						}
						break;
					}
				case 13:
					{
						this.ParseJobList();
						break;
					}
				case 14:
					{
						this.location.E(FZ("Location"));
						this.uploadId.E(FZ("x-amz-multipart-upload-id"));
						break;
					}
				case 15:
					{
						this.location.E(FZ("Location"));
						this.archiveId.E(FZ("x-amz-archive-id"));
						break;
					}
				case 17:
					{
						this.ParsePartList();
						break;
					}
				case 18:
					{
						this.ParseUploadList();
						break;
					}
				case 19:
					{
						this.treeHash.E(FZ("x-amz-sha256-tree-hash"));
						break;
					}
			}
		}

		/// <summary>
		/// Resets both parsers and sends through the base member for the verb; an unrecognised verb
		/// sends nothing. On success the reply is parsed as JSON or XML according to its
		/// Content-Type; with neither, nothing is parsed.
		/// </summary>
		private async System.Threading.Tasks.Task ExecuteAsync(CloudStorage.TextBuffer method, string target) {
			this.isJson = false;
			this.jsonParser.O();
			this.jsonParser.S(true);
			await this.xmlParser.ep();
			this.xmlParser.mp(true);
			int failed = 0;
			object error = null;
			try {
				if( method.mw("GET") ) {
					await this.D(target);
				}
				else if( method.mw("POST") ) {
					await this.SendVerbAsync("POST", target);
				}
				else if( method.mw("PUT") ) {
					await this.p(target);
				}
				else if( method.mw("DELETE") ) {
					await this.F(target);
				}
				else if( method.mw("HEAD") ) {
					await this.y(target);
				}
			}
			catch(CloudStorage.ApiException exception) {
				error = exception;
				failed = 1;
			}
			switch( failed ) {
				case 0:
					{
						break;
					}
				default:
					{
						CloudStorage.ApiException caught = (CloudStorage.ApiException)error;
						CloudStorage.TextBuffer responseText = new CloudStorage.TextBuffer();
						CloudStorage.TextBuffer message = new CloudStorage.TextBuffer();
						responseText.k(this.xF());
						// When the failed reply has a body, its code and message are joined as
						// code:message, for example ResourceNotFoundException:Vault not found,
						// from /json/code and /json/message or from the XML /Code and /Message
						// elements.
						if( responseText.F() > 0 ) {
							this.isJson = this.IsJsonResponse();
							if( this.isJson ) {
								await this.jsonParser.vS(responseText.x());
								CloudStorage.TextBuffer part = new CloudStorage.TextBuffer();
								this.ReadValue("/json/code", part);
								if( part.F() > 0 ) {
									message.E(part.x());
									message.L(':');
								}
								part.T();
								this.ReadValue("/json/message", part);
								message.x(part.x());
								part = null;
							}
							else if( this.IsXmlResponse() ) {
								await this.xmlParser.mR(responseText.x());
								if( this.xmlParser.xx("/Code") ) {
									this.xmlParser.xR("/Code");
									message.E(this.xmlParser.DC());
									message.L(':');
								}
								if( this.xmlParser.xx("/Message") ) {
									this.xmlParser.xR("/Message");
									message.x(this.xmlParser.DC());
								}
							}
						}
						// With no message found, the original exception is rethrown; otherwise the
						// built message becomes error 600.
						if( message.F() == 0 ) {
							throw caught;
						}
						throw new CloudStorage.ApiException(600, message.x());
					}
			}
			error = null;
			// isJson is set before parsing so that the later ReadValue and CountItems calls read
			// from the parser that received this reply.
			this.isJson = this.IsJsonResponse();
			if( this.isJson ) {
				await this.jsonParser.vS(CloudStorage.ByteSegmentFactory.FE(this.xF()));
			}
			else if( this.IsXmlResponse() ) {
				await this.xmlParser.mR(CloudStorage.ByteSegmentFactory.FE(this.xF()));
			}
		}

		/// <summary>
		/// Matches any Content-Type in which ma finds /json, such as application/json or
		/// application/x-amz-json-1.1.
		/// </summary>
		private bool IsJsonResponse() {
			CloudStorage.TextBuffer contentType = new CloudStorage.TextBuffer();
			contentType.E(FZ("Content-Type"));
			return contentType.ma("/json");
		}

		private bool IsXmlResponse() {
			CloudStorage.TextBuffer contentType = new CloudStorage.TextBuffer();
			contentType.E(FZ("Content-Type"));
			return contentType.ma("/xml");
		}

		private void ReadItem(string path, string name, CloudStorage.TextBuffer result) {
			CloudStorage.TextBuffer fullPath = new CloudStorage.TextBuffer();
			fullPath.x(path);
			fullPath.x(name);
			ReadValue(fullPath.x(), result);
		}

		/// <summary>
		/// Always starts result empty, so a missing path gives an empty value. In JSON mode a
		/// literal null also becomes empty before md('"') is applied.
		/// </summary>
		private void ReadValue(string path, CloudStorage.TextBuffer result) {
			result.T();
			if( this.isJson ) {
				if( this.jsonParser.vv(path) ) {
					this.jsonParser.vn(path);
					result.E(this.jsonParser.FU());
					if( result.mw("null") ) {
						result.T();
					}
					result.md('"');
				}
			}
			else if( this.xmlParser.xx(path) ) {
				this.xmlParser.xR(path);
				result.E(this.xmlParser.DC());
			}
		}

		/// <summary>
		/// Returns the element count at path from whichever parser isJson selects.
		/// </summary>
		private int CountItems(string path) {
			if( this.isJson ) {
				this.jsonParser.vn(path);
				return this.jsonParser.FT();
			}
			else {
				this.xmlParser.xR(path);
				return this.xmlParser.DD();
			}
		}

		/// <summary>
		/// The base hooks s, jl and jN are overridden with empty bodies, so anything the base
		/// passes through them is ignored here.
		/// </summary>
		protected internal override async System.Threading.Tasks.Task s(string name, int code, byte[] data, int length, bool final) {
		}

		protected internal override async System.Threading.Tasks.Task jl(CloudStorage.TextBuffer data) {
		}

		protected internal override async System.Threading.Tasks.Task jN(CloudStorage.TextBuffer data) {
		}

		/// <summary>
		/// Forwards one parsed job to the owner; nothing happens when owner is null. The other Fire
		/// methods below work the same way.
		/// </summary>
		public void FireJobList(int action, string jobIdValue, long archiveSizeValue, string archiveIdValue, bool completed, string completionDate, string creationDate, string description, string archiveTreeHash, string vaultArn, string range, int statusCode, string topic, string statusMessage, long inventorySize) {
			if( owner != null ) {
				owner.FireJobList(action, jobIdValue, archiveSizeValue, archiveIdValue, completed, completionDate, creationDate, description, archiveTreeHash, vaultArn, range, statusCode, topic, statusMessage, inventorySize);
			}
		}

		public void FirePartList(string uploadIdValue, string description, string creationDate, long partStart, long partLength, string partTreeHash, string vaultArn) {
			if( owner != null ) {
				owner.FirePartList(uploadIdValue, description, creationDate, partStart, partLength, partTreeHash, vaultArn);
			}
		}

		public void FireVaultList(string vaultNameValue, string creationDate, string lastInventoryDate, string vaultArn, int archiveCount, long sizeInBytes) {
			if( owner != null ) {
				owner.FireVaultList(vaultNameValue, creationDate, lastInventoryDate, vaultArn, archiveCount, sizeInBytes);
			}
		}

		public void FireMultipartUploadList(string creationDate, string uploadIdValue, string vaultArn, string description, int partSizeInMegabytes) {
			if( owner != null ) {
				owner.FireMultipartUploadList(creationDate, uploadIdValue, vaultArn, description, partSizeInMegabytes);
			}
		}

	}

}
