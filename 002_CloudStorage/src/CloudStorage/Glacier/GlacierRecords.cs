using System.IO;

namespace CloudStorage
{
    /// <summary>A Glacier job of a job listing (its setters and getters are the names CloudGlacierCore calls).</summary>
    internal sealed class GlacierJob
    {
        int action, statusCode;
        long archiveSize, inventorySize;
        bool completed;
        /// <summary>
        /// Strings start as "" so a field never set reads as empty; numbers and flags start at 0
        /// and false.
        /// </summary>
        string archiveId = "", archiveHash = "", completionDate = "", creationDate = "", description = "", jobId = "", treeHash = "", range = "", topic = "", statusMessage = "", vaultArn = "";

        /// <summary>
        /// Setter and getter letters do not pair: D(string) sets the archive id while D() returns
        /// the completion date, and F(int) sets the status code while F() returns the archive id.
        /// Match by field, not by name.
        /// </summary>
        public void M(int value) => action = value;
        public int cc() => action;
        public void D(string value) => archiveId = value;
        public string F() => archiveId;
        public void x(long value) => archiveSize = value;
        public long cD() => archiveSize;
        public void S(string value) => archiveHash = value;
        public string p() => archiveHash;
        public void I(bool value) => completed = value;
        public bool cJ() => completed;
        public void O(string value) => completionDate = value;
        public string D() => completionDate;
        public void r(string value) => creationDate = value;
        public string y() => creationDate;
        public void k(long value) => inventorySize = value;
        public long cF() => inventorySize;
        public void q(string value) => description = value;
        public string I() => description;
        public void J(string value) => jobId = value;
        public string J() => jobId;
        /// <summary>SHA256TreeHash (of the range retrieved).</summary>
        public void B(string value) => treeHash = value;
        /// <summary>RetrievalByteRange.</summary>
        public string M() => range;
        public void U(string value) => topic = value;
        public string W() => topic;
        public void F(int value) => statusCode = value;
        public int cs() => statusCode;
        public void W(string value) => statusMessage = value;
        public string z() => statusMessage;
        public void A(string value) => vaultArn = value;
        public string A() => vaultArn;
    }

    /// <summary>A part of a multipart upload's part listing.</summary>
    internal sealed class GlacierPart
    {
        long start, length;
        string description = "", creationDate = "", uploadId = "", vaultArn = "", treeHash = "";

        /// <summary>
        /// Here too the names are unrelated letters: D sets the description, T reads it, and F()
        /// returns the creation date.
        /// </summary>
        public void D(string value) => description = value;
        public string T() => description;
        public void y(string value) => creationDate = value;
        public string F() => creationDate;
        public void r(string value) => uploadId = value;
        public string O() => uploadId;
        public void g(long value) => length = value;
        public long J() => length;
        public void q(long value) => start = value;
        public long v() => start;
        public void L(string value) => vaultArn = value;
        public string H() => vaultArn;
        public void A(string value) => treeHash = value;
        public string c() => treeHash;
    }

    /// <summary>A vault of a vault listing.</summary>
    internal sealed class GlacierVault
    {
        int archives;
        long size;
        string creationDate = "", inventoryDate = "", vaultArn = "", name = "";

        /// <summary>
        /// D(int) sets the archive count while D() returns the vault name; I() reads the count.
        /// </summary>
        public void v(string value) => creationDate = value;
        public string y() => creationDate;
        public void S(string value) => inventoryDate = value;
        public string J() => inventoryDate;
        public void D(int value) => archives = value;
        public int I() => archives;
        public void x(long value) => size = value;
        public long p() => size;
        public void k(string value) => vaultArn = value;
        public string F() => vaultArn;
        public void B(string value) => name = value;
        public string D() => name;
    }

    /// <summary>A multipart upload of an upload listing (part size in MiB).</summary>
    internal sealed class GlacierMultipartUpload
    {
        int partSize;
        string description = "", creationDate = "", uploadId = "", vaultArn = "";

        /// <summary>
        /// F(int) sets the part size while F() returns the description; O() reads the size.
        /// </summary>
        public void A(string value) => description = value;
        public string F() => description;
        public void J(string value) => creationDate = value;
        public string J() => creationDate;
        public void L(string value) => uploadId = value;
        public string L() => uploadId;
        public void S(string value) => vaultArn = value;
        public string S() => vaultArn;
        public void F(int value) => partSize = value;
        public int O() => partSize;
    }

    /// <summary>A vault's notification configuration: the SNS topic and the events (flags).</summary>
    internal sealed class GlacierNotification
    {
        string topic = "";
        int events;

        /// <summary>
        /// Resets both fields to the state of a new instance.
        /// </summary>
        public void D() { topic = ""; events = 0; }
        public void F(string value) => topic = value ?? "";
        public string y() => topic;
        public void k(int value) => events = value;
        public int r() => events;
    }

    /// <summary>A local file an upload reads.</summary>
    internal sealed class LocalFile
    {
        readonly string path;
        /// <summary>
        /// A null path is kept as "", for which File.Exists returns false.
        /// </summary>
        public LocalFile(string path) { this.path = path ?? ""; }
        /// <summary>The file exists.</summary>
        public bool r() => File.Exists(path);
    }
}
