using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace CloudStorage
{
    /// <summary>
    /// The UDP side of the DNS clients: the server (host TJ/ke, port TX), the timeout (hY, blx
    /// seconds), opening the socket (g), sending a query (H) and waiting for replies (hC), each
    /// reply going to ParseResponseAsync.
    /// </summary>
    internal abstract class DnsClientBase : ComponentCore
    {
        /// <summary>Lock of the waiting state.</summary>
        internal readonly object bcm = new object();
        /// <summary>Timeout in seconds, and the milliseconds of one.</summary>
        internal int blx, blz = 1000;
        internal string remoteHost = "";
        internal int remotePort = 53;
        private UdpClient socket;
        private Task<UdpReceiveResult> receive;

        protected DnsClientBase(object owner, object context) : base(owner, context) { }

        public abstract Task InitializeAsync();
        protected internal abstract Task RefreshAsync();
        public abstract Task ParseResponseAsync(byte[] data, string remoteHost, int remotePort);
        public abstract void FireError(int code, string description);

        public void hY(int seconds) => blx = seconds;
        internal int jV() => blx;
        public void TJ(string host) => remoteHost = host ?? "";
        public void TX(int port) => remotePort = port;
        public string ke() => remoteHost;
        public int kM() => remotePort;

        /// <summary>The socket is open.</summary>
        public bool D() => socket != null;

        /// <summary>Opens (true) or closes the socket.</summary>
        public Task g(bool active)
        {
            if (active && socket == null)
            {
                socket = new UdpClient(new IPEndPoint(IPAddress.Any, 0));
            }
            else if (!active && socket != null)
            {
                socket.Close();
                socket = null;
                receive = null;
            }
            return Task.FromResult(0);
        }

        /// <summary>Sends a datagram to the server.</summary>
        public async Task H(byte[] data)
        {
            if (socket == null) await g(true);
            IPAddress address;
            if (!IPAddress.TryParse(remoteHost, out address))
            {
                IPAddress[] found;
                try { found = await System.Net.Dns.GetHostAddressesAsync(remoteHost); }
                catch (SocketException e) { throw new ApiException(e, (int)e.SocketErrorCode, "Cannot resolve " + remoteHost + ": " + e.Message); }
                address = Array.Find(found, a => a.AddressFamily == AddressFamily.InterNetwork) ?? found[0];
            }
            try { await socket.SendAsync(data, data.Length, new IPEndPoint(address, remotePort)); }
            catch (SocketException e) { throw new ApiException(e, (int)e.SocketErrorCode, "Cannot send the query: " + e.Message); }
        }

        /// <summary>Waits at most ms for a reply and hands it to ParseResponseAsync.</summary>
        public async Task hC(int ms)
        {
            if (socket == null) return;
            if (receive == null) receive = socket.ReceiveAsync();
            if (await Task.WhenAny(receive, Task.Delay(Math.Max(1, ms))) != receive) return;
            UdpReceiveResult result;
            try { result = await receive; }
            catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
            {
                receive = null;
                FireError(e is SocketException s ? (int)s.SocketErrorCode : 0, e.Message);
                return;
            }
            receive = null;
            await ParseResponseAsync(result.Buffer, result.RemoteEndPoint.Address.ToString(), result.RemoteEndPoint.Port);
        }
    }

    /// <summary>A name (or other text) built from pieces.</summary>
    internal sealed class ProtocolLog
    {
        private readonly StringBuilder text = new StringBuilder();
        public int r() => text.Length;
        public void eh(char c) => text.Append(c);
        public void eh(string s) => text.Append(s);
        public void Append(string s) => text.Append(s);
        public string D() => text.ToString();
        public string GetString() => text.ToString();
        /// <summary>Keeps the first length characters.</summary>
        public void D(int length) => text.Length = Math.Min(length, text.Length);
    }

    /// <summary>The system's DNS server on Windows: from the registry, or from the network adapters.</summary>
    internal static class NativeDnsApi
    {
        /// <summary>The NameServer (else DhcpNameServer) value of the key under HKEY_LOCAL_MACHINE ("" when none).</summary>
        public static string A(string key)
        {
            using (Microsoft.Win32.RegistryKey k = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(key))
            {
                if (k == null) return "";
                string value = (k.GetValue("NameServer") as string ?? "").Trim();
                if (value.Length == 0) value = (k.GetValue("DhcpNameServer") as string ?? "").Trim();
                return value;
            }
        }

        /// <summary>The first IPv4 DNS server of an adapter that is up (null when none).</summary>
        public static string B()
        {
            foreach (NetworkInterface n in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (n.OperationalStatus != OperationalStatus.Up) continue;
                foreach (IPAddress a in n.GetIPProperties().DnsAddresses)
                    if (a.AddressFamily == AddressFamily.InterNetwork) return a.ToString();
            }
            return null;
        }
    }
}
