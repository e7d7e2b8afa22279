using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace CloudStorage
{
    /// <summary>
    /// The untyped object list of the ComponentCore engines. ResultList and ItemList are the same list
    /// under the StringHelper engines' names.
    /// </summary>
    public class NameValueList : ArrayList
    {
        public NameValueList() { }
        public NameValueList(int capacity) : base(capacity) { }
        /// <summary>Puts value at index.</summary>
        public void x(string value, int index) => Insert(index, value);
    }

    public class ResultList : NameValueList
    {
        public ResultList() { }
        public ResultList(int capacity) : base(capacity) { }
    }

    public class ItemList : NameValueList
    {
        public ItemList() { }
        public ItemList(int capacity) : base(capacity) { }
    }

    /// <summary>List of strings (both builds' names).</summary>
    public class StringList : List<string>
    {
        public string F(int index) => this[index];
        public string Get(int index) => this[index];
        public int r() => Count;
        public int GetSize() => Count;
        public void O(string value) => Add(value);
        public void S() => Clear();
        /// <summary>The item at index read as a number (0 where it holds none).</summary>
        public int D(int index)
        {
            int.TryParse((this[index] ?? "").Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int v);
            return v;
        }
        public void k(int index, string value) => this[index] = value;
    }

    /// <summary>List of longs: x() clears, x(i) reads, O(v) adds, O() counts.</summary>
    public class LongList
    {
        private readonly List<long> items = new List<long>();
        public void x() => items.Clear();
        public long x(int index) => items[index];
        public void O(long value) => items.Add(value);
        public int O() => items.Count;
    }

    /// <summary>Collects text pieces: aQ appends, D() reads the whole.</summary>
    public class StringAccumulator
    {
        private readonly System.Text.StringBuilder sb = new System.Text.StringBuilder();
        public void aQ(string value) => sb.Append(value);
        public string D() => sb.ToString();
    }

    /// <summary>
    /// Splits a text on a separator and hands the pieces out one by one. ComponentCore engines: hN/Tokenize, D/SetSkipEmpty,
    /// g/HasMore/HasMoreSteps, v/NextToken/NextStep; StringHelper engines (LineReader): F, c, T, k/D.
    /// </summary>
    public class HeaderReader
    {
        private readonly List<string> tokens = new List<string>();
        private int position;
        private bool skipEmpty;
        private string text = "", separator = "";

        public void Tokenize(string value, string sep)
        {
            text = value ?? "";
            separator = sep ?? "";
            Split();
        }
        public void SetSkipEmpty(bool value) { skipEmpty = value; Split(); }
        public bool HasMore() => position < tokens.Count;
        public string NextToken() => position < tokens.Count ? tokens[position++] : "";

        private void Split()
        {
            tokens.Clear();
            position = 0;
            string[] parts = separator.Length == 0 ? new[] { text } : text.Split(new[] { separator }, StringSplitOptions.None);
            foreach (string p in parts)
                if (!(skipEmpty && p.Length == 0)) tokens.Add(p);
            // a trailing separator ends the last piece; it does not start an empty one
            if (!skipEmpty && tokens.Count > 0 && text.Length > 0 && separator.Length > 0 && text.EndsWith(separator, StringComparison.Ordinal))
                tokens.RemoveAt(tokens.Count - 1);
            if (text.Length == 0) tokens.Clear();
        }

        public void hN(string value, string sep) => Tokenize(value, sep);
        public void F(string value, string sep) => Tokenize(value, sep);
        public void D(bool value) => SetSkipEmpty(value);
        public void c(bool value) => SetSkipEmpty(value);
        public bool g() => HasMore();
        public bool T() => HasMore();
        public bool HasMoreSteps() => HasMore();
        public string v() => NextToken();
        public string k() => NextToken();
        public string D() => NextToken();
        public string NextStep() => NextToken();
    }

    /// <summary>The same reader under the name StorageClient, FileShareClient2 and XmlUtil use.</summary>
    public class LineReader : HeaderReader { }

    /// <summary>Splits a text on any of the delimiter characters; p() returns the next piece.</summary>
    public class StringTokenizer
    {
        private readonly string[] parts;
        private int position;
        public StringTokenizer(string text, string delimiters)
        {
            parts = (text ?? "").Split((delimiters ?? "").ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
        }
        public string p() => position < parts.Length ? parts[position++] : "";
    }
}
