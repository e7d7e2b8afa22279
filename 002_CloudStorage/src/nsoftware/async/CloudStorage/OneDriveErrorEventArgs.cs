/*
 * Passes an error code and its text description to error event handlers; handlers can read both
 * but cannot change them.
 */
namespace nsoftware.@async.CloudStorage {
  using System;

  public class OneDriveErrorEventArgs : EventArgs {

    internal string Charset = null;
    internal int _ErrorCode = 0;
    public int ErrorCode {
      get {return _ErrorCode;}
    }
    internal string _Description = null;
    public string Description {
      get {return _Description;}
    }
  }
}
