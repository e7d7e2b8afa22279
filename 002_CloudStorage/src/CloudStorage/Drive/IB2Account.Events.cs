namespace CloudStorage
{
    /// <summary>The events the B2 engine raises to its owner (the BackblazeB2 component).</summary>
    public partial interface IB2Account
    {
        void FireMetadataList(string bucketId, string fileId, string name, string value);
        void FirePartList(int partNumber, string multipartFileId, long size, long createdTime, string SHA1Hash);
    }
}
