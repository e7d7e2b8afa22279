/*
 * Provides the HTTP/3 framing layer over a growable byte buffer, plus a QUIC base that cannot
 * connect on this platform. FrameStream appends every write at the end of its MemoryStream and
 * keeps its own read position, encoding integers as QUIC variable-length values. Frame subclasses
 * serialize themselves as type, length and payload, and Frame.y parses the next whole frame from a
 * FrameStream: it rewinds when the frame is incomplete and compacts the buffer when it succeeds.
 * Http3Base stores settings and callbacks, but its connect and stream-write operations throw error
 * 166 because no QUIC implementation exists.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace CloudStorage
{
    /// <summary>Bytes with a read position, written and read as QUIC variable-length integers (RFC 9000 16).</summary>
    internal class FrameStream
    {
        /// <summary>
        /// The MemoryStream's own Position serves only writes. Reads use the separate position
        /// field, so appending never disturbs what is still unread.
        /// </summary>
        protected MemoryStream data = new MemoryStream();
        protected int position;

        public FrameStream() { }
        public FrameStream(byte[] bytes) { E(bytes, 0, bytes?.Length ?? 0); }
        public FrameStream(int capacity) { data = new MemoryStream(capacity); }

        /// <summary>Moves the write position (appends go there).</summary>
        public void I(int at) => data.Position = Math.Min(at, (int)data.Length);
        /// <summary>Bytes held.</summary>
        public int c() => (int)data.Length;
        /// <summary>
        /// Returns a copy of every byte held, read or not.
        /// </summary>
        public byte[] y() => data.ToArray();
        public void E(byte[] b, int offset, int count) { data.Position = data.Length; data.Write(b, offset, count); }
        public void WriteByte(int b) { data.Position = data.Length; data.WriteByte((byte)b); }
        public void Write(byte[] b) => E(b, 0, b.Length);
        /// <summary>Big-endian fixed-size integers, as TLS writes its lengths (RFC 5246 4.4).</summary>
        public void WriteUInt16(int v) { WriteByte(v >> 8); WriteByte(v); }
        /// <summary>
        /// The high byte goes first, then the low 16 bits, so 0x010203 is written as 01 02 03.
        /// </summary>
        public void WriteUInt24(int v) { WriteByte(v >> 16); WriteUInt16(v); }
        /// <summary>Overwrites two bytes already written (a length patched in afterwards).</summary>
        public void WriteUInt16At(int at, int v) { byte[] b = data.GetBuffer(); b[at] = (byte)(v >> 8); b[at + 1] = (byte)v; }
        /// <summary>Reads from the start again.</summary>
        public void F() => position = 0;
        /// <summary>Bytes left to read.</summary>
        public int D() => c() - position;
        /// <summary>Bytes read so far.</summary>
        public int J() => position;

        /// <summary>Writes a variable-length integer.</summary>
        public void cs(long v)
        {
            // The value's size picks the encoding width: 1 byte below 64, 2 below 16384, 4 below
            // 2^30, otherwise 8. The top two bits of the first byte carry the width. For example,
            // 300 becomes 0x41 0x2C.
            if (v < 64) WriteByte((int)v);
            else if (v < 16384) { WriteByte(0x40 | (int)(v >> 8)); WriteByte((int)v); }
            else if (v < 1073741824) { for (int s = 24; s >= 0; s -= 8) WriteByte((int)(s == 24 ? 0x80 | (v >> s) : v >> s)); }
            else { for (int s = 56; s >= 0; s -= 8) WriteByte((int)(s == 56 ? 0xC0 | (v >> s) : v >> s)); }
        }
        /// <summary>Reads a variable-length integer (-1 when not all of it is there; nothing is then consumed).</summary>
        public long k()
        {
            if (D() < 1) return -1;
            byte[] b = data.GetBuffer();
            // The top two bits of the first byte give the total length: 0→1, 1→2, 2→4, 3→8 bytes.
            int n = 1 << (b[position] >> 6);
            if (D() < n) return -1;
            // Masks off the two length bits. For 0x41 0x2C this gives v = 1, then (1<<8)|0x2C =
            // 300.
            long v = b[position] & 0x3F;
            for (int i = 1; i < n; i++) v = (v << 8) | b[position + i];
            // The position advances only after the whole integer has been checked as present.
            position += n;
            return v;
        }
        public byte[] ReadBytes(int n)
        {
            byte[] r = ByteSegmentFactory.c(data.GetBuffer(), position, n);
            position += n;
            return r;
        }
        public byte PeekByte() => data.GetBuffer()[position];
        /// <summary>Drops what was read.</summary>
        public void Compact()
        {
            // Keeps only the unread tail in a fresh stream, so read positions restart at 0.
            byte[] rest = ByteSegmentFactory.c(data.GetBuffer(), position, (int)data.Length - position);
            data = new MemoryStream();
            data.Write(rest, 0, rest.Length);
            position = 0;
        }
    }

    /// <summary>The receive buffer of an HTTP/3 stream.</summary>
    internal class FrameBuffer : FrameStream
    {
        public FrameBuffer() { }
        public FrameBuffer(byte[] bytes) : base(bytes) { }
    }

    /// <summary>An HTTP/3 frame (RFC 9114 7.2): type, length, payload.</summary>
    internal abstract class Frame
    {
        /// <summary>The frame type.</summary>
        public abstract long D();
        /// <summary>
        /// Subclasses supply the bytes that B writes after the type and length varints.
        /// </summary>
        protected abstract byte[] Payload();
        /// <summary>Writes the frame.</summary>
        public void B(FrameStream buffer)
        {
            byte[] p = Payload();
            buffer.cs(D());
            buffer.cs(p.Length);
            buffer.Write(p);
        }
        /// <summary>Reads the next whole frame and drops it from the buffer (null when it has not all arrived).</summary>
        public static Frame y(FrameStream buffer)
        {
            int start = buffer.J();
            // When the type itself is incomplete, the length is not read, so nothing more is
            // consumed.
            long type = buffer.k(), length = type < 0 ? -1 : buffer.k();
            if (length < 0 || buffer.D() < length)
            {
                // Rewinds to where this frame began, undoing any partly read type or length, so
                // the next call retries once more bytes arrive.
                buffer.F();
                for (int i = 0; i < start; i++) buffer.ReadBytes(1);
                return null;
            }
            byte[] payload = buffer.ReadBytes((int)length);
            // Drops this frame and everything read before it, leaving the buffer starting at the
            // next frame.
            buffer.Compact();
            switch (type)
            {
                case 0: return new DataFrame { data = payload };
                case 1: return new HeadersFrame { block = payload };
                case 4: return SettingsFrame.Parse(payload);
                // The MAX_PUSH_ID payload is a single varint, the push ID.
                case 13: { var m = new MaxPushIdFrame(); m.F(new FrameStream(payload).k()); return m; }
                default: return new UnknownFrame(type, payload);
            }
        }
        /// <summary>
        /// Rebuilds the payload just to report its length.
        /// </summary>
        public override string ToString() => GetType().Name + "(type=" + D() + ", length=" + Payload().Length + ")";
    }

    internal sealed class DataFrame : Frame
    {
        internal byte[] data = new byte[0];
        public override long D() => 0;
        protected override byte[] Payload() => data;
        /// <summary>
        /// Null becomes an empty payload, so B always has bytes to write.
        /// </summary>
        public void F(byte[] value) => data = value ?? new byte[0];
        public byte[] k() => data;
    }

    internal class HeadersFrame : Frame
    {
        internal byte[] block = new byte[0];
        public override long D() => 1;
        protected override byte[] Payload() => block;
        public void x(byte[] value) => block = value ?? new byte[0];
        public byte[] B() => block;
    }

    /// <summary>A header block that follows the body (trailers).</summary>
    internal sealed class TrailerFrame : HeadersFrame
    {
        /// <summary>
        /// This hides the type method. Through a TrailerFrame reference, D returns the header
        /// block; through Frame or HeadersFrame, D is still type 1.
        /// </summary>
        public new byte[] D() => block;
    }

    internal sealed class SettingsFrame : Frame
    {
        // 0x01 QPACK_MAX_TABLE_CAPACITY, 0x06 MAX_FIELD_SECTION_SIZE, 0x07 QPACK_BLOCKED_STREAMS.
        long tableCapacity = -1, blocked = -1, fieldSectionSize = -1;
        public override long D() => 4;
        public void E(long capacity) => tableCapacity = capacity;
        public void v(long streams) => blocked = streams;
        public long c() => fieldSectionSize;
        /// <summary>
        /// -1 means the setting is absent. The getter reports it as 0, and Payload leaves it out.
        /// </summary>
        public long J() => Math.Max(0, tableCapacity);
        public long F() => Math.Max(0, blocked);
        protected override byte[] Payload()
        {
            FrameStream p = new FrameStream();
            // Settings are written in id order 1, 6, 7, each as an id varint followed by a value
            // varint, and only when they are set.
            if (tableCapacity >= 0) { p.cs(1); p.cs(tableCapacity); }
            if (fieldSectionSize >= 0) { p.cs(6); p.cs(fieldSectionSize); }
            if (blocked >= 0) { p.cs(7); p.cs(blocked); }
            return p.y();
        }
        internal static SettingsFrame Parse(byte[] payload)
        {
            SettingsFrame s = new SettingsFrame();
            FrameStream p = new FrameStream(payload);
            while (p.D() > 0)
            {
                long id = p.k(), value = p.k();
                // A truncated pair reads -1 (k consumes nothing then), so parsing stops and keeps
                // the settings read so far. Unknown ids are skipped.
                if (value < 0) break;
                if (id == 1) s.tableCapacity = value; else if (id == 6) s.fieldSectionSize = value; else if (id == 7) s.blocked = value;
            }
            return s;
        }
    }

    internal sealed class MaxPushIdFrame : Frame
    {
        long pushId;
        public override long D() => 13;
        public void F(long id) => pushId = id;
        protected override byte[] Payload() { FrameStream p = new FrameStream(); p.cs(pushId); return p.y(); }
    }

    internal sealed class UnknownFrame : Frame
    {
        /// <summary>
        /// The original type and payload are kept, so the frame can be written back unchanged.
        /// </summary>
        readonly long type; readonly byte[] payload;
        internal UnknownFrame(long type, byte[] payload) { this.type = type; this.payload = payload; }
        public override long D() => type;
        protected override byte[] Payload() => payload;
    }

    /// <summary>State of a QUIC stream: its type (3: opened by the peer, one way) and whether it ended.</summary>
    internal sealed class StreamInfo
    {
        internal int type;
        internal bool ended;
        public int M() => type;
        public bool BB() => ended;
    }

    /// <summary>
    /// The QUIC side under HTTP/3. Mono and .NET Framework have no QUIC implementation, so there
    /// is no connection to open: connecting fails with that answer, and the stream operations,
    /// which need a connection, fail the same way.
    /// </summary>
    internal abstract class Http3Base
    {
        /// <summary>
        /// The message carried by every error 166 raised below.
        /// </summary>
        internal const string NoQuic = "HTTP/3 needs QUIC, which this platform (.NET Framework/Mono) does not provide.";
        protected readonly object owner, context;
        internal int blx;
        internal int logLevel, streamLimit;
        internal string alpn = "";
        /// <summary>
        /// Settings taken by P, keyed by name. A later setting with the same name replaces the
        /// earlier one.
        /// </summary>
        internal readonly Hashtable config = new Hashtable();

        protected Http3Base(object owner, object context) { this.owner = owner; this.context = context; }

        public abstract void OnStreamOpened(long streamId);
        public abstract Task OnStreamDataAsync(long streamId, byte[] data, int offset, int length);
        public abstract void OnStreamClosed(long streamId);
        public abstract void OnStatusText(string text);
        public abstract void OnHeaderBlock(byte[] data, string first, string second, string third, bool[] flags);
        public abstract Task OnGoAwayAsync(int errorCode, string message);
        public abstract void OnConnectionEvent(string name, int code, string description);
        public abstract Task OnProtocolErrorAsync(int errorCode, string message);
        public abstract void FireError(int code, string message);
        public abstract void OnLog(int level, string message, string type);
        public abstract void OnStreamAborted(long streamId);

        /// <summary>Takes a "Name=value" setting.</summary>
        public Task P(string setting)
        {
            int eq = (setting ?? "").IndexOf('=');
            // A setting needs a name before '='. "A=1" stores "1" under "A", while text with no
            // '=' or starting with '=' is ignored.
            if (eq > 0) config[setting.Substring(0, eq)] = setting.Substring(eq + 1);
            return Task.FromResult(0);
        }
        public void T(string protocol) => alpn = protocol ?? "";
        public void he(int level) => logLevel = level;
        public void F(int limit) => streamLimit = limit;
        /// <summary>Remote address (none: never connected).</summary>
        public string kh() => "";

        /// <summary>
        /// Connecting and opening or writing streams all throw, since no QUIC connection can exist
        /// here.
        /// </summary>
        public Task U() => throw new ApiException(166, NoQuic);
        public Task O(string host, int port) => throw new ApiException(166, NoQuic);
        public long k() => throw new ApiException(166, NoQuic);
        public long A() => throw new ApiException(166, NoQuic);
        /// <summary>
        /// No stream is ever known, so the lookup always returns null.
        /// </summary>
        public StreamInfo A(long streamId) => null;
        public Task F(long streamId, byte[] data, int offset, int count) => throw new ApiException(166, NoQuic);
        public Task k(long streamId, byte[] data, int offset, int count, bool end) => throw new ApiException(166, NoQuic);
        public Task g(long streamId, byte[] data, int offset, int count, bool end) => throw new ApiException(166, NoQuic);
        /// <summary>
        /// Resetting a stream and closing the connection do nothing and complete at once.
        /// </summary>
        public Task q(long streamId, long code) => Task.FromResult(0);
        /// <summary>Closes the connection (there is none).</summary>
        public Task D() => Task.FromResult(0);
    }
}
