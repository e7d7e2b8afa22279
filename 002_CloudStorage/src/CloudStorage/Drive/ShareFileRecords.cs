namespace CloudStorage
{
    /// <summary>
    /// A ShareFile link (share): what a share reply holds, and the options a new link is created
    /// with (the ShareFile component's CreateLinkOptions).
    /// </summary>
    public class LinkOptionsEngine
    {
        internal string id = "", uri = "", title = "", creationDate = "", expirationDate = "";
        /// <summary>0 Send, 1 Request.</summary>
        internal int shareType;
        /// <summary>0 Anonymous, 1 RequireUserInfo, 2 RequireLoginEmployeesAndClients, 3 RequireLoginEmployeesOnly.</summary>
        internal int accessLevel;
        internal bool viewOnly, notifyOnUse;
        internal int maxDownloads = -1, totalDownloads;

        public void H(string value) => id = value ?? "";
        public void p(string value) => uri = value ?? "";
        public void r(string value) => title = value ?? "";
        public void A(int value) => shareType = value;
        public void x(int value) => accessLevel = value;
        public void y(string value) => creationDate = value ?? "";
        public void E(string value) => expirationDate = value ?? "";
        public void F(bool value) => viewOnly = value;
        public void U(int value) => maxDownloads = value;
        public void O(bool value) => notifyOnUse = value;
        public void q(int value) => totalDownloads = value;
        /// <summary>The link's id.</summary>
        public string Source() => id;

        public void Reset()
        {
            id = uri = title = creationDate = expirationDate = "";
            shareType = accessLevel = totalDownloads = 0;
            viewOnly = notifyOnUse = false;
            maxDownloads = -1;
        }
    }

    /// <summary>
    /// A ShareFile access control (permission) of a principal on an item, and the options a new one
    /// is created with (the ShareFile component's CreatePermissionOptions).
    /// </summary>
    public class PermissionOptionsEngine
    {
        internal bool canUpload, canDownload, canView, canDelete, canManagePermissions, notifyOnDownload, notifyOnUpload, isOwner;
        internal string itemId = "", principalId = "";

        public void D(bool value) => canUpload = value;
        public void J(bool value) => canDownload = value;
        public void y(bool value) => canView = value;
        public void c(bool value) => canDelete = value;
        public void F(bool value) => canManagePermissions = value;
        public void p(bool value) => notifyOnDownload = value;
        public void A(bool value) => notifyOnUpload = value;
        public void I(bool value) => isOwner = value;
        public void M(string value) => itemId = value ?? "";
        public void W(string value) => principalId = value ?? "";

        public void Reset()
        {
            canUpload = canDownload = canView = canDelete = canManagePermissions = notifyOnDownload = notifyOnUpload = isOwner = false;
            itemId = principalId = "";
        }
    }
}

namespace CloudStorage
{
    /// <summary>The events the ShareFile engine raises to its owner (the ShareFile component).</summary>
    public partial interface ICloudStorageComponent
    {
        void FireUserList(string id, string firstName, string lastName, string company, string email, string creationDate);
    }

    /// <summary>A ShareFile item (file, folder, link, note), as an item or search reply gives it; Value() is its id.</summary>
    public partial class TransferState : IItemInfoSink
    {
        internal string creatorFirstName = "", creatorLastName = "", creationDate = "", description = "", expirationDate = "", name = "", path = "", parentId = "";
        /// <summary>0 file, 1 folder, 2 link, 3 note, 4 symbolic link.</summary>
        internal int itemType;
        internal long size;

        public TransferState() : this("") { }

        public void SetCreatorFirstName(string v) => creatorFirstName = v ?? "";
        public void SetCreatorLastName(string v) => creatorLastName = v ?? "";
        public void SetCreationDate(string v) => creationDate = v ?? "";
        public void SetItemId(string v) => value = v ?? "";
        public void SetDisplayName(string v) => name = v ?? "";
        public void SetPath(string v) => path = v ?? "";
        public void SetItemType(int v) => itemType = v;
        public void SetSize(long v) => size = v;
        public void SetParentId(string v) => parentId = v ?? "";
        public void W(string v) => SetCreatorFirstName(v);
        public void D(string v) => SetCreatorLastName(v);
        public void y(string v) => SetCreationDate(v);
        public void p(string v) => description = v ?? "";
        public void J(string v) => expirationDate = v ?? "";
        public void g(string v) => SetItemId(v);
        public void n(string v) => SetDisplayName(v);
        public void r(string v) => SetPath(v);
        public void E(int v) => SetItemType(v);
        public void F(long v) => SetSize(v);
        public void v(string v) => SetParentId(v);
    }

    /// <summary>A ShareFile user (a user reply, and the user CreateUser sends).</summary>
    public partial class PathSet : IContactSink
    {
        internal string id = "", firstName = "", lastName = "", company = "", email = "", createdDate = "";

        public void SetId(string v) => id = v ?? "";
        public void SetFirstName(string v) => firstName = v ?? "";
        public void SetLastName(string v) => lastName = v ?? "";
        public void SetCompany(string v) => company = v ?? "";
        public void SetEmail(string v) => email = v ?? "";
        public void SetCreatedDate(string v) => createdDate = v ?? "";
        public void Clear() => id = firstName = lastName = company = email = createdDate = "";
    }
}

namespace CloudStorage
{
    public partial class OAuthData
    {
        /// <summary>How the token is got (the engines' grant mode; ShareFile uses 3).</summary>
        internal int accessTypeMode;
        public void mm(int mode) => accessTypeMode = mode;
    }
}
