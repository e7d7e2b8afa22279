using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace CloudStorage
{
    /// <summary>DriveClientBase members the Graph engine (DriveClient2) calls: its header block as text and the settings it saves and restores.</summary>
    internal abstract partial class DriveClientBase
    {
        /// <summary>
        /// Called with a URL an OAuth provider hands over (flags[0] cancels); the base has nothing to
        /// add, engines whose URLs carry their own credential override it.
        /// </summary>
        public virtual void ApplyTempAuth(string url, bool[] flags) { }

        /// <summary>The added request headers as text ("Name: value" lines, each ending in CRLF).</summary>
        internal string mz()
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, string> h in requestHeaders) sb.Append(h.Key).Append(": ").Append(h.Value).Append("\r\n");
            return sb.ToString();
        }

        /// <summary>Replaces the added request headers with the "Name: value" lines of text.</summary>
        internal void Jb(string text)
        {
            requestHeaders.Clear();
            foreach (string line in (text ?? "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                int colon = line.IndexOf(':');
                if (colon > 0) of(line.Substring(0, colon).Trim(), line.Substring(colon + 1).Trim());
            }
        }

        /// <summary>The content type request bodies are sent with (JJ sets it).</summary>
        internal string ma() => defaultContentType;
        /// <summary>The redirect mode (JG sets it).</summary>
        internal int xO() => redirectMode;

        /// <summary>
        /// Sends the content (the file when one is given, else data) from StartByte to total in
        /// fragments of FragmentSize (else 10 MiB, a multiple of the 320 KiB Graph asks for) through
        /// the engine's UploadChunk, which moves StartByte on; FragmentComplete follows each one.
        /// Used by the upload sessions of DriveClient2 and BoxApiClient.
        /// </summary>
        internal async Task B(long total, ByteBuffer2 data, string file)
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
                await UploadChunk(chunk, total);
                FireFragmentComplete(++number, count, interrupt);
            }
        }

        /// <summary>Sends one fragment of an upload session at StartByte (the engines with sessions override it).</summary>
        public virtual Task UploadChunk(ByteBuffer2 stream, long total) => throw new NotSupportedException("This service has no upload sessions.");
    }
}
