using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using CloudStorage;
using Xunit;

namespace CloudStorage.Tests
{
    /// <summary>CloudGlacierCore against a Glacier-like HTTP endpoint on 127.0.0.1, reached through the engine's Proxy setting.</summary>
    public class GlacierEngineTests
    {
        /// <summary>
        /// Loopback HTTP service that records every request as line, headers and body, and replies
        /// from Answer. The engine reaches it only through Proxy, so the URLs it builds keep their
        /// own host.
        /// </summary>
        sealed class Service : IDisposable
        {
            readonly HttpListener listener = new HttpListener();
            public readonly List<(string Line, Dictionary<string, string> Headers, byte[] Body)> Requests = new List<(string, Dictionary<string, string>, byte[])>();
            /// <summary>Status, JSON reply (null: none) and reply headers for "METHOD rawUrl".</summary>
            public Func<string, (int, string, string[])> Answer = line => (204, null, new string[0]);
            public readonly DriveEngineTests.LocalProxy Proxy;

            public Service()
            {
                // HttpListener prefixes need a concrete port, so a free one is taken from a
                // TcpListener bound to port 0 and released again.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                listener.Start();
                Proxy = new DriveEngineTests.LocalProxy(new IPEndPoint(IPAddress.Loopback, port));
                // Requests are served one at a time on a pool thread. The loop ends when Dispose
                // closes the listener and GetContext throws.
                Task.Run(() =>
                {
                    while (true)
                    {
                        HttpListenerContext c;
                        try { c = listener.GetContext(); } catch { return; }
                        var body = new MemoryStream();
                        // The whole body is read before replying, so the recorded bytes are
                        // exactly what the client sent.
                        c.Request.InputStream.CopyTo(body);
                        string line = c.Request.HttpMethod + " " + c.Request.RawUrl;
                        var headers = c.Request.Headers.AllKeys.ToDictionary(k => k, k => c.Request.Headers[k], StringComparer.OrdinalIgnoreCase);
                        // The list is filled on the listener thread while the test thread reads
                        // it.
                        lock (Requests) Requests.Add((line, headers, body.ToArray()));
                        (int status, string json, string[] replyHeaders) = Answer(line);
                        c.Response.StatusCode = status;
                        if (json != null) c.Response.ContentType = "application/json";
                        // replyHeaders holds flat name/value pairs, and a trailing name without a
                        // value is ignored. Content-Type goes through ContentType so it replaces
                        // the JSON default set just above.
                        for (int i = 0; i + 1 < replyHeaders.Length; i += 2)
                            if (replyHeaders[i] == "Content-Type") c.Response.ContentType = replyHeaders[i + 1]; else c.Response.Headers[replyHeaders[i]] = replyHeaders[i + 1];
                        if (json != null)
                        {
                            byte[] data = Encoding.UTF8.GetBytes(json);
                            c.Response.OutputStream.Write(data, 0, data.Length);
                        }
                        c.Response.Close();
                    }
                });
            }

            /// <summary>
            /// Closing the listener makes the pending GetContext throw, which stops the serving
            /// loop.
            /// </summary>
            public void Dispose() { listener.Close(); Proxy.Dispose(); }
        }

        /// <summary>
        /// Each callback becomes one short string, so a test can compare both the order and the
        /// values passed.
        /// </summary>
        sealed class Events : CloudGlacier
        {
            public readonly List<string> Fired = new List<string>();
            public void FireJobList(int action, string jobId, long archiveSize, string archiveId, bool completed, string completionDate, string creationDate, string description, string archiveTreeHash, string vaultArn, string range, int statusCode, string topic, string statusMessage, long inventorySize) => Fired.Add("job " + jobId);
            public void FireMultipartUploadList(string creationDate, string uploadId, string vaultArn, string description, int partSizeInMegabytes) => Fired.Add("upload " + uploadId);
            public void FirePartList(string uploadId, string description, string creationDate, long partStart, long partLength, string partTreeHash, string vaultArn) => Fired.Add("part " + partStart);
            public void FireVaultList(string vaultName, string creationDate, string lastInventoryDate, string vaultArn, int archiveCount, long sizeInBytes) => Fired.Add("vault " + vaultName + " " + archiveCount + " " + sizeInBytes);
        }

        static CloudGlacierCore Engine(Service service, Events events)
        {
            var engine = service.Proxy.Route(new CloudGlacierCore(events, null));
            engine.SetAccessKey("AKIDEXAMPLE");
            engine.SetSecretKey("secret");
            // Tests below expect "eu" to sign and address as eu-west-1 (scope and host
            // glacier.eu-west-1.amazonaws.com).
            engine.SetRegion("eu");
            return engine;
        }

        static string Hex(byte[] b) => BitConverter.ToString(b).Replace("-", "").ToLowerInvariant();
        static byte[] Sha(byte[] b) { using (var s = SHA256.Create()) return s.ComputeHash(b); }
        /// <summary>
        /// The key comes first and the data second, matching Aggregate's (accumulator, element)
        /// order for the signing-key chain.
        /// </summary>
        static byte[] Hmac(byte[] key, string data) { using (var h = new HMACSHA256(key)) return h.ComputeHash(Encoding.UTF8.GetBytes(data)); }

        /// <summary>The tree hash as the Glacier documentation gives it: SHA-256 of 1 MiB chunks, hashed pairwise up to one root.</summary>
        static string TreeHash(byte[] data)
        {
            // The data must not be empty: with no bytes there is no leaf hash and level[0] throws.
            var level = new List<byte[]>();
            for (int i = 0; i < data.Length; i += 1048576) level.Add(Sha(data.Skip(i).Take(1048576).ToArray()));
            // An odd hash at the end of a level moves up unpaired. For 3 MiB + 1 byte: 4 leaves,
            // then 2, then the root.
            while (level.Count > 1)
                level = Enumerable.Range(0, (level.Count + 1) / 2).Select(i => 2 * i + 1 < level.Count ? Sha(level[2 * i].Concat(level[2 * i + 1]).ToArray()) : level[2 * i]).ToList();
            return Hex(level[0]);
        }

        /// <summary>
        /// With i * 7 alone the pattern repeats every 256 bytes, and 1048576 is a multiple of 256,
        /// so every 1 MiB chunk would be identical. The i / 1000 term makes the chunks differ.
        /// </summary>
        static byte[] Data(int length) => Enumerable.Range(0, length).Select(i => (byte)(i * 7 + i / 1000)).ToArray();

        [Fact]
        public async Task An_archive_upload_carries_its_tree_hash_and_the_request_on_the_wire_is_the_one_signed()
        {
            using (var service = new Service())
            {
                service.Answer = line => (201, null, new[] { "x-amz-archive-id", "ARCHIVE-1", "Location", "/1/vaults/my.vault/archives/ARCHIVE-1" });
                var engine = Engine(service, new Events());
                // This gives four tree-hash chunks, the last only one byte long.
                byte[] data = Data(3 * 1048576 + 1);
                engine.SetTransferredData(data);
                Assert.Equal("ARCHIVE-1", await engine.UploadArchiveAsync("my.vault", "backup one"));
                Assert.Equal("/1/vaults/my.vault/archives/ARCHIVE-1", await engine.P(new CommandRequest("LocationURI")));

                var (line, h, body) = service.Requests.Single();
                Assert.Equal("POST /-/vaults/my.vault/archives", line);
                Assert.Equal(data, body);
                Assert.Equal("2012-06-01", h["x-amz-glacier-version"]);
                Assert.Equal("backup one", h["x-amz-archive-description"]);
                Assert.Equal(TreeHash(data), h["x-amz-sha256-tree-hash"]);
                // This is a flat SHA-256 of the whole body, distinct from the tree hash sent
                // alongside it.
                Assert.Equal(Hex(Sha(data)), h["x-amz-content-sha256"]);

                // The signature, computed again from what arrived (the host is the one the URL names).
                string auth = h["Authorization"], day = h["X-Amz-Date"].Substring(0, 8);
                string scope = day + "/eu-west-1/glacier/aws4_request";
                Assert.StartsWith("AWS4-HMAC-SHA256 Credential=AKIDEXAMPLE/" + scope + ", SignedHeaders=", auth);
                // The signed names are the text between "SignedHeaders=" and the next comma,
                // separated by ";".
                string[] signed = auth.Split(new[] { "SignedHeaders=" }, StringSplitOptions.None)[1].Split(',')[0].Split(';');
                Assert.Contains("x-amz-sha256-tree-hash", signed);
                // Canonical request: method, path, an empty query line, each signed header as
                // name:value in the order listed, a blank line, the signed list, then the payload
                // hash.
                string canonical = "POST\n/-/vaults/my.vault/archives\n\n"
                    + string.Concat(signed.Select(n => n + ":" + (n == "host" ? "glacier.eu-west-1.amazonaws.com" : h[n]) + "\n"))
                    + "\n" + string.Join(";", signed) + "\n" + Hex(Sha(data));
                string toSign = "AWS4-HMAC-SHA256\n" + h["X-Amz-Date"] + "\n" + scope + "\n" + Hex(Sha(Encoding.UTF8.GetBytes(canonical)));
                // The signing key is an HMAC chain seeded with "AWS4" + secret, over day, region,
                // service and "aws4_request".
                byte[] key = new[] { day, "eu-west-1", "glacier", "aws4_request" }.Aggregate(Encoding.UTF8.GetBytes("AWS4secret"), Hmac);
                // This matches only if every signed header arrived with the value it had when
                // signed.
                Assert.EndsWith("Signature=" + Hex(Hmac(key, toSign)), auth);
            }
        }

        [Fact]
        public async Task Multipart_parts_carry_their_ranges_and_completing_sends_the_whole_archive_tree_hash_and_size()
        {
            using (var service = new Service())
            {
                // Requests are routed by line. Creation ends in /multipart-uploads, the only other
                // POST is completion, and part PUTs get 204.
                service.Answer = line => line.EndsWith("/multipart-uploads") ? (201, null, new[] { "x-amz-multipart-upload-id", "UP-1" })
                    : line.StartsWith("POST") ? (201, null, new[] { "x-amz-archive-id", "ARCHIVE-2" }) : (204, null, new string[0]);
                var engine = Engine(service, new Events());
                // 1.5 MiB makes one full 1 MiB part and a last part of 524288 bytes.
                byte[] data = Data(1048576 + 524288);
                Assert.Equal("UP-1", await engine.CreateMultipartUploadAsync("v", "parts"));
                engine.SetTransferredData(data.Take(1048576).ToArray());
                await engine.AppendPartAsync("v", "UP-1", 0);
                engine.SetTransferredData(data.Skip(1048576).ToArray());
                await engine.AppendPartAsync("v", "UP-1", 1);
                Assert.Equal("ARCHIVE-2", await engine.CompleteMultipartUploadAsync("v", "UP-1"));

                var r = service.Requests;
                Assert.Equal(new[] { "POST /-/vaults/v/multipart-uploads", "PUT /-/vaults/v/multipart-uploads/UP-1", "PUT /-/vaults/v/multipart-uploads/UP-1", "POST /-/vaults/v/multipart-uploads/UP-1" }, r.Select(x => x.Line));
                // The part size is announced before any data is set, so it does not come from the
                // transferred data.
                Assert.Equal("1048576", r[0].Headers["x-amz-part-size"]);
                Assert.Equal("bytes 0-1048575/*", r[1].Headers["Content-Range"]);
                // The range is inclusive: 1 × 1048576 up to 1048576 + 524288 − 1 = 1572863. The
                // total is left as "*".
                Assert.Equal("bytes 1048576-1572863/*", r[2].Headers["Content-Range"]);
                Assert.Equal(TreeHash(data.Skip(1048576).ToArray()), r[2].Headers["x-amz-sha256-tree-hash"]);
                Assert.Equal(TreeHash(data), r[3].Headers["x-amz-sha256-tree-hash"]);
                // The completion covers the whole archive: 1048576 + 524288 = 1572864 bytes, with
                // the tree hash over all of it rather than over the last part.
                Assert.Equal("1572864", r[3].Headers["x-amz-archive-size"]);
            }
        }

        [Fact]
        public async Task Vault_and_job_listings_are_read_into_records_and_pages_add_up_when_asked()
        {
            using (var service = new Service())
            {
                // Page one carries Marker m2, and page two is asked for with marker=m2 and ends
                // with a null Marker. Any other request gets one job.
                service.Answer = line =>
                    line == "GET /-/vaults" ? (200, "{\"Marker\":\"m2\",\"VaultList\":[{\"VaultName\":\"a\",\"NumberOfArchives\":3,\"SizeInBytes\":1024,\"VaultARN\":\"arn:a\",\"CreationDate\":\"2024-01-01T00:00:00Z\",\"LastInventoryDate\":null},{\"VaultName\":\"b\",\"NumberOfArchives\":0,\"SizeInBytes\":0}]}", new string[0])
                    : line == "GET /-/vaults?marker=m2" ? (200, "{\"Marker\":null,\"VaultList\":[{\"VaultName\":\"c\",\"NumberOfArchives\":1,\"SizeInBytes\":5}]}", new string[0])
                    : (200, "{\"Marker\":null,\"JobList\":[{\"Action\":\"InventoryRetrieval\",\"JobId\":\"J1\",\"Completed\":true,\"StatusCode\":\"Succeeded\",\"InventorySizeInBytes\":77,\"VaultARN\":\"arn:v\"}]}", new string[0]);
                var events = new Events();
                var engine = Engine(service, events);
                await engine.ListVaultsAsync();
                Assert.True(engine.IsVaultPaged());
                // Only the second call follows the marker, and it appends c to a and b rather than
                // replacing them.
                engine.b = true;
                await engine.ListVaultsAsync();
                Assert.False(engine.IsVaultPaged());
                var vaults = engine.GetVaults().Cast<GlacierVault>().ToList();
                Assert.Equal(new[] { "a", "b", "c" }, vaults.Select(v => v.D()));
                Assert.Equal(3, vaults[0].I());
                Assert.Equal(1024L, vaults[0].p());
                Assert.Equal("arn:a", vaults[0].F());
                // A null LastInventoryDate reads as an empty string.
                Assert.Equal("", vaults[0].J());
                Assert.Equal(new[] { "vault a 3 1024", "vault b 0 0", "vault c 1 5" }, events.Fired);

                // Filters set as config strings go out as query parameters: 1 as completed=true, 2
                // as statuscode=Succeeded.
                await engine.P(new CommandRequest("JobCompletionFilter=1"));
                await engine.P(new CommandRequest("JobStatusFilter=2"));
                await engine.P(new CommandRequest("MaxListJobResults=50"));
                await engine.ListJobsAsync("v");
                Assert.Equal("GET /-/vaults/v/jobs?completed=true&statuscode=Succeeded&limit=50", service.Requests.Last().Line);
                GlacierJob job = engine.GetJobs().Cast<GlacierJob>().Single();
                // Action "InventoryRetrieval" reads back as 1 and status "Succeeded" as 2.
                Assert.Equal(1, job.cc());
                Assert.Equal("J1", job.J());
                Assert.True(job.cJ());
                Assert.Equal(2, job.cs());
                Assert.Equal(77L, job.cF());
            }
        }

        [Fact]
        public async Task Job_output_is_kept_as_data_or_as_text_by_its_type_and_goes_to_the_local_file_when_one_is_set()
        {
            using (var service = new Service())
            {
                // Only job BIN answers as octet-stream; every other job answers JSON.
                service.Answer = line => line.EndsWith("/jobs/BIN/output") ? (200, "raw archive bytes", new[] { "Content-Type", "application/octet-stream" })
                    : (200, "{\"ArchiveList\":[]}", new string[0]);
                var engine = Engine(service, new Events());
                await engine.P(new CommandRequest("JobOutputByteRange=0-16"));
                await engine.GetJobOutputAsync("v", "BIN");
                Assert.Equal("bytes=0-16", service.Requests.Last().Headers["Range"]);
                // Binary output lands in the transferred data and JSON output in the output data,
                // each leaving the other empty.
                Assert.Equal("raw archive bytes", Encoding.ASCII.GetString(engine.GetTransferredData()));
                Assert.Empty(engine.GetOutputData());

                await engine.GetJobOutputAsync("v", "INVENTORY");
                Assert.Equal("{\"ArchiveList\":[]}", Encoding.UTF8.GetString(engine.GetOutputData()));
                Assert.Empty(engine.GetTransferredData());

                string file = Path.GetTempFileName();
                try
                {
                    // With a local file set, the bytes go to the file and the transferred data
                    // stays empty.
                    engine.r(file);
                    await engine.GetJobOutputAsync("v", "BIN");
                    Assert.Equal("raw archive bytes", File.ReadAllText(file));
                    Assert.Empty(engine.GetTransferredData());
                }
                finally { File.Delete(file); }
            }
        }

        [Fact]
        public async Task A_service_error_is_its_code_and_message_and_a_bad_vault_name_sends_nothing()
        {
            using (var service = new Service())
            {
                // Every request gets a 404 with a JSON error body.
                service.Answer = line => (404, "{\"code\":\"ResourceNotFoundException\",\"message\":\"Vault not found\",\"type\":\"Client\"}", new string[0]);
                var engine = Engine(service, new Events());
                var e = await Assert.ThrowsAsync<ApiException>(() => engine.DeleteVaultAsync("gone"));
                Assert.Equal(600, e.c());
                Assert.Equal("ResourceNotFoundException:Vault not found", e.J());
                Assert.Equal("DELETE /-/vaults/gone", service.Requests.Single().Line);

                // The '/' in the name is refused before sending, so only the earlier DELETE was
                // recorded.
                e = await Assert.ThrowsAsync<ApiException>(() => engine.CreateVaultAsync("bad/name"));
                Assert.Equal(202, e.c());
                Assert.Contains("'/'", e.J());
                Assert.Single(service.Requests);
            }
        }
    }
}
