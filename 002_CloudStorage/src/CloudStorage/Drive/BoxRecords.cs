namespace CloudStorage
{
    /// <summary>A Box file, folder or file version as BoxApiClient reads it (the items API's fields).</summary>
    public class MetadataSink
    {
        internal int type, linkAccess, syncState;
        internal string contentCreated = "", contentModified = "", createdBy = "", created = "", description = "", etag = "", expires = "", sha1 = "",
            versionId = "", resourceId = "", modifiedBy = "", modified = "", name = "", ownedBy = "", parentId = "", purged = "", linkUrl = "",
            linkDownloadUrl = "", linkUnshared = "", tags = "", trashedAt = "";
        internal bool linkCanDownload, linkPassword, trashed;
        internal long size;

        /// <summary>0 file (or file version), 1 folder.</summary>
        public void ct(int value) => type = value;
        public int it() => type;
        public void c(string value) => contentCreated = value ?? "";
        public void J(string value) => contentModified = value ?? "";
        public void F(string value) => createdBy = value ?? "";
        public void D(string value) => created = value ?? "";
        public void y(string value) => description = value ?? "";
        public void I(string value) => etag = value ?? "";
        public void p(string value) => expires = value ?? "";
        public void A(string value) => sha1 = value ?? "";
        public void cb(string value) => versionId = value ?? "";
        /// <summary>The id with its type prefix ("f:" or "d:").</summary>
        public void M(string value) => resourceId = value ?? "";
        public void W(string value) => modifiedBy = value ?? "";
        public void z(string value) => modified = value ?? "";
        public void cs(string value) => name = value ?? "";
        public void cc(string value) => ownedBy = value ?? "";
        public void cJ(string value) => parentId = value ?? "";
        public void drg(string value) => purged = value ?? "";
        public void cD(string value) => linkUrl = value ?? "";
        /// <summary>0 open, 1 company, 2 collaborators.</summary>
        public void cy(int value) => linkAccess = value;
        public void ce(bool value) => linkCanDownload = value;
        public void cQ(string value) => linkDownloadUrl = value ?? "";
        public void cI(string value) => linkUnshared = value ?? "";
        public void cN(bool value) => linkPassword = value;
        public void cp(long value) => size = value;
        /// <summary>0 none, 1 synced, 2 not_synced, 3 partially_synced.</summary>
        public void cA(int value) => syncState = value;
        public void cV(string value) => tags = value ?? "";
        public void cu(bool value) => trashed = value;
        public void cl(string value) => trashedAt = value ?? "";

        public string dt() => contentCreated;
        public string ds() => contentModified;
        public string dK() => expires;
        public string id() => purged;
        public bool iR() => linkCanDownload;
        public string iG() => linkDownloadUrl;
        public string iC() => linkUnshared;
        public string dN() => etag;
        public string dV() => resourceId;
        public string ij() => parentId;
        public string io() => name;
    }
}
