namespace CloudStorage
{
    /// <summary>Hands BlobClient's list and error events to its host (the AzureBlob component).</summary>
    public partial interface IComponentHost
    {
        void FireBlobList(string name, string container, int blobType, string snapshot, long size, string contentType, string created, string modified, string etag, bool deleted, bool leased, int leaseState);
        void FireBlockList(string id, int blockType, int size);
        void FireContainerList(string name, string modified, string etag, bool leased, int leaseState);
        void FireMetadataList(string container, string blob, string snapshot, string name, string value);
        void FirePrefixList(string prefix);
        void FireError(int code, string description);
    }

    /// <summary>A metadata name and value of a blob, container, file or share: c() the name, J() the value.</summary>
    public class MetadataEntry
    {
        private readonly string name, value;
        public MetadataEntry(string name, string value) { this.name = name ?? ""; this.value = value ?? ""; }
        public string c() => name;
        public string J() => value;
    }
}
