/*
 * Passes one SSL status message string to handlers as a read-only property.
 */
namespace nsoftware.@async.CloudStorage {
  using System;

  public class OneDriveSSLStatusEventArgs : EventArgs {

    internal string Charset = null;
    internal string _Message = null;
    public string Message {
      get {return _Message;}
    }
  }
}
