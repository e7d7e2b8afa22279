using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace CloudStorage
{
    /// <summary>An HTTP/2 flow-control window (RFC 9113 6.9).</summary>
    internal sealed class FlowWindow
    {
        /// <summary>
        /// 65535 is the HTTP/2 initial window size for both streams and the connection.
        /// </summary>
        internal int size = 65535;
        /// <summary>Back to the initial size.</summary>
        public void x() => size = 65535;
    }

    /// <summary>Writes HTTP/2 frames: 9-byte header (length, type, flags, stream) and payload.</summary>
    internal static class Http2Frame
    {
        public static byte[] Build(int type, int flags, int streamId, byte[] payload, int offset, int count)
        {
            byte[] f = new byte[9 + count];
            // The length is 24 bits, so count must stay below 2^24. For example, 300 is written as
            // 0x00, 0x01, 0x2C.
            f[0] = (byte)(count >> 16); f[1] = (byte)(count >> 8); f[2] = (byte)count;
            f[3] = (byte)type; f[4] = (byte)flags;
            // The top bit of the stream id is reserved and is always written as 0.
            f[5] = (byte)((streamId >> 24) & 0x7F); f[6] = (byte)(streamId >> 16); f[7] = (byte)(streamId >> 8); f[8] = (byte)streamId;
            Buffer.BlockCopy(payload, offset, f, 9, count);
            return f;
        }
    }

    /// <summary>SETTINGS (type 4) with MAX_CONCURRENT_STREAMS (3) and INITIAL_WINDOW_SIZE (4).</summary>
    internal sealed class SettingsFrame2
    {
        /// <summary>
        /// -1 means unset, and the entry is left out of the payload.
        /// </summary>
        int maxStreams = -1, initialWindow = -1;
        public void U(int value) => maxStreams = value;
        public void B(int value) => initialWindow = value;
        byte[] Payload()
        {
            MemoryStream p = new MemoryStream();
            if (maxStreams >= 0) Entry(p, 3, maxStreams);
            if (initialWindow >= 0) Entry(p, 4, initialWindow);
            return p.ToArray();
        }
        static void Entry(MemoryStream p, int id, int value)
        {
            // Each setting is a 2-byte id followed by a 4-byte value, so with both set the payload
            // is 12 bytes.
            p.WriteByte((byte)(id >> 8)); p.WriteByte((byte)id);
            p.WriteByte((byte)(value >> 24)); p.WriteByte((byte)(value >> 16)); p.WriteByte((byte)(value >> 8)); p.WriteByte((byte)value);
        }
        /// <summary>The frame bytes.</summary>
        public byte[] im() { byte[] p = Payload(); return Http2Frame.Build(4, 0, 0, p, 0, p.Length); }
        /// <summary>Payload length.</summary>
        public int @if() => Payload().Length;
    }

    /// <summary>WINDOW_UPDATE (type 8) of the connection window.</summary>
    internal sealed class WindowUpdateFrame
    {
        int increment;
        public void ds(int value) => increment = value;
        /// <summary>
        /// Stream 0 addresses the connection window. The reserved top bit of the increment is
        /// masked off.
        /// </summary>
        public byte[] im() => Http2Frame.Build(8, 0, 0, new[] { (byte)((increment >> 24) & 0x7F), (byte)(increment >> 16), (byte)(increment >> 8), (byte)increment }, 0, 4);
        public int @if() => increment;
    }

    /// <summary>
    /// One HTTP/2 request stream over the session: HEADERS (HPACK literals, no Huffman), DATA, and
    /// the frames received for it, handed to the connection as header pairs (0), headers done (1),
    /// data (2) and end (3). Received blocks are decoded from the static and dynamic tables and
    /// literals; a Huffman-coded string is refused with that answer.
    /// </summary>
    internal sealed class FrameTransport
    {
        /// <summary>
        /// HPACK's static table is one-based. Slot 0 is an empty pair so that index*2 lines up for
        /// indices 1 to 61.
        /// </summary>
        static readonly string[] Static =
        {
            "", "", ":authority", "", ":method", "GET", ":method", "POST", ":path", "/", ":path", "/index.html", ":scheme", "http", ":scheme", "https",
            ":status", "200", ":status", "204", ":status", "206", ":status", "304", ":status", "400", ":status", "404", ":status", "500",
            "accept-charset", "", "accept-encoding", "gzip, deflate", "accept-language", "", "accept-ranges", "", "accept", "",
            "access-control-allow-origin", "", "age", "", "allow", "", "authorization", "", "cache-control", "", "content-disposition", "",
            "content-encoding", "", "content-language", "", "content-length", "", "content-location", "", "content-range", "", "content-type", "",
            "cookie", "", "date", "", "etag", "", "expect", "", "expires", "", "from", "", "host", "", "if-match", "", "if-modified-since", "",
            "if-none-match", "", "if-range", "", "if-unmodified-since", "", "last-modified", "", "link", "", "location", "", "max-forwards", "",
            "proxy-authenticate", "", "proxy-authorization", "", "range", "", "referer", "", "refresh", "", "retry-after", "", "server", "",
            "set-cookie", "", "strict-transport-security", "", "transfer-encoding", "", "user-agent", "", "vary", "", "via", "", "www-authenticate", "",
        };

        readonly Http2Session session;
        int streamId;
        byte[] received = new byte[0];
        readonly List<string[]> dynamicTable = new List<string[]>();
        /// <summary>
        /// 4096 is HPACK's default header table size until a size update changes it.
        /// </summary>
        int tableSize, tableCapacity = 4096;

        public FrameTransport(Http2Session session) { this.session = session; }

        public void F(int id) => streamId = id;
        /// <summary>The session it writes through (null once detached).</summary>
        public Http2Session J() => session;

        /// <summary>Sends the request headers.</summary>
        public async Task D(NameValueList headers, bool endStream)
        {
            MemoryStream block = new MemoryStream();
            for (int i = 0; i + 1 < headers.Count; i += 2)
            {
                // Byte 0 is a literal without indexing with a new name. Name and value use a 7-bit
                // length with H 0, and names are lowercased as HTTP/2 requires.
                block.WriteByte(0);
                HeaderCoding.WriteString(block, 0, 7, ((string)headers[i]).ToLowerInvariant());
                HeaderCoding.WriteString(block, 0, 7, (string)headers[i + 1]);
            }
            byte[] b = block.ToArray();
            // END_HEADERS (0x4) is always set, so the whole block must fit one HEADERS frame.
            // END_STREAM (0x1) is set when no body follows.
            await session.WriteRawAsync(Http2Frame.Build(1, 0x4 | (endStream ? 0x1 : 0), streamId, b, 0, b.Length), 0, 9 + b.Length, 1);
        }

        /// <summary>Sends body bytes as DATA frames of at most the frame size.</summary>
        public async Task F(byte[] data, int offset, int count, bool endStream)
        {
            int max = session.GetMaxFrameLimit();
            // The do-while sends one empty DATA frame even for count 0. For example, a max of
            // 16384 and a count of 40000 send 16384, 16384 and 7232, with END_STREAM only on the
            // last.
            do
            {
                int n = Math.Min(max, count);
                bool last = n == count;
                await session.WriteRawAsync(Http2Frame.Build(0, last && endStream ? 0x1 : 0, streamId, data, offset, n), 0, 9 + n, 2);
                offset += n; count -= n;
            } while (count > 0);
        }

        /// <summary>Ends the stream (empty DATA with END_STREAM).</summary>
        public Task F() => session.WriteRawAsync(Http2Frame.Build(0, 0x1, streamId, new byte[0], 0, 0), 0, 9, 1);

        /// <summary>The idle time ran out: the stream is reset (RST_STREAM, CANCEL).</summary>
        public Task y() => session.WriteRawAsync(Http2Frame.Build(3, 0, streamId, new byte[] { 0, 0, 0, 8 }, 0, 4), 0, 13, 1);

        /// <summary>Takes received bytes and handles each whole frame in them.</summary>
        public async Task D(byte[] data, int length, bool isFinal)
        {
            // Bytes left over from the previous call go first; a partial frame waits in received
            // for more data.
            byte[] all = new byte[received.Length + length];
            Buffer.BlockCopy(received, 0, all, 0, received.Length);
            Buffer.BlockCopy(data, 0, all, received.Length, length);
            int at = 0;
            while (all.Length - at >= 9)
            {
                int len = (all[at] << 16) | (all[at + 1] << 8) | all[at + 2];
                if (all.Length - at < 9 + len) break;
                int type = all[at + 3], flags = all[at + 4];
                int id = ((all[at + 5] & 0x7F) << 24) | (all[at + 6] << 16) | (all[at + 7] << 8) | all[at + 8];
                byte[] payload = ByteSegmentFactory.c(all, at + 9, len);
                at += 9 + len;
                await Handle(type, flags, id, payload);
            }
            received = ByteSegmentFactory.c(all, at, all.Length - at);
        }

        async Task Handle(int type, int flags, int id, byte[] payload)
        {
            session.LogFrame("Received HTTP/2 Frame type " + type + " (stream " + id + ", length " + payload.Length + ").", "HTTP2");
            switch (type)
            {
                case 0:
                    // With PADDED (0x8), the first byte is the pad length. pad counts that byte
                    // plus the padding: 20 bytes with pad length 4 keep 15 bytes from offset 1.
                    int pad = (flags & 0x8) != 0 ? payload[0] + 1 : 0;
                    await session.SendFrameAsync(2, ByteSegmentFactory.c(payload, pad == 0 ? 0 : 1, payload.Length - pad));
                    // END_STREAM on DATA is passed on as event 3.
                    if ((flags & 0x1) != 0) await session.SendFrameAsync(3, "");
                    break;
                case 1:
                    // The PADDED length byte and PRIORITY's 5 bytes (a 4-byte dependency plus a
                    // 1-byte weight) come before the header block.
                    int start = (flags & 0x8) != 0 ? 1 : 0;
                    int padLength = start == 1 ? payload[0] : 0;
                    if ((flags & 0x20) != 0) start += 5;
                    byte[] block = ByteSegmentFactory.c(payload, start, payload.Length - start - padLength);
                    // One list is reused: it is cleared and refilled for each pair, and each pair
                    // is sent as its own event 0.
                    NameValueList pair = new NameValueList();
                    foreach (string[] h in Decode(block))
                    {
                        pair.Clear(); pair.Add(h[0]); pair.Add(h[1]);
                        await session.SendFrameAsync(0, pair);
                    }
                    await session.SendFrameAsync(1, "");
                    if ((flags & 0x1) != 0) await session.SendFrameAsync(3, "");
                    break;
                case 3:
                // RST_STREAM and GOAWAY both end the exchange with error 151, whatever stream they
                // name.
                case 7:
                    throw new ApiException(151, "HTTP/2 stream closed by the server (" + (type == 3 ? "RST_STREAM" : "GOAWAY") + ").");
                case 4:
                    // A SETTINGS frame without ACK gets an empty ACK; its values are not read
                    // here.
                    if ((flags & 0x1) == 0) await session.WriteRawAsync(Http2Frame.Build(4, 0x1, 0, new byte[0], 0, 0), 0, 9, 1);
                    break;
                case 6:
                    // A PING without ACK is echoed back with the same payload and the ACK flag
                    // set.
                    if ((flags & 0x1) == 0) await session.WriteRawAsync(Http2Frame.Build(6, 0x1, 0, payload, 0, payload.Length), 0, 9 + payload.Length, 1);
                    break;
            }
        }

        List<string[]> Decode(byte[] b)
        {
            List<string[]> result = new List<string[]>();
            int at = 0;
            while (at < b.Length)
            {
                byte x = b[at];
                if ((x & 0x80) != 0)
                {
                    // An indexed field has the pattern 1xxxxxxx with a 7-bit index.
                    result.Add(Entry((int)HeaderCoding.ReadInt(b, ref at, 7)));
                }
                else if ((x & 0xE0) == 0x20)
                {
                    // A size update has the pattern 001 with a 5-bit prefix. Entries are evicted
                    // at once to fit the new capacity.
                    tableCapacity = (int)HeaderCoding.ReadInt(b, ref at, 5);
                    Evict(0);
                }
                else
                {
                    // 01 means incremental indexing with a 6-bit index. 0000 and 0001 (without
                    // indexing, never indexed) have a 4-bit index. Index 0 means a literal name
                    // follows.
                    bool index = (x & 0x40) != 0;
                    int prefix = index ? 6 : 4;
                    int nameIndex = (int)HeaderCoding.ReadInt(b, ref at, prefix);
                    string name = nameIndex == 0 ? HeaderCoding.ReadString(b, ref at, 7) : Entry(nameIndex)[0];
                    string value = HeaderCoding.ReadString(b, ref at, 7);
                    result.Add(new[] { name, value });
                    if (index)
                    {
                        // Entry size is name plus value plus 32, so "etag" with "abc" is 39.
                        int size = name.Length + value.Length + 32;
                        Evict(size);
                        // Newest entries go to the front, at index 62. An entry larger than the
                        // capacity empties the table and is not added.
                        if (size <= tableCapacity) { dynamicTable.Insert(0, new[] { name, value }); tableSize += size; }
                    }
                }
            }
            return result;
        }

        string[] Entry(int index)
        {
            // Indices 1 to 61 are static; 62 and up count into the dynamic table from its newest
            // entry.
            if (index > 0 && index <= 61) return new[] { Static[index * 2], Static[index * 2 + 1] };
            int d = index - 62;
            if (index <= 0 || d >= dynamicTable.Count) throw new ApiException(163, "HTTP protocol error. Invalid HPACK index " + index + ".");
            return dynamicTable[d];
        }

        void Evict(int room)
        {
            // The oldest entries, at the end of the list, go first until room more bytes fit
            // within the capacity.
            while (dynamicTable.Count > 0 && tableSize + room > tableCapacity)
            {
                string[] last = dynamicTable[dynamicTable.Count - 1];
                tableSize -= last[0].Length + last[1].Length + 32;
                dynamicTable.RemoveAt(dynamicTable.Count - 1);
            }
        }
    }
}
