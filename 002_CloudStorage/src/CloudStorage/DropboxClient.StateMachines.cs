/*
 * Holds the DropboxClient's asynchronous operations (delete, download, account load, folder
 * listing and resource lookups) as hand-built state machines driven by AsyncTaskMethodBuilder.
 * Each machine builds request text from Path through Owner's helpers, then awaits a fixed sequence
 * of Owner calls against public Dropbox API endpoints. State is -1 while running, a step number
 * while suspended at that await, and -2 once finished. The multi-step machines share one pattern:
 * each await is guarded by "if (num < 0)" and followed by an Advance call, so a resumed MoveNext
 * skips straight to the step it stopped at. Results and errors go to Builder; Owner's own fields
 * carry everything else.
 */
namespace CloudStorage {
	internal partial class DropboxClient : DriveClientBase, IFileOperations, IEventSource, IStorageClient {
		private sealed partial class DeleteStateMachine : System.Runtime.CompilerServices.IAsyncStateMachine {
			/// <summary>
			/// Runs from the top on first entry (State is -1) and again after each suspension with
			/// State set to the awaited step. It awaits five calls in order and only then completes
			/// the task.
			/// </summary>
			void System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext() {
				int num = State;
				try {
					System.Runtime.CompilerServices.TaskAwaiter current = default(System.Runtime.CompilerServices.TaskAwaiter);
					if (num < 0) {
						args = new TextBuffer();
						Owner.V("Resource", Path, true, true, true, false, false, args);
						((DriveClientBase)Owner).v();
						// The calls from ebf.pY through ebf.pD bracket the keyed calls below, and
						// the text from ebf.J becomes the body of the final M request. Their order
						// matters, because J is read only after pD.
						current = Owner.ebf.pY().GetAwaiter();
					}
					// Trace on resume at step 2: num is 2, so the guarded blocks before it are
					// skipped, Advance(0) and Advance(1) return true without work, and Advance(2)
					// restores the saved awaiter and resets num to -1 so the rest runs normally.
					if (!Advance(0, ref num, ref current)) {
						return;
					}
					if (num < 0) {
						current = Owner.c("path", args.x()).GetAwaiter();
					}
					if (!Advance(1, ref num, ref current)) {
						return;
					}
					if (num < 0) {
						current = Owner.n("parent_rev", Owner.C.x(), 2).GetAwaiter();
					}
					if (!Advance(2, ref num, ref current)) {
						return;
					}
					if (num < 0) {
						current = Owner.ebf.pD().GetAwaiter();
					}
					if (!Advance(3, ref num, ref current)) {
						return;
					}
					if (num < 0) {
						// Owner.a picks the endpoint. When it is true the item is removed with
						// files/permanently_delete; otherwise files/delete_v2 is used.
						current = Owner.M(Owner.a ? "https://api.dropboxapi.com/2/files/permanently_delete" : "https://api.dropboxapi.com/2/files/delete_v2", 2, Owner.ebf.J()).GetAwaiter();
					}
					if (!Advance(4, ref num, ref current)) {
						return;
					}
				}catch(System.Exception exception) {
					// On any failure, including one rethrown by GetResult, the machine is marked
					// finished, releases its buffer and faults the task instead of letting the
					// exception escape MoveNext.
					State = -2;
					args = null;
					Builder.SetException(exception);
					return;
				}
				State = -2;
				args = null;
				Builder.SetResult();
			}
			/// <summary>
			/// Returns true when the caller may continue past this step and false when MoveNext
			/// must return because an await is pending. When num equals step, this is the resume
			/// point: the awaiter saved in the field is restored and State goes back to -1. A
			/// positive num for a different step means the machine is resuming further on, so this
			/// step is skipped without calling GetResult.
			/// </summary>
			private bool Advance(int step, ref int num, ref System.Runtime.CompilerServices.TaskAwaiter current) {
				if (num == step) {
					current = awaiter;
					awaiter = default(System.Runtime.CompilerServices.TaskAwaiter);
					State = num = -1;
				} else if (num >= 0) {
					return true;
				} else if (!current.IsCompleted) {
					State = num = step;
					awaiter = current;
					DeleteStateMachine stateMachine = this;
					// The builder calls MoveNext again once current completes. State already holds
					// step, so that call resumes here.
					Builder.AwaitUnsafeOnCompleted(ref current, ref stateMachine);
					return false;
				}
				// GetResult rethrows the awaited task's exception, which sends control to
				// MoveNext's catch block.
				current.GetResult();
				return true;
			}
			/// <summary>
			/// Left empty because the machine is a class, so the builder already holds a reference
			/// to it and there is nothing to box or relink.
			/// </summary>
			void System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(System.Runtime.CompilerServices.IAsyncStateMachine param0) {
			}
		}
		/// <summary>
		/// Looks up the resource first, then decides between three request routes. It zips a
		/// folder, exports or downloads a file, or fetches a thumbnail or preview, based on listing
		/// and Owner.ecy.
		/// </summary>
		private sealed class DownloadStateMachine : System.Runtime.CompilerServices.IAsyncStateMachine {
			public int State;
			public System.Runtime.CompilerServices.AsyncTaskMethodBuilder Builder;
			public string Path;
			public DropboxClient Owner;
			private TextBuffer args;
			/// <summary>
			/// Filled by Owner.U and read afterwards for AttemptCount and FileId.
			/// </summary>
			private UploadSession listing;
			/// <summary>
			/// Kept as fields rather than locals so the branch decisions made before the first
			/// suspension still hold after a resume.
			/// </summary>
			private bool isFolder;
			private bool hasChildren;
			private TextBuffer tempPath;
			private TextBuffer tempParent;
			/// <summary>
			/// Copy of Owner.ecy taken just before the switch. A resume at steps 8 to 10 re-enters
			/// the same case even if ecy has changed while the request was pending.
			/// </summary>
			private int switchState;
			private System.Runtime.CompilerServices.TaskAwaiter awaiter;
			void System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext() {
				int num = State;
				try {
					System.Runtime.CompilerServices.TaskAwaiter current = default(System.Runtime.CompilerServices.TaskAwaiter);
					if (num < 0) {
						args = new TextBuffer();
						Owner.V("Resource", Path, true, true, true, true, false, args);
						listing = new UploadSession();
						current = Owner.U(args.x(), listing).GetAwaiter();
					}
					if (!Advance(0, ref num, ref current)) {
						return;
					}
					if (num < 0) {
						// An AttemptCount of exactly 1 marks the resource as a folder. Any other
						// count, including 0, takes the file route.
						isFolder = listing.AttemptCount() == 1;
						// Folder downloads are refused with code 607 unless Owner.ect is set, and
						// this happens before any request text is built.
						if(isFolder && !Owner.ect) throw new ApiException(607, "The AllowDownloadFolders configuration setting must be enabled before attempting to download a folder resource.");
						// Only files can get true here, and only when Owner.W returns a positive
						// value for the FileId. The flag later selects files/export over
						// files/download.
						hasChildren = !isFolder && ((ComponentCore) Owner).W(listing.FileId()) > 0;
						((DriveClientBase)Owner).v();
						current = Owner.ebf.pY().GetAwaiter();
					}
					if (!Advance(1, ref num, ref current)) {
						return;
					}
					if (num < 0) {
						current = Owner.c("path", args.x()).GetAwaiter();
					}
					if (!Advance(2, ref num, ref current)) {
						return;
					}
					// The format, mode and size block runs only for a file when ecy is 1, or when
					// resuming at one of its own steps 3 to 5. For example, ecy 0 or a folder
					// skips straight to step 6.
					if ((num >= 3 && num <= 5) || (num < 0 && !isFolder && Owner.ecy == 1)) {
						if (num < 0) {
							Owner.D(Owner.edl, args);
							current = Owner.c("format", args.x()).GetAwaiter();
						}
						if (!Advance(3, ref num, ref current)) {
							return;
						}
						if (num < 0) {
							Owner.K(Owner.edm, args);
							current = Owner.c("mode", args.x()).GetAwaiter();
						}
						if (!Advance(4, ref num, ref current)) {
							return;
						}
						if (num < 0) {
							Owner.I(Owner.edn, args);
							current = Owner.c("size", args.x()).GetAwaiter();
						}
						if (!Advance(5, ref num, ref current)) {
							return;
						}
					}
					if (num < 0) {
						current = Owner.ebf.pD().GetAwaiter();
					}
					if (!Advance(6, ref num, ref current)) {
						return;
					}
					if (num < 0) {
						// Unlike delete, the built text is handed to oQ under the name "arg", and
						// the later c call passes only the endpoint and a flag.
						Owner.oQ("arg", Owner.ebf.J());
					}
					// Folders always go to files/download_zip, whatever ecy is set to.
					if (isFolder) {
						if (num < 0) {
							current = Owner.c("https://content.dropboxapi.com/2/files/download_zip", false).GetAwaiter();
						}
						if (!Advance(7, ref num, ref current)) {
							return;
						}
					} else {
						if (num < 0) {
							// This extra step runs only for an exported file, when K is non-empty
							// and ifd is null. If the text from K.g does not already contain "."
							// followed by the FileId, that suffix is appended to K and passed to
							// the local file setting. For example, a FileId of abc adds ".abc".
							if (this.hasChildren && ((ComponentSettings)Owner).K.E() > 0 && Owner.ifd == null) {
								this.tempPath = new TextBuffer();
								tempParent = new TextBuffer();
								this.tempPath.E(".");
								this.tempPath.x(listing.FileId());
								this.tempPath.v();
								tempParent.E(((ComponentSettings)Owner).K.g());
								tempParent.v();
								if (!tempParent.mx(this.tempPath.x())) {
									((ComponentSettings)Owner).K.F(".");
									((ComponentSettings)Owner).K.F(listing.FileId());
									Owner.r(((ComponentSettings)Owner).K.g());
								}
								this.tempPath = null;
								tempParent = null;
							}
							switchState = Owner.ecy;
						}
						// Case 0 is a plain download or export, 1 a thumbnail and 2 a preview. Any
						// other value sends no request, and the task completes without error.
						switch(switchState) {
							case 0:
								if (num < 0) {
									// The second argument is the inverse of hasChildren: true for
									// files/download and false for files/export.
									current = Owner.c(this.hasChildren ? "https://content.dropboxapi.com/2/files/export" : "https://content.dropboxapi.com/2/files/download", !this.hasChildren).GetAwaiter();
								}
								if (!Advance(8, ref num, ref current)) {
									return;
								}
								break;
							case 1:
								if (num < 0) {
									current = Owner.c("https://content.dropboxapi.com/2/files/get_thumbnail", false).GetAwaiter();
								}
								if (!Advance(9, ref num, ref current)) {
									return;
								}
								break;
							case 2:
								if (num < 0) {
									current = Owner.c("https://content.dropboxapi.com/2/files/get_preview", false).GetAwaiter();
								}
								if (!Advance(10, ref num, ref current)) {
									return;
								}
								break;
						}
					}
				}catch(System.Exception exception) {
					State = -2;
					args = null;
					listing = null;
					Builder.SetException(exception);
					return;
				}
				State = -2;
				args = null;
				listing = null;
				Builder.SetResult();
			}
			private bool Advance(int step, ref int num, ref System.Runtime.CompilerServices.TaskAwaiter current) {
				if (num == step) {
					current = awaiter;
					awaiter = default(System.Runtime.CompilerServices.TaskAwaiter);
					State = num = -1;
				} else if (num >= 0) {
					return true;
				} else if (!current.IsCompleted) {
					State = num = step;
					awaiter = current;
					DownloadStateMachine stateMachine = this;
					Builder.AwaitUnsafeOnCompleted(ref current, ref stateMachine);
					return false;
				}
				current.GetResult();
				return true;
			}
			void System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(System.Runtime.CompilerServices.IAsyncStateMachine param0) {
			}
		}
		/// <summary>
		/// Loads the current account and then the space usage. Each response is handed to its own
		/// parser before the next request is sent.
		/// </summary>
		private sealed class AccountLoadStateMachine : System.Runtime.CompilerServices.IAsyncStateMachine {
			public int State;
			public System.Runtime.CompilerServices.AsyncTaskMethodBuilder Builder;
			public DropboxClient Owner;
			private System.Runtime.CompilerServices.TaskAwaiter awaiter;
			void System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext() {
				int num = State;
				try {
					try {
						System.Runtime.CompilerServices.TaskAwaiter current = default(System.Runtime.CompilerServices.TaskAwaiter);
						if (num < 0) {
							// IsHeaderReset stays true for the whole sequence. The finally below
							// clears it only when the machine ends, not while it is suspended.
							Owner.IsHeaderReset = true;
							Owner.wr();
							Owner.ecp.Reset();
							// HasPendingHeaders is set again before the second request, so each M
							// call starts with it true.
							Owner.HasPendingHeaders = true;
							// Both user endpoints are called with empty body text. The response is
							// then read through Owner.ecp, which was reset above.
							current = Owner.M("https://api.dropboxapi.com/2/users/get_current_account", 2, "").GetAwaiter();
						}
						if (!Advance(0, ref num, ref current)) {
							return;
						}
						if (num < 0) {
							current = Owner.mJ(Owner.ecp).GetAwaiter();
						}
						if (!Advance(1, ref num, ref current)) {
							return;
						}
						if (num < 0) {
							Owner.HasPendingHeaders = true;
							current = Owner.M("https://api.dropboxapi.com/2/users/get_space_usage", 2, "").GetAwaiter();
						}
						if (!Advance(2, ref num, ref current)) {
							return;
						}
						if (num < 0) {
							current = Owner.ParseAllocationAsync(Owner.ecp).GetAwaiter();
						}
						if (!Advance(3, ref num, ref current)) {
							return;
						}
					}finally {
						// While suspended, num holds a step number of 0 or more, so the flag
						// survives the await. It is cleared on completion or on a thrown
						// exception, because num is -1 at both points.
						if (num < 0) {
							Owner.IsHeaderReset = false;
						}
					}
				}catch(System.Exception exception) {
					State = -2;
					Builder.SetException(exception);
					return;
				}
				State = -2;
				Builder.SetResult();
			}
			private bool Advance(int step, ref int num, ref System.Runtime.CompilerServices.TaskAwaiter current) {
				if (num == step) {
					current = awaiter;
					awaiter = default(System.Runtime.CompilerServices.TaskAwaiter);
					State = num = -1;
				} else if (num >= 0) {
					return true;
				} else if (!current.IsCompleted) {
					State = num = step;
					awaiter = current;
					AccountLoadStateMachine stateMachine = this;
					Builder.AwaitUnsafeOnCompleted(ref current, ref stateMachine);
					return false;
				}
				current.GetResult();
				return true;
			}
			void System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(System.Runtime.CompilerServices.IAsyncStateMachine param0) {
			}
		}
		/// <summary>
		/// Builds list-folder arguments and requests the folder's latest cursor. It then stores
		/// that cursor through Owner.T, or an empty string when none is found.
		/// </summary>
		private sealed class ListFolderStateMachine : System.Runtime.CompilerServices.IAsyncStateMachine {
			public int State;
			public System.Runtime.CompilerServices.AsyncTaskMethodBuilder Builder;
			public string Path;
			public DropboxClient Owner;
			private TextBuffer args;
			private TextBuffer cursorArgs;
			private bool cursorFound;
			private System.Runtime.CompilerServices.TaskAwaiter awaiter;
			private System.Runtime.CompilerServices.TaskAwaiter<bool> boolAwaiter;
			void System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext() {
				int num = State;
				try {
					System.Runtime.CompilerServices.TaskAwaiter current = default(System.Runtime.CompilerServices.TaskAwaiter);
					if (num < 0) {
						args = new TextBuffer();
						Owner.V("FolderResource", Path, true, true, true, false, true, args);
						cursorArgs = new TextBuffer();
						// The two pieces join into files/list_folder/get_latest_cursor, which is
						// used as the endpoint at step 7.
						cursorArgs.E("https://api.dropboxapi.com/2/files/list_folder");
						cursorArgs.x("/get_latest_cursor");
						((DriveClientBase)Owner).v();
						current = Owner.ebf.pY().GetAwaiter();
					}
					if (!Advance(0, ref num, ref current)) {
						return;
					}
					if (num < 0) {
						current = Owner.c("path", args.x()).GetAwaiter();
					}
					if (!Advance(1, ref num, ref current)) {
						return;
					}
					if (num < 0) {
						// Owner.i, Owner.t and Owner.ecz supply the recursive, include_deleted and
						// include_mounted_folders flags, in that order.
						current = Owner.J("recursive", Owner.i).GetAwaiter();
					}
					if (!Advance(2, ref num, ref current)) {
						return;
					}
					if (num < 0) {
						current = Owner.J("include_deleted", Owner.t).GetAwaiter();
					}
					if (!Advance(3, ref num, ref current)) {
						return;
					}
					if (num < 0) {
						current = Owner.J("include_mounted_folders", Owner.ecz).GetAwaiter();
					}
					if (!Advance(4, ref num, ref current)) {
						return;
					}
					// A limit is added only when Owner.eda is positive. For example, eda 0 omits
					// it, and eda 500 sends a limit of 500. A resume at step 5 re-enters
					// regardless.
					if (num == 5 || (num < 0 && Owner.eda > 0)) {
						if (num < 0) {
							current = Owner.F("limit", Owner.eda).GetAwaiter();
						}
						if (!Advance(5, ref num, ref current)) {
							return;
						}
					}
					if (num < 0) {
						current = Owner.ebf.pD().GetAwaiter();
					}
					if (!Advance(6, ref num, ref current)) {
						return;
					}
					if (num < 0) {
						current = Owner.M(cursorArgs.x(), 2, Owner.ebf.J()).GetAwaiter();
					}
					if (!Advance(7, ref num, ref current)) {
						return;
					}
					System.Runtime.CompilerServices.TaskAwaiter<bool> found;
					// This await returns a bool, so it uses boolAwaiter and its own inline resume
					// code at step 8 instead of Advance, which handles only non-generic awaiters.
					if (num == 8) {
						found = boolAwaiter;
						boolAwaiter = default(System.Runtime.CompilerServices.TaskAwaiter<bool>);
						State = num = -1;
					} else {
						found = Owner.I("/json/cursor").GetAwaiter();
						if (!found.IsCompleted) {
							State = num = 8;
							boolAwaiter = found;
							ListFolderStateMachine stateMachine = this;
							Builder.AwaitUnsafeOnCompleted(ref found, ref stateMachine);
							return;
						}
					}
					this.cursorFound = found.GetResult();
					// A found "/json/cursor" passes the value from Owner.c() on to T. Otherwise T
					// receives an empty string.
					Owner.T(this.cursorFound ? Owner.c() : "");
				}catch(System.Exception exception) {
					State = -2;
					args = null;
					cursorArgs = null;
					Builder.SetException(exception);
					return;
				}
				State = -2;
				args = null;
				cursorArgs = null;
				Builder.SetResult();
			}
			private bool Advance(int step, ref int num, ref System.Runtime.CompilerServices.TaskAwaiter current) {
				if (num == step) {
					current = awaiter;
					awaiter = default(System.Runtime.CompilerServices.TaskAwaiter);
					State = num = -1;
				} else if (num >= 0) {
					return true;
				} else if (!current.IsCompleted) {
					State = num = step;
					awaiter = current;
					ListFolderStateMachine stateMachine = this;
					Builder.AwaitUnsafeOnCompleted(ref current, ref stateMachine);
					return false;
				}
				current.GetResult();
				return true;
			}
			void System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(System.Runtime.CompilerServices.IAsyncStateMachine param0) {
			}
		}
		/// <summary>
		/// Looks up one resource through Owner.S and then replaces Owner.ecq with just that result.
		/// It reports every field of the result through FireResourceList.
		/// </summary>
		private sealed class FetchResourceStateMachine : System.Runtime.CompilerServices.IAsyncStateMachine {
			public int State;
			public System.Runtime.CompilerServices.AsyncTaskMethodBuilder Builder;
			public string Path;
			public DropboxClient Owner;
			private TextBuffer args;
			private UploadSession result;
			private System.Runtime.CompilerServices.TaskAwaiter awaiter;
			void System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext() {
				int num = State;
				try {
					System.Runtime.CompilerServices.TaskAwaiter current;
					// With only one await there is no Advance helper: state 0 means resuming, and
					// any other value means a first run.
					if(num != 0) {
						args = new TextBuffer();
						Owner.V("Resource", Path, true, true, true, true, false, args);
						result = new UploadSession();
						current = Owner.S(args.x(), result).GetAwaiter();
						if (!current.IsCompleted) {
							State = num = 0;
							awaiter = current;
							FetchResourceStateMachine stateMachine = this;
							Builder.AwaitUnsafeOnCompleted(ref current, ref stateMachine);
							return;
						}
					} else {
						current = awaiter;
						awaiter = default(System.Runtime.CompilerServices.TaskAwaiter);
						State = num = -1;
					}
					current.GetResult();
					// The list is cleared first, so after a successful lookup it always holds
					// exactly this one result. If S fails, this is skipped and ecq keeps its old
					// contents.
					Owner.ecq.Clear();
					Owner.ecq.Add(result);
					Owner.FireResourceList(result.RevText(), result.ServerPath(), result.SessionId(), result.AttemptCount(), result.ClientModified(), result.SessionOffset(), result.ChunkIndex(), result.ErrorText(), result.RootPath(), result.IsFinal());
				}catch(System.Exception exception) {
					State = -2;
					args = null;
					result = null;
					Builder.SetException(exception);
					return;
				}
				State = -2;
				args = null;
				result = null;
				Builder.SetResult();
			}
			void System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(System.Runtime.CompilerServices.IAsyncStateMachine param0) {
			}
		}
		/// <summary>
		/// Builds folder arguments and awaits Owner.u with mode 0. There is no other work, so the
		/// task's outcome is just u's outcome.
		/// </summary>
		private sealed class FolderCheckStateMachine : System.Runtime.CompilerServices.IAsyncStateMachine {
			public int State;
			public System.Runtime.CompilerServices.AsyncTaskMethodBuilder Builder;
			public string Path;
			public DropboxClient Owner;
			private TextBuffer args;
			private System.Runtime.CompilerServices.TaskAwaiter awaiter;
			void System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext() {
				int num = State;
				try {
					System.Runtime.CompilerServices.TaskAwaiter current;
					if(num != 0) {
						args = new TextBuffer();
						Owner.V("FolderResource", Path, true, true, true, false, true, args);
						current = Owner.u(0, args.x(), "").GetAwaiter();
						if (!current.IsCompleted) {
							State = num = 0;
							awaiter = current;
							FolderCheckStateMachine stateMachine = this;
							Builder.AwaitUnsafeOnCompleted(ref current, ref stateMachine);
							return;
						}
					} else {
						current = awaiter;
						awaiter = default(System.Runtime.CompilerServices.TaskAwaiter);
						State = num = -1;
					}
					current.GetResult();
				}catch(System.Exception exception) {
					State = -2;
					args = null;
					Builder.SetException(exception);
					return;
				}
				State = -2;
				args = null;
				Builder.SetResult();
			}
			void System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(System.Runtime.CompilerServices.IAsyncStateMachine param0) {
			}
		}
		/// <summary>
		/// Does the same as the folder check above except that Owner.u is called with mode 1.
		/// </summary>
		private sealed class FolderFetchStateMachine : System.Runtime.CompilerServices.IAsyncStateMachine {
			public int State;
			public System.Runtime.CompilerServices.AsyncTaskMethodBuilder Builder;
			public string Path;
			public DropboxClient Owner;
			private TextBuffer args;
			private System.Runtime.CompilerServices.TaskAwaiter awaiter;
			void System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext() {
				int num = State;
				try {
					System.Runtime.CompilerServices.TaskAwaiter current;
					if(num != 0) {
						args = new TextBuffer();
						Owner.V("FolderResource", Path, true, true, true, false, true, args);
						current = Owner.u(1, args.x(), "").GetAwaiter();
						if (!current.IsCompleted) {
							State = num = 0;
							awaiter = current;
							FolderFetchStateMachine stateMachine = this;
							Builder.AwaitUnsafeOnCompleted(ref current, ref stateMachine);
							return;
						}
					} else {
						current = awaiter;
						awaiter = default(System.Runtime.CompilerServices.TaskAwaiter);
						State = num = -1;
					}
					current.GetResult();
				}catch(System.Exception exception) {
					State = -2;
					args = null;
					Builder.SetException(exception);
					return;
				}
				State = -2;
				args = null;
				Builder.SetResult();
			}
			void System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(System.Runtime.CompilerServices.IAsyncStateMachine param0) {
			}
		}
		/// <summary>
		/// Uses the "FileResource" kind with its sixth V flag false and passes mode 2 to Owner.u.
		/// The one-await pattern is the same as the folder machines.
		/// </summary>
		private sealed class FileResourceStateMachine : System.Runtime.CompilerServices.IAsyncStateMachine {
			public int State;
			public System.Runtime.CompilerServices.AsyncTaskMethodBuilder Builder;
			public string Path;
			public DropboxClient Owner;
			private TextBuffer args;
			private System.Runtime.CompilerServices.TaskAwaiter awaiter;
			void System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext() {
				int num = this.State;
				try {
					System.Runtime.CompilerServices.TaskAwaiter current;
					if(num != 0) {
						args = new TextBuffer();
						Owner.V("FileResource", this.Path, true, true, true, false, false, args);
						current = Owner.u(2, args.x(), "").GetAwaiter();
						if (!current.IsCompleted) {
							this.State = num = 0;
							this.awaiter = current;
							FileResourceStateMachine stateMachine = this;
							Builder.AwaitUnsafeOnCompleted(ref current, ref stateMachine);
							return;
						}
					} else {
						current = this.awaiter;
						this.awaiter = default(System.Runtime.CompilerServices.TaskAwaiter);
						this.State = num = -1;
					}
					current.GetResult();
				}catch(System.Exception exception) {
					this.State = -2;
					args = null;
					Builder.SetException(exception);
					return;
				}
				this.State = -2;
				args = null;
				Builder.SetResult();
			}
			void System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(System.Runtime.CompilerServices.IAsyncStateMachine param0) {
			}
		}
		private sealed partial class CursorStateMachine : System.Runtime.CompilerServices.IAsyncStateMachine {
			/// <summary>
			/// As in the other machines, State, Builder, Path and Owner are set up before the first
			/// MoveNext. The private fields keep their values across suspensions.
			/// </summary>
			public int State;
			public System.Runtime.CompilerServices.AsyncTaskMethodBuilder Builder;
			public string Path;
			public DropboxClient Owner;
			private TextBuffer args;
			private bool includeHidden;
			private bool includeShared;
			private bool recursive;
			private bool force;
			private System.Runtime.CompilerServices.TaskAwaiter awaiter;
			/// <summary>
			/// Stores a suspended bool-returning await apart from awaiter, so the two awaiter types
			/// never share a field.
			/// </summary>
			private System.Runtime.CompilerServices.TaskAwaiter<bool> boolAwaiter;
		}
	}
}
