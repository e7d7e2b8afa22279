namespace CloudStorage
{
    /// <summary>The StringHelper engines' name set of the shared mutable string (TextBufferCore).</summary>
    public class TextBuffer2 : TextBufferCore
    {
        // read
        public string A() => ToString();
        public string r() => ToString();
        public char tj(int index) => CharAt(index);
        public int g() => sb.Length;
        /// <summary>
        /// Parses leading digits after whitespace: " 42x" gives 42.
        /// </summary>
        public int z() => ParseInt();
        public long rA() => ParseLong();
        public string tA(int start) => From(start);

        // assign
        public void W(string value) => Assign(value);
        public void W(object value) => Assign(value);
        public void tk(TextBuffer2 other) => Assign(other?.ToString());
        public void y(string format, params object[] args) => Assign(Printf(format, args));

        // append
        public void U(string value) => Append(value);
        public void U(object value) => Append(value);
        public void B(string value) => Append(value);
        public void n(char c) => sb.Append(c);
        public void I(int value) => Append((long)value);
        /// <summary>
        /// Appends. The E() below clears, while TextBuffer's E() parses a number.
        /// </summary>
        public void E(long value) => Append(value);
        public void tx(string value) => Append(UrlEncode(value));
        public void q(string format, params object[] args) => AppendFormatted(format, args);

        // clear / cut
        public void E() => sb.Clear();
        public void W(int start, int end) => Keep(start, end);
        /// <summary>
        /// Drops the first start characters and returns nothing, unlike TextBuffer.x(), which
        /// reads.
        /// </summary>
        public void x(int start) => DropStart(start);
        public void tM(int start) => DropStart(start);

        // trim / replace / case / decode
        public void n() => TrimWhite();
        public void v() => TrimWhite();
        public void L() => TrimWhite();
        public void to(string chars) => TrimChars(chars);
        public void tr(char c) => TrimChars(c.ToString());
        /// <summary>
        /// An empty or null from changes nothing. n() trims and n(char) appends.
        /// </summary>
        public void n(string from, string to) => ReplaceAll(from, to);
        /// <summary>
        /// Invariant lower-casing, so the result does not depend on the thread's culture.
        /// </summary>
        public void M() => ToLowerCase();
        public void ro() => Decode(true);
        /// <summary>
        /// Same as ro(): '+' decodes to a space.
        /// </summary>
        public void rY() => Decode(true);

        // search / compare
        public int th(char c) => IndexOfChar(c);
        public int tG(char c) => LastIndexOf(c);
        public int tq(string s) => IndexOfText(s);
        public bool F(string s) => EqualsText(s);
        public bool Eq(string s) => EqualsText(s);
        public bool c(string s) => EqualsIgnoreCase(s);
        public bool tt(string s) => StartsWith(s);
        public bool tU(string s) => EndsWithText(s);
        public bool ty(string s) => ContainsText(s);
    }

    /// <summary>The same buffer under the name BlobClient2 uses.</summary>
    public class TextBuilder : TextBuffer2 { }
}
