// Stand-in for the outside class nsoftware.IPWorks.REST (with HTTPCookie and the SSL
// server-authentication event), which can't be had here. Only the members RalraVel's APIClient
// calls are here; requests go through HttpClient. Get/Post/Delete are synchronous and throw on a
// transport error or an HTTP error status. RuntimeLicense only holds the string the caller sets.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;

namespace nsoftware.IPWorks
{
    public class HTTPCookie
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public class RESTSSLServerAuthenticationEventArgs : EventArgs
    {
        public bool Accept { get; set; }
    }

    public class REST
    {
        public delegate void OnSSLServerAuthenticationHandler(object sender, RESTSSLServerAuthenticationEventArgs e);
        public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication;

        bool _compression;

        public string RuntimeLicense { get; set; }
        public string From { get; set; }
        public string ContentType { get; set; } = "";
        /// <summary>Seconds; 0 waits without limit.</summary>
        public int Timeout { get; set; } = 60;
        public List<HTTPCookie> Cookies { get; } = new List<HTTPCookie>();
        /// <summary>Extra request headers, "Name: value" lines separated by CRLF.</summary>
        public string OtherHeaders { get; set; } = "";
        public string PostData { get; set; } = "";
        public string TransferredData { get; private set; } = "";

        public string Config(string setting)
        {
            int eq = setting.IndexOf('=');
            if (eq > 0 && setting.Substring(0, eq).Equals("AllowHTTPCompression", StringComparison.OrdinalIgnoreCase))
                _compression = setting.Substring(eq + 1).Equals("true", StringComparison.OrdinalIgnoreCase);
            return "";
        }

        public void Get(string url) { Send(HttpMethod.Get, url, false); }
        public void Post(string url) { Send(HttpMethod.Post, url, true); }
        public void Delete(string url) { Send(HttpMethod.Delete, url, false); }

        void Send(HttpMethod method, string url, bool withBody)
        {
            TransferredData = "";
            var handler = new HttpClientHandler { UseCookies = false };
            if (_compression) handler.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            handler.ServerCertificateCustomValidationCallback = (msg, cert, chain, errors) =>
            {
                // Here the event is raised only when validation reports errors, and Accept starts
                // false. IPWorks raises it for every server certificate, with Accept preset to
                // whether the system trusts it.
                if (errors == System.Net.Security.SslPolicyErrors.None) return true;
                var e = new RESTSSLServerAuthenticationEventArgs();
                OnSSLServerAuthentication?.Invoke(this, e);
                return e.Accept;
            };
            using var client = new HttpClient(handler);
            client.Timeout = Timeout > 0 ? TimeSpan.FromSeconds(Timeout) : System.Threading.Timeout.InfiniteTimeSpan;
            using var request = new HttpRequestMessage(method, url);
            if (!string.IsNullOrEmpty(From)) request.Headers.TryAddWithoutValidation("From", From);
            if (Cookies.Count > 0)
            {
                var parts = new List<string>();
                foreach (var c in Cookies) parts.Add(c.Name + "=" + c.Value);
                request.Headers.TryAddWithoutValidation("Cookie", string.Join("; ", parts));
            }
            foreach (var line in (OtherHeaders ?? "").Split('\n'))
            {
                int colon = line.IndexOf(':');
                if (colon > 0) request.Headers.TryAddWithoutValidation(line.Substring(0, colon).Trim(), line.Substring(colon + 1).Trim());
            }
            if (withBody)
            {
                request.Content = new StringContent(PostData ?? "", Encoding.UTF8);
                if (!string.IsNullOrEmpty(ContentType))
                    request.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(ContentType);
            }
            using var response = client.Send(request);
            string body = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            TransferredData = body;
            if (!response.IsSuccessStatusCode)
                throw new HttpRequestException(((int)response.StatusCode).ToString() + " " + response.ReasonPhrase, null, response.StatusCode);
        }
    }
}
