using System.IO;
using System.Text;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using CloudStorage;
using Xunit;
using LocalService = CloudStorage.Tests.DriveEngineTests.LocalService;

namespace CloudStorage.Tests
{
    /// <summary>DirectorySyncer on its S3 slot (provider 0) against the S3 stand-in: local folders become folder objects, then the remote listing.</summary>
    public class DirectorySyncerTests : IClassFixture<S3Server>
    {
        readonly S3Server server;
        public DirectorySyncerTests(S3Server server) { this.server = server; }

        static Task Call(DirectorySyncer syncer, string method, params object[] args)
            => (Task)typeof(DirectorySyncer).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(syncer, args);

        /// <summary>One run: every local folder (relative path) is created remotely, then the location is listed.</summary>
        static async Task Run(DirectorySyncer syncer, string local, bool first)
        {
            // Only the first run copies the root ("").
            if (first) await Call(syncer, "CopyAsync", "");
            // Sorting puts parents before their children, so "a" is created before "a/b".
            foreach (string dir in Directory.GetDirectories(local, "*", SearchOption.AllDirectories).OrderBy(d => d))
                await Call(syncer, "CopyAsync", dir.Substring(local.Length + 1).Replace('\\', '/'));
            await Call(syncer, "SyncAsync");
        }

        [Fact]
        public async Task Local_folders_arrive_as_folder_objects_and_a_new_one_on_the_next_run()
        {
            var s3 = new S3Client(null, S3Client.ProviderGeneric);
            s3.F("S3RVER");
            s3.FO("S3RVER");
            s3.FG(false);
            s3.FU(false);
            await s3.Y("URL=" + server.Url, CancellationToken.None);
            var syncer = new DirectorySyncer { dyd = 0, dyf = s3, C = true };
            syncer.dyb.E("bkt-sync");
            // A random folder name keeps concurrent runs apart.
            string local = Path.Combine(Path.GetTempPath(), "sync-" + Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(local, "a", "b"));
            Directory.CreateDirectory(Path.Combine(local, "c"));
            // The finally removes the local tree even when an assertion fails.
            try
            {
                await Run(syncer, local, true);
                // Folders are zero-size objects whose names end in "/".
                Assert.Equal(new[] { "a/", "a/b/", "c/" }, s3.k().Cast<S3ObjectEntry>().Select(o => o.name));
                Assert.Equal(0, s3.k().Cast<S3ObjectEntry>().Sum(o => o.size));
                Assert.Equal("bkt-sync/c", syncer.dya.x());

                Directory.CreateDirectory(Path.Combine(local, "a", "d"));
                await Run(syncer, local, false);
                // Existing folders are copied again without adding duplicates; only a/d is new.
                Assert.Equal(new[] { "a/", "a/b/", "a/d/", "c/" }, s3.k().Cast<S3ObjectEntry>().Select(o => o.name));
                Assert.Equal("", s3.Qy() + s3.Qv() + s3.QQ());   // the syncer put the listing settings back
            }
            finally { Directory.Delete(local, true); }
        }

        [Fact]
        public async Task Dropbox_slot_lists_every_page_and_creates_the_folder_by_path()
        {
            using (var service = new LocalService())
            {
                // The first page reports more entries, the request carrying the cursor ends the
                // listing, and create_folder returns an id.
                service.Answer = r => r.Contains("create_folder") ? (200, "{\"metadata\":{\"id\":\"id:9\"}}")
                    : r.Contains("\"cursor\"") ? (200, "{\"entries\":[],\"has_more\":false,\"cursor\":\"c-end\"}")
                    : (200, "{\"entries\":[],\"has_more\":true,\"cursor\":\"c-1\"}");
                var dropbox = service.Proxy.Route(new DropboxFolderLister(null, null));
                dropbox.jQ("Bearer db-token");
                var syncer = new DirectorySyncer { dyd = 2, dyk = dropbox };
                syncer.dyb.E("/docs");
                await Call(syncer, "SyncAsync");
                await Call(syncer, "CopyAsync", "new");
                // Listing follows has_more, so it takes two calls before the folder is created.
                Assert.Equal(new[] { "POST /2/files/list_folder", "POST /2/files/list_folder/continue", "POST /2/files/create_folder_v2" }, service.Requests.Select(q => q.Line));
                // The folder path is the location joined with the relative name.
                Assert.Contains("\"path\":\"/docs/new\"", Encoding.UTF8.GetString(service.Requests[2].Body));
                Assert.Equal("/docs/new", syncer.dya.x());
            }
        }
    }
}
