/*
 * Holds the event-argument classes that the cloud file component raises for SSL checks, transfers,
 * directory listings, errors, logs and progress, plus a license provider for Box. Each event class
 * has read-only properties over internal fields that the raising code fills in, and each keeps its
 * own Charset so byte payloads can be turned into text on request. The provider works through a
 * LicenseContext. At runtime it reuses a saved key and gives it to the Box instance; otherwise it
 * looks a key up and saves it into the context.
 */
using CloudStorage;
using System.ComponentModel;
using System.Reflection;
using System;
namespace nsoftware.@async.CloudStorage {
    #region CloudFilesSSLServerAuthenticationEventArgs
    public class CloudFilesSSLServerAuthenticationEventArgs : System.EventArgs {
        public byte[] CertEncodedB { get { return _CertEncodedB; } }
        /// <summary>
        /// CertEncoded passes CertEncodedB and this instance's Charset to TextCodec.T on every
        /// read, so the result follows whatever Charset holds at that moment. Accept is the only
        /// settable property in these classes, so a handler can change it; it starts false.
        /// </summary>
        public string CertEncoded { get => TextCodec.T(CertEncodedB, Charset); } public string CertSubject { get { return _CertSubject; } } public string CertIssuer { get { return _CertIssuer; } } public string Status { get { return _Status; } } public bool Accept { get { return _Accept; } set { _Accept = value; } }
        internal string Charset = null; internal byte[] _CertEncodedB = null; internal string _CertSubject = null; internal string _CertIssuer = null; internal string _Status = null; internal bool _Accept = false; }
    #endregion
    #region CloudFilesSSLStatusEventArgs
    public class CloudFilesSSLStatusEventArgs : System.EventArgs {
        public string Message { get { return _Message; } }
        internal string Charset = null; internal string _Message = null; }
    #endregion
    #region CloudFilesStartTransferEventArgs
    public class CloudFilesStartTransferEventArgs : System.EventArgs {
        public int Direction { get { return _Direction; } }
        internal string Charset = null; internal int _Direction = 0; }
    #endregion
    #region CloudFilesTransferEventArgs
    public class CloudFilesTransferEventArgs : System.EventArgs {
        public int Direction { get { return _Direction; } }
        public long BytesTransferred { get { return _BytesTransferred; } }
        public int PercentDone { get { return _PercentDone; } }
        public byte[] TextB { get { return _TextB; } }
        /// <summary>
        /// Like CertEncoded, this runs TextB and the current Charset through TextCodec.T on each
        /// access rather than caching a string.
        /// </summary>
        public string Text { get => TextCodec.T(TextB, Charset); }
        internal string Charset = null; internal int _Direction = 0; internal long _BytesTransferred = 0; internal int _PercentDone = 0; internal byte[] _TextB = null; }
    #endregion
    #region CloudFilesDirListEventArgs
    public class CloudFilesDirListEventArgs : System.EventArgs {
        public string FileName { get { return _FileName; } }
        public bool IsDir { get { return _IsDir; } }
        public long FileSize { get { return _FileSize; } }
        public string FileTime { get { return _FileTime; } }
        internal string Charset = null; internal string _FileName = null; internal bool _IsDir = false; internal long _FileSize = 0; internal string _FileTime = null; }
    #endregion
    #region CloudFilesEndTransferEventArgs
    public class CloudFilesEndTransferEventArgs : System.EventArgs {
        public int Direction { get { return _Direction; } }
        internal string Charset = null; internal int _Direction = 0; }
    #endregion
    #region CloudFilesErrorEventArgs
    public class CloudFilesErrorEventArgs : System.EventArgs {
        public int ErrorCode { get { return _ErrorCode; } }
        public string Description { get { return _Description; } }
        internal string Charset = null; internal int _ErrorCode = 0; internal string _Description = null; }
    #endregion
    #region CloudFilesLogEventArgs
    public class CloudFilesLogEventArgs : System.EventArgs {
        public int LogLevel { get { return _LogLevel; } }
        public string Message { get { return _Message; } }
        public string LogType { get { return _LogType; } }
        internal string Charset = null; internal int _LogLevel = 0; internal string _Message = null; internal string _LogType = null; }
    #endregion
    #region CloudFilesProgressEventArgs
    public class CloudFilesProgressEventArgs : System.EventArgs {
        public int Direction { get { return _Direction; } }
        public long BytesTransferred { get { return _BytesTransferred; } }
        public long TotalBytes { get { return _TotalBytes; } }
        public int PercentDone { get { return _PercentDone; } }
        internal string Charset = null; internal int _Direction = 0; internal long _BytesTransferred = 0; internal long _TotalBytes = 0; internal int _PercentDone = 0; }
    #endregion

    internal sealed class BoxExtraValues : LicenseProvider {
        internal static byte[] KeyBytes;
        public override License GetLicense(LicenseContext context, System.Type type, object instance, bool allowExceptions) {
            LicenseBlob license = null;
            // With no context there is nothing to read or save keys in, so no license is returned.
            if (context == null) return null;
            if (context.UsageMode == LicenseUsageMode.Runtime) {
                string rk = null;
                // Any exception from the saved-key lookup is swallowed, which leaves rk null and
                // sends control on to the lookup path below.
                try { rk = context . GetSavedLicenseKey ( type , ( Assembly ) null ); } catch ( Exception ) {; }
                if (rk != null) {
                    // The blob holds the key's bytes in the platform default encoding plus a
                    // trailing NUL, so "abc" becomes four bytes ending in 0.
                    license = new LicenseBlob(System.Text.Encoding.Default.GetBytes(rk + "\0"));
                    // The instance must be a Box, because the cast and the RuntimeLicense
                    // assignment depend on it. The unconverted key string is stored there.
                    Box rs = ( Box ) instance;
                    rs.RuntimeLicense = rk;
                }
                if (license != null) return license;
            }
            // This is reached at design time, or at runtime when no saved key was found, so
            // license is always null here.
            if (license == null) {
                int unused = 0;
                string rk = null;
                try { rk = LicenseKeyLookup.B(26, type, ref unused); } catch ( Exception ) {; }
                // A key is stored only when the lookup produced one, so later runtime calls can
                // find it through GetSavedLicenseKey.
                if (rk != null) context.SetSavedLicenseKey(type, rk);
            }
            // An empty blob is returned whether or not a key was found and saved on this path.
            return new LicenseBlob(null);
        }
    }
}
