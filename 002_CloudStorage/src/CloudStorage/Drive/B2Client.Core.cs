using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace CloudStorage
{
    /// <summary>
    /// The part of the B2 engine its other files lean on: its settings and state, the account
    /// authorization, the API URL of an operation, the upload URL and the upload itself, large
    /// files in parts, the download, and the readers of file, part and file-info replies.
    /// </summary>
    internal partial class B2Client
    {
        private readonly IB2Account eventSink;
        private string applicationKeyId = "", applicationKey = "";

        /// <summary>The authorized account.</summary>
        internal AccountInfo t = new AccountInfo();
        /// <summary>Account token, API URL, download URL, cached part upload URL and its token.</summary>
        internal TextBuffer dhq = new TextBuffer(), i = new TextBuffer(), G = new TextBuffer(), j = new TextBuffer(), dhn = new TextBuffer();
        /// <summary>What the current request is: 0 API call with the account token, 1 authorization, 2 file upload, 3 part upload.</summary>
        internal int C;
        /// <summary>Application keys, buckets and files listed; file info entries (FileInfoEntry) sent and read.</summary>
        internal NameValueList dgq = new NameValueList(), dgr = new NameValueList(), dgs = new NameValueList(), dgt = new NameValueList();
        /// <summary>src_last_modified_millis, content type, delimiter, name prefix, file cursor, version cursor.</summary>
        internal TextBuffer dgy = new TextBuffer(), dgz = new TextBuffer(), dha = new TextBuffer(), dhh = new TextBuffer(), dhc = new TextBuffer(), dhl = new TextBuffer();
        /// <summary>The file data (when no local file is set).</summary>
        internal ByteBuffer2 dhb = new ByteBuffer2();
        /// <summary>Read each listed file's info.</summary>
        internal bool dhd;
        /// <summary>Files larger than this go up in parts (-1: never); part sizes follow the account's recommendation while dhr is set.</summary>
        internal long dhj = -1;
        internal bool dhr;
        /// <summary>List mode of the last listing (-1: none) and the most files per page (-1: the service's default).</summary>
        internal int dht = -1, a = -1;

        private long partOffset, partLength = -1;
        private readonly JsonWriter partHashes = new JsonWriter();

        public B2Client(object owner, object context) : base(owner, context)
        {
            eventSink = owner as IB2Account;
            JJ("application/json");
        }

        public string O() => applicationKeyId;
        public void p(string value) => applicationKeyId = value ?? "";
        public string B() => applicationKey;
        public void A(string value) => applicationKey = value ?? "";

        internal override string GetBaseUrl() => i.x();

        protected internal override Task ReadResponseAsync(TextBuffer body) => ParseErrorAsync(body);

        /// <summary>Authorizes the account: Basic credentials of the application key id and key.</summary>
        private async Task GD()
        {
            c(applicationKeyId, "ApplicationKeyId must be specified before authorizing.", true);
            c(applicationKey, "ApplicationKey must be specified before authorizing.", true);
            C = 1;
            jQ("Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(applicationKeyId + ":" + applicationKey)));
            try
            {
                await M("https://api.backblazeb2.com/b2api/v2/b2_authorize_account", 1, "");
                await AuthorizeAccountAsync();
            }
            finally
            {
                C = 0;
                jQ(dhq.x());
            }
        }

        /// <summary>The URL of an API operation; the request carries the account token.</summary>
        private void E(string operation, TextBuffer url)
        {
            C = 0;
            url.E(i.x());
            url.x("/b2api/v2/");
            url.x(operation);
        }

        /// <summary>The URL of a request: a path is taken from the API URL; the query parameters are added.</summary>
        private void mw(string path, TextBuffer url) => url.E(BuildUrl(path));
        /// <summary>Drops the last reply.</summary>
        private void Gw() => ((DriveClientBase)this).B();
        /// <summary>Drops the headers of the last reply.</summary>
        private void Gl() => responseHeaderList.Clear();

        /// <summary>The upload URL and its token: of the bucket, or (isPart) of the large file.</summary>
        private async Task l(string id, bool isPart, TextBuffer uploadUrl, TextBuffer uploadToken)
        {
            if (isPart && j.F() > 0)
            {
                uploadUrl.E(j.x());
                uploadToken.E(dhn.x());
                return;
            }
            TextBuffer url = new TextBuffer();
            E(isPart ? "b2_get_upload_part_url" : "b2_get_upload_url", url);
            oQ(isPart ? "fileId" : "bucketId", id);
            await M(url.x(), 1, "");
            if (!await I("/json/uploadUrl", uploadUrl) || !await I("/json/authorizationToken", uploadToken))
                throw new ApiException(600, "The server's response did not include the required information.");
            if (isPart)
            {
                j.E(uploadUrl.x());
                dhn.E(uploadToken.x());
            }
        }

        /// <summary>Sends the content (the file, or the current part) to an upload URL with its SHA-1.</summary>
        private async Task S(string uploadUrl, string uploadToken, bool isFile)
        {
            byte[] content = UploadContent(dhb);
            if (!isFile && partLength >= 0)
            {
                long from = Math.Min(partOffset, content.Length);
                content = ByteSegmentFactory.c(content, (int)from, (int)Math.Min(partLength, content.Length - from));
            }
            string sha1;
            using (SHA1 hash = SHA1.Create()) sha1 = ToHex(hash.ComputeHash(content));
            if (!isFile) partHashes.ed(sha1);
            of("X-Bz-Content-Sha1", sha1);
            if (!isFile) Av("application/octet-stream");
            jQ(uploadToken);
            try { await WriteAsync(uploadUrl, 2, content, content.Length, false); }
            finally { jQ(dhq.x()); }
        }

        /// <summary>A large file: started, sent in parts of iet bytes, then finished; its file id is returned.</summary>
        private async Task<string> O(string bucketId, string fileName, long fileSize)
        {
            TextBuffer url = new TextBuffer();
            E("b2_start_large_file", url);
            v();
            await ebf.pY();
            await c("bucketId", bucketId);
            await c("fileName", fileName);
            await c("contentType", dgz.F() > 0 ? dgz.x() : "b2/x-auto");
            await ebf.r("fileInfo");
            await ebf.pY();
            if (dgy.F() > 0) await c("src_last_modified_millis", dgy.x());
            foreach (FileInfoEntry entry in dgt) await c(entry.B(), entry.J());
            await ebf.pD();
            await ebf.pD();
            await M(url.x(), 2, ebf.J());
            J("/json/fileId");
            string fileId = c();
            long size = iet > 0 ? iet : fileSize;
            partHashes.O();
            j.T();
            dhn.T();
            try
            {
                int part = 1;
                for (partOffset = StartByte; partOffset < fileSize; partOffset += size, part++)
                {
                    partLength = Math.Min(size, fileSize - partOffset);
                    await UploadPart(fileId, part);
                }
            }
            finally
            {
                partLength = -1;
            }
            E("b2_finish_large_file", url);
            v();
            await ebf.pY();
            await c("fileId", fileId);
            await ebf.WriteValueAsync("partSha1Array", "[" + string.Join(",", partHashes.ConvertAll(JsonNode.Quote)) + "]", 1);
            await ebf.pD();
            await M(url.x(), 2, ebf.J());
            return fileId;
        }

        /// <summary>The Range header value from StartByte (empty from the start).</summary>
        private void FV(TextBuffer range)
        {
            range.T();
            if (StartByte > 0) range.O("bytes=%s-", new object[] { StartByte.ToString(CultureInfo.InvariantCulture) });
        }
        /// <summary>Reads the file at path into info.</summary>
        private async Task L(string path, FileInfo info)
        {
            if (await N(path, "/fileId")) info.fileId = c();
            if (await N(path, "/fileName")) info.fileName = c();
            if (await N(path, "/bucketId")) info.bucketId = c();
            if (await N(path, "/contentLength")) info.contentLength = W();
            if (await N(path, "/contentType")) info.contentType = c();
            if (await N(path, "/contentSha1") && !q()) info.contentSha1 = c();
            if (await N(path, "/uploadTimestamp")) info.uploadTimestamp = W();
            if (await N(path, "/action")) info.action = c();
            if (await N(path, "/contentMd5") && !q()) info.contentMd5 = c();
        }

        /// <summary>Reads the parts of a b2_list_parts reply.</summary>
        private async Task U(bool forceRefresh, NameValueList parts)
        {
            J("/json/parts");
            int count = ((DriveClientBase)this).p();
            for (int index = 1; index <= count; index++)
            {
                Q("/json/parts", index);
                string path = F();
                PartInfo part = new PartInfo();
                if (await N(path, "/partNumber")) part.partNumber = S();
                if (await N(path, "/fileId")) part.fileId = c();
                if (await N(path, "/contentLength")) part.contentLength = W();
                if (await N(path, "/uploadTimestamp")) part.uploadTimestamp = W();
                if (await N(path, "/contentSha1")) part.contentSha1 = c();
                parts.Add(part);
                FirePartList(part.partNumber, part.fileId, part.contentLength, part.uploadTimestamp, part.contentSha1);
            }
        }

        /// <summary>Reads the info object at path: each entry is reported, and kept in entries when given.</summary>
        private void S(string path, string bucketId, string fileId, NameValueList entries)
        {
            ((DriveClientBase)this).O.q(path);
            JsonNode node = ((DriveClientBase)this).O.q();
            entries?.Clear();
            foreach (JsonNode child in node.children)
            {
                entries?.Add(new FileInfoEntry(child.name, child.value));
                FireMetadataList(bucketId, fileId, child.name, child.value);
            }
        }

        /// <summary>Events to the owner (when it takes them).</summary>
        public void FireMetadataList(string bucketId, string fileId, string name, string value) => eventSink?.FireMetadataList(bucketId, fileId, name, value);
        public void FirePartList(int partNumber, string multipartFileId, long size, long createdTime, string SHA1Hash) => eventSink?.FirePartList(partNumber, multipartFileId, size, createdTime, SHA1Hash);

        /// <summary>The BackblazeB2 component has no key, bucket or file list events; the lists hold the results.</summary>
        private void FireAppKeyList(string keyId, string keyName, string bucketId, string capabilities, string expiration, long expirationMillis) { }
        private void FireBucketList(string bucketId, string bucketName, string bucketType, long revision) { }
        private void FireFileList(string fileId, string fileName, string bucketId, long contentLength, string contentType, string contentSha1, long uploadTimestamp, string action, string contentMd5) { }

        static string ToHex(byte[] data)
        {
            StringBuilder sb = new StringBuilder(data.Length * 2);
            foreach (byte b in data) sb.Append(b.ToString("x2", CultureInfo.InvariantCulture));
            return sb.ToString();
        }
    }
}
