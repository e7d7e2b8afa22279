/*
 * Reports a transfer step to handlers: the direction, the running byte count, a whole-number
 * percentage and the data as raw bytes.
 */
namespace nsoftware.@async.CloudStorage {
  using System;
  using global::CloudStorage;

  public class OneDriveTransferEventArgs : EventArgs {

    internal string Charset = null;
    internal int _Direction = 0;
    public int Direction {
      get {return _Direction;}
    }
    internal long _BytesTransferred = 0;
    public long BytesTransferred {
      get {return _BytesTransferred;}
    }
    internal int _PercentDone = 0;
    public int PercentDone {
      get {return _PercentDone;}
    }
    internal byte[] _TextB = null;
    public byte[] TextB {
      get {return _TextB;}
    }
    /// <summary>
    /// Text is rebuilt on every read by passing TextB and Charset to TextCodec.T, so it follows the
    /// raw bytes without caching a string.
    /// </summary>
    public string Text {
      get {return TextCodec.T(TextB, Charset);}
    }
  }
}
