using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CloudStorage;
using nsoftware.async.CloudStorage;
using Xunit;

namespace CloudStorage.Tests
{
    /// <summary>The S3 and GoogleStorage components' jobs against the S3 stand-in (URL, UseSSL and UseVirtualHosting point them at it).</summary>
    public class S3ComponentTests : IClassFixture<S3Server>
    {
        readonly S3Server server;
        public S3ComponentTests(S3Server server) { this.server = server; }

        async Task<S3> Component(string bucket, bool create = true)
        {
            var s3 = new S3 { AccessKey = "S3RVER", SecretKey = "S3RVER", UseSSL = false, UseVirtualHosting = false, Bucket = bucket };
            await s3.Config("URL=" + server.Url);
            if (create) await s3.CreateBucket();
            return s3;
        }

        async Task<GoogleStorage> Google(string bucket)
        {
            var gs = new GoogleStorage { UseVirtualHosting = false, Bucket = bucket };
            await gs.Config("AccessKey=S3RVER");
            await gs.Config("SecretKey=S3RVER");
            await gs.Config("URL=" + server.Url);
            await gs.CreateBucket();
            return gs;
        }

        static ApiException Fails(Func<Task> work)
        {
            var e = Assert.Throws<CloudStorageException>(() => { try { work().Wait(); } catch (AggregateException a) { throw a.InnerException; } });
            return Assert.IsType<ApiException>(e.InnerException);
        }

        [Fact]
        public async Task S3_buckets_are_created_listed_located_and_deleted()
        {
            S3 s3 = await Component("cmp-buckets", false);
            Assert.False(await s3.BucketExists());
            await s3.CreateBucket();
            Assert.True(await s3.BucketExists());
            await s3.ListBuckets();
            Assert.Contains("cmp-buckets", s3.Buckets.Select(b => b.Name));
            Assert.Equal("", await s3.GetBucketLocation());
            await s3.DeleteBucket();
            Assert.False(await s3.BucketExists());
            ApiException e = Fails(() => s3.DeleteBucket());
            Assert.Equal(404, e.c());
            Assert.StartsWith("NoSuchBucket:", e.Message);
        }

        [Fact]
        public async Task S3_versioning_is_enabled_checked_and_disabled()
        {
            S3 s3 = await Component("cmp-versioning");
            Assert.False(await s3.CheckVersioningEnabled());
            await s3.EnableVersioning();
            Assert.True(await s3.CheckVersioningEnabled());
            await s3.DisableVersioning();
            Assert.False(await s3.CheckVersioningEnabled());
        }

        [Fact]
        public async Task S3_uploads_data_a_file_and_a_stream_with_metadata_and_downloads_them_whole_and_in_ranges()
        {
            S3 s3 = await Component("cmp-objects");
            s3.ObjectData = "hello data";
            s3.ContentType = "text/plain";
            await s3.AddMetadata("color", "blue");
            await s3.CreateObject("a/data.txt");
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "from a file");
            s3.LocalFile = file;
            await s3.CreateObject("file.txt");
            s3.LocalFile = "";
            s3.SetUploadStream(new MemoryStream(Encoding.UTF8.GetBytes("from a stream")));
            await s3.CreateObject("stream.txt");
            s3.SetUploadStream(null);

            await s3.GetObjectInfo("a/data.txt");
            Assert.Equal("blue", s3.Metadata.Single(m => m.Name == "color").Value);
            Assert.Equal(10, s3.Objects[0].Size);
            Assert.Contains(s3.ParsedHeaders, h => h.Field == "Content-Type" && h.Value == "text/plain");

            s3.ObjectData = " + more";
            await s3.AppendObject("file.txt");
            await s3.GetObject("file.txt");
            Assert.Equal("from a file + more", s3.ObjectData);
            s3.Range = "5-10";
            await s3.GetObject("stream.txt");
            Assert.Equal("a stre", s3.ObjectData);
            s3.Range = "";
            string target = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            s3.LocalFile = target;
            await s3.GetObject("a/data.txt");
            Assert.Equal("hello data", File.ReadAllText(target));
            Assert.Equal(118, Fails(() => s3.GetObject("a/data.txt")).c());
            s3.Overwrite = true;
            s3.StartByte = 6;
            File.WriteAllText(target, "hello ");
            await s3.GetObject("a/data.txt");
            Assert.Equal("hello data", File.ReadAllText(target));
        }

        [Fact]
        public async Task S3_encrypts_an_upload_with_the_password_and_decrypts_the_download()
        {
            S3 s3 = await Component("cmp-encrypt");
            s3.EncryptionPassword = "secret";
            s3.ObjectData = "plain text";
            await s3.CreateObject("e.txt");
            await s3.GetObject("e.txt");
            Assert.Equal("plain text", s3.ObjectData);
            s3.EncryptionPassword = "";
            await s3.GetObject("e.txt");
            Assert.Equal(32, s3.ObjectDataB.Length);   // as stored: a salt, then one AES block
            Assert.DoesNotContain("plain text", s3.ObjectData);
            s3.EncryptionPassword = "wrong";
            Assert.Equal(211, Fails(() => s3.GetObject("e.txt")).c());
        }

        [Fact]
        public async Task S3_deletes_and_copies_objects_and_a_missing_key_is_the_service_error()
        {
            S3 s3 = await Component("cmp-copy");
            S3 dest = await Component("cmp-copy-dest");
            s3.ObjectData = "0123456789";
            await s3.CreateObject("src");
            await s3.CopyObject("src", "cmp-copy-dest", "copied");
            await dest.GetObject("copied");
            Assert.Equal("0123456789", dest.ObjectData);
            await s3.DeleteObject("src");
            ApiException e = Fails(() => s3.GetObject("src"));
            Assert.Equal(404, e.c());
            Assert.StartsWith("NoSuchKey:", e.Message);
        }

        [Fact]
        public async Task S3_multipart_parts_are_uploaded_copied_listed_completed_and_aborted()
        {
            S3 s3 = await Component("cmp-multipart");
            s3.ObjectData = "0123456789";
            await s3.CreateObject("src");
            string id = await s3.StartMultipartUpload("joined");
            s3.ObjectData = "first-";
            await s3.AddQueryParam("partNumber", "1");
            await s3.AddQueryParam("uploadId", id);
            await s3.CreateObject("joined");
            s3.QueryParams.Clear();
            await s3.Config("CopyPartRange=bytes=2-5");
            await s3.CopyPart("src", "cmp-multipart", "joined", 2, id);
            string other = await s3.StartMultipartUpload("dropped");
            await s3.ListMultipartUploads();
            Assert.Equal(new[] { id, other }.OrderBy(x => x), s3.Objects.Select(o => o.UploadId).OrderBy(x => x));
            var parts = new System.Collections.Generic.List<string>();
            s3.OnPartList += (sender, e) => parts.Add(e.PartNumber + ":" + e.Size);
            await s3.CompleteMultipartUpload("joined", id);
            Assert.Equal(new[] { "1:6", "2:4" }, parts);
            await s3.GetObject("joined");
            Assert.Equal("first-2345", s3.ObjectData);
            await s3.AbortMultipartUpload("dropped", other);
            await s3.ListMultipartUploads();
            Assert.Empty(s3.Objects);
            Assert.StartsWith("NoSuchUpload:", Fails(() => s3.AbortMultipartUpload("dropped", other)).Message);
        }

        /// <summary>Runs each posted callback on a thread of its own and keeps what escapes it.</summary>
        sealed class OwnThreadContext : SynchronizationContext
        {
            public Exception Escaped;
            public override void Post(SendOrPostCallback callback, object state) =>
                new Thread(() => { try { callback(state); } catch (Exception e) { Escaped = e; } }).Start();
        }

        [Fact]
        public async Task S3_handler_error_raised_through_InvokeThrough_reaches_the_Error_event()
        {
            S3 s3 = await Component("cmp-invoke");
            s3.ObjectData = "data";
            await s3.CreateObject("a.txt");
            var context = new OwnThreadContext();
            s3.InvokeThrough = context;
            string reported = null;
            s3.OnError += (sender, e) => reported = e.Description;
            s3.OnStartTransfer += (sender, e) => throw new InvalidOperationException("handler failed");
            try { await s3.GetObject("a.txt"); } catch (CloudStorageException) { }
            Assert.Null(context.Escaped);
            Assert.Equal("An unhandled error occurred in the StartTransfer event handler: handler failed", reported);
        }

        [Fact]
        public async Task S3_link_is_fetched_with_a_plain_get_and_an_unknown_key_is_refused()
        {
            S3 s3 = await Component("cmp-link");
            s3.ObjectData = "linked bytes";
            await s3.CreateObject("dir/file name.txt");
            string link = await s3.GetLink("dir/file name.txt", 300);
            Assert.Contains("X-Amz-Expires=300", link);
            using (var client = new WebClient())
                Assert.Equal("linked bytes", client.DownloadString(link));
            s3.AccessKey = "UNKNOWN";
            ApiException e = Fails(() => s3.GetObject("dir/file name.txt"));
            Assert.Equal(403, e.c());
            Assert.StartsWith("InvalidAccessKeyId:", e.Message);
        }

        [Fact]
        public async Task GoogleStorage_stores_copies_composes_and_deletes_objects_with_its_hmac_keys()
        {
            GoogleStorage gs = await Google("cmp-google");
            Assert.True(await gs.BucketExists());
            gs.ObjectData = "one,";
            await gs.AddMetadata("part", "1");
            await gs.CreateObject("p1");
            gs.Metadata.Clear();
            gs.ObjectData = "two";
            await gs.CreateObject("p2");
            var listed = new System.Collections.Generic.List<string>();
            gs.OnObjectList += (sender, e) => listed.Add(e.ObjectName);
            gs.Objects.Add(new S3Object("p1"));
            gs.Objects.Add(new S3Object("p2"));
            await gs.ComposeObjects("whole");
            await gs.CopyObject("whole", "cmp-google", "whole-copy");
            await gs.DeleteObject("whole");
            Assert.Equal(202, Fails(() => gs.Config("CopyPartRange=bytes=0-1")).c());
            await gs.GetObject("whole-copy");
            Assert.Equal("one,two", gs.ObjectData);
            await gs.GetObjectInfo("p1");
            Assert.Equal(new[] { "p1" }, listed);
            Assert.Equal("1", gs.Metadata.Single().Value);
            Assert.Equal(404, Fails(() => gs.GetObject("whole")).c());
            await gs.DeleteObject("p1");
            await gs.DeleteObject("p2");
            await gs.DeleteObject("whole-copy");
            await gs.DeleteBucket();
            Assert.False(await gs.BucketExists());
        }
    }
}
