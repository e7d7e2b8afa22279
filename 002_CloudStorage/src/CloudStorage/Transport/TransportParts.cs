using System;
using System.Collections;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace CloudStorage
{
    /// <summary>Receive controller of a connection: the most bytes a data piece may hold, and whether a response is being read.</summary>
    internal class TransferGate
    {
        internal int Limit;
        internal bool Reading;
        /// <summary>The most bytes the next pieces hold (0: whatever arrived).</summary>
        public void M(int count) => Limit = count;
        public void W(bool reading) => Reading = reading;
    }

    /// <summary>Completion flag of a platform-client Begin/End call.</summary>
    internal class AsyncCallbackState
    {
        internal volatile bool o;
    }

    /// <summary>Size of one transfer (U, bytes expected) and the percentage an offset is of it.</summary>
    internal class TransferProgress
    {
        internal long U;
        public int F(long offset) => U <= 0 ? 0 : (int)Math.Min(100, offset * 100 / U);
    }

    /// <summary>Header lines: name and value of a line, finding a header, and parsing a header block.</summary>
    internal static class HeaderParser
    {
        /// <summary>The name of "Name: value".</summary>
        public static string k(string line)
        {
            line = line ?? "";
            int colon = line.IndexOf(':');
            return (colon < 0 ? line : line.Substring(0, colon)).Trim();
        }
        /// <summary>The value of "Name: value" ("" without a colon).</summary>
        public static string T(string line)
        {
            line = line ?? "";
            int colon = line.IndexOf(':');
            return colon < 0 ? "" : line.Substring(colon + 1).Trim();
        }
        /// <summary>The first header of list with this name (any case), or null.</summary>
        public static HeaderEntry O(IList list, string name)
        {
            foreach (object o in list)
                if (o is HeaderEntry h && h.r(name)) return h;
            return null;
        }
        /// <summary>Adds each "Name: value" line of text to list; a line starting with a space or tab continues the value before it.</summary>
        public static void D(IList list, string text)
        {
            HeaderEntry last = null;
            foreach (string line in (text ?? "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None))
            {
                if (line.Length == 0) continue;
                if ((line[0] == ' ' || line[0] == '\t') && last != null) { last.AppendValue(" " + line.Trim()); continue; }
                if (line.IndexOf(':') < 0) continue;
                last = new HeaderEntry(k(line), T(line));
                list.Add(last);
            }
        }
    }

    /// <summary>A growing byte block (response headers, body, copy of what was sent), chained appends.</summary>
    internal class ByteChain
    {
        private readonly MemoryStream data = new MemoryStream();
        public ByteChain g() { data.SetLength(0); return this; }
        public ByteChain J() => g();
        public ByteChain v(byte[] b, int offset, int count) { if (b != null && count > 0) data.Write(b, offset, count); return this; }
        public ByteChain U(byte[] b) => v(b, 0, b?.Length ?? 0);
        public ByteChain S(byte[] b) => U(b);
        public int L() => (int)data.Length;
        public byte[] ToArray() => data.ToArray();
        public byte[] F() => data.ToArray();
        /// <summary>The content as Latin-1 text.</summary>
        public string U() => ByteSegmentFactory.Latin1.GetString(data.ToArray());
    }

    /// <summary>The charset the request head is written in.</summary>
    internal class CharsetCodec
    {
        internal string charset = "ISO-8859-1";
        public string p() => charset;
        public byte[] S(string text) => TextCodec.M(text, charset);
        /// <summary>Bytes as text in this charset.</summary>
        public string E(byte[] data) => TextCodec.T(data, charset);
    }

    /// <summary>
    /// Body compression: decodes a gzip/deflate response (U() is the active decoder's name, null
    /// without one) and compresses a request body when n() is on.
    /// </summary>
    internal class BodyCodec
    {
        internal string decoder;
        internal bool compressRequest;
        private MemoryStream input = new MemoryStream();
        private byte[] output = new byte[0];
        private int outputLength;
        private long consumed;
        private ConnectionSettings compressed;

        public string U() => decoder;
        public void Use(string contentEncoding)
        {
            string e = (contentEncoding ?? "").Trim().ToLowerInvariant();
            decoder = e == "gzip" || e == "x-gzip" ? "gzip" : e == "deflate" ? "deflate" : null;
        }
        public bool n() => compressRequest;
        /// <summary>Resets both directions.</summary>
        public void B() { decoder = null; input = new MemoryStream(); consumed = 0; output = new byte[0]; outputLength = 0; compressed = null; }
        /// <summary>The compressed request body (null before E).</summary>
        public ConnectionSettings c() => compressed;

        /// <summary>Feeds compressed bytes; true when new decoded output is there (y()/k()).</summary>
        public bool F(byte[] data, int offset, int count)
        {
            input.Write(data, offset, count);
            byte[] all = Decode(input.ToArray());
            if (all == null || all.Length <= consumed) { outputLength = 0; return false; }
            output = ByteSegmentFactory.c(all, (int)consumed, (int)(all.Length - consumed));
            outputLength = output.Length;
            consumed = all.Length;
            return true;
        }
        public byte[] y() => output;
        public int k() => outputLength;
        public byte[] H() => ByteSegmentFactory.c(output, 0, outputLength);

        byte[] Decode(byte[] compressedBytes)
        {
            MemoryStream result = new MemoryStream();
            try
            {
                Stream source = new MemoryStream(compressedBytes);
                if (decoder == "deflate" && compressedBytes.Length >= 2 && (compressedBytes[0] & 0x0F) == 8) source.Position = 2;
                using (Stream z = decoder == "gzip" ? (Stream)new GZipStream(source, CompressionMode.Decompress) : new DeflateStream(source, CompressionMode.Decompress))
                {
                    byte[] buffer = new byte[8192];
                    int n;
                    while ((n = z.Read(buffer, 0, buffer.Length)) > 0) result.Write(buffer, 0, n);
                }
            }
            catch (Exception e) when (e is InvalidDataException || e is EndOfStreamException || e is IOException)
            {
                // Not all of it has arrived yet: what decoded so far is kept.
            }
            return result.ToArray();
        }

        /// <summary>Gzips postData followed by body into c().</summary>
        public async Task E(byte[] postData, ConnectionSettings body, bool chunked)
        {
            MemoryStream packed = new MemoryStream();
            using (GZipStream z = new GZipStream(packed, CompressionMode.Compress, true))
            {
                if (postData != null) z.Write(postData, 0, postData.Length);
                if (body != null)
                {
                    byte[] buffer = new byte[8192];
                    int n;
                    while ((n = await body.c(buffer, 0, buffer.Length)) > 0) z.Write(buffer, 0, n);
                }
            }
            compressed = new ByteArrayContent(packed.ToArray());
        }
    }

    /// <summary>HTTP Digest authentication (RFC 2617, MD5, qop=auth) from the server's challenge.</summary>
    internal class DigestAuth
    {
        string user = "", password = "", method = "", uri = "", challenge = "";
        int nonceCount;
        public void M(string user, string password) { this.user = user ?? ""; this.password = password ?? ""; }
        public void F(string method, string uri, string challenge) { this.method = method ?? "GET"; this.uri = uri ?? "/"; this.challenge = challenge ?? ""; }
        /// <summary>The Authorization value.</summary>
        public string g()
        {
            string realm = Param("realm"), nonce = Param("nonce"), opaque = Param("opaque"), qop = Param("qop");
            string ha1 = Md5(user + ":" + realm + ":" + password);
            string ha2 = Md5(method + ":" + uri);
            string text = "Digest username=\"" + user + "\", realm=\"" + realm + "\", nonce=\"" + nonce + "\", uri=\"" + uri + "\"";
            if (qop.Length > 0)
            {
                string nc = (++nonceCount).ToString("x8");
                string cnonce = Guid.NewGuid().ToString("N").Substring(0, 16);
                text += ", qop=auth, nc=" + nc + ", cnonce=\"" + cnonce + "\", response=\"" + Md5(ha1 + ":" + nonce + ":" + nc + ":" + cnonce + ":auth:" + ha2) + "\"";
            }
            else text += ", response=\"" + Md5(ha1 + ":" + nonce + ":" + ha2) + "\"";
            if (opaque.Length > 0) text += ", opaque=\"" + opaque + "\"";
            return text;
        }
        string Param(string name)
        {
            int at = challenge.IndexOf(name + "=", StringComparison.OrdinalIgnoreCase);
            if (at < 0) return "";
            at += name.Length + 1;
            if (at < challenge.Length && challenge[at] == '"')
            {
                int end = challenge.IndexOf('"', at + 1);
                return end < 0 ? challenge.Substring(at + 1) : challenge.Substring(at + 1, end - at - 1);
            }
            int stop = challenge.IndexOf(',', at);
            return (stop < 0 ? challenge.Substring(at) : challenge.Substring(at, stop - at)).Trim();
        }
        static string Md5(string s)
        {
            using (MD5 md5 = MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(s))).Replace("-", "").ToLowerInvariant();
        }
    }

    /// <summary>
    /// Negotiate (Kerberos) through the platform security package. There is none under Mono on
    /// Linux, so asking for a token fails with that answer.
    /// </summary>
    internal class NegotiateContext
    {
        string user = "", password = "", target = "", host = "";
        byte[] token = new byte[0];
        public string J() => user;
        public string p() => password;
        public void B(string value) => password = value ?? "";
        public void x(string spn) => target = spn ?? "";
        public void v(string value) => user = value ?? "";
        public void D(string value) => host = value ?? "";
        public void n(bool first) { }
        public Task mO() => throw new ApiException(161, "Negotiate (Kerberos) authentication is not available on this platform.");
        public byte[] H() => token;
    }

    /// <summary>Negotiate token checks.</summary>
    internal static class zq
    {
        /// <summary>True when the (base64) token is an NTLM message rather than a Kerberos one.</summary>
        public static bool F(string token)
        {
            try
            {
                byte[] b = Convert.FromBase64String(token ?? "");
                return b.Length >= 7 && Encoding.ASCII.GetString(b, 0, 7) == "NTLMSSP";
            }
            catch (FormatException) { return false; }
        }
    }

    /// <summary>An engine-side certificate: its DER encoding (the rest of the class is in Forms/CertificateHandle.Forms.cs).</summary>
    public partial class CertificateHandle
    {
        public byte[] GetEncoded() => encodedCertificate;
    }
}
