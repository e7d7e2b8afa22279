namespace CloudStorage {
	internal partial class DropboxClient {
		/// <summary>
		/// ListSharedLinks' steps (list_shared_links): the body names the shared-link cursor when one
		/// is held (includeHidden), else the path when one is given (includeShared), else there is no
		/// body; the links are kept across pages only when going on from a cursor. The reply's cursor
		/// is kept while has_more is set (recursive), when it has one (force).
		/// </summary>
		private sealed partial class CursorStateMachine {
			void System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext() {
				int num = State;
				try {
					System.Runtime.CompilerServices.TaskAwaiter current = default(System.Runtime.CompilerServices.TaskAwaiter);
					if (num < 0) {
						args = new TextBuffer();
						Owner.V("Resource", Path, true, true, true, false, true, args);
						((DriveClientBase)Owner).v();
						includeHidden = Owner.sharedLinkCursor.F() > 0;
						includeShared = args.F() > 0;
					}
					if ((num >= 0 && num <= 2) || (num < 0 && (includeHidden || includeShared))) {
						if (num < 0) {
							current = Owner.ebf.pY().GetAwaiter();
						}
						if (!Advance(0, ref num, ref current)) {
							return;
						}
						if (num < 0) {
							current = (includeHidden ? Owner.c("cursor", Owner.sharedLinkCursor.x()) : Owner.c("path", args.x())).GetAwaiter();
						}
						if (!Advance(1, ref num, ref current)) {
							return;
						}
						if (num < 0) {
							current = Owner.ebf.pD().GetAwaiter();
						}
						if (!Advance(2, ref num, ref current)) {
							return;
						}
					} else if (num < 0) {
						// No body: the request goes without a content type.
						Owner.HasPendingHeaders = true;
					}
					if (num < 0) {
						current = Owner.M("https://api.dropboxapi.com/2/sharing/list_shared_links", 2, Owner.ebf.J()).GetAwaiter();
					}
					if (!Advance(3, ref num, ref current)) {
						return;
					}
					if (num < 0) {
						if (!includeHidden) Owner.ecr.Clear();
						current = Owner.ParseSharedLinkListAsync().GetAwaiter();
					}
					if (!Advance(4, ref num, ref current)) {
						return;
					}
					if (num == 5 || num < 0) {
						if (!AdvanceBool(5, ref num, "/json/has_more", out bool found)) {
							return;
						}
						recursive = found && Owner.r();
					}
					if (num == 6 || (num < 0 && recursive)) {
						if (!AdvanceBool(6, ref num, "/json/cursor", out bool found)) {
							return;
						}
						force = found;
					}
					Owner.sharedLinkCursor.E(recursive && force ? Owner.c() : "");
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
					CursorStateMachine stateMachine = this;
					Builder.AwaitUnsafeOnCompleted(ref current, ref stateMachine);
					return false;
				}
				current.GetResult();
				return true;
			}
			/// <summary>The lookup of path (Task&lt;bool&gt;) at step; false while it is pending.</summary>
			private bool AdvanceBool(int step, ref int num, string path, out bool result) {
				System.Runtime.CompilerServices.TaskAwaiter<bool> found;
				result = false;
				if (num == step) {
					found = boolAwaiter;
					boolAwaiter = default(System.Runtime.CompilerServices.TaskAwaiter<bool>);
					State = num = -1;
				} else {
					found = Owner.I(path).GetAwaiter();
					if (!found.IsCompleted) {
						State = num = step;
						boolAwaiter = found;
						CursorStateMachine stateMachine = this;
						Builder.AwaitUnsafeOnCompleted(ref found, ref stateMachine);
						return false;
					}
				}
				result = found.GetResult();
				return true;
			}
			void System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(System.Runtime.CompilerServices.IAsyncStateMachine param0) {
			}
		}
	}
}
