/*
 * Async state machines that each run one remote request for ContentClient. Each one checks its
 * inputs, copies them into fields of the Owner client, starts a numbered operation with
 * StartOperationAsync, and for the string-returning ones reads the answer back from Owner
 * afterwards. MoveNext runs once with a State other than 0. If an awaited operation does not
 * finish at once, it runs again with the State of that pending await: 0, or 1 and 2 in
 * PublishItemAsync. Inputs and outputs travel through shared fields of Owner rather than
 * arguments, so the writes must come before the operation starts and the reads must come after its
 * await returns. Every path ends with State -2 and either SetResult or SetException on the
 * builder, so a failed precondition also reaches the caller through the returned task.
 */
using System;
using System.Runtime.CompilerServices;

namespace CloudStorage
{
  internal sealed partial class ContentClient : DriveClientBase, ICloudStorageComponent, IEventSource, IStorageClient
  {
    private sealed partial class PendingRequestStateMachine : IAsyncStateMachine
    {
      /// <summary>
      /// Fills a subject, a second text value and two comma lists on Owner, then runs operation 30
      /// and returns the string then held in Owner.linkStatus. Owner.itemIds is cleared once that
      /// operation has finished or thrown, but not while the method is only suspended.
      /// </summary>
      void IAsyncStateMachine.MoveNext()
      {
        // State is 0 only when resuming after the single await. Any other value means a first
        // entry, which runs the input work below.
        int state = State;
        string result;
        try
        {
          if (state != 0)
          {
            // Result starts as an empty string and is nulled again before the builder completes.
            // The value handed to SetResult comes from the local result.
            Result = "";
            // This runs ahead of the argument calls, so when several preconditions are unmet its
            // failure is the one that comes first.
            Owner.RequireAccountSubdomain();
            // oP is given each required value with its message before any Owner field is written.
            Owner.oP(ItemIds, "ItemIds must be set before calling this method.");
            Owner.oP(Emails, "Emails must be set before calling this method.");
            Owner.oP(Subject, "Subject must be set before calling this method.");
            Owner.emailSubject.SetValue(Subject);
            Owner.emailBody.SetValue(FolderId);
            Owner.q(ItemIds, ",", Owner.itemIds);
            Owner.q(Emails, ",", Owner.emails);
          }
          // This inner try exists for its finally, so the itemIds cleanup follows the operation
          // whether it returned or threw.
          try
          {
            TaskAwaiter awaiter;
            if (state != 0)
            {
              awaiter = Owner.StartOperationAsync(30).GetAwaiter();
              if (!awaiter.IsCompleted)
              {
                // State becomes 0 before the continuation is registered, so the resumed call takes
                // the else branch. The local copy is 0 as well, which keeps the finally below from
                // clearing itemIds on this early return.
                State = state = 0;
                Awaiter = awaiter;
                PendingRequestStateMachine stateMachine = this;
                // Registers this machine to be called again when the awaiter completes, then
                // returns without finishing the task.
                Builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
                return;
              }
            }
            else
            {
              // On resume, the stored awaiter is taken back and the field is cleared so it holds
              // no reference. The machine is marked as running with -1.
              awaiter = Awaiter;
              Awaiter = default(TaskAwaiter);
              State = state = -1;
            }
            // GetResult rethrows any failure of the operation. The finally then runs, and the
            // outer catch turns the failure into a faulted task.
            awaiter.GetResult();
          }
          finally
          {
            // A negative state means the await has finished or the operation threw. State 0 means
            // the method is only suspending, and in that case itemIds is left as it is.
            if (state < 0)
            {
              Owner.itemIds.Clear();
            }
          }
          // The answer is read from Owner.linkStatus after the operation, because the non-generic
          // awaiter carries no value.
          Result = Owner.linkStatus.GetValue();
          result = Result;
        }
        catch (Exception ex)
        {
          // -2 marks the machine as finished. Result is nulled on both the failure exit and the
          // success exit.
          State = -2;
          Result = null;
          Builder.SetException(ex);
          return;
        }
        State = -2;
        Result = null;
        Builder.SetResult(result);
      }

      /// <summary>
      /// Left empty: the machine is a class, so there is no boxed copy for the builder to reattach.
      /// </summary>
      void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
      {
      }
    }

    /// <summary>
    /// Writes FolderId into Owner.targetId, runs operation 29 and returns the string left in
    /// Owner.linkStatus. It has no cleanup step.
    /// </summary>
    private sealed class GetFolderTokenAsync : IAsyncStateMachine
    {
      /// <summary>
      /// Any value other than 0 starts a fresh run. 0 means suspended on the await, -1 means
      /// resumed, and -2 means done.
      /// </summary>
      public int State;
      /// <summary>
      /// The generic builder makes the caller's task carry the string result.
      /// </summary>
      public AsyncTaskMethodBuilder<string> Builder;
      public string FolderId;
      public ContentClient Owner;
      /// <summary>
      /// Holds an empty string while running and null after completion. The caller only ever sees
      /// the local result.
      /// </summary>
      private string Result;
      /// <summary>
      /// Keeps the pending awaiter between the suspending return and the resumed call.
      /// </summary>
      private TaskAwaiter Awaiter;

      void IAsyncStateMachine.MoveNext()
      {
        int state = State;
        string result;
        try
        {
          TaskAwaiter awaiter;
          if (state != 0)
          {
            Result = "";
            Owner.RequireAccountSubdomain();
            Owner.oP(FolderId, "FolderId must be set before calling this method.");
            Owner.targetId.SetValue(FolderId);
            // If the operation has already finished, control falls straight through to GetResult
            // without suspending, and State never becomes 0.
            awaiter = Owner.StartOperationAsync(29).GetAwaiter();
            if (!awaiter.IsCompleted)
            {
              State = state = 0;
              Awaiter = awaiter;
              GetFolderTokenAsync stateMachine = this;
              Builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
              return;
            }
          }
          else
          {
            awaiter = Awaiter;
            Awaiter = default(TaskAwaiter);
            State = state = -1;
          }
          awaiter.GetResult();
          // This read happens only after GetResult returns without throwing, so a failed operation
          // never produces a result.
          Result = Owner.linkStatus.GetValue();
          result = Result;
        }
        catch (Exception ex)
        {
          State = -2;
          Result = null;
          Builder.SetException(ex);
          return;
        }
        State = -2;
        Result = null;
        Builder.SetResult(result);
      }

      void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
      {
      }
    }

    /// <summary>
    /// Sets the target id, a subject, a second text value and the comma list of Emails on Owner,
    /// runs operation 31, and returns the string in Owner.linkStatus.
    /// </summary>
    private sealed class SendMessageToFolderAsync : IAsyncStateMachine
    {
      public int State;
      public AsyncTaskMethodBuilder<string> Builder;
      public string FolderId;
      public string Emails;
      public string Subject;
      /// <summary>
      /// This value is not passed to oP, and it is the one written to Owner.emailBody.
      /// </summary>
      public string TargetFolderId;
      public ContentClient Owner;
      private string Result;
      private TaskAwaiter Awaiter;

      void IAsyncStateMachine.MoveNext()
      {
        int state = State;
        string result;
        try
        {
          TaskAwaiter awaiter;
          if (state != 0)
          {
            Result = "";
            Owner.RequireAccountSubdomain();
            // FolderId, Emails and Subject are each passed to oP before any Owner field is
            // written.
            Owner.oP(FolderId, "FolderId must be set before calling this method.");
            Owner.oP(Emails, "Emails must be set before calling this method.");
            Owner.oP(Subject, "Subject must be set before calling this method.");
            Owner.targetId.SetValue(FolderId);
            Owner.emailSubject.SetValue(Subject);
            Owner.emailBody.SetValue(TargetFolderId);
            Owner.q(Emails, ",", Owner.emails);
            // All four Owner writes have happened by this point, so the operation starts with the
            // complete set.
            awaiter = Owner.StartOperationAsync(31).GetAwaiter();
            if (!awaiter.IsCompleted)
            {
              State = state = 0;
              Awaiter = awaiter;
              SendMessageToFolderAsync stateMachine = this;
              Builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
              return;
            }
          }
          else
          {
            awaiter = Awaiter;
            Awaiter = default(TaskAwaiter);
            State = state = -1;
          }
          // This machine resets none of the Owner fields it wrote, whether the operation succeeds
          // or throws.
          awaiter.GetResult();
          Result = Owner.linkStatus.GetValue();
          result = Result;
        }
        catch (Exception ex)
        {
          State = -2;
          Result = null;
          Builder.SetException(ex);
          return;
        }
        State = -2;
        Result = null;
        Builder.SetResult(result);
      }

      void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
      {
      }
    }

    /// <summary>
    /// Copies four contact values into Owner.session, runs operation 16, clears the session once
    /// that operation has ended either way, and returns Owner.itemStatus.
    /// </summary>
    private sealed class CreateContactAsync : IAsyncStateMachine
    {
      public int State;
      public AsyncTaskMethodBuilder<string> Builder;
      public string FirstName;
      public string LastName;
      public string Email;
      /// <summary>
      /// Company gets its own null check instead of oP. An empty string therefore passes and is
      /// stored.
      /// </summary>
      public string Company;
      public ContentClient Owner;
      private string Result;
      private TaskAwaiter Awaiter;

      void IAsyncStateMachine.MoveNext()
      {
        int state = State;
        string result;
        try
        {
          if (state != 0)
          {
            Result = "";
            Owner.RequireAccountSubdomain();
            Owner.oP(FirstName, "FirstName must be set before calling this method.");
            Owner.oP(LastName, "LastName must be set before calling this method.");
            Owner.oP(Email, "Email must be set before calling this method.");
            // This ApiException is raised inside the outer try, so it surfaces through the task
            // rather than from the call that started the machine. A null Company throws before the
            // session is touched.
            if (Company == null) throw new ApiException(202, "Company can not be null when calling this method.");
            Owner.session.SetFirstName(FirstName);
            Owner.session.SetLastName(LastName);
            Owner.session.SetEmail(Email);
            Owner.session.SetCompany(Company);
          }
          // The session writes sit outside this try, so an exception thrown while filling the
          // session skips the Clear below.
          try
          {
            TaskAwaiter awaiter;
            if (state != 0)
            {
              awaiter = Owner.StartOperationAsync(16).GetAwaiter();
              if (!awaiter.IsCompleted)
              {
                State = state = 0;
                Awaiter = awaiter;
                CreateContactAsync stateMachine = this;
                Builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
                return;
              }
            }
            else
            {
              awaiter = Awaiter;
              Awaiter = default(TaskAwaiter);
              State = state = -1;
            }
            awaiter.GetResult();
          }
          finally
          {
            // Clears the session after operation 16 completes or throws. At state 0 the method is
            // only suspending and the session stays filled.
            if (state < 0)
            {
              Owner.session.Clear();
            }
          }
          // The result is read after the finally, so it comes from Owner.itemStatus and not from
          // the session that was just cleared.
          Result = Owner.itemStatus.GetValue();
          result = Result;
        }
        catch (Exception ex)
        {
          State = -2;
          Result = null;
          Builder.SetException(ex);
          return;
        }
        State = -2;
        Result = null;
        Builder.SetResult(result);
      }

      void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
      {
      }
    }

    /// <summary>
    /// Sets the item id, the user id and the recursiveAccess flag on Owner, then runs operation 21.
    /// No value is returned and no field is reset afterwards.
    /// </summary>
    private sealed class SetFolderAccessAsync : IAsyncStateMachine
    {
      public int State;
      /// <summary>
      /// The non-generic builder makes the caller's task complete with no value.
      /// </summary>
      public AsyncTaskMethodBuilder Builder;
      public string FolderId;
      public string UserId;
      public bool Enabled;
      public ContentClient Owner;
      private TaskAwaiter Awaiter;

      void IAsyncStateMachine.MoveNext()
      {
        int state = State;
        try
        {
          TaskAwaiter awaiter;
          if (state != 0)
          {
            Owner.RequireAccountSubdomain();
            Owner.oP(FolderId, "Folder id must be set before calling this method.");
            Owner.oP(UserId, "User id must be set before calling this method.");
            Owner.itemId.SetValue(FolderId);
            Owner.userId.SetValue(UserId);
            // Enabled is written straight to the Owner field without any check.
            Owner.recursiveAccess = Enabled;
            awaiter = Owner.StartOperationAsync(21).GetAwaiter();
            if (!awaiter.IsCompleted)
            {
              State = state = 0;
              Awaiter = awaiter;
              SetFolderAccessAsync stateMachine = this;
              Builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
              return;
            }
          }
          else
          {
            awaiter = Awaiter;
            Awaiter = default(TaskAwaiter);
            State = state = -1;
          }
          awaiter.GetResult();
        }
        catch (Exception ex)
        {
          State = -2;
          Builder.SetException(ex);
          return;
        }
        State = -2;
        Builder.SetResult();
      }

      void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
      {
      }
    }

    /// <summary>
    /// Passes ItemId to oP, stores it in Owner.itemId and runs operation 3, completing with no
    /// value.
    /// </summary>
    private sealed class DeleteItemAsync : IAsyncStateMachine
    {
      public int State;
      public AsyncTaskMethodBuilder Builder;
      public string ItemId;
      public ContentClient Owner;
      private TaskAwaiter Awaiter;

      void IAsyncStateMachine.MoveNext()
      {
        int state = State;
        try
        {
          TaskAwaiter awaiter;
          if (state != 0)
          {
            Owner.RequireAccountSubdomain();
            Owner.oP(ItemId, "Item id must be set before calling this method.");
            Owner.itemId.SetValue(ItemId);
            awaiter = Owner.StartOperationAsync(3).GetAwaiter();
            if (!awaiter.IsCompleted)
            {
              State = state = 0;
              Awaiter = awaiter;
              DeleteItemAsync stateMachine = this;
              Builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
              return;
            }
          }
          else
          {
            awaiter = Awaiter;
            Awaiter = default(TaskAwaiter);
            State = state = -1;
          }
          // A failed delete surfaces here and goes to SetException, with no cleanup.
          awaiter.GetResult();
        }
        catch (Exception ex)
        {
          State = -2;
          Builder.SetException(ex);
          return;
        }
        State = -2;
        Builder.SetResult();
      }

      void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
      {
      }
    }

    /// <summary>
    /// Puts the comma list of ItemIds and the ParentId on Owner, then runs operation 33.
    /// </summary>
    private sealed class MoveItemsAsync : IAsyncStateMachine
    {
      public int State;
      public AsyncTaskMethodBuilder Builder;
      public string ParentId;
      public string ItemIds;
      public ContentClient Owner;
      private TaskAwaiter Awaiter;

      void IAsyncStateMachine.MoveNext()
      {
        int state = State;
        try
        {
          TaskAwaiter awaiter;
          if (state != 0)
          {
            Owner.RequireAccountSubdomain();
            Owner.oP(ParentId, "Parent Id must be set before calling this method.");
            Owner.oP(ItemIds, "Item ids must be set before calling this method.");
            // The list is handed to q before itemId is set. Unlike the pending-request machine,
            // this machine never clears Owner.itemIds afterwards.
            Owner.q(ItemIds, ",", Owner.itemIds);
            Owner.itemId.SetValue(ParentId);
            awaiter = Owner.StartOperationAsync(33).GetAwaiter();
            if (!awaiter.IsCompleted)
            {
              State = state = 0;
              Awaiter = awaiter;
              MoveItemsAsync stateMachine = this;
              Builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
              return;
            }
          }
          else
          {
            awaiter = Awaiter;
            Awaiter = default(TaskAwaiter);
            State = state = -1;
          }
          awaiter.GetResult();
        }
        catch (Exception ex)
        {
          State = -2;
          Builder.SetException(ex);
          return;
        }
        State = -2;
        Builder.SetResult();
      }

      void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
      {
      }
    }

    /// <summary>
    /// Passes LinkId to oP, stores it in Owner.linkId and runs operation 11.
    /// </summary>
    private sealed class DeleteLinkAsync : IAsyncStateMachine
    {
      public int State;
      public AsyncTaskMethodBuilder Builder;
      public string LinkId;
      public ContentClient Owner;
      private TaskAwaiter Awaiter;

      void IAsyncStateMachine.MoveNext()
      {
        int state = State;
        try
        {
          TaskAwaiter awaiter;
          if (state != 0)
          {
            Owner.RequireAccountSubdomain();
            Owner.oP(LinkId, "Link id must be set before calling this method.");
            Owner.linkId.SetValue(LinkId);
            awaiter = Owner.StartOperationAsync(11).GetAwaiter();
            if (!awaiter.IsCompleted)
            {
              State = state = 0;
              Awaiter = awaiter;
              DeleteLinkAsync stateMachine = this;
              Builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
              return;
            }
          }
          else
          {
            awaiter = Awaiter;
            Awaiter = default(TaskAwaiter);
            State = state = -1;
          }
          awaiter.GetResult();
        }
        catch (Exception ex)
        {
          State = -2;
          Builder.SetException(ex);
          return;
        }
        State = -2;
        Builder.SetResult();
      }

      void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
      {
      }
    }

    /// <summary>
    /// Takes the same inputs and writes the same Owner fields as AddFolderUserAsync, but runs
    /// operation 32.
    /// </summary>
    private sealed class RemoveFolderUserAsync : IAsyncStateMachine
    {
      public int State;
      public AsyncTaskMethodBuilder Builder;
      public string FolderId;
      public string UserId;
      public ContentClient Owner;
      private TaskAwaiter Awaiter;

      void IAsyncStateMachine.MoveNext()
      {
        int state = State;
        try
        {
          TaskAwaiter awaiter;
          if (state != 0)
          {
            Owner.RequireAccountSubdomain();
            Owner.oP(FolderId, "Folder id must be set before calling this method.");
            Owner.oP(UserId, "User id must be set before calling this method.");
            Owner.itemId.SetValue(FolderId);
            Owner.userId.SetValue(UserId);
            awaiter = Owner.StartOperationAsync(32).GetAwaiter();
            if (!awaiter.IsCompleted)
            {
              State = state = 0;
              Awaiter = awaiter;
              RemoveFolderUserAsync stateMachine = this;
              Builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
              return;
            }
          }
          else
          {
            awaiter = Awaiter;
            Awaiter = default(TaskAwaiter);
            State = state = -1;
          }
          awaiter.GetResult();
        }
        catch (Exception ex)
        {
          State = -2;
          Builder.SetException(ex);
          return;
        }
        State = -2;
        Builder.SetResult();
      }

      void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
      {
      }
    }

    /// <summary>
    /// ItemId is passed to oP and stored in Owner.userId, and then operation 17 runs.
    /// </summary>
    private sealed class MarkItemAsync : IAsyncStateMachine
    {
      public int State;
      public AsyncTaskMethodBuilder Builder;
      public string ItemId;
      public ContentClient Owner;
      private TaskAwaiter Awaiter;

      void IAsyncStateMachine.MoveNext()
      {
        int state = State;
        try
        {
          TaskAwaiter awaiter;
          if (state != 0)
          {
            Owner.RequireAccountSubdomain();
            Owner.oP(ItemId, "Item id must be set before calling this method.");
            Owner.userId.SetValue(ItemId);
            awaiter = Owner.StartOperationAsync(17).GetAwaiter();
            if (!awaiter.IsCompleted)
            {
              State = state = 0;
              Awaiter = awaiter;
              MarkItemAsync stateMachine = this;
              Builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
              return;
            }
          }
          else
          {
            awaiter = Awaiter;
            Awaiter = default(TaskAwaiter);
            State = state = -1;
          }
          awaiter.GetResult();
        }
        catch (Exception ex)
        {
          State = -2;
          Builder.SetException(ex);
          return;
        }
        State = -2;
        Builder.SetResult();
      }

      void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
      {
      }
    }

    /// <summary>
    /// Runs three awaits in order: operation 28 for the item, then operation 9 inside a window
    /// opened by BeginTransfer and closed by EndTransfer, then B over Owner.contentBuffer. State
    /// records which await is pending, as 0, 1 or 2.
    /// </summary>
    private sealed class PublishItemAsync : IAsyncStateMachine
    {
      public int State;
      public AsyncTaskMethodBuilder Builder;
      public string ItemId;
      public ContentClient Owner;
      private TaskAwaiter Awaiter;

      void IAsyncStateMachine.MoveNext()
      {
        int state = State;
        try
        {
          TaskAwaiter awaiter;
          // One awaiter local and one machine local serve all three suspension points.
          PublishItemAsync stateMachine;
          // States 1 and 2 skip the first stage, because operation 28 and the transfer setup
          // already ran before that suspension.
          if (state != 1 && state != 2)
          {
            if (state != 0)
            {
              Owner.RequireAccountSubdomain();
              Owner.oP(ItemId, "Item id must be set before calling this method.");
              Owner.itemId.SetValue(ItemId);
              awaiter = Owner.StartOperationAsync(28).GetAwaiter();
              if (!awaiter.IsCompleted)
              {
                State = state = 0;
                Awaiter = awaiter;
                stateMachine = this;
                Builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
                return;
              }
            }
            else
            {
              awaiter = Awaiter;
              Awaiter = default(TaskAwaiter);
              State = state = -1;
            }
            awaiter.GetResult();
            // Transfer setup happens only after operation 28 succeeded. If that operation threw,
            // BeginTransfer is never called and there is nothing for EndTransfer to undo.
            Owner.ApplyOption(true, Owner.byteCounter);
            Owner.BeginTransfer();
            // The flag is set after BeginTransfer returns. If BeginTransfer throws, control goes
            // to the outer catch without reaching the finally below, and the flag stays unchanged.
            Owner.transferInProgress = true;
          }
          // State 2 means only the final await is outstanding. Every other state passes through
          // operation 9.
          if (state != 2)
          {
            try
            {
              if (state != 1)
              {
                awaiter = Owner.StartOperationAsync(9).GetAwaiter();
                if (!awaiter.IsCompleted)
                {
                  // Suspending with 1 makes the resume land back inside this try, so the transfer
                  // window stays open across the wait.
                  State = state = 1;
                  Awaiter = awaiter;
                  stateMachine = this;
                  Builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
                  return;
                }
              }
              else
              {
                awaiter = Awaiter;
                Awaiter = default(TaskAwaiter);
                State = state = -1;
              }
              awaiter.GetResult();
            }
            finally
            {
              // EndTransfer runs once operation 9 has finished or thrown. While the method is
              // suspended at state 1, the window stays open.
              if (state < 0)
              {
                Owner.EndTransfer();
                Owner.transferInProgress = false;
              }
            }
            // B is called only after the transfer window has closed, so a failure here does not
            // trigger EndTransfer.
            awaiter = Owner.B(Owner.contentBuffer, true).GetAwaiter();
            if (!awaiter.IsCompleted)
            {
              // State 2 makes the resume skip both earlier stages and go straight to GetResult on
              // B's awaiter.
              State = state = 2;
              Awaiter = awaiter;
              stateMachine = this;
              Builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
              return;
            }
          }
          else
          {
            awaiter = Awaiter;
            Awaiter = default(TaskAwaiter);
            State = state = -1;
          }
          awaiter.GetResult();
        }
        catch (Exception ex)
        {
          State = -2;
          Builder.SetException(ex);
          return;
        }
        State = -2;
        Builder.SetResult();
      }

      void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
      {
      }
    }

    /// <summary>
    /// Chooses between Owner.itemId and Owner.itemPath by whether ItemId contains '/', then runs
    /// operation 5.
    /// </summary>
    private sealed class DeleteItemOrFolderAsync : IAsyncStateMachine
    {
      public int State;
      public AsyncTaskMethodBuilder Builder;
      public string ItemId;
      public ContentClient Owner;
      private TaskAwaiter Awaiter;

      void IAsyncStateMachine.MoveNext()
      {
        int state = State;
        try
        {
          TaskAwaiter awaiter;
          if (state != 0)
          {
            Owner.RequireAccountSubdomain();
            // An explicit null check is used here in place of oP. An empty string passes and,
            // having no '/', is stored as an id.
            if (ItemId == null) throw new ApiException(202, "Item id can not be null when calling this method.");
            // Both fields are cleared first so that only the one chosen below holds a value when
            // the operation starts.
            Owner.itemId.Clear();
            Owner.itemPath.Clear();
            // For example, "12345" has no slash and is stored in itemId, while "folder/sub" is
            // stored in itemPath.
            if (ItemId.IndexOf('/') == -1)
            {
              Owner.itemId.SetValue(ItemId);
            }
            else
            {
              Owner.itemPath.SetValue(ItemId);
            }
            awaiter = Owner.StartOperationAsync(5).GetAwaiter();
            if (!awaiter.IsCompleted)
            {
              State = state = 0;
              Awaiter = awaiter;
              DeleteItemOrFolderAsync stateMachine = this;
              Builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
              return;
            }
          }
          else
          {
            awaiter = Awaiter;
            Awaiter = default(TaskAwaiter);
            State = state = -1;
          }
          awaiter.GetResult();
        }
        catch (Exception ex)
        {
          State = -2;
          Builder.SetException(ex);
          return;
        }
        State = -2;
        Builder.SetResult();
      }

      void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
      {
      }
    }

    /// <summary>
    /// Has the same shape as DeleteLinkAsync, with LinkId stored in Owner.linkId, but runs
    /// operation 13.
    /// </summary>
    private sealed class RemoveLinkAsync : IAsyncStateMachine
    {
      public int State;
      public AsyncTaskMethodBuilder Builder;
      public string LinkId;
      public ContentClient Owner;
      private TaskAwaiter Awaiter;

      void IAsyncStateMachine.MoveNext()
      {
        int state = State;
        try
        {
          TaskAwaiter awaiter;
          if (state != 0)
          {
            Owner.RequireAccountSubdomain();
            Owner.oP(LinkId, "Link id must be set before calling this method.");
            Owner.linkId.SetValue(LinkId);
            awaiter = Owner.StartOperationAsync(13).GetAwaiter();
            if (!awaiter.IsCompleted)
            {
              State = state = 0;
              Awaiter = awaiter;
              RemoveLinkAsync stateMachine = this;
              Builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
              return;
            }
          }
          else
          {
            awaiter = Awaiter;
            Awaiter = default(TaskAwaiter);
            State = state = -1;
          }
          awaiter.GetResult();
        }
        catch (Exception ex)
        {
          State = -2;
          Builder.SetException(ex);
          return;
        }
        State = -2;
        Builder.SetResult();
      }

      void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
      {
      }
    }

    /// <summary>
    /// Routes UserOrEmail to either the user id or the email field on Owner, runs operation 19, and
    /// afterwards clears the email field.
    /// </summary>
    private sealed class RemoveUserAsync : IAsyncStateMachine
    {
      public int State;
      public AsyncTaskMethodBuilder Builder;
      public string UserOrEmail;
      public ContentClient Owner;
      private TaskAwaiter Awaiter;

      void IAsyncStateMachine.MoveNext()
      {
        int state = State;
        try
        {
          if (state != 0)
          {
            Owner.RequireAccountSubdomain();
            // Null is rejected with ApiException 202. Any other string, including an empty one, is
            // routed by the '@' test.
            if (UserOrEmail == null) throw new ApiException(202, "user id or email address can not be null when calling this method.");
            // A value without '@', such as "u17", goes to userId. Any value containing '@' goes to
            // emailAddress.
            if (UserOrEmail.IndexOf('@') == -1)
            {
              Owner.userId.SetValue(UserOrEmail);
            }
            else
            {
              Owner.emailAddress.SetValue(UserOrEmail);
            }
          }
          try
          {
            TaskAwaiter awaiter;
            if (state != 0)
            {
              awaiter = Owner.StartOperationAsync(19).GetAwaiter();
              if (!awaiter.IsCompleted)
              {
                State = state = 0;
                Awaiter = awaiter;
                RemoveUserAsync stateMachine = this;
                Builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
                return;
              }
            }
            else
            {
              awaiter = Awaiter;
              Awaiter = default(TaskAwaiter);
              State = state = -1;
            }
            awaiter.GetResult();
          }
          finally
          {
            // Only emailAddress is cleared, once the operation has ended. A value written to
            // userId is not touched here, and nothing is cleared while the method is suspended at
            // state 0.
            if (state < 0)
            {
              Owner.emailAddress.Clear();
            }
          }
        }
        catch (Exception ex)
        {
          State = -2;
          Builder.SetException(ex);
          return;
        }
        State = -2;
        Builder.SetResult();
      }

      void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
      {
      }
    }

    /// <summary>
    /// Passes FolderId and UserId to oP, writes them to Owner.itemId and Owner.userId, and runs
    /// operation 23.
    /// </summary>
    private sealed class AddFolderUserAsync : IAsyncStateMachine
    {
      public int State;
      public AsyncTaskMethodBuilder Builder;
      public string FolderId;
      public string UserId;
      public ContentClient Owner;
      private TaskAwaiter Awaiter;

      void IAsyncStateMachine.MoveNext()
      {
        int state = State;
        try
        {
          TaskAwaiter awaiter;
          if (state != 0)
          {
            Owner.RequireAccountSubdomain();
            Owner.oP(FolderId, "Folder id must be set before calling this method.");
            Owner.oP(UserId, "User id must be set before calling this method.");
            Owner.itemId.SetValue(FolderId);
            Owner.userId.SetValue(UserId);
            awaiter = Owner.StartOperationAsync(23).GetAwaiter();
            if (!awaiter.IsCompleted)
            {
              State = state = 0;
              Awaiter = awaiter;
              AddFolderUserAsync stateMachine = this;
              Builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
              return;
            }
          }
          else
          {
            awaiter = Awaiter;
            Awaiter = default(TaskAwaiter);
            State = state = -1;
          }
          awaiter.GetResult();
        }
        catch (Exception ex)
        {
          State = -2;
          Builder.SetException(ex);
          return;
        }
        State = -2;
        Builder.SetResult();
      }

      void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
      {
      }
    }

    /// <summary>
    /// Writes ItemId to Owner.itemId and runs operation 6, completing with no value.
    /// </summary>
    private sealed class ArchiveItemAsync : IAsyncStateMachine
    {
      public int State;
      public AsyncTaskMethodBuilder Builder;
      public string ItemId;
      public ContentClient Owner;
      private TaskAwaiter Awaiter;

      void IAsyncStateMachine.MoveNext()
      {
        int state = State;
        try
        {
          TaskAwaiter awaiter;
          if (state != 0)
          {
            Owner.RequireAccountSubdomain();
            Owner.itemId.SetValue(ItemId);
            awaiter = Owner.StartOperationAsync(6).GetAwaiter();
            if (!awaiter.IsCompleted)
            {
              State = state = 0;
              Awaiter = awaiter;
              ArchiveItemAsync stateMachine = this;
              Builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
              return;
            }
          }
          else
          {
            awaiter = Awaiter;
            Awaiter = default(TaskAwaiter);
            State = state = -1;
          }
          awaiter.GetResult();
        }
        catch (Exception ex)
        {
          State = -2;
          Builder.SetException(ex);
          return;
        }
        State = -2;
        Builder.SetResult();
      }

      void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
      {
      }
    }

    /// <summary>
    /// Takes no input: after RequireAccountSubdomain it only runs operation 14.
    /// </summary>
    private sealed class RefreshAsync : IAsyncStateMachine
    {
      public int State;
      public AsyncTaskMethodBuilder Builder;
      public ContentClient Owner;
      private TaskAwaiter Awaiter;

      void IAsyncStateMachine.MoveNext()
      {
        int state = State;
        try
        {
          TaskAwaiter awaiter;
          if (state != 0)
          {
            Owner.RequireAccountSubdomain();
            awaiter = Owner.StartOperationAsync(14).GetAwaiter();
            if (!awaiter.IsCompleted)
            {
              State = state = 0;
              Awaiter = awaiter;
              RefreshAsync stateMachine = this;
              Builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
              return;
            }
          }
          else
          {
            awaiter = Awaiter;
            Awaiter = default(TaskAwaiter);
            State = state = -1;
          }
          // The task completes once operation 14 has finished. Any outcome is left in Owner state
          // rather than returned.
          awaiter.GetResult();
        }
        catch (Exception ex)
        {
          State = -2;
          Builder.SetException(ex);
          return;
        }
        State = -2;
        Builder.SetResult();
      }

      void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
      {
      }
    }

    /// <summary>
    /// Passes LinkId to oP, stores it in Owner.linkId and runs operation 15.
    /// </summary>
    private sealed class ConfirmLinkAsync : IAsyncStateMachine
    {
      public int State;
      public AsyncTaskMethodBuilder Builder;
      public string LinkId;
      public ContentClient Owner;
      private TaskAwaiter Awaiter;

      void IAsyncStateMachine.MoveNext()
      {
        int state = State;
        try
        {
          TaskAwaiter awaiter;
          if (state != 0)
          {
            Owner.RequireAccountSubdomain();
            Owner.oP(LinkId, "Link id must be set before calling this method.");
            Owner.linkId.SetValue(LinkId);
            awaiter = Owner.StartOperationAsync(15).GetAwaiter();
            if (!awaiter.IsCompleted)
            {
              State = state = 0;
              Awaiter = awaiter;
              ConfirmLinkAsync stateMachine = this;
              Builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
              return;
            }
          }
          else
          {
            awaiter = Awaiter;
            Awaiter = default(TaskAwaiter);
            State = state = -1;
          }
          awaiter.GetResult();
        }
        catch (Exception ex)
        {
          State = -2;
          Builder.SetException(ex);
          return;
        }
        State = -2;
        Builder.SetResult();
      }

      void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
      {
      }
    }

    private sealed partial class FolderOpStateMachine : IAsyncStateMachine
    {
      /// <summary>
      /// Uses the same state codes as the other machines: 0 while suspended, -1 after resuming, -2
      /// when done.
      /// </summary>
      public int State;
      /// <summary>
      /// The non-generic builder means the task it drives carries no value.
      /// </summary>
      public AsyncTaskMethodBuilder Builder;
      public string FolderId;
      public ContentClient Owner;
      private TaskAwaiter Awaiter;
    }
  }
}
