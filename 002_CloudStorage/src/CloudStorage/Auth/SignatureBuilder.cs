using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace CloudStorage
{
    /// <summary>
    /// Azure Storage shared-key signing for the engines (FileShareClient, BlobClient):
    /// Sign writes "SharedKey account:signature" for a request (adding x-ms-date when the request has
    /// none), SignSas the signature of a service SAS, F/AppendEncodedPath append a path to a URL
    /// encoded. The content length set for the next request (x/SetContentLength) is used by one Sign.
    /// </summary>
    public class SignatureBuilder
    {
        private static readonly string[] StandardHeaders = { "Content-Encoding", "Content-Language", "Content-Length", "Content-MD5", "Content-Type", "Date", "If-Modified-Since", "If-Match", "If-None-Match", "If-Unmodified-Since", "Range" };
        private static readonly string[] SasFields = { "sp", "st", "se", "", "si", "sip", "spr", "sv", "rscc", "rscd", "rsce", "rscl", "rsct" };
        private readonly object context;
        private string account = "", key = "", lastStringToSign = "";
        private long contentLength;

        public SignatureBuilder(object context) { this.context = context; }

        public void Reset()
        {
            account = key = lastStringToSign = "";
            contentLength = 0;
        }

        public void SetCredentials(string accountName, string accountKey)
        {
            account = accountName ?? "";
            key = accountKey ?? "";
        }

        public void SetContentLength(long length) => contentLength = length;
        public void x(long length) => contentLength = length;

        public string GetLastStringToSign() => lastStringToSign;

        /// <summary>
        /// Signs a request: verb, URL, its (decoded) query parameters and headers (NameValuePair).
        /// The string signed is the verb, the standard headers, the x-ms- headers (lower-case names,
        /// sorted) and "/account/path" with the query parameters sorted by lower-case name.
        /// </summary>
        public void Sign(string verb, string url, IList queryParameters, IList headers, TextBuffer authorization)
        {
            if (Find(headers, "x-ms-date") == null && Find(headers, "Date") == null)
                headers.Add(new NameValuePair("x-ms-date", DateTime.UtcNow.ToString("R", CultureInfo.InvariantCulture)));

            var sts = new StringBuilder((verb ?? "").ToUpperInvariant()).Append('\n');
            foreach (string name in StandardHeaders)
            {
                string value = name == "Content-Length" ? (contentLength > 0 ? contentLength.ToString(CultureInfo.InvariantCulture) : "") : Find(headers, name) ?? "";
                sts.Append(value).Append('\n');
            }
            var msHeaders = new SortedDictionary<string, string>(StringComparer.Ordinal);
            foreach (NameValuePair header in headers)
            {
                string name = header.GetName().Trim().ToLowerInvariant();
                if (!name.StartsWith("x-ms-", StringComparison.Ordinal)) continue;
                string value = header.GetValue().Trim();
                msHeaders[name] = msHeaders.TryGetValue(name, out string before) ? before + "," + value : value;
            }
            foreach (var pair in msHeaders) sts.Append(pair.Key).Append(':').Append(pair.Value).Append('\n');

            sts.Append('/').Append(account).Append(UrlPath(url));
            var query = new SortedDictionary<string, List<string>>(StringComparer.Ordinal);
            foreach (NameValuePair param in queryParameters)
            {
                string name = param.GetName().ToLowerInvariant();
                if (!query.TryGetValue(name, out List<string> values)) query[name] = values = new List<string>();
                values.Add(param.GetValue());
            }
            foreach (var pair in query)
            {
                pair.Value.Sort(StringComparer.Ordinal);
                sts.Append('\n').Append(pair.Key).Append(':').Append(string.Join(",", pair.Value));
            }

            contentLength = 0;
            authorization.E("SharedKey " + account + ":" + Hmac(sts.ToString()));
        }

        /// <summary>
        /// Signs a service SAS: sp, st, se, "/service/account/resource", si, sip, spr, sv, rscc, rscd,
        /// rsce, rscl and rsct, one a line, taken from the query parameters; the signature goes to result.
        /// </summary>
        public void SignSas(string service, string resource, IList queryParameters, TextBuffer result)
        {
            var sts = new StringBuilder();
            for (int i = 0; i < SasFields.Length; i++)
            {
                if (i > 0) sts.Append('\n');
                if (SasFields[i].Length == 0) sts.Append('/').Append(service).Append('/').Append(account).Append('/').Append(resource);
                else sts.Append(Find(queryParameters, SasFields[i]) ?? "");
            }
            result.E(Hmac(sts.ToString()));
        }

        /// <summary>Appends a blob or file path to a URL, each byte but unreserved ones and '/' percent-encoded.</summary>
        public static void F(string path, TextBuffer url) => AppendEncodedPath(path, url);
        public static void AppendEncodedPath(string path, TextBuffer url)
        {
            string[] pieces = (path ?? "").Split('/');
            for (int i = 0; i < pieces.Length; i++) pieces[i] = TextBufferCore.UrlEncode(pieces[i]);
            url.x(string.Join("/", pieces));
        }

        private string Hmac(string stringToSign)
        {
            lastStringToSign = stringToSign;
            using (var h = new HMACSHA256(Convert.FromBase64String(key)))
                return Convert.ToBase64String(h.ComputeHash(Encoding.UTF8.GetBytes(stringToSign)));
        }

        /// <summary>The value of the first pair with this name (any case), or null.</summary>
        private static string Find(IList list, string name)
        {
            foreach (NameValuePair pair in list)
                if (string.Equals(pair.GetName(), name, StringComparison.OrdinalIgnoreCase)) return pair.GetValue();
            return null;
        }

        /// <summary>The path of a URL as written in it (encoded), without the query; "/" when it has none.</summary>
        private static string UrlPath(string url)
        {
            url = url ?? "";
            int query = url.IndexOf('?');
            if (query >= 0) url = url.Substring(0, query);
            int scheme = url.IndexOf("://", StringComparison.Ordinal);
            int slash = url.IndexOf('/', scheme < 0 ? 0 : scheme + 3);
            return slash < 0 ? "/" : url.Substring(slash);
        }
    }
}
