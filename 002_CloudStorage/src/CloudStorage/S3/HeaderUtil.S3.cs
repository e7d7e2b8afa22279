using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace CloudStorage
{
    public partial class HeaderUtil
    {
        /// <summary>
        /// A Signature Version 4 query-string URL (a link anyone can GET for expires seconds): the
        /// X-Amz-* parameters, signed over the method, path, those parameters, the host header alone
        /// and UNSIGNED-PAYLOAD, with the keys set through S.
        /// </summary>
        public string Presign(string method, string region, string url, int expires, DateTime now)
        {
            Uri uri = new Uri(url);
            string amzDate = now.ToUniversalTime().ToString("yyyyMMdd'T'HHmmss'Z'", CultureInfo.InvariantCulture);
            string scope = amzDate.Substring(0, 8) + "/" + region + "/" + service + "/aws4_request";
            string query = string.Join("&", new[] {
                    "X-Amz-Algorithm=AWS4-HMAC-SHA256",
                    "X-Amz-Credential=" + Encode(accessKey + "/" + scope),
                    "X-Amz-Date=" + amzDate,
                    "X-Amz-Expires=" + expires.ToString(CultureInfo.InvariantCulture),
                    "X-Amz-SignedHeaders=host" }.OrderBy(q => q, StringComparer.Ordinal));
            string path = uri.AbsolutePath.Length == 0 ? "/" : string.Join("/", uri.AbsolutePath.Split('/').Select(seg => Encode(Uri.UnescapeDataString(seg))));
            string host = uri.IsDefaultPort ? uri.Host : uri.Host + ":" + uri.Port;
            lastCanonicalRequest = method + "\n" + path + "\n" + query + "\nhost:" + host + "\n\nhost\nUNSIGNED-PAYLOAD";
            lastStringToSign = "AWS4-HMAC-SHA256\n" + amzDate + "\n" + scope + "\n" + Hex(Sha256(Encoding.UTF8.GetBytes(lastCanonicalRequest)));
            byte[] key = Hmac(Encoding.UTF8.GetBytes("AWS4" + secretKey), amzDate.Substring(0, 8));
            key = Hmac(Hmac(Hmac(key, region), service), "aws4_request");
            return uri.GetLeftPart(UriPartial.Path) + "?" + query + "&X-Amz-Signature=" + Hex(Hmac(key, lastStringToSign));
        }
    }
}
