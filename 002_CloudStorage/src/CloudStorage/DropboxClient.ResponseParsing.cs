using System;
using System.Threading.Tasks;

namespace CloudStorage
{
	internal partial class DropboxClient : DriveClientBase, IFileOperations, IEventSource, IStorageClient
	{
		internal async Task ParseAllocationAsync(UploadOptions sink)
		{
			if (await I("/json/used"))
			{
				sink.BytesUploaded(W());
			}
			J("/json/allocation/.tag");
			// When s(...) returns 0 for the tag, only the allocated total is read and the team
			// fields are skipped.
			if (s("individual", c()) == 0)
			{
				if (await I("/json/allocation/allocated"))
				{
					sink.TotalBytes(W());
				}
				return;
			}
			if (await I("/json/allocation/allocated"))
			{
				sink.StartOffset(W());
			}
			if (await I("/json/allocation/used"))
			{
				sink.EndOffset(W());
			}
			if (await I("/json/allocation/user_within_team_space_allocated"))
			{
				sink.TotalBytes(W());
			}
			// A zero team-space figure falls back to the allocated value stored in StartOffset, so
			// TotalBytes is never left at zero when an allocation was read.
			if (sink.TotalBytes() == 0L)
			{
				sink.TotalBytes(sink.StartOffset());
			}
		}

		internal async Task ParseFolderListAsync()
		{
			TextBuffer helper = new TextBuffer();
			bool isDeleted = await I("/json/is_deleted");
			// The deleted flag is read once for the whole answer and then marks every entry as
			// final.
			bool shouldFire = isDeleted && r();
			bool useMatchPath = await I("/json/matches");
			if (!useMatchPath)
			{
				J("/json/entries");
			}
			int entryCount = p();
			// The item paths use 1-based indexes, so the loop runs from 1 through entryCount.
			for (int index = 1; index <= entryCount; index++)
			{
				UploadSession entry = new UploadSession();
				helper.O(useMatchPath ? "/json/matches/[%d]/metadata/metadata" : "/json/entries/[%d]", index);
				await ParseFileMetadataAsync(helper.x(), entry);
				if (shouldFire)
				{
					entry.IsFinal(true);
				}
				ecq.Add(entry);
				FireResourceList(entry.RevText(), entry.ServerPath(), entry.SessionId(), entry.AttemptCount(), entry.ClientModified(), entry.SessionOffset(), entry.ChunkIndex(), entry.ErrorText(), entry.RootPath(), entry.IsFinal());
			}
		}

		internal async Task ParseFileMetadataAsync(string path, UploadSession result)
		{
			TextBuffer helper = new TextBuffer();
			// isFolder stays true when there is no tag and becomes false only when the tag matches
			// "folder"; the later branches follow this flag as it is.
			bool isFolder = true;
			if (await base.N(path, "/.tag"))
			{
				helper.E(c());
				result.IsFinal(helper.mw("deleted"));
				isFolder = !helper.mw("folder");
			}
			result.AttemptCount(isFolder ? 0 : 1);
			if (await base.N(path, "/name"))
			{
				result.ServerPath(c());
			}
			if (await base.N(path, "/path_lower"))
			{
				result.SessionId(c());
			}
			// Deleted entries keep only the name and lower-case path; the id, sharing rights and
			// file details are not read.
			if (result.IsFinal())
			{
				return;
			}
			if (await base.N(path, "/id"))
			{
				result.RevText(c());
			}
			// ChunkIndex is reset before the sharing checks. The order sets the priority:
			// traverse-only gives 2, then no-access gives 3, then read-only gives 1.
			result.ChunkIndex(0);
			if (await base.N(path, "/sharing_info"))
			{
				bool traverseOnly = !isFolder;
				if (traverseOnly)
				{
					traverseOnly = await base.N(path, "/sharing_info/traverse_only");
				}
				if (traverseOnly && r())
				{
					result.ChunkIndex(2);
				}
				else
				{
					bool noAccess = !isFolder;
					if (noAccess)
					{
						noAccess = await base.N(path, "/sharing_info/no_access");
					}
					if (noAccess && r())
					{
						result.ChunkIndex(3);
					}
					else if (await base.N(path, "/sharing_info/read_only") && r())
					{
						result.ChunkIndex(1);
					}
				}
				bool hasSharedFolder = !isFolder;
				if (hasSharedFolder)
				{
					hasSharedFolder = await base.N(path, "/sharing_info/shared_folder_id");
				}
				if (hasSharedFolder)
				{
					result.TagText(c());
				}
				// The parent shared folder id is read whatever isFolder holds.
				if (await base.N(path, "/sharing_info/parent_shared_folder_id"))
				{
					result.ContentHash(c());
				}
			}
			if (!isFolder)
			{
				return;
			}
			if (await base.N(path, "/client_modified"))
			{
				result.FileName(K(c(), "yyyy-MM-ddTHH:mm:ssZ", ecx.x()));
			}
			if (await base.N(path, "/export_info/export_as"))
			{
				result.FileId(c());
			}
			if (await base.N(path, "/content_hash"))
			{
				result.RootPath(c());
			}
			if (await base.N(path, "/server_modified"))
			{
				result.ClientModified(K(c(), "yyyy-MM-ddTHH:mm:ssZ", ecx.x()));
			}
			if (await base.N(path, "/rev"))
			{
				// The buffer starts with the four-character prefix "rev:", and ErrorText is set
				// only when F() is above 4.
				helper.E("rev:");
				helper.x(c());
				if (helper.F() > 4)
				{
					result.ErrorText(helper.x());
				}
			}
			if (await base.N(path, "/size"))
			{
				result.SessionOffset(W());
			}
		}

		internal async Task ParseSharedLinkListAsync()
		{
			TextBuffer helper = new TextBuffer();
			J("/json/links");
			int entryCount = p();
			for (int index = 1; index <= entryCount; index++)
			{
				RetryState2 entry = new RetryState2();
				helper.O("/json/links/[%d]", index);
				await ParseSharedLinkMetadataAsync(helper.x(), entry);
				ecr.Add(entry);
				FireSharedLinkList(entry.StatusText(), entry.ResponseText(), entry.BodyBuffer(), entry.ErrorMessage(), entry.Attempts(), entry.MaxAttempts(), entry.HeaderText());
			}
		}

		internal async Task ParseSharedLinkMetadataAsync(string path, RetryState2 link)
		{
			// A link without a tag cannot be typed, so parsing stops with error 600.
			if (!await base.N(path, "/.tag"))
			{
				throw new ApiException(600, "Cannot parse shared link.");
			}
			link.Attempts((s("file", c()) != 0) ? 1 : 0);
			if (await base.N(path, "/link_permissions/can_revoke"))
			{
				link.IsDirty(r());
			}
			if (await base.N(path, "/expires"))
			{
				link.HeaderText(c());
			}
			if (await base.N(path, "/id"))
			{
				link.BodyBuffer(c());
			}
			if (await base.N(path, "/name"))
			{
				link.ResponseText(c());
			}
			if (await base.N(path, "/path_lower"))
			{
				link.ErrorMessage(c());
			}
			if (await base.N(path, "/url"))
			{
				link.StatusText(c());
			}
			if (await base.N(path, "/link_permissions/resolved_visibility/.tag"))
			{
				link.MaxAttempts(mm(c()));
			}
		}
	}
}
