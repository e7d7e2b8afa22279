/*
 * Each test starts a StubServer, queues its replies in the order the client will send requests,
 * runs one client call, and then checks the recorded requests and the events the Host collected.
 * Some calls are non-public and go through Call by reflection. StubServer.Current is static state:
 * the constructor sets it and Dispose clears it. NewClient therefore has to run inside the using
 * block, or the client gets a null proxy. Each signature check rebuilds the string the client
 * should sign and hashes it with HMAC-SHA256 under the same Key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CloudStorage;
using Xunit;

namespace CloudStorage.Tests
{
    /// <summary>
    /// BlobClient and FileShareClient (Azure Blob and Files engines) on StorageClientBase: the requests they send to a small HTTP server on
    /// 127.0.0.1 (the engine's Proxy setting points there, so the engine keeps its real host names), the
    /// shared-key signature, the list reply read through its XML path reader, and its state machines.
    /// </summary>
    public partial class AzureStorageEngineTests
    {
        /// <summary>
        /// A base64 account key. The clients sign with its decoded bytes and so do the tests' own
        /// HMACs, so a signature compares equal only when both sides used these same bytes.
        /// </summary>
        const string Key = "c2VjcmV0LWtleS1mb3ItdGVzdHMtb25seQ==";

        /// <summary>
        /// Starts with a byte order mark before the XML declaration. It holds two Blob entries with
        /// a BlobPrefix between them, plus a NextMarker. The second blob is a deleted page-blob
        /// snapshot with sequence number 7, and it has no content type or etag.
        /// </summary>
        const string ListReply = "\uFEFF<?xml version=\"1.0\" encoding=\"utf-8\"?><EnumerationResults ServiceEndpoint=\"https://acct.blob.core.windows.net/\" ContainerName=\"photos\">" +
            "<Prefix>2024/</Prefix><MaxResults>2</MaxResults><Delimiter>/</Delimiter><Blobs>" +
            "<Blob><Name>2024/a.jpg</Name><Properties><Creation-Time>Mon, 01 Jan 2024 10:00:00 GMT</Creation-Time><Last-Modified>Tue, 02 Jan 2024 10:00:00 GMT</Last-Modified>" +
            "<Etag>0x8DC1</Etag><Content-Length>1234</Content-Length><Content-Type>image/jpeg</Content-Type><BlobType>BlockBlob</BlobType>" +
            "<LeaseStatus>locked</LeaseStatus><LeaseState>leased</LeaseState><LeaseDuration>infinite</LeaseDuration><AccessTier>Hot</AccessTier></Properties>" +
            "<Metadata><owner>ann</owner><x-ms-invalid-name>x</x-ms-invalid-name></Metadata></Blob>" +
            "<BlobPrefix><Name>2024/raw/</Name></BlobPrefix>" +
            "<Blob><Name>2024/b.vhd</Name><Snapshot>2024-01-03T00:00:00.0000000Z</Snapshot><Deleted>true</Deleted><Properties><Content-Length>512</Content-Length>" +
            "<BlobType>PageBlob</BlobType><x-ms-blob-sequence-number>7</x-ms-blob-sequence-number><LeaseState>available</LeaseState></Properties></Blob>" +
            "</Blobs><NextMarker>2!72!MDAwMDA</NextMarker></EnumerationResults>";

        /// <summary>
        /// The signed string is the verb, then twelve newlines for the empty standard header
        /// fields, then the x-ms headers as name:value lines, then the canonical resource
        /// /account/container/path with each query parameter as a name:value line.
        /// </summary>
        [Fact]
        public async Task RequestUrlAndSharedKeySignature()
        {
            using (var server = new StubServer())
            {
                BlobClient blob = NewClient(null);
                server.Reply(201, "");
                await blob.UndeleteBlob("dir/a b+c.txt");
                StubServer.Request r = server.Requests.Single();
                // The path is escaped: the space becomes %20 and the plus becomes %2B, and the
                // signed resource uses the same escaped form.
                Assert.Equal("PUT http://acct.blob.core.windows.net/photos/dir/a%20b%2Bc.txt?comp=undelete", r.Method + " " + r.Url);
                Assert.Equal("2023-11-03", r.Header("x-ms-version"));
                string signed = "PUT\n\n\n\n\n\n\n\n\n\n\n\nx-ms-date:" + r.Header("x-ms-date") + "\nx-ms-version:2023-11-03\n/acct/photos/dir/a%20b%2Bc.txt\ncomp:undelete";
                using (var h = new HMACSHA256(Convert.FromBase64String(Key)))
                    Assert.Equal("SharedKey acct:" + Convert.ToBase64String(h.ComputeHash(Encoding.UTF8.GetBytes(signed))), r.Header("Authorization"));

                // Without a key the OAuth token held authorizes the request.
                BlobClient bearer = NewClient(null);
                // With the key emptied, the token set on the last-response object is sent as the
                // Authorization header.
                bearer.SetAccountKey("");
                bearer.GetLastResponse().SetAccessToken("tok");
                server.Reply(201, "");
                await bearer.UndeleteBlob("a");
                Assert.Equal("Bearer tok", server.Requests.Last().Header("Authorization"));

                // A SAS replaces the signature and joins the query.
                blob.SetContinuationToken("?sv=2023-11-03&sig=abc%3D");
                server.Reply(200, "");
                // Access level 1 comes out as the header value "blob", and the body is an empty
                // SignedIdentifiers list.
                await blob.SetContainerAcl(1);
                r = server.Requests.Last();
                Assert.Equal("http://acct.blob.core.windows.net/photos?restype=container&comp=acl&sv=2023-11-03&sig=abc%3D", r.Url);
                Assert.Null(r.Header("Authorization"));
                Assert.Equal("blob", r.Header("x-ms-blob-public-access"));
                Assert.Equal("<?xml version=\"1.0\" encoding=\"utf-8\"?><SignedIdentifiers></SignedIdentifiers>", r.Body);
            }
        }

        [Fact]
        public async Task ServiceErrorsAndMissingSettingsThrow()
        {
            using (var server = new StubServer())
            {
                BlobClient blob = NewClient(null);
                // Only Code and Message go into the exception text; AuthenticationErrorDetail is
                // ignored. The 403 and the 404 replies lead to different codes, which the test
                // asserts.
                server.Reply(403, "<?xml version=\"1.0\" encoding=\"utf-8\"?><Error><Code>AuthenticationFailed</Code><Message>Signature did not match.</Message>" +
                    "<AuthenticationErrorDetail>x</AuthenticationErrorDetail></Error>");
                var error = await Assert.ThrowsAsync<ApiException>(() => blob.UndeleteBlob("a"));
                Assert.Equal(603, error.c());
                Assert.Equal("Server Error [AuthenticationFailed]: Signature did not match.", error.Message);
                server.Reply(404, "<?xml version=\"1.0\" encoding=\"utf-8\"?><Error><Code>BlobNotFound</Code><Message>No blob.</Message></Error>");
                error = await Assert.ThrowsAsync<ApiException>(() => blob.UndeleteBlob("a"));
                Assert.Equal(600, error.c());

                // An empty account name and an empty blob name both throw before anything is sent,
                // so only the two error replies above were ever requested.
                blob.SetAccountName("");
                Assert.Equal(603, (await Assert.ThrowsAsync<ApiException>(() => blob.UndeleteBlob("a"))).c());
                Assert.Equal(202, (await Assert.ThrowsAsync<ApiException>(() => blob.UndeleteBlob(""))).c());
                Assert.Equal(2, server.Requests.Count);

                // A block copy that fails leaves no copy source behind: the next page write uploads its data.
                blob = NewClient(null);
                server.Reply(404, "");
                // The 404 makes the block copy throw. The WritePage that follows must still send
                // its own 512 data bytes and no x-ms-copy-source header.
                await Assert.ThrowsAsync<ApiException>(() => blob.PutBlockFromUrl("b", "MDA=", "http://acct.blob.core.windows.net/src/a"));
                blob.SetBody(new byte[512]);
                server.Reply(201, "");
                await blob.WritePage("p", 0);
                Assert.Equal(("PUT", null, 512), (server.Requests.Last().Method, server.Requests.Last().Header("x-ms-copy-source"), server.Requests.Last().Raw.Length));
            }
        }

        [Fact]
        public async Task ListReplyReadIntoItemsAndEvents()
        {
            using (var server = new StubServer())
            {
                var host = new Host();
                BlobClient blob = NewClient(host);
                // The lookup list (AccessPolicyStateMachine): blobs only, no events.
                server.Reply(200, ListReply);
                // The prefix's slash is escaped as %2F in the query.
                await (Task)Call(blob, "ListBlobs", "2024/");
                Assert.Equal("GET http://acct.blob.core.windows.net/photos?restype=container&comp=list&prefix=2024%2F", server.Requests[0].Method + " " + server.Requests[0].Url);
                var items = blob.GetBlobItems().Cast<ReportState>().ToList();
                // ReportState's getters carry the blob fields under their own names. GetCode holds
                // the name, GetTimestamp the Content-Length, GetLevel the blob type (0 for
                // BlockBlob, 1 for PageBlob) and GetNotes the container.
                Assert.Equal(new[] { "2024/a.jpg", "2024/b.vhd" }, items.Select(i => i.GetCode()));
                Assert.Equal(new long[] { 1234, 512 }, items.Select(i => i.GetTimestamp()));
                Assert.Equal(new[] { 0, 1 }, items.Select(i => i.GetLevel()));
                Assert.Equal(new[] { "photos", "photos" }, items.Select(i => i.GetNotes()));
                // For the leased blob with the Hot tier and etag 0x8DC1, these are the getters
                // that report its values. For the deleted snapshot, IsLocked, GetDuration
                // (sequence number 7) and GetUri (snapshot time) do, and its tag is empty.
                Assert.True(items[0].IsDeleted() && items[0].IsHidden() && items[0].GetPriority() == 1 && items[0].GetTitle() == "Hot" && items[0].GetTag() == "0x8DC1");
                Assert.True(items[1].IsLocked() && items[1].GetDuration() == 7 && items[1].GetUri() == "2024-01-03T00:00:00.0000000Z" && items[1].GetTag() == "");
                Assert.Empty(host.Events);

                // The listing read (ParseBlobListResponseAsync): events, prefixes, and metadata when recursive.
                blob.GetBlobItems().Clear();
                // The private recursive flag has to be set for metadata to be reported. No new
                // reply is queued because ParseBlobListResponseAsync reads the reply already
                // received.
                typeof(BlobClient).GetField("isRecursive", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(blob, true);
                await (Task)Call(blob, "ParseBlobListResponseAsync");
                // Events come in document order. Only the owner metadata entry is reported, not
                // the x-ms-invalid-name one. The empty content type and etag of the second blob
                // leave double spaces. The lease state "leased" maps to 1 and "available" to 0.
                Assert.Equal(new[] {
                    "blob 2024/a.jpg photos 0 1234 image/jpeg 0x8DC1 deleted=False leased=True state=1",
                    "meta photos 2024/a.jpg owner=ann",
                    "prefix 2024/raw/",
                    "blob 2024/b.vhd photos 1 512   deleted=True leased=False state=0" }, host.Events);
            }
        }

        [Fact]
        public async Task BatchDeleteSignsEachSubrequestAndReportsFailures()
        {
            using (var server = new StubServer())
            {
                var host = new Host();
                BlobClient blob = NewClient(host);
                string boundary = "batchresponse_66925647-d0cb-4109-b6d3-28efe3e1e5ed";
                // A multipart reply with one part per subrequest: part 0 succeeds with 202, part 1
                // fails with 404 and BlobNotFound.
                server.Reply(202, "--" + boundary + "\r\nContent-Type: application/http\r\nContent-ID: 0\r\n\r\nHTTP/1.1 202 Accepted\r\nx-ms-delete-type-permanent: true\r\n\r\n" +
                    "--" + boundary + "\r\nContent-Type: application/http\r\nContent-ID: 1\r\n\r\nHTTP/1.1 404 The specified blob does not exist.\r\nx-ms-error-code: BlobNotFound\r\n\r\n" +
                    "--" + boundary + "--\r\n", "Content-Type", "multipart/mixed; boundary=" + boundary);
                // The names are comma-separated and 2 is their count. One failed part is enough to
                // make the whole call throw.
                var error = await Assert.ThrowsAsync<ApiException>(() => (Task)Call(blob, "BatchDeleteAsync", "a.txt,dir/b.txt", 2));
                Assert.Equal(600, error.c());
                // The doubled period comes from the part's reason phrase, which ends in a period,
                // followed by the message's own period.
                Assert.Equal("Failed to delete blob 'dir/b.txt'. Details: 404 The specified blob does not exist..\n", error.Message);
                Assert.Equal(new[] { "error 404 Failed to delete blob 'dir/b.txt'. Details: 404 The specified blob does not exist..\n" }, host.Events);

                StubServer.Request r = server.Requests.Single();
                Assert.Equal("POST http://acct.blob.core.windows.net/photos?restype=container&comp=batch", r.Method + " " + r.Url);
                Assert.StartsWith("multipart/mixed; boundary=", r.Header("Content-Type"));
                // Splitting the body on "DELETE " yields one piece per subrequest, and the piece
                // before the first DELETE is skipped.
                string[] subrequests = r.Body.Split(new[] { "DELETE " }, StringSplitOptions.None).Skip(1).ToArray();
                Assert.Equal(2, subrequests.Length);
                Assert.StartsWith("/photos/dir/b.txt HTTP/1.1\r\nx-ms-delete-snapshots: include\r\nx-ms-date: ", subrequests[1]);
                string date = subrequests[1].Split(new[] { "x-ms-date: " }, StringSplitOptions.None)[1].Split('\r')[0];
                // Each subrequest is signed on its own with its own x-ms-date. It carries no
                // x-ms-version line, and its canonical resource is the blob path without a query.
                string signed = "DELETE\n\n\n\n\n\n\n\n\n\n\n\nx-ms-date:" + date + "\nx-ms-delete-snapshots:include\n/acct/photos/dir/b.txt";
                using (var h = new HMACSHA256(Convert.FromBase64String(Key)))
                    Assert.Contains("Authorization: SharedKey acct:" + Convert.ToBase64String(h.ComputeHash(Encoding.UTF8.GetBytes(signed))) + "\r\n", subrequests[1]);
            }
        }

        [Fact]
        public async Task UploadGoesInBlocksAndIsCommitted()
        {
            using (var server = new StubServer())
            {
                BlobClient blob = NewClient(null);
                blob.SetBody(Encoding.ASCII.GetBytes("hello"));
                // With chunks of 3 bytes, "hello" becomes "hel" at offset 0 and "lo" at offset 3.
                // The block ids are those offsets zero-padded to 20 digits.
                blob.chunkSize = 3;
                server.Reply(201, "");
                server.Reply(201, "");
                server.Reply(201, "");
                // The HEAD reply's ETag and content type are used again by the block-list commit
                // that follows. The commit's reply carries the ETag "0x2".
                server.Reply(200, "", "ETag", "\"0x1\"", "x-ms-blob-type", "BlockBlob", "Content-Type", "text/plain");
                server.Reply(201, "", "ETag", "\"0x2\"");
                await (Task)Call(blob, "CreateBlobAsync", "up/h.txt", 0, 0L);
                Assert.Equal(new[] {
                    "PUT http://acct.blob.core.windows.net/photos/up/h.txt ",
                    "PUT http://acct.blob.core.windows.net/photos/up/h.txt?comp=block&blockid=00000000000000000000 hel",
                    "PUT http://acct.blob.core.windows.net/photos/up/h.txt?comp=block&blockid=00000000000000000003 lo",
                    "HEAD http://acct.blob.core.windows.net/photos/up/h.txt ",
                    "PUT http://acct.blob.core.windows.net/photos/up/h.txt?comp=blocklist <?xml version=\"1.0\" encoding=\"utf-8\"?><BlockList>" +
                        "<Uncommitted>00000000000000000000</Uncommitted><Uncommitted>00000000000000000003</Uncommitted></BlockList>" },
                    server.Requests.Select(r => r.Method + " " + r.Url + " " + r.Body));
                // The first PUT creates the blob with If-None-Match *, so it fails if a blob of
                // that name already exists.
                Assert.Equal("BlockBlob", server.Requests[0].Header("x-ms-blob-type"));
                Assert.Equal("*", server.Requests[0].Header("If-None-Match"));
                // The commit is made conditional on the ETag returned by the HEAD and repeats that
                // reply's content type.
                Assert.Equal("\"0x1\"", server.Requests[4].Header("If-Match"));
                Assert.Equal("text/plain", server.Requests[4].Header("x-ms-blob-content-type"));
                Assert.Equal("\"0x2\"", blob.cvq.x());
                Assert.Equal(0, ((ComponentSettings)blob).m);

                // With an encryption password the block carries the content encrypted: a salt, then AES.
                ((ComponentSettings)blob).I("secret");
                blob.SetBody(Encoding.ASCII.GetBytes("hello"));
                // With 64-byte chunks, the five bytes fit one block, so four replies are queued:
                // create, block, HEAD and commit.
                blob.chunkSize = 64;
                foreach (int status in new[] { 201, 201, 200, 201 }) server.Reply(status, "");
                await (Task)Call(blob, "CreateBlobAsync", "up/e.txt", 0, 0L);
                // Index 6 is this upload's block PUT: five requests from the first upload, then
                // the create at index 5. It stores 32 bytes for the 5-byte plaintext.
                byte[] stored = server.Requests[6].Raw;
                Assert.Equal(32, stored.Length);
                Assert.Equal("hello", Encoding.ASCII.GetString(blob.Crypt(stored, false)));
            }
        }

        /// <summary>
        /// The file's name is URL-encoded (Encoded="true") and its Attributes list two flags. The
        /// directory entry has no Content-Length. The reply ends with a NextMarker.
        /// </summary>
        const string DirectoryReply = "<?xml version=\"1.0\" encoding=\"utf-8\"?><EnumerationResults ServiceEndpoint=\"https://acct.file.core.windows.net/\" ShareName=\"docs\" DirectoryPath=\"dir\">" +
            "<Entries><File><FileId>1</FileId><Name Encoded=\"true\">a%20b.txt</Name><Properties><Content-Length>42</Content-Length><CreationTime>2024-01-01T10:00:00.0000000Z</CreationTime><LastAccessTime>2024-01-02T10:00:00.0000000Z</LastAccessTime><LastWriteTime>2024-01-02T10:00:00.0000000Z</LastWriteTime><ChangeTime>2024-01-02T10:00:00.0000000Z</ChangeTime>" +
            "<Last-Modified>Tue, 02 Jan 2024 10:00:00 GMT</Last-Modified><Etag>\"0x1\"</Etag></Properties><Attributes>ReadOnly | Archive</Attributes></File>" +
            "<Directory><FileId>2</FileId><Name>sub</Name><Properties><CreationTime>2024-01-01T10:00:00.0000000Z</CreationTime><LastAccessTime>2024-01-02T10:00:00.0000000Z</LastAccessTime><LastWriteTime>2024-01-02T10:00:00.0000000Z</LastWriteTime><ChangeTime>2024-01-02T10:00:00.0000000Z</ChangeTime><Last-Modified>Tue, 02 Jan 2024 10:00:00 GMT</Last-Modified><Etag>\"0x2\"</Etag></Properties><Attributes>Directory</Attributes></Directory></Entries>" +
            "<NextMarker>2!16!c3Vi</NextMarker></EnumerationResults>";

        [Fact]
        public async Task FileShareRequestsListingPagesAndErrors()
        {
            using (var server = new StubServer())
            {
                var files = new FileShareClient(null, null);
                files.Js(server.Proxy);
                files.SetAccountName("acct");
                files.SetAccountKey(Key);
                // Spaces and slashes around the share name are trimmed, leaving docs in the URL
                // and in the signed resource.
                files.SetShareName(" /docs/ ");
                files.SetUseHttps(false);
                server.Reply(201, "");
                // The trailing slash is dropped and a leading slash is added to the returned path.
                // The Files service version signed here differs from the Blob one.
                Assert.Equal("/new dir", await files.CreateDirectoryAsync("new dir/"));
                StubServer.Request r = server.Requests[0];
                Assert.Equal("PUT http://acct.file.core.windows.net/docs/new%20dir?restype=directory", r.Method + " " + r.Url);
                string signed = "PUT\n\n\n\n\n\n\n\n\n\n\n\nx-ms-date:" + r.Header("x-ms-date") + "\nx-ms-version:2022-11-02\n/acct/docs/new%20dir\nrestype:directory";
                using (var h = new HMACSHA256(Convert.FromBase64String(Key)))
                    Assert.Equal("SharedKey acct:" + Convert.ToBase64String(h.ComputeHash(Encoding.UTF8.GetBytes(signed))), r.Header("Authorization"));

                // A page of a listing, then the next one asked for with the marker it gave.
                server.Reply(200, DirectoryReply);
                await files.ListDirectoryAsync("dir");
                // The include list is escaped, so its commas appear as %2C.
                Assert.Equal("http://acct.file.core.windows.net/docs/dir?restype=directory&comp=list&include=Timestamps%2CETag%2CAttributes", server.Requests[1].Url);
                var entries = files.GetResources().Cast<FileProperties>().ToList();
                // The encoded name is decoded to "a b.txt". Resource type 0 is a file and 1 a
                // directory. The read-only and archive flags come from the Attributes text.
                Assert.Equal(new[] { "/dir/a b.txt 0 42 True True", "/dir/sub 1 0 False False" },
                    entries.Select(e => $"{e.GetPath()} {e.GetResourceType()} {e.GetSize()} {e.IsReadOnly()} {e.IsArchive()}"));
                Assert.Equal("2!16!c3Vi", files.GetDirectoryMarker());
                // On the second page the marker's '!' characters are escaped as %21. An empty
                // NextMarker clears the stored marker.
                server.Reply(200, DirectoryReply.Replace("<NextMarker>2!16!c3Vi</NextMarker>", "<NextMarker />"));
                await files.ListDirectoryAsync("dir");
                Assert.EndsWith("&marker=2%2116%21c3Vi", server.Requests[2].Url);
                Assert.Equal("", files.GetDirectoryMarker());
                // Still two entries after two pages: each listing replaces the resources rather
                // than appending to them.
                Assert.Equal(2, files.GetResources().Count);

                // Share stats over the management route: a usage past 2 GiB is read whole.
                files.SetAlternateUrl("Bearer tok");
                server.Reply(200, "{\"id\":\"/s/docs\",\"name\":\"docs\",\"etag\":\"\\\"0x9\\\"\",\"properties\":{\"shareQuota\":5120,\"shareUsageBytes\":3221225472}}");
                await files.GetShareStatsAsync();
                Assert.Equal(3221225472L, ((ShareProperties)files.GetShares()[0]).GetUsage());
                files.SetAlternateUrl("");

                // A share error comes out in the same "Server Error [Code]: Message" form as the
                // Blob errors.
                server.Reply(404, "<?xml version=\"1.0\" encoding=\"utf-8\"?><Error><Code>ShareNotFound</Code><Message>The specified share does not exist.</Message></Error>");
                var error = await Assert.ThrowsAsync<ApiException>(() => files.DeleteDirectoryAsync("dir"));
                Assert.Equal("600 Server Error [ShareNotFound]: The specified share does not exist.", error.c() + " " + error.Message);
            }
        }

        static BlobClient NewClient(object host)
        {
            var blob = new BlobClient(host, null);
            blob.SetAccountName("acct");
            blob.SetAccountKey(Key);
            blob.SetContainerName("photos");
            blob.SetUseHttps(false);
            blob.Js(StubServer.Current?.Proxy);
            return blob;
        }

        /// <summary>
        /// The method is found by name and by the exact runtime types of the arguments. A long
        /// parameter therefore needs a long argument such as 0L, and a null argument would fail at
        /// GetType. The async methods put their exceptions in the returned Task, which is what
        /// ThrowsAsync awaits.
        /// </summary>
        static object Call(object target, string name, params object[] args) =>
            target.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance, null, args.Select(a => a.GetType()).ToArray(), null).Invoke(target, args);

        /// <summary>Records the events BlobClient hands to its host.</summary>
        class Host : IComponentHost
        {
            /// <summary>
            /// One line per event, in the order the client fires them.
            /// </summary>
            public readonly List<string> Events = new List<string>();
            /// <summary>
            /// The snapshot, created and modified values are not recorded, so they are not checked.
            /// </summary>
            public void FireBlobList(string name, string container, int blobType, string snapshot, long size, string contentType, string created, string modified, string etag, bool deleted, bool leased, int leaseState)
                => Events.Add($"blob {name} {container} {blobType} {size} {contentType} {etag} deleted={deleted} leased={leased} state={leaseState}");
            public void FireBlockList(string id, int blockType, int size) => Events.Add($"block {id} {blockType} {size}");
            public void FireContainerList(string name, string modified, string etag, bool leased, int leaseState) => Events.Add($"container {name}");
            public void FireMetadataList(string container, string blob, string snapshot, string name, string value) => Events.Add($"meta {container} {blob} {name}={value}");
            public void FirePrefixList(string prefix) => Events.Add($"prefix {prefix}");
            public void FireError(int code, string description) => Events.Add($"error {code} {description}");
        }

        /// <summary>
        /// An HTTP proxy on 127.0.0.1 that the engines' Proxy setting points at: it records
        /// each request (absolute URL, headers, body) and answers with the replies queued.
        /// </summary>
        class StubServer : IDisposable
        {
            /// <summary>
            /// Raw is the body as received and Body is its UTF-8 text. Header matches names
            /// case-insensitively and returns the first value, or null when the header is absent.
            /// </summary>
            public class Request
            {
                public string Method, Url, Body;
                public byte[] Raw;
                public List<KeyValuePair<string, string>> Headers = new List<KeyValuePair<string, string>>();
                public string Header(string name) => Headers.Where(h => string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase)).Select(h => h.Value).FirstOrDefault();
            }

            /// <summary>
            /// Serve adds to this list under a lock from connection tasks. The tests read it after
            /// the awaited client call has its reply.
            /// </summary>
            public readonly List<Request> Requests = new List<Request>();
            /// <summary>
            /// First in, first out: each incoming request takes the oldest queued reply.
            /// </summary>
            readonly Queue<string> replies = new Queue<string>();
            /// <summary>
            /// Port 0 lets the system pick a free port; Proxy reads the port actually bound.
            /// </summary>
            readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            /// <summary>The server of the test running; NewClient points engines at it.</summary>
            internal static StubServer Current;
            internal NativeProxySettings Proxy => new NativeProxySettings { server = "127.0.0.1", port = ((IPEndPoint)listener.LocalEndpoint).Port };

            /// <summary>
            /// The listener must be started before Proxy can read its port. AcceptLoop runs on the
            /// thread pool for the server's lifetime.
            /// </summary>
            public StubServer()
            {
                listener.Start();
                Current = this;
                Task.Run(AcceptLoop);
            }

            /// <summary>
            /// Headers are name/value pairs, and a trailing name without a value is ignored.
            /// Content-Length counts UTF-8 bytes rather than characters, so the byte order mark of
            /// ListReply counts as three bytes.
            /// </summary>
            public void Reply(int status, string body, params string[] headers)
            {
                var sb = new StringBuilder("HTTP/1.1 " + status + " Status\r\n");
                for (int i = 0; i + 1 < headers.Length; i += 2) sb.Append(headers[i]).Append(": ").Append(headers[i + 1]).Append("\r\n");
                byte[] content = Encoding.UTF8.GetBytes(body);
                sb.Append("Content-Length: ").Append(content.Length).Append("\r\n\r\n").Append(body);
                lock (replies) replies.Enqueue(sb.ToString());
            }

            /// <summary>
            /// AcceptTcpClientAsync throws once Dispose stops the listener, and that ends the loop.
            /// Each connection is served on its own task.
            /// </summary>
            async Task AcceptLoop()
            {
                while (true)
                {
                    TcpClient client;
                    try { client = await listener.AcceptTcpClientAsync(); } catch (Exception) { return; }
                    _ = Task.Run(() => Serve(client));
                }
            }

            /// <summary>
            /// Serves several requests on one connection until the client closes it. The request
            /// line holds the absolute URL, as sent to a proxy. A body is read only by
            /// Content-Length.
            /// </summary>
            void Serve(TcpClient client)
            {
                using (client)
                using (NetworkStream stream = client.GetStream())
                {
                    try
                    {
                        while (true)
                        {
                            string line = ReadLine(stream);
                            if (string.IsNullOrEmpty(line)) return;
                            string[] parts = line.Split(' ');
                            var request = new Request { Method = parts[0], Url = parts[1] };
                            for (string h = ReadLine(stream); h.Length > 0; h = ReadLine(stream))
                                request.Headers.Add(new KeyValuePair<string, string>(h.Substring(0, h.IndexOf(':')), h.Substring(h.IndexOf(':') + 1).Trim()));
                            byte[] body = new byte[int.Parse(request.Header("Content-Length") ?? "0")];
                            // Stream.Read can return fewer bytes than asked for, so the read loops
                            // until the whole body has arrived.
                            for (int read = 0; read < body.Length;) read += stream.Read(body, read, body.Length - read);
                            request.Body = Encoding.UTF8.GetString(request.Raw = body);
                            string reply;
                            // The request is recorded before the reply is written. A test that has
                            // awaited its reply therefore finds the request already in the list.
                            lock (Requests) Requests.Add(request);
                            // A request with no queued reply gets a 500 with an empty body.
                            lock (replies) reply = replies.Count > 0 ? replies.Dequeue() : "HTTP/1.1 500 No reply queued\r\nContent-Length: 0\r\n\r\n";
                            byte[] bytes = Encoding.UTF8.GetBytes(reply);
                            stream.Write(bytes, 0, bytes.Length);
                        }
                    }
                    catch (IOException) { }
                }
            }

            static string ReadLine(Stream stream)
            {
                var sb = new StringBuilder();
                // Reads one byte at a time so it never reads past the header block into the body.
                // Carriage returns are dropped. Each byte becomes one char, and at end of stream
                // the result is empty.
                for (int b = stream.ReadByte(); b >= 0 && b != '\n'; b = stream.ReadByte()) if (b != '\r') sb.Append((char)b);
                return sb.ToString();
            }

            /// <summary>
            /// Stopping the listener ends AcceptLoop; connections already being served keep running
            /// until their client closes them.
            /// </summary>
            public void Dispose()
            {
                Current = null;
                listener.Stop();
            }
        }
    }
}
