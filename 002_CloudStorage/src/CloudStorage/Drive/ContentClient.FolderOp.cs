using System;
using System.Runtime.CompilerServices;

namespace CloudStorage
{
    internal sealed partial class ContentClient
    {
        /// <summary>
        /// Lists the access controls of one folder (service call 24, GET /Items(id)/AccessControls).
        /// States as in the other machines: 0 waits on the call, -1 runs, -2 is done.
        /// </summary>
        private sealed partial class FolderOpStateMachine
        {
            /// <summary>
            /// Each resume runs this method again; State tells a first entry from a resume.
            /// </summary>
            void IAsyncStateMachine.MoveNext()
            {
                int state = State;
                try
                {
                    TaskAwaiter awaiter;
                    // Any state other than 0 is a first entry, so the checks and the service call
                    // run only once and never again on resume.
                    if (state != 0)
                    {
                        Owner.RequireAccountSubdomain();
                        Owner.oP(FolderId, "FolderId must be set before calling this method.");
                        Owner.itemId.SetValue(FolderId);
                        awaiter = Owner.StartOperationAsync(24).GetAwaiter();
                        if (!awaiter.IsCompleted)
                        {
                            // State 0 is stored before the continuation is scheduled, so the
                            // resumed call takes the else branch.
                            State = state = 0;
                            Awaiter = awaiter;
                            FolderOpStateMachine stateMachine = this;
                            Builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
                            return;
                        }
                    }
                    else
                    {
                        awaiter = Awaiter;
                        // Clearing the field drops the reference to the finished task.
                        Awaiter = default(TaskAwaiter);
                        State = state = -1;
                    }
                    // GetResult rethrows a failure of the call, and the catch turns it into the
                    // method's fault.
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
    }
}
