using System.Threading.Tasks;

namespace CloudStorage
{
    // Contracts between the public components, the engines and their helpers. The marker
    // interfaces are named in base lists only; the sinks carry exactly the members that are called.

    public interface IStorageClient { }
    public interface IEventSource { }
    public partial interface IComponentHost { }
    public interface ICloudStorage { }
    public partial interface ICloudStorageComponent { }
    public partial interface IB2Account { }
    public partial interface IFileSource { }
    public interface IFileOperations { }
    public interface IFileOperations2 { }
    public interface IStorageSession { }
    public interface ISyncOperation { }
    public interface IBoxSessionEvents { }
    public interface IBoxRequestHandler { }
    public partial interface ILinodeTransferListener { }
    public partial interface IWasabiTransferListener { }
    public partial interface GenericTransferListener { }
    public partial interface GoogleTransferListener { }
    public partial interface IbmTransferListener { }

    /// <summary>Events a OneDrive/Graph engine raises to its owner.</summary>
    public interface IDriveListener
    {
        void FireDriveList(string id, string name, string owner, int kind, string quota, string detail);
        void FireFragmentComplete(int fragmentNumber, int fragmentCount, bool[] interrupt);
        void FireResourceList(string resourceId, string name, string path, string parentId, int resourceType, string createdTime, string modifiedTime, long size, string mimeType, bool deleted);
    }

    /// <summary>Events the HDFS engine raises to its owner.</summary>
    public interface IResourceListener
    {
        void FireResourceList(string name, string path, int absPath, long size, long childNum, long modified, string uid, string gid, string mask, int permissions);
    }

    /// <summary>Events the Azure Files engine raises to its owner.</summary>
    public interface IFileShareEvents
    {
        void FireFragmentComplete(int completedFragment, int remainingFragments, bool[] completedTransfers);
        void FireResourceList(string name, string path, string share, int resourceType, string lastModified, long size, string contentType);
        void FireShareList(string name, string etag, string lastModified, long usage);
    }

    /// <summary>Events the Glacier engine raises to its owner.</summary>
    public interface CloudGlacier
    {
        void FireJobList(int action, string jobId, long archiveSize, string archiveId, bool completed, string completionDate, string creationDate, string description, string archiveTreeHash, string vaultArn, string range, int statusCode, string topic, string statusMessage, long inventorySize);
        void FireMultipartUploadList(string creationDate, string uploadId, string vaultArn, string description, int partSizeInMegabytes);
        void FirePartList(string uploadId, string description, string creationDate, long partStart, long partLength, string partTreeHash, string vaultArn);
        void FireVaultList(string vaultName, string creationDate, string lastInventoryDate, string vaultArn, int archiveCount, long sizeInBytes);
    }

    /// <summary>Receives the fields of a ShareFile item as they are read (both name sets are called).</summary>
    public interface IItemInfoSink
    {
        void SetCreatorFirstName(string value);
        void SetCreatorLastName(string value);
        void SetCreationDate(string value);
        void SetItemId(string value);
        void SetDisplayName(string value);
        void SetPath(string value);
        void SetItemType(int value);
        void SetSize(long value);
        void SetParentId(string value);
        void W(string value);
        void D(string value);
        void y(string value);
        void p(string value);
        void J(string value);
        void g(string value);
        void n(string value);
        void r(string value);
        void E(int value);
        void F(long value);
        void v(string value);
    }

    /// <summary>Receives the fields of a ShareFile contact.</summary>
    public interface IContactSink
    {
        void SetId(string value);
        void SetFirstName(string value);
        void SetLastName(string value);
        void SetCompany(string value);
        void SetEmail(string value);
        void SetCreatedDate(string value);
    }

    /// <summary>Log and connection events of the socket server, raised to its owner.</summary>
    public interface ServerLogger
    {
        void e(string address, int port, bool[] accept);
        void b(string connectionId, int code, string description);
        void D(string connectionId, byte[] data, bool flag);
        void C(string connectionId, int code, string description);
        void i(string message);
        void i(string connectionId, int code, string description);
    }

    /// <summary>Request events of the socket server, raised to its owner.</summary>
    public interface EventListener
    {
        void N(string connectionId, string line);
        void a(string connectionId, byte[] data, string first, string second, string third, bool[] accept);
        void C(string connectionId, string first, string second, int[] codes, string[] names, string[] values, string[] extras);
    }

    /// <summary>A DNS transport (UDP/TCP/DoH) as the DNS client drives it.</summary>
    public interface ITransport
    {
        bool ij();
        void da(bool connect);
        Task dY(byte[] data);
        Task ie();
        void id();
        Task ii();
    }

    /// <summary>Events of the DNS client, raised to its owner.</summary>
    public interface IDnsEventSink
    {
        void h(int requestId, string domain, int code, string description, bool authoritative);
        void U(int code, string description);
        void l(int level, string message, string logType);
    }

    /// <summary>Events of the second DNS client, raised to its owner.</summary>
    public interface IDnsListener
    {
        void j(int id, string domain, string server, int precedence, int ttl, int code, string description, bool recordFound);
        void w(int code, string description);
    }

    /// <summary>What a storage provider tells its listener when something changed.</summary>
    public class ChangeArgs { }

    public interface ChangeListener
    {
        void OnChanged(ChangeArgs args);
    }
}

namespace nsoftware.async.CloudStorage
{
    public interface ICloudComponentCore { }
    public partial interface ICloudEventSource { }
    public partial interface ICloudStorageClient { }
    public interface IStorageComponent { }
}
