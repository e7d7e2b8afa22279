using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using CloudStorage;
using Xunit;

namespace CloudStorage.Tests
{
    public class DnsClientTests
    {
        /// <summary>A reply for one A query: 192.0.2.7 for host.example.test, with the name compressed.</summary>
        static byte[] Reply(byte[] query)
        {
            var r = new MemoryStream();
            // The reply starts with the query's two-byte ID, so the client can match it to its
            // question.
            r.Write(query, 0, 2);
            // Flags 0x8580 mark an authoritative response with recursion desired and available and
            // RCODE 0, followed by one question, one answer and no other records.
            r.Write(new byte[] { 0x85, 0x80, 0, 1, 0, 1, 0, 0, 0, 0 }, 0, 10);
            // The question is copied from the query as-is, starting after the query's own 12-byte
            // header.
            r.Write(query, 12, query.Length - 12);
            // 0xC0 12 points back to the name at offset 12, then type A, class IN, TTL 60, a
            // 4-byte RDATA length and the address.
            byte[] answer = { 0xC0, 12, 0, 1, 0, 1, 0, 0, 0, 60, 0, 4, 192, 0, 2, 7 };
            r.Write(answer, 0, answer.Length);
            return r.ToArray();
        }

        [Fact]
        public void ResolvesOverUdpAndTcp()
        {
            using (var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                int port = ((IPEndPoint)udp.Client.LocalEndPoint).Port;
                // The TCP listener takes the same port number as the UDP socket, so the one value
                // handed to the client reaches both servers.
                var tcp = new TcpListener(IPAddress.Loopback, port);
                tcp.Start();
                var dns = new DnsClient(null, null);
                dns.SetServer("127.0.0.1");
                dns.SetTimeout(port);

                var served = Task.Run(async () => { var q = await udp.ReceiveAsync(); byte[] a = Reply(q.Buffer); await udp.SendAsync(a, a.Length, q.RemoteEndPoint); return q.Buffer; });
                dns.ResolveAsync("host.example.test").GetAwaiter().GetResult();
                // Index 32: the 12-byte header plus the 19-byte encoded name ends at 31, and 32 is
                // the low byte of QTYPE.
                Assert.Equal(1, served.Result[15 + 4 + 8 + 5]); // type A
                Assert.Equal("OK", dns.GetStatus());
                Assert.Equal("192.0.2.7", dns.GetRecordFieldAsync(0, "address").Result);

                // ConnectionMode 2: over TCP, each message with its two-byte length.
                dns.SetConnectionMode(2);
                var servedTcp = Task.Run(() =>
                {
                    using (var c = tcp.AcceptTcpClient())
                    {
                        var s = c.GetStream();
                        byte[] len = new byte[2]; s.Read(len, 0, 2);
                        // The length prefix is big-endian.
                        byte[] q = new byte[len[0] * 256 + len[1]];
                        // Reads can return fewer bytes than asked for, so this loops until the
                        // whole query is in.
                        for (int got = 0; got < q.Length;) got += s.Read(q, got, q.Length - got);
                        byte[] a = Reply(q);
                        s.Write(new[] { (byte)(a.Length >> 8), (byte)a.Length }, 0, 2);
                        s.Write(a, 0, a.Length);
                        // This blocks until the client sends more or closes, so the connection is
                        // not disposed before the reply is read.
                        s.Read(len, 0, 1);
                    }
                });
                dns.ResolveAsync("host.example.test").GetAwaiter().GetResult();
                Assert.Equal("OK", dns.GetStatus());
                Assert.Equal("A", ((DnsResourceRecord)dns.CurrentSection()[0]).J());
                tcp.Stop();
            }
        }
    }
}
