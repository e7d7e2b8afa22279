using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using CloudStorage;
using Xunit;

namespace CloudStorage.Tests
{
    /// <summary>
    /// Each test starts its own server on a loopback port chosen by the OS and stops it in finally,
    /// so the tests do not share state.
    /// </summary>
    public class SocketServerTests
    {
        /// <summary>
        /// Every server callback appends one line, starting with a fixed prefix, to a blocking
        /// queue. The test thread then waits for the notices in the order they arrive.
        /// </summary>
        sealed class Events : ServerLogger
        {
            public readonly BlockingCollection<string> Log = new BlockingCollection<string>();
            /// <summary>
            /// Only the first element of accept is logged, as True or False.
            /// </summary>
            public void e(string address, int port, bool[] accept) => Log.Add("request " + address + " " + accept[0]);
            public void b(string connectionId, int code, string description) => Log.Add("connected " + connectionId);
            public void D(string connectionId, byte[] data, bool isLine) => Log.Add("data " + connectionId + " " + Encoding.ASCII.GetString(data));
            public void C(string connectionId, int code, string description) => Log.Add("disconnected " + connectionId);
            public void i(string message) => Log.Add("log " + message);
            public void i(string connectionId, int code, string description) => Log.Add("error " + code);
            /// <summary>
            /// Entries with another prefix are taken and dropped, so a later Next cannot see them.
            /// The wait gives up with a TimeoutException once no entry arrives for 5 s.
            /// </summary>
            public string Next(string prefix)
            {
                string entry;
                while (Log.TryTake(out entry, 5000)) if (entry.StartsWith(prefix)) return entry;
                throw new TimeoutException(prefix);
            }
        }

        static SocketServer Start(Events events)
        {
            // Port 0 lets the OS pick a free port; the tests then connect to the localPort read
            // back after start.
            var server = new SocketServer(events, null) { localHost = "127.0.0.1", localPort = 0 };
            server.StartAsync().Wait();
            return server;
        }

        [Fact]
        public void ClientExchangesDataWithTheServerAndLeaves()
        {
            var events = new Events();
            var server = Start(events);
            try
            {
                using (var client = new TcpClient("127.0.0.1", server.localPort))
                {
                    Assert.Equal("request 127.0.0.1 True", events.Next("request"));
                    // Substring(10) strips "connected " (10 characters), leaving the connection
                    // id.
                    string id = events.Next("connected").Substring(10);
                    NetworkStream stream = client.GetStream();
                    stream.Write(Encoding.ASCII.GetBytes("hello"), 0, 5);
                    Assert.Equal("data " + id + " hello", events.Next("data"));
                    server.WriteLineAsync(id, "world").Wait();
                    var buffer = new byte[7];
                    int got = 0;
                    while (got < 7) got += stream.Read(buffer, got, 7 - got);
                    Assert.Equal("world\r\n", Encoding.ASCII.GetString(buffer));
                    Assert.Equal(1, server.Connections.Count);
                }
                // "disconnected" is 12 characters; the id after it is not checked.
                Assert.Equal("disconnected", events.Next("disconnected").Substring(0, 12));
                Assert.True(SpinWait.SpinUntil(() => server.Connections.IsEmpty, 5000)); // removed right after the Disconnected notice
                // Wait wraps the task's failure in an AggregateException. Once the connection is
                // removed, writing to an unknown id fails.
                var e = Assert.Throws<AggregateException>(() => server.WriteBytesAsync("nobody", new byte[1]).Wait());
                Assert.Equal(126, ((ApiException)e.InnerException).c());
            }
            finally { server.StopAsync().Wait(); }
        }

        [Fact]
        public void BlockedAllowedAndExcessClientsAreRefused()
        {
            var events = new Events();
            var server = Start(events);
            try
            {
                // The "127.0.0.*" pattern covers the loopback client, so its request is reported
                // as not accepted.
                server.SetBlockedClients("10.0.0.0/8, 127.0.0.*");
                using (var client = new TcpClient("127.0.0.1", server.localPort))
                {
                    Assert.Equal("request 127.0.0.1 False", events.Next("request"));
                    // A Read that returns 0 means the peer closed the socket.
                    Assert.Equal(0, client.GetStream().Read(new byte[1], 0, 1)); // closed by the server
                }
                server.SetBlockedClients("");
                // An allow list that leaves out the client refuses it, even with nothing blocked.
                server.SetAllowedClients("192.168.1.1");
                using (new TcpClient("127.0.0.1", server.localPort))
                    Assert.Equal("request 127.0.0.1 False", events.Next("request"));
                server.SetAllowedClients("*");
                // Allowing everyone first means only the connection limit can refuse the second
                // client.
                server.SetMaxConnections(1);
                using (var first = new TcpClient("127.0.0.1", server.localPort))
                {
                    events.Next("connected");
                    using (var second = new TcpClient("127.0.0.1", server.localPort)) // over the limit: closed unasked
                        Assert.Equal(0, second.GetStream().Read(new byte[1], 0, 1));
                    // Deactivating closes the open connection.
                    server.DisconnectAllAsync().Wait();
                    events.Next("disconnected");
                    Assert.True(SpinWait.SpinUntil(() => server.Connections.IsEmpty, 5000)); // removed right after the Disconnected notice
                }
            }
            finally { server.StopAsync().Wait(); }
        }
    
        internal static string MakePfx()
        {
            string dir = Path.Combine(Path.GetTempPath(), "socketserver-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            foreach (string args in new[] {
                "req -x509 -newkey rsa:2048 -nodes -keyout key.pem -out cert.pem -days 2 -subj /CN=127.0.0.1",
                "pkcs12 -export -legacy -inkey key.pem -in cert.pem -out server.pfx -passout pass:secret" })
            {
                var tool = Process.Start(new ProcessStartInfo("openssl", args) { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardError = true });
                // Draining stderr before WaitForExit keeps openssl from blocking on a full pipe.
                tool.StandardError.ReadToEnd();
                tool.WaitForExit();
                Assert.Equal(0, tool.ExitCode);
            }
            return Path.Combine(dir, "server.pfx");
        }

        [Fact]
        public void SslServerAnswersWithItsCertificateAndNeedsOne()
        {
            var events = new Events();
            var server = new SocketServer(events, null) { localHost = "127.0.0.1", localPort = 0, sslEnabled = true };
            // Starting with SSL enabled and no certificate must fail. The conditional yields 0 for
            // any other exception type, so the assertion fails then.
            Assert.Equal(282, Assert.Throws<AggregateException>(() => server.StartAsync().Wait()).InnerException is ApiException a ? a.c() : 0);
            string pfx = MakePfx();
            var certificate = new CertificateHandle(2, pfx, "secret", "*");
            server.JD(certificate);
            server.StartAsync().Wait();
            try
            {
                using (var client = new TcpClient("127.0.0.1", server.localPort))
                using (var ssl = new SslStream(client.GetStream(), false, (o, c, ch, e) => c != null && ByteBuffer.U(c.GetRawCertData(), certificate.GetEncoded())))
                {
                    // The target host must match the CN that MakePfx put in the certificate.
                    ssl.AuthenticateAsClient("127.0.0.1");
                    string id = events.Next("connected").Substring(10);
                    ssl.Write(Encoding.ASCII.GetBytes("over tls"), 0, 8);
                    Assert.Equal("data " + id + " over tls", events.Next("data"));
                    server.SendStringAsync(id, "ok").Wait();
                    var buffer = new byte[2];
                    int got = 0;
                    while (got < 2) got += ssl.Read(buffer, got, 2 - got);
                    Assert.Equal("ok", Encoding.ASCII.GetString(buffer));
                }
                // Disposing the TLS stream and the client closes the socket, which the server
                // reports.
                events.Next("disconnected");
            }
            finally
            {
                server.StopAsync().Wait();
                // The directory is removed only after the server has stopped.
                Directory.Delete(Path.GetDirectoryName(pfx), true);
            }
        }
    }
}
