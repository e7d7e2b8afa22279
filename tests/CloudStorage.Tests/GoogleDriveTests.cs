using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using CloudStorage;
using nsoftware.async.CloudStorage;
using Xunit;

namespace CloudStorage.Tests
{
    /// <summary>The Drive v3 stand-in (stubs/gdrive/drive_api.py) on 127.0.0.1, for the whole test class.</summary>
    public sealed class DriveApiServer : IDisposable
    {
        readonly Process process;
        public readonly string Url;
        public const string Token = "gdrive-test-token";

        public DriveApiServer()
        {
            // The search climbs from the test output directory toward the root until
            // stubs/gdrive/drive_api.py appears.
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (root != null && !File.Exists(Path.Combine(root, "stubs", "gdrive", "drive_api.py"))) root = Path.GetDirectoryName(root);
            if (root == null) throw new InvalidOperationException("stubs/gdrive/drive_api.py not found");
            // A free loopback port is borrowed from a TcpListener on port 0 and handed to the
            // script.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port;
            process = Process.Start(new ProcessStartInfo("python3", "drive_api.py " + port + " " + Token)
            {
                WorkingDirectory = Path.Combine(root, "stubs", "gdrive"), UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
            });
            // The script prints a line starting "listening" once bound. Blocking on that line
            // keeps tests from racing its start. Any other first line, or closed output, fails
            // with its stderr.
            string line = process.StandardOutput.ReadLine();
            if (line == null || !line.StartsWith("listening")) throw new InvalidOperationException("drive_api.py did not start: " + process.StandardError.ReadToEnd());
        }

        public void Dispose()
        {
            // Kill throws InvalidOperationException when the process has already exited, and that
            // is ignored.
            try { process.Kill(); process.WaitForExit(5000); } catch (InvalidOperationException) { }
        }
    }

    /// <summary>
    /// GoogleDrive's jobs at the engine members its methods call (DriveClient, pointed at the
    /// stand-in with Config URL and the Authorization property); the component itself refuses
    /// without a licence.
    /// </summary>
    public class GoogleDriveTests : IClassFixture<DriveApiServer>
    {
        readonly DriveApiServer server;
        public GoogleDriveTests(DriveApiServer server) { this.server = server; }

        async Task<DriveClient> Engine(object owner = null)
        {
            var drive = new DriveClient(owner, null);
            await drive.ExecuteRequestAsync("URL=" + server.Url);
            drive.jQ("Bearer " + DriveApiServer.Token);
            return drive;
        }

        /// <summary>
        /// Names are sorted, so the order the server lists them in doesn't matter.
        /// </summary>
        static string Ids(System.Collections.IEnumerable list) => string.Join(",", list.Cast<DriveFileEntry>().Select(e => e.name).OrderBy(n => n));

        [Fact]
        public async Task Component_refuses_without_a_licence()
        {
            var component = new GoogleDrive();
            var e = await Assert.ThrowsAsync<CloudStorageException>(() => component.ListResources());
            Assert.Contains("license", e.Message, StringComparison.OrdinalIgnoreCase);
            await Assert.ThrowsAsync<CloudStorageException>(() => component.CreateFolder("x", ""));
            await Assert.ThrowsAsync<CloudStorageException>(() => component.ListRevisions("x"));   // a hand-written state machine's check
            // LicenseContext is process-wide, so it is restored in finally before other tests run.
            var saved = LicenseManager.CurrentContext;
            LicenseManager.CurrentContext = new AnyKeyContext();   // a saved key the product never installed
            try { Assert.Contains("license", (await Assert.ThrowsAsync<CloudStorageException>(() => new GoogleDrive().ListResources())).Message); }
            finally { LicenseManager.CurrentContext = saved; }
        }

        class AnyKeyContext : LicenseContext
        {
            public override string GetSavedLicenseKey(Type type, System.Reflection.Assembly resourceAssembly) => "any-key";
        }

        [Fact]
        public async Task Resources_folders_listing_paging_copy_move_update()
        {
            var component = new GoogleDrive();
            int fired = 0;
            // Counting resource events shows that the component passed as owner receives the
            // engine's events: two children fire twice.
            component.OnResourceList += (s, e) => fired++;
            DriveClient drive = await Engine(component);
            string a = await drive.w("A", "");
            string b = await drive.w("B", "");
            string f = await drive.w("f1", a);
            await drive.w("f2", a);

            await drive.ListChildren(a);
            Assert.Equal("f1,f2", Ids(drive.children));
            Assert.Equal("", drive.childMarker);
            Assert.Equal(2, fired);

            await drive.k("pageSize", "1");   // AddQueryParam: sent with the listing; one page at a time
            await drive.ListChildren(a);
            Assert.Single(drive.children);
            Assert.NotEqual("", drive.childMarker);
            // The second page holds the other child and leaves no marker.
            await drive.ListChildren(a);
            Assert.Single(drive.children);
            Assert.Equal("", drive.childMarker);
            // Without this, pageSize would still cap every later listing.
            drive.queryParams.Clear();

            string copy = await drive.L(f, "f1 copy", b);
            await drive.GetResourceInfo(copy);
            DriveFileEntry info = (DriveFileEntry)drive.eij[0];
            Assert.Equal("f1 copy", info.name);
            Assert.Equal(b, info.parents);

            info.name = "renamed";
            info.description = "about it";
            await drive.eq(copy);   // UpdateResource from its entry in Resources
            // Parents go B, then A, then A and B, then B, so only B should remain.
            await drive.n(copy, a); // MoveResource: B replaced by A
            await drive.F(copy, b); // AddParents
            await drive.ListParents(copy);
            Assert.Equal("A,B", Ids(drive.eij));
            await drive.E(copy, a); // RemoveParents
            await drive.GetResourceInfo(copy);
            info = (DriveFileEntry)drive.eij[0];
            Assert.Equal(("renamed", "about it", b), (info.name, info.description, info.parents));

            await drive.ListResources();
            Assert.Contains(drive.eij.Cast<DriveFileEntry>(), e => e.id == copy);

            var folder = await Assert.ThrowsAsync<ApiException>(() => drive.DownloadFile(a, ""));
            Assert.Equal(607, folder.c());
        }

        [Fact]
        public async Task A_folder_not_yet_cached_is_deleted_by_its_path_and_its_parent_stays()
        {
            // Nothing is listed beforehand, so the path must be resolved on the server.
            var files = new DriveFileSystem(null, null, null);
            await files.ExecuteRequestAsync("URL=" + server.Url);
            files.jQ("Bearer " + DriveApiServer.Token);
            string parent = await files.w("fs-parent", "");
            string child = await files.w("fs-child", parent);
            await files.DeleteFolderAsync("/fs-parent/fs-child");
            await files.GetResourceInfo(parent);
            Assert.Equal("fs-parent", ((DriveFileEntry)files.eij[0]).name);
            await Assert.ThrowsAsync<ApiException>(() => files.GetResourceInfo(child));
        }

        [Fact]
        public async Task Google_documents_download_as_their_export_format()
        {
            DriveClient drive = await Engine();
            await drive.N("POST", "/drive/v3/files", "{\"name\":\"Doc\",\"mimeType\":\"application/vnd.google-apps.document\"}");
            drive.J("/json/id");
            string doc = drive.c();
            // A Google document has no stored bytes to download; the chosen format decides the
            // Content-Type (pdf gives application/pdf), and an unknown format is refused.
            await drive.ExecuteRequestAsync("DocsExportFormat=pdf");
            await drive.DownloadFile(doc, "");
            Assert.Contains(drive.xT().Cast<NameValuePair>(), h => h.F() == "Content-Type" && h.E() == "application/pdf");
            await drive.ExecuteRequestAsync("DocsExportFormat=bogus");
            await Assert.ThrowsAsync<ApiException>(() => drive.DownloadFile(doc, ""));
        }

        [Fact]
        public async Task Upload_from_file_and_stream_resumable_and_download()
        {
            var component = new GoogleDrive();
            int started = 0;
            component.OnStartTransfer += (s, e) => started++;
            DriveClient drive = await Engine(component);
            string local = Path.GetTempFileName();
            File.WriteAllText(local, "file content");
            drive.r(local);
            string fromFile = await drive.H("a.txt", "text/plain");
            // The local file is cleared so the next upload reads from the stream instead.
            drive.r("");
            await drive.FF(new MemoryStream(Encoding.UTF8.GetBytes("stream content")));
            string fromStream = await drive.H("b.txt", "text/plain");
            // The stream is detached so later calls don't read from it.
            await drive.FF((Stream)null);

            string target = Path.GetTempFileName();
            drive.r(target);
            Assert.Equal(118, (await Assert.ThrowsAsync<ApiException>(() => drive.DownloadFile(fromFile, ""))).c());   // an existing local file only with Overwrite
            ((ComponentSettings)drive).q(true);
            await drive.DownloadFile(fromFile, "");
            Assert.Equal("file content", File.ReadAllText(target));
            drive.r("");
            var sink = new MemoryStream();
            // No local file is set, so the download goes to the sink stream.
            await drive.J(sink);
            await drive.DownloadFile(fromStream, "");
            Assert.Equal("stream content", Encoding.UTF8.GetString(sink.ToArray()));
            Assert.True(started > 0);   // the transport's transfer events reach the component
            await drive.J((Stream)null);

            // Resumable: a session that already has the first 4 bytes goes on from where GetUploadStatus finds it.
            var start = (HttpWebRequest)WebRequest.Create(server.Url + "/upload/drive/v3/files?uploadType=resumable");
            start.Method = "POST";
            start.Headers["Authorization"] = "Bearer " + DriveApiServer.Token;
            start.Headers["X-Upload-Content-Length"] = "10";
            byte[] meta = Encoding.UTF8.GetBytes("{\"name\":\"c.bin\"}");
            using (Stream s = start.GetRequestStream()) s.Write(meta, 0, meta.Length);
            string session;
            using (var reply = (HttpWebResponse)start.GetResponse()) session = reply.Headers["Location"];
            var first = (HttpWebRequest)WebRequest.Create(session);
            first.Method = "PUT";
            // A redirect-class reply to a partial chunk is returned as it is instead of being
            // followed.
            first.AllowAutoRedirect = false;
            first.Headers["Authorization"] = "Bearer " + DriveApiServer.Token;
            first.Headers["Content-Range"] = "bytes 0-3/10";
            using (Stream s = first.GetRequestStream()) s.Write(Encoding.ASCII.GetBytes("0123"), 0, 4);
            // An incomplete upload is not answered with a 2xx, so HttpWebRequest throws. Only
            // errors that carry a response are swallowed.
            try { first.GetResponse().Close(); } catch (WebException e) when (e.Response is HttpWebResponse) { }

            drive.uploadData.Set(Encoding.ASCII.GetBytes("0123456789"));
            drive.R = true;
            drive.resumeUrl.E(session);
            await drive.GetUploadStatus();
            // The server committed bytes 0-3, so the upload resumes at byte 4 of the 10.
            Assert.Equal(4, drive.StartByte);
            string resumed = await drive.H("c.bin", "");
            Assert.Equal("", drive.resumeUrl.x());
            // Without this reset, the download would also start at byte 4.
            drive.StartByte = 0;
            await drive.DownloadFile(resumed, "");
            Assert.Equal("0123456789", Encoding.ASCII.GetString(drive.uploadData.ToArray()));

            drive.R = false;
            drive.StartByte = 4;
            drive.resumeUrl.T();
            // R is set inside the call, after the resume URL was cleared, so the refusal names
            // ResumeURL.
            var none = await Assert.ThrowsAsync<ApiException>(() => { drive.R = true; return drive.H("d.bin", ""); });
            Assert.Contains("ResumeURL", none.Message);
        }

        [Fact]
        public async Task Download_resumed_from_StartByte_goes_on_at_the_end_of_the_part_file()
        {
            DriveClient drive = await Engine();
            drive.uploadData.Set(Encoding.UTF8.GetBytes("hello drive"));
            string id = await drive.H("part.txt", "text/plain");
            string local = Path.GetTempFileName();
            File.WriteAllText(local, "hello ");
            drive.r(local);
            // The part file already holds "hello " (6 bytes), so only "drive" is fetched and
            // appended.
            drive.StartByte = 6;
            await drive.DownloadFile(id, "");
            Assert.Equal("hello drive", File.ReadAllText(local));
        }

        [Fact]
        public async Task Upload_is_encrypted_with_the_password_and_the_download_decrypted()
        {
            DriveClient drive = await Engine();
            ((ComponentSettings)drive).I("secret");
            drive.uploadData.Set(Encoding.UTF8.GetBytes("plain text"));
            string id = await drive.H("e.txt", "text/plain");
            await drive.DownloadFile(id, "");
            Assert.Equal("plain text", Encoding.UTF8.GetString(drive.uploadData.ToArray()));
            ((ComponentSettings)drive).I("");
            await drive.DownloadFile(id, "");
            // "plain text" is 10 bytes and pads to one 16-byte AES block, so 32 − 16 leaves a
            // 16-byte salt.
            Assert.Equal(32, drive.uploadData.ToArray().Length);   // as stored: a salt, then one AES block
            Assert.DoesNotContain("plain text", Encoding.UTF8.GetString(drive.uploadData.ToArray()));
            ((ComponentSettings)drive).I("wrong");
            Assert.Equal(211, (await Assert.ThrowsAsync<ApiException>(() => drive.DownloadFile(id, ""))).c());
        }

        [Fact]
        public async Task Trash_restore_delete_and_empty_trash()
        {
            DriveClient drive = await Engine();
            string keep = await drive.w("keep", "");
            string gone = await drive.w("gone", "");
            await drive.eA(keep);
            await drive.GetResourceInfo(keep);
            Assert.True(((DriveFileEntry)drive.eij[0]).trashed);
            // keep is restored before the trash is emptied, so only gone is removed for good.
            await drive.er(keep);
            await drive.eA(gone);
            await drive.o();   // EmptyTrash
            await drive.GetResourceInfo(keep);
            Assert.False(((DriveFileEntry)drive.eij[0]).trashed);
            var e = await Assert.ThrowsAsync<ApiException>(() => drive.GetResourceInfo(gone));
            Assert.Contains("404", e.Message);
            await drive.c(keep);   // DeleteResource
            await Assert.ThrowsAsync<ApiException>(() => drive.GetResourceInfo(keep));
        }

        [Fact]
        public async Task Permissions_create_update_delete()
        {
            DriveClient drive = await Engine();
            string file = await drive.w("shared", "");
            var added = new DrivePermissionEntry { action = 1, role = "reader", type = "user", emailAddress = "friend@127.0.0.1" };
            drive.permissions.Add(added);
            // In this test action 1 adds an entry, 2 changes its role and 3 removes it.
            await drive.eL(file);   // UpdatePermissions
            Assert.NotEqual("", added.id);
            await drive.ListPermissions(file);
            // The file starts with one permission of its own, so adding one makes two.
            Assert.Equal(2, drive.permissions.Count);
            DrivePermissionEntry friend = drive.permissions.Cast<DrivePermissionEntry>().Single(p => p.emailAddress == "friend@127.0.0.1");
            friend.role = "writer";
            friend.action = 2;
            await drive.eL(file);
            await drive.GetPermissionInfo(file, friend.id);
            Assert.Equal("writer", ((DrivePermissionEntry)drive.permissions[0]).role);
            ((DrivePermissionEntry)drive.permissions[0]).action = 3;
            await drive.eL(file);
            await drive.ListPermissions(file);
            Assert.Single(drive.permissions);
        }

        [Fact]
        public async Task Revisions_changes_account_and_custom_request()
        {
            DriveClient drive = await Engine();
            // The marker is taken before the upload, so the change list includes the new file.
            await drive.GetCurrentChangeMarkerAsync();
            string marker = drive.changeMarker;
            drive.uploadData.Set(Encoding.ASCII.GetBytes("v1"));
            string file = await drive.H("r.txt", "text/plain");

            await drive.ey(file);   // ListRevisions
            Assert.Single(drive.eij);
            // The single revision is the 2 bytes of "v1".
            Assert.Equal(2, ((DriveFileEntry)drive.eij[0]).size);

            Assert.NotEqual("", marker);
            await drive.ListChanges();
            Assert.Contains(drive.changes.Cast<DriveChangeEntry>(), c => c.resourceId == file && c.resource.name == "r.txt");
            Assert.NotEqual("", drive.nextChangeMarker);

            await drive.GetAccountInfoAsync();
            Assert.Equal("user@127.0.0.1", drive.account.emailAddress);
            Assert.True(drive.account.usage >= 2);

            await drive.N("GET", "/drive/v3/files/" + file, "");   // SendCustomRequest
            drive.J("/json/name");
            Assert.Equal("r.txt", drive.c());
        }

        [Fact]
        public async Task Shared_drives_and_members()
        {
            var component = new GoogleDrive();
            string listed = null;
            component.OnSharedDriveList += (s, e) => listed = e.Name;
            DriveClient drive = await Engine(component);
            string id = await drive.o("Team", "req-1");   // CreateSharedDrive
            // The same call with an empty request id is refused.
            await Assert.ThrowsAsync<ApiException>(() => drive.o("Team", ""));
            // 0x10 is refused, as is setting and clearing flag 1 at once, while 1 | 8 is stored as
            // 9.
            await Assert.ThrowsAsync<ApiException>(() => drive.UpdateDriveRestrictionsAsync(id, "", 0x10, 0));
            await Assert.ThrowsAsync<ApiException>(() => drive.UpdateDriveRestrictionsAsync(id, "", 1, 1));
            await drive.UpdateDriveRestrictionsAsync(id, "Team 2", 1 | 8, 0);
            await drive.v(id, true);   // ToggleSharedDriveHidden
            await drive.GetSharedDriveInfo(id);
            var d = (SharedDriveEntry)drive.sharedDrives[0];
            Assert.Equal(("Team 2", true, 9), (d.name, d.hidden, d.restrictions));
            Assert.Equal("Team 2", listed);
            await drive.kV();   // ListSharedDrives
            Assert.Contains(drive.sharedDrives.Cast<SharedDriveEntry>(), x => x.id == id);

            string member = await drive.U(id, 4, 0, "m@127.0.0.1");   // AddSharedDriveMember (writer)
            await drive.UpdatePermissionRoleAsync(id, member, 5);   // UpdateSharedDriveMember (commenter)
            await drive.GetPermissionInfo(id, member);
            Assert.Equal("commenter", ((DrivePermissionEntry)drive.permissions[0]).role);
            // Role value 3 is refused for a shared drive member.
            await Assert.ThrowsAsync<ApiException>(() => drive.UpdatePermissionRoleAsync(id, member, 3));
            await drive.S(id, member);   // RemoveSharedDriveMember
            await Assert.ThrowsAsync<ApiException>(() => drive.GetPermissionInfo(id, member));
            await drive.Q(id);   // DeleteSharedDrive
            await Assert.ThrowsAsync<ApiException>(() => drive.GetSharedDriveInfo(id));
        }

        [Fact]
        public async Task Authorize_exchanges_the_code_at_the_token_endpoint()
        {
            var drive = new DriveClient(null, null);
            await drive.ExecuteRequestAsync("URL=" + server.Url);
            drive.ejl.ClientId = "client";
            drive.ejl.ClientSecret = "secret";
            drive.ejl.ServerTokenUrl = server.Url + "/token";
            drive.ejl.AuthorizationCode = "code-from-browser";
            await drive.cH();   // Authorize
            // The authorization request carries prompt=consent when none was set.
            Assert.Equal("consent", drive.ejl.EN("prompt"));
            // The token endpoint's access token starts with "a-" and is used as a Bearer value.
            Assert.StartsWith("Bearer a-", drive.df());
            await drive.GetAccountInfoAsync();   // the token got is accepted
            Assert.Equal("Stand-in User", drive.account.displayName);
        }
    }
}
