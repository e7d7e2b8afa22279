/*
 * Resolves slash-separated paths to file ids through parallel paths and ids lists, as cBox does,
 * and forwards change notifications to an optional listener. The root entries are seeded from the
 * listing scope. Children are found by searching with the filter "'<parent id>' in parents and
 * trashed=false", paging with GetResourcesPageToken(). Public methods resolve a path with
 * _BuildFileList, act only when an id is found, and then keep the cache in step. RemovePath
 * trashes items that IsSharedDriveItem reports as on a shared drive and deletes all others.
 */
namespace CloudStorage
{
	internal sealed class cGoogleDrive : DriveService
	{
		private ChangeListener listener;
		public bool SuppressEvents;
		private StringList ids = new StringList();
		private StringList paths = new StringList();

		public cGoogleDrive(object caller, object builder, ChangeListener listener) : base(caller, builder)
		{
			this.listener = listener;
			SuppressEvents = false;
		}

		protected internal override void NotifyChanged(ChangeArgs args)
		{
			if (listener != null) listener.OnChanged(args);
		}

		private void InitializeFileList()
		{
			ids.Clear();
			paths.Clear();
			// With scope 2 or 3 and a shared drive id set, "/<first drive's name>" is cached under
			// that id. Scope 2 also maps "/" to the drive id. Every other scope, including 3, maps
			// "/" to the id FetchResource returns for "root". For example, scope 3 with a drive
			// named "Team" gives the entries "/Team" and "/".
			int scope = GetListResourcesScope();
			DriveEntry root = new DriveEntry();
			if (scope == 2 || scope == 3)
			{
				string driveId = GetSharedDriveId();
				if (Len(driveId) > 0)
				{
					GetSharedDrive(driveId);
					ResultList drives = GetSharedDrives();
					int driveCount = drives.Count;
					if (driveCount > 0)
					{
						string driveName = ((ItemRef)drives[0]).GetName();
						TextBuffer2 drivePath = new TextBuffer2();
						ids.Add(driveId);
						drivePath.Append('/');
						drivePath.Append(driveName);
						paths.Add(drivePath.ToString());
					}
				}
				if (scope == 2)
				{
					// In scope 2, "/" and "/<drive name>" therefore resolve to the same id.
					ids.Add(driveId);
					paths.Add("/");
				}
			}
			if (scope != 2)
			{
				FetchResource("root", "id", root);
				ids.Add(root.GetId());
				paths.Add("/");
			}
		}
		private void AddFileListItem(string path, string id)
		{
			if (paths.IndexOf(path) < 0)
			{
				paths.Add(path);
				ids.Add(id);
			}
		}
		private void RemoveFileListItem(string path, bool isDirectory)
		{
			if (isDirectory)
			{
				TextBuffer2 pch = new TextBuffer2();
				for (int i = 0; i < paths.GetSize(); i++)
				{
					pch.Assign(paths.Get(i));
					if (pch.StartsWith(path))
					{
						paths.RemoveAt(i);
						ids.RemoveAt(i);
						i--;
					}
				}
			}
			else
			{
				int ndx = paths.IndexOf(path);
				if (ndx > -1)
				{
					paths.RemoveAt(ndx);
					ids.RemoveAt(ndx);
				}
			}
		}
		private void GetFileListItem(string path, TextBuffer2 id)
		{
			if (Len(path) == 0) path = "/"; // a unix path starts with an empty token (which becomes ""), which we want to treat as root "/"
			int ndx = paths.IndexOf(path);
			if (ndx > -1)
			{
				id.Assign(ids.Get(ndx));
			}
		}
		/// <summary>
		/// This overload always performs the full child search.
		/// </summary>
		private void _BuildFileList(string path, TextBuffer2 id, bool doRefresh)
		{
			_BuildFileList(path, id, doRefresh, false);
		}
		private void _BuildFileList(string path, TextBuffer2 id, bool doRefresh, bool quickCheck)
		{
			// initialize file list, if needed
			if (doRefresh || paths.GetSize() == 0)
			{
				InitializeFileList();
			}

			// see if we have cached this path's id
			GetFileListItem(path, id);

			// query GoogleDrive
			if (id.Length() == 0)
			{
				TextBuffer2 parentDir = new TextBuffer2();
				TextBuffer2 fileName = new TextBuffer2();
				TextBuffer2 filePath = new TextBuffer2();

				// the id for this path wasn't cached, so get the parent information and look for it
				ReplaceFlag.SplitPath(path, parentDir, fileName, false);
				_BuildFileList(parentDir.ToString(), id, false);
				if (id.Length() > 0)
				{
					// With quickCheck set, the method returns as soon as the parent resolves,
					// leaving the parent's id in id rather than the item's.
					if (quickCheck)
					{
						return;
					}

					TextBuffer2 query = new TextBuffer2();
					// Query parameters are cleared first, so filters from an earlier request are
					// not combined with this one.
					GetQueryParams().Clear();
					query.Append('\'');
					query.Append(id.ToString());
					query.Append("' in parents and trashed=false");
					AddQueryFilter("q", query.ToString());

					bool found = false;
					bool more;
					do
					{
						SearchFiles();
						for (int i = 0; i < GetResources().Count; i++)
						{
							DriveEntry item = (DriveEntry)GetResources()[i];
							filePath.Assign(parentDir.ToString());
							filePath.Append('/');
							filePath.Append(item.GetName());
							AddFileListItem(filePath.ToString(), item.GetId());
							// Every child seen is cached, so later lookups of its siblings need no
							// search.
							if (filePath.Eq(path))
							{
								id.Assign(item.GetId());
								found = true;
								break;
							}
						}
						// Paging stops when the match is found or no page token remains.
						more = Len(GetResourcesPageToken()) > 0 && !found;
					} while (more);

					// if we didn't get what we want, exit
					if (!found)
					{
						// Clearing id before the throw means a caller that catches the error finds
						// the buffer empty.
						id.Clear();
						TextBuffer2 message = new TextBuffer2();
						message.Assign("File not found: ");
						message.Append(path);
						throw new ApiException2(604, message.ToString());
					}
				}
			}
		}
		private bool IsSharedDriveItem(string path)
		{
			bool result = false;
			int scope = GetListResourcesScope();
			// In scope 2, every path counts as shared-drive content. In scope 3, a path counts
			// only when the leading part that SplitPath returns, with '/' added, has a cached id
			// equal to the shared drive id. An uncached part leaves buffer empty, so the result is
			// false.
			if (scope == 2)
			{
				result = true;
			}
			else if (scope == 3)
			{
				string driveId = GetSharedDriveId();
				if (Len(driveId) > 0)
				{
					TextBuffer2 parentDir = new TextBuffer2();
					TextBuffer2 buffer = new TextBuffer2();
					ReplaceFlag.SplitPath(path, parentDir, buffer, true);
					// buffer is reused for three values, so it is cleared before each new use.
					buffer.Clear();
					buffer.Append('/');
					buffer.Append(parentDir.ToString());
					parentDir.Assign(buffer.ToString());
					buffer.Clear();
					GetFileListItem(parentDir.ToString(), buffer);
					if (buffer.Eq(driveId))
					{
						result = true;
					}
				}
			}
			return result;
		}
		private void RemovePath(string remotePath, bool isDirectory)
		{
			TextBuffer2 id = new TextBuffer2();
			// Files and directories alike are resolved to their own id.
			_BuildFileList(remotePath, id, false);
			if (id.Length() > 0)
			{
				// Shared-drive items go to TrashResource and all others to DeleteResource. Either
				// way, the cache entry is dropped afterwards, or the whole cached subtree when
				// isDirectory is true.
				bool shared = IsSharedDriveItem(remotePath);
				if (shared)
				{
					TrashResource(id.ToString());
				}
				else
				{
					DeleteResource(id.ToString());
				}

				// remove from file list cache
				RemoveFileListItem(remotePath, isDirectory);
			}
		}
		public void OpenItem(string remoteFile)
		{
			RemovePath(remoteFile, false);
		}
		public void SetPermissionsPageToken(string remoteFile)
		{
			TextBuffer2 id = new TextBuffer2();

			// determine if we have the specified path
			_BuildFileList(remoteFile, id, false);
			if (id.Length() > 0)
			{
				// The base qualifier is needed because this class declares its own
				// DownloadResource(string, string); without it, the call would go to that method.
				base.DownloadResource(id.ToString(), "");
			}
		}
		public bool SetResumeUrl(string remotePath)
		{
			TextBuffer2 id = new TextBuffer2();
			try
			{
				// Any ApiException2 is swallowed. When the not-found error is thrown, id has
				// already been cleared, so false is returned.
				_BuildFileList(remotePath, id, false);
			}
			catch (ApiException2)
			{
			}
			return id.Length() > 0;
		}
		public void DeleteFolder(string remoteFolder)
		{
			TextBuffer2 id = new TextBuffer2();
			try
			{
				// SuppressEvents is set only while the folder is resolved, and the finally block
				// restores it even on failure.
				SuppressEvents = true;

				// determine if we have the specified directory
				_BuildFileList(remoteFolder, id, false);
			}
			finally
			{
				SuppressEvents = false;
			}
			if (id.Length() > 0)
			{
				TextBuffer2 query = new TextBuffer2();
				GetQueryParams().Clear();
				query.Append('\'');
				query.Append(id.ToString());
				query.Append("' in parents and trashed=false");
				// Runs the same child search used by path resolution and pages through all
				// results; the cache is not touched.
				AddQueryFilter("q", query.ToString());
				do
				{
					SearchFiles();
				} while (Len(GetResourcesPageToken()) > 0);
			}
		}
		public void CopyTo(string remoteFolder, string name)
		{
			TextBuffer2 id = new TextBuffer2();
			_BuildFileList(remoteFolder, id, false);
			if (id.Length() > 0)
			{
				string newId;
				DriveEntry entry = new DriveEntry();
				TextBuffer2 newPath = new TextBuffer2();
				// The cache key uses the name read back with FetchResource, not the name passed
				// in.
				newId = base.CreateFolder(name, id.ToString());
				FetchResource(newId, "*", entry);
				newPath.Assign(remoteFolder);
				newPath.Append('/');
				newPath.Append(entry.GetName());
				AddFileListItem(newPath.ToString(), entry.GetId());
			}
		}
		public void RemoveRecursive(string remoteFolder)
		{
			RemovePath(remoteFolder, true);
		}
		public void DownloadResource(string remoteFile, string newName)
		{
			TextBuffer2 id = new TextBuffer2();

			// determine if we have the specified path
			_BuildFileList(remoteFile, id, false);
			if (id.Length() > 0)
			{
				DriveEntry entry = new DriveEntry();
				TextBuffer2 newPath = new TextBuffer2();
				TextBuffer2 oldName = new TextBuffer2();
				FetchResource(id.ToString(), "*", entry);
				entry.SetName(newName);
				// The fetched entry, carrying its new name, becomes the only entry of
				// GetResources() before ApplyResourceUpdate is called with its id. The cache is
				// then re-keyed from the old path to the parent part joined with the new name.
				GetResources().Clear();
				GetResources().Add(entry);
				ApplyResourceUpdate(entry.GetId());
				RemoveFileListItem(remoteFile, false);

				// refresh the file list
				ReplaceFlag.SplitPath(remoteFile, newPath, oldName, false);
				newPath.Append('/');
				newPath.Append(entry.GetName());
				AddFileListItem(newPath.ToString(), entry.GetId());
			}
		}
		public void Import(string remoteFolder, string localFile)
		{
			TextBuffer2 id = new TextBuffer2();
			// Overwrite and a 5 * 1024 * 1024 chunk size are set before the lookup, so they stay
			// set even when the folder is not found.
			SetOverwrite(true);
			SetChunkSize(5242880);
			_BuildFileList(remoteFolder, id, false);
			if (id.Length() > 0)
			{
				string newId;
				DriveEntry parent = new DriveEntry();
				DriveEntry entry = new DriveEntry();
				TextBuffer2 newPath = new TextBuffer2();
				GetResources().Clear();
				// A DriveEntry carrying only the parent id is the single entry of GetResources()
				// when RenameResource runs. The list is cleared afterwards so that this entry does
				// not linger for later calls.
				parent.SetParentId(id.ToString());
				GetResources().Add(parent);
				newId = RenameResource(localFile, "");
				GetResources().Clear();
				FetchResource(newId, "*", entry);
				newPath.Assign(remoteFolder);
				newPath.Append('/');
				newPath.Append(entry.GetName());
				AddFileListItem(newPath.ToString(), entry.GetId());
			}
		}
		public void MoveTo(string remoteFile, string newPath)
		{
			TextBuffer2 id = new TextBuffer2();
			TextBuffer2 idDest = new TextBuffer2();

			// determine if we have the specified path
			_BuildFileList(remoteFile, id, false);
			if (id.Length() > 0)
			{
				string newId;
				TextBuffer2 destDir = new TextBuffer2();
				TextBuffer2 newName = new TextBuffer2();

				// find destination parent directory
				ReplaceFlag.SplitPath(newPath, destDir, newName, false);
				// The parent part gets a leading '/' before lookup. The result is cached under
				// newPath exactly as given, and only when CopyResource returned a non-empty id.
				destDir.Format("/%s", new object[] { destDir.ToString() });
				_BuildFileList(destDir.ToString(), idDest, false);
				newId = CopyResource(id.ToString(), newName.ToString(), idDest.ToString());
				if (Len(newId) > 0)
				{
					AddFileListItem(newPath, newId);
				}
			}
		}
	}
}
