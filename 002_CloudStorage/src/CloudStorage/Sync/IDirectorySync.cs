using System;
using System.Threading.Tasks;

namespace CloudStorage
{
    /// <summary>
    /// What DirectorySyncer stands on (a base class despite its name): the remote base location (dyb),
    /// the provider selector (dyd), the recursive flag (C), the listing cleared before each refresh (J),
    /// the last folder created (dya), and one engine or engine adapter per provider value:
    /// 0, 7 and 8 the S3 engine; 2 Dropbox; 3 Google Drive (DriveFileSystem); 4 OneDrive (ResourceIndexClient);
    /// 10 HDFS; 11 Azure Files. The adapters of the other providers are not in the build (SyncSlotNotBuilt).
    /// </summary>
    internal abstract class IDirectorySync : ComponentCore
    {
        /// <summary>The remote path last created by the syncer.</summary>
        internal TextBuffer dya = new TextBuffer();
        /// <summary>The remote base location the local paths are synced under.</summary>
        internal TextBuffer dyb = new TextBuffer();
        /// <summary>The provider of the remote side.</summary>
        internal int dyd;
        /// <summary>Listings include everything below the location, not only its direct children.</summary>
        internal bool C;
        /// <summary>The remote entries gathered by the last refresh.</summary>
        internal ResultList J = new ResultList();

        internal S3Client dyf, dyj, dyq;
        internal DriveFileSystem dyl;
        internal ResourceIndexClient dyp;
        internal DropboxFolderLister dyk;
        internal HdfsClient dym;
        internal FileShareClient dyh;
        internal SyncSlotNotBuilt dyi = new SyncSlotNotBuilt("1 (Box)"), dyg = new SyncSlotNotBuilt("6 (Azure Blob)"), o = new SyncSlotNotBuilt("9"),
            j = new SyncSlotNotBuilt("12"), dyn = new SyncSlotNotBuilt("13"), dyo = new SyncSlotNotBuilt("14");

        protected IDirectorySync() : base(null, null) { }

        /// <summary>Joins path under the base location into target ("base/path", one '/' between them).</summary>
        internal void q(string path, string location, TextBuffer target)
        {
            string head = (location ?? "").TrimEnd('/'), tail = (path ?? "").TrimStart('/');
            target.E(head.Length == 0 ? tail : tail.Length == 0 ? head : head + "/" + tail);
        }

        /// <summary>A change notice from an adapter's engine (DriveFileSystem.Notify); nothing in the build raises one yet.</summary>
        internal void g(hYz e) { }
    }

    /// <summary>A change notice an engine hands to its DirectorySyncer through Notify.</summary>
    internal sealed class hYz { }

    internal partial class DriveClient
    {
        /// <summary>Where the engine tells its owner of a change; DriveFileSystem passes it on to its syncer.</summary>
        protected internal virtual void Notify(hYz e) { }
    }

    /// <summary>DirectorySyncer's Dropbox engine: a folder listing read to its end.</summary>
    internal sealed class DropboxFolderLister : DropboxClient
    {
        internal DropboxFolderLister(object owner, object context) : base(owner, context) { }

        /// <summary>Lists the folder page after page until no cursor is left.</summary>
        internal async Task ListAllAsync(string path)
        {
            do
            {
                await ContinueListFolder(path);
            } while (listFolderCursor.F() > 0);
        }
    }

    /// <summary>
    /// The providers that have no DirectorySyncer adapter in the build (1 Box, whose adapter cBox stands on
    /// BoxResourceClient, which is not built; 6 Azure Blob; 9 and 12 Backblaze B2 and ShareFile in an
    /// order the code does not tell; 13 and 14 unidentified): the members DirectorySyncer calls on them
    /// fail with the provider named.
    /// </summary>
    internal sealed class SyncSlotNotBuilt
    {
        readonly string provider;
        internal SyncSlotNotBuilt(string provider) { this.provider = provider; }
        Task Fail() => throw new ApiException(1, "The folder sync of provider " + provider + " is not available in this build.");
        internal Task N(string path, bool recursive) => Fail();
        internal Task v(string path, bool recursive) => Fail();
        internal Task w(string path, bool recursive) => Fail();
        internal Task b(string path, bool recursive) => Fail();
        internal Task V(string path, bool recursive) => Fail();
        internal Task I(string path) => Fail();
        internal Task A(string path) => Fail();
        internal Task L(string path) => Fail();
        internal Task c(string path) => Fail();
        internal Task k(string path) => Fail();
        internal Task M(string path) => Fail();
        internal Task T(string container, string name) => Fail();
    }
}
