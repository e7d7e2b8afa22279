using System;
using System.IO;

namespace RalraVel
{
    /// <summary>
    /// Write-through wrapper around a download target: after each write it reports the bytes
    /// written so far and the percent of total (100 once total is reached). The inner stream is
    /// left to its owner.
    /// </summary>
    internal class ProgressStream : Stream
    {
        readonly Stream _inner;
        readonly long _total;
        readonly Action<long> _bytesWritten;
        readonly Action<double> _percent;
        long _written;

        public ProgressStream(Stream inner, long total, Action<long> bytesWritten, Action<double> percent)
        {
            _inner = inner;
            _total = total;
            _bytesWritten = bytesWritten;
            _percent = percent;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            _inner.Write(buffer, offset, count);
            _written += count;
            _bytesWritten?.Invoke(_written);
            _percent?.Invoke(_total > 0 ? Math.Min(100.0, _written * 100.0 / _total) : 0);
        }

        public override void Flush() { _inner.Flush(); }
        public override bool CanRead { get { return false; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return true; } }
        public override long Length { get { return _written; } }
        public override long Position { get { return _written; } set { throw new NotSupportedException(); } }
        public override int Read(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
        public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
        public override void SetLength(long value) { throw new NotSupportedException(); }
    }
}
