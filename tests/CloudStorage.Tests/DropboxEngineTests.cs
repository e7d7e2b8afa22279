using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using CloudStorage;
using Xunit;
using LocalService = CloudStorage.Tests.DriveEngineTests.LocalService;

namespace CloudStorage.Tests
{
    /// <summary>The Dropbox engine (DropboxClient) against an HTTP service on 127.0.0.1, reached through the engine's Proxy setting.</summary>
    public class DropboxEngineTests
    {
        static DropboxClient Dropbox(LocalService service)
        {
            var client = service.Proxy.Route(new DropboxClient(null, null));
            // Requests must carry this exact value as their Authorization header.
            client.jQ("Bearer db-token");
            return client;
        }

        /// <summary>
        /// This takes everything after the first "arg=" to the end of the line and unescapes it. It
        /// is only meant for lines that contain "arg=".
        /// </summary>
        static string Arg(string rawUrl) => Uri.UnescapeDataString(rawUrl.Substring(rawUrl.IndexOf("arg=", StringComparison.Ordinal) + 4));

        [Fact]
        public async Task SharedLinksArePagedWithTheCursorAndCarryThePathRoot()
        {
            using (var service = new LocalService())
            {
                // Only a continuation body carries "cursor", so the first call gets the page with
                // has_more true and later calls get the last page.
                service.Answer = r => r.Contains("\"cursor\"")
                    ? (200, "{\"links\":[{\".tag\":\"folder\",\"url\":\"https://db/l2\",\"name\":\"d\",\"path_lower\":\"/d\",\"link_permissions\":{\"can_revoke\":false,\"resolved_visibility\":{\".tag\":\"password\"}}}],\"has_more\":false}")
                    : (200, "{\"links\":[{\".tag\":\"file\",\"url\":\"https://db/l1\",\"id\":\"id:1\",\"name\":\"a.txt\",\"path_lower\":\"/docs/a.txt\",\"expires\":\"2030-01-01T00:00:00Z\",\"link_permissions\":{\"can_revoke\":true,\"resolved_visibility\":{\".tag\":\"team_only\"}}}],\"has_more\":true,\"cursor\":\"c-1\"}");
                var db = Dropbox(service);
                await db.ListSharedLinks("docs/");
                Assert.Equal("c-1", db.sharedLinkCursor.x());
                await db.ListSharedLinks("docs");
                // The cursor is emptied once a page says has_more is false.
                Assert.Equal("", db.sharedLinkCursor.x());

                // "docs/" is sent as "/docs". The continuation sends only the cursor, not the
                // path.
                Assert.Equal(new[] { "{\"path\":\"/docs\"}", "{\"cursor\":\"c-1\"}" }, service.Requests.Select(q => Encoding.UTF8.GetString(q.Body)));
                Assert.All(service.Requests, q => Assert.Equal("POST /2/sharing/list_shared_links", q.Line));
                Assert.Equal("Bearer db-token", service.Requests[0].Headers["Authorization"]);
                // With PathRootBuffer empty, the header names the home root. Once a namespace is
                // set, the header names that root instead.
                Assert.Equal("{\".tag\": \"home\"}", service.Requests[0].Headers["Dropbox-API-Path-Root"]);
                var links = db.ecr.Cast<RetryState2>().ToList();
                Assert.Equal(new[] { "https://db/l1", "https://db/l2" }, links.Select(l => l.StatusText()));
                // The file tag maps to Attempts 0 and the folder tag to 1. team_only maps to
                // MaxAttempts 1 and password to 2. IsDirty holds can_revoke and HeaderText holds
                // expires.
                Assert.Equal((0, 1, true, "2030-01-01T00:00:00Z"), (links[0].Attempts(), links[0].MaxAttempts(), links[0].IsDirty(), links[0].HeaderText()));
                Assert.Equal((1, 2), (links[1].Attempts(), links[1].MaxAttempts()));
            }
        }

        [Fact]
        public async Task WithoutPathHeadersTheCallersOwnHeadersStayForTheNextRequest()
        {
            using (var service = new LocalService())
            {
                service.Answer = r => (200, "{\"links\":[],\"has_more\":false}");
                var db = Dropbox(service);
                await db.ExecuteRequestAsync("AddDropboxPathHeaders=false");
                db.Jb("X-Custom: one\r\n");
                await db.ListSharedLinks("docs");
                await db.ListSharedLinks("docs");
                // Both requests still carry X-Custom, so the caller's headers are not used up by
                // the first request. With path headers off, neither request gets
                // Dropbox-API-Path-Root.
                Assert.All(service.Requests, q => Assert.Equal(("one", null), (q.Headers["X-Custom"], q.Headers["Dropbox-API-Path-Root"])));
            }
        }

        [Fact]
        public async Task FolderPagesGoOnFromTheCursorUntilItBecomesTheChangeMarker()
        {
            using (var service = new LocalService())
            {
                service.Answer = r => r.Contains("\"cursor\"")
                    ? (200, "{\"entries\":[{\".tag\":\"folder\",\"name\":\"sub\",\"path_lower\":\"/docs/sub\",\"id\":\"id:2\"}],\"has_more\":false,\"cursor\":\"c-end\"}")
                    : (200, "{\"entries\":[{\".tag\":\"file\",\"name\":\"a.txt\",\"path_lower\":\"/docs/a.txt\",\"id\":\"id:1\",\"rev\":\"0a\",\"size\":5}],\"has_more\":true,\"cursor\":\"c-1\"}");
                var db = Dropbox(service);
                Assert.Equal("", await db.L(new CommandRequest("MaxResults=5")));
                // IncludeMounted reads True without being set here.
                Assert.Equal(("5", "True"), (await db.ExecuteRequestAsync("MaxResults"), await db.ExecuteRequestAsync("IncludeMounted")));
                await db.ListFolderPage("/docs");
                Assert.Equal(("c-1", ""), (db.folderCursor.x(), db.changeMarker.x()));
                await db.ListFolderPage("/docs");
                // Once has_more is false, the final cursor moves to changeMarker and folderCursor
                // is emptied, which ends the paging.
                Assert.Equal(("", "c-end"), (db.folderCursor.x(), db.changeMarker.x()));

                Assert.Equal("{\"path\":\"/docs\",\"recursive\":false,\"include_deleted\":false,\"include_mounted_folders\":true,\"limit\":5}", Encoding.UTF8.GetString(service.Requests[0].Body));
                Assert.Equal(("POST /2/files/list_folder/continue", "{\"cursor\":\"c-1\"}"), (service.Requests[1].Line, Encoding.UTF8.GetString(service.Requests[1].Body)));
                var entries = db.ecq.Cast<UploadSession>().ToList();
                Assert.Equal(new[] { "/docs/a.txt", "/docs/sub" }, entries.Select(e => e.SessionId()));
                // The size becomes SessionOffset, and rev is stored with a "rev:" prefix.
                Assert.Equal((5L, "rev:0a", 0), (entries[0].SessionOffset(), entries[0].ErrorText(), entries[0].AttemptCount()));
                Assert.Equal(1, entries[1].AttemptCount());
            }
        }

        [Fact]
        public async Task DownloadSendsTheApiArgAndARangeFromTheStartByte()
        {
            using (var service = new LocalService())
            {
                service.Answer = r => r.StartsWith("POST /2/files/get_metadata", StringComparison.Ordinal)
                    ? (200, "{\".tag\":\"file\",\"name\":\"a.txt\",\"path_lower\":\"/a.txt\",\"id\":\"id:7\",\"rev\":\"0f1\",\"size\":10,\"server_modified\":\"2024-05-06T07:08:09Z\"}")
                    : (200, "");
                // These seven bytes are bytes 3 to 9 of the ten-byte file that get_metadata
                // reports.
                service.Bytes = line => line.StartsWith("POST /2/files/download", StringComparison.Ordinal) ? Encoding.UTF8.GetBytes("3456789") : null;
                var db = Dropbox(service);
                db.StartByte = 3;
                db.PathRootBuffer.E("ns-9");
                await db.DownloadResource("/a.txt");

                Assert.Equal("3456789", Encoding.UTF8.GetString(db.UploadOptions.v()));
                // Index 1 is used because get_metadata is always sent before the download.
                var download = service.Requests[1];
                Assert.StartsWith("POST /2/files/download?arg=", download.Line);
                Assert.Equal("{\"path\":\"/a.txt\"}", Arg(download.Line));
                Assert.Equal("bytes=3-", download.Headers["Range"]);
                Assert.Equal("{\".tag\": \"root\", \"root\": \"ns-9\"}", download.Headers["Dropbox-API-Path-Root"]);
                Assert.Equal("{\"path\":\"/a.txt\",\"include_deleted\":false}", Encoding.UTF8.GetString(service.Requests[0].Body));
            }
        }

        [Fact]
        public async Task ChunksGoToAnUploadSessionThatTheUploadCommits()
        {
            using (var service = new LocalService())
            {
                service.Answer = r => r.StartsWith("POST /2/files/upload_session/start", StringComparison.Ordinal) ? (200, "{\"session_id\":\"s-1\"}") : (200, "{\"id\":\"id:up\"}");
                var db = Dropbox(service);
                db.iet = 4;
                db.ResumeEnabled = true;
                db.UploadOptions.S(Encoding.UTF8.GetBytes("0123456789"));
                await db.UploadFile("/up.bin", "");

                Assert.Equal(new[] { "0123", "4567", "89" }, service.Requests.Take(3).Select(q => Encoding.UTF8.GetString(q.Body)));
                Assert.Equal("POST /2/files/upload_session/start", service.Requests[0].Line);
                // The last chunk goes with offset 8, which is 4 + 4 bytes already sent. The chunk
                // size comes from iet.
                Assert.Equal("{\"cursor\":{\"session_id\":\"s-1\",\"offset\":8}}", Arg(service.Requests[2].Line));
                Assert.Equal("application/octet-stream", service.Requests[1].Headers["Content-Type"]);
                // The finish request's offset of 10 is the total sent across all three chunks, and
                // its commit uses mode "add" because no IfRevision is set yet.
                Assert.Equal("{\"cursor\":{\"session_id\":\"s-1\",\"offset\":10},\"commit\":{\"path\":\"/up.bin\",\"mode\":\"add\",\"autorename\":false,\"mute\":false}}", Arg(service.Requests[3].Line));
                Assert.StartsWith("POST /2/files/upload_session/finish", service.Requests[3].Line);
                // A finished session leaves SessionId empty.
                Assert.Equal("", db.SessionId.x());

                db.ResumeEnabled = false;
                db.StartByte = 0;
                await db.L(new CommandRequest("IfRevision=0f1"));
                await db.UploadFile("/w.bin", "");
                // With resume off, the whole body goes in one upload call, and IfRevision turns
                // the mode into an update on that revision.
                Assert.Equal(("POST", "0123456789"), (service.Requests[4].Line.Substring(0, 4), Encoding.UTF8.GetString(service.Requests[4].Body)));
                Assert.Equal("{\"path\":\"/w.bin\",\"mode\":{\".tag\":\"update\",\"update\":\"0f1\"},\"autorename\":false,\"mute\":false}", Arg(service.Requests[4].Line));
                Assert.StartsWith("POST /2/files/upload?", service.Requests[4].Line);
            }
        }

        [Fact]
        public async Task FoldersAndLinksAreCreatedWithTheirSettingsAndTheExtraParameters()
        {
            using (var service = new LocalService())
            {
                service.Answer = r => r.StartsWith("POST /2/files/create_folder_v2", StringComparison.Ordinal)
                    ? (200, "{\"metadata\":{\"id\":\"id:new\"}}") : (200, "{\"url\":\"https://db/s/x\"}");
                var db = Dropbox(service);
                await db.KO("team", "t 1", false);
                await db.L(new CommandRequest("RenameIfExists=true"));
                Assert.Equal("id:new", await db.O("new"));
                await db.L(new CommandRequest("CreateLinkVisibility=2"));
                // Visibility 2 without a password fails with code 202 before anything is sent,
                // which is why only two requests are counted at the end.
                Assert.Equal(202, (await Assert.ThrowsAsync<ApiException>(() => db.P("/new"))).c());
                await db.L(new CommandRequest("CreateLinkPassword=pw"));
                await db.L(new CommandRequest("CreateLinkExpiration=2030-01-01T00:00:00Z"));
                Assert.Equal("https://db/s/x", await db.P("/new"));

                // The extra parameter given to KO is URL-encoded into the query, and
                // RenameIfExists sets autorename.
                Assert.Equal(("POST /2/files/create_folder_v2?team=t%201", "{\"path\":\"/new\",\"autorename\":true}"), (service.Requests[0].Line, Encoding.UTF8.GetString(service.Requests[0].Body)));
                Assert.Equal("{\"path\":\"/new\",\"settings\":{\"requested_visibility\":\"password\",\"link_password\":\"pw\",\"expires\":\"2030-01-01T00:00:00Z\"}}", Encoding.UTF8.GetString(service.Requests[1].Body));
                Assert.Equal(2, service.Requests.Count);
            }
        }

        [Fact]
        public async Task ErrorRepliesBecomeServerErrorsAndTokenErrorsCode603()
        {
            using (var service = new LocalService())
            {
                service.Answer = r => r.Contains("/expired")
                    ? (401, "{\"error_summary\":\"expired_access_token/\",\"error\":{\".tag\":\"expired_access_token\"}}")
                    : (409, "{\"error_summary\":\"path/not_found/..\",\"error\":{\".tag\":\"path\",\"invalid_root\":{\"root_namespace_id\":\"77\"}}}");
                var db = Dropbox(service);
                var e = await Assert.ThrowsAsync<ApiException>(() => db.DeleteResource("/missing"));
                // A 409 reply becomes code 600, with the error tag in brackets and the summary cut
                // back to "path/not_found/".
                Assert.Equal((600, "Server Error [path]: path/not_found/"), (e.c(), e.J()));
                // The root_namespace_id in an invalid_root error is stored in PathRootBuffer, so
                // later requests use that namespace as their root.
                Assert.Equal("77", db.PathRootBuffer.x());
                Assert.Equal("{\"path\":\"/missing\"}", Encoding.UTF8.GetString(service.Requests[0].Body));
                Assert.Equal(603, (await Assert.ThrowsAsync<ApiException>(() => db.DeleteResource("/expired"))).c());
                // This is thrown at the call itself, not from a faulted task, so Assert.Throws is
                // used instead of ThrowsAsync.
                Assert.Equal(604, Assert.Throws<ApiException>(() => db.V("Resource", "a/id:x", true, false, false, false, false, new TextBuffer())).c());
            }
        }
    }
}
