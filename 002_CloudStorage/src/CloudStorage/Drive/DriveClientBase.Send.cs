using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace CloudStorage
{
    internal abstract partial class DriveClientBase
    {
        /// <summary>
        /// One HTTP exchange through the platform's HTTP client (the path Http2Connection takes for
        /// HTTP/1.1 with the platform client): method, URL, headers and body out; status, headers and
        /// body back. A reply with an error status is returned, not thrown.
        /// </summary>
        internal virtual async Task<HttpReply> SendAsync(string method, string url, List<KeyValuePair<string, string>> headers, byte[] body, bool followRedirects)
        {
            try { return await SendOnceAsync(method, url, headers, body, followRedirects, true); }
            catch (ApiException e) when (e.InnerException is WebException w && Stale(w.Status))
            {
                // A kept connection the server had closed: the request goes again on a new one.
                return await SendOnceAsync(method, url, headers, body, followRedirects, false);
            }
        }

        static bool Stale(WebExceptionStatus s)
            => s == WebExceptionStatus.KeepAliveFailure || s == WebExceptionStatus.ConnectionClosed || s == WebExceptionStatus.ReceiveFailure || s == WebExceptionStatus.SendFailure;

        async Task<HttpReply> SendOnceAsync(string method, string url, List<KeyValuePair<string, string>> headers, byte[] body, bool followRedirects, bool keepAlive)
        {
            HttpWebRequest request;
            try { request = (HttpWebRequest)WebRequest.Create(url); }
            catch (Exception e) when (e is UriFormatException || e is NotSupportedException) { throw new ApiException(e, 101, "Invalid URL: " + url); }
            request.Method = method;
            request.KeepAlive = keepAlive;
            request.AllowAutoRedirect = followRedirects;
            request.Timeout = request.ReadWriteTimeout = timeoutSeconds > 0 ? timeoutSeconds * 1000 : System.Threading.Timeout.Infinite;
            foreach (KeyValuePair<string, string> h in headers)
            {
                if (string.Equals(h.Key, "Content-Type", StringComparison.OrdinalIgnoreCase)) request.ContentType = h.Value;
                else if (string.Equals(h.Key, "Range", StringComparison.OrdinalIgnoreCase)) AddRange(request, h.Value);
                else request.Headers[h.Key] = h.Value;
            }
            HttpWebResponse response;
            try
            {
                if (body != null && method != "GET" && method != "HEAD")
                {
                    request.ContentLength = body.Length;
                    using (Stream s = await request.GetRequestStreamAsync()) await s.WriteAsync(body, 0, body.Length);
                }
                else if (method == "POST" || method == "PUT" || method == "PATCH") request.ContentLength = 0;
                response = (HttpWebResponse)await request.GetResponseAsync();
            }
            catch (WebException e) when (e.Response is HttpWebResponse)
            {
                response = (HttpWebResponse)e.Response;
            }
            catch (WebException e)
            {
                throw new ApiException(e, e.Status == WebExceptionStatus.Timeout ? 201 : 151, "Cannot send the request to " + url + ": " + ApiException.x(e));
            }
            using (response)
            {
                HttpReply reply = new HttpReply { Status = (int)response.StatusCode };
                foreach (string name in response.Headers.AllKeys) reply.Headers.Add(new KeyValuePair<string, string>(name, response.Headers[name]));
                using (Stream s = response.GetResponseStream())
                using (MemoryStream m = new MemoryStream())
                {
                    if (s != null) await s.CopyToAsync(m);
                    reply.Body = m.ToArray();
                }
                return reply;
            }
        }

        /// <summary>"bytes=a-b" or "bytes=a-" as the request's Range.</summary>
        static void AddRange(HttpWebRequest request, string value)
        {
            string v = value.StartsWith("bytes=", StringComparison.OrdinalIgnoreCase) ? value.Substring(6) : value;
            string[] parts = v.Split('-');
            long.TryParse(parts[0], out long from);
            if (parts.Length > 1 && long.TryParse(parts[1], out long to)) request.AddRange(from, to);
            else request.AddRange(from);
        }
    }
}
