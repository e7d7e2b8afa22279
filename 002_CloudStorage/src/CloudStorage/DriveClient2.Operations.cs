/*
 * These methods carry out the client's remote operations. Most either build a request path in a
 * TextBuffer or reuse a stored URL, then send it through M, T or LoadPageAsync. The JSON reply is
 * then read into fields, or turned into listener and entry notifications. Several operations call
 * RequireResourceSelected before doing anything. CheckCopyStatus and Resume set flags such as
 * useCustomBase before sending, and ListDrives stores the next-page link in driveRoot so that a
 * later call continues from it.
 */
using System.Threading.Tasks;

namespace CloudStorage
{
	internal partial class DriveClient2 : DriveClientBase, IDriveListener, IEventSource, IStorageClient
	{
		private async Task CreateFileVersion()
		{
			RequireResourceSelected();
			TextBuffer uri = new TextBuffer();
			BuildSelectedItemPath("", "", uri);
			// The versions segment is added only when driveType is non-empty; otherwise the
			// request targets the item path alone.
			if (driveType.GetLength() > 0) {
				uri.Append("/versions/");
				uri.Append(driveType.GetText());
			}
			await M(uri.GetText(), 6, "");
		}

		private async Task Download()
		{
			RequireResourceSelected();
			ResourceInfo item = new ResourceInfo();
			await LoadItem(GetRemoteId(), GetRemotePath(), rootItemId.GetText(), item);
			// A non-zero FT marks a folder, so the operation stops before any content is
			// requested.
			if (item.FT() != 0) throw new ApiException(607, "The currently selected resource is a folder and cannot be downloaded.");
			await DownloadContent(item.FO());
		}

		private async Task FetchLatest()
		{
			SetUserId("latest");
			await LoadPageAsync(0, "");
		}

		private async Task LoadDriveInfo()
		{
			TextBuffer url = new TextBuffer();
			RequestOptions drive = new RequestOptions();
			AppendDriveSegment(url);
			await M(url.GetText(), 1, "");
			await LoadDriveInfoAsync("/json", drive);
			// Listeners are cleared first so the list holds only the drive from this reply.
			ClearListeners();
			AddListener(drive);
			NotifyDriveList(drive.S(), drive.D(), drive.v(), drive.r(), drive.x(), drive.n());
		}

		private async Task Refresh()
		{
			RequireResourceSelected();
			ResourceInfo item = new ResourceInfo();
			await LoadItemDetails(GetRemoteId(), GetRemotePath(), rootItemId.GetText(), getVersions, eqw, item);
			// Entries are cleared and only the refreshed item is added, so the earlier state is
			// replaced.
			ClearDriveEntries();
			AddDriveEntry(item);
			FireResourceList(item.r(), item.c(), item.FF(), item.E(), item.FT(), item.U(), item.p(), item.FO(), item.v(), item.n());
		}

		private async Task ListRoot()
		{
			await LoadPageAsync(0, "");
		}

		private async Task ListDrives()
		{
			TextBuffer uri = new TextBuffer();
			// A stored link is used as the whole URL and query building is suppressed, so scope
			// and $top are not applied a second time.
			if (driveRoot.GetLength() > 0) { // use specified drive id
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
				// $top is sent only for positive maxResults; zero or a negative value leaves the
				// page size to the server.
				if (maxResults > 0)
					ol("$top", maxResults);
			} // end if
			await M(uri.GetText(), 1, "");
			// Earlier results are kept only when b (pages add up) is set and this call continues
			// from a stored link, so successive pages add up instead of replacing each other.
			if (!b || driveRoot.GetLength() == 0)
				ClearListeners();
			await LoadValueItemsAsync();
			// If a nextLink is present it is stored for the next call; otherwise driveRoot is
			// cleared, so the next call builds its path again from the scope.
			if (await I("/json/@odata.nextLink")) {
			    SetDriveRoot(c());
			} else {
			    SetDriveRoot("");
			}
		}

		private async Task ListSelection()
		{
			// The page mode depends on isConnected: 3 when true, 1 otherwise.
			await LoadPageAsync(isConnected ? 3 : 1, "");
		}

		private async Task ListChildren(string parentId)
		{
			RequireResourceSelected();
			c(parentId, "ParentId must be specified when calling this method.", true);
			await CopyOrMoveItem(parentId, "", false);
		}

		private async Task CheckCopyStatus()
		{
			oP(refreshToken.GetText(), "CopyStatusURL must be set before calling this method.");
			isResumable = useCustomBase = encodeQueryValues = true;
			await M(refreshToken.GetText(), 1, "");
			// The progress is read from percentageComplete, then from percentComplete; if neither
			// is present it becomes "0.0".
			bool notFound = !await I("/json/percentageComplete", sdkVersion);
			if (notFound)
				notFound = !await I("/json/percentComplete", sdkVersion);
			if (notFound)
				sdkVersion.Set("0.0");

			if (!await I("/json/status", redirectUri)) {
				redirectUri.Clear();
			}
			if (!await I("/json/resourceId", tenantId)) {
				tenantId.Clear();
			}
			// A resourceId forces the status to "completed", and a completed status forces the
			// progress to "100.0". For example, a reply with a resourceId and a progress of 50 is
			// reported as 100.0.
			if (tenantId.GetLength() > 0)
				redirectUri.Set("completed");
			if (redirectUri.StartsWith("completed"))
				sdkVersion.Set("100.0");
		}

		private async Task Resume()
		{
			oP(mimeType.GetText(), "ResumeURL must be set before calling this method.");
			isResumable = useCustomBase = encodeQueryValues = true;
			await M(mimeType.GetText(), 1, "");
			ParseUploadResponse();
		}

		private async Task ListPath(string path)
		{
			await LoadPageAsync(2, path);
		}

		private async Task SendCustomRequest(string httpMethod, string requestPath, string requestBody)
		{
			int method = E(httpMethod, 1);
			// Only these six method codes returned by E are accepted.
			if (method != 1 && method != 3 && method != 2 && method != 5 && method != 7 && method != 6)
				throw new ApiException(202, "HttpMethod must be GET, HEAD, POST, PUT, PATCH, or DELETE.");
			if (W(requestPath) == 0)
				throw new ApiException(202, "RequestPath must not be empty.");
			TextBuffer uri = new TextBuffer();
			// A path that begins with graphBaseUrl is sent as-is against a custom base. Any other
			// path is relative and gets a leading slash, so "me/drive" becomes "/me/drive".
			if (W(requestPath) >= graphBaseUrl.GetLength() && B(graphBaseUrl.GetText(), requestPath, graphBaseUrl.GetLength()) == 0) {
				uri.Set(requestPath);
				useCustomBase = encodeQueryValues = true;
			} else {
				if (requestPath[0] != '/')
					uri.AppendChar('/');
				uri.Append(requestPath);
			}
			J(false, -1L);
			await T(uri.GetText(), method, requestBody, false);
			await B(contentBytes, false);
			if (y()) {
				TextBuffer followUp = new TextBuffer();
				FO(followUp);
				await jN(followUp);
			}
		}
	}

}
