using System;
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using CloudStorage;
using Xunit;

namespace CloudStorage.Tests
{
    public class SocketServerTests
    {
        sealed class Events : ServerLogger
        {
            public readonly BlockingCollection<string> Log = new BlockingCollection<string>();
            public void e(string address, int port, bool[] accept) => Log.Add("request " + address + " " + accept[0]);
            public void b(string connectionId, int code, string description) => Log.Add("connected " + connectionId);
            public void D(string connectionId, byte[] data, bool isLine) => Log.Add("data " + connectionId + " " + Encoding.ASCII.GetString(data));
            public void C(string connectionId, int code, string description) => Log.Add("disconnected " + connectionId);
            public void i(string message) => Log.Add("log " + message);
            public void i(string connectionId, int code, string description) => Log.Add("error " + code);
            public string Next(string prefix)
            {
                string entry;
                while (Log.TryTake(out entry, 5000)) if (entry.StartsWith(prefix)) return entry;
                throw new TimeoutException(prefix);
            }
        }

        static SocketServer Start(Events events)
        {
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
                Assert.Equal("disconnected", events.Next("disconnected").Substring(0, 12));
                Assert.Empty(server.Connections);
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
                server.SetBlockedClients("10.0.0.0/8, 127.0.0.*");
                using (var client = new TcpClient("127.0.0.1", server.localPort))
                {
                    Assert.Equal("request 127.0.0.1 False", events.Next("request"));
                    Assert.Equal(0, client.GetStream().Read(new byte[1], 0, 1)); // closed by the server
                }
                server.SetBlockedClients("");
                server.SetAllowedClients("192.168.1.1");
                using (new TcpClient("127.0.0.1", server.localPort))
                    Assert.Equal("request 127.0.0.1 False", events.Next("request"));
                server.SetAllowedClients("*");
                server.SetMaxConnections(1);
                using (var first = new TcpClient("127.0.0.1", server.localPort))
                {
                    events.Next("connected");
                    using (var second = new TcpClient("127.0.0.1", server.localPort)) // over the limit: closed unasked
                        Assert.Equal(0, second.GetStream().Read(new byte[1], 0, 1));
                    // Deactivating closes the open connection.
                    server.DisconnectAllAsync().Wait();
                    events.Next("disconnected");
                    Assert.Empty(server.Connections);
                }
            }
            finally { server.StopAsync().Wait(); }
        }
    }
}
