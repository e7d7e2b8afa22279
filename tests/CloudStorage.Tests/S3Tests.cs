using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CloudStorage;
using Xunit;

namespace CloudStorage.Tests
{
    /// <summary>The S3 stand-in (stubs/s3/start.js: s3rver 3.7.1 plus its extension) on 127.0.0.1, for the whole test class.</summary>
    public sealed class S3Server : IDisposable
    {
        readonly Process process;
        readonly string directory = Path.Combine(Path.GetTempPath(), "s3rver-" + Guid.NewGuid().ToString("N"));
        public readonly string Url;

        public S3Server()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (root != null && !File.Exists(Path.Combine(root, "stubs", "s3", "start.js"))) root = Path.GetDirectoryName(root);
            if (root == null) throw new InvalidOperationException("stubs/s3/start.js not found");
            string stub = Path.Combine(root, "stubs", "s3");
            if (!Directory.Exists(Path.Combine(stub, "node_modules", "s3rver")))
                throw new InvalidOperationException("s3rver is not installed: run npm install in " + stub);
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port;
            process = Process.Start(new ProcessStartInfo("node", "start.js " + port + " \"" + directory + "\"")
            {
                WorkingDirectory = stub, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
            });
            string line = process.StandardOutput.ReadLine();
            if (line == null || !line.StartsWith("listening")) throw new InvalidOperationException("s3rver did not start: " + process.StandardError.ReadToEnd());
        }

        public void Dispose()
        {
            try { process.Kill(); process.WaitForExit(5000); } catch (InvalidOperationException) { }
            try { Directory.Delete(directory, true); } catch (IOException) { }
        }
    }

    public class S3EngineTests : IClassFixture<S3Server>
    {
        readonly S3Server server;
        public S3EngineTests(S3Server server) { this.server = server; }

        S3Client Engine(string bucket)
        {
            var engine = new S3Client(null, S3Client.ProviderGeneric);
            engine.F("S3RVER");
            engine.FO("S3RVER");
            engine.FG(false);
            engine.FU(false);
            engine.Y("URL=" + server.Url, CancellationToken.None).Wait();
            engine.D(bucket);
            return engine;
        }

        static ApiException Fails(Func<Task> work) => Assert.Throws<ApiException>(() => { try { work().Wait(); } catch (AggregateException e) { throw e.InnerException; } });

        static readonly CancellationToken None = CancellationToken.None;

        async Task<S3Client> NewBucket(string bucket)
        {
            S3Client s3 = Engine(bucket);
            await s3.QV(None);
            return s3;
        }

        [Fact]
        public async Task Listing_pages_through_prefixes_and_objects()
        {
            S3Client s3 = await NewBucket("bkt-list");
            s3.H(new byte[] { 1, 2, 3 });
            foreach (string name in new[] { "d/", "d/x", "d/y", "d/z/1", "top" }) await s3.QZ(name, None);
            s3.L("d/");
            s3.W("/");
            s3.FD(true);
            await s3.yL(None);
            Assert.Equal(new[] { "d/x", "d/y" }, s3.k().Cast<S3ObjectEntry>().Select(o => o.name));
            Assert.Equal(3, ((S3ObjectEntry)s3.k()[0]).size);
            Assert.Equal("", s3.QQ());
            await s3.u("max-keys", "2", None);
            s3.L("");
            s3.W("");
            s3.FD(false);
            int pages = 0;
            do { await s3.yL(None); pages++; } while (s3.QQ().Length > 0 && pages < 10);
            Assert.Equal(3, pages);
            Assert.Equal(new[] { "d/", "d/x", "d/y", "d/z/1", "top" }, s3.k().Cast<S3ObjectEntry>().Select(o => o.name));
        }

        [Fact]
        public async Task The_request_on_the_wire_is_the_one_signed()
        {
            var listener = new HttpListener();
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            listener.Prefixes.Add(url + "/");
            listener.Start();
            HttpListenerRequest seen = null;
            Task serve = listener.GetContextAsync().ContinueWith(t => { seen = t.Result.Request; new StreamReader(seen.InputStream).ReadToEnd(); t.Result.Response.Close(); });
            var s3 = new S3Client(null, S3Client.ProviderGeneric);
            s3.F("AKID");
            s3.FO("secret");
            s3.FY("eu-west-2");
            s3.FU(false);
            await s3.Y("URL=" + url, None);
            s3.D("bkt");
            s3.c("x-amz-date: 20240102T030405Z");
            s3.H(Encoding.UTF8.GetBytes("abc"));
            await s3.t("Note", "a  b", None);
            await s3.u("x y", "1/2", None);
            await s3.QZ("dir/a b+c.txt", None);
            await serve;
            listener.Close();

            string[] signedNames = { "host", "x-amz-content-sha256", "x-amz-date", "x-amz-meta-note" };
            string[] raw = seen.RawUrl.Split('?');
            string canonical = "PUT\n" + raw[0] + "\n" + raw[1] + "\n" +
                string.Concat(signedNames.Select(n => n + ":" + (n == "x-amz-meta-note" ? "a b" : seen.Headers[n]) + "\n")) + "\n" + string.Join(";", signedNames) + "\n" + seen.Headers["x-amz-content-sha256"];
            Assert.Equal(new[] { "/bkt/dir/a%20b%2Bc.txt", "x%20y=1%2F2" }, raw);
            Func<byte[], string, byte[]> hmac = (key, text) => new System.Security.Cryptography.HMACSHA256(key).ComputeHash(Encoding.UTF8.GetBytes(text));
            Func<byte[], string> hex = bytes => BitConverter.ToString(bytes).Replace("-", "").ToLowerInvariant();
            string scope = "20240102/eu-west-2/s3/aws4_request";
            string toSign = "AWS4-HMAC-SHA256\n20240102T030405Z\n" + scope + "\n" + hex(System.Security.Cryptography.SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(canonical)));
            byte[] signingKey = hmac(hmac(hmac(hmac(Encoding.UTF8.GetBytes("AWS4secret"), "20240102"), "eu-west-2"), "s3"), "aws4_request");
            Assert.Equal(hex(System.Security.Cryptography.SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes("abc"))), seen.Headers["x-amz-content-sha256"]);
            Assert.Equal("AWS4-HMAC-SHA256 Credential=AKID/" + scope + ", SignedHeaders=" + string.Join(";", signedNames) + ", Signature=" + hex(hmac(signingKey, toSign)), seen.Headers["Authorization"]);
        }

        [Fact]
        public void Presigned_urls_follow_the_signature_v4_query_rules()
        {
            var signer = new HeaderUtil(null);
            signer.S("AKIAIOSFODNN7EXAMPLE", "wJalrXUtnFEMI/K7MDENG/bPxRfiCYEXAMPLEKEY", "s3");
            string url = signer.Presign("GET", "us-east-1", "https://examplebucket.s3.amazonaws.com/test.txt", 86400, new DateTime(2013, 5, 24, 0, 0, 0, DateTimeKind.Utc));
            Assert.Equal("https://examplebucket.s3.amazonaws.com/test.txt?X-Amz-Algorithm=AWS4-HMAC-SHA256&X-Amz-Credential=AKIAIOSFODNN7EXAMPLE%2F20130524%2Fus-east-1%2Fs3%2Faws4_request&X-Amz-Date=20130524T000000Z&X-Amz-Expires=86400&X-Amz-SignedHeaders=host&X-Amz-Signature=aeeed9bbccd4d02ee5c0109b86d86835f995330da4c265957d157751f604d404", url);
        }
    }

    public class AmazonS3Tests : IClassFixture<S3Server>
    {
        readonly S3Server server;
        public AmazonS3Tests(S3Server server) { this.server = server; }

        [Fact]
        public async Task Values_set_through_the_component_reach_the_engine_and_its_events_come_back()
        {
            var amazon = new nsoftware.async.CloudStorage.AmazonS3();
            amazon.AccessKey = "S3RVER";
            amazon.Bucket = "bkt-amazon";
            amazon.ContentType = "text/csv";
            amazon.ObjectData = "a,b\n1,2";
            amazon.Metadata.Add(new nsoftware.async.CloudStorage.S3Metadata("origin", "component"));
            var transferred = new System.Collections.Generic.List<string>();
            amazon.OnTransfer += (sender, e) => transferred.Add(e.Direction + ":" + e.Text);
            var s3 = (S3Client)typeof(nsoftware.async.CloudStorage.AmazonS3).GetField("obj", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(amazon);
            s3.FO("S3RVER");
            s3.FG(false);
            s3.FU(false);
            await s3.Y("URL=" + server.Url, CancellationToken.None);
            await s3.QV(CancellationToken.None);
            await s3.QZ("table.csv", CancellationToken.None);
            amazon.ObjectData = "";
            await s3.QJ("table.csv", CancellationToken.None);
            Assert.Equal("component", amazon.Metadata.Single(m => m.Name == "origin").Value);
            await s3.QI("table.csv", CancellationToken.None);
            Assert.Equal("a,b\n1,2", amazon.ObjectData);
            Assert.Equal(new[] { "0:a,b\n1,2", "1:a,b\n1,2" }, transferred);
            await s3.QD(CancellationToken.None);
            Assert.Contains("bkt-amazon", amazon.Buckets.Select(b => b.Name));
            Assert.Throws<NotSupportedException>(() => amazon.Buckets.Clear());
        }
    }
}
