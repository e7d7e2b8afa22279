using System;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CloudStorage;
using Xunit;

namespace CloudStorage.Tests
{
    public class OAuthClient3Tests
    {
        static void Run(OAuthClient3 client, string method, params object[] args)
        {
            var m = typeof(OAuthClient3).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic);
            try { ((Task)m.Invoke(client, args)).GetAwaiter().GetResult(); }
            catch (TargetInvocationException e) { throw e.InnerException; }
        }

        [Fact]
        public void AuthorizationCodeThroughTheLoopbackListenerThenToken()
        {
            using (var server = new TestHttpServer())
            {
                var client = new OAuthClient3(null, null) { GrantType = 3, ClientId = "cid", ClientSecret = "sec", ServerTokenUrl = "http://127.0.0.1:" + server.Port + "/token" };
                string page = null;
                var browser = Task.Run(() =>
                {
                    while (!client.Listener.F()) Thread.Sleep(10);
                    using (var c = new TcpClient("127.0.0.1", client.Listener.jP()))
                    {
                        var s = c.GetStream();
                        byte[] req = Encoding.ASCII.GetBytes("GET /?code=abc123&state=x HTTP/1.1\r\nHost: localhost\r\n\r\n");
                        s.Write(req, 0, req.Length);
                        page = new StreamReader(s).ReadToEnd();
                    }
                });
                Run(client, "EnsureAccessToken");
                browser.Wait(10000);
                Assert.StartsWith("HTTP/1.1 200 OK", page);
                Assert.Contains("Successful", page);
                Assert.Equal("abc123", client.AuthorizationCode);
                Assert.False(client.Listener.F());
                string sent = server.Requests[0];
                Assert.StartsWith("POST /token HTTP/1.1", sent);
                Assert.EndsWith("\n\ncode=abc123&redirect_uri=http://localhost:" + client.Listener.jP() + "&client_id=cid&client_secret=sec&grant_type=authorization_code", sent);
                Assert.Equal("h.eyJzdWIiOiJ1c2VyIn0.s", client.IdToken);
                Assert.Equal("{\"sub\":\"user\"}", client.TokenPayload);
                Assert.Equal("r2/Bearer/3600", client.RefreshToken + "/" + client.TokenType + "/" + client.ExpiresIn);

                // Refresh, with the client credentials in a Basic header.
                client.RefreshToken = "r1";
                client.ClientAuthMethod = 1;
                Run(client, "El", true);
                sent = server.Requests[1];
                Assert.Contains("\nAuthorization: Basic Y2lkOnNlYw==\n", sent);
                Assert.EndsWith("\n\nrefresh_token=r1&grant_type=refresh_token", sent);

                // An error reply: its fields are kept, and the HTTP error is what is thrown.
                client.ServerTokenUrl = "http://127.0.0.1:" + server.Port + "/badtoken";
                var error = Assert.Throws<ApiException>(() => Run(client, "El", true));
                Assert.Equal("HTTP protocol error. 400 Bad Request", error.Message);
                Assert.Equal("invalid_grant", client.Ev("error"));
            }
        }
    }
}
