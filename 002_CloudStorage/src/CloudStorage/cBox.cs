/*
 * Resolves slash-separated remote paths to item ids through a cache held in two parallel lists,
 * paths and ids, with root "/" seeded as "d:0". On a cache miss, _BuildFileList resolves the
 * parent recursively, then pages through the parent's items and caches every name it sees until
 * the wanted one appears. Each public operation resolves its path this way and acts only when an
 * id comes back. It then adds or removes cache entries so the lists follow the remote change. The
 * two lists are always changed together, so index i in one matches index i in the other.
 */
namespace CloudStorage
{
	internal sealed class cBox : BoxResourceClient
	{
		public bool Fetching;
		/// <summary>
		/// Parallel to paths: the id at index i belongs to the path at the same index.
		/// </summary>
		private StringList ids = new StringList();
		private StringList paths = new StringList();

		public cBox(object caller, object builder) : base(caller, builder)
		{
			Fetching = false;
		}

		/// <summary>
		/// Resets the cache to the root entry alone, so every id cached earlier is lost.
		/// </summary>
		private void InitializeFileList()
		{
			paths.Clear();
			ids.Clear();
			paths.Add("/");
			ids.Add("d:0");
		}
		/// <summary>
		/// A path that is already cached keeps its first id and the new one is dropped, so both
		/// lists grow together or not at all.
		/// </summary>
		private void AddFileListItem(string path, string id)
		{
			if (paths.IndexOf(path) < 0)
			{
				paths.Add(path);
				ids.Add(id);
			}
		}
		/// <summary>
		/// For a directory, every cached path that begins with the given text is removed, including
		/// the directory's own entry; this is a plain string prefix test. For a file, only the
		/// exact path is removed.
		/// </summary>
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
						// Each removal shifts later entries down, so the index steps back to test
						// the entry that moved into slot i.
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
		/// <summary>
		/// Leaves id untouched when the path is not cached, so callers pass an empty buffer and
		/// treat an id that is still empty as a miss.
		/// </summary>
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
		/// Recursion stops at a cached ancestor, and the seeded root provides one. On the way back,
		/// each level fills the cache with its parent's children. doRefresh only takes effect at
		/// the top call, because the recursive call passes false.
		/// </summary>
		private void _BuildFileList(string path, TextBuffer2 id, bool doRefresh)
		{
			// initialize file list, if needed
			if (doRefresh || paths.GetSize() == 0)
			{
				InitializeFileList();
			}

			// see if we have cached this path's id
			GetFileListItem(path, id);

			if (id.Length() == 0)
			{
				TextBuffer2 parentDir = new TextBuffer2();
				TextBuffer2 fileName = new TextBuffer2();
				TextBuffer2 filePath = new TextBuffer2();

				// the id for this path wasn't cached, so get the parent information and look for it
				ReplaceFlag.SplitPath(path, parentDir, fileName, false);
				// The same id buffer is shared with the recursive call: on return it holds the
				// parent's id, which is used as the key below and then overwritten by the match.
				_BuildFileList(parentDir.ToString(), id, false);
				if (id.Length() > 0)
				{
					bool found = false;
					bool more;
					do
					{
						// Each pass calls DeleteResource with the parent's id and then reads the
						// entries GetItems() holds. Passes repeat while GetNextMarker() is
						// non-empty.
						DeleteResource(id.ToString());
						for (int i = 0; i < GetItems().Count; i++)
						{
							ResourceItem item = (ResourceItem)GetItems()[i];
							filePath.Assign(parentDir.ToString());
							filePath.Append('/');
							filePath.Append(item.GetName());
							// Every item seen is cached, not just the match, so later lookups of
							// its siblings need no request.
							AddFileListItem(filePath.ToString(), item.GetId());
							if (filePath.Eq(path))
							{
								id.Assign(item.GetId());
								found = true;
								break;
							}
						}
						more = Len(GetNextMarker()) > 0 && !found;
					} while (more);

					// if we didn't get what we want, exit
					if (!found)
					{
						// id is emptied before the throw, so a caller that catches error 604 finds
						// no id.
						id.Clear();
						TextBuffer2 message = new TextBuffer2();
						message.Assign("File not found: ");
						message.Append(path);
						throw new ApiException2(604, message.ToString());
					}
				}
			}
		}
		public void DeleteFile(string remoteFile)
		{
			TextBuffer2 id = new TextBuffer2();

			// determine if we have the specified path
			_BuildFileList(remoteFile, id, false);
			if (id.Length() > 0)
			{
				DeleteItem(id.ToString());

				// remove from file list cache
				RemoveFileListItem(remoteFile, false);
			}
		}
		public void DownloadFile(string remoteFile)
		{
			TextBuffer2 id = new TextBuffer2();
			_BuildFileList(remoteFile, id, false);
			if (id.Length() > 0)
			{
				DownloadItem(id.ToString());
			}
		}
		public bool Exists(string remotePath)
		{
			TextBuffer2 id = new TextBuffer2();
			try
			{
				_BuildFileList(remotePath, id, false);
			}
			catch (ApiException2 e)
			{
				// The error is swallowed only when an HTTP error was recorded and its status is
				// 404 or 200. Any other case is rethrown, including one with no recorded HTTP
				// error.
				if (Len(GetHTTPError()) == 0 || (StrCompare(GetStatusCode(GetHTTPError()), "404") != 0 && StrCompare(GetStatusCode(GetHTTPError()), "200") != 0)) throw e;
			}
			return id.Length() > 0;
		}
		public void FetchAll(string remoteFolder)
		{
			TextBuffer2 id = new TextBuffer2();
			try
			{
				// Fetching is true only while the path is being resolved, and the finally block
				// resets it even when resolution throws.
				Fetching = true;

				// determine if we have the specified path
				_BuildFileList(remoteFolder, id, false);
			}
			finally
			{
				Fetching = false;
			}
			if (id.Length() > 0)
			{
				// DeleteResource is called again with the folder's id until GetNextMarker() comes
				// back empty.
				do
				{
					DeleteResource(id.ToString());
				} while (Len(GetNextMarker()) > 0);
			}
		}
		public void MoveFileInto(string remoteFolder, string target)
		{
			TextBuffer2 id = new TextBuffer2();
			_BuildFileList(remoteFolder, id, false);
			if (id.Length() > 0)
			{
				string newId;
				ResourceItem item = new ResourceItem();
				TextBuffer2 newPath = new TextBuffer2();
				// CopyItem returns the new item's id, and LoadItem then supplies its name for the
				// cache key remoteFolder + "/" + name.
				newId = CopyItem(target, id.ToString());
				LoadItem(newId, item);
				newPath.Assign(remoteFolder);
				newPath.Append('/');
				newPath.Append(item.GetName());
				AddFileListItem(newPath.ToString(), item.GetId());
			}
		}
		public void RemoveTree(string remoteFolder)
		{
			TextBuffer2 id = new TextBuffer2();
			_BuildFileList(remoteFolder, id, false);
			if (id.Length() > 0)
			{
				// Passing true drops the folder and every cached path under it.
				DeleteItem(id.ToString());

				// remove from file list cache
				RemoveFileListItem(remoteFolder, true);
			}
		}
		public void ReplaceFile(string remoteFile, string newName)
		{
			TextBuffer2 id = new TextBuffer2();
			_BuildFileList(remoteFile, id, false);
			if (id.Length() > 0)
			{
				ResourceItem item = new ResourceItem();
				TextBuffer2 newPath = new TextBuffer2();
				TextBuffer2 oldName = new TextBuffer2();
				LoadItem(id.ToString(), item);
				item.SetName(newName);
				// The loaded item, carrying its new name, becomes the only entry of GetItems()
				// before GetFirstResource is called with its id.
				GetItems().Clear();
				GetItems().Add(item);
				GetFirstResource(item.GetId());
				// The old path is dropped, and the item is re-cached under the parent part that
				// SplitPath returns, joined with the new name.
				RemoveFileListItem(remoteFile, false);

				// refresh the file list
				ReplaceFlag.SplitPath(remoteFile, newPath, oldName, false);
				newPath.Append('/');
				newPath.Append(item.GetName());
				AddFileListItem(newPath.ToString(), item.GetId());
			}
		}
		public void CreateLink(string remoteFolder, string name)
		{
			TextBuffer2 id = new TextBuffer2();
			_BuildFileList(remoteFolder, id, false);
			if (id.Length() > 0)
			{
				string newId;
				TextBuffer2 newPath = new TextBuffer2();
				// The cache key uses the name passed in, not a name read back from the service.
				newId = CreateFolderItem(name, id.ToString());
				newPath.Assign(remoteFolder);
				newPath.Append("/");
				newPath.Append(name);
				AddFileListItem(newPath.ToString(), newId);
			}
		}
		public void RefreshFile(string remoteFile)
		{
			TextBuffer2 id = new TextBuffer2();
			_BuildFileList(remoteFile, id, false);
			if (id.Length() > 0)
			{
				ResourceItem item = new ResourceItem();
				LoadItem(id.ToString(), item);
				GetItems().Clear();
				GetItems().Add(item);
				GetFirstResource(id.ToString());
			}
		}
		public void UploadFile(string remoteFile, string newPath)
		{
			TextBuffer2 id = new TextBuffer2();
			TextBuffer2 idDest = new TextBuffer2();
			_BuildFileList(remoteFile, id, false);
			if (id.Length() > 0)
			{
				TextBuffer2 destDir = new TextBuffer2();
				TextBuffer2 newName = new TextBuffer2();

				// find destination parent directory
				ReplaceFlag.SplitPath(newPath, destDir, newName, false);
				// The parent part gets a leading '/' before lookup. The cache is not changed after
				// MoveItem.
				destDir.Format("/%s", new object[] { destDir.ToString() });
				_BuildFileList(destDir.ToString(), idDest, false);
				MoveItem(id.ToString(), idDest.ToString(), newName.ToString());
			}
		}
	}
}
