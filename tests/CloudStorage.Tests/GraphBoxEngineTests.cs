using System;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using CloudStorage;
using Xunit;
using LocalService = CloudStorage.Tests.DriveEngineTests.LocalService;

namespace CloudStorage.Tests
{
    /// <summary>The Microsoft Graph engine (DriveClient2) against an HTTP endpoint on 127.0.0.1.</summary>
    public class GraphBoxEngineTests
    {
        /// <summary>
        /// Invokes a member by name, public or not. It takes the first method whose parameter count
        /// matches and whose arguments all fit, where null fits any type. Task results are awaited
        /// here, so async failures surface in this call.
        /// </summary>
        static object Call(object target, string name, params object[] args)
        {
            MethodInfo m = target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
                .First(x => x.Name == name && x.GetParameters().Length == args.Length
                    && x.GetParameters().Select(p => p.ParameterType).Zip(args, (t, a) => a == null || t.IsInstanceOfType(a) || t.IsValueType && a.GetType() == t).All(ok => ok));
            try
            {
                object result = m.Invoke(target, args);
                if (result is Task t) t.GetAwaiter().GetResult();
                return result;
            }
            catch (TargetInvocationException e) { throw e.InnerException; }
        }

        /// <summary>Runs one of the engine's state machines (a nested class) with the given fields; returns its task.</summary>
        static Task Run(object owner, string machine, params (string, object)[] fields)
        {
            // Expects the nested machine to have fields owner, state and builder. State -1 marks
            // it as not yet started, so the first MoveNext runs from the top.
            Type type = owner.GetType().GetNestedType(machine, BindingFlags.NonPublic);
            object sm = Activator.CreateInstance(type, true);
            type.GetField("owner").SetValue(sm, owner);
            type.GetField("state").SetValue(sm, -1);
            foreach (var (name, value) in fields) type.GetField(name).SetValue(sm, value);
            ((IAsyncStateMachine)sm).MoveNext();
            // The builder is read after MoveNext, so its Task reflects whatever the first run
            // reached, including a failure.
            object builder = type.GetField("builder").GetValue(sm);
            return (Task)builder.GetType().GetProperty("Task").GetValue(builder);
        }

        static DriveClient2 Graph(LocalService service)
        {
            var graph = new DriveClient2(null, null);
            // The trailing slash matters: the expected request lines start directly with /v1.0/...
            graph.SetGraphBaseUrl(service.Url + "/");
            graph.jQ("Bearer tok");
            return graph;
        }

        /// <summary>
        /// Builds one drive entry. Every drive gets owner u1/Ann and quota 100 total, 5 used.
        /// </summary>
        static string Drive(string id, string type) => "{\"id\":\"" + id + "\",\"name\":\"N" + id + "\",\"driveType\":\"" + type + "\",\"owner\":{\"user\":{\"id\":\"u1\",\"displayName\":\"Ann\"}},\"quota\":{\"total\":100,\"used\":5}}";

        [Fact]
        public void ListDrivesPagesThroughNextLinkAndAddsUp()
        {
            using (var service = new LocalService())
            {
                // The first page returns d1 and d2 plus a nextLink. The skiptoken page returns d3
                // with no nextLink, which ends the paging.
                service.Answer = line => line.Contains("skiptoken")
                    ? (200, "{\"value\":[" + Drive("d3", "documentLibrary") + "]}")
                    : (200, "{\"value\":[" + Drive("d1", "personal") + "," + Drive("d2", "business") + "],\"@odata.nextLink\":\"" + service.Url + "/v1.0/me/drives?$skiptoken=X\"}");
                var graph = Graph(service);
                // $top=2 appears only on the first request. The second one uses the nextLink
                // exactly as returned.
                graph.SetMaxResults(2);
                graph.b = true;
                Call(graph, "ListDrives");
                // After the first page the stored next link is read through GetDriveRoot, and
                // after the last page it is "".
                Assert.Equal(service.Url + "/v1.0/me/drives?$skiptoken=X", graph.GetDriveRoot());
                Call(graph, "ListDrives");
                Assert.Equal("", graph.GetDriveRoot());
                Assert.Equal(new[] { "GET /v1.0/me/drives?$top=2", "GET /v1.0/me/drives?$skiptoken=X" }, service.Requests.Select(r => r.Line));
                Assert.All(service.Requests, r => Assert.Equal("Bearer tok", r.Headers["Authorization"]));
                var drives = graph.GetListeners().Cast<DriveInfoRecord>().ToList();
                Assert.Equal(new[] { "d1", "d2", "d3" }, drives.Select(d => d.S()));
                Assert.Equal(new[] { 0, 1, 2 }, drives.Select(d => d.r()));
                Assert.Equal(("u1", "Ann", 100L, 5L), (drives[1].x(), drives[1].n(), drives[1].quotaTotal, drives[1].quotaUsed));
            }
        }

        [Fact]
        public void ChildrenOfAPathAreListedWithTheirFields()
        {
            using (var service = new LocalService())
            {
                // The second entry is a folder with childCount and no size. The reply also carries
                // a nextLink, read back through GetUploadUrl.
                service.Answer = line => (200, "{\"value\":[{\"id\":\"f1\",\"name\":\"a.txt\",\"size\":12,\"eTag\":\"e1\",\"file\":{\"mimeType\":\"text/plain\"},\"parentReference\":{\"id\":\"p\",\"path\":\"/drive/root:/docs\"}},"
                    + "{\"id\":\"f2\",\"name\":\"sub\",\"folder\":{\"childCount\":3},\"parentReference\":{\"path\":\"/drive/root:/docs\"}}],\"@odata.nextLink\":\"" + service.Url + "/v1.0/next\"}");
                var graph = Graph(service);
                graph.SetRemotePath("docs");
                Call(graph, "ListSelection");
                // The remote path "docs" is addressed as root:/docs:/children.
                Assert.Equal("GET /v1.0/me/drive/root:/docs:/children", service.Requests[0].Line);
                Assert.Equal(service.Url + "/v1.0/next", graph.GetUploadUrl());
                DriveItemRecord file = graph.GetDriveEntry(0), folder = graph.GetDriveEntry(1);
                Assert.Equal(("f1", "/docs/a.txt", 12L, 0, "e1", "p"), (file.r(), file.FF(), file.FO(), file.FT(), file.v(), file.x()));
                Assert.Equal(("sub", 1, 3), (folder.c(), folder.FT(), folder.childCount));
            }
        }

        [Fact]
        public void ErrorRepliesBecomeApiExceptions()
        {
            using (var service = new LocalService())
            {
                // Only a request line containing "/drive " gets 401; everything else gets 404.
                service.Answer = line => line.Contains("/drive ")
                    ? (401, "{\"error\":{\"code\":\"unauthenticated\",\"message\":\"expired\"}}")
                    : (404, "{\"error\":{\"code\":\"itemNotFound\",\"message\":\"gone\"}}");
                var graph = Graph(service);
                var e = Assert.Throws<ApiException>(() => Call(graph, "LoadDriveInfo"));
                // 401 maps to 603 and 404 to 600. The message shape is "Server Error [code]:
                // message".
                Assert.Equal((603, "Server Error [unauthenticated]: expired"), (e.GetCode(), e.Message));
                graph.SetRemoteId("x1");
                e = Assert.Throws<ApiException>(() => Call(graph, "Download"));
                Assert.Equal((600, "Server Error [itemNotFound]: gone"), (e.GetCode(), e.Message));
                // An empty remote id fails with 604.
                Assert.Equal(604, Assert.Throws<ApiException>(() => { graph.SetRemoteId(""); Call(graph, "Download"); }).GetCode());
            }
        }

        [Fact]
        public void DownloadReadsTheItemThenItsContentFromTheRange()
        {
            using (var service = new LocalService())
            {
                // The metadata reports 6 bytes. The content reply is the 4 bytes a server would
                // send from offset 2.
                service.Answer = line => (200, "{\"id\":\"i1\",\"name\":\"a.bin\",\"size\":6,\"file\":{}}");
                service.Bytes = line => line.EndsWith("/content") ? Encoding.ASCII.GetBytes("cdef") : null;
                var graph = Graph(service);
                graph.SetRemotePath("dir/a.bin");
                // With m at 2, the content request is expected to carry Range "bytes=2-".
                graph.m = 2;
                Call(graph, "Download");
                Assert.Equal(new[] { "GET /v1.0/me/drive/root:/dir/a.bin", "GET /v1.0/me/drive/root:/dir/a.bin:/content" }, service.Requests.Select(r => r.Line));
                Assert.Equal("bytes=2-", service.Requests[1].Headers["Range"]);
                Assert.Equal("cdef", Encoding.ASCII.GetString(graph.GetContentBytes()));
            }
        }

        [Fact]
        public void UploadSessionSendsFragmentsFromTheNextExpectedRange()
        {
            using (var service = new LocalService())
            {
                int n = 0;
                // n counts requests. Replies 1 and 2 are 202 with next ranges "4-" and "8-", and
                // the third is 201, which ends the upload.
                service.Answer = line => ++n < 3 ? (202, "{\"expirationDateTime\":\"2030\",\"nextExpectedRanges\":[\"" + 4 * n + "-\"]}") : (201, "{\"id\":\"new\"}");
                var graph = Graph(service);
                // The session URL is passed in through SetMimeType, and every fragment is PUT to
                // it.
                graph.SetMimeType(service.Url + "/upload/s1");
                // Ten bytes in 4-byte fragments give 0-3, 4-7 and 8-9. The last fragment carries
                // only "89".
                graph.iet = 4;
                var data = new ByteBuffer2();
                data.S(Encoding.ASCII.GetBytes("0123456789"));
                Call(graph, "B", 10L, data, "");
                Assert.Equal(new[] { "bytes 0-3/10", "bytes 4-7/10", "bytes 8-9/10" }, service.Requests.Select(r => r.Headers["Content-Range"]));
                Assert.Equal("PUT /upload/s1 89", service.Requests[2].Line + " " + Encoding.ASCII.GetString(service.Requests[2].Body));
                // Requests to the session URL carry no Authorization header.
                Assert.All(service.Requests, r => Assert.Null(r.Headers["Authorization"]));
                Assert.Equal(10L, graph.m);
            }
        }

        [Fact]
        public void StateMachinesRunTheirSteps()
        {
            using (var service = new LocalService())
            {
                // One reply serves every request: its id answers the folder creation and
                // link.webUrl answers the link request.
                service.Answer = line => (201, "{\"id\":\"fo1\",\"link\":{\"webUrl\":\"https://x/l\"}}");
                var graph = Graph(service);
                graph.SetRemoteId("i1");
                Assert.Equal("fo1", graph.jE("New").GetAwaiter().GetResult());
                Assert.Equal("POST /v1.0/me/drive/items/i1/children", service.Requests[0].Line);
                // conflictBehavior "fail" means an existing name is not replaced or renamed.
                Assert.Equal("{\"@microsoft.graph.conflictBehavior\":\"fail\",\"name\":\"New\",\"folder\":{}}", Encoding.UTF8.GetString(service.Requests[0].Body));
                Assert.Equal("https://x/l", ((Task<string>)Run(graph, "CreateLinkStateMachine", ("viewOnly", true))).GetAwaiter().GetResult());
                graph.ExecuteRequestAsync("DeleteVersion=v7").GetAwaiter().GetResult();
                // The DELETE goes out only when the machine runs, using the version set by
                // DeleteVersion.
                Run(graph, "PlaceholderStateMachine").GetAwaiter().GetResult();
                Assert.Equal("DELETE /v1.0/me/drive/items/i1/versions/v7", service.Requests[2].Line);
                // ContinueWith reads MaxResults only after the set has completed.
                Assert.Equal("5", graph.ExecuteRequestAsync("MaxResults=5").ContinueWith(_ => graph.ExecuteRequestAsync("MaxResults").Result).Result);
                // The copy request still goes out with Prefer: respond-async, but this 201 reply
                // ends in error 600.
                var copy = Assert.Throws<ApiException>(() => graph.x("p9", "Copy").GetAwaiter().GetResult());
                Assert.Equal((600, "POST /v1.0/me/drive/items/i1/copy", "respond-async"), (copy.GetCode(), service.Requests[3].Line, service.Requests[3].Headers["Prefer"]));
                Assert.Equal("{\"@microsoft.graph.conflictBehavior\":\"fail\",\"name\":\"Copy\",\"parentReference\":{\"id\":\"p9\"}}", Encoding.UTF8.GetString(service.Requests[3].Body));
                // ConnectAsync resets the remote id to "" and max results to -1. Afterwards the
                // placeholder machine throws.
                graph.ConnectAsync().GetAwaiter().GetResult();
                Assert.Equal(("", -1), (graph.GetRemoteId(), graph.GetMaxResults()));
                Assert.Throws<ApiException>(() => Run(graph, "PlaceholderStateMachine").GetAwaiter().GetResult());
            }
        }
            // ---- Box (fixed hosts api.box.com and upload.box.com, reached through a proxy on 127.0.0.1) ----

        static BoxApiClient Box(LocalService service)
        {
            // The Box hosts are fixed, so the client is routed through the local proxy.
            var box = service.Proxy.Route(new BoxApiClient(null, null));
            box.jQ("Bearer bx");
            return box;
        }

        /// <summary>
        /// A trashed file with a company-wide shared link. The tests expect trashed true and
        /// linkAccess 1.
        /// </summary>
        const string BoxFile = "{\"type\":\"file\",\"id\":\"11\",\"name\":\"a.txt\",\"size\":5,\"etag\":\"2\",\"sha1\":\"ab\",\"parent\":{\"id\":\"0\"},\"item_status\":\"trashed\",\"shared_link\":{\"url\":\"https://l\",\"effective_access\":\"company\"}}";

        [Fact]
        public void BoxFolderItemsPageByMarkerAndSkipWebLinks()
        {
            using (var service = new LocalService())
            {
                // The first page holds a file, a web_link and next_marker m2. The page fetched
                // with marker m2 holds one folder.
                service.Answer = line => line.Contains("marker=m2")
                    ? (200, "{\"entries\":[{\"type\":\"folder\",\"id\":\"7\",\"name\":\"sub\",\"sync_state\":\"synced\"}]}")
                    : (200, "{\"entries\":[" + BoxFile + ",{\"type\":\"web_link\",\"id\":\"9\"}],\"next_marker\":\"m2\"}");
                var box = Box(service);
                box.b = true;
                box.resources.Add(new NameValuePair("sort", "name"));
                box.D(2);
                // Each call fetches one page. The second call continues from the stored marker.
                Call(box, "k", 0, "d:0");
                Call(box, "k", 0, "d:0");
                Assert.StartsWith("GET /2.0/folders/0/items?limit=2&usemarker=true&fields=content_created_at,", service.Requests[0].Line);
                Assert.EndsWith(",type&sort=name", service.Requests[0].Line);
                Assert.Contains("&marker=m2&", service.Requests[1].Line);
                Assert.All(service.Requests, r => Assert.Equal("Bearer bx", r.Headers["Authorization"]));
                var items = box.dls.Cast<MetadataSink>().ToList();
                // The web_link entry (id 9) is dropped, and ids come back prefixed "f:" for files
                // and "d:" for folders.
                Assert.Equal(new[] { "f:11", "d:7" }, items.Select(i => i.dV()));
                MetadataSink file = items[0];
                Assert.Equal(("a.txt", "d:0", 5L, "2", 1, true), (file.io(), file.ij(), file.size, file.dN(), file.linkAccess, file.trashed));
                Assert.Equal((1, 1), (items[1].it(), items[1].syncState));
            }
        }

        [Fact]
        public void BoxErrorsAndTrashedItems()
        {
            using (var service = new LocalService())
            {
                service.Answer = line => line.Contains("/trash") ? (200, BoxFile)
                    : line.Contains("/files/5") ? (404, "{\"type\":\"error\",\"code\":\"trashed\",\"message\":\"Item is trashed\"}")
                    : (401, "{\"code\":\"unauthorized\",\"message\":\"no\"}");
                var box = Box(service);
                // The file request gets 404 "trashed", so a second request goes to /files/5/trash,
                // and its reply fills the item list.
                Call(box, "WriteStateAsync", "f:5", true);
                Assert.Equal("GET /2.0/files/5/trash", service.Requests[1].Line.Split('?')[0]);
                Assert.Equal("f:11", ((MetadataSink)box.dls[0]).dV());
                var e = Assert.Throws<ApiException>(() => Call(box, "WriteStateAsync", "d:3", true));
                Assert.Equal((603, "Server Error [unauthorized]: no"), (e.GetCode(), e.Message));
                // An id without an "f:" or "d:" prefix fails with 604.
                Assert.Equal(604, Assert.Throws<ApiException>(() => Call(box, "WriteStateAsync", "3", true)).GetCode());
            }
        }

        [Fact]
        public void BoxUploadSessionSendsPartsThenCommitsWithTheDigest()
        {
            using (var service = new LocalService())
            {
                // The session reply fixes part_size at 4. The parts listing returns A, B and C,
                // which the commit must echo.
                service.Answer = line => line.StartsWith("POST /api/2.0/files/upload_sessions ")
                        ? (201, "{\"session_endpoints\":{\"status\":\"https://upload.box.com/api/2.0/files/upload_sessions/S1\"},\"part_size\":4,\"num_parts_processed\":0,\"session_expires_at\":\"x\"}")
                    : line.StartsWith("PUT") ? (200, "{\"part\":{}}")
                    : line.StartsWith("GET") ? (200, "{\"entries\":[{\"part_id\":\"A\"},{\"part_id\":\"B\"},{\"part_id\":\"C\"}],\"total_count\":3,\"limit\":100,\"offset\":0}")
                    : (201, "{\"entries\":[{\"type\":\"file\",\"id\":\"77\"}]}");
                var box = Box(service);
                box.R = true;
                box.dma.S(Encoding.ASCII.GetBytes("0123456789"));
                var item = new MetadataSink();
                item.cs("big.bin");
                item.cJ("d:12");
                Call(box, "UploadAsync", item, false);
                // Order: create the session, send three parts, list the parts, then commit.
                Assert.Equal(new[] { "POST /api/2.0/files/upload_sessions", "PUT /api/2.0/files/upload_sessions/S1", "PUT /api/2.0/files/upload_sessions/S1",
                    "PUT /api/2.0/files/upload_sessions/S1", "GET /api/2.0/files/upload_sessions/S1/parts", "POST /api/2.0/files/upload_sessions/S1/commit" }, service.Requests.Select(r => r.Line));
                // folder_id is "d:12" without its prefix, and file_size is the full 10 bytes.
                Assert.Equal("{\"file_name\":\"big.bin\",\"file_size\":10,\"folder_id\":\"12\"}", Encoding.UTF8.GetString(service.Requests[0].Body));
                Assert.Equal(new[] { "bytes 0-3/10", "bytes 4-7/10", "bytes 8-9/10" }, service.Requests.Skip(1).Take(3).Select(r => r.Headers["Content-Range"]));
                string sha = Convert.ToBase64String(System.Security.Cryptography.SHA1.Create().ComputeHash(Encoding.ASCII.GetBytes("89")));
                // Each part carries the base64 SHA-1 of its own bytes as "sha=...". The commit
                // carries the SHA-1 of the whole file.
                Assert.Equal("sha=" + sha, service.Requests[3].Headers["Digest"]);
                sha = Convert.ToBase64String(System.Security.Cryptography.SHA1.Create().ComputeHash(Encoding.ASCII.GetBytes("0123456789")));
                Assert.Equal("sha=" + sha, service.Requests[5].Headers["Digest"]);
                // The commit body lists the part ids exactly as the parts listing returned them.
                Assert.Equal("{\"parts\":[{\"part_id\":\"A\"},{\"part_id\":\"B\"},{\"part_id\":\"C\"}]}", Encoding.UTF8.GetString(service.Requests[5].Body));
                Assert.Equal("application/json", service.Requests[5].Headers["Content-Type"]);
                Assert.Equal("f:77", box.ResolveResourceIdAsync(true).Result);
            }
        }

        [Fact]
        public void BoxStateMachinesUploadAFileAndLockIt()
        {
            using (var service = new LocalService())
            {
                service.Answer = line => (201, "{\"entries\":[{\"type\":\"file\",\"id\":\"88\"}]}");
                var box = Box(service);
                box.dma.S(Encoding.ASCII.GetBytes("hello"));
                box.ExecuteRequestAsync("HashSimpleUploads=true").GetAwaiter().GetResult();
                Task<string> uploaded = (Task<string>)RunBox(box, "TextResultRunner", ("Name", "h.txt"), ("Path", "d:4"));
                Assert.Equal("f:88", uploaded.GetAwaiter().GetResult());
                var upload = service.Requests[0];
                string body = Encoding.UTF8.GetString(upload.Body);
                Assert.Equal("POST /api/2.0/files/content", upload.Line);
                Assert.StartsWith("multipart/form-data; boundary=", upload.Headers["Content-Type"]);
                Assert.Contains("name=\"attributes\"\r\nContent-Type: application/json\r\n\r\n{\"name\":\"h.txt\",\"parent\":{\"id\":\"4\"}}\r\n", body);
                Assert.Contains("filename=\"h.txt\"\r\nContent-Type: application/octet-stream\r\n\r\nhello\r\n", body);
                // This header appears only after HashSimpleUploads=true.
                Assert.Equal("aaf4c61ddcc5e8a2dabede0f3b482cd9aea9434d", upload.Headers["Content-MD5"]);
                RunBox(box, "FileLockCreator", ("FileId", "f:88"), ("ExpiresAt", "2030-01-01"), ("AllowDownload", true)).GetAwaiter().GetResult();
                Assert.Equal("PUT /2.0/files/88", service.Requests[1].Line);
                // AllowDownload true is sent as is_download_prevented false.
                Assert.Equal("{\"lock\":{\"type\":\"lock\",\"expires_at\":\"2030-01-01\",\"is_download_prevented\":false}}", Encoding.UTF8.GetString(service.Requests[1].Body));
                // Locking a folder id ("d:1") fails with 604.
                Assert.Equal(604, Assert.Throws<ApiException>(() => RunBox(box, "FileLockCreator", ("FileId", "d:1")).GetAwaiter().GetResult()).GetCode());
                Assert.Equal("3", box.ExecuteRequestAsync("MaxResults=3").ContinueWith(_ => box.ExecuteRequestAsync("MaxResults").Result).Result);
                box.ConnectAsync().GetAwaiter().GetResult();
                Assert.Equal((-1, ""), (box.M(), box.df()));
            }
        }

        /// <summary>Runs one of BoxApiClient's state machines (fields Client, State, Builder).</summary>
        static Task RunBox(object owner, string machine, params (string, object)[] fields)
        {
            // Same as Run, but these machines name their fields Client, State and Builder.
            Type type = owner.GetType().GetNestedType(machine, BindingFlags.NonPublic);
            object sm = Activator.CreateInstance(type, true);
            type.GetField("Client").SetValue(sm, owner);
            type.GetField("State").SetValue(sm, -1);
            foreach (var (name, value) in fields) type.GetField(name).SetValue(sm, value);
            ((IAsyncStateMachine)sm).MoveNext();
            object builder = type.GetField("Builder").GetValue(sm);
            return (Task)builder.GetType().GetProperty("Task").GetValue(builder);
        }
    }
}
