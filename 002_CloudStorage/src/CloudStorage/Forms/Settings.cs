using System;
using System.Runtime.InteropServices;
using System.Security.Principal;
using nsoftware.Sys.Internal.Public;
namespace CloudStorage {
    /// <summary>
    /// The user whose certificate stores the selector form shows: h() logs that user on and
    /// impersonates them (advapi32 LogonUser, so Windows only; elsewhere the logon fails), S()
    /// returns to the process's own user.
    /// </summary>
    internal class Settings {
        private WindowsImpersonationContext impersonation;

        internal void h(string user, string password) {
            S();
            string domain = ".";
            int slash = user.IndexOf('\\');
            if (slash >= 0) {
                domain = user.Substring(0, slash);
                user = user.Substring(slash + 1);
            }
            // LOGON32_LOGON_INTERACTIVE, LOGON32_PROVIDER_DEFAULT
            if (!LogonUser(user, domain, password, 2, 0, out IntPtr token))
                throw new NSSystemException("Cannot log on as " + user + ": " + new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error()).Message);
            try {
                impersonation = WindowsIdentity.Impersonate(token);
            } finally {
                CloseHandle(token);
            }
        }
        internal void S() {
            if (impersonation != null) {
                impersonation.Undo();
                impersonation = null;
            }
        }

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool LogonUser(string lpszUsername, string lpszDomain, string lpszPassword, int dwLogonType, int dwLogonProvider, out IntPtr phToken);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr hObject);
    }
}
