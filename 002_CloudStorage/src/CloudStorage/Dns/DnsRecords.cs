/*
 * Turns DNS reply data into records and carries queries and replies over TCP or HTTPS.
 * DnsResourceRecord builds a list of named fields from a wire-format reply, from a JSON answer's
 * data string, or from name/value pairs given by the Windows DNS API; callers select a field by
 * index with D and then read its name with r and its value with n. DnsTransport puts a two-byte
 * length before each query, gathers incoming bytes across reads and hands each complete reply to
 * the client's ParseResponseAsync, keeping any partial tail for the next read. TcpTransport sends
 * each query as one HTTP request built from the client's URL and method, while DohTransport keeps
 * a DnsTransport connection to the client's server, connects it on first use and polls it from ie.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;

namespace CloudStorage
{
    /// <summary>
    /// One resource record of a DNS reply: owner name, type, TTL and its data as named fields
    /// (A/AAAA address; NS nsdname; CNAME cname; PTR ptrdname; MX preference, exchange; TXT
    /// txt-data; SOA mname, rname, serial, refresh, retry, expire, minimum; SRV priority, weight,
    /// port, target; any other type: data, in hex).
    /// </summary>
    internal sealed class DnsResourceRecord
    {
        readonly string name;
        readonly int type, ttl;
        /// <summary>
        /// Name/value pairs in the order they were added; the index in selected picks the pair that
        /// r and n read.
        /// </summary>
        readonly List<string[]> fields = new List<string[]>();
        int selected;

        /// <summary>From the wire: the record data is length bytes at offset of the whole reply (names may point back into it).</summary>
        public DnsResourceRecord(byte[] packet, int offset, int length, string name, int ttl, int type)
        {
            this.name = name; this.ttl = ttl; this.type = type;
            // end is clamped to the packet, so a length running past the reply reads only the
            // bytes that are there: offset 500 and length 20 in a 510-byte packet give end 510 and
            // 10 bytes.
            int end = Math.Min(packet.Length, offset + length);
            switch (type)
            {
                // A and AAAA share one path: 4 bytes give an IPv4 address and 16 bytes give an
                // IPv6 one through IPAddress's byte-array constructor.
                case 1:
                case 28:
                    Add("address", new IPAddress(ByteSegmentFactory.c(packet, offset, end - offset)).ToString());
                    break;
                case 2: Add("nsdname", Name(packet, offset)); break;
                case 5: Add("cname", Name(packet, offset)); break;
                case 12: Add("ptrdname", Name(packet, offset)); break;
                case 15:
                    Add("preference", ByteSegmentFactory.I(packet, offset, 2).ToString(CultureInfo.InvariantCulture));
                    Add("exchange", Name(packet, offset + 2));
                    break;
                case 16:
                    StringBuilder txt = new StringBuilder();
                    // Each TXT character-string is a length byte followed by that many bytes, and
                    // the strings are joined with no separator: 3 'a' 'b' 'c' 2 'd' 'e' gives
                    // "abcde". The Math.Min cuts a length byte that claims more than remains
                    // before end.
                    for (int at = offset; at < end; at += packet[at] + 1) txt.Append(Encoding.UTF8.GetString(packet, at + 1, Math.Min(packet[at], end - at - 1)));
                    Add("txt-data", txt.ToString());
                    break;
                case 6:
                    // p walks through the SOA data: each Name call with ref moves p past the name
                    // or past its pointer, so the five 4-byte counters are read right after rname.
                    int p = offset;
                    Add("mname", Name(packet, ref p));
                    Add("rname", Name(packet, ref p));
                    foreach (string f in new[] { "serial", "refresh", "retry", "expire", "minimum" })
                    {
                        // The uint cast prints a counter whose top bit is set as a positive number
                        // when the four bytes come back as a negative int.
                        Add(f, ((uint)ByteSegmentFactory.I(packet, p, 4)).ToString(CultureInfo.InvariantCulture));
                        p += 4;
                    }
                    break;
                case 33:
                    // SRV data holds priority, weight and port as two bytes each at offsets 0, 2
                    // and 4, and the target name begins at offset 6.
                    Add("priority", ByteSegmentFactory.I(packet, offset, 2).ToString(CultureInfo.InvariantCulture));
                    Add("weight", ByteSegmentFactory.I(packet, offset + 2, 2).ToString(CultureInfo.InvariantCulture));
                    Add("port", ByteSegmentFactory.I(packet, offset + 4, 2).ToString(CultureInfo.InvariantCulture));
                    Add("target", Name(packet, offset + 6));
                    break;
                default:
                    Add("data", CertificateUtils.FD(ByteSegmentFactory.c(packet, offset, end - offset)));
                    break;
            }
        }

        /// <summary>From a JSON (DNS-over-HTTPS) answer: the data as the server wrote it.</summary>
        public DnsResourceRecord(string name, int type, int ttl, string data)
        {
            this.name = name; this.type = type; this.ttl = ttl;
            Add("data", data ?? "");
        }

        /// <summary>From the Windows DNS API: fields holds name/value pairs.</summary>
        public DnsResourceRecord(ArrayList fields, int dataLength, string name, int ttl, int type)
        {
            this.name = name; this.type = type; this.ttl = ttl;
            // A null list gives a record with no fields, and any entry that is neither a string
            // array of at least two items nor a NameValuePair is skipped.
            foreach (object f in fields ?? new ArrayList())
            {
                if (f is string[] pair && pair.Length >= 2) Add(pair[0], pair[1]);
                else if (f is NameValuePair nv) Add(nv.F(), nv.E());
            }
        }

        void Add(string field, string value) => fields.Add(new[] { field, value ?? "" });

        static string Name(byte[] packet, int offset) => Name(packet, ref offset);
        /// <summary>
        /// On return offset lies just past the name where it sits in the packet: after its zero
        /// byte, or after the first two-byte pointer. For example, 3 'w' 'w' 'w' at 20 followed by
        /// pointer C0 0C at 24 sets offset to 26 and continues the name from byte 12.
        /// </summary>
        static string Name(byte[] packet, ref int offset)
        {
            StringBuilder sb = new StringBuilder();
            int at = offset, jumps = 0;
            bool jumped = false;
            while (at < packet.Length && packet[at] != 0)
            {
                // A byte with both top bits set starts a pointer; the low 14 bits of the two bytes
                // give the packet position where the name continues.
                if ((packet[at] & 0xC0) == 0xC0)
                {
                    // Only the first pointer sets offset, because any later ones lie inside data
                    // that was already read elsewhere.
                    if (!jumped) offset = at + 2;
                    jumped = true;
                    // Counting jumps ends a pointer loop: once there are more jumps than packet
                    // bytes, the name stops with whatever has been read.
                    if (++jumps > packet.Length) break;
                    at = ByteSegmentFactory.I(packet, at, 2) & 0x3FFF;
                    continue;
                }
                if (sb.Length > 0) sb.Append('.');
                // Math.Min keeps a label that claims more bytes than the packet still holds.
                sb.Append(Encoding.ASCII.GetString(packet, at + 1, Math.Min(packet[at], packet.Length - at - 1)));
                at += packet[at] + 1;
            }
            if (!jumped) offset = at + 1;
            return sb.ToString();
        }

        /// <summary>Owner name.</summary>
        public string F() => name;
        /// <summary>Type mnemonic.</summary>
        public string J()
        {
            switch (type)
            {
                case 1: return "A"; case 2: return "NS"; case 5: return "CNAME"; case 6: return "SOA"; case 12: return "PTR";
                case 15: return "MX"; case 16: return "TXT"; case 28: return "AAAA"; case 33: return "SRV";
                // Types without a mnemonic give their number as text, so type 99 becomes "99".
                default: return type.ToString(CultureInfo.InvariantCulture);
            }
        }
        public int E() => ttl;
        /// <summary>Number of fields, selecting one, and its name and value.</summary>
        public int W() => fields.Count;
        /// <summary>
        /// r and n need an index from 0 to W() - 1.
        /// </summary>
        public void D(int index) => selected = index;
        public string r() => fields[selected][0];
        public string n() => fields[selected][1];
        /// <summary>The value of the named field (UTF-8 bytes; empty when there is none).</summary>
        public byte[] y(string field)
        {
            // The first field whose name matches wins, so when names repeat only the earliest
            // value is returned.
            foreach (string[] f in fields) if (ByteSegmentFactory.cp(f[0], field)) return Encoding.UTF8.GetBytes(f[1]);
            return new byte[0];
        }
    }

    /// <summary>
    /// DNS over TCP (RFC 1035 4.2.2): each message goes with a two-byte length; replies go to the
    /// client's ParseResponseAsync.
    /// </summary>
    internal sealed class DnsTransport
    {
        readonly object sync;
        readonly DnsClient client;
        string host = "";
        int port = 53, timeoutSeconds = 60;
        TcpClient tcp;
        NetworkStream stream;
        /// <summary>
        /// The pending read is kept across calls, so a wait that times out picks up the same read
        /// later instead of starting a second one on the stream.
        /// </summary>
        Task<int> read;
        byte[] buffer = new byte[65538];
        /// <summary>
        /// Holds bytes not yet handed on, so a reply split across reads waits here until it is
        /// complete.
        /// </summary>
        MemoryStream received = new MemoryStream();
        Exception failure;

        public DnsTransport(object sync, DnsClient client) { this.sync = sync; this.client = client; }

        public bool jt() => tcp != null;
        public void B(Exception error) => failure = error;
        public void JR(string value) => host = value ?? "";
        public void JW(int value) => port = value;
        public void hY(int seconds) => timeoutSeconds = seconds;
        /// <summary>Drops what was received for an earlier query.</summary>
        public void dw() => received = new MemoryStream();

        /// <summary>Connects (true) or disconnects.</summary>
        public async Task O(bool connect, bool unused)
        {
            // Clearing stream and read makes hC return at once until the next connect.
            if (!connect)
            {
                tcp?.Close();
                tcp = null; stream = null; read = null;
                return;
            }
            // The new client is stored only after it connects; on failure it is closed before the
            // ApiException is thrown.
            TcpClient c = new TcpClient();
            try { await c.ConnectAsync(host, port); }
            catch (SocketException e) { c.Close(); throw new ApiException(e, (int)e.SocketErrorCode, "Cannot connect to DNS server " + host + ":" + port + ": " + e.Message); }
            tcp = c;
            stream = c.GetStream();
        }

        /// <summary>Sends one query.</summary>
        public async Task U(byte[] message)
        {
            byte[] framed = new byte[message.Length + 2];
            // The length goes first as two big-endian bytes: a 300-byte message starts with 01 2C.
            // O(true) must have run first so that stream is set.
            framed[0] = (byte)(message.Length >> 8); framed[1] = (byte)message.Length;
            Buffer.BlockCopy(message, 0, framed, 2, message.Length);
            await stream.WriteAsync(framed, 0, framed.Length);
        }

        /// <summary>One step: takes what arrived and hands on each whole reply.</summary>
        public Task ji() => hC(50);

        /// <summary>Waits at most ms for data.</summary>
        public async Task hC(int ms)
        {
            if (stream == null) return;
            if (read == null) read = stream.ReadAsync(buffer, 0, buffer.Length);
            // On timeout the read stays pending, to be awaited by a later call.
            if (await Task.WhenAny(read, Task.Delay(Math.Max(1, ms))) != read) return;
            int n;
            // An IOException counts the same as end of stream, so the connection is closed.
            try { n = await read; } catch (IOException) { n = 0; }
            read = null;
            // Zero bytes means the server closed the connection; disconnecting makes jt false, so
            // DohTransport reconnects before its next query.
            if (n <= 0) { await O(false, false); return; }
            received.Write(buffer, 0, n);
            byte[] all = received.ToArray();
            int at = 0;
            // With 00 05, five bytes, then 00 09 and three bytes, the first reply is handed on and
            // at becomes 7; the second needs 9 bytes but has 3, so the loop stops.
            while (all.Length - at >= 2)
            {
                int length = (all[at] << 8) | all[at + 1];
                if (all.Length - at - 2 < length) break;
                await client.ParseResponseAsync(ByteSegmentFactory.c(all, at + 2, length), host, port);
                at += 2 + length;
            }
            // The leftover bytes of an incomplete reply start the new buffer.
            received = new MemoryStream();
            received.Write(all, at, all.Length - at);
        }
    }

    /// <summary>
    /// DNS over HTTPS (RFC 8484) through the library's HTTP client: method 0 GET with ?dns=,
    /// 1 POST of application/dns-message, 2 GET of the JSON API (?name=&amp;type=). The reply goes to
    /// the client's ParseResponseAsync.
    /// </summary>
    internal class TcpTransport : ITransport
    {
        protected readonly IDnsEventSink events;
        protected readonly object sync;
        protected readonly DnsClient client;
        protected int timeoutSeconds = 60;
        bool open;

        public TcpTransport(IDnsEventSink events, object sync, DnsClient client) { this.events = events; this.sync = sync; this.client = client; }

        public void hY(int seconds) => timeoutSeconds = seconds;
        public bool ij() => open;
        public void da(bool connect) => open = connect;
        public void id() { }
        public Task ii() => Task.FromResult(0);
        /// <summary>
        /// The whole HTTP exchange finishes inside dY, so polling only waits 10 ms.
        /// </summary>
        public virtual Task ie() => Task.Delay(10);

        public virtual async Task dY(byte[] query)
        {
            // A new HTTP client is made for each query, using this transport's timeout.
            Http2Connection http = new Http2Connection(null, null);
            http.readTimeoutSeconds = timeoutSeconds;
            string url = client.GetDohUrl();
            int method = client.GetDohMethod();
            // Method 2 adds name and a type taken from GetServerName, and method 0 adds the query
            // as base64url without padding ('+' to '-', '/' to '_', trailing '=' dropped). Each
            // adds "?" or "&" depending on whether the URL already has a query.
            if (method == 2)
                http.g(url + (url.IndexOf('?') < 0 ? "?" : "&") + "name=" + Uri.EscapeDataString(client.GetQueryName()) + "&type=" + client.GetServerName(), false);
            else if (method == 0)
                http.g(url + (url.IndexOf('?') < 0 ? "?" : "&") + "dns=" + Convert.ToBase64String(query).TrimEnd('=').Replace('+', '-').Replace('/', '_'), false);
            else
            {
                // Any method other than 0 and 2 POSTs the raw query as the body with the DNS
                // message content type.
                http.g(url, false);
                http.s = query;
                http.fma = "application/dns-message";
            }
            await http.ResetRetriesAsync(method == 1 ? 2 : 1);
            await http.O(false, false);
            // The reply is credited to the URL's host and port; Uri fills in 443 for an https URL
            // that gives no port.
            Uri target = new Uri(url);
            await client.ParseResponseAsync(http.xF(), target.Host, target.Port);
        }
    }

    /// <summary>DNS over TCP or TLS (RFC 7858) to the client's server, a message at a time.</summary>
    internal sealed class DohTransport : TcpTransport
    {
        DnsTransport tcp;
        public DohTransport(IDnsEventSink events, object sync, DnsClient client) : base(events, sync, client) { }

        public override async Task dY(byte[] query)
        {
            // One DnsTransport is made and reused, so its connection lasts across queries.
            tcp = tcp ?? new DnsTransport(sync, client);
            // Host and port are copied from the client only when connecting, so a changed server
            // takes effect only after the connection drops.
            if (!tcp.jt())
            {
                tcp.JR(client.ke());
                tcp.JW(client.kM());
                await tcp.O(true, true);
            }
            // Clears bytes left over from an earlier query so they are not joined to the new
            // reply.
            tcp.dw();
            await tcp.U(query);
        }

        /// <summary>Waits a moment for the reply.</summary>
        public override Task ie() => tcp != null && tcp.jt() ? tcp.hC(50) : Task.Delay(10);
    }
}
