using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

namespace CloudStorage
{
    internal abstract partial class DriveClientBase
    {
        /// <summary>
        /// One HTTP exchange through the engine's own connection (Http2Connection): method, URL,
        /// headers and body out; status, headers and body back. A reply with an error status is
        /// returned, not thrown.
        /// </summary>
        internal virtual async Task<HttpReply> SendAsync(string method, string url, List<KeyValuePair<string, string>> headers, byte[] body, bool followRedirects)
        {
            StringBuilder lines = new StringBuilder();
            string type = "";
            foreach (KeyValuePair<string, string> h in headers)
            {
                if (string.Equals(h.Key, "Content-Type", StringComparison.OrdinalIgnoreCase)) type = h.Value;
                else lines.Append(h.Key).Append(": ").Append(h.Value).Append("\r\n");
            }
            await SendHttpAsync(method, url, lines.ToString(), type, body, followRedirects);
            HttpReply reply = new HttpReply { Status = ((TransportBase)this).statusCode, Body = xF() };
            foreach (HeaderEntry h in fmo) reply.Headers.Add(new KeyValuePair<string, string>(h.J(), h.U()));
            return reply;
        }
    }
}
