/*
 * Wraps GraphDriveClient, mostly by setting the remote path and calling one base operation. It
 * adds a request field named "OneDriveResourceIndex", backed by resourceIndex, which starts at -1.
 * SetCreateLinkScope uses that index to pick an already listed shared item instead of looking the
 * path up. Drive and remote ids set for a single call are reset to empty afterwards.
 */
namespace CloudStorage
{
	internal sealed class cOneDrive : GraphDriveClient
	{
		private ChangeListener listener;
		private int resourceIndex;

		public cOneDrive(object caller, object builder, ChangeListener listener) : base(caller, builder)
		{
			this.listener = listener;
			resourceIndex = -1;
		}

		protected internal override string GetOrSetRequestField(RequestArgs request)
		{
			// A get returns the index as text, and a set stores the integer and returns an empty
			// string. All other names are passed to the base class.
			if (request.NameIs("OneDriveResourceIndex"))
			{
				if (request.IsGet())
				{
					return resourceIndex.ToString();
				}
				else
				{
					resourceIndex = request.GetIntValue();
					return "";
				}
			}
			else
			{
				return base.GetOrSetRequestField(request);
			}
		}

		public void SetDeltaToken(string remotePath)
		{
			SetRemotePath(remotePath);
			DeleteVersion();
		}

		public void SetCreateLinkScope(string remotePath)
		{
			DriveItem item = new DriveItem();
			// The shared item is used only when shared listing is on and the index lies between 0
			// and GetDriveItemCount() - 1. Otherwise, the path's info is fetched and made the only
			// auxiliary item.
			if (GetListSharedResources() && resourceIndex >= 0 && resourceIndex < GetDriveItemCount())
			{
				DriveItem sharedItem = GetDriveItem(resourceIndex);
				base.SetDriveId(sharedItem.GetDriveId());
				SetRemoteId(sharedItem.GetId());
			}
			else
			{
				GetItemInfo("", remotePath, "", item);
				GetAuxiliaryItems().Clear();
				GetAuxiliaryItems().Add(item);
			}
			SetRemotePath(remotePath);
			// Drive id and remote id are cleared after the call, whichever branch set them.
			DownloadResource();
			base.SetDriveId("");
			SetRemoteId("");
		}

		public bool SetDriveId(string remotePath)
		{
			DriveItem item = new DriveItem();
			bool found;
			try
			{
				GetItemInfo("", remotePath, "", item);
				found = true;
			}
			catch (ApiException2)
			{
				found = false;
			}
			return found;
		}

		public void SetNextPageUrl(string remotePath)
		{
			SetRemotePath(remotePath);
			do
			{
				// ListDeltaChanges repeats until GetChildrenUrl() is empty.
				ListDeltaChanges();
			} while (Len(GetChildrenUrl()) > 0);
		}

		public void AppendContent(string remotePath, string folderName)
		{
			SetRemotePath(remotePath);
			CreateFolder(folderName);
		}

		public void SetGraphBaseUrl(string remotePath)
		{
			SetDeltaToken(remotePath);
		}

		public void ReplaceWith(string remotePath, string newName)
		{
			DriveItem item = new DriveItem();
			GetItemInfo("", remotePath, "", item);
			item.SetName(newName);
			GetAuxiliaryItems().Clear();
			GetAuxiliaryItems().Add(item);
			SetRemotePath(remotePath);
			DeleteResource();
		}

		public void Update(string remotePath, string fileName)
		{
			SetRemotePath(remotePath);
			SetOverwrite(true);
			CreateFile(fileName);
		}

		public void MoveFile(string remoteFile, string newPath)
		{
			DriveItem item = new DriveItem();
			DriveItem destItem = new DriveItem();
			TextBuffer2 destDir = new TextBuffer2();
			TextBuffer2 newName = new TextBuffer2();

			// SplitPath, with its flag true, supplies the destination folder and the new name.
			// Both items are looked up before the remote id is set for RenameOrMoveItem and then
			// cleared.
			ReplaceFlag.SplitPath(newPath, destDir, newName, true);
			GetItemInfo("", remoteFile, "", item);
			GetItemInfo("", destDir.ToString(), "", destItem);
			SetRemotePath(remoteFile);
			SetRemoteId(item.GetId());
			RenameOrMoveItem(destItem.GetId(), newName.ToString());
			SetRemoteId("");
		}
	}
}
