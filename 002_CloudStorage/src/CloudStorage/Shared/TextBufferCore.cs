using System;
using System.Globalization;
using System.Text;

namespace CloudStorage
{
    /// <summary>
    /// The mutable string all engines use. TextBuffer (ComponentCore engines) and TextBuffer2/TextBuilder
    /// (StringHelper engines) carry the two obfuscated name sets over this one implementation; the readable
    /// names (Append, Assign, Clear, Length, ...) are called by both.
    /// </summary>
    public abstract class TextBufferCore
    {
        internal readonly StringBuilder sb = new StringBuilder();

        public override string ToString() => sb.ToString();

        // ---- read / write ----
        public void Assign(string value) { sb.Clear(); if (value != null) sb.Append(value); }
        public void Assign(object value) => Assign(value?.ToString());
        /// <summary>Keeps the characters from start up to (not including) end.</summary>
        public void Assign(int start, int end) => Keep(start, end);
        public void Append(string value) { if (value != null) sb.Append(value); }
        public void Append(char value) => sb.Append(value);
        public void Append(long value) => sb.Append(value.ToString(CultureInfo.InvariantCulture));
        /// <summary>
        /// IFormattable values use the invariant culture, so 1.5 appends "1.5" whatever the
        /// thread's culture.
        /// </summary>
        public void Append(object value) { if (value != null) sb.Append(value is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : value.ToString()); }
        public void Clear() => sb.Clear();
        public int Length() => sb.Length;
        public void Format(string format, params object[] args) => Assign(Printf(format, args));

        internal void AppendFormatted(string format, object[] args) => sb.Append(Printf(format, args));
        internal void AssignPrefix(string value, int count) { sb.Clear(); AppendPrefix(value, count); }
        internal void AppendPrefix(string value, int count)
        {
            if (value == null) return;
            // count is clamped to 0..length: ("hello", 3) appends "hel", ("hi", 9) appends "hi",
            // and -1 appends nothing.
            sb.Append(value, 0, Math.Max(0, Math.Min(count, value.Length)));
        }
        internal void AssignBytes(byte[] data, int count) { sb.Clear(); AppendBytes(data, count); }
        internal void AppendBytes(byte[] data, int count)
        {
            if (data == null) return;
            // A negative count means the whole array, as does a count past its end.
            if (count < 0 || count > data.Length) count = data.Length;
            for (int i = 0; i < count; i++) sb.Append((char)data[i]);
        }

        // ---- search / compare ----
        public int LastIndexOf(char c) => ToString().LastIndexOf(c);
        public bool StartsWith(string value) => value != null && ToString().StartsWith(value, StringComparison.Ordinal);
        /// <summary>
        /// A negative start searches from 0. A start at or past the length finds nothing.
        /// </summary>
        internal int IndexOfChar(char c, int start = 0) => start >= sb.Length ? -1 : ToString().IndexOf(c, Math.Max(0, start));
        /// <summary>
        /// Unlike IndexOfChar, a start equal to the length is still searched, so an empty s is
        /// found there.
        /// </summary>
        internal int IndexOfText(string s, int start = 0) => s == null || start > sb.Length ? -1 : ToString().IndexOf(s, Math.Max(0, start), StringComparison.Ordinal);
        internal int LastIndexOfText(string s) => s == null ? -1 : ToString().LastIndexOf(s, StringComparison.Ordinal);
        /// <summary>
        /// null compares as "", so an empty buffer equals null.
        /// </summary>
        internal bool EqualsText(string s) => string.Equals(ToString(), s ?? "", StringComparison.Ordinal);
        internal bool EqualsIgnoreCase(string s) => string.Equals(ToString(), s ?? "", StringComparison.OrdinalIgnoreCase);
        internal bool EndsWithText(string s) => s != null && ToString().EndsWith(s, StringComparison.Ordinal);
        internal bool ContainsText(string s) => s != null && ToString().IndexOf(s, StringComparison.Ordinal) >= 0;
        internal char CharAt(int index) => index >= 0 && index < sb.Length ? sb[index] : '\0';

        // ---- cut ----
        /// <summary>Keeps the characters from start up to (not including) end.</summary>
        internal void Keep(int start, int end)
        {
            if (start < 0) start = 0;
            if (end > sb.Length) end = sb.Length;
            if (end <= start) { sb.Clear(); return; }
            // The tail is cut first so end is still an index into the old text: "abcdefg" with (2,
            // 5) keeps "cde".
            sb.Length = end;
            sb.Remove(0, start);
        }
        /// <summary>Drops the first count characters.</summary>
        internal void DropStart(int count) => Keep(count, sb.Length);
        internal string From(int start) => start >= sb.Length ? "" : ToString().Substring(Math.Max(0, start));

        internal void TrimChars(string chars)
        {
            // null chars means space, tab, CR and LF. TrimWhite adds form feed and vertical tab.
            string s = ToString().Trim((chars ?? " \t\r\n").ToCharArray());
            Assign(s);
        }
        internal void TrimWhite() => TrimChars(" \t\r\n\f\v");
        internal void ReplaceAll(string from, string to)
        {
            // StringBuilder.Replace rejects an empty search string, so null or empty does nothing.
            // A null to deletes the matches.
            if (string.IsNullOrEmpty(from)) return;
            sb.Replace(from, to ?? "");
        }
        internal void ToLowerCase() => Assign(ToString().ToLowerInvariant());

        // ---- numbers ----
        internal long ParseLong()
        {
            string s = ToString();
            int i = 0;
            while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
            bool neg = false;
            if (i < s.Length && (s[i] == '-' || s[i] == '+')) { neg = s[i] == '-'; i++; }
            long v = 0;
            // Stops at the first non-digit: "  -12ab" gives -12 and "" gives 0. Overflow wraps
            // instead of throwing.
            for (; i < s.Length && s[i] >= '0' && s[i] <= '9'; i++) v = unchecked(v * 10 + (s[i] - '0'));
            return neg ? -v : v;
        }
        /// <summary>
        /// Keeps the low 32 bits of the parsed long: 4294967297 gives 1.
        /// </summary>
        internal int ParseInt() => unchecked((int)ParseLong());

        // ---- URL encoding ----
        internal byte[] ContentBytes()
        {
            var b = new byte[sb.Length];
            // Keeps only the low byte of each char, so only text in 0..255 survives AppendBytes
            // then ContentBytes unchanged.
            for (int i = 0; i < b.Length; i++) b[i] = unchecked((byte)sb[i]);
            return b;
        }
        internal static bool IsUnreserved(byte c) => (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') || c == '-' || c == '_' || c == '.' || c == '~';
        /// <summary>
        /// UTF-8 first, then percent-encoding: "é" gives "%C3%A9".
        /// </summary>
        internal static string UrlEncode(string value) => UrlEncodeBytes(string.IsNullOrEmpty(value) ? null : Encoding.UTF8.GetBytes(value));
        internal static string UrlEncodeBytes(byte[] data)
        {
            if (data == null || data.Length == 0) return "";
            var r = new StringBuilder();
            foreach (byte b in data)
            {
                // Letters, digits and - _ . ~ stay as they are. Every other byte becomes uppercase
                // %XX: "a b" gives "a%20b".
                if (IsUnreserved(b))
                    r.Append((char)b);
                else
                    r.Append('%').Append(((int)b).ToString("X2"));
            }
            return r.ToString();
        }
        internal static string UrlDecode(string value, bool plusIsSpace)
        {
            if (string.IsNullOrEmpty(value)) return "";
            var bytes = new System.Collections.Generic.List<byte>(value.Length);
            for (int i = 0; i < value.Length; i++)
            {
                char c = value[i];
                // A '%' without two hex digits after it is kept as a literal character.
                if (c == '%' && i + 2 < value.Length && IsHex(value[i + 1]) && IsHex(value[i + 2]))
                {
                    bytes.Add((byte)Convert.ToInt32(value.Substring(i + 1, 2), 16));
                    i += 2;
                }
                else if (c == '+' && plusIsSpace) bytes.Add((byte)' ');
                else bytes.AddRange(Encoding.UTF8.GetBytes(c.ToString()));
            }
            // Plain chars were re-encoded as UTF-8 so they mix with the decoded bytes. The whole
            // byte list is decoded once.
            return Encoding.UTF8.GetString(bytes.ToArray());
        }
        static bool IsHex(char c) => (c >= '0' && c <= '9') || (c >= 'a' && c <= 'f') || (c >= 'A' && c <= 'F');
        internal void Decode(bool plusIsSpace) => Assign(UrlDecode(ToString(), plusIsSpace));

        /// <summary>C-style formatting as the engines write it: %s %d %i %u %ld %lld %x %X %c %f %%, with flags and width.</summary>
        internal static string Printf(string format, object[] args)
        {
            if (format == null) return "";
            var r = new StringBuilder();
            int argi = 0;
            for (int i = 0; i < format.Length; i++)
            {
                char c = format[i];
                if (c != '%' || i + 1 >= format.Length) { r.Append(c); continue; }
                int j = i + 1;
                if (format[j] == '%') { r.Append('%'); i = j; continue; }
                bool left = false, zero = false;
                // The '+' and ' ' flags are read but change nothing.
                while (j < format.Length && (format[j] == '-' || format[j] == '0' || format[j] == '+' || format[j] == ' '))
                { if (format[j] == '-') left = true; if (format[j] == '0') zero = true; j++; }
                int width = 0;
                while (j < format.Length && char.IsDigit(format[j])) width = width * 10 + (format[j++] - '0');
                int prec = -1;
                if (j < format.Length && format[j] == '.') { j++; prec = 0; while (j < format.Length && char.IsDigit(format[j])) prec = prec * 10 + (format[j++] - '0'); }
                while (j < format.Length && (format[j] == 'l' || format[j] == 'h' || format[j] == 'I' || format[j] == '6' || format[j] == '4' || format[j] == 'z')) j++;
                // Length modifiers (l, h, I64, z) are skipped. A spec cut off at the end is copied
                // verbatim.
                if (j >= format.Length) { r.Append(format, i, format.Length - i); break; }
                char conv = format[j];
                // A missing argument reads as null, giving 0 for numbers and "" for %s.
                object a = args != null && argi < args.Length ? args[argi++] : null;
                string s;
                switch (conv)
                {
                    case 'd': case 'i': case 'u': s = Convert.ToInt64(a ?? 0, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture); break;
                    case 'x': s = Convert.ToInt64(a ?? 0, CultureInfo.InvariantCulture).ToString("x"); break;
                    case 'X': s = Convert.ToInt64(a ?? 0, CultureInfo.InvariantCulture).ToString("X"); break;
                    case 'c': s = a is char ch ? ch.ToString() : ((char)Convert.ToInt32(a ?? 0)).ToString(); break;
                    case 'f': s = Convert.ToDouble(a ?? 0, CultureInfo.InvariantCulture).ToString("F" + (prec < 0 ? 6 : prec), CultureInfo.InvariantCulture); break;
                    // %s and unknown conversions print the value, and precision cuts it: "%.2s"
                    // with "abc" gives "ab".
                    default: s = a is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : a?.ToString() ?? ""; if (prec >= 0 && s.Length > prec) s = s.Substring(0, prec); break;
                }
                // '0' pads numbers only: "%05d" with 42 gives "00042", and "%-4s" with "ab" gives
                // "ab  ".
                if (s.Length < width) s = left ? s.PadRight(width) : s.PadLeft(width, zero && conv != 's' ? '0' : ' ');
                r.Append(s);
                i = j;
            }
            return r.ToString();
        }
    }
}
