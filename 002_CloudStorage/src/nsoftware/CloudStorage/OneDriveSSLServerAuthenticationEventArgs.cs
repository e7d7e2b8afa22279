/*
 * Shows a handler the server certificate's raw bytes, subject, issuer and status. It lets the
 * handler set Accept.
 */
using System;

namespace nsoftware.CloudStorage {
	public class OneDriveSSLServerAuthenticationEventArgs : System.EventArgs {
		public byte[] CertEncodedB	{ get { return _CertEncodedB; } }
		/// <summary>
		/// This is recomputed on every read by passing the raw bytes and Charset to TextDecoder.T.
		/// Nothing is cached.
		/// </summary>
		public String CertEncoded	{ get { return global::CloudStorage.TextDecoder.T(CertEncodedB, Charset); } }
		public String		CertSubject		{ get { return _CertSubject; } }
		public String		CertIssuer		{ get { return _CertIssuer; } }
		public String		Status			{ get { return _Status; } }
		/// <summary>
		/// Accept has a setter, so a handler can change _Accept.
		/// </summary>
		public bool			Accept			{ get { return _Accept; } set { _Accept = value; } }

		/// <summary>
		/// CertEncoded reads this value. It starts as null.
		/// </summary>
		internal String Charset = null;
		internal byte[] _CertEncodedB;
		internal String _CertSubject;
		internal String _CertIssuer;
		internal String _Status;
		internal bool _Accept;


		public OneDriveSSLServerAuthenticationEventArgs() {}
	}
}
