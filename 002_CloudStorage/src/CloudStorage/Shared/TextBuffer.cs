namespace CloudStorage
{
    /// <summary>The ComponentCore engines' name set of the shared mutable string (TextBufferCore).</summary>
    public partial class TextBuffer : TextBufferCore
    {
        // read
        public string x() => ToString();
        public string Get() => ToString();
        public string GetText() => ToString();
        public string GetValue() => ToString();
        public string Text() => ToString();
        public char mk(int index) => CharAt(index);
        public int F() => sb.Length;
        public int GetLength() => sb.Length;
        /// <summary>
        /// Parses leading digits: "12abc" gives 12. E(string) and E(object) assign, and E(char,
        /// int) searches. Several short names change meaning with the argument list, so check the
        /// overload before calling.
        /// </summary>
        public int E() => ParseInt();
        public int ToInt() => ParseInt();
        public long k() => ParseLong();
        public long ToLong() => ParseLong();
        /// <summary>The content as bytes, one byte per character.</summary>
        public byte[] O() => ContentBytes();

        // assign
        public void E(string value) => Assign(value);
        public void E(object value) => Assign(value);
        public void T(string value) => Assign(value);
        public void Set(string value) => Assign(value);
        public void Set(object value) => Assign(value);
        public void SetValue(string value) => Assign(value);
        public void SetValue(object value) => Assign(value);
        public void SetText(string value) => Assign(value);
        /// <summary>
        /// A null source empties this buffer.
        /// </summary>
        public void mH(TextBuffer other) => Assign(other?.ToString());
        /// <summary>
        /// Assigns the prefix, while T(string, int) appends it: M("hello", 3) leaves "hel".
        /// </summary>
        public void M(string value, int count) => AssignPrefix(value, count);
        public void O(string format, params object[] args) => Assign(Printf(format, args));

        // append
        public void x(string value) => Append(value);
        public void x(object value) => Append(value);
        public void mU(string value) => Append(value);
        public void mU(object value) => Append(value);
        public void L(char c) => sb.Append(c);
        public void AppendChar(char c) => sb.Append(c);
        public void H(int value) => Append((long)value);
        public void J(long value) => Append(value);
        public void AppendNumber(int value) => Append((long)value);
        public void AppendInt(int value) => Append((long)value);
        public void AppendLong(long value) => Append(value);
        /// <summary>
        /// Appends. count is clamped, so a negative count adds nothing and a count past the end
        /// adds the whole string.
        /// </summary>
        public void T(string value, int count) => AppendPrefix(value, count);
        public void GT(string value, int count) => AppendPrefix(value, count);
        public void k(string format, params object[] args) => AppendFormatted(format, args);
        /// <summary>Appends bytes, one character per byte.</summary>
        public void k(byte[] data) => AppendBytes(data, -1);
        /// <summary>
        /// Same as k(byte[]): it appends and does not assign.
        /// </summary>
        public void O(byte[] data) => AppendBytes(data, -1);
        public void AppendEncoded(string value) => Append(UrlEncode(value));
        public void AppendUrlEncoded(string value) => Append(UrlEncode(value));
        /// <summary>Appends the first count bytes, one character per byte.</summary>
        public void v(byte[] data, int count) => AppendBytes(data, count);

        // clear / cut
        public void T() => sb.Clear();
        /// <summary>
        /// Keeps start up to end. Bounds are clamped, and end &lt;= start empties the buffer.
        /// </summary>
        public void U(int start, int end) => Keep(start, end);
        public void Slice(int start, int end) => Keep(start, end);
        /// <summary>
        /// Removes count characters from the front. A count at or past the length empties the
        /// buffer, and a negative count keeps everything.
        /// </summary>
        public void z(int count) => DropStart(count);
        public void mp(int count) => DropStart(count);
        public void RemoveStart(int count) => DropStart(count);
        public void Skip(int count) => DropStart(count);
        public string mQ(int start) => From(start);
        public string SubstringFrom(int start) => From(start);
        /// <summary>
        /// Appends the number as text, like H(int): 7 on "a" gives "a7".
        /// </summary>
        public void F(int value) => Append((long)value);

        // trim / replace / decode
        public void J() => TrimWhite();
        public void c() => TrimWhite();
        public void H() => TrimWhite();
        public void L() => TrimWhite();
        public void v() => TrimWhite();
        public void Trim() => TrimWhite();
        public void TrimAll() => TrimWhite();
        /// <summary>
        /// Only trims whitespace and makes no other URL change.
        /// </summary>
        public void NormalizeUrl() => TrimWhite();
        public void mJ(string chars) => TrimChars(chars);
        public void md(char c) => TrimChars(c.ToString());
        public void p(string from, string to) => ReplaceAll(from, to);
        /// <summary>Replaces the content with the bytes percent-encoded.</summary>
        public void p(byte[] data) => Assign(UrlEncodeBytes(data));
        public void Replace(string from, string to) => ReplaceAll(from, to);
        /// <summary>
        /// Both decodes turn '+' into a space: "a+b%20c" becomes "a b c".
        /// </summary>
        public void UrlDecode() => Decode(true);
        public void QueryDecode() => Decode(true);

        // search / compare
        public int mF(char c) => IndexOfChar(c);
        public int IndexOf(char c) => IndexOfChar(c);
        public int E(char c, int start) => IndexOfChar(c, start);
        public int mc(char c) => LastIndexOf(c);
        public int mT(string s) => IndexOfText(s);
        public int I(string s, int start) => IndexOfText(s, start);
        public int mY(string s) => LastIndexOfText(s);
        public bool mw(string s) => EqualsText(s);
        public bool IsEqual(string s) => EqualsText(s);
        public bool mm(string s) => EqualsIgnoreCase(s);
        public bool IsEqualIgnoreCase(string s) => EqualsIgnoreCase(s);
        public bool mO(string s) => StartsWith(s);
        public bool mx(string s) => EndsWithText(s);
        public bool EndsWith(string s) => EndsWithText(s);
        public bool ma(string s) => ContainsText(s);
        public bool Contains(string s) => ContainsText(s);

        /// <summary>Takes the text of another buffer.</summary>
        public void SetFrom(TextBuffer other) => E(other?.x() ?? "");
    }
}
