using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using CloudStorage;
using Xunit;

namespace CloudStorage.Tests
{
    public class DnsTests : IDnsListener
    {
        readonly List<string> results = new List<string>();
        /// <summary>
        /// Each result is flattened to server/precedence/ttl/code/description so that whole runs
        /// compare as strings.
        /// </summary>
        public void j(int id, string domain, string server, int precedence, int ttl, int code, string description, bool recordFound) => results.Add(server + "/" + precedence + "/" + ttl + "/" + code + "/" + description);
        public void w(int code, string description) => results.Add("error " + code);

        /// <summary>Answers one query on 127.0.0.1: two MX records (the second name compressed) for example.test, name error otherwise.</summary>
        static async Task<byte[]> ServeOnce(UdpClient server)
        {
            UdpReceiveResult q = await server.ReceiveAsync();
            byte[] query = q.Buffer;
            var r = new MemoryStream();
            r.Write(query, 0, 2);
            // The match is on raw query bytes, so any name with an "example" label is answered and
            // every other name gets a name error.
            bool known = System.Text.Encoding.ASCII.GetString(query).Contains("example");
            // 0x81 is a response with recursion desired. The second byte is 0x80 (recursion
            // available, RCODE 0) or 0x83 (RCODE 3, name error), and ANCOUNT is 2 or 0.
            r.Write(new byte[] { 0x81, (byte)(known ? 0x80 : 0x83), 0, 1, 0, (byte)(known ? 2 : 0), 0, 0, 0, 0 }, 0, 10);
            r.Write(query, 12, query.Length - 12);
            if (known)
            {
                // mail2.example.test, preference 20, ttl 300
                byte[] a1 = { 0xC0, 12, 0, 15, 0, 1, 0, 0, 1, 44, 0, 10, 0, 20, 5, (byte)'m', (byte)'a', (byte)'i', (byte)'l', (byte)'2', 0xC0, 12 };
                // mx.example.test, preference 10
                byte[] a2 = { 0xC0, 12, 0, 15, 0, 1, 0, 0, 1, 44, 0, 7, 0, 10, 2, (byte)'m', (byte)'x', 0xC0, 12 };
                // RDLENGTH adds up as preference 2 + label 6 + pointer 2 = 10, and 2 + 3 + 2 = 7
                // for the second record. TTL bytes 0x012C are 300.
                r.Write(a1, 0, a1.Length);
                r.Write(a2, 0, a2.Length);
            }
            byte[] reply = r.ToArray();
            await server.SendAsync(reply, reply.Length, q.RemoteEndPoint);
            return query;
        }

        [Fact]
        public void MailServersAreLookedUp()
        {
            using (var server = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                var dns = new DnsClient2(this, null);
                dns.SetServer("127.0.0.1");
                dns.SetTimeout(((IPEndPoint)server.Client.LocalEndPoint).Port);

                // The server task must be waiting before the query goes out; it answers exactly
                // one datagram.
                Task<byte[]> served = ServeOnce(server);
                dns.QueryMailServersAsync("someone@example.test").GetAwaiter().GetResult();
                byte[] query = served.Result;
                // The question: example.test as labels, type MX (15), class IN.
                Assert.Equal(new byte[] { 7, (byte)'e', (byte)'x', (byte)'a', (byte)'m', (byte)'p', (byte)'l', (byte)'e', 4, (byte)'t', (byte)'e', (byte)'s', (byte)'t', 0, 0, 15, 0, 1 }, ByteSegmentFactory.c(query, 12, query.Length - 12));
                // Results keep the reply's order, not preference order: 20 comes before 10.
                Assert.Equal(new[] { "mail2.example.test/20/300/0/OK", "mx.example.test/10/300/0/OK" }, results);
                Assert.Equal("OK", dns.GetStatus());

                results.Clear();
                // A fresh ServeOnce is needed for each query, because each call answers only once.
                served = ServeOnce(server);
                dns.QueryMailServersAsync("nowhere.invalid").GetAwaiter().GetResult();
                Assert.Equal("Name error", dns.GetStatus());
                // A name error still reports one result, with an empty server, zero precedence and
                // TTL, and code 3.
                Assert.Equal("/0/0/3/Name error", results[0]);
            }
        }
    }
}
