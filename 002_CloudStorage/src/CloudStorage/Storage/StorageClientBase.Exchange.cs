using System;
using System.Text;
using System.Threading.Tasks;

namespace CloudStorage
{
    internal abstract partial class StorageClientBase
    {
        /// <summary>
        /// One request/response exchange through the engine's own connection (Http2Connection):
        /// sends method, url, headers and body, and keeps the status, response headers and body.
        /// </summary>
        private async Task ExchangeAsync(string method, string url, NameValueList headers, byte[] body)
        {
            // The previous exchange's results are cleared first, so a send that throws leaves
            // status 0 and an empty body and header list.
            responseHeaders.Clear();
            responseBody = new byte[0];
            statusCode = 0;
            statusText = "";
            StringBuilder lines = new StringBuilder();
            string type = "";
            foreach (NameValuePair header in headers)
            {
                string name = header.GetName(), value = header.GetValue();
                switch (name.ToLowerInvariant())
                {
                    // Content-Type goes to SendHttpAsync as its own argument rather than as a
                    // header line. Content-Length is dropped; only the body is passed.
                    case "content-type": type = value; break;
                    case "content-length": break;
                    // Range is sent under the x-ms-range name.
                    case "range": lines.Append("x-ms-range: ").Append(value).Append("\r\n"); break;
                    default: lines.Append(name).Append(": ").Append(value).Append("\r\n"); break;
                }
            }
            await SendHttpAsync(method, url, lines.ToString(), type, body, false);
            statusCode = ((TransportBase)this).statusCode;
            statusText = statusReason;
            // Response headers are copied into new HeaderEntry objects.
            foreach (HeaderEntry header in fmo) responseHeaders.Add(new HeaderEntry(header.J(), header.U()));
            responseBody = ((TransportBase)this).xF();
        }
    }
}
