namespace CloudStorage
{
    /// <summary>
    /// A Google Drive file or folder as the Drive API gives it (files resource): the fields the
    /// engine reads and writes back.
    /// </summary>
    public class DriveFileEntry
    {
        internal string id = "", name = "", mimeType = "", description = "", createdTime = "", modifiedTime = "", parents = "", driveId = "";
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

namespace CloudStorage
{
    /// <summary>A change of the changes list: the resource (or shared drive) changed, whether it was removed, when.</summary>
    public class DriveChangeEntry
    {
        internal string resourceId = "", sharedDriveId = "", time = "", changeType = "";
        internal bool removed;
        internal DriveFileEntry resource;
    }

    /// <summary>A permission of a resource or shared drive as the Drive API gives it.</summary>
    public class DrivePermissionEntry
    {
        internal string id = "", role = "", type = "", emailAddress = "", domain = "", displayName = "";
        internal bool allowFileDiscovery;
        /// <summary>What UpdatePermissions does with it: 0 nothing, 1 create, 2 update the role, 3 delete.</summary>
        internal int action;
    }

    /// <summary>A shared drive: restrictions 1 adminManagedRestrictions, 2 copyRequiresWriterPermission, 4 domainUsersOnly, 8 driveMembersOnly.</summary>
    public class SharedDriveEntry
    {
        internal string id = "", name = "", createdTime = "";
        internal bool hidden;
        internal int restrictions;
    }

    /// <summary>The user's account and storage quota (the Drive API's about resource).</summary>
    public class DriveAccountInfo
    {
        internal string displayName = "", emailAddress = "", permissionId = "";
        internal long limit = -1, usage, usageInDrive, usageInDriveTrash;
    }
}
