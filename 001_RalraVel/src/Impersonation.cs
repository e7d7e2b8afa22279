using System;
using System.Runtime.InteropServices;

namespace RalraVel
{
    /// <summary>
    /// A Windows logon of the impersonation user (the calling thread runs as that user) and/or a
    /// connection to the UNC share of a backup path with the network credentials; Dispose ends
    /// both. Windows only: elsewhere a share must be mounted outside the program.
    /// </summary>
    internal class Impersonation : IDisposable
    {
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern bool LogonUserW(string user, string domain, string password, int logonType, int logonProvider, out IntPtr token);
        [DllImport("advapi32.dll", SetLastError = true)]
        static extern bool ImpersonateLoggedOnUser(IntPtr token);
        [DllImport("advapi32.dll")]
        static extern bool RevertToSelf();
        [DllImport("kernel32.dll")]
        static extern bool CloseHandle(IntPtr handle);
        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        static extern int WNetAddConnection2W(ref NetResource resource, string password, string user, int flags);
        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        static extern int WNetCancelConnection2W(string name, int flags, bool force);

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        struct NetResource
        {
            public int Scope, Type, DisplayType, Usage;
            public string LocalName, RemoteName, Comment, Provider;
        }

        const int LOGON32_LOGON_NEW_CREDENTIALS = 9;
        const int LOGON32_PROVIDER_WINNT50 = 3;
        const int RESOURCETYPE_DISK = 1;

        IntPtr _token = IntPtr.Zero;
        string _share;

        /// <summary>
        /// Logs on user ("domain\user" or "user@domain") and impersonates it on this thread.
        /// </summary>
        internal bool Logon(string user, string password)
        {
            string domain = null;
            int slash = user.IndexOf('\\');
            if (slash > 0) { domain = user.Substring(0, slash); user = user.Substring(slash + 1); }
            if (!LogonUserW(user, domain, password, LOGON32_LOGON_NEW_CREDENTIALS, LOGON32_PROVIDER_WINNT50, out _token)) return false;
            return ImpersonateLoggedOnUser(_token);
        }

        /// <summary>
        /// Connects share (\\server\share) with the given credentials.
        /// </summary>
        internal bool Connect(string share, string user, string password)
        {
            var resource = new NetResource { Type = RESOURCETYPE_DISK, RemoteName = share };
            if (WNetAddConnection2W(ref resource, password, user, 0) != 0) return false;
            _share = share;
            return true;
        }

        public void Dispose()
        {
            if (_share != null) { WNetCancelConnection2W(_share, 0, true); _share = null; }
            if (_token != IntPtr.Zero) { RevertToSelf(); CloseHandle(_token); _token = IntPtr.Zero; }
        }
    }

    internal static class NetworkUtility
    {
        /// <summary>
        /// Gets the rights to write path: impersonates impUser and/or connects the UNC share of
        /// path with netUser (a path that is no UNC path needs no connection). Without credentials: null and NoError. When a logon or connection
        /// fails, or credentials are given where Windows logons do not exist: null and
        /// NETWORKAUTH.
        /// </summary>
        public static Impersonation getNetworkImpersonationRights(string path, string impUser, string impPwd, string netUser, string netPwd, out int errorCode)
        {
            errorCode = ErrorCodes.NoError;
            bool imp = !string.IsNullOrEmpty(impUser);
            bool net = !string.IsNullOrEmpty(netUser);
            if (!imp && !net) return null;

            var rights = new Impersonation();
            try
            {
                if (!OperatingSystem.IsWindows())
                {
                    GlobalFuntions.WriteError(ErrorCodes.NETWORKAUTH.ToString(), "Impersonation and network credentials need Windows");
                    errorCode = ErrorCodes.NETWORKAUTH;
                }
                else if (imp && !rights.Logon(impUser, impPwd))
                {
                    GlobalFuntions.WriteError(ErrorCodes.NETWORKAUTH.ToString(), "Logon of " + impUser + " failed, error " + Marshal.GetLastWin32Error());
                    errorCode = ErrorCodes.NETWORKAUTH;
                }
                else if (net && path != null && path.StartsWith(@"\\"))
                {
                    string[] parts = path.Substring(2).Split('\\');
                    string share = @"\\" + parts[0] + (parts.Length > 1 ? @"\" + parts[1] : "");
                    if (!rights.Connect(share, netUser, netPwd))
                    {
                        GlobalFuntions.WriteError(ErrorCodes.NETWORKAUTH.ToString(), "Connection to " + share + " as " + netUser + " failed");
                        errorCode = ErrorCodes.NETWORKAUTH;
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalFuntions.WriteError(ErrorCodes.NETWORKAUTH.ToString(), "getNetworkImpersonationRights EX: " + ex.Message);
                errorCode = ErrorCodes.NETWORKAUTH;
            }
            if (errorCode != ErrorCodes.NoError)
            {
                rights.Dispose();
                return null;
            }
            return rights;
        }
    }
}
