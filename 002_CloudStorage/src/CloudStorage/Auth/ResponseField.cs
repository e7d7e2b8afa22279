namespace CloudStorage
{
    /// <summary>
    /// A name/value field of an OAuth request or response (token response members, redirect query
    /// parameters, extra authorization parameters): B() the name, L() the value, y() the flag it was
    /// made with (a field with the flag set is passed over when the response is read).
    /// </summary>
    public class ResponseField
    {
        private readonly string name, value;
        private readonly bool flag;

        public ResponseField(string name, string value) : this(name, value, false) { }
        public ResponseField(string name, string value, bool flag)
        {
            this.name = name ?? "";
            this.value = value ?? "";
            this.flag = flag;
        }

        public string B() => name;
        public string L() => value;
        public bool y() => flag;
    }
}
