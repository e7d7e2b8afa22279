using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace CloudStorage
{
    /// <summary>
    /// AWS Signature Version 4 signer and the SHA-256 helpers of the tree-hash code. Text buffers
    /// here hold bytes, one character per byte.
    /// </summary>
    public partial class HeaderUtil
    {
        internal readonly object settings;
        private string accessKey = "", secretKey = "", service = "";
        private string lastCanonicalRequest = "", lastStringToSign = "";

        public HeaderUtil(object settings) { this.settings = settings; }

        /// <summary>Forgets the keys and the last request signed.</summary>
        public void F()
        {
            accessKey = secretKey = service = "";
            lastCanonicalRequest = lastStringToSign = "";
        }

        /// <summary>Sets the credentials and the service name the requests are signed for.</summary>
        public void S(string accessKey, string secretKey, string service)
        {
            this.accessKey = accessKey ?? "";
            this.secretKey = secretKey ?? "";
            this.service = service ?? "";
        }

        public string O() => lastCanonicalRequest;
        public string T() => lastStringToSign;

        /// <summary>
        /// Signs a request: adds X-Amz-Date to the headers when it is missing, builds the canonical
        /// request from the method, URL path, query parameters and headers (plus Host), and writes the
        /// Authorization value into authorization.
        /// </summary>
        public void B(bool unused, string method, string region, string url, IList queryParams, IList headers, string payloadHash, TextBuffer authorization)
        {
            Uri uri = new Uri(url);
            string amzDate = null;
            foreach (NameValuePair h in headers)
                if (string.Equals(h.F(), "x-amz-date", StringComparison.OrdinalIgnoreCase)) amzDate = h.E();
            if (amzDate == null)
            {
                amzDate = DateTime.UtcNow.ToString("yyyyMMdd'T'HHmmss'Z'", CultureInfo.InvariantCulture);
                headers.Add(new NameValuePair("X-Amz-Date", amzDate));
            }
            string day = amzDate.Substring(0, 8);

            var canonicalHeaders = new SortedDictionary<string, string>(StringComparer.Ordinal);
            canonicalHeaders["host"] = uri.IsDefaultPort ? uri.Host : uri.Host + ":" + uri.Port;
            foreach (NameValuePair h in headers)
            {
                string name = h.F().Trim().ToLowerInvariant();
                string value = string.Join(" ", (h.E() ?? "").Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
                canonicalHeaders[name] = canonicalHeaders.TryGetValue(name, out string prev) && name != "host" ? prev + "," + value : value;
            }
            string signedHeaders = string.Join(";", canonicalHeaders.Keys);

            var query = new List<KeyValuePair<string, string>>();
            foreach (NameValuePair p in queryParams)
                query.Add(new KeyValuePair<string, string>(Encode(p.F()), Encode(p.E())));
            string canonicalQuery = string.Join("&", query.OrderBy(q => q.Key, StringComparer.Ordinal).ThenBy(q => q.Value, StringComparer.Ordinal).Select(q => q.Key + "=" + q.Value));

            string path = uri.AbsolutePath.Length == 0 ? "/" : string.Join("/", uri.AbsolutePath.Split('/').Select(seg => Encode(Uri.UnescapeDataString(seg))));

            var creq = new StringBuilder();
            creq.Append(method).Append('\n').Append(path).Append('\n').Append(canonicalQuery).Append('\n');
            foreach (var h in canonicalHeaders) creq.Append(h.Key).Append(':').Append(h.Value).Append('\n');
            creq.Append('\n').Append(signedHeaders).Append('\n').Append(payloadHash);
            lastCanonicalRequest = creq.ToString();

            string scope = day + "/" + region + "/" + service + "/aws4_request";
            lastStringToSign = "AWS4-HMAC-SHA256\n" + amzDate + "\n" + scope + "\n" + Hex(Sha256(Encoding.UTF8.GetBytes(lastCanonicalRequest)));

            byte[] key = Hmac(Encoding.UTF8.GetBytes("AWS4" + secretKey), day);
            key = Hmac(key, region);
            key = Hmac(key, service);
            key = Hmac(key, "aws4_request");
            string signature = Hex(Hmac(key, lastStringToSign));
            authorization.E("AWS4-HMAC-SHA256 Credential=" + accessKey + "/" + scope + ", SignedHeaders=" + signedHeaders + ", Signature=" + signature);
        }

        /// <summary>Raw SHA-256 of data into result.</summary>
        public static void cs(TextBuffer data, TextBuffer result) => result.AssignBytes(Sha256(data.ContentBytes()), -1);
        /// <summary>Lowercase hex of the raw bytes in data.</summary>
        public static void M(TextBuffer data, TextBuffer result) => result.E(Hex(data.ContentBytes()));
        /// <summary>Raw bytes of the hex text in data.</summary>
        public static void A(TextBuffer hex, TextBuffer result)
        {
            string h = hex.x();
            byte[] b = new byte[h.Length / 2];
            for (int i = 0; i < b.Length; i++) b[i] = Convert.ToByte(h.Substring(2 * i, 2), 16);
            result.AssignBytes(b, -1);
        }
        /// <summary>Lowercase hex SHA-256 of the body (the payload hash).</summary>
        public static void W(TextBuffer body, TextBuffer result) => result.E(Hex(Sha256(body.ContentBytes())));
        /// <summary>Appends value URI-encoded the way SigV4 encodes it.</summary>
        public static void p(string value, TextBuffer target) => target.x(Encode(value));
        /// <summary>The path of a URL (without query), or the text itself when it is not absolute.</summary>
        public static void GetPath(string url, TextBuffer path)
        {
            url = url ?? "";
            path.E(Uri.TryCreate(url, UriKind.Absolute, out Uri u) ? u.AbsolutePath : (url.IndexOf('?') >= 0 ? url.Substring(0, url.IndexOf('?')) : url));
        }

        private static string Encode(string value) => TextBufferCore.UrlEncode(value);
        private static byte[] Sha256(byte[] data) { using (var sha = SHA256.Create()) return sha.ComputeHash(data); }
        private static byte[] Hmac(byte[] key, string data) { using (var h = new HMACSHA256(key)) return h.ComputeHash(Encoding.UTF8.GetBytes(data)); }
        private static string Hex(byte[] data) => BitConverter.ToString(data).Replace("-", "").ToLowerInvariant();
    }
}
