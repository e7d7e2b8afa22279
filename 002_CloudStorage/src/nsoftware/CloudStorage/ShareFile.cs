/*
 * Supplies the license check for the ShareFile component and the argument objects that SharePoint
 * events pass to their handlers. The license provider first looks for a key saved in the license
 * context at runtime and copies it onto the component instance. When there is no saved key, it
 * asks LicenseKeyReader.T for one and stores any result back in the context. Each event argument
 * class keeps its values in internal fields, so code in this assembly can fill them while handlers
 * see read-only properties. Interrupt and Accept also have setters, which let a handler hand a
 * value back.
 */
using System;
using CloudStorage;
using System.ComponentModel;


namespace nsoftware.CloudStorage {
  /// <summary>
  /// Supplies the license for ShareFile through the LicenseProvider mechanism. A key saved in the
  /// context is preferred, and a key from LicenseKeyReader.T is kept for later lookups.
  /// </summary>
  internal sealed class ShareFileExtraValues : LicenseProvider {
    public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions) {
      BinaryLicense lic = null;
      // A missing context yields null instead of throwing, which is the only case that returns
      // null.
      if (context == null) return null;

      // A runtime lookup failure is swallowed, so a context that cannot return a saved key falls
      // through to the key-reading path below.
      if (context.UsageMode == LicenseUsageMode.Runtime){
        string contextKey = null;
        try{ contextKey = context.GetSavedLicenseKey(type, null); }catch(Exception){}
        if (contextKey != null) {
          // The key gets a terminating zero character before it is converted with the platform
          // default encoding, so "abc" becomes the bytes of "abc" followed by a zero byte. The
          // cast on the next line sits outside any try, so an instance that is not a ShareFile
          // throws InvalidCastException here.
          lic = new BinaryLicense((System.Text.Encoding.Default.GetBytes(contextKey + "\0")));
          ShareFile ctl = (ShareFile)instance;
          // The component keeps the saved key, so it remains available on the instance after
          // licensing.
          ctl.RuntimeLicense = contextKey;
        }
        if (lic != null) return lic;
      }

      // This path is reached at design time, or at runtime when no key was saved. Exceptions from
      // LicenseKeyReader.T are swallowed, and only a non-null key is stored, so a later runtime
      // call can find it at the saved-key lookup above.
      if (lic == null) {
        string key = null;
        int lic_sta = 0;
        try{ key = LicenseKeyReader.T(81, type, ref lic_sta); }catch(Exception){}
        if (key != null) context.SetSavedLicenseKey(type, key);
      }

      // Whatever happened above, this path returns a license built from null bytes and never
      // throws.
      return new BinaryLicense(null);
    }
  }
  /// <summary>
  /// The fields are internal, so handlers cannot change the listed values and only code in this
  /// assembly sets them.
  /// </summary>
  public class SharePointDocumentLibraryListEventArgs : EventArgs {
    /// <summary>
    /// In the classes shown here, Charset is read only by CertEncoded and Text. Elsewhere it stays
    /// unused unless internal code reads it.
    /// </summary>
    internal string Charset = null;

    internal string _Id = null;
    public string Id {
      get { return _Id; }
    }

    internal string _Name = null;
    public string Name {
      get { return _Name; }
    }

    internal string _Description = null;
    public string Description {
      get { return _Description; }
    }

    internal string _OwnerId = null;
    public string OwnerId {
      get { return _OwnerId; }
    }

    internal string _OwnerName = null;
    public string OwnerName {
      get { return _OwnerName; }
    }

  }
  public class SharePointEndTransferEventArgs : EventArgs {
    internal string Charset = null;

    internal int _Direction = 0;
    public int Direction {
      get { return _Direction; }
    }

  }
  public class SharePointErrorEventArgs : EventArgs {
    internal string Charset = null;

    internal int _ErrorCode = 0;
    public int ErrorCode {
      get { return _ErrorCode; }
    }

    internal string _Description = null;
    public string Description {
      get { return _Description; }
    }

  }
  public class SharePointFragmentCompleteEventArgs : EventArgs {
    internal string Charset = null;

    internal int _FragmentNumber = 0;
    public int FragmentNumber {
      get { return _FragmentNumber; }
    }

    internal int _FragmentCount = 0;
    public int FragmentCount {
      get { return _FragmentCount; }
    }

    /// <summary>
    /// This is the one writable property in this class. A handler's assignment stays in _Interrupt
    /// for the raising code to read after the handler returns.
    /// </summary>
    internal bool _Interrupt = false;
    public bool Interrupt {
      get { return _Interrupt; }
      set { _Interrupt = value; }
    }

  }
  public class SharePointHeaderEventArgs : EventArgs {
    internal string Charset = null;

    internal string _Field = null;
    public string Field {
      get { return _Field; }
    }

    internal string _Value = null;
    public string Value {
      get { return _Value; }
    }

  }
  public class SharePointLogEventArgs : EventArgs {
    internal string Charset = null;

    internal int _LogLevel = 0;
    public int LogLevel {
      get { return _LogLevel; }
    }

    internal string _Message = null;
    public string Message {
      get { return _Message; }
    }

    internal string _LogType = null;
    public string LogType {
      get { return _LogType; }
    }

  }
  public class SharePointProgressEventArgs : EventArgs {
    internal string Charset = null;

    internal int _Direction = 0;
    public int Direction {
      get { return _Direction; }
    }

    internal long _BytesTransferred = 0;
    public long BytesTransferred {
      get { return _BytesTransferred; }
    }

    internal long _TotalBytes = 0;
    public long TotalBytes {
      get { return _TotalBytes; }
    }

    internal int _PercentDone = 0;
    public int PercentDone {
      get { return _PercentDone; }
    }

  }
  public class SharePointResourceListEventArgs : EventArgs {
    internal string Charset = null;

    internal string _Id = null;
    public string Id {
      get { return _Id; }
    }

    internal string _Name = null;
    public string Name {
      get { return _Name; }
    }

    internal string _Path = null;
    public string Path {
      get { return _Path; }
    }

    internal int _ResourceType = 0;
    public int ResourceType {
      get { return _ResourceType; }
    }

    internal string _CreatedTime = null;
    public string CreatedTime {
      get { return _CreatedTime; }
    }

    internal string _ModifiedTime = null;
    public string ModifiedTime {
      get { return _ModifiedTime; }
    }

    internal long _Size = 0;
    public long Size {
      get { return _Size; }
    }

    internal string _ETag = null;
    public string ETag {
      get { return _ETag; }
    }

    internal bool _Deleted = false;
    public bool Deleted {
      get { return _Deleted; }
    }

  }
  public class SharePointSiteListEventArgs : EventArgs {
    internal string Charset = null;

    internal string _Id = null;
    public string Id {
      get { return _Id; }
    }

    internal string _Name = null;
    public string Name {
      get { return _Name; }
    }

    internal string _URL = null;
    public string URL {
      get { return _URL; }
    }

  }
  public class SharePointSSLServerAuthenticationEventArgs : EventArgs {
    internal string Charset = null;

    /// <summary>
    /// CertEncoded passes these bytes and Charset to TextDecoder.T on every read, and no result is
    /// cached. Both properties therefore reflect the same field.
    /// </summary>
    internal byte[] _CertEncodedB = null;
    public byte[] CertEncodedB {
      get { return _CertEncodedB; }
    }
    public string CertEncoded {
      get { return TextDecoder.T(CertEncodedB, Charset); }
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

    /// <summary>
    /// Accept starts as false unless internal code sets it first. A handler can overwrite it, and
    /// the raising code reads the stored value back.
    /// </summary>
    internal bool _Accept = false;
    public bool Accept {
      get { return _Accept; }
      set { _Accept = value; }
    }

  }
  public class SharePointSSLStatusEventArgs : EventArgs {
    internal string Charset = null;

    internal string _Message = null;
    public string Message {
      get { return _Message; }
    }

  }
  public class SharePointStartTransferEventArgs : EventArgs {
    internal string Charset = null;

    internal int _Direction = 0;
    public int Direction {
      get { return _Direction; }
    }

  }
  public class SharePointTransferEventArgs : EventArgs {
    internal string Charset = null;

    internal int _Direction = 0;
    public int Direction {
      get { return _Direction; }
    }

    internal long _BytesTransferred = 0;
    public long BytesTransferred {
      get { return _BytesTransferred; }
    }

    internal int _PercentDone = 0;
    public int PercentDone {
      get { return _PercentDone; }
    }

    /// <summary>
    /// Text works like CertEncoded: each read passes TextB and Charset to TextDecoder.T anew.
    /// </summary>
    internal byte[] _TextB = null;
    public byte[] TextB {
      get { return _TextB; }
    }
    public string Text {
      get { return TextDecoder.T(TextB, Charset); }
    }

  }
}
