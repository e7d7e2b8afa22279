/*
 * Describes one listed resource to handlers: its id, name, path, description, type code,
 * timestamps, size, ETag and a deleted flag, all read-only.
 */
namespace nsoftware.@async.CloudStorage {
  using System;

  public class OneDriveResourceListEventArgs : EventArgs {

    internal string Charset = null;
    internal string _Id = null;
    public string Id {
      get {return _Id;}
    }
    internal string _Name = null;
    public string Name {
      get {return _Name;}
    }
    internal string _Path = null;
    public string Path {
      get {return _Path;}
    }
    internal string _Description = null;
    public string Description {
      get {return _Description;}
    }
    internal int _ResourceType = 0;
    public int ResourceType {
      get {return _ResourceType;}
    }
    /// <summary>
    /// The created and modified times are kept as strings, not parsed dates, so handlers must parse
    /// them themselves.
    /// </summary>
    internal string _CreatedTime = null;
    public string CreatedTime {
      get {return _CreatedTime;}
    }
    internal string _ModifiedTime = null;
    public string ModifiedTime {
      get {return _ModifiedTime;}
    }
    /// <summary>
    /// Size is a long and defaults to zero when it is not assigned.
    /// </summary>
    internal long _Size = 0;
    public long Size {
      get {return _Size;}
    }
    internal string _ETag = null;
    public string ETag {
      get {return _ETag;}
    }
    /// <summary>
    /// Deleted stays false unless the code raising the event sets it.
    /// </summary>
    internal bool _Deleted = false;
    public bool Deleted {
      get {return _Deleted;}
    }
  }
}
