using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace CloudStorage {
    /// <summary>The part of the certificate handle the TLS handshake uses: its chain and signing key.</summary>
    partial class CertificateHandle {
        internal X500DistinguishedName GetSubjectName() { return new X509Certificate2(encodedCertificate).SubjectName; }

        internal bool IsSelfSigned() { return subjectName == issuerName; }

        /// <summary>This certificate followed by its issuers found among the given certificates.</summary>
        internal CertificateHandle[] BuildChain(IList others) {
            List<CertificateHandle> candidates = new List<CertificateHandle>();
            foreach (object other in others) candidates.Add((CertificateHandle)other);
            List<CertificateHandle> chain = new List<CertificateHandle> { this };
            for (CertificateHandle last = this; !last.IsSelfSigned();) {
                last = last.FindIssuer(candidates);
                if (last == null || chain.Contains(last)) break;
                chain.Add(last);
            }
            return chain.ToArray();
        }

        internal CertificateHandle FindIssuer(List<CertificateHandle> candidates) {
            return candidates.Find(candidate => candidate.subjectName == issuerName && candidate != this);
        }

        /// <summary>The certificate's own key signs (the key stays with the certificate).</summary>
        internal SigningInfo GetSigningInfo() { return new SigningInfo(this, null, true); }
    }
}
