using System.Collections;
using global::CloudStorage;

namespace nsoftware.async.CloudStorage
{
    // GoogleDrive's enums (only the values the code names; the engine keeps each as its int) and
    // the public views of the engine's records and lists.

    public enum GoogleDriveEncryptionAlgorithms { eaAES }
    /// <summary>
    /// Only the first value is named, so lrsUser is 0, the enum's default value.
    /// </summary>
    public enum GoogleDriveListResourcesScopes { lrsUser }
    public enum GoogleDriveSSLProviders { sslpAutomatic }

    /// <summary>
    /// A live view over the engine's DriveFileEntry. Setters write straight into that entry, so
    /// every view wrapping the same entry sees the change.
    /// </summary>
    public class GDriveResource
    {
        internal readonly DriveFileEntry entry;
        internal GDriveResource(DriveFileEntry entry) { this.entry = entry; }
        public string Id => entry.id;
        /// <summary>
        /// A null from the caller is stored as an empty string, so the settable string fields never
        /// become null through this class.
        /// </summary>
        public string Name { get => entry.name; set => entry.name = value ?? ""; }
        public string MimeType { get => entry.mimeType; set => entry.mimeType = value ?? ""; }
        public string Description { get => entry.description; set => entry.description = value ?? ""; }
        public string CreatedTime => entry.createdTime;
        public string ModifiedTime => entry.modifiedTime;
        public string ParentIds => entry.parents;
        public long Size => entry.size;
        public bool Starred { get => entry.starred; set => entry.starred = value; }
        public bool Trashed => entry.trashed;
    }

    public class GDriveChange
    {
        internal readonly DriveChangeEntry entry;
        internal GDriveChange(DriveChangeEntry entry) { this.entry = entry; }
        public string ResourceId => entry.resourceId;
        public string SharedDriveId => entry.sharedDriveId;
        public string Time => entry.time;
        public bool Removed => entry.removed;
        /// <summary>
        /// A new wrapper is made on every read, so two reads are not the same object. The result is
        /// null when the change has no resource entry.
        /// </summary>
        public GDriveResource Resource => entry.resource == null ? null : new GDriveResource(entry.resource);
    }

    public class GDrivePermission
    {
        internal readonly DrivePermissionEntry entry;
        internal GDrivePermission(DrivePermissionEntry entry) { this.entry = entry; }
        /// <summary>A permission to add to Permissions for UpdatePermissions (action 1 create, 2 update the role, 3 delete).</summary>
        public GDrivePermission(string role, string permissionType, string email) { entry = new DrivePermissionEntry { role = role ?? "", type = permissionType ?? "", emailAddress = email ?? "", domain = email ?? "", action = 1 }; }
        public string Id => entry.id;
        public string Role { get => entry.role; set => entry.role = value ?? ""; }
        public string PermissionType => entry.type;
        public string Email => entry.emailAddress;
        /// <summary>
        /// The public constructor puts email into both emailAddress and domain, so a new permission
        /// has Domain equal to Email.
        /// </summary>
        public string Domain => entry.domain;
        /// <summary>
        /// Only 1, 2 and 3 have a meaning, but the setter accepts any int.
        /// </summary>
        public int Action { get => entry.action; set => entry.action = value; }
    }

    public class GDriveSharedDrive
    {
        internal readonly SharedDriveEntry entry;
        internal GDriveSharedDrive(SharedDriveEntry entry) { this.entry = entry; }
        public string Id => entry.id;
        public string Name => entry.name;
        public string CreatedTime => entry.createdTime;
        public bool Hidden => entry.hidden;
        public int Restrictions => entry.restrictions;
    }

    public class GDriveAccount
    {
        internal readonly DriveAccountInfo info;
        internal GDriveAccount(DriveAccountInfo info) { this.info = info; }
        public string DisplayName => info.displayName;
        public string Email => info.emailAddress;
        public string PermissionId => info.permissionId;
        public long TotalSpace => info.limit;
        public long UsedSpace => info.usage;
        public long DriveUsedSpace => info.usageInDrive;
        public long DriveTrashSpace => info.usageInDriveTrash;
    }

    /// <summary>
    /// Wrap casts with no check, so the ArrayList must hold only DriveFileEntry objects, or reading
    /// an item throws InvalidCastException. Unwrap hands back the very entry, not a copy.
    /// </summary>
    public class GDriveResourceList : EngineListView<GDriveResource>
    {
        internal GDriveResourceList(ArrayList list, bool readOnly) : base(list, readOnly) { }
        internal override GDriveResource Wrap(object entry) => new GDriveResource((DriveFileEntry)entry);
        internal override object Unwrap(GDriveResource item) => item.entry;
    }

    public class GDriveChangeList : EngineListView<GDriveChange>
    {
        internal GDriveChangeList(ArrayList list, bool readOnly) : base(list, readOnly) { }
        internal override GDriveChange Wrap(object entry) => new GDriveChange((DriveChangeEntry)entry);
        internal override object Unwrap(GDriveChange item) => item.entry;
    }

    public class GDrivePermissionList : EngineListView<GDrivePermission>
    {
        internal GDrivePermissionList(ArrayList list, bool readOnly) : base(list, readOnly) { }
        internal override GDrivePermission Wrap(object entry) => new GDrivePermission((DrivePermissionEntry)entry);
        internal override object Unwrap(GDrivePermission item) => item.entry;
    }

    public class GDriveSharedDriveList : EngineListView<GDriveSharedDrive>
    {
        internal GDriveSharedDriveList(ArrayList list, bool readOnly) : base(list, readOnly) { }
        internal override GDriveSharedDrive Wrap(object entry) => new GDriveSharedDrive((SharedDriveEntry)entry);
        internal override object Unwrap(GDriveSharedDrive item) => item.entry;
    }
}
