using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace CloudStorage
{
    /// <summary>
    /// Prefixed integers and strings of HPACK (RFC 7541 5) and QPACK (RFC 9204 4.1). Strings are
    /// written without Huffman coding; a Huffman-coded string in a received block is refused with
    /// that answer (there is no Huffman table here).
    /// </summary>
    internal static class HeaderCoding
    {
        public static void WriteInt(Stream s, int firstByteFlags, int prefixBits, long value)
        {
            // Worked example from RFC 7541: 1337 with a 5-bit prefix gives max 31, then bytes 31,
            // 154 and 10.
            int max = (1 << prefixBits) - 1;
            // Only values below max fit in the prefix. A value equal to max needs a trailing 0
            // byte. firstByteFlags must not overlap the prefix bits.
            if (value < max) { s.WriteByte((byte)(firstByteFlags | (int)value)); return; }
            s.WriteByte((byte)(firstByteFlags | max));
            value -= max;
            while (value >= 128) { s.WriteByte((byte)(value % 128 + 128)); value /= 128; }
            s.WriteByte((byte)value);
        }
        public static void WriteString(Stream s, int firstByteFlags, int prefixBits, string text)
        {
            // Null is written as an empty string. The length is the UTF-8 byte count, not the
            // character count.
            byte[] b = Encoding.UTF8.GetBytes(text ?? "");
            WriteInt(s, firstByteFlags, prefixBits, b.Length);
            s.Write(b, 0, b.Length);
        }
        public static long ReadInt(byte[] b, ref int at, int prefixBits)
        {
            int max = (1 << prefixBits) - 1;
            // The mask keeps only the prefix bits, dropping flag bits such as Huffman.
            long v = b[at++] & max;
            if (v < max) return v;
            int shift = 0;
            // Each continuation byte adds 7 bits, lowest group first; a byte with its high bit
            // clear ends the number.
            while (true)
            {
                byte x = b[at++];
                v += (long)(x & 127) << shift;
                shift += 7;
                if ((x & 128) == 0) return v;
            }
        }
        /// <summary>Reads a string whose length has prefixBits bits, the Huffman flag being the bit above them.</summary>
        public static string ReadString(byte[] b, ref int at, int prefixBits)
        {
            // The Huffman bit must be read before ReadInt moves at past this byte.
            bool huffman = (b[at] & (1 << prefixBits)) != 0;
            int n = (int)ReadInt(b, ref at, prefixBits);
            if (huffman) throw new ApiException(163, "HTTP protocol error. Huffman-coded header fields are not supported.");
            string r = Encoding.UTF8.GetString(b, at, n);
            at += n;
            return r;
        }
    }

    /// <summary>
    /// QPACK (RFC 9204) without a dynamic table: requests are encoded as literal field lines with
    /// literal names; received blocks are decoded from the static table and literals. A block that
    /// needs the dynamic table is refused with that answer.
    /// </summary>
    internal sealed class QpackCodec
    {
        /// <summary>
        /// Entries are zero-based pairs: index i has its name at 2i and its value at 2i+1.
        /// </summary>
        static readonly string[] Static =
        {
            ":authority", "", ":path", "/", "age", "0", "content-disposition", "", "content-length", "0", "cookie", "", "date", "", "etag", "",
            "if-modified-since", "", "if-none-match", "", "last-modified", "", "link", "", "location", "", "referer", "", "set-cookie", "",
            ":method", "CONNECT", ":method", "DELETE", ":method", "GET", ":method", "HEAD", ":method", "OPTIONS", ":method", "POST", ":method", "PUT",
            ":scheme", "http", ":scheme", "https", ":status", "103", ":status", "200", ":status", "304", ":status", "404", ":status", "503",
            "accept", "*/*", "accept", "application/dns-message", "accept-encoding", "gzip, deflate, br", "accept-ranges", "bytes",
            "access-control-allow-headers", "cache-control", "access-control-allow-headers", "content-type", "access-control-allow-origin", "*",
            "cache-control", "max-age=0", "cache-control", "max-age=2592000", "cache-control", "max-age=604800", "cache-control", "no-cache",
            "cache-control", "no-store", "cache-control", "public, max-age=31536000", "content-encoding", "br", "content-encoding", "gzip",
            "content-type", "application/dns-message", "content-type", "application/javascript", "content-type", "application/json",
            "content-type", "application/x-www-form-urlencoded", "content-type", "image/gif", "content-type", "image/jpeg", "content-type", "image/png",
            "content-type", "text/css", "content-type", "text/html; charset=utf-8", "content-type", "text/plain", "content-type", "text/plain;charset=utf-8",
            "range", "bytes=0-", "strict-transport-security", "max-age=31536000", "strict-transport-security", "max-age=31536000; includesubdomains",
            "strict-transport-security", "max-age=31536000; includesubdomains; preload", "vary", "accept-encoding", "vary", "origin",
            "x-content-type-options", "nosniff", "x-xss-protection", "1; mode=block", ":status", "100", ":status", "204", ":status", "206",
            ":status", "302", ":status", "400", ":status", "403", ":status", "421", ":status", "425", ":status", "500", "accept-language", "",
            "access-control-allow-credentials", "FALSE", "access-control-allow-credentials", "TRUE", "access-control-allow-headers", "*",
            "access-control-allow-methods", "get", "access-control-allow-methods", "get, post, options", "access-control-allow-methods", "options",
            "access-control-expose-headers", "content-length", "access-control-request-headers", "content-type", "access-control-request-method", "get",
            "access-control-request-method", "post", "alt-svc", "clear", "authorization", "",
            "content-security-policy", "script-src 'none'; object-src 'none'; base-uri 'none'", "early-data", "1", "expect-ct", "", "forwarded", "",
            "if-range", "", "origin", "", "purpose", "prefetch", "server", "", "timing-allow-origin", "*", "upgrade-insecure-requests", "1",
            "user-agent", "", "x-forwarded-for", "", "x-frame-options", "deny", "x-frame-options", "sameorigin",
        };

        readonly Http3Connection connection;
        long encoderCapacity, decoderCapacity, encoderBlocked, decoderBlocked;

        public QpackCodec(Http3Connection connection) { this.connection = connection; }

        /// <summary>Table limits: ours (decoding side) or the peer's (encoding side).</summary>
        public void A(bool ours, long capacity, long blockedStreams)
        {
            if (ours) { decoderCapacity = capacity; decoderBlocked = blockedStreams; }
            else { encoderCapacity = capacity; encoderBlocked = blockedStreams; }
        }

        /// <summary>Encodes name/value pairs into a field section (no encoder instructions are needed).</summary>
        public void F(NameValueList headers, FrameStream encoderInstructions, FrameStream block)
        {
            MemoryStream s = new MemoryStream();
            s.WriteByte(0); // Required Insert Count 0
            s.WriteByte(0); // Delta Base 0
            // Headers is a flat list of name, value, name, value. An odd trailing name is skipped.
            for (int i = 0; i + 1 < headers.Count; i += 2)
            {
                // The 001NH pattern is a literal field line with a literal name, N and H both 0.
                // HTTP/3 needs lowercase field names.
                HeaderCoding.WriteString(s, 0x20, 3, ((string)headers[i]).ToLowerInvariant());
                HeaderCoding.WriteString(s, 0x00, 7, (string)headers[i + 1]);
            }
            block.Write(s.ToArray());
        }

        /// <summary>Decodes a field section into name/value pairs.</summary>
        public void D(byte[] block, NameValueList headers, long streamId, FrameBuffer decoderInstructions)
        {
            int at = 0;
            // Required Insert Count has an 8-bit prefix. Delta Base (sign bit plus 7 bits) is
            // skipped, since with no insert count there is no base to use.
            long requiredInsertCount = HeaderCoding.ReadInt(block, ref at, 8);
            HeaderCoding.ReadInt(block, ref at, 7);
            if (requiredInsertCount != 0) throw new ApiException(163, "HTTP protocol error. QPACK dynamic table references are not supported.");
            while (at < block.Length)
            {
                byte b = block[at];
                // A 1T pattern is an indexed field line; T (0x40) set means the static table.
                if ((b & 0x80) != 0)
                {
                    if ((b & 0x40) == 0) throw new ApiException(163, "HTTP protocol error. QPACK dynamic table references are not supported.");
                    int index = (int)HeaderCoding.ReadInt(block, ref at, 6);
                    headers.Add(Static[index * 2]);
                    headers.Add(Static[index * 2 + 1]);
                }
                else if ((b & 0x40) != 0)
                {
                    if ((b & 0x10) == 0) throw new ApiException(163, "HTTP protocol error. QPACK dynamic table references are not supported.");
                    int index = (int)HeaderCoding.ReadInt(block, ref at, 4);
                    headers.Add(Static[index * 2]);
                    headers.Add(HeaderCoding.ReadString(block, ref at, 7));
                }
                else if ((b & 0x20) != 0)
                {
                    headers.Add(HeaderCoding.ReadString(block, ref at, 3));
                    headers.Add(HeaderCoding.ReadString(block, ref at, 7));
                }
                else throw new ApiException(163, "HTTP protocol error. QPACK dynamic table references are not supported.");
            }
        }

        /// <summary>Instructions on the peer's encoder stream: with no dynamic table allowed, any is an error.</summary>
        public void M(FrameBuffer instructions, FrameBuffer decoderInstructions)
        {
            // With capacity 0 offered, any byte on the encoder stream is an error.
            if (instructions.D() > 0) throw new ApiException(163, "HTTP protocol error. QPACK dynamic table instructions are not supported.");
        }

        /// <summary>Instructions on the peer's decoder stream (acknowledgements): nothing of ours waits for them.</summary>
        public void D(FrameBuffer instructions)
        {
            // Acknowledgements are read and dropped so the buffer does not grow.
            instructions.ReadBytes(instructions.D());
            instructions.Compact();
        }
    }
}
