using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using CertificateUtilities;
using nsoftware.Sys.Internal.Public;
namespace CloudStorage {
    /// <summary>
    /// The certificate store service behind the selector form. The store is picked by type (0 the
    /// current user's system stores, 1 the machine's, 2 a PFX file, 20 a PKCS #11 security key),
    /// store bytes (a store name or a file path) and password; stores and certificates are read
    /// through the crypt32 wrappers and CryptoHelpers, and reported through IStoreEvents.
    /// </summary>
    internal class StoreService {
        internal const uint CurrentUserLocation = 0x10000, LocalMachineLocation = 0x20000;
        private readonly IStoreEvents storeEvents;
        private readonly IKeyEvents keyEvents;
        private object owner;
        private int storeType = 0;
        private byte[] store = new byte[0];
        private string password = "";
        private CertificateHandle certificate;

        internal StoreService(IStoreEvents storeEvents, IKeyEvents keyEvents) {
            this.storeEvents = storeEvents;
            this.keyEvents = keyEvents;
        }
        internal void rw(object owner) { this.owner = owner; }
        internal int D() { return storeType; }
        internal void g(int type) { storeType = type; }
        internal byte[] U() { return store; }
        internal void v(byte[] value) { store = value ?? new byte[0]; }
        internal string n() { return password; }
        internal void n(string value) { password = value ?? ""; }
        /// <summary>The certificate chosen in the form.</summary>
        internal void E(CertificateHandle key) { certificate = key; }

        /// <summary>Lists the current user's system stores, one J callback per store.</summary>
        internal async Task Fk() { ListStores(CurrentUserLocation); }
        /// <summary>Lists the machine's system stores.</summary>
        internal async Task FO() { ListStores(LocalMachineLocation); }

        private void ListStores(uint location) {
            if (!WinSSL.CertEnumSystemStore(location, IntPtr.Zero, IntPtr.Zero, (name, flags, info, reserved, arg) => { storeEvents.J(name); return true; }))
                throw new NSSystemException("Cannot list certificate stores: " + rt.B());
        }

        /// <summary>Lists the certificates of the current store, one b callback per certificate.</summary>
        internal async Task FT() { ListCertificates(); }

        private unsafe void ListCertificates() {
            IntPtr handle = OpenStore(storeType, store, password);
            try {
                for (CERT_CONTEXT* context = vr.u(handle, 65537, 0, 0, IntPtr.Zero, null); context != null; context = vr.u(handle, 65537, 0, 0, IntPtr.Zero, context)) {
                    byte[] encoded = CryptoHelpers.GetCertificateBytes((IntPtr) context);
                    storeEvents.b(encoded, CryptoHelpers.GetSubjectName((IntPtr) context), CryptoHelpers.GetIssuerName((IntPtr) context), Thumbprint(encoded), HasPrivateKey((IntPtr) context));
                }
            } finally {
                WinSSL.CertCloseStore(handle, 0);
            }
        }

        /// <summary>Config settings: the PKCS #11 ones fail here (no PKCS #11 module can be used); others give "".</summary>
        internal async Task<string> P(string setting) {
            if ((setting ?? "").StartsWith("PKCS11", StringComparison.OrdinalIgnoreCase)) throw Pkcs11Unavailable();
            return "";
        }

        internal static Exception Pkcs11Unavailable() {
            return new NSSystemException("PKCS #11 security keys are not supported.");
        }

        /// <summary>Opens the store of a type as a crypt32 store handle (closed with WinSSL.CertCloseStore).</summary>
        internal static IntPtr OpenStore(int type, byte[] store, string password) {
            IntPtr handle;
            switch (type) {
                case 0:
                case 1:
                    // CERT_STORE_PROV_SYSTEM_W, read-only (CERT_STORE_READONLY_FLAG)
                    handle = WinSSL.CertOpenStore(10, 0, IntPtr.Zero, (int) (type == 0 ? CurrentUserLocation : LocalMachineLocation) | 0x8000, ByteSegmentFactory.FU(store));
                    if (handle == IntPtr.Zero) throw new NSSystemException("Cannot open certificate store: " + rt.B());
                    return handle;
                case 2:
                    return CryptoHelpers.OpenStoreFromBytes(File.ReadAllBytes(ByteSegmentFactory.FU(store)), password, true);
                case 20:
                    throw Pkcs11Unavailable();
                default:
                    throw new NSSystemException("Cannot open certificate store: store type " + type + " is not a certificate store.");
            }
        }

        /// <summary>A private key is there when the context has CERT_KEY_SPEC_PROP_ID (6), as CryptoHelpers.FindCertificate checks.</summary>
        internal static bool HasPrivateKey(IntPtr context) {
            int size = 0;
            WinSSL.CertGetCertificateContextProperty(context, 6, IntPtr.Zero, ref size);
            return size > 0;
        }

        /// <summary>SHA-1 of the encoded certificate, upper-case hex.</summary>
        internal static string Thumbprint(byte[] encoded) {
            byte[] hash = SHA1.Create().ComputeHash(encoded);
            StringBuilder text = new StringBuilder(hash.Length * 2);
            foreach (byte b in hash) text.Append(b.ToString("X2"));
            return text.ToString();
        }
    }
}
