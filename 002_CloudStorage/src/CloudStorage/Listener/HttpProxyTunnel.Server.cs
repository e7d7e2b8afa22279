using System.IO;
using System.Net.Security;
using System.Threading.Tasks;

namespace CloudStorage
{
    /// <summary>
    /// The connection settings a server (SocketServer) keeps and copies into each connection it
    /// accepts, each as a setter and the getter the server reads it back with, and the per-connection
    /// operations SocketServer calls by connection id.
    /// </summary>
    internal partial class HttpProxyTunnel
    {
        internal object listenerOwner;
        internal int buk = 2048;
        private bool enabled, linger, keepAlive, sslClientMode, useInternalSsl;
        private int idleTimeout, defaultTimeout, maxLineLength = 2048, receiveBufferSize, sendBufferSize, sslCipherStrength, sslSecurityFlags, sslEnabledProtocols = 3072;
        private int lingerTime, tcpNoDelay, sendTimeout, socketOptions, reuseFlags, handshakeFlags, sslFlags, sslRecordSize, sslMode, sslRenegotiation, sslSessionFlags, sslVersions, ticketFlags, sslLogFlags, fM, fW, fA;
        private string fE = "", culture = "", uiCulture = "", sslCipherSuites = "*", sslProviderName = "", connectionName = "", fz = "";
        private bool fcc;
        private int authMode = 3;

        /// <summary>
        /// The owning server is held as a plain object.
        /// </summary>
        internal void cK(object server) => listenerOwner = server;
        internal void F(bool value) => fcc = value;
        internal void M(int value) => defaultTimeout = value;
        internal int M() => defaultTimeout;
        internal void W(int value) => fW = value;
        internal void Fe(int value) => maxLineLength = value;
        internal void Fp(bool value) => linger = value;
        internal bool tD() => linger;
        internal void FV(int value) => lingerTime = value;
        internal int tQ() => lingerTime;
        internal void Fu(int value) => tcpNoDelay = value;
        internal int tu() => tcpNoDelay;
        internal void hZ(bool value) => keepAlive = value;
        internal bool js() => keepAlive;
        internal void Fb(int value) => sendBufferSize = value;
        internal int tn() => sendBufferSize;
        internal void Ft(int value) => receiveBufferSize = value;
        internal int tl() => receiveBufferSize;
        internal void cV(int value) => sendTimeout = value;
        internal int BQ() => sendTimeout;
        internal void FM(int value) => socketOptions = value;
        internal int tj() => socketOptions;
        /// <summary>
        /// These string setters store "" for null, so the matching getters never return null.
        /// </summary>
        internal void E(string value) => fE = value ?? "";
        internal string U() => fE;
        internal void l(string value) => charset = value;
        internal void L(string value) => culture = value ?? "";
        internal string jl() => culture;
        internal void q(string value) => uiCulture = value ?? "";
        internal string jN() => uiCulture;
        internal void Fl(int value) => reuseFlags = value;
        internal int tf() => reuseFlags;
        internal void p(object root) => syncRoot = root;
        internal object n() => syncRoot;
        internal void Jy(int value) => handshakeFlags = value;
        internal int wv() => handshakeFlags;
        internal void JI(int value) => sslCipherStrength = value;
        internal int wD() => sslCipherStrength;
        internal void JN(string value) => sslCipherSuites = value ?? "";
        internal string wx() => sslCipherSuites;
        internal void Jp(int value) => sslEnabledProtocols = value;
        internal int wQ() => sslEnabledProtocols;
        internal void cc(int value) => sslFlags = value;
        internal int g() => sslFlags;
        internal void cs(int value) => sslRecordSize = value;
        internal int cs() => sslRecordSize;
        /// <summary>
        /// z(int) sets the SSL mode, read back by r(), while z() returns the value cJ stores.
        /// </summary>
        internal void z(int value) => sslMode = value;
        internal int r() => sslMode;
        internal void JA(int value) => sslSecurityFlags = value;
        internal int wu() => sslSecurityFlags;
        internal void cG(int value) => sslRenegotiation = value;
        internal int BH() => sslRenegotiation;
        internal void cR(int value) => authMode = value;
        internal int By() => authMode;
        internal void cX(bool value) => sslClientMode = value;
        internal bool BP() => sslClientMode;
        internal void cJ(string value) => fz = value ?? "";
        internal string z() => fz;
        internal void cF(int value) => sslSessionFlags = value;
        internal int Bk() => sslSessionFlags;
        internal void co(bool value) => useInternalSsl = value;
        internal bool Bo() => useInternalSsl;
        internal void cz(int value) => sslVersions = value;
        internal int BM() => sslVersions;
        internal void y(int value) => ticketFlags = value;
        internal int S() => ticketFlags;
        internal void cy(int value) => sslLogFlags = value;
        internal int BB() => sslLogFlags;
        internal void cp(int value) => fM = value;
        internal int Bi() => fM;
        internal void cA(int value) => fA = value;
        internal int BD() => fA;
        /// <summary>The SSL provider by name ("Platform" 1, "Internal" 2, else automatic 0).</summary>
        internal void Je(string value)
        {
            sslProviderName = value ?? "";
            // Any other name, "" included, selects 0.
            sslProvider = ByteSegmentFactory.cp(sslProviderName, "Platform") ? 1 : ByteSegmentFactory.cp(sslProviderName, "Internal") ? 2 : 0;
        }
        internal string wS() => sslProviderName;

        /// <summary>Cipher suites for a server: the framework's SslStream chooses them, so the list is only kept.</summary>
        internal static void S(bool internalProvider, string cipherSuites) { }

        /// <summary>Connection timeout (seconds a read may wait) and the idle timeout (seconds without data).</summary>
        internal void hY(int seconds) => readTimeoutSeconds = seconds;
        internal int jV() => readTimeoutSeconds;
        /// <summary>
        /// Both only store the seconds and return a completed task; nothing here acts on an open
        /// stream.
        /// </summary>
        internal Task Jc(int seconds) { readTimeoutSeconds = seconds; return Task.FromResult(0); }
        internal Task FQ(int seconds) { readTimeoutSeconds = seconds; return Task.FromResult(0); }
        internal void k(int seconds) => idleTimeout = seconds;
        internal int dP() => idleTimeout;
        /// <summary>
        /// Virtual so a derived class can act on the value; the base only stores it.
        /// </summary>
        internal virtual Task ApplyIdleTimeoutAsync(int seconds) { idleTimeout = seconds; return Task.FromResult(0); }

        /// <summary>Whether the component is enabled (held for the connection); data events are Jo/Bg.</summary>
        public virtual void SetEnabled(bool value) => enabled = value;
        public virtual bool GetEnabled() => enabled;
        internal Task Bg() => Jo(true);

        internal Task Fc(string name) { connectionName = name ?? ""; return Task.FromResult(0); }
        /// <summary>
        /// Both send the whole array; a null array throws at data.Length.
        /// </summary>
        internal Task Fy(byte[] data) => Bk(data.Length, data);
        internal Task Jb(byte[] data) => Bk(data.Length, data);
        /// <summary>
        /// Sends count bytes starting at offset, passed through ByteSegmentFactory.c before Bk.
        /// </summary>
        internal Task B(byte[] buffer, int offset, int count) => Bk(count, ByteSegmentFactory.c(buffer, offset, count));
        internal Task FF(ConnectionSettings content) => FJ(content);
        /// <summary>Sends what the stream holds.</summary>
        internal async Task FJ(ConnectionSettings content)
        {
            // The whole content is buffered in memory and sent in one Bk call.
            MemoryStream copy = new MemoryStream();
            await content.CopyToAsync(copy);
            await Bk((int)copy.Length, copy.ToArray());
        }
        /// <summary>
        /// Does nothing when no stream is attached.
        /// </summary>
        internal async Task tk() { if (wire != null) await wire.FlushAsync(); }
        /// <summary>
        /// wz and hR both close without the graceful flag, while hQ passes it on; the second
        /// argument to O is always false here.
        /// </summary>
        internal Task wz() => O(false, false);
        internal Task hQ(bool graceful) => O(graceful, false);
        internal Task hR() => O(false, false);

        /// <summary>What was negotiated on an SSL connection ("" on a plain one).</summary>
        protected internal virtual Task<string> P(CommandRequest request)
        {
            // A connection whose wire is not an SslStream returns "" for every name.
            SslStream ssl = wire as SslStream;
            string value = "";
            if (ssl != null)
            {
                // Names are tested in order. An unmatched name gets protocol, cipher and hash
                // joined by spaces, e.g. "Tls12 Aes256 Sha384".
                if (request.F("SSLNegotiatedVersion")) value = ssl.SslProtocol.ToString();
                else if (request.F("SSLNegotiatedCipher") || request.F("SSLNegotiatedCipherEncAlg")) value = ssl.CipherAlgorithm.ToString();
                else if (request.F("SSLNegotiatedKeySize")) value = ssl.CipherStrength.ToString();
                else if (request.F("SSLNegotiatedKeyExchange")) value = ssl.KeyExchangeAlgorithm.ToString();
                else if (request.F("SSLNegotiatedKeyExchangeSize")) value = ssl.KeyExchangeStrength.ToString();
                else value = ssl.SslProtocol + " " + ssl.CipherAlgorithm + " " + ssl.HashAlgorithm;
            }
            return Task.FromResult(value);
        }
    }
}
