namespace CloudStorage
{
    /// <summary>The events the Box engine (BoxApiClient) raises to its owner.</summary>
    public partial interface IFileSource
    {
        /// <summary>
        /// interrupt is passed as an array, so a value a handler writes into its element is seen by
        /// the caller after the call returns.
        /// </summary>
        void FireFragmentComplete(int fragmentNumber, int fragmentCount, bool[] interrupt);
        void FireMetadataList(string key, string value, int valueType, string scope, string template, string parentId);
        void FireResourceList(string resourceId, string name, string description, int resourceType, string createdTime, string modifiedTime,
            long size, string modifiedBy, string etag, string sharedLink, bool trashed, string versionId);
    }
}
