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

        [Fact]
        public async Task Buckets_are_created_listed_located_and_deleted()
        {
            S3Client s3 = Engine("bkt-eng-1");
            Assert.False(await s3.QP(CancellationToken.None));
            await s3.QV(CancellationToken.None);
            Assert.True(await s3.QP(CancellationToken.None));
            await s3.QD(CancellationToken.None);
            Assert.Contains("bkt-eng-1", s3.W().Cast<S3BucketEntry>().Select(b => b.name));
            Assert.NotEqual("", s3.W().Cast<S3BucketEntry>().First(b => b.name == "bkt-eng-1").creationDate);
            Assert.Equal("", await s3.QA(CancellationToken.None));
            await s3.QB(CancellationToken.None);
            Assert.False(await s3.QP(CancellationToken.None));
            ApiException e = Fails(() => s3.QB(CancellationToken.None));
            Assert.Equal(404, e.c());
            Assert.StartsWith("NoSuchBucket:", e.Message);
        }
    }
}
