/*
 * Presents a server certificate to handlers as raw bytes and as decoded text, along with its
 * subject, issuer and status. Accept is the only writable member, letting a handler record its
 * decision.
 */
namespace nsoftware.CloudStorage {
    using System;


    public class CloudFilesSSLServerAuthenticationEventArgs : System.EventArgs {

		internal string Charset = null;

		internal byte[] _CertEncodedB = null;
		public byte[] CertEncodedB {
			get { return _CertEncodedB; }
		}

		/// <summary>
		/// Decodes CertEncodedB with the Charset field on every read.
		/// </summary>
		public string CertEncoded {
			get { return global::CloudStorage.TextDecoder.Decode(this.CertEncodedB, Charset); }
		}

		internal string _CertSubject = null;
		public string CertSubject {
			get { return _CertSubject; }
		}

		internal string _CertIssuer = null;
		public string CertIssuer {
			get { return _CertIssuer; }
		}

		internal string _Status = null;
		public string Status {
			get { return _Status; }
		}

		internal bool _Accept = false;
		public bool Accept {
			get { return _Accept; }
			set { _Accept = value; }
		}

    }
}
