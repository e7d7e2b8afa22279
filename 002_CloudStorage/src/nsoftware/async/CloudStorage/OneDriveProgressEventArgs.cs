/*
 * Reports transfer progress to handlers: the direction, the bytes moved so far, the total bytes
 * and a whole-number percentage, all filled internally and read-only.
 */
namespace nsoftware.@async.CloudStorage {
  using System;

  public class OneDriveProgressEventArgs : EventArgs {

    internal string Charset = null;
    internal int _Direction = 0;
    public int Direction {
      get {return _Direction;}
    }
    internal long _BytesTransferred = 0;
    public long BytesTransferred {
      get {return _BytesTransferred;}
    }
    /// <summary>
    /// TotalBytes is a long, like BytesTransferred, so sizes beyond the int range fit.
    /// </summary>
    internal long _TotalBytes = 0;
    public long TotalBytes {
      get {return _TotalBytes;}
    }
    internal int _PercentDone = 0;
    public int PercentDone {
      get {return _PercentDone;}
    }
  }
}
