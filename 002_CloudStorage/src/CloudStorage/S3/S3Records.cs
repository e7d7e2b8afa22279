namespace CloudStorage
{
    /// <summary>A bucket of the account, as ListBuckets found it.</summary>
    internal sealed class S3BucketEntry
    {
        internal string name = "", creationDate = "";
    }

    /// <summary>An object (or a multipart upload in progress, or an object version) a listing found.</summary>
    internal sealed class S3ObjectEntry
    {
        internal string name = "", lastModified = "", eTag = "", ownerId = "", ownerName = "", uploadId = "", versionId = "";
        internal long size;
        internal bool latestVersion, deleted;
    }

    /// <summary>A part of a multipart upload.</summary>
    internal sealed class S3PartEntry
    {
        internal int partNumber;
        internal string lastModified = "", eTag = "";
        internal long size;
    }
}
