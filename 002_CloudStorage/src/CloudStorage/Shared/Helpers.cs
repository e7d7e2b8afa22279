using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace CloudStorage
{
    /// <summary>
    /// The engines' string and byte helpers. The same helper set is reached under other names
    /// (Base64Utility, CertificateUtils), which derive from this class and so reach these members.
    /// </summary>
    public abstract class ByteSegmentFactory
    {
        internal static readonly Encoding Latin1 = Encoding.GetEncoding(28591);

        // ---- null / empty / compare ----
        public static bool Fp(string value) => string.IsNullOrEmpty(value);
        public static bool Fp(byte[] value) => value == null || value.Length == 0;
        public static bool IsNullOrEmpty(string value) => string.IsNullOrEmpty(value);
        /// <summary>Equal without regard to case (null counts as empty).</summary>
        public static bool cp(string a, string b) => string.Equals(a ?? "", b ?? "", StringComparison.OrdinalIgnoreCase);
        public static bool ValueEquals(string a, string b) => string.Equals(a ?? "", b ?? "", StringComparison.Ordinal);

        // ---- substrings / split / join ----
        /// <summary>The text from start up to (not including) end.</summary>
        public static string cc(string s, int start, int end)
        {
            s = s ?? "";
            start = Math.Max(0, Math.Min(start, s.Length));
            end = Math.Max(start, Math.Min(end, s.Length));
            return s.Substring(start, end - start);
        }
        public static string SubstringRange(string s, int start, int end) => cc(s, start, end);
        public static string cN(string s, int start) => cc(s, start, (s ?? "").Length);
        public static string SubstringFrom(string s, int start) => cN(s, start);
        /// <summary>The text with the given characters taken off its end.</summary>
        public static string cJ(string s, char[] chars) => (s ?? "").TrimEnd(chars);
        /// <summary>Splits on a separator text; empty pieces are kept.</summary>
        public static string[] cF(string s, string separator) => n(s, separator, false, false);
        /// <summary>Splits on a separator text, optionally trimming the pieces and dropping empty ones.</summary>
        public static string[] n(string s, string separator, bool trim, bool skipEmpty)
        {
            if (string.IsNullOrEmpty(s)) return new string[0];
            string[] parts = string.IsNullOrEmpty(separator) ? new[] { s } : s.Split(new[] { separator }, StringSplitOptions.None);
            var result = new List<string>(parts.Length);
            foreach (string p in parts)
            {
                string v = trim ? p.Trim() : p;
                if (skipEmpty && v.Length == 0) continue;
                result.Add(v);
            }
            return result.ToArray();
        }
        public static string[] Split(string s, string separator, bool trim, bool skipEmpty) => n(s, separator, trim, skipEmpty);
        public static string Join(string[] values, string separator) => string.Join(separator ?? "", values ?? new string[0]);

        // ---- bytes ----
        /// <summary>A copy of count bytes from offset.</summary>
        public static byte[] c(byte[] data, int offset, int count)
        {
            if (data == null) return new byte[0];
            offset = Math.Max(0, Math.Min(offset, data.Length));
            count = Math.Max(0, Math.Min(count, data.Length - offset));
            byte[] r = new byte[count];
            Buffer.BlockCopy(data, offset, r, 0, count);
            return r;
        }
        public static byte[] Copy(byte[] data, int offset, int count) => c(data, offset, count);
        /// <summary>Reads count bytes from offset as a big-endian number.</summary>
        public static int I(byte[] data, int offset, int count)
        {
            int v = 0;
            for (int i = 0; i < count && data != null && offset + i < data.Length; i++) v = (v << 8) | data[offset + i];
            return v;
        }

        // ---- text <-> bytes ----
        /// <summary>Bytes of a text, UTF-8.</summary>
        public static byte[] FH(string s) => Encoding.UTF8.GetBytes(s ?? "");
        /// <summary>Bytes of a text, one byte per character (names, bodies held in text buffers).</summary>
        public static byte[] FS(string s) => Latin1.GetBytes(s ?? "");
        public static byte[] Fv(string s) => FS(s);
        /// <summary>Bytes of a text in the named charset (UTF-8 when none or unknown).</summary>
        public static byte[] ct(string s, string charset) => TextCodec.M(s, charset);
        /// <summary>Text of bytes, UTF-8.</summary>
        public static string Fn(byte[] data) => data == null ? "" : Encoding.UTF8.GetString(data);
        public static string FE(byte[] data) => Fn(data);
        public static string FU(byte[] data) => Fn(data);
        public static string cF(byte[] data, int offset, int count) => Fn(c(data, offset, count));
        public static string cD(byte[] data, int offset, int count) => Fn(c(data, offset, count));
        public static string cl(byte[] data, int count) => Fn(c(data, 0, count));
        /// <summary>The first count bytes from offset; with the flag set, control characters other than CR, LF and TAB become '.'.</summary>
        public static byte[] v(int unused, byte[] data, int offset, int count, bool printable)
        {
            byte[] r = c(data, offset, count);
            if (printable)
                for (int i = 0; i < r.Length; i++)
                    if (r[i] < 32 && r[i] != 9 && r[i] != 10 && r[i] != 13) r[i] = (byte)'.';
            return r;
        }

        // ---- numbers ----
        /// <summary>A length in hex, as chunked transfer writes it.</summary>
        public static string Fj(int value) => value.ToString("x", CultureInfo.InvariantCulture);
        public static long FT(string s) { long.TryParse((s ?? "").Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out long v); return v; }
        public static int L(string s) { int.TryParse((s ?? "").Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int v); return v; }

        // ---- encodings ----
        /// <summary>Base64 of the text's UTF-8 bytes (mode 1, e.g. Basic credentials); other modes pass the text through.</summary>
        public static string I(int mode, string s) => mode == 1 ? Convert.ToBase64String(FH(s)) : (s ?? "");
        public static string y(int mode, string s) => I(mode, s);
        /// <summary>Decodes base64 or base64url text (padding optional).</summary>
        public static byte[] n(string s)
        {
            string t = (s ?? "").Trim().Replace('-', '+').Replace('_', '/');
            t = t.PadRight(t.Length + (4 - t.Length % 4) % 4, '=');
            return Convert.FromBase64String(t);
        }
        /// <summary>True when the bytes are base64 or base64url text.</summary>
        public static bool FY(byte[] data)
        {
            if (data == null || data.Length == 0) return false;
            foreach (byte b in data)
                if (!(b >= 'A' && b <= 'Z' || b >= 'a' && b <= 'z' || b >= '0' && b <= '9' || b == '+' || b == '/' || b == '-' || b == '_' || b == '=')) return false;
            return true;
        }
        /// <summary>True when every character is ASCII.</summary>
        public static bool Fb(string s) => (s ?? "").All(ch => ch < 128);
        /// <summary>True when the bytes hold one a URL must escape.</summary>
        public static bool FZ(byte[] data) => data != null && data.Any(b => !TextBufferCore.IsUnreserved(b));
        /// <summary>Decodes %XX escapes and '+'.</summary>
        public static string W(string s) => TextBufferCore.UrlDecode(s, true);
        /// <summary>A DNS name as queried: trimmed, without a trailing dot.</summary>
        public static string k(string name) => (name ?? "").Trim().TrimEnd('.');
        /// <summary>The ASCII (IDNA) form of a host name.</summary>
        public static string r(string name) => string.IsNullOrEmpty(name) ? "" : new IdnMapping().GetAscii(name);
    }

    /// <summary>The helper set under the name the certificate form and XmlUtil use.</summary>
    public abstract class Base64Utility : ByteSegmentFactory { }

    /// <summary>The helper set under the name Http3Connection uses.</summary>
    public abstract class CertificateUtils : ByteSegmentFactory
    {
        /// <summary>Hex of the bytes (for logs).</summary>
        public static string FD(byte[] data) => data == null ? "" : BitConverter.ToString(data).Replace("-", "");
    }

    /// <summary>Text from/to bytes in a named charset; UTF-8 when the name is empty or unknown.</summary>
    public abstract class TextCodec
    {
        internal static Encoding Get(string charset)
        {
            if (string.IsNullOrEmpty(charset)) return Encoding.UTF8;
            try { return Encoding.GetEncoding(charset); } catch (ArgumentException) { return Encoding.UTF8; }
        }
        public static string T(byte[] data, string charset) => data == null ? "" : Get(charset).GetString(data);
        public static byte[] M(string text, string charset) => Get(charset).GetBytes(text ?? "");
        public static string GetString(byte[] data, string charset) => T(data, charset);
        public static byte[] GetBytes(string text, string charset) => M(text, charset);
        public static string Decode(byte[] data, string charset) => T(data, charset);
    }

    /// <summary>The decoder under the name the CloudFiles EventArgs use.</summary>
    public abstract class TextDecoder : TextCodec { }

    /// <summary>Waiting, signalling and the connection table helpers.</summary>
    public static class ThreadWaiter
    {
        /// <summary>Waits on obj for at most ms milliseconds (or until T(obj) signals).</summary>
        public static void K(object obj, int ms)
        {
            if (obj == null) { Thread.Sleep(ms); return; }
            lock (obj) Monitor.Wait(obj, ms);
        }
        /// <summary>Wakes every waiter of obj.</summary>
        public static void T(object obj)
        {
            if (obj == null) return;
            lock (obj) Monitor.PulseAll(obj);
        }
        /// <summary>The synchronization context of the calling thread.</summary>
        public static object l() => SynchronizationContext.Current;

        public static string u(Socket socket) => (socket?.RemoteEndPoint as IPEndPoint)?.Address.ToString() ?? "";
        public static int L(Socket socket) => (socket?.RemoteEndPoint as IPEndPoint)?.Port ?? 0;
        /// <summary>Addresses of a host name, as text.</summary>
        public static string[] O(string host)
        {
            try { return Dns.GetHostAddresses(host).Select(a => a.ToString()).ToArray(); }
            catch (SocketException) { return new string[0]; }
        }

        public static object F(ConcurrentDictionary<object, object> d, object key) => key != null && d.TryGetValue(key, out object v) ? v : null;
        public static void A(ConcurrentDictionary<object, object> d, object key, object value) => d[key] = value;
        public static int s(ConcurrentDictionary<object, object> d) => d.Count;
        /// <summary>Enumerates the keys of a snapshot.</summary>
        public static IEnumerator N(ConcurrentDictionary<object, object> d) => d.Keys.ToArray().GetEnumerator();
    }

    /// <summary>Milliseconds on a steady clock.</summary>
    public static class Clock
    {
        static readonly System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
        public static long D() => watch.ElapsedMilliseconds;
    }

    /// <summary>Hashtable helpers keyed by stream id.</summary>
    public static class CollectionHelper
    {
        public static void r(Hashtable table, long key, object value) { lock (table.SyncRoot) table[key] = value; }
        public static object X(Hashtable table, long key) { lock (table.SyncRoot) return table[key]; }
    }

    /// <summary>Runs a task without awaiting it; its failure is observed so it does not go unseen.</summary>
    public static class TaskObserver
    {
        public static void F(Task task) => task?.ContinueWith(t => { var _ = t.Exception; }, TaskContinuationOptions.OnlyOnFaulted);
    }

    /// <summary>Waits for a task's result where the caller cannot await.</summary>
    public static class TaskHelper
    {
        public static void k(Task task) => task?.GetAwaiter().GetResult();
    }

    /// <summary>Matches a client address against an allow/block entry: exact, '*' wildcards, or a CIDR range.</summary>
    public static class HostMatcher
    {
        public static bool D(string address, string entry)
        {
            address = (address ?? "").Trim(); entry = (entry ?? "").Trim();
            if (entry.Length == 0) return false;
            if (string.Equals(address, entry, StringComparison.OrdinalIgnoreCase)) return true;
            int slash = entry.IndexOf('/');
            if (slash > 0 && IPAddress.TryParse(address, out IPAddress a) && IPAddress.TryParse(entry.Substring(0, slash), out IPAddress net)
                && int.TryParse(entry.Substring(slash + 1), out int bits))
            {
                byte[] x = a.GetAddressBytes(), y = net.GetAddressBytes();
                if (x.Length != y.Length || bits < 0 || bits > x.Length * 8) return false;
                for (int i = 0; i < bits; i++)
                    if (((x[i / 8] >> (7 - i % 8)) & 1) != ((y[i / 8] >> (7 - i % 8)) & 1)) return false;
                return true;
            }
            if (entry.IndexOf('*') >= 0)
            {
                string pattern = "^" + System.Text.RegularExpressions.Regex.Escape(entry).Replace("\\*", ".*") + "$";
                return System.Text.RegularExpressions.Regex.IsMatch(address, pattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            }
            return false;
        }
    }

    /// <summary>The major version of the operating system.</summary>
    public static class SystemVersion
    {
        public static int T() => Environment.OSVersion.Version.Major;
    }

    /// <summary>Empties a bag.</summary>
    public static class ConcurrentHelper
    {
        public static void w(ConcurrentBag<object> bag) { while (bag.TryTake(out _)) { } }
    }

    /// <summary>Whether idle connections are tracked for timeouts.</summary>
    public static class ConnectionTracker
    {
        internal static bool enabled;
        public static void cD(bool value) => enabled = value;
    }

    /// <summary>The innermost open element name of a stack of names.</summary>
    public static class NameHelper
    {
        public static string O(IList names) => names == null || names.Count == 0 ? null : names[names.Count - 1] as string;
    }

    /// <summary>DER encoding of a distinguished name, as the certificate holds it (a CertificateRequest's CA names must match it byte for byte).</summary>
    public static class NameEncoder
    {
        public static byte[] Encode(System.Security.Cryptography.X509Certificates.X500DistinguishedName name) => name.RawData;
    }
}
