using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace CloudStorage
{
    /// <summary>
    /// Members of the base the Dropbox engine calls: its settings kept here (link, listing, thumbnail
    /// and delete options), the header lines added to every request (mz/Jb), the default content type
    /// (ma), the saved redirect mode (xO) and the chunked upload loop (B) over the engine's UploadChunk.
    /// </summary>
    internal abstract partial class DriveClientBase
    {
        /// <summary>ClientModifiedTime, CreateLinkExpiration, CreateLinkPassword, IfRevision.</summary>
        internal TextBuffer h = new TextBuffer(), o = new TextBuffer(), Y = new TextBuffer(), C = new TextBuffer();
        /// <summary>IncludeDeleted, PermanentlyDelete, RecurseSubfolders, RenameIfExists.</summary>
        internal bool t, a, i, edc;
        /// <summary>CreateLinkVisibility, MaxResults (-1: the server's), ThumbnailFormat, ThumbnailMode, ThumbnailSize.</summary>
        internal int ecw, eda = -1, edl, edm, edn = 1;
        /// <summary>ListRevisionsMode (0 automatic, 1 path, 2 id), MaxRevisionResults, MaxSearchResults.</summary>
        internal int listRevisionsMode, maxRevisionResults = -1, maxSearchResults = -1;
        private string headerLines = "";

        internal void I(int value) => ecw = value;
        internal int L() => ecw;
        internal void c(int value) => listRevisionsMode = value;
        internal int A() => listRevisionsMode;
        internal void p(int value) => eda = value;
        internal void g(int value) => maxRevisionResults = value;
        internal void B(int value) => maxSearchResults = value;
        internal void v(string value) => C.E(value);
        internal string U() => C.x();
        internal void DQ(bool value) => edc = value;
        internal bool NJ() => edc;
        internal void Dv(int value) => edl = value;
        internal int NI() => edl;
        internal void Do(int value) => edm = value;
        internal int NX() => edm;
        internal void Dc(int value) => edn = value;
        internal int NY() => edn;

        /// <summary>Header lines ("Name: value", CRLF-separated) every request carries.</summary>
        internal string mz() => headerLines;
        internal void Jb(string lines) => headerLines = lines ?? "";
        /// <summary>The content type request bodies are sent with (JJ sets it).</summary>
        internal string ma() => defaultContentType;
        /// <summary>The redirect mode (JG sets it).</summary>
        internal int xO() => redirectMode;

        private void AddHeaderLines(List<KeyValuePair<string, string>> headers)
        {
            foreach (string line in headerLines.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                int colon = line.IndexOf(':');
                if (colon > 0) headers.Add(new KeyValuePair<string, string>(line.Substring(0, colon).Trim(), line.Substring(colon + 1).Trim()));
            }
        }

        /// <summary>Sends one part of a chunked upload at offset (the engine's upload session).</summary>
        public virtual Task UploadChunk(ByteBuffer2 chunk, long offset) => throw new ApiException(202, "This service has no chunked upload.");

        /// <summary>
        /// Uploads from StartByte up to total in parts of the fragment size (iet; 4 MiB when unset),
        /// from the file named (or the upload stream, else data), through UploadChunk.
        /// </summary>
        internal async Task B(long total, ByteBuffer2 data, string file)
        {
            int size = iet > 0 ? iet : 4 * 1024 * 1024;
            Stream source = !string.IsNullOrEmpty(file) ? new FileStream(file, FileMode.Open, FileAccess.Read) : ife;
            try
            {
                int count = (int)((total - StartByte + size - 1) / size), sent = 0;
                while (StartByte < total)
                {
                    long offset = StartByte;
                    int length = (int)Math.Min(size, total - offset);
                    byte[] part;
                    if (source == null) part = ByteSegmentFactory.c(data.v(), (int)offset, length);
                    else
                    {
                        source.Position = offset;
                        part = new byte[length];
                        int read = 0, n;
                        while (read < length && (n = source.Read(part, read, length - read)) > 0) read += n;
                        if (read < length) part = ByteSegmentFactory.c(part, 0, read);
                    }
                    if (part.Length == 0) break;
                    ByteBuffer2 chunk = new ByteBuffer2();
                    chunk.S(part);
                    await UploadChunk(chunk, offset);
                    sent++;
                    bool[] stop = new bool[1];
                    FireFragmentComplete(sent, count, stop);
                    if (stop[0]) throw new ApiException(301, "Upload interrupted.");
                }
            }
            finally
            {
                if (!string.IsNullOrEmpty(file)) source.Dispose();
            }
        }
    }
}
