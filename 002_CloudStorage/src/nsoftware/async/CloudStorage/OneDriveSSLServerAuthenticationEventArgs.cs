/*
 * Presents the server certificate's encoded form, subject, issuer and a status string to handlers.
 * A handler chooses whether to accept the certificate by setting Accept, which starts false.
 */
namespace nsoftware.@async.CloudStorage {
  using System;
  using global::CloudStorage;

  public class OneDriveSSLServerAuthenticationEventArgs : EventArgs {

    internal string Charset = null;
    internal byte[] _CertEncodedB = null;
    public byte[] CertEncodedB {
      get {return _CertEncodedB;}
    }
    /// <summary>
    /// This string is computed on every read by passing CertEncodedB and Charset to TextCodec.T; no
    /// string is cached.
    /// </summary>
    public string CertEncoded {
      get {return TextCodec.T(CertEncodedB, Charset);}
    }
    internal string _CertSubject = null;
    public string CertSubject {
      get {return _CertSubject;}
    }
    internal string _CertIssuer = null;
    public string CertIssuer {
      get {return _CertIssuer;}
    }
    internal string _Status = null;
    public string Status {
      get {return _Status;}
    }
    internal bool _Accept = false;
    public bool Accept {
      get {return _Accept;}
      set {_Accept = value;}
    }
  }
}
