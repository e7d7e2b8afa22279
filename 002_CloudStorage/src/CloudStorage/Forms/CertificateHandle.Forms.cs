using System;
using System.IO;
using System.Text;
using CertificateUtilities;
using nsoftware.Sys.Internal.Public;
namespace CloudStorage {
    /// <summary>
    /// The part of the certificate handle the selector form uses: where the certificate or key
    /// comes from (store type, store bytes, password, subject) and what was read from it. Store
    /// types: 0/1 user/machine system store, 2 PFX file, 6 PEM key file, 8 certificate file, 9
    /// certificate data, 10 SSH public key data, 13 SSH public key file, 14 PuTTY key file, 20
    /// PKCS #11 security key, 99 a key file whose format (2, 6 or 14) is found when read. (No
    /// accessibility here: the part that declares the rest of the class gives it.)
    /// </summary>
    partial class CertificateHandle {
        internal int storeType;
        internal byte[] storeBytes;
        internal string storePassword;
        internal string subjectQuery;
        internal byte[] encodedCertificate = new byte[0];
        internal bool hasPrivateKey;
        private string subjectName = "", issuerName = "", serialNumber = "", validTo = "", privateKeyText = "";
        private byte[] publicKeyText = new byte[0];

        internal CertificateHandle(int storeType, string store, string password, string subject)
            : this(storeType, ByteSegmentFactory.FS(store), password, subject) {
        }
        /// <summary>Reads the certificate or key the store, password and subject name ("*": the first).</summary>
        internal CertificateHandle(int storeType, byte[] store, string password, string subject) {
            this.storeType = storeType;
            storeBytes = store ?? new byte[0];
            storePassword = password ?? "";
            subjectQuery = subject ?? "";
            Read();
        }
        /// <summary>A certificate file (.cer/.der, DER or PEM).</summary>
        internal CertificateHandle(string certificateFile) : this(8, certificateFile, "", "*") {
        }
        /// <summary>Certificate data (PEM, base64 or DER).</summary>
        internal CertificateHandle(byte[] certificateData) : this(9, certificateData, "", "*") {
        }
        /// <summary>A certificate already read from a listed store.</summary>
        internal CertificateHandle(int storeType, byte[] store, string password, byte[] encoded) {
            this.storeType = storeType;
            storeBytes = store ?? new byte[0];
            storePassword = password ?? "";
            ReadEncoded(encoded);
            subjectQuery = subjectName;
        }

        internal int n() { return storeType; }
        internal byte[] A() { return storeBytes; }
        internal string M() { return storePassword; }
        internal string eM() { return subjectName; }
        internal string en() { return issuerName; }
        /// <summary>Expiry as CryptoHelpers formats it ("dd-MMM-yyyy HH:mm:ss").</summary>
        internal string eK() { return validTo; }
        /// <summary>The private key as PEM text ("" when there is none).</summary>
        internal string eZ() { return privateKeyText; }
        /// <summary>The public key or certificate as text bytes: PEM, or an OpenSSH key line.</summary>
        internal byte[] ee() { return publicKeyText; }
        internal string VB() { return encodedCertificate.Length == 0 ? "" : StoreService.Thumbprint(encodedCertificate); }
        /// <summary>Serial number, upper-case big-endian hex as CryptoHelpers.FindCertificateBySerial compares it.</summary>
        internal string VG() { return serialNumber; }

        private string StorePath() { return ByteSegmentFactory.FU(storeBytes); }

        private void Read() {
            switch (storeType) {
                case 0:
                case 1:
                case 2:
                    ReadFromStore();
                    break;
                case 6:
                    ReadPem(File.ReadAllText(StorePath()));
                    break;
                case 8:
                    ReadCertificateData(File.ReadAllBytes(StorePath()));
                    break;
                case 9:
                    ReadCertificateData(storeBytes);
                    break;
                case 10:
                    publicKeyText = Encoding.UTF8.GetBytes(KeyFileReader.ReadSshPublicKey(ByteSegmentFactory.FU(storeBytes)));
                    break;
                case 13:
                    publicKeyText = Encoding.UTF8.GetBytes(KeyFileReader.ReadSshPublicKey(File.ReadAllText(StorePath())));
                    break;
                case 14:
                    ReadPpk(File.ReadAllText(StorePath()));
                    break;
                case 20:
                    throw StoreService.Pkcs11Unavailable();
                case 99:
                    // The format is taken from the file: PuTTY, PEM, else PFX.
                    string text = ByteSegmentFactory.Latin1.GetString(File.ReadAllBytes(StorePath()));
                    storeType = text.StartsWith("PuTTY-User-Key-File-") ? 14 : text.Contains("-----BEGIN ") ? 6 : 2;
                    Read();
                    break;
                default:
                    throw new NSSystemException("Unsupported certificate store type: " + storeType + ".");
            }
        }

        private void ReadFromStore() {
            IntPtr store = StoreService.OpenStore(storeType, storeBytes, storePassword);
            try {
                IntPtr context = CryptoHelpers.FindCertificate(store, subjectQuery, null, false);
                ReadContext(context);
                hasPrivateKey = StoreService.HasPrivateKey(context);
            } finally {
                WinSSL.CertCloseStore(store, 0);
            }
        }

        private void ReadEncoded(byte[] encoded) {
            IntPtr context = WinSSL.CertCreateCertificateContext(65537, encoded, encoded.Length);
            if (context == IntPtr.Zero) throw new NSSystemException("Cannot read certificate: " + rt.B());
            try {
                ReadContext(context);
            } finally {
                WinSSL.CertFreeCertificateContext(context);
            }
        }

        private unsafe void ReadContext(IntPtr context) {
            encodedCertificate = CryptoHelpers.GetCertificateBytes(context);
            subjectName = CryptoHelpers.GetSubjectName(context);
            issuerName = CryptoHelpers.GetIssuerName(context);
            validTo = CryptoHelpers.GetValidTo(context);
            CERT_INFO* info = ((CERT_CONTEXT*) context)->pCertInfo;
            byte* serial = (byte*) info->SerialNumber.pbData;
            StringBuilder text = new StringBuilder();
            for (int index = info->SerialNumber.cbData; index > 0;) text.Append(serial[--index].ToString("X2"));
            serialNumber = text.ToString();
        }

        /// <summary>A certificate (PEM, DER or base64), or a PEM public key.</summary>
        private void ReadCertificateData(byte[] data) {
            string text = ByteSegmentFactory.Latin1.GetString(data);
            byte[] der;
            if (text.Contains("-----BEGIN ")) {
                der = KeyFileReader.PemBlock(text, "CERTIFICATE");
                if (der == null) {
                    ReadPem(text);
                    return;
                }
            } else if (data.Length > 0 && data[0] == 0x30) {
                der = data;
            } else {
                der = Convert.FromBase64String(text.Trim());
            }
            ReadEncoded(der);
            publicKeyText = Encoding.UTF8.GetBytes(KeyFileReader.Pem("CERTIFICATE", der));
        }

        private void ReadPem(string text) {
            KeyFileReader.ReadPem(text, storePassword, out privateKeyText, out string publicKey, out byte[] certificate);
            publicKeyText = Encoding.UTF8.GetBytes(publicKey);
            hasPrivateKey = privateKeyText.Length > 0;
            if (certificate != null) ReadEncoded(certificate);
        }

        private void ReadPpk(string text) {
            KeyFileReader.ReadPpk(text, storePassword, out privateKeyText, out string publicKey);
            publicKeyText = Encoding.UTF8.GetBytes(publicKey);
            hasPrivateKey = true;
        }
    }
}
