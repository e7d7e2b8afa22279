using System;
using System.Collections;
using System.Runtime.InteropServices;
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
        /// <summary>Protocol log level.</summary>
        internal int bkf = 1;
        /// <summary>Sets the socket options (reuse of the local address: none to set for a client socket).</summary>
        public void L(bool reuse) { }
        /// <summary>One step: waits a moment for replies.</summary>
        public Task jj() => SendRequestAsync(50);
        /// <summary>Drops replies to an earlier query still waiting in the socket.</summary>
        public void dw()
        {
            if (receive != null && receive.IsCompleted) receive = null;
            while (receive == null && socket != null && socket.Available > 0) { IPEndPoint from = null; socket.Receive(ref from); }
        }
        /// <summary>Reports an error that happened while handling a reply.</summary>
        public void B(ApiException error) => FireError(error.c(), error.J());
        public virtual Task ExchangeAsync() => Task.FromResult(0);
        /// <summary>Waits at most ms for replies on the socket.</summary>
        internal virtual Task SendRequestAsync(int ms) => hC(ms);
        protected internal virtual Task<string> ProcessRequestAsync(CommandRequest request) => Task.FromResult("");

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

        /// <summary>Queries name (of type) through the Windows DNS API; each record's fields go to callback.</summary>
        public static void I(string name, int type, nsoftware.Sys.Internal.Public.CDNSAPIDLL.DNSEntryCallback callback)
        {
            IntPtr list;
            int status = nsoftware.Sys.Internal.Public.CDNSAPIDLL.DnsQuery(name, (ushort)type, 0, IntPtr.Zero, out list, IntPtr.Zero);
            if (status != 0) throw new ApiException(status, "DnsQuery failed with error " + status + ".");
            try
            {
                for (IntPtr r = list; r != IntPtr.Zero; r = System.Runtime.InteropServices.Marshal.ReadIntPtr(r))
                {
                    int ptr = IntPtr.Size;
                    string owner = System.Runtime.InteropServices.Marshal.PtrToStringUni(System.Runtime.InteropServices.Marshal.ReadIntPtr(r, ptr));
                    int rtype = (ushort)System.Runtime.InteropServices.Marshal.ReadInt16(r, 2 * ptr);
                    int length = (ushort)System.Runtime.InteropServices.Marshal.ReadInt16(r, 2 * ptr + 2);
                    int flags = System.Runtime.InteropServices.Marshal.ReadInt32(r, 2 * ptr + 4);
                    int ttl = System.Runtime.InteropServices.Marshal.ReadInt32(r, 2 * ptr + 8);
                    IntPtr data = r + 2 * ptr + 16;
                    System.Collections.ArrayList fields = new System.Collections.ArrayList();
                    switch (rtype)
                    {
                        case 1: fields.Add(new[] { "address", new IPAddress(BitConverter.GetBytes(System.Runtime.InteropServices.Marshal.ReadInt32(data))).ToString() }); break;
                        case 2: fields.Add(new[] { "nsdname", System.Runtime.InteropServices.Marshal.PtrToStringUni(System.Runtime.InteropServices.Marshal.ReadIntPtr(data)) }); break;
                        case 5: fields.Add(new[] { "cname", System.Runtime.InteropServices.Marshal.PtrToStringUni(System.Runtime.InteropServices.Marshal.ReadIntPtr(data)) }); break;
                        case 12: fields.Add(new[] { "ptrdname", System.Runtime.InteropServices.Marshal.PtrToStringUni(System.Runtime.InteropServices.Marshal.ReadIntPtr(data)) }); break;
                        case 15:
                            fields.Add(new[] { "preference", ((ushort)System.Runtime.InteropServices.Marshal.ReadInt16(data, ptr)).ToString() });
                            fields.Add(new[] { "exchange", System.Runtime.InteropServices.Marshal.PtrToStringUni(System.Runtime.InteropServices.Marshal.ReadIntPtr(data)) });
                            break;
                        case 28:
                            byte[] v6 = new byte[16];
                            System.Runtime.InteropServices.Marshal.Copy(data, v6, 0, 16);
                            fields.Add(new[] { "address", new IPAddress(v6).ToString() });
                            break;
                        default:
                            byte[] raw = new byte[length];
                            System.Runtime.InteropServices.Marshal.Copy(data, raw, 0, length);
                            fields.Add(new[] { "data", CertificateUtils.FD(raw) });
                            break;
                    }
                    string section = (flags & 3) == 2 ? "authority" : (flags & 3) == 3 ? "additional" : "answer";
                    string[] first = (string[])fields[0];
                    callback(owner, rtype, ttl, length, section, first[0], first[1], fields);
                }
            }
            finally
            {
                nsoftware.Sys.Internal.Public.CDNSAPIDLL.DnsRecordListFree(list, 1);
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

namespace nsoftware.Sys.Internal.Public
{
    /// <summary>The Windows DNS API (dnsapi.dll), as the DNS client uses it.</summary>
    public static class CDNSAPIDLL
    {
        /// <summary>One record: owner name, type, TTL, data length, section, a field and its value, and all its fields (string[] name/value pairs).</summary>
        public delegate void DNSEntryCallback(string name, int recordType, int ttl, int dataLength, string section, string field, string value, ArrayList fields);

        [DllImport("dnsapi.dll", EntryPoint = "DnsQuery_W", CharSet = CharSet.Unicode)]
        internal static extern int DnsQuery(string name, ushort type, uint options, IntPtr extra, out IntPtr results, IntPtr reserved);
        [DllImport("dnsapi.dll")]
        internal static extern void DnsRecordListFree(IntPtr list, int freeType);
    }
}
