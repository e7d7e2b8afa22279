/*
 * Maps slash-separated paths to Drive item ids on top of DriveClient. It keeps a cache of path and
 * id pairs, and every public operation consults that cache through ResolveAsync before calling the
 * client. Resolution seeds the cache from a root chosen by listScope in PopulateRootAsync. It then
 * walks down one directory at a time, listing each parent's children page by page and caching
 * every child it sees. Delete, move, rename, upload and copy then update the cache for the paths
 * they touch, and Notify passes events on to the syncer given at construction.
 */
using System;
using System.Threading.Tasks;

namespace CloudStorage {
	internal sealed class DriveFileSystem : DriveClient {
		private DirectorySyncer syncer;
		/// <summary>
		/// Set only by PurgeAsync, and only while its path is being resolved; the finally block
		/// there resets it even when resolution throws.
		/// </summary>
		public bool IsBusy;
		/// <summary>
		/// ids and paths are parallel: every change made to one is made to the other with the same
		/// call and position, so a position found in paths reads the matching id from ids.
		/// </summary>
		private JsonWriter ids = new JsonWriter();
		private JsonWriter paths = new JsonWriter();

		////////////////////////////////////////////////////////////////////////
		public DriveFileSystem(object parent, object context, DirectorySyncer syncer) : base(parent, context) {

			this.syncer = syncer;
			this.IsBusy = false;

		} // ctor

		////////////////////////////////////////////////////////////////////////
		protected internal override void Notify(hYz e) {
			// The syncer may be null, in which case events are not passed on.
			if(this.syncer != null)
				this.syncer.g(e);
		}	// Notify

		////////////////////////////////////////////////////////////////////////
		async private Task PopulateRootAsync() {
			int mode = 0, count;
			string rootId = "";
			DriveFileEntry root = new DriveFileEntry();
			NameValueList folders;
			string folderName;
			TextBuffer path;

			////////////////////////////////////////////////////////////////////
			this.ids.O();
			this.paths.O();
			// Scopes 2 and 3 both pair the shared drive id with '/' plus the first shared drive's
			// name, such as '/Team'. Scope 2 also pairs that id with '/'. Every scope but 2 pairs
			// '/' with the id fetched for 'root', so in scope 3 the shared drive sits beside the
			// normal root.
			mode = listScope;
			if(mode == 2 || mode == 3) {

				rootId = getSharedDrive();
				if(W(rootId) > 0) {
					await this.GetSharedDriveInfo(rootId);

					folders = this.sharedDrives;
					count = folders.Count;
					if(count > 0) {		// if there's a folder then set the first
						folderName = ((SharedDriveEntry)(folders[0])).name;
						path = new TextBuffer();
						this.ids.ed(rootId);
						path.L('/');
						path.x(folderName);
						this.paths.ed(path.x());
						folderName = null;
						path = null;
					}
					folders = null;
				}
				if(mode == 2) {
					this.ids.ed(rootId);
					this.paths.ed("/");
				}
				rootId = null;
			}
			if(mode != 2) {
				await y("root", "id", root);
				this.ids.ed(root.id);
				this.paths.ed("/");
			} // root object
		}	// PopulateRootAsync

		////////////////////////////////////////////////////////////////////////
		private void CachePath(string path, string id) {
			// A pair is added only when eG gives a negative position for the path, so the first id
			// cached for a path stays until Uncache runs for it.
			if(this.paths.eG(path) < 0) {
				paths.ed(path);
				ids.ed(id);
			}
		}	// CachePath

		////////////////////////////////////////////////////////////////////////
		private void Uncache(string path, bool recursive) {
			if(recursive) {
				TextBuffer entry = new TextBuffer();
				// Each entry for which mO against path holds goes through eC on both lists at the
				// same position. index then steps back so that position is checked again, and the
				// bound is read from paths.x() on every pass.
				for(int index = 0; index < this.paths.x(); index++) {
					entry.E(this.paths.eh(index));
					if(entry.mO(path)) {
						this.paths.eC(index);
						this.ids.eC(index);
						index--;
					}
				}
			} else {
				int index = paths.eG(path);
				if(index > -1) {
					paths.eC(index);
					ids.eC(index);
				}
			}
		}	// Uncache

		////////////////////////////////////////////////////////////////////////
		private void LookupCachedId(string path, TextBuffer result) {
			// An empty path is looked up as '/'. On a miss, result is left as it was, so callers
			// test result.F() afterwards.
			if(this.W(path) == 0)
				path = "/";
			int index = paths.eG(path);
			if(index > -1) {
				result.E(ids.eh(index));
			}
		}	// LookupCachedId

		////////////////////////////////////////////////////////////////////////
		async private Task ResolveAsync(string path, TextBuffer result, bool refresh) {
			await this.ResolvePathAsync(path, result, refresh, false);
		}	// ResolveAsync

		////////////////////////////////////////////////////////////////////////
		async private Task ResolvePathAsync(string path, TextBuffer result, bool refresh, bool skipSearch) {
			bool found;
			DriveFileEntry item;
			TextBuffer error;

			////////////////////////////////////////////////////////////////////
			if(refresh || this.paths.x() == 0)
				await this.PopulateRootAsync();
			// The cache is seeded on first use and on refresh; a cache hit ends resolution without
			// any request.
			this.LookupCachedId(path, result);
			if(result.F() == 0) {
				TextBuffer directory = new TextBuffer(), fileName = new TextBuffer(), candidate = new TextBuffer();

				// On a miss, J fills directory and fileName from path and the directory is
				// resolved first, recursing toward a cached ancestor. For example, '/a/b/c' with
				// only '/' cached lists '/' to find '/a', then '/a' to find '/a/b', then '/a/b' to
				// find the file.
				ComponentSettings.J(path, directory, fileName, false);
				await this.ResolveAsync(directory.x(), result, false);

				if(result.F() > 0) {
					// With skipSearch set, result is left holding the parent directory's id.
					if(skipSearch)
						return;
					// The Drive search query selects the non-trashed children of the resolved
					// parent; queryParams is cleared first so no earlier parameter goes with it.
					TextBuffer query = new TextBuffer();
					this.queryParams.Clear();
					query.L('\'');
					query.x(result.x());
					query.x("' in parents and trashed=false");
					await this.k("q", query.x());
					found = false;
					// Pages are fetched while W of resourceMarker is above zero and no match was
					// found. Every child seen, matching or not, is cached as directory plus '/'
					// plus its name, so later lookups of its siblings hit the cache.
					do {
						await this.ListResources();
						for(int index = 0; index < this.eij.Count; index++) {
							item = (DriveFileEntry)(this.eij[index]);
							candidate.E(directory.x());
							candidate.L('/');
							candidate.x(item.name);
							this.CachePath(candidate.x(), item.id);
							if(candidate.mw(path)) {
								result.E(item.id);
								found = true;
								break;
							} // found it
						} // loop through objects
					} while(W(resourceMarker) > 0 && !found);
					// ExistsAsync relies on this ApiException with code 604 to report a missing
					// path.
					if(!found) {
						result.T();
						error = new TextBuffer();
						error.E("File not found: ");
						error.x(path);
						throw new ApiException(604, error.x());
					}
				} // looked at the entire dir and found it
			} // we don't know this path
		} // ResolvePathAsync

		////////////////////////////////////////////////////////////////////////
		private bool IsInMountPoint(string path) {
			// Scope 2 counts every path. Scope 3 counts a path only when the cached id of its
			// directory, with '/' put in front, matches the shared drive id through mw. Other
			// scopes give false.
			bool result = false;
			int mode = this.listScope;
			if(mode == 2) {
				result = true;
			} else if(mode == 3) {
				string rootId = getSharedDrive();
				if(W(rootId) > 0) {
					TextBuffer directory = new TextBuffer();
					TextBuffer buffer = new TextBuffer();
					ComponentSettings.J(path, directory, buffer, true);
					buffer.T();
					buffer.L('/');
					buffer.x(directory.x());
					directory.E(buffer.x());
					buffer.T();
					this.LookupCachedId(directory.x(), buffer);
					if(buffer.mw(rootId)) {
						result = true;
					}
				}
			}
			return result;
		} // IsInMountPoint

		////////////////////////////////////////////////////////////////////////
		async private Task RemovePathAsync(string path, bool recursive) {
			TextBuffer id = new TextBuffer();
			await this.ResolveAsync(path, id, false);
			if(id.F() > 0) {
				// Items under the mount point go through eA and others through c. Uncache runs
				// only after that call returns, so a failure leaves the cached pair in place.
				if(this.IsInMountPoint(path)) {
					await this.eA(id.x());
				}
				else
					await this.c(id.x());
				this.Uncache(path, recursive);
			} // folder exists
		} // RemovePathAsync

		////////////////////////////////////////////////////////////////////////
		async public Task DeleteAsync(string path) {
			// Only the exact path is passed to Uncache here, unlike DeleteFolderAsync, which also
			// handles cached entries matched by mO.
			await this.RemovePathAsync(path, false);
		} // DeleteAsync

		////////////////////////////////////////////////////////////////////////
		async public Task ListDirectoryAsync(string path) {
			TextBuffer id = new TextBuffer();
			await this.ResolveAsync(path, id, false);
			if(id.F() > 0) {
				await this.DownloadFile(id.x(), "");
			}
		} // ListDirectoryAsync

		////////////////////////////////////////////////////////////////////////
		async public Task<bool> ExistsAsync(string path) {
			TextBuffer id = new TextBuffer();
			try {
				// A missing path throws ApiException, which is swallowed here and leaves id unset,
				// so the result is false; any other exception propagates.
				await this.ResolveAsync(path, id, false);
			}
			catch(ApiException) {
			}
			return id.F() > 0;
		} // ExistsAsync

		////////////////////////////////////////////////////////////////////////
		async public Task PurgeAsync(string path) {
			TextBuffer id = new TextBuffer();
			TextBuffer query;

			// IsBusy covers only the resolution step; the child listing below runs after it is
			// already false.
			try {
				this.IsBusy = true;
				await this.ResolveAsync(path, id, false);
			}
			finally {
				IsBusy = false;
			}

			if(id.F() > 0) {
				query = new TextBuffer();
				this.queryParams.Clear();
				query.L('\'');
				query.x(id.x());
				query.x("' in parents and trashed=false");
				await this.k("q", query.x());
				// Pages of children are fetched until W of resourceMarker is no longer above zero;
				// nothing from the pages is read in this method.
				do {
					await this.ListResources();
				} while(W(resourceMarker) > 0);
			}
		}	// PurgeAsync

		////////////////////////////////////////////////////////////////////////
		public async Task MoveAsync(string source, string destination) {
			string newId;
			TextBuffer id = new TextBuffer();
			await this.ResolveAsync(source, id, false);
			if(id.F() > 0) {
				DriveFileEntry entry = new DriveFileEntry();
				TextBuffer path = new TextBuffer();
				// w receives destination as given, not a resolved id, and its result is used for
				// the metadata fetch with fields '*'.
				newId = await this.w(destination, id.x());
				await y(newId, "*", entry);
				path.E(source);
				path.L('/');
				path.x(entry.name);
				this.CachePath(path.x(), entry.id);
			} // folder exists
		} // MoveAsync

		////////////////////////////////////////////////////////////////////////
		async public Task DeleteFolderAsync(string path) {
			await this.RemovePathAsync(path, true);
		} // DeleteFolderAsync

		////////////////////////////////////////////////////////////////////////
		async public Task RenameAsync(string path, string newName) {
			DriveFileEntry entry;
			TextBuffer id = new TextBuffer(), directory = new TextBuffer(), fileName = new TextBuffer();
			await this.ResolveAsync(path, id, false);
			if(id.F() > 0) {
				entry = new DriveFileEntry();
				// The full metadata is fetched and given the new name, then placed as the only
				// entry in eij before eq is called with its id.
				await this.y(id.x(), "*", entry);
				entry.name = newName;
				eij.Clear();
				eij.Add(entry);
				await this.eq(entry.id);
				// Only the old path goes through Uncache; the new cache key is built from the old
				// path's directory and the new name.
				this.Uncache(path, false);
				ComponentSettings.J(path, directory, fileName, false);
				directory.L('/');
				directory.x(entry.name);
				this.CachePath(directory.x(), entry.id);
			} // found it
		} // RenameAsync

		////////////////////////////////////////////////////////////////////////
		async public Task UploadAsync(string folder, string localFile) {
			DriveFileEntry parent, uploaded;
			string newId;
			TextBuffer folderId = new TextBuffer(), path;
			this.q(true);
			this.iet = 5242880;
			await this.ResolveAsync(folder, folderId, false);
			if(folderId.F() > 0) {
				parent = new DriveFileEntry();
				uploaded = new DriveFileEntry();
				path = new TextBuffer();
				// eij is emptied so that parent, carrying the folder id in parents, is the only
				// entry when H runs. It is emptied again afterwards so later calls do not see it.
				eij.Clear();
				parent.parents = folderId.x();
				this.eij.Add(parent);
				newId = await this.H(localFile, "");
				eij.Clear();
				await this.y(newId, "*", uploaded);
				path.E(folder);
				path.L('/');
				path.x(uploaded.name);
				this.CachePath(path.x(), uploaded.id);
			} // folder exists
		} // UploadAsync

		////////////////////////////////////////////////////////////////////////
		async public Task CopyAsync(string source, string destination) {
			TextBuffer sourceId = new TextBuffer(), targetId = new TextBuffer();
			string newId;
			TextBuffer directory, fileName;
			await this.ResolveAsync(source, sourceId, false);
			if(sourceId.F() > 0) {
				directory = new TextBuffer();
				fileName = new TextBuffer();
				ComponentSettings.J(destination, directory, fileName, false);
				directory.O("/%s", new object[] { directory.x() });
				// The target folder's id goes to L together with the source id and fileName. The
				// returned id is cached under the full destination only when W reports it above
				// zero.
				await this.ResolveAsync(directory.x(), targetId, false);
				newId = await this.L(sourceId.x(), fileName.x(), targetId.x());
				if(W(newId) > 0)
					this.CachePath(destination, newId);
			}
		} // CopyAsync

	} // DriveFileSystem
} // CloudStorage
