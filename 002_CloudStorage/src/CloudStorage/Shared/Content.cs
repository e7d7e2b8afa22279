using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace CloudStorage
{
    /// <summary>
    /// A request or response body as the transport reads it: a Stream over another stream, with
    /// the short read/close/length calls the engines use.
    /// </summary>
    public class ConnectionSettings : Stream
    {
        internal Stream inner;

        protected ConnectionSettings(Stream inner) { this.inner = inner; }

        /// <summary>Closes the body.</summary>
        public void iY() => Dispose();
        /// <summary>Reads up to count bytes; 0 at the end.</summary>
        public Task<int> c(byte[] buffer, int offset, int count) => inner.ReadAsync(buffer, offset, count);
        /// <summary>Fills as much of buffer as one read gives; 0 at the end.</summary>
        public Task<int> df(byte[] buffer) => inner.ReadAsync(buffer, 0, buffer.Length);
        /// <summary>Bytes left to read, or -1 when the body does not know its length.</summary>
        public int ia() => inner.CanSeek ? (int)(inner.Length - inner.Position) : -1;

        public override bool CanRead => inner.CanRead;
        public override bool CanSeek => inner.CanSeek;
        public override bool CanWrite => inner.CanWrite;
        public override long Length => inner.Length;
        public override long Position { get => inner.Position; set => inner.Position = value; }
        public override void Flush() => inner.Flush();
        public override int Read(byte[] buffer, int offset, int count) => inner.Read(buffer, offset, count);
        public override Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken token) => inner.ReadAsync(buffer, offset, count, token);
        public override long Seek(long offset, SeekOrigin origin) => inner.Seek(offset, origin);
        public override void SetLength(long value) => inner.SetLength(value);
        public override void Write(byte[] buffer, int offset, int count) => inner.Write(buffer, offset, count);
        protected override void Dispose(bool disposing)
        {
            if (disposing) inner?.Dispose();
            base.Dispose(disposing);
        }
    }

    /// <summary>A body read from a local file (by path) or from bytes in memory.</summary>
    public class MemoryContent : ConnectionSettings
    {
        public MemoryContent(string path) : base(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read)) { }
        public MemoryContent(byte[] data) : base(new MemoryStream(data ?? new byte[0], false)) { }
    }

    /// <summary>A body that hands on another body.</summary>
    public class StreamWrapper : ConnectionSettings
    {
        public StreamWrapper(MemoryContent content) : base(content) { }
    }

    /// <summary>A body of bytes.</summary>
    public class ByteArrayContent : ConnectionSettings
    {
        public ByteArrayContent(byte[] data) : base(new MemoryStream(data ?? new byte[0], false)) { }
    }
}
