using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace CloudStorage
{
    /// <summary>
    /// DriveClient2's lost part: the settings its files read (GetVersions, Range, replace on conflict,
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

        /// <summary>
        /// Sends the content (the file when one is given, else data) from StartByte to total through
        /// the upload session in fragments of FragmentSize (else 10 MiB, a multiple of the 320 KiB
        /// Graph asks for), one FragmentComplete per fragment. UploadChunk takes the total size (its
        /// Content-Range end) and moves StartByte on, so this loop is the engine's own rather than
        /// DriveClientBase's, whose UploadChunk takes the fragment's offset.
        /// </summary>
        private new async Task B(long total, ByteBuffer2 data, string file)
        {
            byte[] content = file.Length > 0 && File.Exists(file) ? File.ReadAllBytes(file) : UploadContent(data);
            long size = iet > 0 ? iet : 10485760;
            int count = (int)((total - m + size - 1) / size), number = 0;
            bool[] interrupt = new bool[1];
            while (m < total && !interrupt[0])
            {
                int length = (int)Math.Min(size, total - m);
                byte[] part = new byte[length];
                Array.Copy(content, m, part, 0, length);
                ByteBuffer2 chunk = new ByteBuffer2();
                chunk.S(part);
                await UploadChunk(chunk, total);
                FireFragmentComplete(++number, count, interrupt);
            }
        }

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
