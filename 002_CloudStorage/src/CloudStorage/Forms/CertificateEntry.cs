using System;
using CertificateUtilities;
using nsoftware.Sys.Internal.Public;
namespace CloudStorage {
    /// <summary>One row of the selector form's certificate lists: a certificate of a listed store.</summary>
    internal class CertificateEntry {
        private readonly int storeType;
        private readonly byte[] store;
        private readonly string password;
        private readonly byte[] encoded;
        private readonly string subject, issuer, expiry;
        private CertificateHandle handle;

        internal CertificateEntry(int storeType, byte[] store, string password, byte[] encoded) {
            this.storeType = storeType;
            this.store = store;
            this.password = password;
            this.encoded = encoded;
            IntPtr context = WinSSL.CertCreateCertificateContext(65537, encoded, encoded.Length);
            // A zero context means the bytes could not be read as a certificate, and no entry is
            // made.
            if (context == IntPtr.Zero) throw new NSSystemException("Cannot read certificate: " + rt.B());
            // The names are copied out as strings so the context can be freed at once, even when
            // reading one of them throws.
            try {
                subject = CryptoHelpers.GetSubjectName(context);
                issuer = CryptoHelpers.GetIssuerName(context);
                expiry = CryptoHelpers.GetValidTo(context);
            } finally {
                WinSSL.CertFreeCertificateContext(context);
            }
        }
        internal string t() { return subject; }
        internal string E() { return issuer; }
        /// <summary>Expiry as CryptoHelpers formats it ("dd-MMM-yyyy HH:mm:ss").</summary>
        internal string a() { return expiry; }
        internal string B() { return StoreService.Thumbprint(encoded); }
        /// <summary>The certificate as a handle on its store (made once).</summary>
        internal CertificateHandle F() {
            // Built on the first call from the store, password and bytes given at construction,
            // then kept; later calls return that same handle.
            if (handle == null) handle = new CertificateHandle(storeType, store, password, encoded);
            return handle;
        }
    }
}
