/*
 * Declares the interface BlobClient hands its list and error events through, and the plain records
 * the storage clients fill from responses. The six Fire methods are what BlobClient's own Fire
 * methods call on eventListener, passing their arguments straight through, and only when a
 * listener is set. MetadataEntry adds a second set of names for NameValuePair's name and value.
 * FileProperties and ShareProperties are get/set records: their string fields start empty and the
 * setters turn null into an empty string, so their string getters never return null.
 */
namespace CloudStorage
{
    /// <summary>Hands BlobClient's list and error events to its host (the AzureBlob component).</summary>
    public partial interface IComponentHost
    {
        /// <summary>
        /// BlobClient.FireBlobList passes its twelve arguments through in this order, so a change
        /// to this signature must be made there too.
        /// </summary>
        void FireBlobList(string name, string container, int blobType, string snapshot, long size, string contentType, string created, string modified, string etag, bool deleted, bool leased, int leaseState);
        void FireBlockList(string id, int blockType, int size);
        /// <summary>
        /// Like FireBlobList, leased and leaseState arrive unchanged from
        /// BlobClient.FireContainerList.
        /// </summary>
        void FireContainerList(string name, string modified, string etag, bool leased, int leaseState);
        void FireMetadataList(string container, string blob, string snapshot, string name, string value);
        void FirePrefixList(string prefix);
        /// <summary>
        /// BlobClient.FireError forwards code and description as given, and does nothing when no
        /// listener is set.
        /// </summary>
        void FireError(int code, string description);
    }

    /// <summary>A metadata name and value of a blob, container, file or share: c() the name, J() the value.</summary>
    public class MetadataEntry : NameValuePair
    {
        public MetadataEntry() { }
        /// <summary>
        /// The base constructor stores a null name or value as an empty string.
        /// </summary>
        public MetadataEntry(string name, string value) : base(name, value) { }
        /// <summary>
        /// Stores the name as given, with no trimming and no colon cut, unlike the inherited
        /// SetName(line, colon). For example, BlobClient.GetMetadata passes "x-ms-meta-color" minus
        /// its first 10 characters, which is "color".
        /// </summary>
        public void SetName(string value) => name = value ?? "";
        /// <summary>
        /// c() and J() return the same fields as the inherited F() and E().
        /// </summary>
        public string c() => name;
        public string J() => value;
    }

    /// <summary>A file or directory of an Azure file share as FileShareClient reads it (headers or a listing): name, path, share, resource type (0 file, 1 directory), size, times and SMB attributes.</summary>
    public class FileProperties
    {
        /// <summary>
        /// Every string field starts empty, so a record filled only in part still reads as empty
        /// strings rather than null.
        /// </summary>
        private string name = "";
        private string path = "";
        private string share = "";
        private string contentType = "";
        private string eTag = "";
        private string lastModified = "";
        private string creationTime = "";
        private string lastWriteTime = "";
        private string changeTime = "";
        private string lastAccessTime = "";
        private string contentMD5 = "";
        private int resourceType;
        private long size;
        /// <summary>
        /// Each SMB attribute is its own flag. Setting one never clears another, so a reused
        /// instance keeps earlier flags until each is set again.
        /// </summary>
        private bool temporaryFlag;
        private bool systemFlag;
        private bool readOnlyFlag;
        private bool offlineFlag;
        private bool notContentIndexedFlag;
        private bool noneFlag;
        private bool noScrubDataFlag;
        private bool hiddenFlag;
        private bool archiveFlag;
        public string GetName() => name;
        public void SetName(string value) => name = value ?? "";
        public string GetPath() => path;
        public void SetPath(string value) => path = value ?? "";
        public string GetShare() => share;
        public void SetShare(string value) => share = value ?? "";
        public string GetContentType() => contentType;
        public void SetContentType(string value) => contentType = value ?? "";
        public string GetETag() => eTag;
        public void SetETag(string value) => eTag = value ?? "";
        public string GetLastModified() => lastModified;
        public void SetLastModified(string value) => lastModified = value ?? "";
        public string GetCreationTime() => creationTime;
        public void SetCreationTime(string value) => creationTime = value ?? "";
        public string GetLastWriteTime() => lastWriteTime;
        public void SetLastWriteTime(string value) => lastWriteTime = value ?? "";
        public string GetChangeTime() => changeTime;
        public void SetChangeTime(string value) => changeTime = value ?? "";
        public string GetContentMD5() => contentMD5;
        public void SetContentMD5(string value) => contentMD5 = value ?? "";
        public string GetLastAccessTime() => lastAccessTime;
        public void SetLastAccessTime(string value) => lastAccessTime = value ?? "";
        public int GetResourceType() => resourceType;
        /// <summary>
        /// Stores any int without checking it against the two resource types.
        /// </summary>
        public void SetResourceType(int value) => resourceType = value;
        public long GetSize() => size;
        /// <summary>
        /// Any long is accepted, including a negative size.
        /// </summary>
        public void SetSize(long value) => size = value;
        public bool IsTemporary() => temporaryFlag;
        public void SetTemporary(bool value) => temporaryFlag = value;
        public bool IsSystem() => systemFlag;
        public void SetSystem(bool value) => systemFlag = value;
        public bool IsReadOnly() => readOnlyFlag;
        public void SetReadOnly(bool value) => readOnlyFlag = value;
        public bool IsOffline() => offlineFlag;
        public void SetOffline(bool value) => offlineFlag = value;
        public bool IsNotContentIndexed() => notContentIndexedFlag;
        public void SetNotContentIndexed(bool value) => notContentIndexedFlag = value;
        public bool IsNone() => noneFlag;
        public void SetNone(bool value) => noneFlag = value;
        public bool IsNoScrubData() => noScrubDataFlag;
        public void SetNoScrubData(bool value) => noScrubDataFlag = value;
        public bool IsHidden() => hiddenFlag;
        public void SetHidden(bool value) => hiddenFlag = value;
        public bool IsArchive() => archiveFlag;
        public void SetArchive(bool value) => archiveFlag = value;
    }

    /// <summary>An Azure file share as FileShareClient reads it: name, ETag, last modified time, quota (GiB) and usage (bytes).</summary>
    public class ShareProperties
    {
        private string name = "";
        private string eTag = "";
        private string lastModified = "";
        /// <summary>
        /// The quota counts GiB and fits an int. Usage counts bytes, so it is held as a long.
        /// </summary>
        private int quota;
        private long usage;
        public string GetName() => name;
        public void SetName(string value) => name = value ?? "";
        public string GetETag() => eTag;
        public void SetETag(string value) => eTag = value ?? "";
        public string GetLastModified() => lastModified;
        public void SetLastModified(string value) => lastModified = value ?? "";
        public int GetQuota() => quota;
        /// <summary>
        /// Stores the value as given, with no range check.
        /// </summary>
        public void SetQuota(int value) => quota = value;
        public long GetUsage() => usage;
        /// <summary>
        /// Stores usage as given. Nothing compares it with the quota.
        /// </summary>
        public void SetUsage(long value) => usage = value;
    }
}
