using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace CloudStorage
{
    /// <summary>
    /// Growable byte holder. The engines reach it under three names with disjoint member maps:
    /// ByteBuffer (DNS/HTTP2 packet building, and BlobClient2), ByteBuffer2 (ComponentCore engines) and ByteBuffer3 (StringHelper engines).
    /// </summary>
    public class ByteBuffer
    {
        private readonly MemoryStream data = new MemoryStream();

        // ---- readable names ----
        public byte[] ToArray() => data.ToArray();
        public byte[] Bytes() => data.ToArray();
        public int Length() => (int)data.Length;
        public void Clear() => data.SetLength(0);
        public void Set(byte[] value) { Clear(); Write(value, 0, value?.Length ?? 0); }

        private void Write(byte[] value, int start, int end)
        {
            if (value == null) return;
            start = Math.Max(0, start);
            end = Math.Min(value.Length, end);
            if (end > start) data.Write(value, start, end - start);
        }
        private void WriteText(string text)
        {
            if (string.IsNullOrEmpty(text)) return;
            byte[] b = Encoding.UTF8.GetBytes(text);
            data.Write(b, 0, b.Length);
        }

        // ---- ByteBuffer2 map ----
        public byte[] v() => ToArray();
        public int H() => Length();
        public void g() => Clear();
        public void S(byte[] value) => Set(value);

        // ---- ByteBuffer3 map (and ByteBuffer in BlobClient2) ----
        public byte[] B() => ToArray();
        public int D() => Length();
        public void S() => Clear();
        public void T(byte[] value) => Set(value);
        /// <summary>Appends text (UTF-8).</summary>
        public void F(string text) => WriteText(text);
        /// <summary>Replaces the content with text (UTF-8).</summary>
        public void O(string text) { Clear(); WriteText(text); }
        /// <summary>Appends a number as text.</summary>
        public void k(long value) => WriteText(value.ToString(CultureInfo.InvariantCulture));
        public void k(string text) => WriteText(text);

        // ---- packet map (DnsClient, Http2Connection) ----
        public void I(byte value) => data.WriteByte(value);
        public void I(int value) => data.WriteByte(unchecked((byte)value));
        public byte[] F() => ToArray();
        /// <summary>Replaces the content with the first count bytes of value.</summary>
        public void F(byte[] value, int count) { Clear(); Write(value, 0, count); }
        public int L() => Length();
        /// <summary>Appends value[start..end).</summary>
        public void n(byte[] value, int start, int end) => Write(value, start, end);
        public void J() => Clear();
        /// <summary>The content as (ASCII) text.</summary>
        public string U() { byte[] b = ToArray(); var sb = new StringBuilder(b.Length); foreach (byte x in b) sb.Append((char)x); return sb.ToString(); }
        /// <summary>True when both arrays hold the same bytes (null equals empty).</summary>
        public static bool U(byte[] a, byte[] b)
        {
            a = a ?? new byte[0]; b = b ?? new byte[0];
            if (a.Length != b.Length) return false;
            for (int i = 0; i < a.Length; i++) if (a[i] != b[i]) return false;
            return true;
        }
    }

    public class ByteBuffer2 : ByteBuffer { }

    public class ByteBuffer3 : ByteBuffer { }
}
