using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using CloudStorage;
using Xunit;

namespace CloudStorage.Tests
{
    /// <summary>GoogleStorageProvider with OAuthClient2's token side, against a token and storage endpoint on 127.0.0.1.</summary>
    public class GoogleStorageProviderTests
    {
        /// <summary>
        /// In-process HTTP server on a free loopback port. It records each request as "METHOD
        /// rawurl body" plus its Authorization header, then replies with whatever Answer returns
        /// for that line.
        /// </summary>
        sealed class LocalService : IDisposable
        {
            readonly HttpListener listener = new HttpListener();
            public readonly List<string> Requests = new List<string>();
            public readonly List<string> Authorizations = new List<string>();
            /// <summary>
            /// Answer must be set before the provider sends anything. The listener thread calls it
            /// for every request without a null check.
            /// </summary>
            public Func<string, (int, string)> Answer;
            public readonly string Url;

            public LocalService()
            {
                // Port 0 lets the OS pick a free port. The probe is stopped again so HttpListener
                // can bind the same number.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                Url = "http://127.0.0.1:" + port;
                listener.Prefixes.Add(Url + "/");
                listener.Start();
                Task.Run(() =>
                {
                    while (true)
                    {
                        HttpListenerContext context;
                        // GetContext throws once Dispose closes the listener. Returning then ends
                        // the background loop.
                        try { context = listener.GetContext(); } catch { return; }
                        // TrimEnd drops the trailing space left by an empty body, so a bodiless
                        // request reads "GET /path" with nothing after it.
                        string line = (context.Request.HttpMethod + " " + context.Request.RawUrl + " " + new StreamReader(context.Request.InputStream).ReadToEnd()).TrimEnd();
                        // Both lists grow under one lock, so Requests[i] and Authorizations[i]
                        // always belong to the same request. A missing header is stored as "".
                        lock (Requests) { Requests.Add(line); Authorizations.Add(context.Request.Headers["Authorization"] ?? ""); }
                        (int status, string body) = Answer(line);
                        context.Response.StatusCode = status;
                        // A null body from Answer is sent as an empty response.
                        byte[] data = Encoding.UTF8.GetBytes(body ?? "");
                        context.Response.OutputStream.Write(data, 0, data.Length);
                        context.Response.Close();
                    }
                });
            }

            public void Dispose() => listener.Close();
        }

        static GoogleStorageProvider Provider(LocalService service)
        {
            var provider = new GoogleStorageProvider(null, null, null);
            provider.GetConfigValue(new RequestArgs("URL=" + service.Url));
            provider.GetConfigValue(new RequestArgs("UseVirtualHosting=false"));
            OAuth2Config session = provider.GetOAuthSession();
            session.SetClientId("cid");
            session.SetClientSecret("sec");
            session.SetRedirectUri("http://127.0.0.1/cb");
            // The token endpoint URL is passed in through SetPassword. Token requests therefore go
            // to /token on the local service.
            session.SetPassword(service.Url + "/token");
            return provider;
        }

        [Fact]
        public void TokenFromCodeAuthorizesListingAndIsRefreshedBeforeUpload()
        {
            using (var service = new LocalService())
            {
                service.Answer = line =>
                {
                    // expires_in 0 makes at1 count as expired at once, so the first upload must
                    // refresh it.
                    if (line.StartsWith("POST /token grant_type=authorization_code"))
                        return (200, "{\"access_token\":\"at1\",\"token_type\":\"Bearer\",\"expires_in\":0,\"refresh_token\":\"rt1\"}");
                    // This reply carries no refresh_token. The check of OAuthRefreshToken below
                    // expects rt1 to be kept.
                    if (line.StartsWith("POST /token grant_type=refresh_token"))
                        return (200, "{\"access_token\":\"at2\",\"expires_in\":3600}");
                    if (line.StartsWith("GET /bkt/"))
                        return (200, "<ListBucketResult><IsTruncated>false</IsTruncated><Contents><Key>docs/a.txt</Key><Size>3</Size></Contents></ListBucketResult>");
                    return (200, "");
                };
                var provider = Provider(service);
                provider.GetOAuthSession().SetAuthorizationCode("c1");

                provider.RefreshAccessToken();
                provider.TransferFolder("/bkt/docs", true);
                Assert.Equal("POST /token grant_type=authorization_code&code=c1&redirect_uri=http%3A%2F%2F127.0.0.1%2Fcb&client_id=cid&client_secret=sec", service.Requests[0]);
                // The folder "/bkt/docs" becomes bucket bkt with prefix "docs/", URL-encoded to
                // docs%2F.
                Assert.Equal("GET /bkt/?prefix=docs%2F", service.Requests[1]);
                Assert.Equal("Bearer at1", service.Authorizations[1]);
                Assert.Equal(new[] { "docs/a.txt" }, provider.GetItems().Cast<StorageItem>().Select(i => i.n()));

                // the token ran out (expires_in 0): the refresh token gets a new one before the chunk goes out
                provider.UploadChunk("f.txt", 0, Encoding.ASCII.GetBytes("abc"), 3, true);
                Assert.Equal("POST /token grant_type=refresh_token&refresh_token=rt1&client_id=cid&client_secret=sec", service.Requests[2]);
                Assert.Equal("PUT /bkt/f.txt abc", service.Requests[3]);
                Assert.Equal("Bearer at2", service.Authorizations[3]);
                Assert.Equal("rt1", provider.GetConfigValue(new RequestArgs("OAuthRefreshToken")));

                // a token still good is not asked for again
                provider.UploadChunk("g.txt", 0, Encoding.ASCII.GetBytes("d"), 1, true);
                // Five requests in all: the second upload reused at2 without a token call.
                Assert.Equal(5, service.Requests.Count);
                Assert.Equal("Bearer at2", service.Authorizations[4]);
            }
        }

        [Fact]
        public void FailedTokenRequestRaisesAndSendsNoStorageRequest()
        {
            using (var service = new LocalService())
            {
                // reply is captured by the lambda and reassigned further down. The status (400
                // when the text contains "error", else 200) follows the current value.
                string reply = "{\"error\":\"invalid_grant\",\"error_description\":\"Bad code\"}";
                service.Answer = line => line.StartsWith("POST /token") ? (reply.Contains("error") ? 400 : 200, reply) : (200, "");
                var provider = Provider(service);
                // With no authorization code set, the refresh fails with 809 before any request is
                // sent.
                Assert.Equal(809, Assert.Throws<ApiException2>(() => provider.RefreshAccessToken()).F());
                Assert.Empty(service.Requests);

                provider.GetOAuthSession().SetAuthorizationCode("bad");
                var failure = Assert.Throws<ApiException2>(() => provider.RefreshAccessToken());
                // The HTTP status becomes the exception code, and the message joins error and
                // error_description.
                Assert.Equal(400, failure.F());
                Assert.Equal("Error: invalid_grant, description: Bad code", failure.Message);
                provider.c("bkt");
                // After the failed token request, the upload throws and no PUT reaches the server.
                Assert.Throws<ApiException2>(() => provider.UploadChunk("f.txt", 0, new byte[1], 1, true));
                Assert.DoesNotContain(service.Requests, r => r.StartsWith("PUT"));

                reply = "{\"token_type\":\"Bearer\"}";
                // A 200 reply without access_token fails with 811.
                Assert.Equal(811, Assert.Throws<ApiException2>(() => provider.RefreshAccessToken()).F());
            }
        }
    }
}
