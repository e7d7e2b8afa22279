/*
 * Carries one drive's details to drive-list event handlers. Internal code fills the fields, and
 * handlers read them through get-only properties.
 */
namespace nsoftware.@async.CloudStorage {
  using System;

  public class OneDriveDriveListEventArgs : EventArgs {

    internal string Charset = null;
    internal string _Id = null;
    public string Id {
      get {return _Id;}
    }
    internal string _Name = null;
    public string Name {
      get {return _Name;}
    }
    internal string _Description = null;
    public string Description {
      get {return _Description;}
    }
    /// <summary>
    /// The drive type is an integer code and is zero until it is assigned.
    /// </summary>
    internal int _DriveType = 0;
    public int DriveType {
      get {return _DriveType;}
    }
    /// <summary>
    /// The owner fields stay null unless the code raising the event assigns them.
    /// </summary>
    internal string _OwnerId = null;
    public string OwnerId {
      get {return _OwnerId;}
    }
    internal string _OwnerName = null;
    public string OwnerName {
      get {return _OwnerName;}
    }
  }
}
