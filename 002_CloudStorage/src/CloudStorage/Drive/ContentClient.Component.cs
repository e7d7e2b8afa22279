using System;
using System.Threading.Tasks;

namespace CloudStorage
{
    /// <summary>
    /// What the ShareFile component reads and sets that no other ContentClient member held: Idle (no
    /// transport action running), the sync root, the OtherHeaders lines sent with each request, and
    /// the reply headers as name/value pairs (ParsedHeaders); its transport's connection events go to
    /// the component.
    /// </summary>
    internal sealed partial class ContentClient
    {
        private string otherHeaderLines = "";

        internal bool mR() => fjy == 0;
        internal void X(object value) => syncRoot = value;
        internal string mz() => otherHeaderLines;
        internal void Jb(string value) => otherHeaderLines = value ?? "";

        internal override void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept)
            => (owner as ITransportEvents)?.FireSSLServerAuthentication(certEncoded, certSubject, certIssuer, status, accept);
        internal override void FireSSLStatus(string message) => (owner as ITransportEvents)?.FireSSLStatus(message);
        internal override void FireStartTransfer(int direction) => (owner as ITransportEvents)?.FireStartTransfer(direction);
        internal override void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text)
            => (owner as ITransportEvents)?.FireTransfer(direction, bytesTransferred, percentDone, text);

        internal NameValueList xT()
        {
            NameValueList headers = new NameValueList();
            foreach (HeaderEntry h in responseHeaderList) headers.Add(new NameValuePair(h.J(), h.U()));
            return headers;
        }

        /// <summary>Each "Name: value" line of OtherHeaders goes with the request.</summary>
        protected internal override Task WriteAsync(string path, int action, byte[] data, int length, bool followRedirects)
        {
            foreach (string line in otherHeaderLines.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                int colon = line.IndexOf(':');
                if (colon > 0) of(line.Substring(0, colon).Trim(), line.Substring(colon + 1).Trim());
            }
            return base.WriteAsync(path, action, data, length, followRedirects);
        }
    }
}
