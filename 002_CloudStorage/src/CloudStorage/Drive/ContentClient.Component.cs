using System;
using System.Threading.Tasks;

namespace CloudStorage
{
    /// <summary>
    /// What the ShareFile component reads and sets that no other ContentClient member held: Idle (no
    /// transport action running), the sync root, the OtherHeaders lines sent with each request, and
    /// the reply headers as name/value pairs (ParsedHeaders).
    /// </summary>
    internal sealed partial class ContentClient
    {
        private string otherHeaders = "";

        internal bool mR() => fjy == 0;
        internal void X(object value) => syncRoot = value;
        internal string mz() => otherHeaders;
        internal void Jb(string value) => otherHeaders = value ?? "";

        internal NameValueList xT()
        {
            NameValueList headers = new NameValueList();
            foreach (HeaderEntry h in responseHeaderList) headers.Add(new NameValuePair(h.J(), h.U()));
            return headers;
        }

        /// <summary>Each "Name: value" line of OtherHeaders goes with the request.</summary>
        protected internal override Task WriteAsync(string path, int action, byte[] data, int length, bool followRedirects)
        {
            foreach (string line in otherHeaders.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                int colon = line.IndexOf(':');
                if (colon > 0) of(line.Substring(0, colon).Trim(), line.Substring(colon + 1).Trim());
            }
            return base.WriteAsync(path, action, data, length, followRedirects);
        }
    }
}
