using System;
using System.IO;
using System.Threading.Tasks;

namespace CloudStorage
{
    /// <summary>DriveClientBase members the Graph (DriveClient2) and Box (BoxApiClient) engines call.</summary>
    internal abstract partial class DriveClientBase
    {
        /// <summary>
        /// Called with a URL an OAuth provider hands over (flags[0] cancels); the base has nothing to
        /// add, engines whose URLs carry their own credential override it.
        /// </summary>
        public virtual void ApplyTempAuth(string url, bool[] flags) { }

        /// <summary>
        /// Sends the content (the file when one is given, else data) from StartByte to total in
        /// fragments of FragmentSize (else 10 MiB, a multiple of the 320 KiB Graph asks for) through
        /// send(fragment, total), which moves StartByte on; FragmentComplete follows each fragment.
        /// The upload sessions of Graph and Box give their fragments the total size (the end of
        /// Content-Range), where UploadChunk takes the fragment's offset.
        /// </summary>
        internal async Task SendFragmentsAsync(long total, ByteBuffer2 data, string file, Func<ByteBuffer2, long, Task> send)
        {
            byte[] content = file.Length > 0 && File.Exists(file) ? File.ReadAllBytes(file) : UploadContent(data);
            long size = iet > 0 ? iet : 10485760;
            int count = (int)((total - StartByte + size - 1) / size), number = 0;
            bool[] interrupt = new bool[1];
            while (StartByte < total && !interrupt[0])
            {
                int length = (int)Math.Min(size, total - StartByte);
                byte[] part = new byte[length];
                Array.Copy(content, StartByte, part, 0, length);
                ByteBuffer2 chunk = new ByteBuffer2();
                chunk.S(part);
                await send(chunk, total);
                FireFragmentComplete(++number, count, interrupt);
            }
        }
    }
}
