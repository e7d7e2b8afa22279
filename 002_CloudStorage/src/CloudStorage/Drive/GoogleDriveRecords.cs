namespace CloudStorage
{
    /// <summary>
    /// A Google Drive file or folder as the Drive API gives it (files resource): the fields the
    /// engine reads and writes back.
    /// </summary>
    public class DriveFileEntry
    {
        internal string id = "", name = "", mimeType = "", description = "", createdTime = "", modifiedTime = "", parents = "";
        internal long size = -1;
        internal bool starred, trashed, copyRequiresWriterPermission;

        public void x(string value) => id = value ?? "";
        /// <summary>0 file, 1 folder.</summary>
        public int hp() => mimeType == "application/vnd.google-apps.folder" ? 1 : 0;
        public string q() => mimeType;
        public long hg() => size;
        public string L() => createdTime;
        public string r() => description;
        public string n() => modifiedTime;
        public bool hL() => starred;
        public bool g() => copyRequiresWriterPermission;
        /// <summary>The parent ids, comma-separated.</summary>
        public string z() => parents;
        public bool hx() => trashed;
    }

    /// <summary>
    /// A change to a Google Drive permission: action 0 none, 1 create, 2 update the role, 3 or more
    /// delete; role 0 owner, 1 organizer, 2 fileOrganizer, 4 writer, 5 commenter (3 reader on create);
    /// type 0 user, 1 group, 2 domain, 3 anyone.
    /// </summary>
    public class PermissionRequest
    {
        internal int action, role, type;
        internal string id = "", email = "", domain = "";
        internal bool allowFileDiscovery;

        public int A() => action;
        public void v(int value) => action = value;
        public string v() => id;
        public void g(string value) => id = value ?? "";
        public int g() => role;
        public void n(int value) => role = value;
        public int B() => type;
        public string F() => email;
        public string D() => domain;
        public bool I() => allowFileDiscovery;
    }
}
