namespace nsoftware.async.CloudStorage {
	using System;
	using global::CloudStorage;

	///<summary> A GoogleStorageSSLServerAuthenticationEventArgs object is included with the @link{GoogleStorage.OnSSLServerAuthentication} event. </summary>
	public class GoogleStorageSSLServerAuthenticationEventArgs : EventArgs {

		/// <summary>
		/// Charset is the encoding CertEncoded uses to turn the raw certificate bytes into text.
		/// </summary>
		internal String Charset = null;

		/// <summary>
		/// The encoded server certificate.
		/// </summary>
		/// <remarks>
		/// The encoded server certificate.
		/// </remarks>
		public byte[] CertEncodedB {
			get {
				return _CertEncodedB;
			}
		}
		internal byte[] _CertEncodedB = null;

		/// <summary>
		/// The encoded server certificate.
		/// </summary>
		/// <remarks>
		/// The encoded server certificate.
		/// </remarks>
		public string CertEncoded {
			// The conversion runs again on every read, and nothing is cached here. CertEncodedB
			// keeps the original bytes.
			get { // read-only string property
				return TextCodec.T(_CertEncodedB, Charset);
			}
		}

		/// <summary>
		/// The subject of the received certificate.
		/// </summary>
		/// <remarks>
		/// The subject of the received certificate.
		/// </remarks>
		public string CertSubject {
			get {
				return _CertSubject;
			}
		}
		internal string _CertSubject = null;

		/// <summary>
		/// The issuer of the received certificate.
		/// </summary>
		/// <remarks>
		/// The issuer of the received certificate.
		/// </remarks>
		public string CertIssuer {
			get {
				return _CertIssuer;
			}
		}
		internal string _CertIssuer = null;

		/// <summary>
		/// The status of certificate presented by the server.
		/// </summary>
		/// <remarks>
		/// The status of certificate presented by the server.
		/// </remarks>
		public string Status {
			get {
				return _Status;
			}
		}
		internal string _Status = null;

		/// <summary>
		/// Determines whether the certificate is accepted.
		/// </summary>
		/// <remarks>
		/// Determines whether the certificate is accepted.
		/// </remarks>
		public bool Accept
		{
			get {
				return _Accept;
			}
			// Accept is the only writable property and starts false. The handler's decision comes
			// back through it.
			set {
				_Accept = value;
			}
		}
		internal bool _Accept = false;
	}
}
