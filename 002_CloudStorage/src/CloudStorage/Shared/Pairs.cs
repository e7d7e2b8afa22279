namespace CloudStorage
{
    /// <summary>
    /// The small name/value record. The builds reach it under several names with different
    /// member maps; each name is a subclass carrying its map.
    /// </summary>
    public abstract class NamedValue
    {
        internal string name = "", value = "";
        protected NamedValue() { }
        protected NamedValue(string name, string value) { this.name = name ?? ""; this.value = value ?? ""; }
        public string GetName() => name;
        public string GetValue() => value;
        public void SetValue(string v) => value = v ?? "";
        public void AppendValue(string v) => value += v;
        /// <summary>Takes the name from the start of a header line, up to the colon.</summary>
        public void SetName(string line, int colon)
        {
            line = line ?? "";
            if (colon < 0 || colon > line.Length) colon = line.Length;
            name = line.Substring(0, colon).Trim();
        }
        internal bool NameIs(string other) => string.Equals(name, other ?? "", System.StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>Pair of the ComponentCore engines: F()=name, E()=value.</summary>
    public class NameValuePair : NamedValue
    {
        public NameValuePair() { }
        public NameValuePair(string name, string value) : base(name, value) { }
        public string F() => name;
        public string E() => value;
    }

    /// <summary>Header line record built by header parsers (c/SetName, B/SetValue, k/AppendValue); read as NameValuePair.</summary>
    public class HeaderEntry2 : NameValuePair
    {
        public void c(string line, int colon) => SetName(line, colon);
        public void B(string v) => SetValue(v);
        public void k(string v) => AppendValue(v);
    }

    /// <summary>Header record: J()/E() name, U()/v() value, r()/T() compare the name (case-insensitive).</summary>
    public class HeaderEntry : NamedValue
    {
        public HeaderEntry() { }
        public HeaderEntry(string name, string value) : base(name, value) { }
        public string J() => name;
        public string E() => name;
        public string U() => value;
        public string v() => value;
        public bool r(string other) => NameIs(other);
        public bool T(string other) => NameIs(other);
    }

    /// <summary>Parameter of the StringHelper engines: B()=name, n()=value.</summary>
    public interface IParameter
    {
        string B();
        string n();
    }

    /// <summary>Pair of the StringHelper engines: B()=name, n()=value, I(v) sets the value.</summary>
    public class HeaderPair : NamedValue, IParameter
    {
        public HeaderPair() { }
        public HeaderPair(string name, string value) : base(name, value) { }
        public string B() => name;
        public string n() => value;
        public void I(string v) => SetValue(v);
    }

    /// <summary>A query parameter pair.</summary>
    public class QueryPair : HeaderPair
    {
        public QueryPair(string name, string value) : base(name, value) { }
    }

    /// <summary>B2 file-info entry: B()=name, J()=value.</summary>
    public class FileInfoEntry : NamedValue
    {
        public FileInfoEntry() { }
        public FileInfoEntry(string name, string value) : base(name, value) { }
        public string B() => name;
        public string J() => value;
    }

    /// <summary>A byte range.</summary>
    public class RangeEntry
    {
        internal long start, end;
        public void SetStart(long value) => start = value;
        public void SetEnd(long value) => end = value;
    }
}
