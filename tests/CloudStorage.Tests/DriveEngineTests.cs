using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using CloudStorage;
using Xunit;

namespace CloudStorage.Tests
{
    /// <summary>The REST engines (DriveClientBase and its engines) against an HTTP endpoint on 127.0.0.1.</summary>
    public partial class DriveEngineTests
    {
        /// <summary>
        /// This records every request, then answers through Answer. Bytes can replace the reply
        /// body.
        /// </summary>
        internal sealed class LocalService : IDisposable
        {
            readonly HttpListener listener = new HttpListener();
            public readonly List<(string Line, NameValueCollectionCopy Headers, byte[] Body)> Requests = new List<(string, NameValueCollectionCopy, byte[])>();
            public Func<string, (int, string)> Answer;
            /// <summary>A binary reply (when it gives one).</summary>
            public Func<string, byte[]> Bytes;
            public readonly string Url;

            public LocalService()
            {
                // HttpListener needs a concrete port in its prefix, so a free one is found by
                // binding port 0 and releasing it.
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
                        // GetContext throws once the listener is closed, and that ends this loop.
                        try { context = listener.GetContext(); } catch { return; }
                        var body = new MemoryStream();
                        context.Request.InputStream.CopyTo(body);
                        string line = context.Request.HttpMethod + " " + context.Request.RawUrl;
                        // The list is read from the test thread while this one adds to it, so
                        // access is locked.
                        lock (Requests) Requests.Add((line, new NameValueCollectionCopy(context.Request.Headers), body.ToArray()));
                        (int status, string text) = Answer(line + " " + Encoding.UTF8.GetString(body.ToArray()));
                        context.Response.StatusCode = status;
                        // A null from Bytes falls back to the text from Answer.
                        byte[] data = Bytes?.Invoke(line) ?? Encoding.UTF8.GetBytes(text ?? "");
                        context.Response.ContentType = "application/json";
                        // HEAD replies carry no body.
                        if (context.Request.HttpMethod != "HEAD") context.Response.OutputStream.Write(data, 0, data.Length);
                        context.Response.Close();
                    }
                });
            }

            /// <summary>An HTTP proxy in front of this service (made on first use): engines reach the hosts the code names through it.</summary>
            public LocalProxy Proxy => proxy ?? (proxy = new LocalProxy(new IPEndPoint(IPAddress.Loopback, new Uri(Url).Port)));
            LocalProxy proxy;

            public void Dispose() { listener.Close(); proxy?.Dispose(); }
        }

        /// <summary>
        /// An HTTP proxy on 127.0.0.1 that sends every request to one local service: a CONNECT tunnel
        /// ends in TLS with a self-signed certificate (the engine pins it as SSLAcceptServerCert), and
        /// requests in absolute form are passed on in origin form.
        /// </summary>
        internal sealed class LocalProxy : IDisposable
        {
            /// <summary>
            /// One self-signed certificate is made on first use and shared by every proxy, so the
            /// certificate that Route pins is the one served.
            /// </summary>
            static readonly Lazy<System.Security.Cryptography.X509Certificates.X509Certificate2> cert = new Lazy<System.Security.Cryptography.X509Certificates.X509Certificate2>(TransportTests.SelfSigned);
            readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            readonly IPEndPoint service;

            public LocalProxy(IPEndPoint service)
            {
                this.service = service;
                listener.Start();
                Task.Run(async () =>
                {
                    while (true)
                    {
                        TcpClient c;
                        try { c = await listener.AcceptTcpClientAsync(); } catch (Exception) { return; }
                        // Each connection is served on its own task, so the accept loop keeps
                        // going.
                        _ = Task.Run(() => Serve(c));
                    }
                });
            }

            internal int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

            /// <summary>Points an engine at this proxy and makes it accept the tunnel's certificate.</summary>
            internal T Route<T>(T engine) where T : TransportBase
            {
                engine.Js(new NativeProxySettings { server = "127.0.0.1", port = Port });
                engine.JJ(new CertificateHandle(cert.Value.GetRawCertData()));
                return engine;
            }

            void Serve(TcpClient client)
            {
                using (client)
                using (var target = new TcpClient())
                {
                    try
                    {
                        Stream down = client.GetStream();
                        string first = Line(down);
                        if (first.StartsWith("CONNECT ", StringComparison.Ordinal))
                        {
                            // CONNECT headers are read up to the blank line and dropped.
                            while (Line(down).Length > 0) { }
                            byte[] ok = Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n");
                            down.Write(ok, 0, ok.Length);
                            var ssl = new System.Net.Security.SslStream(down);
                            // TLS 1.2 only, with no client certificate and no revocation check.
                            ssl.AuthenticateAsServer(cert.Value, false, System.Security.Authentication.SslProtocols.Tls12, false);
                            down = ssl;
                            // After the handshake, the first request line arrives inside the
                            // tunnel.
                            first = Line(down);
                        }
                        target.Connect(service);
                        Stream up = target.GetStream();
                        // Replies are copied back for the life of the connection. ContinueWith
                        // swallows the fault raised when either side closes.
                        Task back = up.CopyToAsync(down).ContinueWith(t => { });
                        // This loops over every request on a kept-alive connection. At end of
                        // stream Line returns "", which ends the loop.
                        for (; first.Length > 0; first = Line(down))
                        {
                            string[] parts = first.Split(' ');
                            // A request in absolute form is rewritten to path and query, which is
                            // the form HttpListener expects.
                            if (parts[1].StartsWith("http", StringComparison.Ordinal)) parts[1] = new Uri(parts[1]).PathAndQuery;
                            var head = new StringBuilder(string.Join(" ", parts) + "\r\n");
                            int length = 0;
                            for (string h = Line(down); h.Length > 0; h = Line(down))
                            {
                                // "Content-Length:" is 15 characters.
                                if (h.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase)) length = int.Parse(h.Substring(15).Trim());
                                if (h.StartsWith("Host:", StringComparison.OrdinalIgnoreCase)) h = "Host: 127.0.0.1:" + service.Port;
                                if (!h.StartsWith("Proxy-", StringComparison.OrdinalIgnoreCase)) head.Append(h).Append("\r\n");
                            }
                            byte[] bytes = Encoding.ASCII.GetBytes(head.Append("\r\n").ToString());
                            up.Write(bytes, 0, bytes.Length);
                            byte[] body = new byte[length];
                            // Only bodies with a Content-Length are forwarded; they are read in
                            // full before the next request line.
                            for (int read = 0, n; read < length && (n = down.Read(body, read, length - read)) > 0; read += n) { }
                            up.Write(body, 0, length);
                        }
                    }
                    catch (Exception) { }
                }
            }

            static string Line(Stream s)
            {
                var sb = new StringBuilder();
                var one = new byte[1];
                while (s.Read(one, 0, 1) == 1 && one[0] != '\n') if (one[0] != '\r') sb.Append((char)one[0]);
                return sb.ToString();
            }

            public void Dispose() => listener.Stop();
        }

        internal sealed class NameValueCollectionCopy
        {
            /// <summary>
            /// Names are looked up case-insensitively. Values are copied because the request's
            /// collection is not kept once the reply is sent.
            /// </summary>
            readonly Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            public NameValueCollectionCopy(System.Collections.Specialized.NameValueCollection c) { foreach (string k in c.AllKeys) values[k] = c[k]; }
            public string this[string name] => values.TryGetValue(name, out string v) ? v : null;
        }

        static object Call(object target, string name, params object[] args)
        {
            // The first method that matches name, arity and argument types is chosen. A null
            // argument matches any parameter type.
            MethodInfo m = target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
                .First(x => x.Name == name && x.GetParameters().Length == args.Length
                    && x.GetParameters().Select(p => p.ParameterType).Zip(args, (t, a) => a == null || t.IsInstanceOfType(a)).All(ok => ok));
            try
            {
                object result = m.Invoke(target, args);
                // A returned task is awaited so its exception is raised here. The task is still
                // returned so Result can read it.
                if (result is Task t) t.GetAwaiter().GetResult();
                return result;
            }
            catch (TargetInvocationException e) { throw e.InnerException; }
        }

        static T Result<T>(object task) => ((Task<T>)task).GetAwaiter().GetResult();

        // ---- B2 ----

        /// <summary>The B2 authorization host (named in the code, no setting) is reached through the Proxy setting.</summary>
        static B2Client B2(LocalService service, object owner = null)
        {
            var b2 = service.Proxy.Route(new B2Client(owner, null));
            b2.p("key-id");
            b2.A("secret");
            return b2;
        }

        static (int, string) B2Authorize(string url) =>
            (200, "{\"accountId\":\"acc1\",\"apiUrl\":\"" + url + "\",\"downloadUrl\":\"" + url + "/dl\",\"authorizationToken\":\"tok-1\","
                + "\"recommendedPartSize\":4,\"absoluteMinimumPartSize\":1,\"allowed\":{\"capabilities\":[\"listFiles\",\"writeFiles\"],\"bucketId\":null,\"namePrefix\":null}}");

        [Fact]
        public void B2AuthorizesWithKeyIdAndKeyThenListsFilesPageByPageWithTheAccountToken()
        {
            using (var service = new LocalService())
            {
                service.Answer = line =>
                {
                    if (line.StartsWith("GET /b2api/v2/b2_authorize_account")) return B2Authorize(service.Url);
                    if (line.Contains("startFileName=b.txt"))
                        return (200, "{\"files\":[{\"fileId\":\"id-c\",\"fileName\":\"c.txt\",\"contentLength\":3,\"action\":\"upload\",\"uploadTimestamp\":1700,\"fileInfo\":{}}],\"nextFileName\":null}");
                    if (line.StartsWith("GET /b2api/v2/b2_list_file_names"))
                        return (200, "{\"files\":[{\"fileId\":\"id-a\",\"fileName\":\"a.txt\",\"bucketId\":\"bk\",\"contentLength\":12,\"contentType\":\"text/plain\",\"contentSha1\":\"ab\",\"action\":\"upload\",\"uploadTimestamp\":1600,\"fileInfo\":{\"src_last_modified_millis\":\"99\"}},"
                            + "{\"fileId\":\"id-b\",\"fileName\":\"b/\",\"contentLength\":0,\"action\":\"folder\",\"contentSha1\":null,\"fileInfo\":{}}],\"nextFileName\":\"b.txt\"}");
                    return (404, "");
                };
                B2Client b2 = B2(service);
                Call(b2, "EnsureReady");
                // With b set, listing pages are appended rather than replacing the list.
                b2.b = true;
                Call(b2, "ListFiles", 0, "bk");
                Call(b2, "ListFiles", 0, "bk");
                Call(b2, "ListFiles", 0, "bk");

                var auth = service.Requests[0];
                Assert.Equal("GET /b2api/v2/b2_authorize_account", auth.Line);
                // The authorization call uses Basic auth over "keyId:key".
                Assert.Equal("Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("key-id:secret")), auth.Headers["Authorization"]);
                Assert.Equal("GET /b2api/v2/b2_list_file_names?bucketId=bk", service.Requests[1].Line);
                // Later calls send the account token bare, with no scheme.
                Assert.Equal("tok-1", service.Requests[1].Headers["Authorization"]);
                Assert.Equal("GET /b2api/v2/b2_list_file_names?bucketId=bk&startFileName=b.txt", service.Requests[2].Line);
                // The last page had no next name, so the third listing starts afresh.
                Assert.Equal("GET /b2api/v2/b2_list_file_names?bucketId=bk", service.Requests[3].Line);
                // Appending keeps page one and two; the fresh listing replaced them.
                Assert.Equal(new[] { "a.txt", "b/" }, b2.dgs.Cast<CloudStorage.FileInfo>().Select(f => f.M()));
                var a = (CloudStorage.FileInfo)b2.dgs[0];
                Assert.Equal(("id-a", "bk", 12L, "text/plain", "ab", 1600L, "upload"), (a.J(), a.y(), a.D(), a.L(), a.T(), a.p(), a.W()));
                // A null contentSha1 is read as "".
                Assert.Equal("", ((CloudStorage.FileInfo)b2.dgs[1]).T());
                // iet takes recommendedPartSize (4). dhj ends up at 8, twice that.
                Assert.Equal(4, b2.iet);
                Assert.Equal(8, b2.dhj);
            }
        }

        sealed class B2Events : IB2Account
        {
            public readonly List<string> Seen = new List<string>();
            public void FireMetadataList(string bucketId, string fileId, string name, string value) => Seen.Add("M:" + bucketId + "/" + fileId + ":" + name + "=" + value);
            public void FirePartList(int partNumber, string multipartFileId, long size, long createdTime, string SHA1Hash) => Seen.Add("P:" + partNumber + ":" + multipartFileId + ":" + size + ":" + SHA1Hash);
        }

        [Fact]
        public void B2ReadsBucketsKeysPartsAndFileInfoAndDownloadsARange()
        {
            using (var service = new LocalService())
            {
                service.Answer = line =>
                {
                    if (line.StartsWith("GET /b2api/v2/b2_authorize_account")) return B2Authorize(service.Url);
                    if (line.StartsWith("GET /b2api/v2/b2_list_buckets"))
                        return (200, "{\"buckets\":[{\"bucketId\":\"b1\",\"bucketName\":\"one\",\"bucketType\":\"allPrivate\",\"revision\":7,\"bucketInfo\":{\"team\":\"ops\"}}]}");
                    if (line.StartsWith("GET /b2api/v2/b2_list_keys"))
                        return (200, "{\"keys\":[{\"applicationKeyId\":\"k1\",\"keyName\":\"backup\",\"capabilities\":[\"listFiles\",\"readFiles\"],\"expirationTimestamp\":null,\"bucketId\":\"b1\"}]}");
                    if (line.StartsWith("GET /b2api/v2/b2_list_parts?fileId=L1&maxPartCount=2"))
                        return (200, "{\"parts\":[{\"partNumber\":1,\"fileId\":\"L1\",\"contentLength\":100,\"contentSha1\":\"aa\",\"uploadTimestamp\":5}],\"nextPartNumber\":2}");
                    if (line.StartsWith("GET /b2api/v2/b2_get_file_info?fileId=f8")) return (200, "{\"fileId\":\"f8\",\"fileNa");
                    if (line.StartsWith("GET /b2api/v2/b2_get_file_info?fileId=f9"))
                        return (200, "{\"fileId\":\"f9\",\"fileName\":\"n.txt\",\"bucketId\":\"b1\",\"contentLength\":4,\"fileInfo\":{}}");
                    if (line.StartsWith("GET /dl/file/one/n.txt")) return (206, "[a] 5678");
                    return (404, "");
                };
                var events = new B2Events();
                var b2 = B2(service, events);
                Call(b2, "EnsureReady");
                TextBuffer url = new TextBuffer();

                Call(b2, "E", "b2_list_buckets", url);
                b2.oQ("accountId", "acc1");
                b2.M(url.x(), 1, "").GetAwaiter().GetResult();
                Call(b2, "ListBucketsAsync", true, true);
                var bucket = (BucketInfo)b2.dgr[0];
                Assert.Equal(("b1", "one", "allPrivate", 7L), (bucket.I(), bucket.F(), bucket.D(), bucket.v()));
                // bucketInfo members go to dgt. The matching metadata event has an empty file ID.
                Assert.Equal("team", ((FileInfoEntry)b2.dgt[0]).B());

                Call(b2, "E", "b2_list_keys", url);
                b2.M(url.x(), 1, "").GetAwaiter().GetResult();
                Call(b2, "ListKeysAsync");
                var key = (AppKeyInfo)b2.dgq[0];
                Assert.Equal(("k1", "backup", "b1", "listFiles,readFiles", ""), (key.H(), key.v(), key.F(), key.O(), key.T()));

                var parts = new NameValueList();
                var cursor = new TextBuffer();
                b2.FindPartsAsync("L1", 2, false, parts, cursor).GetAwaiter().GetResult();
                // The cursor gets nextPartNumber as text, and each part is both listed and
                // reported.
                Assert.Equal(("2", 1), (cursor.x(), parts.Count));

                var info = new CloudStorage.FileInfo();
                Call(b2, "GetFileInfo", "f9", info);
                Assert.Equal(("n.txt", 4L), (info.M(), info.D()));
                Assert.Equal(new[] { "M:b1/:team=ops", "P:1:L1:100:aa" }, events.Seen);
                Assert.Throws<ApiException>(() => { Call(b2, "GetFileInfo", "f8", info); });   // a metadata reply cut off is no JSON

                // A download from StartByte asks for the rest of the file and puts it in the data (no JSON, though it starts with "[").
                b2.StartByte = 4;
                Call(b2, "DownloadRange", b2.G.x() + "/file/one/n.txt", "");
                var dl = service.Requests.Last();
                // The range runs open-ended from StartByte, and the download carries the account
                // token.
                Assert.Equal(("GET /dl/file/one/n.txt", "bytes=4-", "tok-1"), (dl.Line, dl.Headers["Range"], dl.Headers["Authorization"]));
                Assert.Equal("[a] 5678", Encoding.UTF8.GetString(b2.dhb.v()));
            }
        }

        [Fact]
        public void B2ErrorRepliesMapToTheirCodesAndAnExpiredTokenIsDropped()
        {
            using (var service = new LocalService())
            {
                string listAnswer = "{\"code\":\"expired_auth_token\",\"message\":\"Authorization token has expired\",\"status\":401}";
                service.Answer = line =>
                {
                    if (line.StartsWith("GET /b2api/v2/b2_authorize_account")) return B2Authorize(service.Url);
                    if (line.StartsWith("GET /b2api/v2/b2_list_buckets")) return (401, listAnswer);
                    return (404, "not json");
                };
                B2Client b2 = B2(service);
                Call(b2, "EnsureReady");
                var e = Assert.Throws<ApiException>(() => Call(b2, "GetFileInfo", "id-x", new CloudStorage.FileInfo()));
                // A 404 with a body that is not JSON maps to 600.
                Assert.Equal(600, e.c());
                TextBuffer url = new TextBuffer();
                Call(b2, "E", "b2_list_buckets", url);
                e = Assert.Throws<ApiException>(() => b2.M(url.x(), 1, "").GetAwaiter().GetResult());
                // A 401 JSON error maps to 700 with code and message, and the stored token is
                // dropped.
                Assert.Equal((700, "Server Error [expired_auth_token]: Authorization token has expired"), (e.c(), e.Message));
                Assert.Equal(0, b2.dhq.F());
                listAnswer = "{\"code\":\"service_unavailable\",\"message\":\"busy\"}";
                // service_unavailable maps to 702.
                Assert.Equal(702, Assert.Throws<ApiException>(() => b2.M(url.x(), 1, "").GetAwaiter().GetResult()).c());
                // A missing file is no error for FileExists (HEAD on the download URL).
                Assert.False(Result<bool>(Call(b2, "FileExists", "bucket", "missing.txt")));
                Assert.Equal("HEAD /dl/file/bucket/missing.txt", service.Requests.Last().Line);
            }
        }

        [Fact]
        public void B2UploadsSmallFilesWholeAndLargeOnesInPartsWithTheirSha1()
        {
            using (var service = new LocalService())
            {
                service.Answer = line =>
                {
                    if (line.StartsWith("GET /b2api/v2/b2_authorize_account")) return B2Authorize(service.Url);
                    if (line.StartsWith("GET /b2api/v2/b2_get_upload_url")) return (200, "{\"uploadUrl\":\"" + service.Url + "/up/1\",\"authorizationToken\":\"up-tok\"}");
                    if (line.StartsWith("GET /b2api/v2/b2_get_upload_part_url")) return (200, "{\"uploadUrl\":\"" + service.Url + "/part/1\",\"authorizationToken\":\"part-tok\"}");
                    if (line.StartsWith("POST /b2api/v2/b2_start_large_file")) return (200, "{\"fileId\":\"large-1\"}");
                    if (line.StartsWith("POST /up/1")) return (200, "{\"fileId\":\"small-1\"}");
                    return (200, "{}");
                };
                B2Client b2 = B2(service);
                b2.dhb.S(Encoding.UTF8.GetBytes("hello"));
                b2.dgt.Add(new FileInfoEntry("author", "ann b"));
                Assert.Equal("small-1", Result<string>(Call(b2, "UploadFile", "bk", "dir/my file.txt")));
                var up = service.Requests.Last();
                Assert.Equal("POST /up/1", up.Line);
                // The file name and info values are percent-encoded. Content type b2/x-auto is
                // sent when none is set.
                Assert.Equal(("up-tok", "dir/my%20file.txt", "b2/x-auto", "ann%20b"), (up.Headers["Authorization"], up.Headers["X-Bz-File-Name"], up.Headers["Content-Type"], up.Headers["X-Bz-Info-author"]));
                // The SHA-1 goes in as lowercase hex.
                Assert.Equal(Hex("hello"), up.Headers["X-Bz-Content-Sha1"]);

                // The authorization set parts of 4 bytes and files above 8 bytes to go in parts.
                b2.dgt.Clear();
                b2.dhb.S(Encoding.UTF8.GetBytes("0123456789"));
                int before = service.Requests.Count;
                Assert.Equal("large-1", Result<string>(Call(b2, "UploadFile", "bk", "big.bin")));
                var calls = service.Requests.Skip(before).ToList();
                // Ten bytes is more than 8, so the upload goes in parts: start, one part URL,
                // three part uploads of at most 4 bytes numbered from 1, then finish.
                Assert.Equal(new[] { "POST /b2api/v2/b2_start_large_file", "GET /b2api/v2/b2_get_upload_part_url?fileId=large-1", "POST /part/1", "POST /part/1", "POST /part/1", "POST /b2api/v2/b2_finish_large_file" }, calls.Select(c => c.Line));
                Assert.Equal(new[] { "0123", "4567", "89" }, calls.Where(c => c.Line == "POST /part/1").Select(c => Encoding.UTF8.GetString(c.Body)));
                Assert.Equal(new[] { "1", "2", "3" }, calls.Where(c => c.Line == "POST /part/1").Select(c => c.Headers["X-Bz-Part-Number"]));
                // The finish body lists each part's SHA-1 in part order.
                Assert.Equal("{\"fileId\":\"large-1\",\"partSha1Array\":[\"" + Hex("0123") + "\",\"" + Hex("4567") + "\",\"" + Hex("89") + "\"]}", Encoding.UTF8.GetString(calls.Last().Body));
            }
        }

        // ---- ShareFile ----

        /// <summary>The engine reaches https://{subdomain}.sf-api.com/ (the code names the host and has no URL setting) through the Proxy setting.</summary>
        static ContentClient ShareFile(LocalService service, string subdomain)
        {
            var client = service.Proxy.Route(new ContentClient(null, null));
            client.SetAccountSubdomain(subdomain);
            // The value given to SetCurrentPath comes back as the Authorization header.
            client.SetCurrentPath("Bearer sf-token");
            return client;
        }

        /// <summary>
        /// This runs a nested state-machine type by name. It must have Builder, Owner and State
        /// fields, and State -1 is where MoveNext starts.
        /// </summary>
        static Task RunMachine(object owner, string type, params (string Field, object Value)[] fields)
        {
            Type t = owner.GetType().GetNestedType(type, BindingFlags.NonPublic);
            object machine = Activator.CreateInstance(t);
            var builder = System.Runtime.CompilerServices.AsyncTaskMethodBuilder.Create();
            // The builder is a struct. Taking Task before it is copied into the machine makes the
            // copy share that task; taken afterwards, the local would make a separate task that
            // never completes.
            Task task = builder.Task;
            t.GetField("Builder").SetValue(machine, builder);
            t.GetField("Owner").SetValue(machine, owner);
            t.GetField("State").SetValue(machine, -1);
            foreach (var f in fields) t.GetField(f.Field).SetValue(machine, f.Value);
            ((System.Runtime.CompilerServices.IAsyncStateMachine)machine).MoveNext();
            return task;
        }

        [Fact]
        public void ShareFileUploadsThroughTheChunkUriTheServiceReturnsWholeAndInChunks()
        {
            using (var service = new LocalService())
            {
                service.Answer = line =>
                {
                    if (line.StartsWith("POST /sf/v3/Items(fo1)/Upload")) return (200, "{\"ChunkUri\":\"https://up1.sf-api.com/chunk/c1\"}");
                    if (line.StartsWith("POST /chunk/c1")) return (200, "{\"value\":[{\"id\":\"new-item\"}]}");
                    return (404, "");
                };
                ContentClient sf = ShareFile(service, "acme");
                sf.SetContent(Encoding.UTF8.GetBytes("hello"));
                Assert.Equal("new-item", sf.v("a b.txt", "fo1").GetAwaiter().GetResult());
                // A whole upload asks for method=standard with canResume=false, and sends the
                // encoded name and the 5-byte size.
                Assert.Equal("POST /sf/v3/Items(fo1)/Upload?method=standard&canResume=false&fileName=a%20b.txt&fileSize=5&raw=true&overwrite=false", service.Requests[0].Line);
                Assert.Equal("Bearer sf-token", service.Requests[0].Headers["Authorization"]);
                // The chunk URI from the reply gets fmt=json added, and the body is the raw
                // content.
                Assert.Equal(("POST /chunk/c1?fmt=json", "hello"), (service.Requests[1].Line, Encoding.UTF8.GetString(service.Requests[1].Body)));

                // Streamed: chunks of fragmentSize with their index, offset and MD5; the last one finishes with the file's MD5.
                sf.R = true;
                // Ten bytes in fragments of 4 give chunks at offsets 0, 4 and 8. Only the last one
                // sets finish=true and carries the MD5 of the whole file.
                sf.fragmentSize = 4;
                sf.SetContent(Encoding.UTF8.GetBytes("0123456789"));
                int before = service.Requests.Count;
                Assert.Equal("new-item", sf.v("b.bin", "fo1").GetAwaiter().GetResult());
                var calls = service.Requests.Skip(before).Select(r => r.Line).ToList();
                Assert.Equal("POST /sf/v3/Items(fo1)/Upload?method=streamed&canResume=true&fileName=b.bin&fileSize=10&raw=true&overwrite=false", calls[0]);
                Assert.Equal(new[]
                {
                    "POST /chunk/c1?fmt=json&index=0&byteOffset=0&hash=" + Md5("0123") + "&finish=false",
                    "POST /chunk/c1?fmt=json&index=1&byteOffset=4&hash=" + Md5("4567") + "&finish=false",
                    "POST /chunk/c1?fmt=json&index=2&byteOffset=8&hash=" + Md5("89") + "&finish=true&filehash=" + Md5("0123456789"),
                }, calls.Skip(1));
                // StartByte ends at the total length, 10.
                Assert.Equal(10L, sf.StartByte);
            }
        }

        [Fact]
        public void ShareFileEncryptsUploadsWithThePasswordAndTheDownloadStepsDecryptThem()
        {
            using (var service = new LocalService())
            {
                byte[] stored = null;
                service.Answer = line =>
                {
                    if (line.StartsWith("POST /sf/v3/Items(fo1)/Upload")) return (200, "{\"ChunkUri\":\"https://enc.sf-api.com/chunk/e1\"}");
                    if (line.StartsWith("POST /chunk/e1")) { stored = service.Requests.Last().Body; return (200, "{\"value\":[{\"id\":\"it1\"}]}"); }
                    if (line.StartsWith("GET /sf/v3/Items(it1)")) return (200, "{\"FileSizeBytes\":" + stored.Length + "}");
                    return (404, "");
                };
                service.Bytes = line => line.StartsWith("GET /sf/v3/Items(it1)/Download") ? stored : null;
                ContentClient sf = ShareFile(service, "enc");
                ((ComponentSettings)sf).I("secret");
                sf.SetContent(Encoding.UTF8.GetBytes("hello"));
                Assert.Equal("it1", sf.v("s.txt", "fo1").GetAwaiter().GetResult());
                Assert.Contains("fileSize=32&", service.Requests[0].Line);
                Assert.Equal(32, stored.Length);
                Assert.DoesNotContain("hello", Encoding.UTF8.GetString(stored));

                // Download: the size (call 28), then the content (call 9), decrypted into the data.
                sf.SetContent(new byte[0]);
                RunMachine(sf, "PublishItemAsync", ("ItemId", "it1")).GetAwaiter().GetResult();
                Assert.Equal(new[] { "GET /sf/v3/Items(it1)", "GET /sf/v3/Items(it1)/Download" }, service.Requests.Skip(2).Select(r => r.Line));
                Assert.Equal("hello", Encoding.UTF8.GetString(sf.GetContent()));
            }
        }

        [Fact]
        public void ShareFileListsAccessControlsPageAndUpdatesOneRecursively()
        {
            using (var service = new LocalService())
            {
                service.Answer = line =>
                {
                    if (line.StartsWith("GET /sf/v3/Items(fo1)/AccessControls"))
                        return (200, "{\"odata.count\":2,\"value\":[{\"CanUpload\":true,\"CanDownload\":true,\"CanView\":true,\"Id\":\"principalid=u1,itemid=fo1\"},"
                            + "{\"CanView\":true,\"CanDelete\":false,\"NotifyOnUpload\":true,\"Id\":\"principalid=u2,itemid=fo1\"}]}");
                    if (line.StartsWith("PATCH /sf/v3/Items(fo1)/AccessControls")) return (200, "{}");
                    return (404, "{\"code\":\"NotFound\",\"message\":{\"lang\":\"en-US\",\"value\":\"Item not found\"}}");
                };
                ContentClient sf = ShareFile(service, "perm");
                RunMachine(sf, "FolderOpStateMachine", ("FolderId", "fo1")).GetAwaiter().GetResult();
                var list = sf.GetFormFields().Cast<PermissionOptionsEngine>().ToList();
                // Id is split into principal and item IDs. A flag missing from an entry reads as
                // false.
                Assert.Equal(new[] { ("u1", "fo1", true), ("u2", "fo1", false) }, list.Select(p => (p.principalId, p.itemId, p.canUpload)));
                Assert.True(list[1].notifyOnUpload);

                // H takes the entry at that index. The PATCH sends every flag as a "true"/"false"
                // string, and the second argument sets recursive.
                sf.H(1, true).GetAwaiter().GetResult();
                var patch = service.Requests.Last();
                Assert.Equal("PATCH /sf/v3/Items(fo1)/AccessControls?recursive=true", patch.Line);
                Assert.Equal("{\"Principal\":{\"Id\":\"u2\"},\"Id\":\"principalid=u2,itemid=fo1\",\"CanUpload\":\"false\",\"CanDownload\":\"false\",\"CanView\":\"true\",\"CanDelete\":\"false\","
                    + "\"CanManagePermissions\":\"false\",\"NotifyOnUpload\":\"true\",\"NotifyOnDownload\":\"false\"}", Encoding.UTF8.GetString(patch.Body));
                // An index with no entry gives 202 without a request.
                Assert.Equal(202, Assert.Throws<ApiException>(() => sf.H(2, false).GetAwaiter().GetResult()).c());

                // A JSON error reply becomes code:message (600).
                var e = Assert.Throws<ApiException>(() => RunMachine(sf, "DeleteItemAsync", ("ItemId", "gone")).GetAwaiter().GetResult());
                // The error text is code:message.value.
                Assert.Equal((600, "NotFound:Item not found"), (e.c(), e.Message));
                // Deletes add forceSync=true.
                Assert.Equal("DELETE /sf/v3/Items(gone)?forceSync=true", service.Requests.Last().Line);
            }
        }

        // ---- WebHDFS ----

        sealed class Listing : IResourceListener
        {
            public readonly List<string> Seen = new List<string>();
            public void FireResourceList(string name, string path, int type, long modified, long accessed, long length, string permission, string owner, string group, int replication)
                => Seen.Add(name + "|" + path + "|" + type + "|" + length + "|" + owner + "|" + replication);
        }

        [Fact]
        public void HdfsListsStatusesCreatesThroughTheDataNodeAndReadsRemoteExceptions()
        {
            using (var service = new LocalService())
            {
                service.Answer = line =>
                {
                    if (line.StartsWith("GET /webhdfs/v1/dir?op=LISTSTATUS"))
                        return (200, "{\"FileStatuses\":{\"FileStatus\":[{\"pathSuffix\":\"a.txt\",\"type\":\"FILE\",\"length\":24930,\"owner\":\"ann\",\"replication\":3,\"modificationTime\":1320171722771},"
                            + "{\"pathSuffix\":\"sub\",\"type\":\"DIRECTORY\",\"length\":0,\"owner\":\"bob\",\"replication\":0}]}}");
                    if (line.StartsWith("PUT /webhdfs/v1/up.txt?op=CREATE")) return (200, "{\"Location\":\"" + service.Url + "/dn/up.txt?op=CREATE&namenoderpcaddress=nn\"}");
                    if (line.StartsWith("PUT /dn/up.txt")) return (201, "");
                    if (line.StartsWith("DELETE /webhdfs/v1/locked?op=DELETE&recursive=true")) return (403, "{\"RemoteException\":{\"exception\":\"AccessControlException\",\"message\":\"Permission denied\"}}");
                    return (404, "{\"RemoteException\":{\"exception\":\"FileNotFoundException\",\"message\":\"File does not exist: /x\"}}");
                };
                var owner = new Listing();
                var hdfs = new HdfsClient(owner, null);
                hdfs.SetWorkingDirectory(service.Url + "/webhdfs/v1/");
                // With mechanism 1, every call carries user.name from SetUserName.
                hdfs.SetAuthMechanism(1);
                hdfs.SetUserName("hdfs");

                hdfs.ListStatusAsync("dir").GetAwaiter().GetResult();
                Assert.Equal("GET /webhdfs/v1/dir?op=LISTSTATUS&user.name=hdfs", service.Requests[0].Line);
                // FILE maps to type 0 and DIRECTORY to 1. Paths join the listed directory and the
                // suffix.
                Assert.Equal(new[] { "a.txt|/dir/a.txt|0|24930|ann|3", "sub|/dir/sub|1|0|bob|0" }, owner.Seen);
                Assert.Equal(2, hdfs.GetFileStatuses().Count);

                hdfs.SetBuffer(Encoding.UTF8.GetBytes("data"));
                // The create runs in two steps: the name node, asked with noredirect=true, returns
                // a Location in JSON, and the data then goes by PUT to that URL.
                hdfs.NormalizePathAsync("up.txt").GetAwaiter().GetResult();
                Assert.Equal("PUT /webhdfs/v1/up.txt?op=CREATE&overwrite=false&noredirect=true&user.name=hdfs", service.Requests[1].Line);
                Assert.Equal(("PUT /dn/up.txt?op=CREATE&namenoderpcaddress=nn", "data"), (service.Requests[2].Line, Encoding.UTF8.GetString(service.Requests[2].Body)));

                var e = Assert.Throws<ApiException>(() => hdfs.GetContentSummaryAsync("/x").GetAwaiter().GetResult());
                // A RemoteException maps to 600 for 404 and 603 for 403, with its exception name
                // and message.
                Assert.Equal((600, "Server Error [FileNotFoundException]: File does not exist: /x"), (e.c(), e.Message));
                Assert.Equal(603, Assert.Throws<ApiException>(() => hdfs.DeleteAsync("locked").GetAwaiter().GetResult()).c());
            }
        }

        static string Md5(string text)
        {
            // Lowercase hex, the form the engines send and the asserts compare against.
            using (MD5 md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
        }

        static string Hex(string text)
        {
            using (SHA1 sha = SHA1.Create())
                return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
        }
    }
}
