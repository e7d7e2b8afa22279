namespace nsoftware.async.CloudStorage
{
    // The events the S3 engine raises to the component that owns it (S3, AmazonS3, GoogleStorage).

    public partial interface ICloudEventSource
    {
        void FirePartList(int partNumber, string objectName, string lastModified, long size, string ETag, string ownerId, string ownerName);
        void FirePrefixList(string bucketName, string prefix);
        void FireProgress(int direction, long bytesTransferred, long totalBytes, int percentDone);
        void FireStartTransfer(int direction);
        void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text);
        void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept);
        void FireSSLStatus(string message);
    }

    /// <summary>Only GoogleStorage carries the object listing event.</summary>
    public partial interface ICloudStorageClient
    {
        void FireObjectList(string bucketName, string objectName, string lastModified, long size, string ETag, string ownerId, string ownerName, string uploadId, string versionId, bool latestVersion, bool deleted);
    }
}
