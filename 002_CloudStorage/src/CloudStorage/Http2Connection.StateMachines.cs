/*
 * Hand-written async state machines that each run one Http2Connection operation and report how it
 * ended through an AsyncTaskMethodBuilder. Each one holds the call's arguments and the owning
 * connection in public fields, which must be filled in before the machine is started through its
 * builder. Three of them finish in a single MoveNext call: they invoke a member of the owner, then
 * set the builder's result, or its exception if the call throws. WriteDataStateMachine can suspend
 * once on a pending task and finish on a later MoveNext. Every exit path sets state to -2, which
 * marks the machine as finished.
 */
namespace CloudStorage
{
    using System;
    internal partial class Http2Connection : TransportBase
    {
        private sealed partial class EmptyStateMachine : System.Runtime.CompilerServices.IAsyncStateMachine
        {
            void System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(System.Runtime.CompilerServices.IAsyncStateMachine stateMachine)
            {
            }
        }
        private sealed class UpdateSettingStateMachine : System.Runtime.CompilerServices.IAsyncStateMachine
        {
            /// <summary>
            /// Set to -2 when the machine finishes; this MoveNext never reads it, because the body
            /// always runs to the end in one call.
            /// </summary>
            public int state;

            public System.Runtime.CompilerServices.AsyncTaskMethodBuilder builder;

            public int streamId;

            public string value;

            public CloudStorage.Http2Connection owner;

            void System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext()
            {
                try
                {
                    // When fml is null the call does nothing, and the task still completes
                    // successfully.
                    if (owner.fml != null)
                    {
                        owner.fml.c(streamId, value);
                    }
                }
                catch (Exception ex)
                {
                    // An exception from c goes into the task instead of escaping MoveNext, so the
                    // awaiting caller sees it.
                    state = -2;
                    builder.SetException(ex);
                    return;
                }
                state = -2;
                builder.SetResult();
            }

            /// <summary>
            /// Empty because the machine is a class: the builder already reaches it by reference,
            /// so there is no copy to re-point.
            /// </summary>
            void System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(System.Runtime.CompilerServices.IAsyncStateMachine stateMachine)
            {
            }
        }
        private sealed class NotifyStateMachine : System.Runtime.CompilerServices.IAsyncStateMachine
        {
            public int state;

            public System.Runtime.CompilerServices.AsyncTaskMethodBuilder builder;

            public int streamId;

            public string message;

            public CloudStorage.Http2Connection owner;

            void System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext()
            {
                try
                {
                    // When fml is null the notification is skipped, and the task still succeeds.
                    if (owner.fml != null)
                    {
                        owner.fml.J(streamId, message);
                    }
                }
                catch (Exception ex)
                {
                    state = -2;
                    builder.SetException(ex);
                    return;
                }
                state = -2;
                builder.SetResult();
            }

            void System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(System.Runtime.CompilerServices.IAsyncStateMachine stateMachine)
            {
            }
        }
        private sealed class TransferStateMachine : System.Runtime.CompilerServices.IAsyncStateMachine
        {
            public int state;

            public System.Runtime.CompilerServices.AsyncTaskMethodBuilder builder;

            public int streamId;

            public long offset;

            public byte[] data;

            public CloudStorage.Http2Connection owner;

            void System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext()
            {
                try
                {
                    // The third argument comes from calling F(offset) on the fxy entry for
                    // streamId. A failure in that lookup or in FireTransfer faults the returned
                    // task rather than throwing to the caller.
                    owner.FireTransfer(streamId, offset, owner.fxy[streamId].F(offset), data);
                }
                catch (Exception ex)
                {
                    state = -2;
                    builder.SetException(ex);
                    return;
                }
                state = -2;
                builder.SetResult();
            }

            void System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(System.Runtime.CompilerServices.IAsyncStateMachine stateMachine)
            {
            }
        }
        private sealed class WriteDataStateMachine : System.Runtime.CompilerServices.IAsyncStateMachine
        {
            public int state;

            public System.Runtime.CompilerServices.AsyncTaskMethodBuilder builder;

            public int count;

            public byte[] buffer;

            public CloudStorage.Http2Connection owner;

            /// <summary>
            /// Holds the pending awaiter between the MoveNext call that suspends and the one that
            /// resumes. It is cleared on resume so the finished task is no longer referenced.
            /// </summary>
            private System.Runtime.CompilerServices.TaskAwaiter awaiter;

            void System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext()
            {
                try
                {
                    System.Runtime.CompilerServices.TaskAwaiter current;
                    // State 0 means MoveNext is being called back after Bk's task completed, so
                    // the setup in the else branch must not run again.
                    if (state == 0)
                    {
                        current = awaiter;
                        awaiter = default(System.Runtime.CompilerServices.TaskAwaiter);
                        state = -1;
                    }
                    else
                    {
                        // Runs only on the first entry. It passes buffer.Length, not count, so
                        // fme.v receives the whole array.
                        if (owner.fme != null)
                        {
                            owner.fme.v(buffer, 0, buffer.Length);
                        }
                        // o grows by count before the write is awaited, so it already includes
                        // bytes whose write may later fail. For example, o = 100 and count = 20
                        // gives 120.
                        owner.o = owner.o + count;
                        current = owner.Bk(count, buffer).GetAwaiter();
                        // If the task is still pending, setting state to 0 and storing the awaiter
                        // lets the next MoveNext skip straight to GetResult.
                        // AwaitUnsafeOnCompleted arranges that later call.
                        if (!current.IsCompleted)
                        {
                            state = 0;
                            awaiter = current;
                            WriteDataStateMachine machine = this;
                            builder.AwaitUnsafeOnCompleted(ref current, ref machine);
                            return;
                        }
                    }
                    // Rethrows any failure of Bk's task, so the catch below faults this machine's
                    // task.
                    current.GetResult();
                }
                catch (Exception ex)
                {
                    state = -2;
                    builder.SetException(ex);
                    return;
                }
                state = -2;
                builder.SetResult();
            }

            void System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(System.Runtime.CompilerServices.IAsyncStateMachine stateMachine)
            {
            }
        }
    }
}
