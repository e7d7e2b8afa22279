namespace CloudStorage
{
    /// <summary>The firewall the connection goes through (type 0: none).</summary>
    public partial class FirewallSettings
    {
        internal bool autoDetect;
        internal int firewallType;
        internal string host = "", user = "", password = "";
        internal int port;
        internal bool inUse;
        public bool D() => autoDetect;
        public int r() => firewallType;
        public string U() => host;
        public int T() => port;
        public string B() => user;
        public string x() => password;
        /// <summary>A tunnel connection is open.</summary>
        public bool c() => inUse;
    }

    /// <summary>The HTTP proxy requests go through (empty server: none).</summary>
    public partial class NativeProxySettings
    {
        internal bool autoDetect;
        internal string server = "", user = "", password = "";
        internal int port = 80;
        /// <summary>The Proxy-Authorization value.</summary>
        internal string hcf = "";
        public bool y() => autoDetect;
        public string x() => server;
        public int D() => port;
        public string H() => user;
        public string S() => password;
    }

    public partial class ComponentCore
    {
        /// <summary>FIPS-compliant crypto only (UseFIPSCompliantAPI).</summary>
        public static bool x;
        internal bool useInternalSecurityApi;
        /// <summary>UseInternalSecurityAPI: off, TLS goes through the framework.</summary>
        public bool J() => useInternalSecurityApi;
    }
}
