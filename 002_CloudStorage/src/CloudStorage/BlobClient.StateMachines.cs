/*
 * Runs several BlobClient operations as IAsyncStateMachine classes, each of which checks its
 * inputs, prepares a TextBuffer request through helper calls on the shared Client, awaits one or
 * more tasks and then completes its AsyncTaskMethodBuilder. Progress lives in State: a value from
 * the suspended set (0, or 0 to 3 in GetAccessPoliciesStateMachine) resumes after an await, any
 * other value starts from the top, -1 marks running again and -2 marks finished.
 * Builder.AwaitUnsafeOnCompleted arranges for MoveNext to be called again once an awaited task
 * completes, and each exception thrown inside the try is handed to Builder.SetException rather
 * than escaping MoveNext. Several machines read values from Client fields such as cvj, cvx, cvr
 * and cvb, so those must hold the intended text before a machine starts. The batch machine checks
 * one subresponse per name, and the access-policy machine fills the client's cuz list.
 */
namespace CloudStorage {
    using System;
    using System.Runtime.CompilerServices;

    internal partial class BlobClient : StorageClientBase, IComponentHost, IEventSource, IStorageClient {
        /// <summary>
        /// Passes comp=undelete, restype=container and the deleted container's name and version
        /// headers to the client helpers, then awaits the task from M once; its only suspension
        /// point is state 0.
        /// </summary>
        private sealed class UndeleteContainerStateMachine : IAsyncStateMachine {
            public int State;
            public AsyncTaskMethodBuilder Builder;
            public string ContainerName;
            public string ContainerVersion;
            public BlobClient Client;
            private TextBuffer Request;
            private TaskAwaiter Awaiter;
            public UndeleteContainerStateMachine() {
            }
            void IAsyncStateMachine.MoveNext() {
                // Local copy of State: 0 means this call resumes after the await below, and any
                // other value starts the operation.
                int type = this.State;
                try {
                    TaskAwaiter awaiter;
                    UndeleteContainerStateMachine stateMachine;
                    if (type != 0) {
                        // ContainerName is handed to c with its own message before Request exists,
                        // so if c throws, nothing else runs and the catch faults the task.
                        this.Client.c(this.ContainerName, "Container must be specified when calling this method.", true);
                        this.Request = new TextBuffer();
                        // Request is given to v with the container name and an empty blob part;
                        // its text is read again through Request.x() when M is called.
                        this.Client.v(this.ContainerName, "", this.Request);
                        this.Client.oQ("restype", "container");
                        this.Client.oQ("comp", "undelete");
                        this.Client.oo("x-ms-deleted-container-name", this.ContainerName);
                        // ContainerVersion is passed as given, with no check in this method.
                        this.Client.oo("x-ms-deleted-container-version", this.ContainerVersion);
                        // The awaiter is taken before the completion test; if the task has already
                        // finished, control falls straight through to GetResult without
                        // suspending.
                        awaiter = this.Client.M(this.Request.x(), 5, "").GetAwaiter();
                        // Not yet complete: state 0 and the awaiter are stored in fields and
                        // MoveNext returns; the next MoveNext call enters the else branch below.
                        if (!awaiter.IsCompleted) {
                            this.State = type = 0;
                            this.Awaiter = awaiter;
                            stateMachine = this;
                            this.Builder.AwaitUnsafeOnCompleted<TaskAwaiter, UndeleteContainerStateMachine>(ref awaiter, ref stateMachine);
                            return;
                        }
                    } else {
                        awaiter = this.Awaiter;
                        // Resetting the stored awaiter drops its reference to the finished task.
                        this.Awaiter = new TaskAwaiter();
                        // -1 marks the machine as running again for the rest of this call.
                        this.State = type = -1;
                    }
                    // GetResult rethrows any failure of the awaited task, which the catch below
                    // turns into a faulted result.
                    awaiter.GetResult();
                }
                catch (Exception ex) {
                    // -2 marks completion; Request is released and the exception becomes the
                    // builder's task fault instead of leaving MoveNext.
                    this.State = -2;
                    this.Request = null;
                    this.Builder.SetException(ex);
                    return;
                }
                this.State = -2;
                this.Request = null;
                // Reached only when the await completed without error.
                this.Builder.SetResult();
            }

            /// <summary>
            /// The machine is a class, so the builder never hands back a copy and there is nothing
            /// to store here.
            /// </summary>
            void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine) {
            }
        }

        /// <summary>
        /// Looks up the named blob with FindBlobItem and passes its six stored values as
        /// cache-control and content headers, together with the client's lease id and If-Match
        /// values, before awaiting M once.
        /// </summary>
        private sealed class SetBlobPropertiesStateMachine : IAsyncStateMachine {
            public int State;
            public AsyncTaskMethodBuilder Builder;
            public string BlobName;
            public BlobClient Client;
            /// <summary>
            /// Set from FindBlobItem and cleared on both exit paths, so no reference to it outlives
            /// the call.
            /// </summary>
            private ReportState BlobInfo;
            private TextBuffer Request;
            private TextBuffer ErrorRequest;
            private TaskAwaiter Awaiter;
            public SetBlobPropertiesStateMachine() {
            }
            void IAsyncStateMachine.MoveNext() {
                int type = this.State;
                try {
                    TaskAwaiter awaiter;
                    SetBlobPropertiesStateMachine stateMachine;
                    if (type != 0) {
                        this.Client.BB();
                        this.Client.c(this.BlobName, "Blob must be specified when calling this method.", true);
                        // A null lookup stops the call with ApiException 604 before any request
                        // text is built; the throw is inside the try, so the caller sees a faulted
                        // task, not a synchronous exception.
                        this.BlobInfo = this.Client.FindBlobItem(this.BlobName);
                        if (this.BlobInfo == null) {
                            this.ErrorRequest = new TextBuffer();
                            // The message is built in ErrorRequest from three fragments and read
                            // back with x() for the exception.
                            this.ErrorRequest.E("Could not find an item in the Blob");
                            this.ErrorRequest.x("s collection property");
                            this.ErrorRequest.x(" with the specified blob name.");
                            throw new ApiException(604, this.ErrorRequest.x());
                        }
                        this.Request = new TextBuffer();
                        // The path comes from the client's cvj text plus BlobName, so cvj must
                        // already hold the right value when the machine starts.
                        this.Client.v(this.Client.cvj.x(), this.BlobName, this.Request);
                        this.Client.oQ("comp", "properties");
                        // Lease id and If-Match come from the client's cvx and cvr buffers,
                        // whatever they hold at this point.
                        this.Client.of("x-ms-lease-id", this.Client.cvx.x());
                        this.Client.of("If-Match", this.Client.cvr.x());
                        // Header values map by position, not by getter name: GetLabel gives
                        // cache-control, GetSource disposition, GetTarget encoding, GetOwner
                        // language, GetLocation the MD5 and GetReference the content type.
                        this.Client.of("x-ms-blob-cache-control", this.BlobInfo.GetLabel());
                        this.Client.of("x-ms-blob-content-disposition", this.BlobInfo.GetSource());
                        this.Client.of("x-ms-blob-content-encoding", this.BlobInfo.GetTarget());
                        this.Client.of("x-ms-blob-content-language", this.BlobInfo.GetOwner());
                        this.Client.of("x-ms-blob-content-md5", this.BlobInfo.GetLocation());
                        this.Client.of("x-ms-blob-content-type", this.BlobInfo.GetReference());
                        awaiter = this.Client.M(this.Request.x(), 5, "").GetAwaiter();
                        if (!awaiter.IsCompleted) {
                            this.State = type = 0;
                            this.Awaiter = awaiter;
                            stateMachine = this;
                            this.Builder.AwaitUnsafeOnCompleted<TaskAwaiter, SetBlobPropertiesStateMachine>(ref awaiter, ref stateMachine);
                            return;
                        }
                    } else {
                        awaiter = this.Awaiter;
                        this.Awaiter = new TaskAwaiter();
                        this.State = type = -1;
                    }
                    awaiter.GetResult();
                }
                catch (Exception ex) {
                    this.State = -2;
                    this.BlobInfo = null;
                    this.Request = null;
                    this.Builder.SetException(ex);
                    return;
                }
                this.State = -2;
                this.BlobInfo = null;
                this.Request = null;
                this.Builder.SetResult();
            }

            void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine) {
            }
        }

        /// <summary>
        /// Async state machine that sends the client's metadata collection for a blob of the
        /// current container, or for the container itself when no blob is named.
        /// </summary>
        private sealed class SetBlobMetadataStateMachine : IAsyncStateMachine {
            public int State;
            public AsyncTaskMethodBuilder Builder;
            public string BlobName;
            public BlobClient Client;
            private TextBuffer Request;
            private TaskAwaiter Awaiter;
            public SetBlobMetadataStateMachine() {
            }
            void IAsyncStateMachine.MoveNext() {
                int type = this.State;
                try {
                    TaskAwaiter awaiter;
                    SetBlobMetadataStateMachine stateMachine;
                    if (type != 0) {
                        this.Client.BB();
                        this.Request = new TextBuffer();
                        // Unlike the other blob machines, BlobName goes to no check here, so an
                        // empty name is accepted and leads to the container form below.
                        this.Client.v(this.Client.cvj.x(), this.BlobName, this.Request);
                        // The restype=container query is added only when W reports the blob name
                        // as empty-length (0). That makes the same code path address either the
                        // blob or its container.
                        this.Client.I(((ComponentCore) this.Client).W(this.BlobName) == 0, "restype", "container");
                        this.Client.oQ("comp", "metadata");
                        this.Client.of("x-ms-lease-id", this.Client.cvx.x());
                        // The metadata comes from the client's cvb collection, which must be
                        // filled before the machine starts.
                        this.Client.AppendMetadataHeaders(this.Client.cvb);
                        awaiter = this.Client.M(this.Request.x(), 5, "").GetAwaiter();
                        if (!awaiter.IsCompleted) {
                            this.State = type = 0;
                            this.Awaiter = awaiter;
                            stateMachine = this;
                            this.Builder.AwaitUnsafeOnCompleted<TaskAwaiter, SetBlobMetadataStateMachine>(ref awaiter, ref stateMachine);
                            return;
                        }
                    } else {
                        awaiter = this.Awaiter;
                        this.Awaiter = new TaskAwaiter();
                        this.State = type = -1;
                    }
                    awaiter.GetResult();
                }
                catch (Exception ex) {
                    this.State = -2;
                    this.Request = null;
                    this.Builder.SetException(ex);
                    return;
                }
                this.State = -2;
                this.Request = null;
                this.Builder.SetResult();
            }

            void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine) {
            }
        }

        /// <summary>
        /// Checks size and sequence-number arguments, then prepares a comp=properties request whose
        /// content-length and sequence-number headers are added only for the options actually
        /// chosen.
        /// </summary>
        private sealed class ResizePageBlobStateMachine : IAsyncStateMachine {
            public int State;
            public AsyncTaskMethodBuilder Builder;
            public string BlobName;
            public long NewSize;
            public int SequenceNumAction;
            public long NewSequenceNum;
            public BlobClient Client;
            private TextBuffer Request;
            private TaskAwaiter Awaiter;
            public ResizePageBlobStateMachine() {
            }
            void IAsyncStateMachine.MoveNext() {
                int type = this.State;
                try {
                    TaskAwaiter awaiter;
                    ResizePageBlobStateMachine stateMachine;
                    if (type != 0) {
                        this.Client.BB();
                        this.Client.c(this.BlobName, "PageBlob must be specified when calling this method.", true);
                        // -1 means no size is given; any other NewSize must be non-negative and
                        // 512-aligned. Example: 1024 passes (1024 % 512 = 0), 1000 fails
                        // (remainder 488), and -512 fails as negative.
                        if (this.NewSize != -1L && (this.NewSize < 0L || this.NewSize % 512L != 0L))
                            throw new ApiException(202, "NewSize must be -1, or a value that is greater than or equal to 0 and a multiple of 512.");
                        // Actions range 0 to 3; action 0 adds no sequence headers at all.
                        if (this.SequenceNumAction < 0 || this.SequenceNumAction > 3)
                            throw new ApiException(202, "SequenceNumAction must be 0, 1, 2, or 3.");
                        // Only actions 2 and 3 use NewSequenceNum, so only they require it to be
                        // non-negative; with action 1 a negative value is neither checked nor
                        // passed on.
                        if (this.SequenceNumAction >= 2 && this.NewSequenceNum < 0L)
                            throw new ApiException(202, "When SequenceNumAction is 2 or 3, NewSequenceNum must be a value in the range 0 to 2^63 - 1.");
                        this.Request = new TextBuffer();
                        this.Client.v(this.Client.cvj.x(), this.BlobName, this.Request);
                        this.Client.oQ("comp", "properties");
                        this.Client.of("x-ms-lease-id", this.Client.cvx.x());
                        this.Client.of("If-Match", this.Client.cvr.x());
                        // With -1 no content-length header is added, so the request carries no
                        // size.
                        if (!(this.NewSize == -1L))
                            this.Client.ov("x-ms-blob-content-length", this.NewSize);
                        if (this.SequenceNumAction != 0) {
                            // WritePageWriteMode receives the action and the client's ifl buffer;
                            // the text ifl holds afterwards becomes the
                            // x-ms-sequence-number-action value.
                            this.Client.WritePageWriteMode(this.SequenceNumAction, this.Client.ifl);
                            this.Client.oo("x-ms-sequence-number-action", this.Client.ifl.x());
                            // Example: action 2 with NewSequenceNum 7 adds
                            // x-ms-blob-sequence-number 7, while action 1 adds only the action
                            // header.
                            if (this.SequenceNumAction >= 2)
                                this.Client.ov("x-ms-blob-sequence-number", this.NewSequenceNum);
                        }
                        awaiter = this.Client.M(this.Request.x(), 5, "").GetAwaiter();
                        if (!awaiter.IsCompleted) {
                            this.State = type = 0;
                            this.Awaiter = awaiter;
                            stateMachine = this;
                            this.Builder.AwaitUnsafeOnCompleted<TaskAwaiter, ResizePageBlobStateMachine>(ref awaiter, ref stateMachine);
                            return;
                        }
                    } else {
                        awaiter = this.Awaiter;
                        this.Awaiter = new TaskAwaiter();
                        this.State = type = -1;
                    }
                    awaiter.GetResult();
                }
                catch (Exception ex) {
                    this.State = -2;
                    this.Request = null;
                    this.Builder.SetException(ex);
                    return;
                }
                this.State = -2;
                this.Request = null;
                this.Builder.SetResult();
            }

            void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine) {
            }
        }

        /// <summary>
        /// Builds one batch request, awaits BatchRequest.W(), then checks one subresponse per blob
        /// name, raising FireError for each non-202 status and throwing ApiException 600 after all
        /// have been examined if any failed.
        /// </summary>
        private sealed class DeleteBlobBatchStateMachine : IAsyncStateMachine {
            public int State;
            public AsyncTaskMethodBuilder Builder;
            /// <summary>
            /// Entries must be TextBuffer instances, and index i pairs name i with subresponse i.
            /// </summary>
            public NameValueList BlobNames;
            public BlobClient Client;
            private BatchRequest BatchRequest;
            private TextBuffer RequestBody;
            private int ResponseCount;
            private TextBuffer ErrorMessage;
            private bool HasFailures;
            private int Index;
            private TextBuffer BlobName;
            private TextBuffer Response;
            private BatchSubresponse Subresponse;
            private TextBuffer StatusPart;
            private TextBuffer DetailPart;
            /// <summary>
            /// These positions are set anew from the current subresponse text on each pass.
            /// </summary>
            private int SeparatorIndex;
            private int SecondSeparatorIndex;
            private int LineEndIndex;
            private TaskAwaiter Awaiter;
            public DeleteBlobBatchStateMachine() {
            }
            void IAsyncStateMachine.MoveNext() {
                int type = this.State;
                try {
                    TaskAwaiter awaiter;
                    DeleteBlobBatchStateMachine stateMachine;
                    if (type != 0) {
                        // The body is three client values joined by CRLF, with the third passed
                        // through ByteSegmentFactory.Fn.
                        this.BatchRequest = new BatchRequest(null, this.Client.bcm);
                        this.RequestBody = new TextBuffer();
                        this.BatchRequest.k(256);
                        this.RequestBody.x(this.Client.xw() + "\r\n" + this.Client.xY() + "\r\n" + ByteSegmentFactory.Fn(this.Client.xF()));
                        this.BatchRequest.JJ(this.RequestBody.O());
                        awaiter = this.BatchRequest.W().GetAwaiter();
                        if (!awaiter.IsCompleted) {
                            this.State = type = 0;
                            this.Awaiter = awaiter;
                            stateMachine = this;
                            this.Builder.AwaitUnsafeOnCompleted<TaskAwaiter, DeleteBlobBatchStateMachine>(ref awaiter, ref stateMachine);
                            return;
                        }
                    } else {
                        awaiter = this.Awaiter;
                        this.Awaiter = new TaskAwaiter();
                        this.State = type = -1;
                    }
                    awaiter.GetResult();
                    // The count check guards the index pairing in the loop: with 3 names and 2
                    // subresponses the call fails with ApiException 0 before any blob is examined.
                    this.ResponseCount = this.BatchRequest.cA();
                    this.ErrorMessage = new TextBuffer();
                    if (this.ResponseCount != this.BlobNames.Count) {
                        this.ErrorMessage.O("Batch delete mismatch: expected %d, got %d.", new object[2] {
                            this.ResponseCount,
                            this.BlobNames.Count
                        });
                        throw new ApiException(0, this.ErrorMessage.x());
                    }
                    this.HasFailures = false;
                    // The loop bound reads cA() again, which matches BlobNames.Count after the
                    // check above.
                    for (this.Index = 0; this.Index < this.BatchRequest.cA(); ++this.Index) {
                        this.BlobName = (TextBuffer) this.BlobNames[this.Index];
                        this.Response = new TextBuffer();
                        this.Subresponse = this.BatchRequest.Jy(this.Index);
                        this.Response.T(this.Subresponse.rC());
                        this.StatusPart = new TextBuffer();
                        this.DetailPart = new TextBuffer();
                        // Three positions come from searching for a space, another space after the
                        // first, and CRLF. For a status line such as "HTTP/1.1 202 Accepted" the
                        // status sits between the two spaces and the detail between the second
                        // space and the line end.
                        this.SeparatorIndex = this.Response.mF(' ');
                        this.SecondSeparatorIndex = this.Response.E(' ', this.SeparatorIndex + 1);
                        this.LineEndIndex = this.Response.mT("\r\n");
                        // Both parts start from the full Response and are then given bounds:
                        // status from SeparatorIndex+1 to SecondSeparatorIndex, detail from
                        // SecondSeparatorIndex+1 to LineEndIndex.
                        this.StatusPart.mH(this.Response);
                        this.DetailPart.mH(this.Response);
                        this.StatusPart.U(this.SeparatorIndex + 1, this.SecondSeparatorIndex);
                        this.DetailPart.U(this.SecondSeparatorIndex + 1, this.LineEndIndex);
                        // Any status other than 202 counts as a failure; FireError is raised for
                        // that blob and the loop goes on, so later blobs are still checked.
                        if (this.StatusPart.E() != 202) {
                            this.ErrorMessage.k("Failed to delete blob '%s'. Details: %s %s.\n", new object[3] {
                                this.BlobName.x(),
                                this.StatusPart.x(),
                                this.DetailPart.x()
                            });
                            this.Client.FireError(this.StatusPart.E(), this.ErrorMessage.x());
                            this.HasFailures = true;
                        }
                        // Per-item fields are cleared on each pass so no subresponse stays
                        // referenced after its turn.
                        this.BlobName = null;
                        this.Response = null;
                        this.Subresponse = null;
                        this.StatusPart = null;
                        this.DetailPart = null;
                    }
                    // One exception after the loop, carrying ErrorMessage, covers every failed
                    // blob.
                    if (this.HasFailures)
                        throw new ApiException(600, this.ErrorMessage.x());
                }
                catch (Exception ex) {
                    this.State = -2;
                    this.BatchRequest = null;
                    this.RequestBody = null;
                    this.ErrorMessage = null;
                    this.Builder.SetException(ex);
                    return;
                }
                this.State = -2;
                this.BatchRequest = null;
                this.RequestBody = null;
                this.ErrorMessage = null;
                this.Builder.SetResult();
            }

            void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine) {
            }
        }

        /// <summary>
        /// Awaits M with mode 3 for the ContainerName path and a snapshot value, then calls
        /// ReadBlobProperties with the same name, snapshot and Options.
        /// </summary>
        private sealed class CreateSnapshotStateMachine : IAsyncStateMachine {
            public int State;
            public AsyncTaskMethodBuilder Builder;
            public string ContainerName;
            public string Snapshot;
            public ReportState Options;
            public BlobClient Client;
            private TextBuffer Request;
            private TaskAwaiter Awaiter;
            public CreateSnapshotStateMachine() {
            }
            void IAsyncStateMachine.MoveNext() {
                int type = this.State;
                try {
                    TaskAwaiter awaiter;
                    CreateSnapshotStateMachine stateMachine;
                    if (type != 0) {
                        this.Request = new TextBuffer();
                        // ContainerName is passed as the blob part after cvj, and no name check is
                        // made here.
                        this.Client.v(this.Client.cvj.x(), this.ContainerName, this.Request);
                        this.Client.oD("snapshot", this.Snapshot);
                        awaiter = this.Client.M(this.Request.x(), 3, "").GetAwaiter();
                        if (!awaiter.IsCompleted) {
                            this.State = type = 0;
                            this.Awaiter = awaiter;
                            stateMachine = this;
                            this.Builder.AwaitUnsafeOnCompleted<TaskAwaiter, CreateSnapshotStateMachine>(ref awaiter, ref stateMachine);
                            return;
                        }
                    } else {
                        awaiter = this.Awaiter;
                        this.Awaiter = new TaskAwaiter();
                        this.State = type = -1;
                    }
                    awaiter.GetResult();
                    // Runs only after the awaited task finished without error, so no properties
                    // are read for a failed call; an exception from ReadBlobProperties also faults
                    // the task.
                    this.Client.ReadBlobProperties(this.ContainerName, this.Snapshot, this.Options);
                }
                catch (Exception ex) {
                    this.State = -2;
                    this.Request = null;
                    this.Builder.SetException(ex);
                    return;
                }
                this.State = -2;
                this.Request = null;
                this.Builder.SetResult();
            }

            void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine) {
            }
        }

        /// <summary>
        /// Reads each /SignedIdentifiers entry into a FourPartText and appends it to the client's
        /// cuz list; it has four await points, states 0 to 3, one for the first probe and one for
        /// each optional policy field.
        /// </summary>
        private sealed class GetAccessPoliciesStateMachine : IAsyncStateMachine {
            public int State;
            public AsyncTaskMethodBuilder Builder;
            public BlobClient Client;
            private bool HasIdentifiers;
            private int IdentifierCount;
            private int Index;
            private FourPartText AccessPolicy;
            private bool HasExpiry;
            private bool HasPermission;
            private bool HasStart;
            private TaskAwaiter<bool> Awaiter;
            public GetAccessPoliciesStateMachine() {
            }
            void IAsyncStateMachine.MoveNext() {
                int type = this.State;
                try {
                    TaskAwaiter<bool> awaiter;
                    GetAccessPoliciesStateMachine stateMachine;
                    int step;
                    // A State of 0 to 3 resumes: step records which await finished and the code
                    // below skips to the matching block. Any other value starts by probing
                    // /SignedIdentifiers.
                    if (type >= 0 && type <= 3) {
                        step = type;
                        awaiter = this.Awaiter;
                        this.Awaiter = new TaskAwaiter<bool>();
                        this.State = type = -1;
                    } else {
                        step = 0;
                        awaiter = ((StorageClientBase) this.Client).v("/SignedIdentifiers").GetAwaiter();
                        if (!awaiter.IsCompleted) {
                            this.State = type = 0;
                            this.Awaiter = awaiter;
                            stateMachine = this;
                            this.Builder.AwaitUnsafeOnCompleted<TaskAwaiter<bool>, GetAccessPoliciesStateMachine>(ref awaiter, ref stateMachine);
                            return;
                        }
                    }
                    if (step == 0) {
                        this.HasIdentifiers = awaiter.GetResult();
                        if (this.HasIdentifiers) {
                            this.IdentifierCount = this.Client.D();
                            // Entries are numbered from 1: with IdentifierCount 2 the loop handles
                            // Index 1 and 2 and stops at 3. If the first probe returns false, the
                            // loop never runs and cuz is left as it was.
                            this.Index = 1;
                        }
                    }
                    // step != 0 lets a resumed call re-enter the body partway through an entry
                    // without testing the bounds again; step returns to 0 at the bottom so the
                    // next pass tests them.
                    while (step != 0 || (this.HasIdentifiers && this.Index <= this.IdentifierCount)) {
                        if (step == 0) {
                            this.AccessPolicy = new FourPartText();
                            // Id is read on every pass and becomes the first part; the other three
                            // parts are set only when their probe returns true.
                            this.Client.J("/SignedIdentifiers", this.Index, "/Id");
                            this.AccessPolicy.SetFirstPart(this.Client.O());
                            awaiter = this.Client.F("/SignedIdentifiers", this.Index, "/AccessPolicy/Expiry").GetAwaiter();
                            if (!awaiter.IsCompleted) {
                                this.State = type = 1;
                                this.Awaiter = awaiter;
                                stateMachine = this;
                                this.Builder.AwaitUnsafeOnCompleted<TaskAwaiter<bool>, GetAccessPoliciesStateMachine>(ref awaiter, ref stateMachine);
                                return;
                            }
                            step = 1;
                        }
                        if (step == 1) {
                            // Parts are filled out of path order: Expiry goes to the fourth part,
                            // Permission to the second and Start to the third.
                            this.HasExpiry = awaiter.GetResult();
                            if (this.HasExpiry)
                                this.AccessPolicy.SetFourthPart(this.Client.O());
                            awaiter = this.Client.F("/SignedIdentifiers", this.Index, "/AccessPolicy/Permission").GetAwaiter();
                            if (!awaiter.IsCompleted) {
                                this.State = type = 2;
                                this.Awaiter = awaiter;
                                stateMachine = this;
                                this.Builder.AwaitUnsafeOnCompleted<TaskAwaiter<bool>, GetAccessPoliciesStateMachine>(ref awaiter, ref stateMachine);
                                return;
                            }
                            step = 2;
                        }
                        if (step == 2) {
                            this.HasPermission = awaiter.GetResult();
                            if (this.HasPermission)
                                this.AccessPolicy.SetSecondPart(this.Client.O());
                            awaiter = this.Client.F("/SignedIdentifiers", this.Index, "/AccessPolicy/Start").GetAwaiter();
                            if (!awaiter.IsCompleted) {
                                this.State = type = 3;
                                this.Awaiter = awaiter;
                                stateMachine = this;
                                this.Builder.AwaitUnsafeOnCompleted<TaskAwaiter<bool>, GetAccessPoliciesStateMachine>(ref awaiter, ref stateMachine);
                                return;
                            }
                        }
                        // A call resuming from state 3 skips every step block and lands here,
                        // because step is 3.
                        this.HasStart = awaiter.GetResult();
                        if (this.HasStart)
                            this.AccessPolicy.SetThirdPart(this.Client.O());
                        // Entries are appended to cuz in Index order.
                        this.Client.cuz.Add(this.AccessPolicy);
                        this.AccessPolicy = null;
                        this.Index++;
                        // step goes back to 0 so the next pass starts a new entry and checks the
                        // loop bounds again.
                        step = 0;
                    }
                }
                catch (Exception ex) {
                    this.State = -2;
                    this.Builder.SetException(ex);
                    return;
                }
                this.State = -2;
                this.Builder.SetResult();
            }

            void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine) {
            }
        }

        private sealed partial class AccessPolicyStateMachine : IAsyncStateMachine {
            public int State;
            public AsyncTaskMethodBuilder Builder;
            public BlobClient Client;
            /// <summary>
            /// As in the machines above, these fields keep their values between MoveNext calls,
            /// which locals would not.
            /// </summary>
            private TextBuffer Request;
            private int Count;
            private TextBuffer Response;
            /// <summary>
            /// Flag01 to Flag29 are separate bool fields, each kept across suspensions.
            /// </summary>
            private bool Flag01;
            private int Index;
            private ReportState BlobInfo;
            private bool Flag02;
            private bool Flag03;
            private bool Flag04;
            private bool Flag05;
            private bool Flag06;
            private bool Flag07;
            private bool Flag08;
            private bool Flag09;
            private bool Flag10;
            private bool Flag11;
            private bool Flag12;
            private bool Flag13;
            private bool Flag14;
            private bool Flag15;
            private bool Flag16;
            private bool Flag17;
            private bool Flag18;
            private bool Flag19;
            private bool Flag20;
            private bool Flag21;
            private bool Flag22;
            private bool Flag23;
            private bool Flag24;
            private bool Flag25;
            private bool Flag26;
            private bool Flag27;
            private bool Flag28;
            private bool Flag29;
            /// <summary>
            /// Offset and Limit are int positions held alongside Index and Count.
            /// </summary>
            private int Offset;
            private int Limit;
            /// <summary>
            /// The awaiter type is TaskAwaiter&lt;bool&gt;, so each task awaited here yields a
            /// bool, as in GetAccessPoliciesStateMachine.
            /// </summary>
            private TaskAwaiter<bool> Awaiter;
            public AccessPolicyStateMachine() {
            }
        }
    }
}
