using System;
using System.Data;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.ComponentModel;
using CloudStorage;
namespace CloudStorage{
	internal partial class BlobClient : StorageClientBase, IComponentHost, IEventSource, IStorageClient{
		/// <summary>
		/// The copy source is set only for the duration of the PutBlock call and reset afterwards,
		/// also when it fails, so later uploads are not mistaken for URL copies.
		/// </summary>
		public async System.Threading.Tasks.Task<System.String> PutBlockFromUrl(System.String blockBlobName,System.String blockId,System.String copySourceUrl){

			BB();
			ValidateName(blockBlobName,"BlockBlob must be specified when calling this method.",true);
			RequireValue(blockId,"BlockId must be specified when calling this method.");
			RequireValue(copySourceUrl,"The CopySourceURL property must be set before calling this method.");

			copySource.SetText(copySourceUrl);
			try{
				await ComputeSignatureAsync(blockBlobName,blockId,workBuffer,null,true);
			}finally{
				copySource.SetText("");
			}

			return workBuffer.GetText();
		}
		public async System.Threading.Tasks.Task PutBlockList(System.String blobName,System.String versionId){

			BB();
			ValidateName(blobName,"BlockBlob must be specified when calling this method.",true);

			try{
				// Mark the operation as in progress.
				if(!inProgress){
					inProgress=true;
					BeginOperation();
				}
				TextBuffer headers=new TextBuffer();
				ReportState blockListOptions=new ReportState();
				NameValueList blockListHeaders=new NameValueList();

				// Retrieve the blob's current properties and metadata.
				of("If-Match",ifMatch.GetText());
				// The caller's extra headers are parked and cleared so the property lookup goes
				// out without them, then restored on line 51 for the commit request itself.
				headers.Assign(otherHeaders);
				otherHeaders.Clear();
				// A failed lookup is swallowed, so committing to a blob that does not exist yet
				// proceeds with empty properties and metadata.
				try{
					await GetBlobInfo(blobName,"",blockListOptions);
					GetMetadata(blockListHeaders);
				}catch(System.Exception){
				}
				otherHeaders.Assign(headers);

				// Verify that the blob is a block blob.
				if(W(blockListOptions.GetCode())>0&&blockListOptions.GetLevel()!=0) throw new ApiException(604,"The specified blob is not a block blob.");

				// Verify and build the URL.
				ApplyVersion(versionId);
				TextBuffer requestHeaders=new TextBuffer();
				BuildUrl(container.GetText(),blobName,requestHeaders);

				// Build the headers.
				AddQueryParameter("comp","blocklist");
				// The ETag read from the lookup takes precedence over the caller's If-Match, so
				// the commit fails if the blob changed between the lookup and the commit.
				of("If-Match",W(blockListOptions.GetTag())>0?blockListOptions.GetTag():ifMatch.GetText());
				// Metadata set by the caller replaces the blob's existing metadata; otherwise the
				// metadata just read is sent back so the commit keeps it.
				AppendMetadataHeaders(metadataSet?metadata:blockListHeaders);
				if(blockListOptions.IsDeleted()) of("x-ms-lease-id",leaseId.GetText());
				// Existing content properties are copied forward only when the caller supplied no
				// x-ms-blob- header of their own, so caller-supplied values are never mixed with
				// stored ones.
				if(!otherHeaders.Contains("x-ms-blob-")){
					of("x-ms-blob-cache-control",blockListOptions.GetLabel());
					of("x-ms-blob-content-disposition",blockListOptions.GetSource());
					of("x-ms-blob-content-encoding",blockListOptions.GetTarget());
					of("x-ms-blob-content-language",blockListOptions.GetOwner());
					of("x-ms-blob-content-md5",blockListOptions.GetLocation());
					of("x-ms-blob-content-type",blockListOptions.GetReference());
				}

				// Build the data.
				StartXml();
				await Writer.StartElement("BlockList","");
				int blockIndex;
				RetryState block=null;
				TextBuffer blockHeaders=new TextBuffer();
				for(blockIndex=0;blockIndex<blockList.Count;blockIndex++){
					block=(RetryState)(blockList[blockIndex]);
					// The element name for each block comes from its limit value, so committed,
					// uncommitted and latest entries can sit in one list in the order given.
					WriteBlockListType(block.GetLimit(),false,blockHeaders);
					if(encodeBlockIds){
						block.CopyTo(workBuffer);
						await WriteElement(blockHeaders.GetText(),workBuffer.GetText());
					}else await WriteElement(blockHeaders.GetText(),block.GetValue());
				}
				await Writer.EndElement();

				// Send and receive the XML stream.
				await Writer.EndDocument();
				eTag.Clear();
				// Status code 5 is passed as the expected success value to SendRequest; the ETag
				// is cleared first so a failed send never leaves the previous blob's tag in place.
				await SendRequest(requestHeaders.GetText(),5,Writer.GetXml());
				eTag.SetText(FZ("ETag"));
			}
			finally{
				// Clear the operation-in-progress flag.
				inProgress=false;
				EndOperation();
			}
		}
		/// <summary>
		/// Produces the destination range and the source range for a page copy, both inclusive. For
		/// example, a Range of "0-1023" with rangeStart 512 yields "bytes=512-1535" and
		/// "bytes=0-1023".
		/// </summary>
		public async System.Threading.Tasks.Task GetSourceRange(System.Int64 rangeStart,TextBuffer startHeaders,TextBuffer endHeaders){

			System.Int64 startByte=0;
			System.Int64 byteCount=0;

			// Parse the range if present.
			if(rangeValue.Length()>0){
				// Get the index of the dash.
				int dashIndex=rangeValue.IndexOf('-');
				// A dash at index 0 or missing means there is no start value, so open-ended forms
				// such as "-500" are rejected.
				if(dashIndex<=0) throw new ApiException(202,"The Range property's value is not formatted correctly.");

				// Get the beginning position in bytes.
				TextBuffer rangeBuffer=new TextBuffer();
				rangeBuffer.Assign(rangeValue);
				rangeBuffer.Slice(0,dashIndex);
				startByte=rangeBuffer.ToLong();

				// If there is a second value, then get it.
				if(rangeValue.Length()>dashIndex+1){
					rangeBuffer.SetText(rangeValue.SubstringFrom(dashIndex+1));
					// The end byte is inclusive, hence the +1; an end before the start gives a
					// count of zero or less and is rejected.
					byteCount=rangeBuffer.ToLong()-startByte+1;
					if(byteCount<=0) throw new ApiException(202,"The StartByte property must be less than the size of the byte range specified by the Range property.");
				}
			}

			// If no byte count was given, then use the size of the copy source blob.
			if(byteCount==0){
				TextBuffer urlHeaders=new TextBuffer();
				HeaderUtil.GetPath(copySource.GetText(),urlHeaders);
				TextBuffer copyHeaders=new TextBuffer();
				TextBuffer lengthHeaders=new TextBuffer();
				ComponentSettings.SplitPath(urlHeaders.GetText(),copyHeaders,lengthHeaders,true);
				// The container is switched to the source's container only for the listing and
				// then restored, also when the listing fails.
				System.String savedContainer=container.GetText();
				container.SetText(copyHeaders.GetText());
				try{
					await ListBlobs(lengthHeaders.GetText());
				}finally{
					container.SetText(savedContainer);
				}
				if(blobList.Count==0){
					TextBuffer errorHeaders=new TextBuffer();
					errorHeaders.Format("Cannot get info from this url [%s]: ",new System.Object[]{copySource.GetText()});
					throw new ApiException(202,errorHeaders.GetText());
				}
				ReportState sourceItem=(ReportState)(blobList[0]);
				// The first listed blob is taken as the source, so the copy length is that entry's
				// size even when the name prefix matches several blobs.
				byteCount=sourceItem.GetTimestamp();
			}

			// Return the range and source-range values.
			startHeaders.Format("bytes=%lld-%lld",new System.Object[]{rangeStart,rangeStart+byteCount-1});
			endHeaders.Format("bytes=%lld-%lld",new System.Object[]{startByte,startByte+byteCount-1});
		}
		public async System.Threading.Tasks.Task WritePage(System.String blobName,System.Int64 writeOffset){

			BB();
			ValidateName(blobName,"PageBlob must be specified when calling this method.",true);
			// Page blobs are written in 512-byte pages, so an offset such as 1024 is accepted and
			// 1000 is refused.
			if(writeOffset<0 || writeOffset%512!=0) throw new ApiException(202,"WriteOffset must be greater than or equal to 0, and a multiple of 512.");

			// Determine the size of the source buffer for copy or upload.
			TextBuffer rangeHeaders=new TextBuffer();
			TextBuffer sourceRangeHeaders=new TextBuffer();

			// Upload.
			if(copySource.Length()==0){
				// If the user specified a content length, then just use the range of the entire
				// update blob.
				PrepareUpload();
				System.Int64 pageLength=GetContentLength(contentLength);
				// The range end is inclusive. A 512-byte upload at offset 1024 gives
				// "bytes=1024-1535".
				rangeHeaders.Format("bytes=%lld-%lld",new System.Object[]{writeOffset,writeOffset+pageLength-1});
			}
			// URL-copy.
			else{
				await GetSourceRange(writeOffset,rangeHeaders,sourceRangeHeaders);
			}

			// Build the headers.
			TextBuffer headers=new TextBuffer();
			BuildUrl(container.GetText(),blobName,headers);
			AddQueryParameter("comp","page");
			AddHeader("x-ms-page-write","update");
			AddHeader("x-ms-range",rangeHeaders.GetText());
			of("x-ms-lease-id",leaseId.GetText());
			of("If-Match",ifMatch.GetText());

			// URL-copy.
			if(copySource.Length()>0){
				AddHeader("x-ms-copy-source",copySource.GetText());
				AddHeader("x-ms-source-range",sourceRangeHeaders.GetText());
				await SendRequest(headers.GetText(),5,"");
			}
			// Upload.
			else{
				await CreateContainerAsync(headers.GetText(),false);
			}
		}
		public async System.Threading.Tasks.Task SendCustomRequest(System.String operation,System.String containerName,System.String ifMatchTag){

			// A blob name without a container cannot form a valid path.
			if(container.Length()==0&&W(containerName)>0) throw new ApiException(202,"The Container property must be set if Blob is non-empty.");

			// Validate the HTTP method.
			System.Int32 httpMethodCode=ParseHttpMethod(operation,1);
			// Only codes 1, 2, 3, 5 and 6 are accepted, matching the five verbs named in the
			// message.
			if(httpMethodCode!=1 && httpMethodCode!=3 && httpMethodCode!=2 && httpMethodCode!=5 && httpMethodCode!=6) throw new ApiException(202,"HttpMethod must be GET, HEAD, POST, PUT, or DELETE.");

			// Verify and build the URL.
			TextBuffer requestHeaders=new TextBuffer();
			BuildUrl(container.GetText(),containerName,requestHeaders);

			// Build the headers.
			if(W(containerName)>0){
				// A snapshot only applies to requests that address a blob, not a container.
				oD("snapshot",snapshot.GetText());
			}
			of("x-ms-lease-id",leaseId.GetText());
			of("If-Match",ifMatch.GetText());

			// Send and receive the XML stream.
			ResetTransfer(false,-1,false);
			eTag.Clear();
			await SendHttpRequest(requestHeaders.GetText(),httpMethodCode,ifMatchTag,false);
			await ReceiveResponse(contentLength,false);
			eTag.SetText(FZ("ETag"));

			if(HasResponseBody()){
				TextBuffer metadataHeaders=new TextBuffer();
				ReadResponseBody(metadataHeaders);
				await ProcessResponseBody(metadataHeaders);
			}
		}
		public async System.Threading.Tasks.Task SetContainerAcl(System.Int32 publicAccess){

			BB();
			// 0 sends no public-access header, which leaves the container private; 1 maps to
			// "blob" and 2 to "container".
			if(publicAccess<0||publicAccess>2) throw new ApiException(202,"PublicAccess must be 0, 1, or 2.");

			// Verify and build the URL.
			TextBuffer headers=new TextBuffer();
			BuildUrl(container.GetText(),"",headers);

			// Build the headers.
			AddQueryParameter("restype","container");
			AddQueryParameter("comp","acl");
			of("x-ms-lease-id",leaseId.GetText());
			if(publicAccess>0) AddHeader("x-ms-blob-public-access",publicAccess==1?"blob":"container");

			// Build the XML.
			StartXml();

			// The list of acceptable policies must be considered one element.
			await Writer.StartElement("SignedIdentifiers","");
			int index;
			FourPartText identifier=null;
			// Each policy is written with the Id from the first part, the Permission from the
			// second, the Start from the third and the Expiry from the fourth, regardless of the
			// order the parts are stored in.
			for(index=0;index<accessPolicies.Count;index++){
				identifier=(FourPartText)(accessPolicies[index]);
				await Writer.StartElement("SignedIdentifier","");
				await WriteElement("Id",identifier.GetFirstPart());
				await Writer.StartElement("AccessPolicy","");
				await WriteElement("Start",identifier.GetThirdPart());
				await WriteElement("Expiry",identifier.GetFourthPart());
				await WriteElement("Permission",identifier.GetSecondPart());
				await Writer.EndElement();
				await Writer.EndElement();
			}
			await Writer.EndElement();
			await Writer.EndDocument();
			await SendRequest(headers.GetText(),5,Writer.GetXml());
		}
		public async System.Threading.Tasks.Task UndeleteBlob(System.String blobName){

			BB();
			ValidateName(blobName,"Blob must be specified when calling this method.",true);

			// Verify and change the URL to an undelete request.
			TextBuffer headers=new TextBuffer();
			BuildUrl(container.GetText(),blobName,headers);
			AddQueryParameter("comp","undelete");

			// Send and receive the XML stream.
			await SendRequest(headers.GetText(),5,"");
		}
	}
}
