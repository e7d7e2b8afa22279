/*
 * Part of DriveClient2 that forwards listener events and runs the client's asynchronous operations
 * as hand-written IAsyncStateMachine classes, each driven by an AsyncTaskMethodBuilder held in its
 * builder field. Every machine keeps a state integer: -1 while running, a small non-negative
 * number while parked on an awaiter, and -2 once the task has completed or faulted. Each machine
 * reaches the owning DriveClient2 through its owner field, so the machines share the client's
 * fields. The largest machine routes named property get and set requests to owner fields, the auth
 * client or the base class. Other machines compose multi-step requests whose steps must complete
 * in a fixed order before the final call and result read.
 */
#pragma warning disable CS0067
#pragma warning disable CS0168
#pragma warning disable CS0219
#pragma warning disable CS0618
using System;
using System.Windows.Forms;
using System.Net.Sockets;
using System.Data;
using System.Runtime;
using System.ComponentModel.Design;
using System.Configuration.Assemblies;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Security.Permissions;
using System.Security.Cryptography;

namespace CloudStorage {
	internal partial class DriveClient2: DriveClientBase, IDriveListener, IEventSource, IStorageClient {
		/// <summary>
		/// Passes fragment progress to the listener only when one is attached; with no listener the
		/// event is dropped. The interrupt array goes by reference, so a value the listener writes
		/// into it is visible to the caller afterwards.
		/// </summary>
		public override void FireFragmentComplete(int fragmentNumber, int fragmentCount, bool[] interrupt) {
			if(listener != null) {
				listener.FireFragmentComplete(fragmentNumber, fragmentCount, interrupt);
			}
		}
		
		/// <summary>
		/// Raises one resource-list entry per call, forwarding every field unchanged when a
		/// listener is attached and doing nothing otherwise.
		/// </summary>
		public virtual void FireResourceList(string resourceId, string name, string path, string parentId, int resourceType, string createdTime, string modifiedTime, long size, string mimeType, bool deleted) {
			if(listener != null) {
				listener.FireResourceList(resourceId, name, path, parentId, resourceType, createdTime, modifiedTime, size, mimeType, deleted);
			}
		}
		
		/// <summary>
		/// These four private wrappers exist because a base-class member can only be reached with
		/// base. from code inside DriveClient2 itself; the nested state machines call them through
		/// owner to reach the base implementations.
		/// </summary>
		private System.Threading.Tasks.Task GetBaseTask() {return base.ConnectAsync();}
		private System.Threading.Tasks.Task<string> ReadPropertyAsync(CommandRequest request) {return base.ExecuteRequestAsync(request);}
		private void ApplyDownloadUrl(string url) {base.jQ(url);}
		private string GetBaseValue() {return base.df();}
		
		#region Async State Machines
		/// <summary>
		/// Awaits the base connect task and then calls ResetState on the owner. ResetState runs
		/// only if the connect task finished without an exception; a fault goes straight to the
		/// builder and state is left unreset.
		/// </summary>
		private sealed class BaseAwaitThenSyncStateMachine : IAsyncStateMachine {
			public int state;
			public AsyncTaskMethodBuilder builder;
			public DriveClient2 owner;
			private TaskAwaiter awaiter;
			public BaseAwaitThenSyncStateMachine() {
			}
			void IAsyncStateMachine.MoveNext() {
				int num = this.state;
				try {
					TaskAwaiter pending;
					// Any state other than 0 means a first entry, so the base task is started
					// here; state 0 means the machine was resumed after that task finished.
					if (num != 0) {
						pending = this.owner.GetBaseTask().GetAwaiter();
						if (!pending.IsCompleted) {
							// Storing the awaiter and state 0 before registering the continuation
							// lets the next MoveNext pick up exactly where this one stopped.
							this.state = num = 0;
							this.awaiter = pending;
							BaseAwaitThenSyncStateMachine machine = this;
							this.builder.AwaitUnsafeOnCompleted(ref pending, ref machine);
							return;
						}
					} else {
						pending = this.awaiter;
						this.awaiter = default(TaskAwaiter);
						this.state = num = -1;
					}
					// GetResult rethrows any exception from the awaited task so the catch below
					// can put it on the returned task.
					pending.GetResult();
					this.owner.ResetState();
				} catch (Exception ex) {
					this.state = -2;
					this.builder.SetException(ex);
					return;
				}
				this.state = -2;
				this.builder.SetResult();
			}
			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine) {
			}
		}

		/// <summary>
		/// Resolves one property request to a string result. A set returns an empty string, and a
		/// get returns the stored value or text produced by an awaited call. States 0 and 1 park on
		/// a plain TaskAwaiter and states 2 to 6 on a string awaiter, so resuming only needs the
		/// saved step number to choose the final read.
		/// </summary>
		private sealed class PropertyValueStateMachine : IAsyncStateMachine {
			public int state;
			public AsyncTaskMethodBuilder<string> builder;
			public CommandRequest reader;
			public DriveClient2 owner;
			/// <summary>
			/// The index and buffer fields keep values across awaits; only the two TextBuffer
			/// fields are read again after a resume.
			/// </summary>
			private int createdIndex;
			private int modifiedIndex;
			private TextBuffer subSitesBody;
			private TextBuffer usersGroupsBody;
			private string handlerValue;
			private string logLevelValue;
			private string defaultValue;
			private string otherValue;
			private TaskAwaiter subSitesAwaiter;
			private TaskAwaiter<string> stringAwaiter;
			public PropertyValueStateMachine() {
			}
			void IAsyncStateMachine.MoveNext() {
				int num = this.state;
				string result = null;
				try {
					// Step stays -1 when a branch fills result synchronously; in that case neither
					// switch below does anything and result is returned as set.
					int step = -1;
					TaskAwaiter pending = default(TaskAwaiter);
					TaskAwaiter<string> pendingText = default(TaskAwaiter<string>);
					PropertyValueStateMachine machine = this;
					switch (num) {
						// Resuming from a non-generic awaiter: the step number is restored so the
						// second switch knows which buffer to read.
						case 0:
						case 1:
							step = num;
							pending = this.subSitesAwaiter;
							this.subSitesAwaiter = default(TaskAwaiter);
							this.state = num = -1;
							break;
						// Resuming from a string awaiter; step 5 only occurs after the log-level
						// set has already awaited its first call.
						case 2:
						case 3:
						case 4:
						case 5:
						case 6:
							step = num;
							pendingText = this.stringAwaiter;
							this.stringAwaiter = default(TaskAwaiter<string>);
							this.state = num = -1;
							break;
						// The default case is the first entry. Matches picks a branch by name and
						// IsGet chooses between returning the stored value and storing
						// reader.GetValue().
						default:
							if (this.reader.Matches("ClientCreatedTime")) {
								if (this.reader.IsGet()) {
									result = this.owner.createdBy.GetValue();
								} else {
									this.owner.createdBy.SetValue(this.reader.GetValue());
									result = "";
								}
							} else if (this.reader.Matches("ClientModifiedTime")) {
								if (this.reader.IsGet()) {
									result = this.owner.lastModified.GetValue();
								} else {
									this.owner.lastModified.SetValue(this.reader.GetValue());
									result = "";
								}
							} else if (this.reader.Matches("CopyStatusUrl")) {
								if (this.reader.IsGet()) {
									result = this.owner.refreshToken.GetValue();
								} else {
									this.owner.refreshToken.SetValue(this.reader.GetValue());
									result = "";
								}
							} else if (this.reader.Matches("CopyToDrive") || this.reader.Matches("CopyToDocumentLibrary")) {
								if (this.reader.IsGet()) {
									result = this.owner.errorMessage.GetValue();
								} else {
									this.owner.errorMessage.SetValue(this.reader.GetValue());
									result = "";
								}
							} else if (this.reader.Matches("CreateLinkScope")) {
								if (this.reader.IsGet()) {
									result = this.owner.GetLinkScope();
								} else {
									this.owner.SetLinkScope(this.reader.GetValue());
									result = "";
								}
							} else if (this.reader.Matches("Endpoint") || this.reader.Matches("URL")) {
								if (this.reader.IsGet()) {
									result = this.owner.GetGraphBaseUrl();
								} else {
									this.owner.SetGraphBaseUrl(this.reader.GetValue());
									result = "";
								}
							} else if (this.reader.Matches("GroupId")) {
								if (this.reader.IsGet()) {
									result = this.owner.groupId.GetValue();
								} else {
									this.owner.groupId.SetValue(this.reader.GetValue());
									result = "";
								}
							} else if (this.reader.Matches("ListDrivesScope")) {
								if (this.reader.IsGet()) {
									// Integer properties are returned as decimal text and set
									// through GetIntValue.
									result = this.owner.GetListDrivesScope().ToString() ?? "";
								} else {
									this.owner.SetListDrivesScope(this.reader.GetIntValue());
									result = "";
								}
							} else if (this.reader.Matches("ListSharedResources")) {
								if (this.reader.IsGet()) {
									// Boolean properties come back as the literal text "True" or
									// "False".
									result = this.owner.isConnected ? "True" : "False";
								} else {
									this.owner.isConnected = this.reader.GetBoolValue();
									result = "";
								}
							} else if (this.reader.Matches("MaxResults")) {
								if (this.reader.IsGet()) {
									result = this.owner.GetMaxResults().ToString() ?? "";
								} else {
									this.owner.SetMaxResults(this.reader.GetIntValue());
									result = "";
								}
							} else if (this.reader.Matches("RelativePath")) {
								if (this.reader.IsGet()) {
									result = this.owner.rootItemId.GetValue();
								} else {
									this.owner.rootItemId.SetValue(this.reader.GetValue());
									result = "";
								}
							} else if (this.reader.Matches("RenameIfExists")) {
								if (this.reader.IsGet()) {
									result = this.owner.IsRenameOnConflict() ? "True" : "False";
								} else {
									this.owner.SetRenameOnConflict(this.reader.GetBoolValue());
									result = "";
								}
							} else if (this.reader.Matches("ResourceClientCreatedTime") && this.reader.IsGet()) {
								// The index must satisfy 0 <= index < GetDriveEntryCount(); with 3
								// entries, index 3 throws ApiException 605 before GetDriveEntry is
								// called.
								this.createdIndex = this.reader.GetIndex();
								if (this.createdIndex < 0 || !(this.createdIndex < this.owner.GetDriveEntryCount()))
									throw new ApiException(605, "Invalid index.");
								result = this.owner.GetDriveEntry(this.createdIndex).GetCreatedTime();
							} else if (this.reader.Matches("ResourceClientModifiedTime") && this.reader.IsGet()) {
								this.modifiedIndex = this.reader.GetIndex();
								if (this.modifiedIndex < 0 || !(this.modifiedIndex < this.owner.GetDriveEntryCount()))
									throw new ApiException(605, "Invalid index.");
								result = this.owner.GetDriveEntry(this.modifiedIndex).GetModifiedTime();
							} else if (this.reader.Matches("SiteId")) {
								if (this.reader.IsGet()) {
									result = this.owner.siteIdentifier.GetValue();
								} else {
									this.owner.siteIdentifier.SetValue(this.reader.GetValue());
									result = "";
								}
							} else if (this.reader.Matches("SubSites") && this.reader.IsGet()) {
								this.subSitesBody = new TextBuffer();
								pending = this.owner.ListSites(this.subSitesBody).GetAwaiter();
								step = 0;
							} else if (this.reader.Matches("UploadExpDate")) {
								if (this.reader.IsGet()) {
									result = this.owner.expirationDateTime.GetValue();
								} else {
									this.owner.expirationDateTime.SetValue(this.reader.GetValue());
									result = "";
								}
							} else if (this.reader.Matches("UsersGroups") && this.reader.IsGet()) {
								this.usersGroupsBody = new TextBuffer();
								pending = this.owner.ListGroups(this.usersGroupsBody).GetAwaiter();
								step = 1;
							} else if (this.reader.Matches("Range")) {
								if (this.reader.IsGet()) {
									result = this.owner.iew.GetValue();
								} else {
									// This and the next few setters pass GetRawValue rather than
									// GetValue to the owner field.
									this.owner.iew.SetValue(this.reader.GetRawValue());
									result = "";
								}
							} else if (this.reader.Matches("UserId")) {
								if (this.reader.IsGet()) {
									result = this.owner.userPrincipal.GetValue();
								} else {
									this.owner.userPrincipal.SetValue(this.reader.GetRawValue());
									result = "";
								}
							} else if (this.reader.Matches("SpecialFolders")) {
								if (this.reader.IsGet()) {
									result = this.owner.specialFolder.GetValue();
								} else {
									this.owner.specialFolder.SetValue(this.reader.GetRawValue());
									result = "";
								}
							} else if (this.reader.Matches("GetVersions")) {
								if (this.reader.IsGet()) {
									result = this.owner.getVersions ? "True" : "False";
								} else {
									this.owner.getVersions = this.reader.GetBoolValue();
									result = "";
								}
							} else if (this.reader.Matches("ResourceVersions") && this.reader.IsGet()) {
								result = this.owner.fileName.GetValue();
							} else if (this.reader.Matches("DeleteVersion")) {
								if (this.reader.IsGet()) {
									result = this.owner.driveType.GetValue();
								} else {
									this.owner.driveType.SetValue(this.reader.GetRawValue());
									result = "";
								}
							} else if (this.owner.authClient == null ? false : this.owner.authClient.HandlesProperty(this.reader)) {
								pendingText = this.owner.authClient.GetPropertyAsync(this.reader).GetAwaiter();
								step = 2;
							} else if (this.reader.Matches("LogLevel")) {
								// A LogLevel get is answered by the base class alone; a set goes
								// first to the auth client and then to the base class, in that
								// order.
								if (this.reader.IsGet()) {
									pendingText = this.owner.ReadPropertyAsync(this.reader).GetAwaiter();
									step = 3;
								} else {
									pendingText = this.owner.authClient.GetPropertyAsync(this.reader).GetAwaiter();
									step = 4;
								}
							} else {
								// Any name not matched above is handed to the base class, so
								// unknown names are not rejected here.
								pendingText = this.owner.ReadPropertyAsync(this.reader).GetAwaiter();
								step = 6;
							}
							// Only a pending awaiter parks the machine, and the step is saved as
							// the state; an already completed awaiter falls through to be read
							// immediately.
							if (step == 0 || step == 1) {
								if (!pending.IsCompleted) {
									this.state = num = step;
									this.subSitesAwaiter = pending;
									this.builder.AwaitUnsafeOnCompleted(ref pending, ref machine);
									return;
								}
							} else if (step >= 2 && !pendingText.IsCompleted) {
								this.state = num = step;
								this.stringAwaiter = pendingText;
								this.builder.AwaitUnsafeOnCompleted(ref pendingText, ref machine);
								return;
							}
							break;
					}
					// Second half of the log-level set: after the auth client's task finishes, its
					// string is discarded and the base-class call starts as step 5.
					if (step == 4) {
						pendingText.GetResult();
						pendingText = this.owner.ReadPropertyAsync(this.reader).GetAwaiter();
						step = 5;
						if (!pendingText.IsCompleted) {
							this.state = num = 5;
							this.stringAwaiter = pendingText;
							this.builder.AwaitUnsafeOnCompleted(ref pendingText, ref machine);
							return;
						}
					}
					// Reads the outcome of the last awaited call; step 4 never reaches here,
					// because it always turns into step 5 first.
					switch (step) {
						case 0:
							pending.GetResult();
							result = this.subSitesBody.GetValue();
							break;
						case 1:
							pending.GetResult();
							result = this.usersGroupsBody.GetValue();
							break;
						case 2:
							this.handlerValue = pendingText.GetResult();
							result = this.handlerValue;
							break;
						case 3:
							this.logLevelValue = pendingText.GetResult();
							result = this.logLevelValue;
							break;
						case 5:
							this.defaultValue = pendingText.GetResult();
							result = this.defaultValue;
							break;
						case 6:
							this.otherValue = pendingText.GetResult();
							result = this.otherValue;
							break;
					}
				} catch (Exception ex) {
					// Any exception, including ApiException 605 for a bad index, ends the machine
					// and faults the returned task instead of being thrown to the caller.
					this.state = -2;
					this.builder.SetException(ex);
					return;
				}
				this.state = -2;
				this.builder.SetResult(result);
			}
			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine) {
			}
		}

		/// <summary>
		/// Runs the operation that needs the ResumeURL value held in mimeType, then clears that
		/// value, expirationDateTime and the offset once it succeeds.
		/// </summary>
		private sealed class SetResumeUrlStateMachine : IAsyncStateMachine {
			public int state;
			public AsyncTaskMethodBuilder builder;
			public DriveClient2 owner;
			private TaskAwaiter awaiter;
			public SetResumeUrlStateMachine() {
			}
			void IAsyncStateMachine.MoveNext() {
				int num = this.state;
				try {
					TaskAwaiter pending;
					if (num != 0) {
						// oP is given the stored value and the message naming ResumeURL as
						// required, before any flag is changed.
						this.owner.oP(this.owner.mimeType.GetValue(), "ResumeURL must be set before calling this method.");
						// The chained assignment sets encodeQueryValues and useCustomBase to true,
						// and the next line copies that true into isResumable.
						this.owner.encodeQueryValues = this.owner.useCustomBase = true;
						this.owner.isResumable = this.owner.useCustomBase;
						pending = this.owner.T(this.owner.mimeType.GetValue(), 6, "", false).GetAwaiter();
						if (!pending.IsCompleted) {
							this.state = num = 0;
							this.awaiter = pending;
							SetResumeUrlStateMachine machine = this;
							this.builder.AwaitUnsafeOnCompleted(ref pending, ref machine);
							return;
						}
					} else {
						pending = this.awaiter;
						this.awaiter = default(TaskAwaiter);
						this.state = num = -1;
					}
					// The clearing below runs only after T completes without an exception; on
					// failure the stored value, expiry and offset stay as they were.
					pending.GetResult();
					this.owner.mimeType.Clear();
					this.owner.expirationDateTime.Clear();
					((ComponentSettings)this.owner).offset = 0L;
				} catch (Exception ex) {
					this.state = -2;
					this.builder.SetException(ex);
					return;
				}
				this.state = -2;
				this.builder.SetResult();
			}
			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine) {
			}
		}

		private sealed class BindResourceStateMachine : IAsyncStateMachine {
			public int state;
			public AsyncTaskMethodBuilder builder;
			public string name;
			public string value;
			public DriveClient2 owner;
			public BindResourceStateMachine() {
			}
			void IAsyncStateMachine.MoveNext() {
				try {
					this.owner.I(this.owner.driveItems, this.name, this.value, false);
				} catch (Exception ex) {
					this.state = -2;
					this.builder.SetException(ex);
					return;
				}
				this.state = -2;
				this.builder.SetResult();
			}
			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine) {
			}
		}

		/// <summary>
		/// Awaits authClient.M(true), then passes authClient.r() on to the base jQ through
		/// ApplyDownloadUrl. r is read only after M finishes.
		/// </summary>
		private sealed class RefreshStateMachine : IAsyncStateMachine {
			public int state;
			public AsyncTaskMethodBuilder builder;
			public DriveClient2 owner;
			private TaskAwaiter awaiter;
			public RefreshStateMachine() {
			}
			void IAsyncStateMachine.MoveNext() {
				int num = this.state;
				try {
					TaskAwaiter pending;
					if (num != 0) {
						pending = this.owner.authClient.M(true).GetAwaiter();
						if (!pending.IsCompleted) {
							this.state = num = 0;
							this.awaiter = pending;
							RefreshStateMachine machine = this;
							this.builder.AwaitUnsafeOnCompleted(ref pending, ref machine);
							return;
						}
					} else {
						pending = this.awaiter;
						this.awaiter = default(TaskAwaiter);
						this.state = num = -1;
					}
					pending.GetResult();
					this.owner.ApplyDownloadUrl(this.owner.authClient.r());
				} catch (Exception ex) {
					this.state = -2;
					this.builder.SetException(ex);
					return;
				}
				this.state = -2;
				this.builder.SetResult();
			}
			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine) {
			}
		}

		/// <summary>
		/// Checks that a resource is selected and that a new name or parent is given, then awaits
		/// CopyOrMoveItem with its third argument set to true.
		/// </summary>
		private sealed class RenameStateMachine : IAsyncStateMachine {
			public int state;
			public AsyncTaskMethodBuilder builder;
			public string parentId;
			public string newName;
			public DriveClient2 owner;
			private TaskAwaiter awaiter;
			public RenameStateMachine() {
			}
			void IAsyncStateMachine.MoveNext() {
				int num = this.state;
				try {
					TaskAwaiter pending;
					if (num != 0) {
						this.owner.RequireResourceSelected();
						// Throws 604 only when both values are null or zero length; newName
						// "a.txt" with a null parentId passes, and so does an empty newName with a
						// non-empty parentId.
						if ((this.newName == null || ((ComponentCore)this.owner).GetLength(this.newName) == 0) && (this.parentId == null || ((ComponentCore)this.owner).GetLength(this.parentId) == 0))
							throw new ApiException(604, "At least one of NewName or ParentId must be specified when calling this method.");
						pending = this.owner.CopyOrMoveItem(this.parentId, this.newName, true).GetAwaiter();
						if (!pending.IsCompleted) {
							this.state = num = 0;
							this.awaiter = pending;
							RenameStateMachine machine = this;
							this.builder.AwaitUnsafeOnCompleted(ref pending, ref machine);
							return;
						}
					} else {
						pending = this.awaiter;
						this.awaiter = default(TaskAwaiter);
						this.state = num = -1;
					}
					pending.GetResult();
				} catch (Exception ex) {
					this.state = -2;
					this.builder.SetException(ex);
					return;
				}
				this.state = -2;
				this.builder.SetResult();
			}
			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine) {
			}
		}

		/// <summary>
		/// Creates a folder under the selected item by running a fixed chain of eleven awaited
		/// steps and then returns the string read from the /json/id result.
		/// </summary>
		private sealed class CreateFolderStateMachine : IAsyncStateMachine {
			public int state;
			public AsyncTaskMethodBuilder<string> builder;
			public string folderName;
			public DriveClient2 owner;
			private TextBuffer childrenBody;
			private TaskAwaiter awaiter;
			public CreateFolderStateMachine() {
			}
			/// <summary>
			/// Maps a step number to the awaiter for that step. Steps 0 to 9 pass names and values
			/// to ebf, or to n for the two timestamps, and any other step runs the final M call
			/// with the children path and ebf.J().
			/// </summary>
			private TaskAwaiter StartStep(int step) {
				switch (step) {
					case 0:
						return this.owner.ebf.pY().GetAwaiter();
					case 1:
						return this.owner.ebf.J("@microsoft.graph.conflictBehavior", this.owner.renameOnConflict ? "rename" : "fail", 2).GetAwaiter();
					case 2:
						return this.owner.ebf.J("name", this.folderName, 2).GetAwaiter();
					case 3:
						return this.owner.ebf.r("fileSystemInfo").GetAwaiter();
					case 4:
						return this.owner.ebf.pY().GetAwaiter();
					case 5:
						return ((DriveClientBase)this.owner).n("createdDateTime", this.owner.createdBy.GetValue(), 2).GetAwaiter();
					case 6:
						return ((DriveClientBase)this.owner).n("lastModifiedDateTime", this.owner.lastModified.GetValue(), 2).GetAwaiter();
					case 7:
						return this.owner.ebf.pD().GetAwaiter();
					case 8:
						return this.owner.ebf.J("folder", "{}", 0).GetAwaiter();
					case 9:
						return this.owner.ebf.pD().GetAwaiter();
					default:
						return this.owner.M(this.childrenBody.GetValue(), 2, this.owner.ebf.J()).GetAwaiter();
				}
			}
			/// <summary>
			/// States 0 to 10 mean a resume on that step's awaiter; any other state is a first
			/// entry that validates the folder name and builds the path.
			/// </summary>
			void IAsyncStateMachine.MoveNext() {
				int num = this.state;
				string result;
				try {
					int step;
					TaskAwaiter pending;
					if (num < 0 || num > 10) {
						this.owner.oP(this.folderName, "FolderName must be specified when calling this method.");
						this.childrenBody = new TextBuffer();
						// The children path is built before any step runs, because the final step
						// reads it from the buffer.
						this.owner.BuildSelectedItemPath("children", "", this.childrenBody);
						this.owner.SetConflictBehavior();
						this.owner.v();
						step = 0;
						pending = this.StartStep(step);
					} else {
						step = num;
						pending = this.awaiter;
						this.awaiter = default(TaskAwaiter);
						this.state = num = -1;
					}
					// Each pass finishes the current step, stops after step 10, or starts the next
					// step. Parking saves the step as the state so a resume continues in this
					// loop.
					while (true) {
						if (!pending.IsCompleted) {
							this.state = num = step;
							this.awaiter = pending;
							CreateFolderStateMachine machine = this;
							this.builder.AwaitUnsafeOnCompleted(ref pending, ref machine);
							return;
						}
						pending.GetResult();
						if (step == 10)
							break;
						step++;
						// When neither createdBy nor lastModified has text, steps 3 to 7 are
						// skipped: with no timestamps the steps run 0, 1, 2, 8, 9, 10, and with
						// either one set they run 0 through 10.
						if (step == 3 && !(this.owner.createdBy.Length() > 0 || this.owner.lastModified.Length() > 0))
							step = 8;
						pending = this.StartStep(step);
					}
					// The id is read only after step 10's awaiter has completed.
					this.owner.J("/json/id");
					result = this.owner.c();
				} catch (Exception ex) {
					this.state = -2;
					// The buffer is released on both the failure and success paths so the finished
					// machine holds no path text.
					this.childrenBody = null;
					this.builder.SetException(ex);
					return;
				}
				this.state = -2;
				this.childrenBody = null;
				this.builder.SetResult(result);
			}
			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine) {
			}
		}

		/// <summary>
		/// Creates a sharing link for the selected item from its type and scope and returns the
		/// string read from /json/link/webUrl.
		/// </summary>
		private sealed class CreateLinkStateMachine : IAsyncStateMachine {
			public int state;
			public AsyncTaskMethodBuilder<string> builder;
			public bool viewOnly;
			public DriveClient2 owner;
			private TextBuffer linkBody;
			private TaskAwaiter awaiter;
			public CreateLinkStateMachine() {
			}
			/// <summary>
			/// Steps 0 to 3 supply the type ("view" when viewOnly is true, otherwise "edit") and
			/// the scope from linkScope; step 4 and above run the final M call on the createLink
			/// path.
			/// </summary>
			private TaskAwaiter StartStep(int step) {
				switch (step) {
					case 0:
						return this.owner.ebf.pY().GetAwaiter();
					case 1:
						return this.owner.ebf.J("type", this.viewOnly ? "view" : "edit", 2).GetAwaiter();
					case 2:
						return this.owner.ebf.J("scope", this.owner.linkScope.GetValue(), 2).GetAwaiter();
					case 3:
						return this.owner.ebf.pD().GetAwaiter();
					default:
						return this.owner.M(this.linkBody.GetValue(), 2, this.owner.ebf.J()).GetAwaiter();
				}
			}
			void IAsyncStateMachine.MoveNext() {
				int num = this.state;
				string result;
				try {
					int step;
					TaskAwaiter pending;
					// States outside 0 to 4 mean a first entry, which requires a selected resource
					// before the path is built.
					if (num < 0 || num > 4) {
						this.owner.RequireResourceSelected();
						this.linkBody = new TextBuffer();
						this.owner.BuildSelectedItemPath("createLink", "", this.linkBody);
						this.owner.v();
						step = 0;
						pending = this.StartStep(step);
					} else {
						step = num;
						pending = this.awaiter;
						this.awaiter = default(TaskAwaiter);
						this.state = num = -1;
					}
					// Runs steps 0 to 4 strictly in order, with no skipped steps, parking on any
					// step that has not yet completed.
					while (true) {
						if (!pending.IsCompleted) {
							this.state = num = step;
							this.awaiter = pending;
							CreateLinkStateMachine machine = this;
							this.builder.AwaitUnsafeOnCompleted(ref pending, ref machine);
							return;
						}
						pending.GetResult();
						if (step == 4)
							break;
						step++;
						pending = this.StartStep(step);
					}
					// The web URL is read only after the final request step has completed.
					this.owner.J("/json/link/webUrl");
					result = this.owner.c();
				} catch (Exception ex) {
					this.state = -2;
					this.linkBody = null;
					this.builder.SetException(ex);
					return;
				}
				this.state = -2;
				this.linkBody = null;
				this.builder.SetResult(result);
			}
			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine) {
			}
		}

		private sealed partial class PlaceholderStateMachine : IAsyncStateMachine {
			/// <summary>
			/// Holds the same kind of builder, owner, buffer and awaiter fields as the other
			/// machines that await a single task type.
			/// </summary>
			public int state;
			public AsyncTaskMethodBuilder builder;
			public DriveClient2 owner;
			private TextBuffer body;
			private TaskAwaiter awaiter;
			public PlaceholderStateMachine() {
			}
		}
		#endregion
	}
}
