/*
 * Async state machines carry out BoxApiClient operations. Most classes hold their inputs as public
 * fields. Their MoveNext methods check those inputs, build a request buffer or item, and then
 * await one or more Client calls in a fixed order. State is -1 while running, a step number while
 * suspended on the awaiter saved in the awaiter field, and -2 when finished; on resume the step is
 * read back from State, so the loop continues where it stopped. Machines set their request fields
 * to null when they end and complete the builder with SetResult or SetException, so any exception,
 * including one thrown before the first await, reaches the caller through the task.
 */
using System;
using System.Runtime.InteropServices;
using hg = System.Runtime.CompilerServices;
namespace CloudStorage {
	partial class BoxApiClient : DriveClientBase, IFileSource, IEventSource, IStorageClient {
		#pragma warning disable
		private sealed partial class FileLockCreator : hg::IAsyncStateMachine {
			/// <summary>
			/// Runs steps 0 to 8 against Client.ebf and Client, ending with the M call on the path
			/// built from FileId; a State of 0 to 8 means the machine is suspended after starting
			/// that step.
			/// </summary>
			void hg::IAsyncStateMachine.MoveNext() {
				int state = State;
				try {
					hg::TaskAwaiter awaiter1;
					BoxApiClient.FileLockCreator stateMachine;
					int step;
					// A State of 0 to 8 means a resume: the saved awaiter is taken back and
					// cleared, and State becomes -1 so the machine reads as running while it
					// continues.
					if (state >= 0 && state <= 8) {
						step = state;
						awaiter1 = awaiter;
						awaiter = default(hg::TaskAwaiter);
						State = state = -1;
					}
					else {
						// First run only: FileId goes through Client.k, and N is given an empty
						// suffix with FileId to fill request before any awaited call.
						Client.k("FileId", FileId, true, false, false);
						request = new TextBuffer();
						Client.N("", FileId, request);
						Client.v();
						step = 0;
						awaiter1 = Client.ebf.pY().GetAwaiter();
						if (!awaiter1.IsCompleted) {
							State = state = 0;
							awaiter = awaiter1;
							stateMachine = this;
							Builder.AwaitUnsafeOnCompleted<hg::TaskAwaiter, BoxApiClient.FileLockCreator>(ref awaiter1, ref stateMachine);
							return;
						}
					}
					// Each pass finishes the previous step's awaiter and then starts the next
					// step; GetResult rethrows a failed step's exception into the catch below.
					while (true) {
						awaiter1.GetResult();
						// Step 8 is the final M call, so finishing it ends the loop and the
						// machine.
						if (step == 8) {
							break;
						}
						step++;
						switch (step) {
							case 1: {
								awaiter1 = Client.ebf.r("lock").GetAwaiter();
								break;
							}
							case 2: {
								awaiter1 = Client.ebf.pY().GetAwaiter();
								break;
							}
							case 3: {
								awaiter1 = Client.c("type", "lock").GetAwaiter();
								break;
							}
							case 4: {
								awaiter1 = Client.n("expires_at", ExpiresAt, 2).GetAwaiter();
								break;
							}
							case 5: {
								// The value sent is the inverse of AllowDownload, so true here
								// sends false.
								awaiter1 = Client.J("is_download_prevented", !AllowDownload).GetAwaiter();
								break;
							}
							// pD runs twice, at steps 6 and 7, matching the two pY calls at steps
							// 0 and 2.
							case 6:
							case 7: {
								awaiter1 = Client.ebf.pD().GetAwaiter();
								break;
							}
							// Step 8 sends request.x() with code 5 and the text from
							// Client.ebf.J(), which is read only after steps 0 to 7 have run.
							default: {
								awaiter1 = Client.M(request.x(), 5, Client.ebf.J()).GetAwaiter();
								break;
							}
						}
						// An incomplete awaiter is saved with the step as State, so the next
						// MoveNext resumes the loop at the right case; returning here leaves the
						// builder to call back.
						if (!awaiter1.IsCompleted) {
							State = state = step;
							awaiter = awaiter1;
							stateMachine = this;
							Builder.AwaitUnsafeOnCompleted<hg::TaskAwaiter, BoxApiClient.FileLockCreator>(ref awaiter1, ref stateMachine);
							return;
						}
					}
				} catch (Exception exception) {
					// State -2 marks the machine finished, and request is dropped before the
					// exception is handed to the builder's task.
					State = -2;
					request = null;
					Builder.SetException(exception);
					return;
				}
				State = -2;
				request = null;
				Builder.SetResult();
			}
			/// <summary>
			/// Empty because the machine is a class: the builder keeps a reference to this same
			/// instance, so there is nothing to store.
			/// </summary>
			void hg::IAsyncStateMachine.SetStateMachine(hg::IAsyncStateMachine state) {
			}
		}

		/// <summary>
		/// Builds a MetadataSink from ResourceId, ParentId and Name and saves it with one awaited
		/// SaveResourceAsync call; State 0 means suspended on that call.
		/// </summary>
		private sealed class FolderCreator : hg::IAsyncStateMachine {
			public int State;
			public hg::AsyncTaskMethodBuilder Builder;
			public string ResourceId;
			public string ParentId;
			public string Name;
			public BoxApiClient Client;
			MetadataSink request;
			hg::TaskAwaiter awaiter;

			void hg::IAsyncStateMachine.MoveNext() {
				int state = State;
				try {
					hg::TaskAwaiter awaiter;
					if (state != 0) {
						Client.k("ResourceId", ResourceId, true, true, false);
						Client.k("ParentId", ParentId, false, true, true);
						request = new MetadataSink();
						request.M(ResourceId);
						// The value passed to ct is 0 when Client.RX(ResourceId) is true and 1
						// otherwise.
						request.ct(Client.RX(ResourceId) ? 0 : 1);
						// When Client.W(ParentId) is not above 0, the parent falls back to "d:0";
						// ResourceFetcher and CollectionItemLoader use the same default.
						request.cJ(Client.W(ParentId) > 0 ? ParentId : "d:0");
						request.cs(Name);
						// The second argument is true here, while CollectionItemLoader saves with
						// false.
						awaiter = Client.SaveResourceAsync(request, true).GetAwaiter();
						if (!awaiter.IsCompleted) {
							State = state = 0;
							this.awaiter = awaiter;
							BoxApiClient.FolderCreator stateMachine = this;
							Builder.AwaitUnsafeOnCompleted<hg::TaskAwaiter, BoxApiClient.FolderCreator>(ref awaiter, ref stateMachine);
							return;
						}
					}
					else {
						// Resume path: take back the saved awaiter and clear the field so it no
						// longer holds the finished task.
						awaiter = this.awaiter;
						this.awaiter = default(hg::TaskAwaiter);
						State = state = -1;
					}
					awaiter.GetResult();
				} catch (Exception exception1) {
					State = -2;
					request = null;
					Builder.SetException(exception1);
					return;
				}
				State = -2;
				request = null;
				Builder.SetResult();
			}

			void hg::IAsyncStateMachine.SetStateMachine(hg::IAsyncStateMachine _) {
			}
		}

		/// <summary>
		/// Checks the address read through Client.dmc with oP before anything is sent, awaits one M
		/// call with code 1 and an empty body, then runs CG.
		/// </summary>
		private sealed class UploadSessionResumer : hg::IAsyncStateMachine {
			public int State;
			public hg::AsyncTaskMethodBuilder Builder;
			public BoxApiClient Client;
			hg::TaskAwaiter awaiter;

			void hg::IAsyncStateMachine.MoveNext() {
				int state = State;
				try {
					hg::TaskAwaiter awaiter;
					if (state != 0) {
						Client.oP(Client.dmc.x(), "ResumeURL must be set before calling this method.");
						// isResumed is set before the request and is not reset if M or CG throws,
						// so the flag stays true after a failed resume.
						Client.isResumed = true;
						awaiter = Client.M(Client.dmc.x(), 1, "").GetAwaiter();
						if (!awaiter.IsCompleted) {
							State = state = 0;
							this.awaiter = awaiter;
							BoxApiClient.UploadSessionResumer stateMachine = this;
							Builder.AwaitUnsafeOnCompleted<hg::TaskAwaiter, BoxApiClient.UploadSessionResumer>(ref awaiter, ref stateMachine);
							return;
						}
					}
					else {
						awaiter = this.awaiter;
						this.awaiter = default(hg::TaskAwaiter);
						state = State = -1;
					}
					awaiter.GetResult();
					// CG runs only when the awaited request finished without throwing, since
					// GetResult above rethrows a failure.
					Client.CG();
				} catch (Exception exception1) {
					State = -2;
					Builder.SetException(exception1);
					return;
				}
				State = -2;
				Builder.SetResult();
			}

			void hg::IAsyncStateMachine.SetStateMachine(hg::IAsyncStateMachine _) {
			}
		}

		/// <summary>
		/// Sends a JSON body naming VersionId to the path built from FileId with the suffix
		/// "/versions/current", using code 2.
		/// </summary>
		private sealed class FileVersionPromoter : hg::IAsyncStateMachine {
			public int State;
			public hg::AsyncTaskMethodBuilder Builder;
			public string FileId;
			public string VersionId;
			public BoxApiClient Client;
			/// <summary>
			/// pathRequest holds the path and bodyRequest the JSON text; both are set to null when
			/// the machine ends on either path.
			/// </summary>
			TextBuffer pathRequest;
			TextBuffer bodyRequest;
			hg::TaskAwaiter awaiter;

			void hg::IAsyncStateMachine.MoveNext() {
				int state = State;
				try {
					hg::TaskAwaiter awaiter;
					if (state != 0) {
						Client.k("FileId", FileId, true, false, false);
						// Both inputs go through Client.k and Client.oP before either buffer is
						// built.
						Client.oP(VersionId, "VersionId must be specified when calling this method.");
						pathRequest = new TextBuffer();
						bodyRequest = new TextBuffer();
						Client.N("/versions/current", FileId, pathRequest);
						// VersionId is the single argument for the %s placeholder in the body
						// template.
						bodyRequest.O("{\"type\":\"file_version\",\"id\":\"%s\"}", new object[] {
							VersionId
						});
						awaiter = Client.M(pathRequest.x(), 2, bodyRequest.x()).GetAwaiter();
						if (!awaiter.IsCompleted) {
							State = state = 0;
							this.awaiter = awaiter;
							BoxApiClient.FileVersionPromoter stateMachine = this;
							Builder.AwaitUnsafeOnCompleted<hg::TaskAwaiter, BoxApiClient.FileVersionPromoter>(ref awaiter, ref stateMachine);
							return;
						}
					}
					else {
						awaiter = this.awaiter;
						this.awaiter = default(hg::TaskAwaiter);
						state = State = -1;
					}
					awaiter.GetResult();
				} catch (Exception exception1) {
					State = -2;
					pathRequest = null;
					bodyRequest = null;
					Builder.SetException(exception1);
					return;
				}
				State = -2;
				pathRequest = null;
				bodyRequest = null;
				Builder.SetResult();
			}

			void hg::IAsyncStateMachine.SetStateMachine(hg::IAsyncStateMachine _) {
			}
		}

		/// <summary>
		/// Writes the name and, only when ParentId is given, a parent object with an id, then sends
		/// the built text with code 2 to the path built from ResourceId.
		/// </summary>
		private sealed class ItemUpdater : hg::IAsyncStateMachine {
			public int State;
			public hg::AsyncTaskMethodBuilder Builder;
			public string ResourceId;
			public string ParentId;
			public string Name;
			public BoxApiClient Client;
			TextBuffer request;
			hg::TaskAwaiter awaiter;

			void hg::IAsyncStateMachine.MoveNext() {
				int state = State;
				try {
					hg::TaskAwaiter awaiter1;
					BoxApiClient.ItemUpdater stateMachine;
					int step;
					// States 0 to 7 mean a resume; step 7 is the final M call.
					if (state >= 0 && state <= 7) {
						step = state;
						awaiter1 = awaiter;
						awaiter = default(hg::TaskAwaiter);
						State = state = -1;
					}
					else {
						Client.k("ResourceId", ResourceId, true, true, false);
						Client.k("ParentId", ParentId, false, true, true);
						request = new TextBuffer();
						Client.N("", ResourceId, request);
						Client.v();
						step = 0;
						awaiter1 = Client.ebf.pY().GetAwaiter();
						if (!awaiter1.IsCompleted) {
							State = state = 0;
							awaiter = awaiter1;
							stateMachine = this;
							Builder.AwaitUnsafeOnCompleted<hg::TaskAwaiter, BoxApiClient.ItemUpdater>(ref awaiter1, ref stateMachine);
							return;
						}
					}
					while (true) {
						awaiter1.GetResult();
						if (step == 7) {
							break;
						}
						// After step 1 (the name), when Client.W(ParentId) is not above 0, the
						// machine jumps to step 6 and skips the parent block at steps 2 to 5. With
						// a ParentId the order is 0,1,2,3,4,5,6,7; without one it is 0,1,6,7.
						step = (step != 1 || Client.W(ParentId) > 0) ? step + 1 : 6;
						switch (step) {
							case 1: {
								awaiter1 = Client.n("name", Name, 2).GetAwaiter();
								break;
							}
							case 2: {
								awaiter1 = Client.ebf.r("parent").GetAwaiter();
								break;
							}
							case 3: {
								awaiter1 = Client.ebf.pY().GetAwaiter();
								break;
							}
							case 4: {
								// The id written comes from Client.RI(ParentId), not from ParentId
								// itself.
								awaiter1 = Client.c("id", Client.RI(ParentId)).GetAwaiter();
								break;
							}
							// Steps 5 and 6 both call pD: step 5 runs only with a parent, after
							// the pY of step 3, and step 6 always runs, after the pY of step 0.
							case 5:
							case 6: {
								awaiter1 = Client.ebf.pD().GetAwaiter();
								break;
							}
							default: {
								// When Client.s("{}", the text from Client.ebf.J()) returns 0, v
								// is called again and isActive is set before the request goes out.
								if (Client.s("{}", Client.ebf.J()) == 0) {
									Client.v();
									Client.isActive = true;
								}
								awaiter1 = Client.M(request.x(), 2, Client.ebf.J()).GetAwaiter();
								break;
							}
						}
						if (!awaiter1.IsCompleted) {
							State = state = step;
							awaiter = awaiter1;
							stateMachine = this;
							Builder.AwaitUnsafeOnCompleted<hg::TaskAwaiter, BoxApiClient.ItemUpdater>(ref awaiter1, ref stateMachine);
							return;
						}
					}
				} catch (Exception exception1) {
					State = -2;
					request = null;
					Builder.SetException(exception1);
					return;
				}
				State = -2;
				request = null;
				Builder.SetResult();
			}

			void hg::IAsyncStateMachine.SetStateMachine(hg::IAsyncStateMachine _) {
			}
		}

		/// <summary>
		/// Awaits one WriteStateAsync call for ResourceId, or for "d:0" when Client.W(ResourceId)
		/// is not above 0; the last k argument is true here, unlike in FolderCreator.
		/// </summary>
		private sealed class ResourceFetcher : hg::IAsyncStateMachine {
			public int State;
			public hg::AsyncTaskMethodBuilder Builder;
			public string ResourceId;
			public BoxApiClient Client;
			hg::TaskAwaiter awaiter;

			void hg::IAsyncStateMachine.MoveNext() {
				int state = State;
				try {
					hg::TaskAwaiter awaiter;
					if (state != 0) {
						Client.k("ResourceId", ResourceId, true, true, true);
						awaiter = Client.WriteStateAsync(Client.W(ResourceId) > 0 ? ResourceId : "d:0", true).GetAwaiter();
						if (!awaiter.IsCompleted) {
							State = state = 0;
							this.awaiter = awaiter;
							BoxApiClient.ResourceFetcher stateMachine = this;
							Builder.AwaitUnsafeOnCompleted<hg::TaskAwaiter, BoxApiClient.ResourceFetcher>(ref awaiter, ref stateMachine);
							return;
						}
					}
					else {
						awaiter = this.awaiter;
						this.awaiter = default(hg::TaskAwaiter);
						State = state = -1;
					}
					awaiter.GetResult();
				} catch (Exception exception1) {
					State = -2;
					Builder.SetException(exception1);
					return;
				}
				State = -2;
				Builder.SetResult();
			}

			void hg::IAsyncStateMachine.SetStateMachine(hg::IAsyncStateMachine _) {
			}
		}

		/// <summary>
		/// Passes 1 and ItemId to Client.k and awaits the result, with no checks of its own.
		/// </summary>
		private sealed class ItemRetriever : hg::IAsyncStateMachine {
			public int State;
			public hg::AsyncTaskMethodBuilder Builder;
			public string ItemId;
			public BoxApiClient Client;
			hg::TaskAwaiter awaiter;

			void hg::IAsyncStateMachine.MoveNext() {
				int state = State;
				try {
					hg::TaskAwaiter awaiter;
					if (state != 0) {
						awaiter = Client.k(1, ItemId).GetAwaiter();
						if (!awaiter.IsCompleted) {
							State = state = 0;
							this.awaiter = awaiter;
							BoxApiClient.ItemRetriever stateMachine = this;
							Builder.AwaitUnsafeOnCompleted<hg::TaskAwaiter, BoxApiClient.ItemRetriever>(ref awaiter, ref stateMachine);
							return;
						}
					}
					else {
						awaiter = this.awaiter;
						this.awaiter = default(hg::TaskAwaiter);
						State = state = -1;
					}
					awaiter.GetResult();
				} catch (Exception exception1) {
					State = -2;
					Builder.SetException(exception1);
					return;
				}
				State = -2;
				Builder.SetResult();
			}

			void hg::IAsyncStateMachine.SetStateMachine(hg::IAsyncStateMachine _) {
			}
		}

		/// <summary>
		/// Sends a request built from a method name, path and body to the Box API base address,
		/// then awaits up to two follow-up calls.
		/// </summary>
		private sealed class RequestSender : hg::IAsyncStateMachine {
			public int State;
			public hg::AsyncTaskMethodBuilder Builder;
			public string MethodName;
			public string Path;
			public string Body;
			public BoxApiClient Client;
			/// <summary>
			/// Code returned by Client.E for MethodName, with 1 as the second argument; it is kept
			/// in a field because it is used again for the awaited send.
			/// </summary>
			int methodCode;
			TextBuffer request;
			TextBuffer Parameters;
			hg::TaskAwaiter awaiter;

			void hg::IAsyncStateMachine.MoveNext() {
				int state = State;
				try {
					hg::TaskAwaiter awaiter;
					BoxApiClient.RequestSender stateMachine;
					int step;
					if (state >= 0 && state <= 2) {
						step = state;
						awaiter = this.awaiter;
						this.awaiter = default(hg::TaskAwaiter);
						State = state = -1;
					}
					else {
						this.methodCode = Client.E(MethodName, 1);
						// Only codes 1, 2, 3, 5 and 6 pass; any other code throws ApiException 202
						// before anything is sent.
						if (this.methodCode != 1 && this.methodCode != 3 && this.methodCode != 2 && this.methodCode != 5 && this.methodCode != 6) {
							throw new ApiException(202, "HttpMethod must be GET, HEAD, POST, PUT, or DELETE.");
						}
						// Path[0] below is read only after this check.
						if (Client.W(Path) == 0) {
							throw new ApiException(202, "RequestPath must not be empty.");
						}
						request = new TextBuffer();
						request.E("https://api.box.com/2.0");
						if (Path[0] != '/') {
							request.L('/');
						}
						request.x(Path);
						// isActive is set only when Client.W(Body) returns 0.
						if (Client.W(Body) == 0) {
							Client.isActive = true;
						}
						// This T call runs synchronously before the awaited T call that sends
						// request.x() with methodCode and Body.
						Client.T(false, -1L, false);
						step = 0;
						awaiter = Client.T(request.x(), this.methodCode, Body, false).GetAwaiter();
						if (!awaiter.IsCompleted) {
							State = state = 0;
							this.awaiter = awaiter;
							stateMachine = this;
							Builder.AwaitUnsafeOnCompleted<hg::TaskAwaiter, BoxApiClient.RequestSender>(ref awaiter, ref stateMachine);
							return;
						}
					}
					// Step 0 is the send, step 1 is the B call with Client.dma, and step 2 is the
					// jN call with a new Parameters buffer filled by FO; step 2 runs only when
					// Client.y() returns true after step 1.
					while (true) {
						awaiter.GetResult();
						if (step == 2) {
							this.Parameters = null;
							break;
						}
						if (step == 1 && !Client.y()) {
							break;
						}
						step++;
						if (step == 1) {
							awaiter = Client.B(Client.dma, false).GetAwaiter();
						}
						else {
							this.Parameters = new TextBuffer();
							Client.FO(this.Parameters);
							awaiter = Client.jN(this.Parameters).GetAwaiter();
						}
						if (!awaiter.IsCompleted) {
							State = state = step;
							this.awaiter = awaiter;
							stateMachine = this;
							Builder.AwaitUnsafeOnCompleted<hg::TaskAwaiter, BoxApiClient.RequestSender>(ref awaiter, ref stateMachine);
							return;
						}
					}
				} catch (Exception exception1) {
					State = -2;
					request = null;
					Builder.SetException(exception1);
					return;
				}
				State = -2;
				request = null;
				Builder.SetResult();
			}

			void hg::IAsyncStateMachine.SetStateMachine(hg::IAsyncStateMachine _) {
			}
		}

		/// <summary>
		/// Sends the fixed body {"lock":null} with code 5 to the path built from FileId;
		/// FileLockCreator sends its lock body with the same code.
		/// </summary>
		private sealed class FileUnlocker : hg::IAsyncStateMachine {
			public int State;
			public hg::AsyncTaskMethodBuilder Builder;
			public string FileId;
			public BoxApiClient Client;
			TextBuffer request;
			hg::TaskAwaiter awaiter;

			void hg::IAsyncStateMachine.MoveNext() {
				int state = State;
				try {
					hg::TaskAwaiter awaiter;
					if (state != 0) {
						Client.k("FileId", FileId, true, false, false);
						request = new TextBuffer();
						Client.N("", FileId, request);
						awaiter = Client.M(request.x(), 5, "{\"lock\":null}").GetAwaiter();
						if (!awaiter.IsCompleted) {
							State = state = 0;
							this.awaiter = awaiter;
							BoxApiClient.FileUnlocker stateMachine = this;
							Builder.AwaitUnsafeOnCompleted<hg::TaskAwaiter, BoxApiClient.FileUnlocker>(ref awaiter, ref stateMachine);
							return;
						}
					}
					else {
						awaiter = this.awaiter;
						this.awaiter = default(hg::TaskAwaiter);
						State = state = -1;
					}
					awaiter.GetResult();
				} catch (Exception exception1) {
					State = -2;
					request = null;
					Builder.SetException(exception1);
					return;
				}
				State = -2;
				request = null;
				Builder.SetResult();
			}

			void hg::IAsyncStateMachine.SetStateMachine(hg::IAsyncStateMachine _) {
			}
		}

		/// <summary>
		/// Scope defaults to "global" and MetadataTemplate to "properties" when Client.W returns 0
		/// for them, and the result of the k call is awaited once.
		/// </summary>
		private sealed class MetadataLoader : hg::IAsyncStateMachine {
			public int State;
			public hg::AsyncTaskMethodBuilder Builder;
			public string ResourceId;
			public string Scope;
			public string MetadataTemplate;
			public BoxApiClient Client;
			hg::TaskAwaiter awaiter;

			void hg::IAsyncStateMachine.MoveNext() {
				int state = State;
				try {
					hg::TaskAwaiter awaiter;
					if (state != 0) {
						this.Client.k("ResourceId", this.ResourceId, true, true, false);
						awaiter = this.Client.k(this.ResourceId, this.Client.W(Scope) > 0 ? Scope : "global", this.Client.W(MetadataTemplate) > 0 ? MetadataTemplate : "properties", true).GetAwaiter();
						if (!awaiter.IsCompleted) {
							State = state = 0;
							this.awaiter = awaiter;
							BoxApiClient.MetadataLoader stateMachine = this;
							Builder.AwaitUnsafeOnCompleted<hg::TaskAwaiter, BoxApiClient.MetadataLoader>(ref awaiter, ref stateMachine);
							return;
						}
					}
					else {
						awaiter = this.awaiter;
						this.awaiter = default(hg::TaskAwaiter);
						State = state = -1;
					}
					awaiter.GetResult();
				} catch (Exception exception1) {
					State = -2;
					Builder.SetException(exception1);
					return;
				}
				State = -2;
				Builder.SetResult();
			}

			void hg::IAsyncStateMachine.SetStateMachine(hg::IAsyncStateMachine _) {
			}
		}

		/// <summary>
		/// Looks up an item with Client.Rl and saves it. When the saved item's it() is 0, it
		/// fetches "/json" into a new MetadataSink and uploads that sink.
		/// </summary>
		private sealed class CollectionItemLoader : hg::IAsyncStateMachine {
			public int State;
			public hg::AsyncTaskMethodBuilder Builder;
			public string ResourceId;
			public BoxApiClient Client;
			MetadataSink Item;
			MetadataSink request;
			TextBuffer errorMessage;
			hg::TaskAwaiter awaiter;

			void hg::IAsyncStateMachine.MoveNext() {
				int state = State;
				try {
					hg::TaskAwaiter awaiter;
					BoxApiClient.CollectionItemLoader stateMachine;
					int step;
					if (state >= 0 && state <= 2) {
						step = state;
						awaiter = this.awaiter;
						this.awaiter = default(hg::TaskAwaiter);
						State = state = -1;
					}
					else {
						Client.k("ResourceId", ResourceId, true, true, true);
						Item = Client.Rl(Client.W(ResourceId) > 0 ? ResourceId : "d:0");
						// A null lookup result throws ApiException 604 before any await, with a
						// message built from three pieces.
						if (Item == null) {
							errorMessage = new TextBuffer();
							errorMessage.E("Could not find an item in the Resource");
							errorMessage.x("s collection property");
							errorMessage.x(" with the specified resource Id.");
							throw new ApiException(604, errorMessage.x());
						}
						step = 0;
						awaiter = Client.SaveResourceAsync(Item, false).GetAwaiter();
						if (!awaiter.IsCompleted) {
							State = state = 0;
							this.awaiter = awaiter;
							stateMachine = this;
							Builder.AwaitUnsafeOnCompleted<hg::TaskAwaiter, BoxApiClient.CollectionItemLoader>(ref awaiter, ref stateMachine);
							return;
						}
					}
					while (true) {
						awaiter.GetResult();
						// Ends after step 2, or straight after step 0 when Item.it() is not 0. If
						// it() gives 3, only the save runs; if it gives 0, the save, fetch and
						// upload all run.
						if (step == 2 || (step == 0 && Item.it() != 0)) {
							break;
						}
						step++;
						if (step == 1) {
							this.request = new MetadataSink();
							awaiter = Client.FetchItemAsync("/json", this.request).GetAwaiter();
						}
						else {
							// The upload sends the same request that the step 1 fetch filled.
							awaiter = Client.UploadAsync(request, true).GetAwaiter();
						}
						if (!awaiter.IsCompleted) {
							State = state = step;
							this.awaiter = awaiter;
							stateMachine = this;
							Builder.AwaitUnsafeOnCompleted<hg::TaskAwaiter, BoxApiClient.CollectionItemLoader>(ref awaiter, ref stateMachine);
							return;
						}
					}
				} catch (Exception exception1) {
					State = -2;
					Item = null;
					request = null;
					Builder.SetException(exception1);
					return;
				}
				State = -2;
				Item = null;
				request = null;
				Builder.SetResult();
			}

			void hg::IAsyncStateMachine.SetStateMachine(hg::IAsyncStateMachine _) {
			}
		}

		private sealed partial class TextResultRunner : hg::IAsyncStateMachine {
			public int State;
			/// <summary>
			/// A generic builder, so the task this machine completes carries a string result.
			/// </summary>
			public hg::AsyncTaskMethodBuilder<string> Builder;
			public string Path;
			public string Name;
			public BoxApiClient Client;
			/// <summary>
			/// Two awaiter fields, one for calls with no result and one for calls that return a
			/// string, since a suspended machine can wait on either kind.
			/// </summary>
			hg::TaskAwaiter awaiter;
			string Token;
			hg::TaskAwaiter<string> stringAwaiter;
			MetadataSink request;
		}
		#pragma warning restore
	}
}
