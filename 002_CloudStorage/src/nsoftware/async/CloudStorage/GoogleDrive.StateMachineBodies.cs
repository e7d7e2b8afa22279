/*
 * Runs each asynchronous GoogleDrive operation through a hand-written IAsyncStateMachine class.
 * Each class holds the owning component, the caller's cancellation token, the operation's
 * arguments, the method builder and a saved awaiter. MoveNext first waits on that operation's
 * guard on Owner, then calls U with the token and awaits the matching method on Owner.obj,
 * suspending through Builder.AwaitUnsafeOnCompleted whenever an awaiter has not finished. State 0
 * means suspended on the guard, 1 means suspended on the call and -2 means finished; any other
 * value starts the machine afresh. When Owner is disposed, the guard is neither waited on nor
 * released.
 */
using System;
using System.ComponentModel;
using System.Security.Permissions;
using nsoftware.CloudStorage;

namespace nsoftware.@async.CloudStorage {

		public partial class GoogleDrive : System.ComponentModel.Component, global::CloudStorage.ICloudStorage, global::CloudStorage.IEventSource, global::CloudStorage.IStorageClient {
		#region Async
					  private sealed partial class ListRevisionsStateMachine : System.Runtime.CompilerServices.IAsyncStateMachine {
						  /// <summary>
						  /// Set once the guard wait has passed, or was skipped because Owner is
						  /// disposed. It is a field and not a local so the finally block still
						  /// sees it after MoveNext resumes from state 1.
						  /// </summary>
						  private bool entered;
						  /// <summary>
						  /// Runs every ListRevisions step. Each resumption re-enters here with
						  /// State naming the awaiter to finish, and the method returns early,
						  /// leaving Builder incomplete, whenever it suspends.
						  /// </summary>
						  void System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext() {
							  int q = State;
							  try {
								  // The unsigned cast makes this true for every q except 0 and 1,
								  // so Owner.RTKCheck runs on a fresh start and not on a resume.
								  // For example, q = -1 becomes 4294967295 and passes the test.
								  if ((uint)q > 1u) {
									  Owner.RTKCheck();
								  }
								  try {
									  try {
										  System.Runtime.CompilerServices.TaskAwaiter awaiter;
										  // q == 1 resumes after the operation call; any other
										  // value goes through the guard branch first. On a fresh
										  // start with Owner disposed, neither inner branch runs,
										  // so no wait happens and control goes straight to
										  // entered.
										  if (q != 1) {
											  if (q == 0) {
												  awaiter = Awaiter;
												  Awaiter = default(System.Runtime.CompilerServices.TaskAwaiter);
												  // State goes back to -1 before GetResult. If the
												  // finished wait throws, the finally block then sees
												  // a negative q but, entered being false, skips its
												  // cleanup. Clearing Awaiter first
												  // means the machine no longer holds the completed
												  // task.
												  State = q = -1;
												  awaiter.GetResult();
											  } else if (!Owner.disposed) {
												  // The wait uses the caller's token, so cancellation
												  // can end the wait before the guard is held.
												  // GetResult then throws before entered is set, so
												  // the finally block releases nothing.
												  awaiter = Owner.ListRevisionsGuard.WaitAsync(cancellationToken).GetAwaiter();
												  if (!awaiter.IsCompleted) {
													  // The wait has not finished, so the code records
													  // state 0 and parks the awaiter in the field for the
													  // q == 0 branch to take back. The local self exists
													  // because AwaitUnsafeOnCompleted takes the machine
													  // by ref.
													  State = q = 0;
													  Awaiter = awaiter;
													  ListRevisionsStateMachine self = this;
													  Builder.AwaitUnsafeOnCompleted(ref awaiter, ref self);
													  return;
												  }
												  // The wait had already finished, so GetResult
												  // rethrows any fault at once and execution continues
												  // without suspending.
												  awaiter.GetResult();
											  }
											  // Setting this before U and the call means any
											  // exception thrown after this point, even one from
											  // U, leads the finally block to undo both while q is
											  // negative.
											  entered = true;
											  ((global::CloudStorage.ComponentCore)Owner.obj).U(cancellationToken);
											  // ey receives fileId. Its Task is awaited like the
											  // guard wait, and state 1 is saved if it has not
											  // finished.
											  awaiter = Owner.obj.ey(fileId).GetAwaiter();
											  if (!awaiter.IsCompleted) {
												  State = q = 1;
												  Awaiter = awaiter;
												  ListRevisionsStateMachine self = this;
												  Builder.AwaitUnsafeOnCompleted(ref awaiter, ref self);
												  return;
											  }
										  } else {
											  // Resuming after the call, the code takes back and
											  // clears the saved awaiter and sets state -1. That
											  // lets the finally block, reached after GetResult,
											  // do its cleanup.
											  awaiter = Awaiter;
											  Awaiter = default(System.Runtime.CompilerServices.TaskAwaiter);
											  State = q = -1;
										  }
										  // Both paths, a call that finished at once and a resumed
										  // one, meet here. Any exception from the call surfaces
										  // at this point into the catch and finally below.
										  awaiter.GetResult();
									  }
									  catch (global::CloudStorage.ApiException ex) {
										  // Only ApiException is caught. CheckCancelException sees
										  // it first, and if that returns, the error is rethrown
										  // wrapped in CloudStorageException with "GoogleDrive" as
										  // the second argument. Any other exception type reaches
										  // the outer catch unwrapped.
										  CaughtException = ex;
										  Owner.CheckCancelException(CaughtException);
										  throw new CloudStorageException(CaughtException, "GoogleDrive");
									  }
								  }
								  finally {
									  // Cleanup runs only when q is negative, which means the call
									  // has finished or failed, and the guard wait has passed
									  // (entered). On a suspension q is 0 or 1, so
									  // this block passes without releasing anything and the guard
									  // stays held until the resumed call ends. When it does run,
									  // U is called again with CancellationToken.None to pair the
									  // earlier call that passed the caller's token. The guard is
									  // then released unless Owner is disposed.
									  if (q < 0 && entered) {
										  ((global::CloudStorage.ComponentCore)Owner.obj).U(System.Threading.CancellationToken.None);
										  if (!Owner.disposed) Owner.ListRevisionsGuard.Release();
									  }
								  }
							  } catch (System.Exception e) {
								  // Every failure, wrapped or not, ends the machine. Setting -2
								  // marks it finished, SetException hands the exception to the
								  // task, and the return keeps SetResult from running.
								  State = -2;
								  Builder.SetException(e);
								  return;
							  }
							  // Reached only when nothing threw and no suspension returned early.
							  // The task completes with no value, since every awaiter here is a
							  // non-generic TaskAwaiter.
							  State = -2;
							  Builder.SetResult();
						  }
						  /// <summary>
						  /// Left empty because the machine is a class. The instance given to the
						  /// builder is already the one that carries all state, so nothing needs to
						  /// be stored.
						  /// </summary>
						  void System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(System.Runtime.CompilerServices.IAsyncStateMachine stateMachine) {}
					}
			
					  /// <summary>
					  /// Runs ListSharedDrives. It takes no argument besides the token, serialises
					  /// on ListSharedDrivesGuard and awaits kV on Owner.obj, following the same
					  /// state sequence as ListRevisions.
					  /// </summary>
					  private sealed class ListSharedDrivesStateMachine : System.Runtime.CompilerServices.IAsyncStateMachine {
						  /// <summary>
						  /// Holds 0 while suspended on the guard wait, 1 while suspended on kV and
						  /// -2 once finished; any other value makes MoveNext start afresh.
						  /// </summary>
						  public int State;
						  /// <summary>
						  /// Kept as a field of the class so that AwaitUnsafeOnCompleted, SetResult
						  /// and SetException all act on one builder across resumptions.
						  /// </summary>
						  public System.Runtime.CompilerServices.AsyncTaskMethodBuilder Builder;
						  /// <summary>
						  /// Passed to both the guard wait and U. The cleanup path calls U with
						  /// CancellationToken.None instead.
						  /// </summary>
						  public System.Threading.CancellationToken cancellationToken;
						  /// <summary>
						  /// Supplies the guard, the disposed flag, obj, RTKCheck and
						  /// CheckCancelException used by MoveNext.
						  /// </summary>
						  public GoogleDrive Owner;
						  /// <summary>
						  /// Holds the caught ApiException while CheckCancelException inspects it
						  /// and it is wrapped.
						  /// </summary>
						  private global::CloudStorage.ApiException Error;
						  /// <summary>
						  /// Meaningful only while State is 0 or 1; at every other time it holds
						  /// the default value.
						  /// </summary>
						  private System.Runtime.CompilerServices.TaskAwaiter Awaiter;
						  private bool entered;
				
						  void System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext() {
							  int q = State;
							  try {
								  if ((uint)q > 1u) {
									  Owner.RTKCheck();
								  }
								  try {
									  try {
										  System.Runtime.CompilerServices.TaskAwaiter awaiter;
										  if (q != 1) {
											  if (q == 0) {
												  awaiter = Awaiter;
												  Awaiter = default(System.Runtime.CompilerServices.TaskAwaiter);
												  State = q = -1;
												  awaiter.GetResult();
											  } else if (!Owner.disposed) {
												  // Same pattern as ListRevisions, but on
												  // ListSharedDrivesGuard. A fault or cancellation
												  // here surfaces through GetResult before entered is
												  // set.
												  awaiter = Owner.ListSharedDrivesGuard.WaitAsync(cancellationToken).GetAwaiter();
												  if (!awaiter.IsCompleted) {
													  State = q = 0;
													  Awaiter = awaiter;
													  ListSharedDrivesStateMachine self = this;
													  Builder.AwaitUnsafeOnCompleted(ref awaiter, ref self);
													  return;
												  }
												  awaiter.GetResult();
											  }
											  entered = true;
											  ((global::CloudStorage.ComponentCore)Owner.obj).U(cancellationToken);
											  // kV takes no arguments here; the token reaches the
											  // operation only through the U call just before it.
											  awaiter = Owner.obj.kV().GetAwaiter();
											  if (!awaiter.IsCompleted) {
												  State = q = 1;
												  Awaiter = awaiter;
												  ListSharedDrivesStateMachine self = this;
												  Builder.AwaitUnsafeOnCompleted(ref awaiter, ref self);
												  return;
											  }
										  } else {
											  awaiter = Awaiter;
											  Awaiter = default(System.Runtime.CompilerServices.TaskAwaiter);
											  State = q = -1;
										  }
										  // Throws the kV result's exception, if any, so the catch
										  // can wrap an ApiException and the finally can release
										  // the guard.
										  awaiter.GetResult();
									  }
									  catch (global::CloudStorage.ApiException ex) {
										  Error = ex;
										  Owner.CheckCancelException(Error);
										  throw new CloudStorageException(Error, "GoogleDrive");
									  }
								  }
								  finally {
									  // Passing by a suspension leaves q at 0 or 1, so the guard
									  // stays held across the await and is released only by the
									  // MoveNext run that ends the call.
									  if (q < 0 && entered) {
										  ((global::CloudStorage.ComponentCore)Owner.obj).U(System.Threading.CancellationToken.None);
										  if (!Owner.disposed) Owner.ListSharedDrivesGuard.Release();
									  }
								  }
							  } catch (System.Exception e) {
								  State = -2;
								  Builder.SetException(e);
								  return;
							  }
							  State = -2;
							  // Completes the task only after the finally block has already
							  // released ListSharedDrivesGuard and called U again.
							  Builder.SetResult();
						  }
						  void System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(System.Runtime.CompilerServices.IAsyncStateMachine stateMachine) {}
					}
			
					  /// <summary>
					  /// Runs MoveResource on MoveResourceGuard, passing two string arguments to n.
					  /// Its steps, states and cleanup match the other machines in this region.
					  /// </summary>
					  private sealed class MoveResourceStateMachine : System.Runtime.CompilerServices.IAsyncStateMachine {
						  public int State;
						  public System.Runtime.CompilerServices.AsyncTaskMethodBuilder Builder;
						  public System.Threading.CancellationToken cancellationToken;
						  public GoogleDrive Owner;
						  private global::CloudStorage.ApiException Error;
						  private System.Runtime.CompilerServices.TaskAwaiter Awaiter;
						  private bool entered;
				
						  /// <summary>
						  /// Read only when the call starts, so this field and newParentIds must be
						  /// set before the first MoveNext.
						  /// </summary>
						  public string resourceId;
						  public string newParentIds;
				
						  void System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext() {
							  int q = State;
							  try {
								  if ((uint)q > 1u) {
									  Owner.RTKCheck();
								  }
								  try {
									  try {
										  System.Runtime.CompilerServices.TaskAwaiter awaiter;
										  if (q != 1) {
											  if (q == 0) {
												  awaiter = Awaiter;
												  Awaiter = default(System.Runtime.CompilerServices.TaskAwaiter);
												  State = q = -1;
												  awaiter.GetResult();
											  } else if (!Owner.disposed) {
												  // If Owner.disposed is already true on a fresh
												  // start, this wait is skipped, yet entered is still
												  // set and n still runs. The finally block then calls
												  // U but leaves MoveResourceGuard untouched.
												  awaiter = Owner.MoveResourceGuard.WaitAsync(cancellationToken).GetAwaiter();
												  if (!awaiter.IsCompleted) {
													  State = q = 0;
													  Awaiter = awaiter;
													  MoveResourceStateMachine self = this;
													  Builder.AwaitUnsafeOnCompleted(ref awaiter, ref self);
													  return;
												  }
												  awaiter.GetResult();
											  }
											  entered = true;
											  ((global::CloudStorage.ComponentCore)Owner.obj).U(cancellationToken);
											  // n receives resourceId and then newParentIds, and
											  // starts only after U has been given the caller's
											  // token.
											  awaiter = Owner.obj.n(resourceId, newParentIds).GetAwaiter();
											  if (!awaiter.IsCompleted) {
												  State = q = 1;
												  Awaiter = awaiter;
												  MoveResourceStateMachine self = this;
												  Builder.AwaitUnsafeOnCompleted(ref awaiter, ref self);
												  return;
											  }
										  } else {
											  awaiter = Awaiter;
											  Awaiter = default(System.Runtime.CompilerServices.TaskAwaiter);
											  State = q = -1;
										  }
										  awaiter.GetResult();
									  }
									  catch (global::CloudStorage.ApiException ex) {
										  Error = ex;
										  Owner.CheckCancelException(Error);
										  // The wrapped exception keeps the ApiException as its
										  // first argument, so callers see CloudStorageException
										  // rather than the raw API error.
										  throw new CloudStorageException(Error, "GoogleDrive");
									  }
								  }
								  finally {
									  if (q < 0 && entered) {
										  ((global::CloudStorage.ComponentCore)Owner.obj).U(System.Threading.CancellationToken.None);
										  if (!Owner.disposed) Owner.MoveResourceGuard.Release();
									  }
								  }
							  } catch (System.Exception e) {
								  State = -2;
								  Builder.SetException(e);
								  return;
							  }
							  State = -2;
							  Builder.SetResult();
						  }
						  void System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(System.Runtime.CompilerServices.IAsyncStateMachine stateMachine) {}
					}
			
					  /// <summary>
					  /// Runs RemoveParents on RemoveParentsGuard, passing resourceId and parentIds
					  /// to E. Its steps, states and cleanup match the other machines in this
					  /// region.
					  /// </summary>
					  private sealed class RemoveParentsStateMachine : System.Runtime.CompilerServices.IAsyncStateMachine {
						  public int State;
						  public System.Runtime.CompilerServices.AsyncTaskMethodBuilder Builder;
						  public System.Threading.CancellationToken cancellationToken;
						  public GoogleDrive Owner;
						  private global::CloudStorage.ApiException Error;
						  private System.Runtime.CompilerServices.TaskAwaiter Awaiter;
						  private bool entered;
				
						  /// <summary>
						  /// Set before the first MoveNext together with parentIds; both are read
						  /// only when E is called.
						  /// </summary>
						  public string resourceId;
						  public string parentIds;
				
						  void System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext() {
							  int q = State;
							  try {
								  if ((uint)q > 1u) {
									  Owner.RTKCheck();
								  }
								  try {
									  try {
										  System.Runtime.CompilerServices.TaskAwaiter awaiter;
										  if (q != 1) {
											  if (q == 0) {
												  awaiter = Awaiter;
												  Awaiter = default(System.Runtime.CompilerServices.TaskAwaiter);
												  // Resuming from the guard wait: State returns to -1
												  // before GetResult, so a fault here reaches the
												  // finally block with entered still false.
												  State = q = -1;
												  awaiter.GetResult();
											  } else if (!Owner.disposed) {
												  awaiter = Owner.RemoveParentsGuard.WaitAsync(cancellationToken).GetAwaiter();
												  if (!awaiter.IsCompleted) {
													  State = q = 0;
													  Awaiter = awaiter;
													  RemoveParentsStateMachine self = this;
													  Builder.AwaitUnsafeOnCompleted(ref awaiter, ref self);
													  return;
												  }
												  awaiter.GetResult();
											  }
											  entered = true;
											  ((global::CloudStorage.ComponentCore)Owner.obj).U(cancellationToken);
											  // E receives resourceId and then parentIds.
											  awaiter = Owner.obj.E(resourceId, parentIds).GetAwaiter();
											  if (!awaiter.IsCompleted) {
												  State = q = 1;
												  Awaiter = awaiter;
												  RemoveParentsStateMachine self = this;
												  Builder.AwaitUnsafeOnCompleted(ref awaiter, ref self);
												  return;
											  }
										  } else {
											  awaiter = Awaiter;
											  Awaiter = default(System.Runtime.CompilerServices.TaskAwaiter);
											  State = q = -1;
										  }
										  awaiter.GetResult();
									  }
									  catch (global::CloudStorage.ApiException ex) {
										  Error = ex;
										  Owner.CheckCancelException(Error);
										  // CheckCancelException runs before the wrap, so it sees
										  // the original ApiException and not the
										  // CloudStorageException.
										  throw new CloudStorageException(Error, "GoogleDrive");
									  }
								  }
								  finally {
									  if (q < 0 && entered) {
										  ((global::CloudStorage.ComponentCore)Owner.obj).U(System.Threading.CancellationToken.None);
										  // Skipped after disposal, so a disposed owner's guard is
										  // never released here even though U is still called.
										  if (!Owner.disposed) Owner.RemoveParentsGuard.Release();
									  }
								  }
							  } catch (System.Exception e) {
								  State = -2;
								  Builder.SetException(e);
								  return;
							  }
							  State = -2;
							  Builder.SetResult();
						  }
						  void System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(System.Runtime.CompilerServices.IAsyncStateMachine stateMachine) {}
					}
			
					  /// <summary>
					  /// Runs RemoveSharedDriveMember on RemoveSharedDriveMemberGuard, passing
					  /// sharedDriveId and permissionId to S. Its steps, states and cleanup match
					  /// the other machines in this region.
					  /// </summary>
					  private sealed class RemoveSharedDriveMemberStateMachine : System.Runtime.CompilerServices.IAsyncStateMachine {
						  public int State;
						  public System.Runtime.CompilerServices.AsyncTaskMethodBuilder Builder;
						  public System.Threading.CancellationToken cancellationToken;
						  public GoogleDrive Owner;
						  private global::CloudStorage.ApiException Error;
						  private System.Runtime.CompilerServices.TaskAwaiter Awaiter;
						  private bool entered;
				
						  /// <summary>
						  /// Read only at the call to S, together with permissionId.
						  /// </summary>
						  public string sharedDriveId;
						  public string permissionId;
				
						  void System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext() {
							  int q = State;
							  try {
								  if ((uint)q > 1u) {
									  Owner.RTKCheck();
								  }
								  try {
									  try {
										  System.Runtime.CompilerServices.TaskAwaiter awaiter;
										  if (q != 1) {
											  if (q == 0) {
												  awaiter = Awaiter;
												  Awaiter = default(System.Runtime.CompilerServices.TaskAwaiter);
												  // After this GetResult, control falls through to set
												  // entered and start S, so both awaits share one
												  // MoveNext body.
												  State = q = -1;
												  awaiter.GetResult();
											  } else if (!Owner.disposed) {
												  awaiter = Owner.RemoveSharedDriveMemberGuard.WaitAsync(cancellationToken).GetAwaiter();
												  if (!awaiter.IsCompleted) {
													  State = q = 0;
													  Awaiter = awaiter;
													  RemoveSharedDriveMemberStateMachine self = this;
													  Builder.AwaitUnsafeOnCompleted(ref awaiter, ref self);
													  return;
												  }
												  awaiter.GetResult();
											  }
											  entered = true;
											  ((global::CloudStorage.ComponentCore)Owner.obj).U(cancellationToken);
											  // S receives sharedDriveId and then permissionId.
											  awaiter = Owner.obj.S(sharedDriveId, permissionId).GetAwaiter();
											  if (!awaiter.IsCompleted) {
												  State = q = 1;
												  Awaiter = awaiter;
												  RemoveSharedDriveMemberStateMachine self = this;
												  Builder.AwaitUnsafeOnCompleted(ref awaiter, ref self);
												  return;
											  }
										  } else {
											  awaiter = Awaiter;
											  Awaiter = default(System.Runtime.CompilerServices.TaskAwaiter);
											  State = q = -1;
										  }
										  // A failure here has q = -1 and entered = true, so the
										  // finally block both calls U and releases the guard
										  // before the exception reaches SetException.
										  awaiter.GetResult();
									  }
									  catch (global::CloudStorage.ApiException ex) {
										  Error = ex;
										  Owner.CheckCancelException(Error);
										  throw new CloudStorageException(Error, "GoogleDrive");
									  }
								  }
								  finally {
									  if (q < 0 && entered) {
										  ((global::CloudStorage.ComponentCore)Owner.obj).U(System.Threading.CancellationToken.None);
										  if (!Owner.disposed) Owner.RemoveSharedDriveMemberGuard.Release();
									  }
								  }
							  } catch (System.Exception e) {
								  State = -2;
								  Builder.SetException(e);
								  return;
							  }
							  State = -2;
							  Builder.SetResult();
						  }
						  void System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(System.Runtime.CompilerServices.IAsyncStateMachine stateMachine) {}
					}
			
					  /// <summary>
					  /// Runs Reset on ResetGuard with no arguments besides the token, awaiting ja
					  /// on Owner.obj. Its steps, states and cleanup match the other machines in
					  /// this region.
					  /// </summary>
					  private sealed class ResetStateMachine : System.Runtime.CompilerServices.IAsyncStateMachine {
						  public int State;
						  public System.Runtime.CompilerServices.AsyncTaskMethodBuilder Builder;
						  public System.Threading.CancellationToken cancellationToken;
						  public GoogleDrive Owner;
						  private global::CloudStorage.ApiException Error;
						  private System.Runtime.CompilerServices.TaskAwaiter Awaiter;
						  private bool entered;
				
						  void System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext() {
							  int q = State;
							  try {
								  // RTKCheck runs inside the outer try, so anything it throws goes
								  // to SetException, and the finally is not reached because the
								  // inner try has not started.
								  if ((uint)q > 1u) {
									  Owner.RTKCheck();
								  }
								  try {
									  try {
										  System.Runtime.CompilerServices.TaskAwaiter awaiter;
										  if (q != 1) {
											  if (q == 0) {
												  awaiter = Awaiter;
												  Awaiter = default(System.Runtime.CompilerServices.TaskAwaiter);
												  State = q = -1;
												  awaiter.GetResult();
											  } else if (!Owner.disposed) {
												  awaiter = Owner.ResetGuard.WaitAsync(cancellationToken).GetAwaiter();
												  if (!awaiter.IsCompleted) {
													  State = q = 0;
													  Awaiter = awaiter;
													  ResetStateMachine self = this;
													  Builder.AwaitUnsafeOnCompleted(ref awaiter, ref self);
													  return;
												  }
												  awaiter.GetResult();
											  }
											  entered = true;
											  ((global::CloudStorage.ComponentCore)Owner.obj).U(cancellationToken);
											  // ja takes no arguments, so the only inputs to this
											  // step are the token passed to U and the owner's
											  // state.
											  awaiter = Owner.obj.ja().GetAwaiter();
											  if (!awaiter.IsCompleted) {
												  State = q = 1;
												  Awaiter = awaiter;
												  ResetStateMachine self = this;
												  Builder.AwaitUnsafeOnCompleted(ref awaiter, ref self);
												  return;
											  }
										  } else {
											  awaiter = Awaiter;
											  Awaiter = default(System.Runtime.CompilerServices.TaskAwaiter);
											  State = q = -1;
										  }
										  awaiter.GetResult();
									  }
									  catch (global::CloudStorage.ApiException ex) {
										  Error = ex;
										  Owner.CheckCancelException(Error);
										  throw new CloudStorageException(Error, "GoogleDrive");
									  }
								  }
								  finally {
									  // On a synchronous completion, q is still the fresh-start
									  // value here; cleanup depends on that value being negative.
									  if (q < 0 && entered) {
										  ((global::CloudStorage.ComponentCore)Owner.obj).U(System.Threading.CancellationToken.None);
										  if (!Owner.disposed) Owner.ResetGuard.Release();
									  }
								  }
							  } catch (System.Exception e) {
								  State = -2;
								  Builder.SetException(e);
								  return;
							  }
							  State = -2;
							  Builder.SetResult();
						  }
						  void System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(System.Runtime.CompilerServices.IAsyncStateMachine stateMachine) {}
					}
			
					  /// <summary>
					  /// Runs RestoreResource on RestoreResourceGuard, passing resourceId to er.
					  /// Its steps, states and cleanup match the other machines in this region.
					  /// </summary>
					  private sealed class RestoreResourceStateMachine : System.Runtime.CompilerServices.IAsyncStateMachine {
						  public int State;
						  public System.Runtime.CompilerServices.AsyncTaskMethodBuilder Builder;
						  public System.Threading.CancellationToken cancellationToken;
						  public GoogleDrive Owner;
						  private global::CloudStorage.ApiException Error;
						  private System.Runtime.CompilerServices.TaskAwaiter Awaiter;
						  private bool entered;
				
						  /// <summary>
						  /// The only operation argument; it must be set before the first MoveNext.
						  /// </summary>
						  public string resourceId;
				
						  void System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext() {
							  int q = State;
							  try {
								  if ((uint)q > 1u) {
									  Owner.RTKCheck();
								  }
								  try {
									  try {
										  System.Runtime.CompilerServices.TaskAwaiter awaiter;
										  if (q != 1) {
											  if (q == 0) {
												  awaiter = Awaiter;
												  Awaiter = default(System.Runtime.CompilerServices.TaskAwaiter);
												  State = q = -1;
												  awaiter.GetResult();
											  } else if (!Owner.disposed) {
												  awaiter = Owner.RestoreResourceGuard.WaitAsync(cancellationToken).GetAwaiter();
												  if (!awaiter.IsCompleted) {
													  State = q = 0;
													  Awaiter = awaiter;
													  RestoreResourceStateMachine self = this;
													  Builder.AwaitUnsafeOnCompleted(ref awaiter, ref self);
													  return;
												  }
												  awaiter.GetResult();
											  }
											  entered = true;
											  ((global::CloudStorage.ComponentCore)Owner.obj).U(cancellationToken);
											  // er receives resourceId after U has been handed the
											  // caller's token.
											  awaiter = Owner.obj.er(resourceId).GetAwaiter();
											  if (!awaiter.IsCompleted) {
												  State = q = 1;
												  Awaiter = awaiter;
												  RestoreResourceStateMachine self = this;
												  Builder.AwaitUnsafeOnCompleted(ref awaiter, ref self);
												  return;
											  }
										  } else {
											  awaiter = Awaiter;
											  Awaiter = default(System.Runtime.CompilerServices.TaskAwaiter);
											  State = q = -1;
										  }
										  awaiter.GetResult();
									  }
									  catch (global::CloudStorage.ApiException ex) {
										  Error = ex;
										  Owner.CheckCancelException(Error);
										  throw new CloudStorageException(Error, "GoogleDrive");
									  }
								  }
								  finally {
									  if (q < 0 && entered) {
										  ((global::CloudStorage.ComponentCore)Owner.obj).U(System.Threading.CancellationToken.None);
										  // The release happens before SetResult or SetException,
										  // so another waiter on this guard can proceed by the
										  // time the task completes.
										  if (!Owner.disposed) Owner.RestoreResourceGuard.Release();
									  }
								  }
							  } catch (System.Exception e) {
								  State = -2;
								  Builder.SetException(e);
								  return;
							  }
							  State = -2;
							  Builder.SetResult();
						  }
						  void System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(System.Runtime.CompilerServices.IAsyncStateMachine stateMachine) {}
					}
			
					  /// <summary>
					  /// Runs SendCustomRequest on SendCustomRequestGuard, passing three strings to
					  /// N. Its steps, states and cleanup match the other machines in this region.
					  /// </summary>
					  private sealed class SendCustomRequestStateMachine : System.Runtime.CompilerServices.IAsyncStateMachine {
						  public int State;
						  public System.Runtime.CompilerServices.AsyncTaskMethodBuilder Builder;
						  public System.Threading.CancellationToken cancellationToken;
						  public GoogleDrive Owner;
						  private global::CloudStorage.ApiException Error;
						  private System.Runtime.CompilerServices.TaskAwaiter Awaiter;
						  private bool entered;
				
						  /// <summary>
						  /// Passed to N with requestPath and requestBody in that order; none of
						  /// the three is checked in this class.
						  /// </summary>
						  public string httpMethod;
						  public string requestPath;
						  public string requestBody;
				
						  void System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext() {
							  int q = State;
							  try {
								  if ((uint)q > 1u) {
									  Owner.RTKCheck();
								  }
								  try {
									  try {
										  System.Runtime.CompilerServices.TaskAwaiter awaiter;
										  if (q != 1) {
											  if (q == 0) {
												  awaiter = Awaiter;
												  Awaiter = default(System.Runtime.CompilerServices.TaskAwaiter);
												  State = q = -1;
												  awaiter.GetResult();
											  } else if (!Owner.disposed) {
												  awaiter = Owner.SendCustomRequestGuard.WaitAsync(cancellationToken).GetAwaiter();
												  if (!awaiter.IsCompleted) {
													  State = q = 0;
													  Awaiter = awaiter;
													  SendCustomRequestStateMachine self = this;
													  Builder.AwaitUnsafeOnCompleted(ref awaiter, ref self);
													  return;
												  }
												  awaiter.GetResult();
											  }
											  entered = true;
											  ((global::CloudStorage.ComponentCore)Owner.obj).U(cancellationToken);
											  // N receives httpMethod, requestPath and
											  // requestBody, in the order the fields are declared.
											  awaiter = Owner.obj.N(httpMethod, requestPath, requestBody).GetAwaiter();
											  if (!awaiter.IsCompleted) {
												  State = q = 1;
												  Awaiter = awaiter;
												  SendCustomRequestStateMachine self = this;
												  Builder.AwaitUnsafeOnCompleted(ref awaiter, ref self);
												  return;
											  }
										  } else {
											  awaiter = Awaiter;
											  Awaiter = default(System.Runtime.CompilerServices.TaskAwaiter);
											  State = q = -1;
										  }
										  awaiter.GetResult();
									  }
									  catch (global::CloudStorage.ApiException ex) {
										  Error = ex;
										  Owner.CheckCancelException(Error);
										  // An ApiException from N is wrapped here; any other
										  // exception, such as one from the guard wait, is not.
										  throw new CloudStorageException(Error, "GoogleDrive");
									  }
								  }
								  finally {
									  if (q < 0 && entered) {
										  ((global::CloudStorage.ComponentCore)Owner.obj).U(System.Threading.CancellationToken.None);
										  if (!Owner.disposed) Owner.SendCustomRequestGuard.Release();
									  }
								  }
							  } catch (System.Exception e) {
								  State = -2;
								  Builder.SetException(e);
								  return;
							  }
							  State = -2;
							  Builder.SetResult();
						  }
						  void System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(System.Runtime.CompilerServices.IAsyncStateMachine stateMachine) {}
					}
			
					  /// <summary>
					  /// Runs SetDownloadStream on SetDownloadStreamGuard, passing a stream to J.
					  /// Its steps, states and cleanup match the other machines in this region.
					  /// </summary>
					  private sealed class SetDownloadStreamStateMachine : System.Runtime.CompilerServices.IAsyncStateMachine {
						  public int State;
						  public System.Runtime.CompilerServices.AsyncTaskMethodBuilder Builder;
						  public System.Threading.CancellationToken cancellationToken;
						  public GoogleDrive Owner;
						  private global::CloudStorage.ApiException Error;
						  private System.Runtime.CompilerServices.TaskAwaiter Awaiter;
						  private bool entered;
				
						  /// <summary>
						  /// Handed to J as is; this machine neither reads nor disposes it.
						  /// </summary>
						  public System.IO.Stream downloadStream;
				
						  void System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext() {
							  int q = State;
							  try {
								  if ((uint)q > 1u) {
									  Owner.RTKCheck();
								  }
								  try {
									  try {
										  System.Runtime.CompilerServices.TaskAwaiter awaiter;
										  if (q != 1) {
											  if (q == 0) {
												  awaiter = Awaiter;
												  Awaiter = default(System.Runtime.CompilerServices.TaskAwaiter);
												  State = q = -1;
												  awaiter.GetResult();
											  } else if (!Owner.disposed) {
												  awaiter = Owner.SetDownloadStreamGuard.WaitAsync(cancellationToken).GetAwaiter();
												  if (!awaiter.IsCompleted) {
													  State = q = 0;
													  Awaiter = awaiter;
													  SetDownloadStreamStateMachine self = this;
													  Builder.AwaitUnsafeOnCompleted(ref awaiter, ref self);
													  return;
												  }
												  awaiter.GetResult();
											  }
											  entered = true;
											  ((global::CloudStorage.ComponentCore)Owner.obj).U(cancellationToken);
											  // J receives downloadStream after U has been given
											  // the caller's token.
											  awaiter = Owner.obj.J(downloadStream).GetAwaiter();
											  if (!awaiter.IsCompleted) {
												  State = q = 1;
												  Awaiter = awaiter;
												  SetDownloadStreamStateMachine self = this;
												  Builder.AwaitUnsafeOnCompleted(ref awaiter, ref self);
												  return;
											  }
										  } else {
											  awaiter = Awaiter;
											  Awaiter = default(System.Runtime.CompilerServices.TaskAwaiter);
											  State = q = -1;
										  }
										  awaiter.GetResult();
									  }
									  catch (global::CloudStorage.ApiException ex) {
										  Error = ex;
										  Owner.CheckCancelException(Error);
										  throw new CloudStorageException(Error, "GoogleDrive");
									  }
								  }
								  finally {
									  if (q < 0 && entered) {
										  ((global::CloudStorage.ComponentCore)Owner.obj).U(System.Threading.CancellationToken.None);
										  // The cleanup runs whether J succeeded or threw, because
										  // the finally block checks only q and entered.
										  if (!Owner.disposed) Owner.SetDownloadStreamGuard.Release();
									  }
								  }
							  } catch (System.Exception e) {
								  State = -2;
								  Builder.SetException(e);
								  return;
							  }
							  State = -2;
							  Builder.SetResult();
						  }
						  void System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(System.Runtime.CompilerServices.IAsyncStateMachine stateMachine) {}
					}
			
					  /// <summary>
					  /// Runs SetUploadStream on SetUploadStreamGuard, passing a stream to FF. Its
					  /// steps, states and cleanup match the other machines in this region.
					  /// </summary>
					  private sealed class SetUploadStreamStateMachine : System.Runtime.CompilerServices.IAsyncStateMachine {
						  public int State;
						  public System.Runtime.CompilerServices.AsyncTaskMethodBuilder Builder;
						  public System.Threading.CancellationToken cancellationToken;
						  public GoogleDrive Owner;
						  private global::CloudStorage.ApiException Error;
						  private System.Runtime.CompilerServices.TaskAwaiter Awaiter;
						  private bool entered;
				
						  /// <summary>
						  /// Handed to FF as is; this machine does not dispose it.
						  /// </summary>
						  public System.IO.Stream uploadStream;
				
						  void System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext() {
							  int q = State;
							  try {
								  if ((uint)q > 1u) {
									  Owner.RTKCheck();
								  }
								  try {
									  try {
										  System.Runtime.CompilerServices.TaskAwaiter awaiter;
										  if (q != 1) {
											  if (q == 0) {
												  awaiter = Awaiter;
												  Awaiter = default(System.Runtime.CompilerServices.TaskAwaiter);
												  State = q = -1;
												  awaiter.GetResult();
											  } else if (!Owner.disposed) {
												  awaiter = Owner.SetUploadStreamGuard.WaitAsync(cancellationToken).GetAwaiter();
												  if (!awaiter.IsCompleted) {
													  State = q = 0;
													  Awaiter = awaiter;
													  SetUploadStreamStateMachine self = this;
													  Builder.AwaitUnsafeOnCompleted(ref awaiter, ref self);
													  return;
												  }
												  awaiter.GetResult();
											  }
											  entered = true;
											  ((global::CloudStorage.ComponentCore)Owner.obj).U(cancellationToken);
											  // FF receives uploadStream after U has been given
											  // the caller's token.
											  awaiter = Owner.obj.FF(uploadStream).GetAwaiter();
											  if (!awaiter.IsCompleted) {
												  State = q = 1;
												  Awaiter = awaiter;
												  SetUploadStreamStateMachine self = this;
												  Builder.AwaitUnsafeOnCompleted(ref awaiter, ref self);
												  return;
											  }
										  } else {
											  awaiter = Awaiter;
											  Awaiter = default(System.Runtime.CompilerServices.TaskAwaiter);
											  State = q = -1;
										  }
										  awaiter.GetResult();
									  }
									  catch (global::CloudStorage.ApiException ex) {
										  Error = ex;
										  Owner.CheckCancelException(Error);
										  throw new CloudStorageException(Error, "GoogleDrive");
									  }
								  }
								  finally {
									  if (q < 0 && entered) {
										  ((global::CloudStorage.ComponentCore)Owner.obj).U(System.Threading.CancellationToken.None);
										  // Skipped when Owner is disposed, matching the skipped
										  // wait on a disposed owner's fresh start.
										  if (!Owner.disposed) Owner.SetUploadStreamGuard.Release();
									  }
								  }
							  } catch (System.Exception e) {
								  State = -2;
								  Builder.SetException(e);
								  return;
							  }
							  // Setting -2 before SetResult leaves the machine marked finished
							  // before the awaiting caller resumes.
							  State = -2;
							  Builder.SetResult();
						  }
						  /// <summary>
						  /// Empty for the same reason as in the other machines: the class instance
						  /// itself carries all state.
						  /// </summary>
						  void System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(System.Runtime.CompilerServices.IAsyncStateMachine stateMachine) {}
					}
			
			#endregion
		}
	}
