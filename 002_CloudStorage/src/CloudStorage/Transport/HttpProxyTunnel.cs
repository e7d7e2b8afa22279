using System;
using System.IO;
using System.Net;
using System.Text;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace CloudStorage
{
    /// <summary>
    /// Under the HTTP client: nothing of its own beyond the engine root (the HTTP/3 layer takes the
    /// context it was made with from here).
    /// </summary>
    internal abstract class ApiSessionBase : ComponentCore
    {
        protected ApiSessionBase(object owner, object context) : base(owner, context) { }
    }

    /// <summary>
    /// The TCP connection of the HTTP client: connect (plain or through the framework's SslStream),
    /// write, and the receive side that hands data on as lines (line mode, cl/Fs) or as pieces of
    /// at most a set size, through FireDataIn while data events are on (Jo).
    /// </summary>
    internal partial class HttpProxyTunnel : ApiSessionBase
    {
        /// <summary>The firewall (tunnel/SOCKS) settings.</summary>
        internal FirewallSettings Q = new FirewallSettings();
        /// <summary>The receive controller (a TransferGate).</summary>
        internal object btf = new TransferGate();

        internal TcpClient tcp;
        internal Stream wire;
        internal string remoteAddress = "";
        internal int remotePort;
        internal string lastTunnelMessage = "";
        internal CertificateHandle sslAcceptServerCert, sslCert;
        internal byte[] sslServerCertEncoded;
        internal int sslProvider;
        /// <summary>The local address connections are made from (empty: any).</summary>
        internal string localHost = "";
        /// <summary>Seconds a read may wait (0 = no limit).</summary>
        internal int readTimeoutSeconds = 60;
        /// <summary>Interrupt closed the connection: the request on it is not sent again (cleared by the next open).</summary>
        internal bool interrupted;

        private byte[] pending = new byte[0];
        private bool lineMode = true;
        private byte[] eol = ComponentCore.H;
        private bool dataEnabled;
        private Task<int> read;
        private byte[] readBuffer;
        private long lastActivity;

        protected HttpProxyTunnel(object owner, object context) : base(owner, context) { }

        /// <summary>The last message of the authentication/tunnel exchange (logged after NTLM/Negotiate).</summary>
        public string D() => lastTunnelMessage;
        public void D(string value) => lastTunnelMessage = value ?? "";

        /// <summary>Switches line mode on (lines are handed on without their ending) or off.</summary>
        public Task cl(bool line) { lineMode = line; return Task.FromResult(0); }
        /// <summary>The line ending (empty: no lines, pieces of data).</summary>
        public void Fs(byte[] ending) => eol = ending ?? ComponentCore.bbs;

        internal TransferGate Gate => (TransferGate)btf;

        /// <summary>Connected.</summary>
        internal bool jt() => wire != null;

        /// <summary>Data events on or off.</summary>
        internal Task Jo(bool enabled) { dataEnabled = enabled; lastActivity = Clock.D(); return Task.FromResult(0); }
        internal bool tB() => dataEnabled;

        /// <summary>The accepted server certificate (SSLAcceptServerCert).</summary>
        internal CertificateHandle wk() => sslAcceptServerCert;
        internal void JJ(CertificateHandle value) => sslAcceptServerCert = value;
        /// <summary>The client certificate (SSLCert).</summary>
        internal CertificateHandle ww() => sslCert;
        internal void JD(CertificateHandle value) => sslCert = value;
        /// <summary>The TLS implementation (SSLProvider).</summary>
        internal int wt() => sslProvider;
        internal void JF(int value) => sslProvider = value;
        /// <summary>The server certificate of the last TLS connection (SSLServerCert; null before one).</summary>
        internal CertificateHandle wi() => sslServerCertEncoded == null ? null : new CertificateHandle(sslServerCertEncoded);
        /// <summary>The firewall settings (Firewall).</summary>
        internal FirewallSettings wy() => Q;
        internal void JK(FirewallSettings value) => Q = value ?? new FirewallSettings();
        /// <summary>The local address (LocalHost).</summary>
        internal string jf() => localHost;
        internal void hw(string value) => localHost = value ?? "";

        /// <summary>Data received, as a line (isFinal: the whole line was there) or a piece.</summary>
        internal virtual Task FireDataIn(bool isFinal, int size, byte[] data) => Task.FromResult(0);
        /// <summary>The server certificate: accept[0] comes in as the verdict of the chain check and may be changed.</summary>
        internal virtual void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) { }
        internal virtual void FireSSLStatus(string message) { }

        /// <summary>
        /// Opens the connection; with tls the framework's SslStream negotiates, the certificate decision
        /// going through ValidateServer. A firewall of type 1 (an HTTP tunnel), or the proxy given for a
        /// TLS connection, is connected to instead and asked to CONNECT to host:port.
        /// </summary>
        internal async Task OpenAsync(string host, int port, bool tls, int protocolMask, string proxyHost = "", int proxyPort = 0, string proxyAuthorization = "")
        {
            if (Q.r() > 1) throw new ApiException(118, "Only HTTP tunnel firewalls are supported.");
            interrupted = false;
            X509CertificateCollection clientCertificates = tls && sslCert != null ? new X509CertificateCollection { LocalCertificate(sslCert) } : null;
            bool firewall = Q.r() == 1 && Q.U().Length > 0;
            if (firewall)
            {
                proxyHost = Q.U();
                proxyPort = Q.T() > 0 ? Q.T() : 80;
                proxyAuthorization = Q.B().Length > 0 ? "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(Q.B() + ":" + Q.x())) : "";
            }
            bool via = !string.IsNullOrEmpty(proxyHost);
            TcpClient client = localHost.Length > 0 ? new TcpClient(new IPEndPoint(IPAddress.TryParse(localHost, out IPAddress local) ? local : Dns.GetHostAddresses(localHost)[0], 0)) : new TcpClient();
            try
            {
                Task connect = via ? client.ConnectAsync(proxyHost, proxyPort) : client.ConnectAsync(host, port);
                if (readTimeoutSeconds > 0 && await Task.WhenAny(connect, Task.Delay(readTimeoutSeconds * 1000)) != connect)
                {
                    client.Close();
                    throw new ApiException(201, "Timeout.");
                }
                await connect;
            }
            catch (SocketException e)
            {
                client.Close();
                throw new ApiException(e, (int)e.SocketErrorCode, "Cannot connect to " + host + ":" + port + ": " + e.Message);
            }
            Stream stream = client.GetStream();
            if (firewall || via && tls)
            {
                wire = stream;
                pending = new byte[0];
                read = null;
                await Bk(Encoding.ASCII.GetByteCount(Tunnel(host, port, proxyAuthorization)), Encoding.ASCII.GetBytes(Tunnel(host, port, proxyAuthorization)));
                string status = await ReadLineAsync("ASCII");
                while ((await ReadLineAsync("ASCII")).Length > 0) { }
                wire = null;
                lastTunnelMessage = status;
                string[] parts = status.Split(' ');
                if (parts.Length < 2 || !parts[1].StartsWith("2", StringComparison.Ordinal))
                {
                    client.Close();
                    throw new ApiException(151, "Cannot tunnel to " + host + ":" + port + " through the proxy: " + status);
                }
            }
            if (tls)
            {
                SslStream ssl = new SslStream(stream, false, ValidateServer);
                try
                {
                    await ssl.AuthenticateAsClientAsync(host, clientCertificates, ToProtocols(protocolMask), false);
                }
                catch (Exception e) when (e is AuthenticationException || e is IOException)
                {
                    ssl.Dispose();
                    client.Close();
                    throw new ApiException(e, 270, "SSL handshake failed: " + ApiException.x(e));
                }
                FireSSLStatus("Negotiated " + ssl.SslProtocol + " with " + ssl.CipherAlgorithm);
                stream = ssl;
            }
            tcp = client;
            wire = stream;
            remoteAddress = ThreadWaiter.u(client.Client);
            remotePort = port;
            pending = new byte[0];
            read = null;
            lastActivity = Clock.D();
        }

        static string Tunnel(string host, int port, string authorization)
            => "CONNECT " + host + ":" + port + " HTTP/1.1\r\nHost: " + host + ":" + port + "\r\n"
               + (string.IsNullOrEmpty(authorization) ? "" : "Proxy-Authorization: " + authorization + "\r\n") + "\r\n";

        /// <summary>Takes an accepted socket as this connection.</summary>
        internal void Attach(Socket socket)
        {
            wire = new NetworkStream(socket, true);
            remoteAddress = ThreadWaiter.u(socket);
            remotePort = ThreadWaiter.L(socket);
            pending = new byte[0];
            read = null;
            lastActivity = Clock.D();
        }

        static SslProtocols ToProtocols(int mask)
        {
            SslProtocols p = SslProtocols.None;
            if ((mask & 192) == 192) p |= SslProtocols.Tls;
            if ((mask & 768) == 768) p |= (SslProtocols)768;
            if ((mask & 3072) == 3072) p |= (SslProtocols)3072;
            return p;
        }

        bool ValidateServer(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            if (certificate == null) return false;
            byte[] encoded = certificate.GetRawCertData();
            sslServerCertEncoded = encoded;
            if (sslAcceptServerCert != null && ByteBuffer.U(sslAcceptServerCert.GetEncoded(), encoded)) return true;
            bool[] accept = { errors == SslPolicyErrors.None };
            string status = "OK";
            if (errors != SslPolicyErrors.None)
            {
                status = errors.ToString();
                if (chain != null)
                    foreach (X509ChainStatus s in chain.ChainStatus) status += "; " + s.StatusInformation.Trim();
            }
            FireSSLServerAuthentication(encoded, certificate.Subject, certificate.Issuer, status, accept);
            return accept[0];
        }

        /// <summary>Writes count bytes of data to the connection.</summary>
        internal async Task Bk(int count, byte[] data)
        {
            if (wire == null) throw new ApiException(107, "Not connected.");
            try
            {
                await wire.WriteAsync(data, 0, count);
                await wire.FlushAsync();
            }
            catch (IOException e)
            {
                await O(false, false);
                throw new ApiException(e, 151, "Cannot send data: " + ApiException.x(e));
            }
        }

        /// <summary>The certificate with its private key that a handle names (PFX file, or user/machine store).</summary>
        protected static X509Certificate2 LocalCertificate(CertificateHandle handle)
        {
            X509Certificate2Collection candidates = new X509Certificate2Collection();
            if (handle.n() == 2) candidates.Import(ByteSegmentFactory.FU(handle.A()), handle.M(), X509KeyStorageFlags.Exportable);
            else if (handle.n() == 0 || handle.n() == 1)
            {
                X509Store store = new X509Store(ByteSegmentFactory.FU(handle.A()), handle.n() == 1 ? StoreLocation.LocalMachine : StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadOnly);
                candidates.AddRange(store.Certificates);
                store.Close();
            }
            foreach (X509Certificate2 candidate in candidates)
            {
                if (candidate.HasPrivateKey && ByteBuffer.U(candidate.RawData, handle.GetEncoded())) return candidate;
            }
            throw new ApiException(282, "The certificate's private key is not available.");
        }

        /// <summary>Interrupt: closes the connection, so that the request in progress on it ends with its error.</summary>
        internal Task Interrupt()
        {
            interrupted = true;
            return O(false, false);
        }

        /// <summary>Closes the connection.</summary>
        internal Task O(bool graceful, bool fireEvent)
        {
            try { wire?.Dispose(); } catch (IOException) { }
            try { tcp?.Close(); } catch (SocketException) { }
            wire = null;
            tcp = null;
            read = null;
            return Task.FromResult(0);
        }

        /// <summary>Puts data back in front of what was received.</summary>
        internal Task Y(byte[] data, bool unused)
        {
            pending = Concat(data, 0, data?.Length ?? 0, pending);
            return Task.FromResult(0);
        }

        /// <summary>Reads one line (up to the line ending) directly, outside the data events.</summary>
        internal async Task<string> ReadLineAsync(string charset)
        {
            long start = Clock.D();
            while (true)
            {
                int at = IndexOf(pending, ComponentCore.H);
                if (at >= 0)
                {
                    byte[] line = ByteSegmentFactory.c(pending, 0, at);
                    pending = ByteSegmentFactory.c(pending, at + 2, pending.Length - at - 2);
                    return TextCodec.T(line, charset);
                }
                int got = await ReceiveAsync(100);
                if (got < 0)
                {
                    byte[] rest = pending;
                    pending = new byte[0];
                    return TextCodec.T(rest, charset);
                }
                if (got == 0 && readTimeoutSeconds > 0 && Clock.D() - start > readTimeoutSeconds * 1000L)
                {
                    await O(false, false);
                    throw new ApiException(201, "Timeout.");
                }
            }
        }

        /// <summary>
        /// One step of the receive side: hands on the next line or piece when data events are on,
        /// else waits a moment for data. While a response is read (TransferGate.W), no data for the
        /// timeout ends it with error 201.
        /// </summary>
        internal async Task jj()
        {
            if (wire == null) { await Task.Delay(10); return; }
            if (dataEnabled && await DeliverAsync(false)) return;
            int got = await ReceiveAsync(50);
            if (got < 0)
            {
                if (dataEnabled) await DeliverAsync(true);
                return;
            }
            if (got > 0)
            {
                lastActivity = Clock.D();
                if (dataEnabled) await DeliverAsync(false);
            }
            else if (Gate.Reading && readTimeoutSeconds > 0 && Clock.D() - lastActivity > readTimeoutSeconds * 1000L)
            {
                await O(false, false);
                throw new ApiException(201, "Timeout.");
            }
        }

        async Task<bool> DeliverAsync(bool closed)
        {
            if (pending.Length == 0) return false;
            byte[] unit;
            bool complete = false;
            if (lineMode && eol.Length > 0)
            {
                int at = IndexOf(pending, eol);
                if (at < 0)
                {
                    if (!closed) return false;
                    unit = pending;
                    pending = new byte[0];
                }
                else
                {
                    unit = ByteSegmentFactory.c(pending, 0, at);
                    pending = ByteSegmentFactory.c(pending, at + eol.Length, pending.Length - at - eol.Length);
                    complete = true;
                }
            }
            else
            {
                int max = Gate.Limit;
                int n = max > 0 ? Math.Min(max, pending.Length) : pending.Length;
                unit = ByteSegmentFactory.c(pending, 0, n);
                pending = ByteSegmentFactory.c(pending, n, pending.Length - n);
            }
            await FireDataIn(complete, unit.Length, unit);
            return true;
        }

        /// <summary>Waits at most waitMs for data: the byte count, 0 when none came, -1 when the connection closed.</summary>
        async Task<int> ReceiveAsync(int waitMs)
        {
            // The connection and the read are taken once: Interrupt may close them from another thread.
            Stream stream = wire;
            Task<int> reading = read;
            if (stream == null) return -1;
            if (reading == null)
            {
                readBuffer = readBuffer ?? new byte[16384];
                try { reading = stream.ReadAsync(readBuffer, 0, readBuffer.Length); }
                catch (Exception e) when (e is IOException || e is ObjectDisposedException) { reading = Task.FromResult(0); }
                read = reading;
            }
            if (!reading.IsCompleted && await Task.WhenAny(reading, Task.Delay(waitMs)) != reading) return 0;
            int n;
            try { n = await reading; }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException) { n = 0; }
            finally { read = null; }
            if (n <= 0)
            {
                await O(false, false);
                return -1;
            }
            pending = Concat(pending, 0, pending.Length, ByteSegmentFactory.c(readBuffer, 0, n));
            return n;
        }

        static byte[] Concat(byte[] a, int offset, int count, byte[] b)
        {
            byte[] r = new byte[count + b.Length];
            Buffer.BlockCopy(a ?? new byte[0], offset, r, 0, count);
            Buffer.BlockCopy(b, 0, r, count, b.Length);
            return r;
        }

        static int IndexOf(byte[] data, byte[] what)
        {
            for (int i = 0; i + what.Length <= data.Length; i++)
            {
                int k = 0;
                while (k < what.Length && data[i + k] == what[k]) k++;
                if (k == what.Length) return i;
            }
            return -1;
        }
    }
}
