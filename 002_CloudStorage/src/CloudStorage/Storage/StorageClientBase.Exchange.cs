using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace CloudStorage
{
    internal abstract partial class StorageClientBase
    {
        /// <summary>
        /// One request/response exchange: sends method, url, headers and body, and keeps the status,
        /// response headers and body. (Goes through the framework's HTTP client until the library's
        /// own transport, Http2Connection, is in the build.)
        /// </summary>
        private async Task ExchangeAsync(string method, string url, NameValueList headers, byte[] body)
        {
            responseHeaders.Clear();
            responseBody = new byte[0];
            statusCode = 0;
            statusText = "";
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            request.AllowAutoRedirect = false;
            request.KeepAlive = true;
            request.ServicePoint.Expect100Continue = false;
            foreach (NameValuePair header in headers)
            {
                string name = header.GetName(), value = header.GetValue();
                switch (name.ToLowerInvariant())
                {
                    case "content-type": request.ContentType = value; break;
                    case "content-length": break;
                    case "range": request.Headers.Add("x-ms-range", value); break;
                    case "if-modified-since": request.IfModifiedSince = DateTime.Parse(value, CultureInfo.InvariantCulture); break;
                    default: request.Headers.Add(name, value); break;
                }
            }
            if (body.Length > 0 || method == "PUT" || method == "POST" || method == "PATCH")
            {
                request.ContentLength = body.Length;
                using (Stream output = await request.GetRequestStreamAsync())
                    await output.WriteAsync(body, 0, body.Length);
            }
            HttpWebResponse response;
            try { response = (HttpWebResponse)await request.GetResponseAsync(); }
            catch (WebException error) when (error.Response is HttpWebResponse)
            {
                response = (HttpWebResponse)error.Response;
            }
            catch (WebException error)
            {
                throw new ApiException(error, 151, error.Message);
            }
            using (response)
            {
                statusCode = (int)response.StatusCode;
                statusText = response.StatusDescription ?? "";
                foreach (string name in response.Headers.AllKeys)
                    responseHeaders.Add(new HeaderEntry(name, response.Headers[name]));
                using (Stream input = response.GetResponseStream())
                using (MemoryStream copy = new MemoryStream())
                {
                    if (input != null) await input.CopyToAsync(copy);
                    responseBody = copy.ToArray();
                }
            }
        }
    }
}
