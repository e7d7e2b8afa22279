/*
 * Hands one header field name and its value to header event handlers, both read-only.
 */
namespace nsoftware.@async.CloudStorage {
  using System;

  public class OneDriveHeaderEventArgs : EventArgs {

    internal string Charset = null;
    internal string _Field = null;
    public string Field {
      get {return _Field;}
    }
    internal string _Value = null;
    public string Value {
      get {return _Value;}
    }
  }
}
