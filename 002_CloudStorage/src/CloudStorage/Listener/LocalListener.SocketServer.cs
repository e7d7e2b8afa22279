using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace CloudStorage
{
    /// <summary>
    /// The server side of the listener that SocketServer builds on: it stands on the connection class
    /// (HttpProxyTunnel), so the settings a server hands to each accepted connection are read from the
    /// same members. Activating listens and accepts in the background; each client is offered to
    /// CanAcceptConnection and AcceptSocketAsync, and closed when refused.
    /// </summary>
    internal abstract partial class LocalListener : HttpProxyTunnel
    {
        /// <summary>The lock of the connection table and lists.</summary>
        internal readonly object bcm = new object();
        internal readonly CharsetCodec bch = new CharsetCodec();
        /// <summary>Flags SocketServer resets with its defaults.</summary>
        internal bool m, git;
        internal bool sslEnabled;
        private readonly List<ServerConnection> open = new List<ServerConnection>();

        protected LocalListener() : base(null, null) { }
        protected LocalListener(object owner, object context) : base(owner, context) { }

        /// <summary>The charset connections decode and encode text with.</summary>
        internal string bcn => charset;
        /// <summary>The SSL provider (1: the platform's).</summary>
        internal int bve => sslProvider;
        /// <summary>No connection of an earlier activation is still open.</summary>
        internal bool G { get { lock (open) return open.Count == 0; } }

        /// <summary>The server uses SSL.</summary>
        public bool BC() => sslEnabled;

        /// <summary>TLS 1.3 through the platform: Windows from build 20348 on.</summary>
        internal static bool vQ() => ComponentCore.s() && Environment.OSVersion.Version.Build >= 20348;

        /// <summary>Data from a connection: a SocketServer's goes to its DataIn (PostDataAsync).</summary>
        internal virtual Task OnData(ServerConnection c, byte[] data, bool isLine) => c.listenerOwner is SocketServer s ? s.PostDataAsync(c.w, data, isLine) : Task.FromResult(0);

        public virtual void SetActive(bool active) => TaskHelper.k(ActivateAsync(active));

        /// <summary>Starts listening and accepting (true), or stops and closes the connections it made.</summary>
        public virtual async Task ActivateAsync(bool active)
        {
            if (active)
            {
                if (listening) return;
                Start();
                TaskObserver.F(AcceptLoopAsync(socket));
                return;
            }
            listening = false;
            socket?.Stop();
            socket = null;
            List<ServerConnection> connections;
            lock (open) connections = new List<ServerConnection>(open);
            foreach (ServerConnection c in connections) await c.O(false, false);
        }

        private async Task AcceptLoopAsync(System.Net.Sockets.TcpListener listener)
        {
            while (listening && socket == listener)
            {
                Socket client;
                try { client = await listener.AcceptSocketAsync(); }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is InvalidOperationException) { return; }
                bool accepted = false;
                try { accepted = CanAcceptConnection() && await AcceptSocketAsync(client); }
                catch (ApiException e) { FireError(e.c(), e.J()); }
                if (!accepted) client.Close();
            }
        }

        internal void Track(ServerConnection c, bool add)
        {
            lock (open) { if (add) open.Add(c); else open.Remove(c); }
        }

        protected internal virtual bool CanAcceptConnection() => true;
        protected internal virtual Task<bool> AcceptSocketAsync(Socket socket) => Task.FromResult(false);
        public virtual Task ResetDefaultsAsync() => Task.FromResult(0);
        /// <summary>A setting no server handles: nothing to read or store.</summary>
        protected internal virtual Task<string> ProcessCommandAsync(CommandRequest request) => Task.FromResult("");
        public virtual void FireError(int code, string description) { }
    }

    /// <summary>What an accepted connection of a SocketServer does: connect, serve, report, close.</summary>
    internal partial class ServerConnection
    {
        private ServerOptions options;
        /// <summary>The cipher suites this connection offers (SSLEnabledCipherSuites per connection).</summary>
        private string cipherSuites = "*";
        /// <summary>Pieces of data received (the idle timeout counts from the last).</summary>
        internal int received;

        internal void JV(ServerOptions value) => options = value;
        internal new string D() => cipherSuites;
        internal new void W(string value) => cipherSuites = value ?? "";

        /// <summary>
        /// With graceful set: the session. The server hears of the connection (Connected), its data is
        /// handed on until the client leaves or the idle timeout passes, then the connection closes and
        /// the server hears of it (Disconnected). Without: closes now; the session then ends.
        /// </summary>
        internal new async Task O(bool graceful, bool fireEvent)
        {
            SocketServer owner = listenerOwner as SocketServer;
            if (graceful && owner != null)
            {
                server.Track(this, true);
                if (server.BC())
                {
                    // SSL: the framework's SslStream answers the client with the server's certificate.
                    try
                    {
                        SslStream ssl = new SslStream(wire, false);
                        await ssl.AuthenticateAsServerAsync(LocalCertificate(ww()), false, (SslProtocols)(wQ() & (192 | 768 | 3072)), false);
                        wire = ssl;
                    }
                    catch (Exception e) when (e is AuthenticationException || e is IOException || e is ApiException || e is CryptographicException)
                    {
                        await base.O(false, false);
                        server.Track(this, false);
                        await owner.RemoveConnectionAsync(w, e is ApiException a ? a.c() : 270, "SSL handshake failed: " + ApiException.x(e));
                        return;
                    }
                }
                await Jo(true);
                await owner.RemoveConnectionAsync(w, 0, "");
                long last = Clock.D();
                while (jt())
                {
                    int before = received;
                    try { await jj(); }
                    catch (ApiException e) { owner.ReportErrorObject(w, e.c(), e.J()); break; }
                    if (received != before) last = Clock.D();
                    else if (dP() > 0 && Clock.D() - last > dP() * 1000L) break;
                }
                await base.O(false, false);
                server.Track(this, false);
                await owner.DropConnectionAsync(w, 0, "");
                return;
            }
            await base.O(graceful, fireEvent);
        }
    }

    /// <summary>The server-wide options handed to each connection (SocketServer.ServerConfig).</summary>
    internal sealed class ServerOptions { }
}
