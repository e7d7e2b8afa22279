using System.Threading.Tasks;

namespace CloudStorage
{
	internal partial class DriveClient2 : DriveClientBase, IDriveListener, IEventSource, IStorageClient
	{
		private async Task CreateFileVersion()
		{
			RequireResourceSelected();
			TextBuffer uri = new TextBuffer();
			BuildItemUrl("", "", uri);
			// Without a version id, the request goes to the item URL itself.
			if (driveType.GetLength() > 0) {
				uri.Append("/versions/");
				uri.Append(driveType.GetText());
			}
			await SendRequest(uri.GetText(), 6, "");
		}

		private async Task Download()
		{
			RequireResourceSelected();
			ResourceInfo item = new ResourceInfo();
			await LoadItemInfo(GetRemoteId(), GetRemotePath(), rootItemId.GetText(), item);
			// Only resources of kind 0 have content to download.
			if (item.GetKind() != 0) throw new ApiException(607, "The currently selected resource is a folder and cannot be downloaded.");
			await DownloadItem(item.GetContentLocation());
		}

		private async Task FetchLatest()
		{
			SetUserId("latest");
			await FetchItem();
		}

		private async Task LoadDriveInfo()
		{
			TextBuffer url = new TextBuffer();
			RequestOptions drive = new RequestOptions();
			AppendDriveSegment(url);
			await SendRequest(url.GetText(), 1, "");
			await ParseDrive("/json", drive);
			ClearListeners();
			AddListener(drive);
			NotifyDriveList(drive.GetId(), drive.GetName(), drive.GetDriveType(), drive.GetQuotaState(), drive.GetOwnerId(), drive.GetOwnerName());
		}

		private async Task Refresh()
		{
			RequireResourceSelected();
			ResourceInfo item = new ResourceInfo();
			await LoadResource(GetRemoteId(), GetRemotePath(), rootItemId.GetText(), ParentIdValue, ExtraParameter, item);
			ClearDriveEntries();
			AddDriveEntry(item);
			FireResourceList(item.GetId(), item.GetName(), item.GetParentReference(), item.GetSize(), item.GetKind(), item.GetCreated(), item.GetModified(), item.GetContentLocation(), item.GetMimeType(), item.GetETag());
		}

		private async Task ListRoot()
		{
			await LoadListing(0, "");
		}

		private async Task ListDrives()
		{
			TextBuffer uri = new TextBuffer();
			if (driveRoot.GetLength() > 0) { // use specified drive id
				// driveRoot is sent as a complete URL, so no base is prefixed and no query is
				// built, which is why $top is added only on the other branch.
				useCustomBase = suppressQueryBuild = true;
				uri.Set(driveRoot.GetText());
			} else {
				switch (listDrivesScope) {
				case 1: // use (specified) drive of group
					if (groupId.GetLength() > 0) {
						uri.Set("/groups/");
						uri.AppendEncoded(groupId.GetText());
						uri.Append("/drives");
					} else {
						uri.Set("/drives");
					}
					break;
				case 2: // use (specified) drive of sites
					if (siteIdentifier.GetLength() > 0) {
						uri.Set("/sites/");
						uri.AppendEncoded(siteIdentifier.GetText());
						uri.Append("/drives");
					} else {
						uri.Set("/sites/root/drives");
					}
					break;
				default:
					if (userPrincipal.GetLength() > 0) { // use (specified) drive of user
						uri.Format("/users/%s/drives", new object[] { userPrincipal.GetText() });
					} else { //use drive of authorized user
						uri.Set("/me/drives");
					}
					break;
				} // end switch
				if (maxResults > 0)
					AddQueryParameter("$top", maxResults);
			} // end if
			await SendRequest(uri.GetText(), 1, "");
			// Earlier results are kept only when accumulateDrives is set and this call continues
			// from a stored link, so successive pages add up instead of replacing each other.
			if (!accumulateDrives || driveRoot.GetLength() == 0)
				ClearListeners();
			await ReadDriveList();
			// Storing the next link in driveRoot makes the next call fetch the following page;
			// clearing it makes the next call start a fresh listing.
			if (await HasJsonPath("/json/@odata.nextLink")) {
			    SetDriveRoot(GetNextLink());
			} else {
			    SetDriveRoot("");
			}
		}

		private async Task ListSelection()
		{
			await LoadListing(isConnected ? 3 : 1, "");
		}

		private async Task ListChildren(string parentId)
		{
			RequireResourceSelected();
			ValidateIdentifier(parentId, "ParentId must be specified when calling this method.", true);
			await LoadChildren(parentId, "", false);
		}

		private async Task CheckCopyStatus()
		{
			RequireNotEmpty(refreshToken.GetText(), "CopyStatusURL must be set before calling this method.");
			isResumable = useCustomBase = encodeQueryValues = true;
			await SendRequest(refreshToken.GetText(), 1, "");
			// The progress is read from percentageComplete, then from percentComplete, and falls
			// back to "0.0" when neither exists.
			bool notFound = !await ReadJsonString("/json/percentageComplete", sdkVersion);
			if (notFound)
				notFound = !await ReadJsonString("/json/percentComplete", sdkVersion);
			if (notFound)
				sdkVersion.Set("0.0");

			if (!await ReadJsonString("/json/status", redirectUri)) {
				redirectUri.Clear();
			}
			if (!await ReadJsonString("/json/resourceId", tenantId)) {
				tenantId.Clear();
			}
			// A returned resourceId marks the copy as completed even when the status text says
			// otherwise, and a completed status then forces the progress to "100.0".
			if (tenantId.GetLength() > 0)
				redirectUri.Set("completed");
			if (redirectUri.StartsWith("completed"))
				sdkVersion.Set("100.0");
		}

		private async Task Resume()
		{
			RequireNotEmpty(mimeType.GetText(), "ResumeURL must be set before calling this method.");
			isResumable = useCustomBase = encodeQueryValues = true;
			await SendRequest(mimeType.GetText(), 1, "");
			ParseUploadResponse();
		}

		private async Task ListPath(string path)
		{
			await LoadListing(2, path);
		}

		private async Task SendCustomRequest(string httpMethod, string requestPath, string requestBody)
		{
			int method = ParseHttpMethod(httpMethod, 1);
			if (method != 1 && method != 3 && method != 2 && method != 5 && method != 7 && method != 6)
				throw new ApiException(202, "HttpMethod must be GET, HEAD, POST, PUT, PATCH, or DELETE.");
			if (TextLength(requestPath) == 0)
				throw new ApiException(202, "RequestPath must not be empty.");
			TextBuffer uri = new TextBuffer();
			// A path that already starts with graphBaseUrl is sent unchanged as a full URL; any
			// other path is made relative with a leading slash.
			if (TextLength(requestPath) >= graphBaseUrl.GetLength() && ComparePrefix(graphBaseUrl.GetText(), requestPath, graphBaseUrl.GetLength()) == 0) {
				uri.Set(requestPath);
				useCustomBase = encodeQueryValues = true;
			} else {
				// Indexing is safe because an empty path was rejected above.
				if (requestPath[0] != '/')
					uri.AppendChar('/');
				uri.Append(requestPath);
			}
			PrepareRequest(false, -1L, false);
			await SendRawRequest(uri.GetText(), method, requestBody, false);
			await ReadResponse(contentBytes, false);
			if (HasFollowUp()) {
				TextBuffer followUp = new TextBuffer();
				BuildFollowUpUrl(followUp);
				await SendFollowUp(followUp);
			}
		}
	}

}
