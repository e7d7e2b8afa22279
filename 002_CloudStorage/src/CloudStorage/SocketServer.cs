/*
 * Runs a socket server that screens each incoming socket against a connection cap and the blocked
 * and allowed client lists, then copies the server's settings onto a new connection object that
 * runs on its own background thread. A ServerLogger owner is given the accept flag and can read or
 * change it before the decision is final. Connections are keyed by a string built from the socket
 * hash and Clock.D(), and the methods that forward to a single connection resolve that key through
 * GetConnection. A text command interface reads and writes the same settings by name. Teardown
 * coordinates through the Connections map, the PendingRemovals bag and the isDisconnecting flag,
 * with the bcm lock guarding several of these reads and writes.
 */
using CloudStorage;
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace CloudStorage
{
    /// <summary>
    /// Builds on LocalListener and overrides activation, command handling, the accept hook and the
    /// idle timeout, so that each accepted socket becomes a connection object tracked by id.
    /// </summary>
    class SocketServer : LocalListener
    {
        /// <summary>
        /// Checked against Connections.Count in CanAcceptConnection and AcceptSocketAsync. With the
        /// default of 100000 and 100000 tracked connections, the next socket is refused before
        /// either client list is consulted. GetMaxConnections and SetMaxConnections go through bcm,
        /// while the accept path reads the field directly.
        /// </summary>
        protected internal int MaxConnections = 100000;

        /// <summary>
        /// Re-entry guard for DisconnectAllAsync. A second call made while one is running returns
        /// at once instead of starting another teardown pass. It is cleared in a finally block, so
        /// a pass that throws does not leave it stuck.
        /// </summary>
        private bool isDisconnecting = false;

        /// <summary>
        /// Stored here and copied onto each new connection through SetEnabled at accept time.
        /// Changing it later does not reach connections that are already running.
        /// </summary>
        protected internal bool IsEnabled = false;

        /// <summary>
        /// Set by the constructor only when the owner is an EventListener. ForwardLine,
        /// ForwardEvent and ForwardDetailedEvent do nothing while it is null.
        /// </summary>
        protected internal EventListener Listener = null;

        /// <summary>
        /// Handed to each connection that CreateConnection builds, through JV. InitializeDefaults
        /// replaces it with a fresh instance.
        /// </summary>
        protected internal ServerOptions ServerConfig = new ServerOptions();

        /// <summary>
        /// Read and written by the PreferredDHGroupBits command and copied into each new
        /// connection's buk field, so a change affects only connections accepted afterwards.
        /// </summary>
        private int preferredDhGroupBits = 2048;

        /// <summary>
        /// Maps connection id strings to connection objects. DisconnectAllAsync and
        /// ApplyIdleTimeoutAsync walk it, and GetConnection reads it under bcm.
        /// </summary>
        public ConcurrentDictionary<object, object> Connections = new ConcurrentDictionary<object, object>();

        /// <summary>
        /// Receives the ids of connections that RemoveConnectionAsync reports with code 0.
        /// DisconnectAllAsync waits for this bag to catch up with the Connections map before it
        /// closes the rest.
        /// </summary>
        public ConcurrentBag<object> PendingRemovals = new ConcurrentBag<object>();

        /// <summary>
        /// Passed to each new connection through Fs at accept time.
        /// </summary>
        private byte[] defaultBuffer = ComponentCore.bbs;

        /// <summary>
        /// Passed to each new connection through cl at accept time.
        /// </summary>
        private bool recordingEnabled = false;

        /// <summary>
        /// Handed to each new connection through hY. Setting it through SetConnectionTimeout also
        /// informs ConnectionTracker.
        /// </summary>
        private int connectionTimeout = 0;

        /// <summary>
        /// Handed to each new connection through M, and exposed by the DefaultConnectionTimeout
        /// command.
        /// </summary>
        private int defaultConnectionTimeout = 0;

        /// <summary>
        /// Shared by the MaxLineLength and DefaultMaxLineLength commands and passed to each new
        /// connection through Fe.
        /// </summary>
        private int maxLineLength = 2048;

        /// <summary>
        /// Passed to each new connection through k and exposed by the DefaultIdleTimeout command.
        /// </summary>
        private int defaultIdleTimeout = 0;

        /// <summary>
        /// A value of null, exactly "*", or only whitespace makes IsClientAllowed accept any
        /// address without splitting the list.
        /// </summary>
        private string allowedClients = "*";

        /// <summary>
        /// Comma-separated entries checked by IsClientBlocked. Reads and writes of this field go
        /// through bcm.
        /// </summary>
        private string blockedClients = "";

        /// <summary>
        /// Set only when the constructor's owner is a ServerLogger. Each logging and notification
        /// method checks it for null first, so without such an owner those events go nowhere.
        /// </summary>
        private ServerLogger logger = null;

        /// <summary>
        /// The owner can be both a ServerLogger and an EventListener, and each role is taken up
        /// independently. InitializeDefaults assigns neither logger nor Listener, so both survive
        /// ResetDefaultsAsync.
        /// </summary>
        public SocketServer(object owner, object context) : base(owner, context)
        {
            if (owner is ServerLogger)
            {
                logger = (ServerLogger)owner;
            }
            InitializeDefaults();
            if (owner is EventListener)
            {
                Listener = (EventListener)owner;
                cX(false);
                // An ApiException from cR(3) is swallowed, so a server built with an EventListener
                // owner still finishes construction.
                try
                {
                    cR(3);
                }
                catch (ApiException)
                {
                }
            }
        }

        /// <summary>
        /// Re-runs the same defaults the constructor applies. It contains no await, so it completes
        /// synchronously.
        /// </summary>
        public async override Task ResetDefaultsAsync()
        {
            InitializeDefaults();
        }

        /// <summary>
        /// Returns the server to its starting values. Connections and PendingRemovals are replaced
        /// with empty collections, so ids registered earlier are no longer found by GetConnection.
        /// Fields it does not assign keep whatever they held: allowedClients, blockedClients,
        /// defaultIdleTimeout, logger and Listener.
        /// </summary>
        private void InitializeDefaults()
        {
            MaxConnections = 100000;
            isDisconnecting = false;
            IsEnabled = false;
            ServerConfig = new ServerOptions();
            co(false);
            // Jp is the same setter the SSLEnabledProtocols command writes through, so 3072 is
            // that command's starting value.
            Jp(3072);
            preferredDhGroupBits = 2048;
            Connections = new ConcurrentDictionary<object, object>();
            PendingRemovals = new ConcurrentBag<object>();
            defaultBuffer = ComponentCore.bbs;
            recordingEnabled = false;
            connectionTimeout = 0;
            defaultConnectionTimeout = 0;
            maxLineLength = 2048;
            hY(0);
            // Ft(65536) and Fb(16384) run only when SystemVersion.T() is 6 or more. For a lower
            // result, those settings keep what they had.
            if (!(SystemVersion.T() < 6))
            {
                Ft(65536);
                Fb(16384);
            }
            m = false;
            git = true;
        }

        /// <summary>
        /// Switching the server on while G is false starts DisconnectAllAsync without awaiting it,
        /// and hands that task to TaskObserver.F. The new state is then passed to the base class
        /// either way.
        /// </summary>
        public override void SetActive(bool active)
        {
            if (active && !G)
            {
                TaskObserver.F(DisconnectAllAsync());
            }
            base.SetActive(active);
        }

        /// <summary>
        /// This method and the forwarding methods below resolve the id with GetConnection first. An
        /// unknown id therefore raises ApiException 126 before any connection is touched.
        /// </summary>
        public async virtual Task SetConnectionNameAsync(object connectionId, string name)
        {
            await GetConnection(connectionId).Fc(name);
        }

        public async Task ApplyConnectionSettingAsync(object connectionId, ConnectionSettings settings)
        {
            await GetConnection(connectionId).FF(settings);
        }

        /// <summary>
        /// Writes the bytes through Fy, the same call WriteLineAsync ends in.
        /// </summary>
        public async Task WriteBytesAsync(object connectionId, byte[] data)
        {
            await GetConnection(connectionId).Fy(data);
        }

        /// <summary>
        /// Feeds bytes through Jb. SendStringAsync also ends up here after encoding its text.
        /// </summary>
        public async Task ProcessInputAsync(object connectionId, byte[] data)
        {
            await GetConnection(connectionId).Jb(data);
        }

        public async Task SendBufferAsync(object connectionId, byte[] buffer, int offset, int count)
        {
            await GetConnection(connectionId).B(buffer, offset, count);
        }

        public async virtual Task SendStringAsync(object connectionId, string text)
        {
            // The text is turned into bytes with bcn and goes through the input path, not the
            // direct write used by WriteBytesAsync.
            await ProcessInputAsync(connectionId, ByteSegmentFactory.ct(text, bcn));
        }

        /// <summary>
        /// Calls FJ, the same call ApplyConfigAsync makes with the same argument.
        /// </summary>
        public async Task UpdateAsync(object connectionId, ConnectionSettings settings)
        {
            await GetConnection(connectionId).FJ(settings);
        }

        /// <summary>
        /// Appends CR LF before encoding with bch.S, so "OK" becomes the four characters "OK\r\n"
        /// and goes out through Fy like WriteBytesAsync.
        /// </summary>
        public async Task WriteLineAsync(object connectionId, string line)
        {
            await GetConnection(connectionId).Fy(bch.S(line + "\r\n"));
        }

        public async Task ApplyConfigAsync(object connectionId, ConnectionSettings settings)
        {
            await GetConnection(connectionId).FJ(settings);
        }

        public async Task SetIdleTimeoutAsync(object connectionId, int timeout)
        {
            await GetConnection(connectionId).FQ(timeout);
        }

        public async Task DisposeConnectionAsync(object connectionId)
        {
            await GetConnection(connectionId).wz();
        }

        public async Task FlushAsync(object connectionId)
        {
            await GetConnection(connectionId).tk();
        }

        /// <summary>
        /// Calls hQ(false) on one connection. DisconnectAllAsync instead calls O(false, false) on
        /// every tracked connection.
        /// </summary>
        public async virtual Task DisconnectAsync(object connectionId)
        {
            await GetConnection(connectionId).hQ(false);
        }

        /// <summary>
        /// The id here is typed as string, unlike the object ids of the sibling methods. hR is
        /// awaited only for its completion.
        /// </summary>
        public async Task GetStatusAsync(string connectionId)
        {
            await GetConnection(connectionId).hR();
        }

        public async Task ShutdownAsync()
        {
            await DisconnectAllAsync();
        }

        /// <summary>
        /// Goes through ActivateAsync(true), so starting is subject to the certificate and wQ()
        /// checks there.
        /// </summary>
        public async Task StartAsync()
        {
            await ActivateAsync(true);
        }

        public async Task StopAsync()
        {
            await ActivateAsync(false);
        }

        /// <summary>
        /// Stops accepting first, then closes connections in two waits. It awaits jj() until
        /// PendingRemovals.Count is no longer below ThreadWaiter.s(Connections), which lets
        /// connections already closing with code 0 report in. It then calls O(false, false) on each
        /// remaining connection and awaits jj() until ThreadWaiter.s(Connections) is no longer
        /// above zero. That second wait relies on RemoveConnectionAsync or DropConnectionAsync
        /// taking entries out.
        /// </summary>
        public async virtual Task DisconnectAllAsync()
        {
            if (!isDisconnecting)
            {
                isDisconnecting = true;
                try
                {
                    // An ApiException from deactivation is ignored, so the connection teardown
                    // below still runs when deactivation fails that way.
                    await ActivateAsync(false);
                }
                catch (ApiException)
                {
                }
                try
                {
                    while (PendingRemovals.Count < ThreadWaiter.s(Connections))
                    {
                        await jj();
                    }
                    ConcurrentDictionary<object, object> dictionary = Connections;
                    System.Collections.IEnumerator enumerator = ThreadWaiter.N(dictionary);
                    while (enumerator.MoveNext())
                    {
                        // Each item from the enumerator is used as a key. If that entry was
                        // removed meanwhile, TryGetValue leaves value null and the key is skipped.
                        object current = enumerator.Current;
                        object value = null;
                        Connections.TryGetValue(current, out value);
                        if (value != null)
                        {
                            // Stored values must be HttpProxyTunnel instances; the as cast yields
                            // null for anything else.
                            await (value as HttpProxyTunnel).O(false, false);
                        }
                    }
                    while (ThreadWaiter.s(Connections) > 0)
                    {
                        await jj();
                    }
                    // ConcurrentHelper.w receives PendingRemovals only after both waits have
                    // finished, and before the flag is cleared.
                    ConcurrentHelper.w(PendingRemovals);
                }
                finally
                {
                    isDisconnecting = false;
                }
            }
        }

        public async Task RestartConnectionAsync(object connectionId)
        {
            HttpProxyTunnel connection = GetConnection(connectionId);
            // Feeds the connection's own jV() result back into its Jc.
            await connection.Jc(connection.jV());
        }

        public async Task ResumeConnectionAsync(object connectionId)
        {
            await GetConnection(connectionId).Bg();
        }

        /// <summary>
        /// Affects only the server's flag. Each connection gets its own copy of the value at accept
        /// time.
        /// </summary>
        public override void SetEnabled(bool enabled)
        {
            IsEnabled = enabled;
        }

        public override bool GetEnabled()
        {
            return IsEnabled;
        }

        /// <summary>
        /// Resolves a setting by name: request.F selects the name. Within each name, request.H()
        /// selects a read that returns the current value as text, while the other branch stores the
        /// request's value and returns an empty string. Unmatched names, and any write to the
        /// SSLNegotiated names, go to the base class. For SSLEnabledCipherSuites and IdleTimeout,
        /// request.O() chooses between one connection and the server-wide value.
        /// </summary>
        protected internal override async Task<string> ProcessCommandAsync(CommandRequest request)
        {
            bool isMaxConnections = request.F("MaxConnections");
            string result;
            if (isMaxConnections)
            {
                if (request.H())
                {
                    result = (GetMaxConnections().ToString() ?? "");
                }
                else
                {
                    SetMaxConnections(request.L());
                    result = "";
                }
            }
            else
            {
                // Both names address the same maxLineLength field, so setting DefaultMaxLineLength
                // to 4096 also changes what MaxLineLength reads.
                bool isMaxLineLength = request.F("MaxLineLength") || request.F("DefaultMaxLineLength");
                if (isMaxLineLength)
                {
                    if (request.H())
                    {
                        result = (GetMaxLineLength().ToString() ?? "");
                    }
                    else
                    {
                        SetMaxLineLength(request.L());
                        result = "";
                    }
                }
                else
                {
                    bool isDhGroupBits = request.F("PreferredDHGroupBits");
                    if (isDhGroupBits)
                    {
                        if (request.H())
                        {
                            result = (preferredDhGroupBits.ToString() ?? "");
                        }
                        else
                        {
                            // Stored without the lock and copied only into connections accepted
                            // later.
                            preferredDhGroupBits = request.L();
                            result = "";
                        }
                    }
                    else
                    {
                        bool isSslProvider = request.F("SSLProvider");
                        if (isSslProvider)
                        {
                            if (request.H())
                            {
                                result = (wS() ?? "");
                            }
                            else
                            {
                                Je(request.U());
                                result = "";
                            }
                        }
                        else
                        {
                            bool isCipherStrength = request.F("SSLCipherStrength");
                            if (isCipherStrength)
                            {
                                if (request.H())
                                {
                                    result = (wD().ToString() ?? "");
                                }
                                else
                                {
                                    JI(request.L());
                                    result = "";
                                }
                            }
                            else
                            {
                                bool isEnabledProtocols = request.F("SSLEnabledProtocols");
                                if (isEnabledProtocols)
                                {
                                    if (request.H())
                                    {
                                        result = (wQ().ToString() ?? "");
                                    }
                                    else
                                    {
                                        Jp(request.L());
                                        result = "";
                                    }
                                }
                                else
                                {
                                    bool isCipherSuites = request.F("SSLEnabledCipherSuites") || request.F("DefaultSSLEnabledCipherSuites");
                                    if (isCipherSuites)
                                    {
                                        // When ByteSegmentFactory.Fp is false for request.O(), the
                                        // value targets that one connection, looked up by id and
                                        // cast to ServerConnection; an unknown id throws
                                        // ApiException 126. Otherwise it reads wx() or writes JN
                                        // at server level, and new connections later receive that
                                        // value through JN in AcceptSocketAsync. Reads return
                                        // directly, while writes fall through to the empty result.
                                        if (!ByteSegmentFactory.Fp(request.O()))
                                        {
                                            ServerConnection connection = (ServerConnection)GetConnection(request.O());
                                            if (request.H())
                                            {
                                                return connection.D();
                                            }
                                            else
                                            {
                                                connection.W(request.U());
                                            }
                                        }
                                        else
                                        {
                                            if (request.H())
                                            {
                                                return wx();
                                            }
                                            else
                                            {
                                                JN(request.A());
                                            }
                                        }
                                        result = "";
                                    }
                                    else
                                    {
                                        bool isSecurityFlags = request.F("SSLSecurityFlags");
                                        if (isSecurityFlags)
                                        {
                                            if (request.H())
                                            {
                                                result = (wu().ToString() ?? "");
                                            }
                                            else
                                            {
                                                JA(request.L());
                                                result = "";
                                            }
                                        }
                                        else
                                        {
                                            bool isClientMode = request.F("SSLClientMode");
                                            if (isClientMode)
                                            {
                                                if (request.H())
                                                {
                                                    result = (BP().ToString() ?? "");
                                                }
                                                else
                                                {
                                                    // Uses cX, the same call the constructor makes with
                                                    // false for EventListener owners. AcceptSocketAsync
                                                    // passes false to each connection's cX whatever this
                                                    // value is.
                                                    cX(request.J());
                                                    result = "";
                                                }
                                            }
                                            else
                                            {
                                                bool isKeepAlive = request.F("KeepAlive");
                                                if (isKeepAlive)
                                                {
                                                    if (request.H())
                                                    {
                                                        result = (js().ToString() ?? "");
                                                    }
                                                    else
                                                    {
                                                        hZ(request.J());
                                                        result = "";
                                                    }
                                                }
                                                else
                                                {
                                                    bool isLinger = request.F("Linger");
                                                    if (isLinger)
                                                    {
                                                        if (request.H())
                                                        {
                                                            result = (tD().ToString() ?? "");
                                                        }
                                                        else
                                                        {
                                                            Fp(request.J());
                                                            result = "";
                                                        }
                                                    }
                                                    else
                                                    {
                                                        bool isDefaultConnectionTimeout = request.F("DefaultConnectionTimeout");
                                                        if (isDefaultConnectionTimeout)
                                                        {
                                                            if (request.H())
                                                            {
                                                                result = (GetDefaultConnectionTimeout().ToString() ?? "");
                                                            }
                                                            else
                                                            {
                                                                // Only connections accepted afterwards see this,
                                                                // through M in AcceptSocketAsync.
                                                                SetDefaultConnectionTimeout(request.L());
                                                                result = "";
                                                            }
                                                        }
                                                        else
                                                        {
                                                            bool isAllowedClients = request.F("AllowedClients");
                                                            if (isAllowedClients)
                                                            {
                                                                if (request.H())
                                                                {
                                                                    result = GetAllowedClients();
                                                                }
                                                                else
                                                                {
                                                                    // The new list takes effect at the next accept and
                                                                    // is read there without a lock.
                                                                    SetAllowedClients(request.U());
                                                                    result = "";
                                                                }
                                                            }
                                                            else
                                                            {
                                                                bool isBlockedClients = request.F("BlockedClients");
                                                                if (isBlockedClients)
                                                                {
                                                                    if (request.H())
                                                                    {
                                                                        result = GetBlockedClients();
                                                                    }
                                                                    else
                                                                    {
                                                                        SetBlockedClients(request.U());
                                                                        result = "";
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    bool isDefaultIdleTimeout = request.F("DefaultIdleTimeout");
                                                                    if (isDefaultIdleTimeout)
                                                                    {
                                                                        if (request.H())
                                                                        {
                                                                            result = (GetDefaultIdleTimeout().ToString() ?? "");
                                                                        }
                                                                        else
                                                                        {
                                                                            SetDefaultIdleTimeout(request.L());
                                                                            result = "";
                                                                        }
                                                                    }
                                                                    else
                                                                    {
                                                                        bool isIdleTimeout = request.F("IdleTimeout");
                                                                        if (isIdleTimeout)
                                                                        {
                                                                            // IdleTimeout is handled only per connection. With a
                                                                            // connection id, a read returns that connection's
                                                                            // dP() and a write passes the value to its k. When
                                                                            // Fp is true for request.O(), neither happens and
                                                                            // the result is empty.
                                                                            if (!ByteSegmentFactory.Fp(request.O()))
                                                                            {
                                                                                HttpProxyTunnel connection = GetConnection(request.O());
                                                                                if (request.H())
                                                                                {
                                                                                    return (connection.dP().ToString() ?? "");
                                                                                }
                                                                                else
                                                                                {
                                                                                    connection.k(request.L());
                                                                                }
                                                                            }
                                                                            result = "";
                                                                        }
                                                                        else
                                                                        {
                                                                            // The SSLNegotiated names are answered only as
                                                                            // reads, from the connection named by request.O(). A
                                                                            // read without a usable id returns empty, and a
                                                                            // write of any of these names falls through to the
                                                                            // base class below.
                                                                            bool isNegotiatedSetting = request.F("SSLNegotiatedVersion") || request.F("SSLNegotiatedCipherEncAlg") || request.F("SSLNegotiatedCipher") || request.F("SSLNegotiatedCipherSuite") || request.F("SSLNegotiatedKeySize") || request.F("SSLNegotiatedKeyExchange") || request.F("SSLNegotiatedKeyExchangeSize");
                                                                            bool isNegotiatedQuery = isNegotiatedSetting && request.H();
                                                                            if (isNegotiatedQuery)
                                                                            {
                                                                                if (ByteSegmentFactory.Fp(request.O()))
                                                                                {
                                                                                    return "";
                                                                                }
                                                                                HttpProxyTunnel connection = GetConnection(request.O());
                                                                                // request.c() is passed to the connection's P, whose
                                                                                // result becomes the answer.
                                                                                result = await connection.P(request.c());
                                                                            }
                                                                            else
                                                                            {
                                                                                // Everything not handled above, including unknown
                                                                                // names, is left to LocalListener.
                                                                                result = await base.ProcessCommandAsync(request);
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }

        public byte[] GetDefaultBuffer()
        {
            return defaultBuffer;
        }

        public bool IsRecordingEnabled()
        {
            return recordingEnabled;
        }

        public void SetRecordingEnabled(bool enabled)
        {
            recordingEnabled = enabled;
        }

        public string GetAllowedClients()
        {
            return allowedClients;
        }

        public void SetAllowedClients(string clients)
        {
            allowedClients = clients;
        }

        public string GetBlockedClients()
        {
            string result;
            // Reads and writes of blockedClients go through bcm, so IsClientBlocked sees a whole
            // list exactly as one SetBlockedClients call stored it.
            lock (bcm)
            {
                result = blockedClients;
            }
            return result;
        }

        public void SetBlockedClients(string clients)
        {
            lock (bcm)
            {
                blockedClients = clients;
            }
        }

        public int GetConnectionTimeout()
        {
            return connectionTimeout;
        }

        /// <summary>
        /// Also passes timeout &gt; 0 to ConnectionTracker.cD: 30 gives true, while 0 or -5 give
        /// false. Only connections accepted later receive the new value, through hY.
        /// </summary>
        public virtual void SetConnectionTimeout(int timeout)
        {
            connectionTimeout = timeout;
            ConnectionTracker.cD(timeout > 0);
        }

        public int GetDefaultConnectionTimeout()
        {
            return defaultConnectionTimeout;
        }

        public void SetDefaultConnectionTimeout(int timeout)
        {
            defaultConnectionTimeout = timeout;
        }

        public virtual int GetDefaultIdleTimeout()
        {
            return defaultIdleTimeout;
        }

        public virtual void SetDefaultIdleTimeout(int timeout)
        {
            defaultIdleTimeout = timeout;
        }

        public int GetMaxLineLength()
        {
            return maxLineLength;
        }

        public void SetMaxLineLength(int length)
        {
            maxLineLength = length;
        }

        /// <summary>
        /// The same test AcceptSocketAsync starts with. With MaxConnections at 0 it is always
        /// false.
        /// </summary>
        protected internal override bool CanAcceptConnection()
        {
            return Connections.Count < MaxConnections;
        }

        /// <summary>
        /// The checks run only when turning on and BC() is true. A null ww() stops activation with
        /// ApiException 282. The second check applies when bve is 1 and wQ() has both bits of 12288
        /// set; because the test uses equality, 8192 alone or 4096 alone skips it. vQ() being false
        /// then throws ApiException 202. HttpProxyTunnel.S receives J() and wx() before the base
        /// activates, while deactivation goes straight to the base.
        /// </summary>
        public async override Task ActivateAsync(bool active)
        {
            if (active && BC())
            {
                if (ww() == null)
                {
                    string message = "A valid certificate is required before the server can be activated.";
                    throw new ApiException(282, message);
                }
                if (bve == 1 && (wQ() & 12288) == 12288)
                {
                    if (!vQ())
                    {
                        throw new ApiException(202, "TLS1.3 is not supported on the current version of Windows.");
                    }
                }
                HttpProxyTunnel.S(J(), wx());
            }
            await base.ActivateAsync(active);
        }

        protected internal async override Task<bool> AcceptSocketAsync(Socket socket)
        {
            // The decision is kept in a one-element array so OnClientValidating, and through it a
            // ServerLogger, can read and overwrite it. Whatever accept[0] holds afterwards wins,
            // even against the cap and list checks.
            bool[] accept = new bool[] { Connections.Count < MaxConnections };
            // Short-circuit order matters. When the cap is already reached, neither list is
            // checked, and the allowed list is consulted only when the address is not blocked, so
            // an address in both lists is refused.
            accept[0] = accept[0] && !IsClientBlocked(ThreadWaiter.u(socket)) && IsClientAllowed(ThreadWaiter.u(socket));
            OnClientValidating(ThreadWaiter.u(socket), ThreadWaiter.L(socket), accept);
            bool isAccepted = accept[0];
            if (isAccepted)
            {
                // The id is the socket's hash code text followed by Clock.D() text: hash 4213 and
                // a Clock.D() of 990 give "4213990". The rest of the class passes these strings
                // around as object keys and casts them back to string.
                string connectionId = socket.GetHashCode().ToString() + Clock.D().ToString();
                HttpProxyTunnel connection = CreateConnection(socket, connectionId);
                // Server-wide settings are copied onto the connection one by one before it is
                // handed over and started. Settings changed on the server later reach only
                // connections accepted after the change.
                connection.F(false);
                connection.hY(GetConnectionTimeout());
                connection.M(GetDefaultConnectionTimeout());
                connection.Fs(GetDefaultBuffer());
                await connection.cl(IsRecordingEnabled());
                connection.Fe(GetMaxLineLength());
                connection.Fp(tD());
                connection.FV(tQ());
                connection.Fu(tu());
                connection.hZ(js());
                connection.Fb(tn());
                connection.Ft(tl());
                connection.cV(BQ());
                connection.FM(tj());
                connection.E(U());
                connection.l(bcn);
                connection.L(jl());
                connection.q(jN());
                connection.Fl(tf());
                connection.p(n());
                ((ComponentCore)connection).k(bcn);
                connection.Jy(wv());
                connection.JI(wD());
                connection.JN(wx());
                connection.Jp(wQ());
                connection.W(M());
                connection.cc(g());
                connection.cs(cs());
                connection.z(r());
                connection.JA(wu());
                connection.cG(BH());
                connection.cR(By());
                connection.Jy(wv());
                // cX always receives false here, whatever the server's SSLClientMode command
                // reports.
                connection.cX(false);
                connection.JD(ww());
                connection.cJ(z());
                connection.cF(Bk());
                connection.SetEnabled(GetEnabled());
                // cK receives this server itself.
                connection.cK(this);
                connection.co(Bo());
                // buk is set directly from the value of the PreferredDHGroupBits command.
                connection.buk = preferredDhGroupBits;
                connection.k(GetDefaultIdleTimeout());
                connection.cz(BM());
                connection.y(S());
                connection.cy(BB());
                connection.cp(Bi());
                connection.cA(BD());
                connection.JF(wt());
                // Keep this call ahead of starting the thread below, so the connection is handed
                // over with its id before its session code runs.
                ThreadWaiter.A(Connections, (object)connectionId, (object)connection);
                // Each accepted connection gets its own thread, marked background so it does not
                // keep the process alive. Because the lambda is async, the thread itself ends at
                // the first await in RunSessionAsync that does not complete at once.
                new Thread(async () =>
                {
                    Thread.CurrentThread.IsBackground = true;
                    await RunSessionAsync(connection);
                }).Start();
            }
            // The final value of accept[0], which OnClientValidating may have changed, is what the
            // base class receives.
            return accept[0];
        }

        /// <summary>
        /// Applies the culture names from jN() to the UI culture and from jl() to the formatting
        /// culture of the session thread, skipping either when ByteSegmentFactory.Fp is true for
        /// it. A name CultureInfo rejects throws, and the empty catch lets the session continue
        /// with the thread's existing cultures. The session object must be a ServerConnection, as
        /// CreateConnection builds, or the cast throws InvalidCastException. After that cast, p()
        /// runs before O(true, false).
        /// </summary>
        protected internal async virtual Task RunSessionAsync(object session)
        {
            try
            {
                if (!ByteSegmentFactory.Fp(jN()))
                {
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo(jN());
                }
                if (!ByteSegmentFactory.Fp(jl()))
                {
                    Thread.CurrentThread.CurrentCulture = new CultureInfo(jl());
                }
            }
            catch
            {
            }
            ServerConnection connection = (ServerConnection)session;
            connection.p();
            await connection.O(true, false);
        }

        /// <summary>
        /// Override point for the connection type. Overrides must still return a ServerConnection,
        /// because RunSessionAsync and the cipher-suite command cast to it. Each connection
        /// receives the server's bcm and its ServerConfig.
        /// </summary>
        protected internal virtual HttpProxyTunnel CreateConnection(Socket socket, string connectionId)
        {
            ServerConnection connection = new ServerConnection(this, socket, bcm, connectionId);
            connection.JV(ServerConfig);
            return connection;
        }

        public void SetMaxConnections(int count)
        {
            lock (bcm)
            {
                MaxConnections = count;
            }
        }

        public int GetMaxConnections()
        {
            int result;
            lock (bcm)
            {
                result = MaxConnections;
            }
            return result;
        }

        /// <summary>
        /// The lookup runs under bcm. A null result is treated as an unknown id and raises
        /// ApiException 126, so callers never receive null.
        /// </summary>
        protected internal HttpProxyTunnel GetConnection(object connectionId)
        {
            object value = null;
            lock (bcm)
            {
                value = ThreadWaiter.F(Connections, connectionId);
            }
            bool isMissing = value == null;
            if (isMissing)
            {
                throw new ApiException(126, "Invalid connectionID.");
            }
            return (HttpProxyTunnel)value;
        }

        public bool IsIpAddressFormat(string address)
        {
            bool hasColon = address.Contains(":");
            bool result;
            if (hasColon)
            {
                result = false;
            }
            else
            {
                for (int i = 0; i < address.Length; i++)
                {
                    bool isNameChar = (address[i] >= 'a' && address[i] <= 'z') || (address[i] >= 'A' && address[i] <= 'Z') || address[i] == '-';
                    if (isNameChar)
                    {
                        return true;
                    }
                }
                result = false;
            }
            return result;
        }

        public bool IsClientAllowed(string address)
        {
            bool allowsAll = allowedClients == null || allowedClients.Equals("*") || allowedClients.Trim().Equals("");
            if (allowsAll)
            {
                return true;
            }
            string[] entries = ByteSegmentFactory.cF(allowedClients, ",");
            for (int i = 0; i < entries.Length; i++)
            {
                string entry = entries[i].Trim();
                bool matches = HostMatcher.D(address, entry);
                if (matches)
                {
                    return true;
                }
                bool isHostName = IsIpAddressFormat(entry);
                if (isHostName)
                {
                    string[] resolved = ThreadWaiter.O(entry);
                    for (int j = 0; j < resolved.Length; j++)
                    {
                        bool isResolvedMatch = resolved[j].ToString().Equals(address);
                        if (isResolvedMatch)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Uses the same matching rules as IsClientAllowed, applied to a snapshot read once through
        /// GetBlockedClients. When Fp is true for that snapshot, nothing is blocked.
        /// </summary>
        public bool IsClientBlocked(string address)
        {
            string blocked = GetBlockedClients();
            bool isEmpty = ByteSegmentFactory.Fp(blocked);
            bool result;
            if (isEmpty)
            {
                result = false;
            }
            else
            {
                string[] entries = ByteSegmentFactory.cF(blocked, ",");
                for (int i = 0; i < entries.Length; i++)
                {
                    string entry = entries[i].Trim();
                    bool matches = HostMatcher.D(address, entry);
                    if (matches)
                    {
                        return true;
                    }
                    bool isHostName = IsIpAddressFormat(entry);
                    if (isHostName)
                    {
                        string[] resolved = ThreadWaiter.O(entry);
                        for (int j = 0; j < resolved.Length; j++)
                        {
                            bool isResolvedMatch = resolved[j].ToString().Equals(address);
                            if (isResolvedMatch)
                            {
                                return true;
                            }
                        }
                    }
                }
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Virtual hook that receives the address, the port and the accept array. Subclasses or a
        /// ServerLogger owner can flip accept[0] to change the result of AcceptSocketAsync.
        /// </summary>
        protected internal virtual void OnClientValidating(string address, int port, bool[] accept)
        {
            bool hasLogger = logger != null;
            if (hasLogger)
            {
                logger.e(address, port, accept);
            }
        }

        /// <summary>
        /// With code 0, the id is added to PendingRemovals, which lets the first wait in
        /// DisconnectAllAsync finish, and the entry stays in Connections for DropConnectionAsync to
        /// remove. With any other code, the entry is removed here once NotifyConnectedAsync
        /// returns, if it is still present. Ids must be strings, since notification casts them.
        /// </summary>
        public async Task RemoveConnectionAsync(object connectionId, int code, string description)
        {
            bool isKnown = Connections.ContainsKey(connectionId);
            if (isKnown)
            {
                bool isClean = code == 0;
                if (isClean)
                {
                    lock (bcm)
                    {
                        PendingRemovals.Add(connectionId);
                    }
                }
                await NotifyConnectedAsync((string)connectionId, code, description);
                // Checked again after the await, since the entry may have been removed while
                // notification ran.
                isClean = (code != 0 && Connections.ContainsKey(connectionId));
                if (isClean)
                {
                    Connections.TryRemove(connectionId, out _);
                }
            }
        }

        /// <summary>
        /// Forwards to logger.b when a logger exists. Subclasses can override it to act on the
        /// report.
        /// </summary>
        protected internal virtual async Task NotifyConnectedAsync(string connectionId, int code, string description)
        {
            if (logger != null)
            {
                logger.b(connectionId, code, description);
            }
        }

        /// <summary>
        /// The id must be a string like those AcceptSocketAsync builds, or the cast throws. data
        /// and flag reach logger.D unchanged.
        /// </summary>
        public async Task PostDataAsync(object connectionId, byte[] data, bool flag)
        {
            await SendDataAsync((string)connectionId, data, flag);
        }

        protected internal virtual async Task SendDataAsync(string connectionId, byte[] data, bool flag)
        {
            if (logger != null)
            {
                logger.D(connectionId, data, flag);
            }
        }

        /// <summary>
        /// Notifies first, then under bcm removes the entry and takes one item from
        /// PendingRemovals. A ConcurrentBag take returns any item, not necessarily this id, so what
        /// DisconnectAllAsync depends on is how many items remain, not which. Ids not in
        /// Connections are ignored.
        /// </summary>
        public async Task DropConnectionAsync(object connectionId, int code, string description)
        {
            if (Connections.ContainsKey(connectionId))
            {
                await NotifyDisconnectedAsync((string)connectionId, code, description);
                lock (bcm)
                {
                    Connections.TryRemove(connectionId, out _);
                    PendingRemovals.TryTake(out _);
                }
            }
        }

        protected internal virtual async Task NotifyDisconnectedAsync(string connectionId, int code, string description)
        {
            if (logger != null)
            {
                logger.C(connectionId, code, description);
            }
        }

        /// <summary>
        /// A message that is not a string throws InvalidCastException at the cast.
        /// </summary>
        public void OnMessageObject(object message)
        {
            OnMessage((string)message);
        }

        public virtual void OnMessage(string message)
        {
            bool hasLogger = logger != null;
            if (hasLogger)
            {
                logger.i(message);
            }
        }

        public void ReportErrorObject(object connectionId, int code, string description)
        {
            ReportError((string)connectionId, code, description);
        }

        /// <summary>
        /// The description is prefixed with the id, so id "4213990" with "timeout" is logged as
        /// "4213990: timeout", with the code passed separately.
        /// </summary>
        protected internal virtual void ReportError(string connectionId, int code, string description)
        {
            bool hasLogger = logger != null;
            if (hasLogger)
            {
                logger.i(connectionId, code, connectionId + ": " + description);
            }
        }

        /// <summary>
        /// Server-level errors use "0" as the id, giving text such as "0: description".
        /// </summary>
        public override void FireError(int code, string description)
        {
            ReportError("0", code, description);
        }

        public virtual void ForwardLine(object connectionId, string line)
        {
            bool hasListener = Listener != null;
            if (hasListener)
            {
                Listener.N((string)connectionId, line);
            }
        }

        /// <summary>
        /// accept is an array, so a listener can write a decision back into it for the caller to
        /// read afterwards.
        /// </summary>
        public virtual void ForwardEvent(object connectionId, byte[] data, string first, string second, string third, bool[] accept)
        {
            bool hasListener = Listener != null;
            if (hasListener)
            {
                Listener.a((string)connectionId, data, first, second, third, accept);
            }
        }

        /// <summary>
        /// The arrays are forwarded unchanged, and nothing happens without a Listener.
        /// </summary>
        public virtual void ForwardDetailedEvent(object connectionId, string first, string second, int[] codes, string[] names, string[] values, string[] extras)
        {
            bool hasListener = Listener != null;
            if (hasListener)
            {
                Listener.C((string)connectionId, first, second, codes, names, values, extras);
            }
        }

        /// <summary>
        /// Applies the base setting first, then pushes the timeout to each tracked connection whose
        /// dP() is above zero; dP() is the value the IdleTimeout command reads. Connections at 0 or
        /// below are left alone, and keys whose lookup gives null are skipped.
        /// </summary>
        internal async override Task ApplyIdleTimeoutAsync(int timeout)
        {
            await base.ApplyIdleTimeoutAsync(timeout);
            ConcurrentDictionary<object, object> dictionary = Connections;
            System.Collections.IEnumerator enumerator = ThreadWaiter.N(dictionary);
            while (enumerator.MoveNext())
            {
                object current = enumerator.Current;
                HttpProxyTunnel connection = (HttpProxyTunnel)ThreadWaiter.F(dictionary, current);
                bool hasIdleTimeout = connection != null && connection.dP() > 0;
                if (hasIdleTimeout)
                {
                    await connection.ApplyIdleTimeoutAsync(timeout);
                }
            }
        }
    }
}
