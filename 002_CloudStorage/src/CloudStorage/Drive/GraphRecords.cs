// The Graph (OneDrive/SharePoint) engine's records are named twice in its files: ResourceInfo is its
// drive item and RequestOptions its drive, so each name stands for the one record.
global using ResourceInfo = CloudStorage.DriveItemRecord;
global using RequestOptions = CloudStorage.DriveInfoRecord;

namespace CloudStorage
{
    /// <summary>A Microsoft Graph driveItem as DriveClient2 reads it (the ResourceList event's fields and the rest it keeps).</summary>
    public class DriveItemRecord
    {
        internal string id = "", name = "", path = "", parentPath = "", parentId = "", driveId = "", description = "", eTag = "",
            created = "", modified = "", clientCreated = "", clientModified = "", mimeType = "", webUrl = "", crc32 = "", quickXor = "", sha1 = "";
        internal long size;
        internal int kind, childCount, hashIndex;
        internal bool deleted;

        public string r() => id;
        public string c() => name;
        /// <summary>The item's path: its parent's path and its name.</summary>
        public string FF() => path;
        public string Fi() => parentPath;
        public string x() => parentId;
        public string E() => description;
        /// <summary>0 file, 1 folder.</summary>
        public int FT() => kind;
        public string U() => created;
        public string p() => modified;
        public long FO() => size;
        public string v() => eTag;
        public bool n() => deleted;
        /// <summary>The hash chosen with W: 0 CRC32, 1 QuickXorHash, 2 SHA-1.</summary>
        public string H() => hashIndex == 2 ? sha1 : hashIndex == 1 ? quickXor : crc32;
        public string GetCreatedTime() => clientCreated;
        public string GetModifiedTime() => clientModified;

        public void c(int value) => childCount = value;
        public void J(string value) => clientCreated = value ?? "";
        public void F(string value) => clientModified = value ?? "";
        public void D(string value) => crc32 = value ?? "";
        public void y(string value) => created = value ?? "";
        public void I(bool value) => deleted = value;
        public void p(string value) => description = value ?? "";
        public void A(string value) => driveId = value ?? "";
        public void M(string value) => eTag = value ?? "";
        public void z(string value) => id = value ?? "";
        public void cs(string value) => mimeType = value ?? "";
        public void cc(string value) => modified = value ?? "";
        public void cJ(string value) => name = value ?? "";
        public void cF(string value) => parentId = value ?? "";
        public void cy(string value) => path = value ?? "";
        public void cD(string value) => parentPath = value ?? "";
        public void ce(string value) => quickXor = value ?? "";
        public void cQ(string value) => sha1 = value ?? "";
        public void cI(long value) => size = value;
        public void cN(int value) => kind = value;
        public void cp(string value) => webUrl = value ?? "";
        public void W(int value) => hashIndex = value;
    }

    /// <summary>A Microsoft Graph drive as DriveClient2 reads it (the DriveList event's fields and its quota).</summary>
    public class DriveInfoRecord
    {
        internal string id = "", name = "", description = "", ownerId = "", ownerName = "";
        internal int driveType, quotaState;
        internal long quotaDeleted, quotaRemaining, quotaTotal, quotaUsed;

        public string S() => id;
        public string D() => name;
        public string v() => description;
        /// <summary>0 personal, 1 business, 2 documentLibrary (or another).</summary>
        public int r() => driveType;
        public string x() => ownerId;
        public string n() => ownerName;

        public void O(string value) => id = value ?? "";
        public void T(string value) => name = value ?? "";
        public void k(string value) => description = value ?? "";
        public void v(int value) => driveType = value;
        public void D(string value) => ownerId = value ?? "";
        public void U(string value) => ownerName = value ?? "";
        public void E(int value) => quotaState = value;
        public void F(long value) => quotaDeleted = value;
        public void n(long value) => quotaRemaining = value;
        public void S(long value) => quotaTotal = value;
        public void H(long value) => quotaUsed = value;
    }
}
