using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace CloudStorage
{
    /// <summary>A listening TCP socket on a local address: started, stopped, and whether it listens.</summary>
    internal abstract partial class LocalListener
    {
        protected TcpListener socket;
        internal string localHost = "localhost";
        internal int localPort;
        internal bool listening;

        /// <summary>It listens.</summary>
        public bool k() => listening;

        /// <summary>Starts listening on localHost:localPort (0: any free port).</summary>
        internal void Start()
        {
            IPAddress address;
            if (!IPAddress.TryParse(localHost, out address))
                address = ByteSegmentFactory.cp(localHost, "localhost") ? IPAddress.Loopback : Array.Find(Dns.GetHostAddresses(localHost), a => a.AddressFamily == AddressFamily.InterNetwork);
            socket = new TcpListener(address, localPort);
            try { socket.Start(); }
            catch (SocketException e) { socket = null; throw new ApiException(e, (int)e.SocketErrorCode, "Cannot listen on " + localHost + ":" + localPort + ": " + e.Message); }
            localPort = ((IPEndPoint)socket.LocalEndpoint).Port;
            listening = true;
        }

        /// <summary>Stops listening and drops the connections.</summary>
        public virtual Task E()
        {
            listening = false;
            socket?.Stop();
            socket = null;
            return Task.FromResult(0);
        }
    }

    /// <summary>One accepted connection: the received data goes to its server (line by line while in line mode).</summary>
    internal partial class ServerConnection : HttpProxyTunnel
    {
        /// <summary>The connection id.</summary>
        internal readonly string w;
        internal readonly LocalListener server;

        internal ServerConnection(LocalListener server, Socket socket, object state, string name) : base(null, state)
        {
            this.server = server;
            w = name;
            Attach(socket);
        }

        internal override Task FireDataIn(bool isFinal, int size, byte[] data) { received++; return server.OnData(this, data, isFinal); }
    }

    /// <summary>
    /// The small web server of the OAuth client: it listens on the loopback address, reads each
    /// request (line by line, then the body) through its HttpConnection, and hands the request's
    /// URL and body to the OAuth client (cq), which answers through O and r.
    /// </summary>
    internal sealed class zT : LocalListener
    {
        private readonly TransportBase owner;
        private readonly Dictionary<string, ServerConnection> connections = new Dictionary<string, ServerConnection>();
        private bool ssl;
        private int nextId;

        internal zT(TransportBase owner) : base(null, null) { this.owner = owner; }

        /// <summary>The port it listens on.</summary>
        public int jP() => localPort;
        /// <summary>It listens.</summary>
        public bool F() => listening;
        /// <summary>Starts (true) or stops taking requests.</summary>
        public void k(bool active) => listening = active && socket != null;
        /// <summary>It serves https.</summary>
        public bool BC() => ssl;

        /// <summary>One step: accepts a waiting client, and moves each connection's data on.</summary>
        public new async Task jj()
        {
            if (socket != null && listening && socket.Pending())
            {
                Socket client = socket.AcceptSocket();
                string id = (++nextId).ToString();
                HttpConnection c = new HttpConnection(this, client, null, id);
                await c.Jo(true);
                connections[id] = c;
                await owner.FireConnected(ThreadWaiter.L(client), ThreadWaiter.u(client));
            }
            foreach (ServerConnection c in new List<ServerConnection>(connections.Values))
            {
                if (c.jt()) await c.jj();
                if (!c.jt()) await Drop(c);
            }
            if (connections.Count == 0) await Task.Delay(10);
        }

        internal override Task OnData(ServerConnection c, byte[] data, bool isLine) => ((HttpConnection)c).ProcessDataAsync(data, true);

        /// <summary>A request arrived: its URL (or "/" and the body) goes to the OAuth client.</summary>
        internal Task D(string connectionId, string rawUrl, string query) => owner.cq(connectionId, rawUrl, query);

        /// <summary>Sends data to a connection.</summary>
        public async Task O(string connectionId, byte[] data)
        {
            ServerConnection c;
            if (!connections.TryGetValue(connectionId, out c)) throw new ApiException(126, "Invalid connectionID.");
            await c.Bk(data.Length, data);
        }

        /// <summary>Closes a connection.</summary>
        public async Task r(string connectionId)
        {
            ServerConnection c;
            if (connections.TryGetValue(connectionId, out c)) await Drop(c);
        }

        async Task Drop(ServerConnection c)
        {
            connections.Remove(c.w);
            string address = c.remoteAddress;
            int port = c.remotePort;
            await c.O(false, false);
            await owner.FireDisconnected(port, address);
        }

        public override async Task E()
        {
            foreach (ServerConnection c in new List<ServerConnection>(connections.Values)) await Drop(c);
            await base.E();
        }
    }
}
