/*
 * Reports the transfer direction, as an integer code, to start-of-transfer event handlers.
 */
namespace nsoftware.@async.CloudStorage {
  using System;

  public class OneDriveStartTransferEventArgs : EventArgs {

    internal string Charset = null;
    internal int _Direction = 0;
    public int Direction {
      get {return _Direction;}
    }
  }
}
