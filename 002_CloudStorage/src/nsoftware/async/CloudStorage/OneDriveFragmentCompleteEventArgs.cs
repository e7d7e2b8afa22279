/*
 * Reports which fragment has finished and how many fragments there are.
 */
namespace nsoftware.@async.CloudStorage {
  using System;

  public class OneDriveFragmentCompleteEventArgs : EventArgs {

    internal string Charset = null;
    internal int _FragmentNumber = 0;
    public int FragmentNumber {
      get {return _FragmentNumber;}
    }
    internal int _FragmentCount = 0;
    public int FragmentCount {
      get {return _FragmentCount;}
    }
    /// <summary>
    /// Interrupt is the only writable member and starts false; a value a handler sets stays in the
    /// field, where internal code can read it after the handler returns.
    /// </summary>
    internal bool _Interrupt = false;
    public bool Interrupt {
      get {return _Interrupt;}
      set {_Interrupt = value;}
    }
  }
}
