using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CloudStorage;
using Xunit;

namespace CloudStorage.Tests
{
    /// <summary>A small HTTP/1.1 server on 127.0.0.1 (plain or TLS) that answers by path and keeps what it was sent.</summary>
    internal sealed class TestHttpServer : IDisposable
    {
        /// <summary>
        /// Port 0 gives a free port; Port reads it back from the bound endpoint.
        /// </summary>
        readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        readonly X509Certificate2 cert;
        public readonly List<string> Requests = new List<string>();
        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;
        /// <summary>
        /// Updated with Interlocked from the accept loop. Tests compare it to 1 to prove that
        /// requests reused a kept-alive connection.
        /// </summary>
        public int Connections;
        public bool ClientCertificateRequired;
        public X509Certificate ClientCertificate;
        /// <summary>
        /// Kept so that Dispose can close open connections and end Serve loops blocked in a read.
        /// </summary>
        readonly List<TcpClient> clients = new List<TcpClient>();

        public TestHttpServer(X509Certificate2 cert = null)
        {
            this.cert = cert;
            listener.Start();
            Task.Run(AcceptLoop);
        }

        async Task AcceptLoop()
        {
            while (true)
            {
                TcpClient c;
                // Accept throws once Dispose stops the listener, which ends the loop.
                try { c = await listener.AcceptTcpClientAsync(); } catch (Exception) { return; }
                Interlocked.Increment(ref Connections);
                lock (clients) clients.Add(c);
                // Each connection runs on its own task so accepting never waits on a slow client.
                _ = Task.Run(() => Serve(c));
            }
        }

        async Task Serve(TcpClient client)
        {
            using (client)
            {
                Stream s = client.GetStream();
                if (cert != null)
                {
                    // Any client certificate is accepted, so a self-signed one passes. Only TLS
                    // 1.2 is offered and revocation is not checked.
                    var ssl = new SslStream(s, false, (o, c, ch, e) => true);
                    await ssl.AuthenticateAsServerAsync(cert, ClientCertificateRequired, System.Security.Authentication.SslProtocols.Tls12, false);
                    // Holds the certificate of the latest TLS client, for the S3 test to compare.
                    ClientCertificate = ssl.RemoteCertificate;
                    s = ssl;
                }
                var r = new BufferedReader(s);
                while (true)
                {
                    string line = r.Line();
                    // Line returns an empty string at end of stream, so a closed connection ends
                    // the loop here.
                    if (string.IsNullOrEmpty(line)) return;
                    var head = new StringBuilder(line + "\n");
                    int length = 0; bool chunked = false;
                    string h;
                    while ((h = r.Line()).Length > 0)
                    {
                        head.Append(h + "\n");
                        // "Content-Length:" is 15 characters; the rest is the decimal length.
                        if (h.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase)) length = int.Parse(h.Substring(15).Trim());
                        if (h.StartsWith("Transfer-Encoding: chunked", StringComparison.OrdinalIgnoreCase)) chunked = true;
                    }
                    byte[] body = chunked ? r.Chunked() : r.Bytes(length);
                    // The recorded request uses "\n" line ends, then a blank line, then the body.
                    // Tests match against that form.
                    string text = head + "\n" + Encoding.ASCII.GetString(body);
                    lock (Requests) Requests.Add(text);
                    // The path is the second token of the request line; a query string would fall
                    // through to the echo case.
                    string path = line.Split(' ')[1];
                    byte[] reply = Answer(path, text);
                    await s.WriteAsync(reply, 0, reply.Length);
                    // After a reply marked Connection: close the socket is closed, so a client
                    // reading to the end sees end of stream.
                    if (Encoding.ASCII.GetString(reply).Contains("Connection: close")) return;
                }
            }
        }

        static byte[] Answer(string path, string request)
        {
            string a;
            switch (path)
            {
                case "/plain": a = "HTTP/1.1 200 OK\r\nContent-Length: 5\r\nX-Test: one\r\n\r\nhello"; break;
                // A 100 Continue comes before the final response, which the client must skip.
                case "/interim": a = "HTTP/1.1 100 Continue\r\n\r\nHTTP/1.1 200 OK\r\nContent-Length: 2\r\n\r\nok"; break;
                // The chunk sizes are hex: 4, then 0x1a = 26. The response also has a chunk
                // extension on the first size line and a trailer after the last chunk.
                case "/chunked": a = "HTTP/1.1 200 OK\r\nTransfer-Encoding: chunked\r\n\r\n4;ext=1\r\nWiki\r\n1a\r\n" + new string('x', 26) + "\r\n0\r\nX-Trailer: t\r\n\r\n"; break;
                // The 4-byte chunk is followed by "XX" instead of CR LF.
                case "/badchunk": a = "HTTP/1.1 200 OK\r\nTransfer-Encoding: chunked\r\n\r\n4\r\nWikiXX3\r\nabc\r\n0\r\n\r\n"; break;
                // Declares 50 body bytes, sends 9 and closes.
                case "/short": a = "HTTP/1.1 200 OK\r\nContent-Length: 50\r\nConnection: close\r\n\r\nonly this"; break;
                // Has no length, so the body ends when the connection closes.
                case "/close": a = "HTTP/1.1 200 OK\r\nConnection: close\r\n\r\nread to the end"; break;
                case "/redirect": a = "HTTP/1.1 302 Found\r\nLocation: /plain\r\nContent-Length: 3\r\n\r\nmov"; break;
                case "/missing": a = "HTTP/1.1 404 Not Found\r\nContent-Length: 4\r\n\r\nnope"; break;
                case "/token":
                    string json = "{\"access_token\":\"h.eyJzdWIiOiJ1c2VyIn0.s\",\"refresh_token\":\"r2\",\"token_type\":\"Bearer\",\"expires_in\":3600}";
                    // json.Length equals its byte count only because the JSON is ASCII.
                    a = "HTTP/1.1 200 OK\r\nContent-Type: application/json\r\nContent-Length: " + json.Length + "\r\n\r\n" + json; break;
                case "/digest":
                    // A request without a matching Digest header gets a 401 challenge with realm
                    // r, nonce n1 and qop auth.
                    a = DigestOk(request) ? "HTTP/1.1 200 OK\r\nContent-Length: 9\r\n\r\ndigest ok"
                        : "HTTP/1.1 401 Unauthorized\r\nWWW-Authenticate: Digest realm=\"r\", nonce=\"n1\", qop=\"auth\"\r\nContent-Length: 0\r\n\r\n"; break;
                case "/badtoken": a = "HTTP/1.1 400 Bad Request\r\nContent-Length: 25\r\n\r\n{\"error\":\"invalid_grant\"}"; break;
                case "/auth":
                    // Only this exact Basic header value is let in.
                    a = request.Contains("Authorization: Basic dXNlcjpwYXNz") ? "HTTP/1.1 200 OK\r\nContent-Length: 2\r\n\r\nin"
                        : "HTTP/1.1 401 Unauthorized\r\nWWW-Authenticate: Basic realm=\"r\"\r\nContent-Length: 0\r\n\r\n"; break;
                case "/gzip":
                    // Built as bytes because compressed data does not survive an ASCII round trip.
                    // leaveOpen keeps ms usable after the GZipStream is disposed, which writes the
                    // gzip trailer.
                    var ms = new MemoryStream();
                    using (var z = new GZipStream(ms, CompressionMode.Compress, true)) z.Write(Encoding.ASCII.GetBytes("packed text"), 0, 11);
                    byte[] packed = ms.ToArray();
                    byte[] headBytes = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Encoding: gzip\r\nContent-Length: " + packed.Length + "\r\n\r\n");
                    byte[] all = new byte[headBytes.Length + packed.Length];
                    headBytes.CopyTo(all, 0); packed.CopyTo(all, headBytes.Length);
                    return all;
                default:
                    // Echoes whatever follows the blank line. Its character count is its byte
                    // length for ASCII input.
                    string body = request.Substring(request.IndexOf("\n\n", StringComparison.Ordinal) + 2);
                    a = "HTTP/1.1 200 OK\r\nContent-Type: text/plain\r\nContent-Length: " + body.Length + "\r\n\r\n" + body; break;
            }
            return Encoding.ASCII.GetBytes(a);
        }

        /// <summary>Checks an RFC 2617 (qop=auth) answer for user/pass on realm r, nonce n1.</summary>
        static bool DigestOk(string request)
        {
            int at = request.IndexOf("Authorization: Digest ", StringComparison.Ordinal);
            if (at < 0) return false;
            // h is the Authorization line, up to the next "\n".
            string h = request.Substring(at, request.IndexOf('\n', at) - at);
            // Takes a parameter value, quoted or bare, stopping at a quote or comma. It returns ""
            // when the parameter is absent.
            Func<string, string> f = n => { var m = System.Text.RegularExpressions.Regex.Match(h, n + "=\"?([^\",]*)"); return m.Groups[1].Value; };
            Func<string, string> md5 = s => BitConverter.ToString(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(s))).Replace("-", "").ToLowerInvariant();
            // response = MD5(HA1:nonce:nc:cnonce:qop:HA2), with HA1 = MD5(user:realm:password) and
            // HA2 = MD5(method:uri), all in lowercase hex.
            string expected = md5(md5("user:r:pass") + ":n1:" + f("nc") + ":" + f("cnonce") + ":auth:" + md5("GET:" + f("uri")));
            return f("username") == "user" && f("uri") == "/digest" && f("response") == expected;
        }

        public void Dispose()
        {
            listener.Stop();
            lock (clients) foreach (var c in clients) c.Close();
        }

        /// <summary>
        /// Reads one byte at a time, so header parsing never consumes body bytes.
        /// </summary>
        sealed class BufferedReader
        {
            readonly Stream s; readonly MemoryStream buf = new MemoryStream();
            public BufferedReader(Stream s) { this.s = s; }
            int ReadByte() { var b = new byte[1]; return s.Read(b, 0, 1) == 1 ? b[0] : -1; }
            public string Line()
            {
                var sb = new StringBuilder(); int c;
                while ((c = ReadByte()) >= 0 && c != '\n') if (c != '\r') sb.Append((char)c);
                return sb.ToString();
            }
            public byte[] Bytes(int n)
            {
                var b = new byte[n]; int got = 0;
                // Stops early at end of stream; the array keeps length n, with zeros after the
                // bytes received.
                while (got < n) { int k = s.Read(b, got, n - got); if (k <= 0) break; got += k; }
                return b;
            }
            public byte[] Chunked()
            {
                var all = new MemoryStream();
                while (true)
                {
                    // The size is hex and comes before any ";" extension.
                    int size = Convert.ToInt32(Line().Split(';')[0].Trim(), 16);
                    // After the zero-size chunk, trailer lines are skipped up to the blank line.
                    if (size == 0) { while (Line().Length > 0) { } return all.ToArray(); }
                    // This Line call consumes the CR LF that ends each chunk's data.
                    byte[] b = Bytes(size); all.Write(b, 0, b.Length); Line();
                }
            }
        }
    }

    /// <summary>The HTTP client with the events it raises kept for the test.</summary>
    internal sealed class RecordingClient : Http2Connection
    {
        public readonly List<string> Events = new List<string>();
        public bool AcceptUntrusted;
        /// <summary>
        /// With TRANSPORT_LOG set, fmv is set to 3 and FireLog writes to the console.
        /// </summary>
        public RecordingClient() : base(null, null) { if (Environment.GetEnvironmentVariable("TRANSPORT_LOG") != null) fmv = 3; }
        internal override void FireHeader(string field, string value) => Events.Add("H:" + field + "=" + value);
        internal override void FireRedirect(string location, bool[] accept) => Events.Add("R:" + location);
        internal override void FireError(int code, string description) => Events.Add("E:" + code);
        internal override void FireLog(int level, string message, string logType) { if (Environment.GetEnvironmentVariable("TRANSPORT_LOG") != null) Console.WriteLine(logType + ": " + message); }
        internal override void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept)
        {
            // Records the verdict as passed in, before any override, so tests see the client's own
            // judgement.
            Events.Add("SSL:" + certSubject + ":" + accept[0]);
            if (AcceptUntrusted) accept[0] = true;
        }

        public string Get(string url) { g(url, false); SendLoopAsync(1).GetAwaiter().GetResult(); return Encoding.ASCII.GetString(xF()); }
    }

    public class TransportTests
    {
        /// <summary>A self-signed certificate for 127.0.0.1, made with openssl.</summary>
        internal static X509Certificate2 SelfSigned()
        {
            string dir = Path.Combine(Path.GetTempPath(), "transportcert" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                Run("req -x509 -newkey rsa:2048 -nodes -keyout k.pem -out c.pem -subj /CN=127.0.0.1 -days 2", dir);
                // Older PBE-SHA1-3DES encryption and a SHA-1 MAC are used for the PKCS#12 file.
                Run("pkcs12 -export -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1 -out c.pfx -inkey k.pem -in c.pem -passout pass:p", dir);
                // The PFX is read into memory here, so the finally can delete the directory.
                return new X509Certificate2(Path.Combine(dir, "c.pfx"), "p", X509KeyStorageFlags.Exportable);
            }
            finally { Directory.Delete(dir, true); }
        }

        static void Run(string args, string dir)
        {
            var p = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("openssl", args) { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardError = true });
            p.StandardError.ReadToEnd();
            p.WaitForExit();
            Assert.Equal(0, p.ExitCode);
        }

        [Fact]
        public void PlainRequestsAndResponses()
        {
            using (var server = new TestHttpServer())
            {
                var client = new RecordingClient();
                string baseUrl = "http://127.0.0.1:" + server.Port;
                Assert.Equal("hello", client.Get(baseUrl + "/plain"));
                Assert.Equal("HTTP/1.1 200 OK", client.fla);
                Assert.Contains("H:X-Test=one", client.Events);
                // The Host header must carry the port as well as the host.
                Assert.StartsWith("GET /plain HTTP/1.1\nHost: 127.0.0.1:" + server.Port, server.Requests[0]);

                // Kept alive: the next requests go over the same connection.
                Assert.Equal("ok", client.Get(baseUrl + "/interim"));
                Assert.Equal("Wiki" + new string('x', 26), client.Get(baseUrl + "/chunked"));
                Assert.Contains("H:X-Trailer=t", client.Events);
                Assert.Equal("packed text", client.Get(baseUrl + "/gzip"));
                // Four requests over one TCP connection show that keep-alive is used.
                Assert.Equal(1, server.Connections);

                // POST with a body, then chunked upload.
                client.s = Encoding.ASCII.GetBytes("a=1&b=2");
                client.fma = "application/x-www-form-urlencoded";
                client.g(baseUrl + "/echo", false);
                client.SendLoopAsync(2).GetAwaiter().GetResult();
                Assert.Equal("a=1&b=2", Encoding.ASCII.GetString(client.xF()));
                string posted = server.Requests[server.Requests.Count - 1];
                // posted is passed as the message so a failure shows the whole request.
                Assert.True(posted.StartsWith("POST /echo HTTP/1.1\n") && posted.Contains("\nContent-Length: 7\n") && posted.Contains("\nContent-Type: application/x-www-form-urlencoded\n"), posted);
                client.fkf = true;
                client.s = new byte[0];
                client.fxt = new MemoryContent(Encoding.ASCII.GetBytes("streamed body"));
                client.SendLoopAsync(5).GetAwaiter().GetResult();
                Assert.Equal("streamed body", Encoding.ASCII.GetString(client.xF()));
                // A streamed body of unknown length goes out chunked.
                Assert.Contains("Transfer-Encoding: chunked", server.Requests[server.Requests.Count - 1]);
            }
        }

        [Fact]
        public void StatusRedirectsAndCredentials()
        {
            using (var server = new TestHttpServer())
            {
                string baseUrl = "http://127.0.0.1:" + server.Port;
                var client = new RecordingClient();
                var error = Assert.Throws<ApiException>(() => client.Get(baseUrl + "/missing"));
                Assert.Equal(151, error.c());
                // Even on a 404 error the response body stays readable.
                Assert.Equal("HTTP protocol error. 404 Not Found", error.Message);
                Assert.Equal("nope", Encoding.ASCII.GetString(client.xF()));

                // Not followed by default; followed with fkr=1.
                Assert.Equal(151, Assert.Throws<ApiException>(() => client.Get(baseUrl + "/redirect")).c());
                client.fkr = 1;
                Assert.Equal("hello", client.Get(baseUrl + "/redirect"));
                Assert.Contains("R:/plain", client.Events);

                // Basic credentials go with the request.
                client.fkt = "user"; client.fku = "pass";
                Assert.Equal("in", client.Get(baseUrl + "/auth"));

                // Digest: the 401 challenge is answered by a second request.
                ((TransportBase)client).h = 1;
                Assert.Equal("digest ok", client.Get(baseUrl + "/digest"));
                // One GET without credentials draws the challenge; the second answers it.
                Assert.Equal(2, server.Requests.FindAll(r => r.StartsWith("GET /digest")).Count);
            }
        }

        [Fact]
        public void BrokenBodiesAreErrors()
        {
            using (var server = new TestHttpServer())
            {
                string baseUrl = "http://127.0.0.1:" + server.Port;
                var client = new RecordingClient();
                // A body shorter than its Content-Length is an error. A body without a length is
                // read to end of stream.
                Assert.Equal(165, Assert.Throws<ApiException>(() => client.Get(baseUrl + "/short")).c());
                Assert.Equal("read to the end", client.Get(baseUrl + "/close"));
                Assert.Equal(164, Assert.Throws<ApiException>(() => client.Get(baseUrl + "/badchunk")).c());
                Assert.Contains("E:164", client.Events);
            }
        }

        [Fact]
        public void TlsGoesThroughServerAuthentication()
        {
            using (var cert = SelfSigned())
            using (var server = new TestHttpServer(cert))
            {
                string url = "https://127.0.0.1:" + server.Port + "/plain";
                var client = new RecordingClient();
                var refused = Assert.Throws<ApiException>(() => client.Get(url));
                // The self-signed certificate is not trusted, so the handler is asked with accept
                // False.
                Assert.Contains("SSL:CN=127.0.0.1:False", client.Events);

                client.AcceptUntrusted = true;
                Assert.Equal("hello", client.Get(url));

                var pinned = new RecordingClient();
                pinned.JJ(new CertificateHandle(cert.GetRawCertData()));
                Assert.Equal("hello", pinned.Get(url));
                // With the server's exact certificate given beforehand, the call succeeds and no
                // SSL event is raised.
                Assert.Empty(pinned.Events.FindAll(e => e.StartsWith("SSL:")));
            }
        }

        [Fact]
        public async Task S3ComponentDecidesOnTheServerCertificateOfItsConnectionAndPresentsItsSSLCert()
        {
            string pfx = SocketServerTests.MakePfx();
            using (var cert = SelfSigned())
            using (var server = new TestHttpServer(cert) { ClientCertificateRequired = true })
            {
                var s3 = new nsoftware.async.CloudStorage.S3 { AccessKey = "k", SecretKey = "s", SSLCert = new nsoftware.async.CloudStorage.Certificate(new CertificateHandle(2, pfx, "secret", "*")) };
                await s3.Config("URL=https://127.0.0.1:" + server.Port);
                var seen = new List<string>();
                s3.OnSSLServerAuthentication += (sender, e) => { seen.Add(e.CertSubject + ":" + e.Accept); e.Accept = true; };
                await s3.ListBuckets();
                // The event fires once, with Accept initially false for the self-signed server
                // certificate.
                Assert.Equal(new[] { "CN=127.0.0.1:False" }, seen);
                Assert.StartsWith("GET / HTTP/1.1", server.Requests[0]);
                Assert.Equal(cert.GetRawCertData(), s3.SSLServerCert.Unwrap().GetEncoded());
                // The server requires a client certificate and receives the one set as SSLCert.
                Assert.Equal(s3.SSLCert.Unwrap().GetEncoded(), server.ClientCertificate.GetRawCertData());
            }
            Directory.Delete(Path.GetDirectoryName(pfx), true);
        }

        [Fact]
        public async Task S3InterruptEndsTheCallInProgressWithoutSendingItAgain()
        {
            // Answers each request (its header lines up to the blank one) with an empty 200 but the second, which it leaves unanswered.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int requests = 0;
            _ = Task.Run(() =>
            {
                while (true)
                {
                    TcpClient c;
                    try { c = listener.AcceptTcpClient(); } catch (Exception) { return; }
                    Task.Run(() =>
                    {
                        using (c)
                        {
                            var reader = new StreamReader(c.GetStream(), Encoding.ASCII);
                            for (string line; (line = reader.ReadLine()) != null;)
                                if (line.Length == 0 && Interlocked.Increment(ref requests) != 2) c.GetStream().Write(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 0\r\n\r\n"), 0, 38);
                        }
                    });
                }
            });
            var s3 = new nsoftware.async.CloudStorage.S3 { AccessKey = "k", SecretKey = "s" };
            await s3.Config("URL=http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
            await s3.ListBuckets();
            Task held = s3.ListBuckets();
            // Interrupting before the second request arrives would not test a call in progress.
            Assert.True(SpinWait.SpinUntil(() => requests == 2, 5000));
            await s3.Interrupt();
            // The held call must finish within 5 s instead of waiting forever.
            Assert.Same(held, await Task.WhenAny(held, Task.Delay(5000)));
            Assert.IsType<ApiException>((await Assert.ThrowsAsync<nsoftware.async.CloudStorage.CloudStorageException>(() => held)).InnerException);
            await s3.ListBuckets();
            // Three requests in total show the interrupted call was not sent again.
            Assert.Equal(3, requests);
            listener.Stop();
        }

        [Fact]
        public void FirewallTunnelFromTheLocalHost()
        {
            using (var server = new TestHttpServer())
            using (var tunnel = new DriveEngineTests.LocalProxy(new IPEndPoint(IPAddress.Loopback, server.Port)))
            {
                var client = tunnel.Route(new RecordingClient());
                client.Js(null);
                client.JK(new FirewallSettings { firewallType = 1, host = "127.0.0.1", port = tunnel.Port });
                client.hw("127.0.0.1");
                Assert.Equal("hello", client.Get("https://storage.example/plain"));
                Assert.StartsWith("GET /plain HTTP/1.1\nHost: 127.0.0.1:" + server.Port, server.Requests[0]);
                client.wy().firewallType = 2;
                Assert.Equal(118, Assert.Throws<ApiException>(() => client.Get("https://other.example/plain")).c());
            }
        }

        [Fact]
        public void AKeptConnectionTheServerClosedIsOpenedAgain()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Task.Run(() =>
            {
                // Answers one request per connection, then closes it without saying so.
                while (true)
                {
                    TcpClient c;
                    try { c = listener.AcceptTcpClient(); } catch (Exception) { return; }
                    using (c)
                    {
                        // A single read is taken as the whole request.
                        c.GetStream().Read(new byte[4096], 0, 4096);
                        byte[] reply = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 2\r\n\r\nok");
                        c.GetStream().Write(reply, 0, reply.Length);
                        // The pause lets the reply reach the client before the socket closes.
                        Thread.Sleep(100);
                    }
                }
            });
            var client = new RecordingClient();
            string url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
            Assert.Equal("ok", client.Get(url));
            // This gives the server time to close, so the second Get finds its kept connection
            // dead and must open another.
            Thread.Sleep(300);
            Assert.Equal("ok", client.Get(url));
            listener.Stop();
        }
    }
}
