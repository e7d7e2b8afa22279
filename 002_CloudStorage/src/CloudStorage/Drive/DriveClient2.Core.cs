using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace CloudStorage
{
    /// <summary>
    /// DriveClient2's settings and hooks: the settings its files read (GetVersions, Range, replace on conflict,
    /// list item fields), the engine hooks of DriveClientBase pointed at the members doing the work
    /// (SendContent sends, RaiseServerError reads an error reply, the Reset and Config state machines),
    /// its upload-session fragment loop and PlaceholderStateMachine's MoveNext.
    /// </summary>
    internal partial class DriveClient2
    {
        /// <summary>GetVersions: item requests go to ".../versions" and the version ids are gathered (ResourceVersions).</summary>
        internal bool getVersions;
        /// <summary>The listItem fields of an item are read and can be patched (SharePoint document libraries).</summary>
        internal bool eqw;
        /// <summary>An existing item is replaced on a name conflict (when RenameIfExists is off).</summary>
        internal bool ieu;
        /// <summary>The Range setting of downloads ("bytes=a-b" or "a-b").</summary>
        internal TextBuffer iew = new TextBuffer();

        protected internal override Task WriteAsync(string path, int action, byte[] data, int length, bool followRedirects)
            => SendContent(path, action, data, length, followRedirects);

        protected internal override Task ReadResponseAsync(TextBuffer body) => RaiseServerError(body);

        public override Task ConnectAsync()
        {
            BaseAwaitThenSyncStateMachine machine = new BaseAwaitThenSyncStateMachine { owner = this, builder = AsyncTaskMethodBuilder.Create(), state = -1 };
            machine.builder.Start(ref machine);
            return machine.builder.Task;
        }

        protected internal override Task<string> ExecuteRequestAsync(CommandRequest request)
        {
            PropertyValueStateMachine machine = new PropertyValueStateMachine { owner = this, reader = request, builder = AsyncTaskMethodBuilder<string>.Create(), state = -1 };
            machine.builder.Start(ref machine);
            return machine.builder.Task;
        }

        // ---- the engine's operations as its users call them (the OneDrive adapter of DirectorySyncer) ----

        /// <summary>DeleteVersion (the selected resource itself without a version id).</summary>
        internal Task CP() => CreateFileVersion();
        /// <summary>DownloadFile of the selected resource.</summary>
        internal Task Cu() => Download();
        /// <summary>ListChanges (shared resources when ListSharedResources is on); the next page's link stays in the upload URL.</summary>
        internal Task Cx() => ListSelection();
        /// <summary>UpdateResource: the resource of the list with the selected id or path.</summary>
        internal Task CS() => ResolveItem();
        /// <summary>UploadFile: a new file named fileName at the selected location; its id.</summary>
        internal Task<string> jx(string fileName) => CreateItem(fileName);
        /// <summary>GetResourceInfo into item: by id, else by path (relative to the id when both).</summary>
        internal Task x(string id, string path, string relativePath, DriveItemRecord item) => LoadItem(id, path, relativePath, item);
        /// <summary>An existing item is replaced on a name conflict.</summary>
        internal void T(bool replace) => ieu = replace;

        /// <summary>CreateFolder: a folder named folderName in the selected folder; its id.</summary>
        internal Task<string> jE(string folderName)
        {
            CreateFolderStateMachine machine = new CreateFolderStateMachine { owner = this, folderName = folderName, builder = AsyncTaskMethodBuilder<string>.Create(), state = -1 };
            machine.builder.Start(ref machine);
            return machine.builder.Task;
        }

        /// <summary>CopyResource: the selected item into parentId and/or under newName.</summary>
        internal Task x(string parentId, string newName)
        {
            RenameStateMachine machine = new RenameStateMachine { owner = this, parentId = parentId, newName = newName, builder = AsyncTaskMethodBuilder.Create(), state = -1 };
            machine.builder.Start(ref machine);
            return machine.builder.Task;
        }

        /// <summary>The status code of the last reply as text.</summary>
        private string xw() => statusCode.ToString(System.Globalization.CultureInfo.InvariantCulture);

        /// <summary>The value of a header of the last reply ("" when absent).</summary>
        private string FZ(string name)
        {
            foreach (HeaderEntry h in responseHeaderList)
                if (string.Equals(h.J(), name, StringComparison.OrdinalIgnoreCase)) return h.U();
            return "";
        }

        /// <summary>The Range of a download: the Range setting, else from StartByte on.</summary>
        private void FV(TextBuffer range)
        {
            range.T();
            if (iew.F() > 0) range.E(iew.x().StartsWith("bytes=", StringComparison.Ordinal) ? iew.x() : "bytes=" + iew.x());
            else if (m > 0) range.E("bytes=" + m.ToString(System.Globalization.CultureInfo.InvariantCulture) + "-");
        }

        /// <summary>A download goes on at the end of the local file (resume) or starts it anew; length is the size expected.</summary>
        private void J(bool resume, long length) => Fq(resume);

        /// <summary>Sends the upload from StartByte to total through the upload session (UploadChunk takes the total size).</summary>
        private new Task B(long total, ByteBuffer2 data, string file) => SendFragmentsAsync(total, data, file, UploadChunk);

        /// <summary>
        /// Deletes the selected resource's version named by DeleteVersion (the resource itself
        /// without one): the item URL built into body, then one DELETE.
        /// </summary>
        private sealed partial class PlaceholderStateMachine
        {
            void IAsyncStateMachine.MoveNext()
            {
                int num = state;
                try
                {
                    TaskAwaiter pending;
                    if (num != 0)
                    {
                        owner.RequireResourceSelected();
                        body = new TextBuffer();
                        owner.BuildSelectedItemPath("", "", body);
                        if (owner.driveType.F() > 0)
                        {
                            body.x("/versions/");
                            body.x(owner.driveType.x());
                        }
                        pending = owner.M(body.x(), 6, "").GetAwaiter();
                        if (!pending.IsCompleted)
                        {
                            state = num = 0;
                            awaiter = pending;
                            PlaceholderStateMachine machine = this;
                            builder.AwaitUnsafeOnCompleted(ref pending, ref machine);
                            return;
                        }
                    }
                    else
                    {
                        pending = awaiter;
                        awaiter = default(TaskAwaiter);
                        state = num = -1;
                    }
                    pending.GetResult();
                }
                catch (Exception ex)
                {
                    state = -2;
                    body = null;
                    builder.SetException(ex);
                    return;
                }
                state = -2;
                body = null;
                builder.SetResult();
            }

            void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine) { }
        }
    }
}
