using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace CloudStorage
{
    /// <summary>
    /// The S3 REST engine the S3-family providers (generic 1, Google 2, Wasabi 3, IBM 7, Linode 9)
    /// rest on: bucket, listing filters and keys, the request URL of each provider, signing
    /// (AWS Signature Version 4, or the Authorization value when one is set) and the bucket and
    /// object requests the providers call.
    /// </summary>
    internal abstract class StorageConnectionBase<TBucket, TItem, TTransfer> : FileClientBase
        where TBucket : StorageBucket where TItem : StorageItem where TTransfer : StorageTransfer
    {
        internal readonly int providerId;
        /// <summary>The current bucket.</summary>
        internal readonly TextBuffer2 h = new TextBuffer2();
        /// <summary>The object data PUT requests send.</summary>
        internal byte[] rdx = new byte[0];
        /// <summary>True while Reset reconnects, so overrides of Reconnect set up again what Reset cleared.</summary>
        protected internal bool G;

        private string prefix = "", delimiter = "", marker = "";
        private bool skipPrefixEntry;
        private string accessKey = "", secretKey = "", authorization = "";
        private string region = "us-east-1", endpoint = "";
        private bool useSSL = true, useVirtualHosting = true;
        private int logLevel = 1;
        private readonly HeaderUtil signer;

        protected StorageConnectionBase(object owner, object settings, int providerId) : base(owner, settings)
        {
            this.providerId = providerId;
            signer = new HeaderUtil(settings);
        }

        protected internal abstract TBucket NewBucket();
        protected internal abstract TItem NewItem();
        protected internal abstract TTransfer NewTransfer();
        protected internal abstract ResultList GetBuckets();
        protected internal abstract ResultList GetItems();
        protected internal abstract ResultList GetTransfers();

        public virtual void FireFragmentComplete(int fragment, int fragmentCount, bool[] interrupt) { }
        public virtual void FirePartList(int partNumber, string partId, string eTag, long size, string lastModified, string uploadId, string info) { }

        /// <summary>Reads (a query) or writes one Config setting; names this engine does not have raise 202.</summary>
        protected internal virtual string GetConfigValue(RequestArgs request)
        {
            if (request.F("Region"))
            {
                if (request.H()) return region;
                region = request.U();
            }
            else if (request.F("URL"))
            {
                if (request.H()) return endpoint;
                endpoint = request.U();
            }
            else if (request.F("UseSSL"))
            {
                if (request.H()) return useSSL.ToString();
                useSSL = request.J();
            }
            else if (request.F("UseVirtualHosting"))
            {
                if (request.H()) return useVirtualHosting.ToString();
                useVirtualHosting = request.J();
            }
            else if (request.F("LogLevel"))
            {
                if (request.H()) return logLevel.ToString(CultureInfo.InvariantCulture);
                logLevel = request.L();
            }
            else
            {
                throw new ApiException2(202, "Unknown config property name \"" + request.c() + "\".");
            }
            return "";
        }

        // keys and the Authorization value
        public string B() => accessKey;
        public void x(string value) => accessKey = value ?? "";
        public string tr() => secretKey;
        public void mY(string value) => secretKey = value ?? "";
        public virtual void SetCurrentPath(string value) => authorization = value ?? "";
        public virtual string GetCurrentPath() => authorization;

        // bucket and listing filters
        public void c(string bucket) => h.W(bucket ?? "");
        /// <summary>The marker the next listing page starts at ("" once the listing is complete).</summary>
        public string c() => marker;
        public new void L(string value) => delimiter = value ?? "";
        public void z(string value) => prefix = value ?? "";
        public void U(string value) => marker = value ?? "";
        /// <summary>Leaves the object named like the prefix itself (the folder marker) out of listings.</summary>
        public void mG(bool value) => skipPrefixEntry = value;

        /// <summary>Selects the reply element at path; false when the reply has none.</summary>
        public bool y(string path) => base.L(path);

        /// <summary>Starts a new request: drops the parameters and headers gathered so far.</summary>
        public void qB()
        {
            queryParams.Clear();
            requestHeaders.Clear();
        }

        /// <summary>
        /// URL of an object (or of the bucket, or of the service when both are empty): the URL setting
        /// or the provider's host, the bucket in the host name (virtual hosting) or as the first path
        /// segment, then the key with each segment percent-encoded.
        /// </summary>
        public void D(string bucket, string key, TextBuffer2 url)
        {
            bucket = bucket ?? "";
            string root = endpoint.Length > 0 ? endpoint.TrimEnd('/') : (useSSL ? "https://" : "http://") + ProviderHost();
            if (bucket.Length > 0)
            {
                if (useVirtualHosting)
                {
                    int host = root.IndexOf("://", StringComparison.Ordinal) + 3;
                    root = root.Substring(0, host) + bucket + "." + root.Substring(host);
                }
                else
                {
                    root += "/" + Uri.EscapeDataString(bucket);
                }
            }
            url.W(root + "/" + EscapeKey(key));
        }

        internal string ProviderHost()
        {
            switch (providerId)
            {
                case 2: return "storage.googleapis.com";
                case 3: return "s3." + region + ".wasabisys.com";
                case 7: return "s3." + region + ".cloud-object-storage.appdomain.cloud";
                case 9: return region + ".linodeobjects.com";
                default: return "s3." + region + ".amazonaws.com";
            }
        }

        private static string EscapeKey(string key)
        {
            string[] segments = (key ?? "").Split('/');
            for (int index = 0; index < segments.Length; index++) segments[index] = Uri.EscapeDataString(segments[index]);
            return string.Join("/", segments);
        }

        /// <summary>Sends a request with a text body.</summary>
        public void js(string url, int method, string body) => Send(url, method, Encoding.UTF8.GetBytes(body ?? ""));

        /// <summary>Sends a request with a binary body.</summary>
        public void p(string url, int method, byte[] data) => Send(url, method, data);

        internal override void Authorize(string method, string url, byte[] body)
        {
            if (authorization.Length > 0)
            {
                W("Authorization", authorization);
                return;
            }
            if (accessKey.Length == 0) return;
            string payloadHash;
            using (SHA256 sha = SHA256.Create())
                payloadHash = BitConverter.ToString(sha.ComputeHash(body)).Replace("-", "").ToLowerInvariant();
            W("x-amz-content-sha256", payloadHash);
            TextBuffer value = new TextBuffer();
            signer.S(accessKey, secretKey, "s3");
            signer.B(false, method, region, url, queryParams, requestHeaders, payloadHash, value);
            W("Authorization", value.x());
        }

        /// <summary>Lists the buckets of the account into GetBuckets().</summary>
        public void BU()
        {
            qB();
            GetBuckets().Clear();
            TextBuffer2 url = new TextBuffer2();
            D("", "", url);
            js(url.A(), 1, "");
            foreach (XmlNode buckets in Children(reply?.DocumentElement, "Buckets"))
                foreach (XmlNode node in Children(buckets, "Bucket"))
                {
                    TBucket bucket = NewBucket();
                    bucket.name = Child(node, "Name");
                    GetBuckets().Add(bucket);
                }
        }

        /// <summary>
        /// Lists one page of the current bucket with the prefix, delimiter and marker set into
        /// GetItems() (a listing that starts with no marker begins a new list) and keeps the marker
        /// of the next page.
        /// </summary>
        public void BB()
        {
            if (marker.Length == 0) GetItems().Clear();
            marker = ListPage(prefix, delimiter, marker, GetItems());
        }

        private string ListPage(string listPrefix, string listDelimiter, string startMarker, ResultList into)
        {
            qB();
            if (listPrefix.Length > 0) cD("prefix", listPrefix);
            if (listDelimiter.Length > 0) cD("delimiter", listDelimiter);
            if (startMarker.Length > 0) cD("marker", startMarker);
            TextBuffer2 url = new TextBuffer2();
            D(h.A(), "", url);
            js(url.A(), 1, "");
            XmlNode result = reply?.DocumentElement;
            string last = "";
            foreach (XmlNode node in Children(result, "Contents"))
            {
                last = Child(node, "Key");
                if (skipPrefixEntry && last == listPrefix) continue;
                TItem item = NewItem();
                item.name = last;
                long.TryParse(Child(node, "Size"), NumberStyles.Integer, CultureInfo.InvariantCulture, out item.size);
                item.lastModified = Child(node, "LastModified");
                item.eTag = Child(node, "ETag");
                into.Add(item);
            }
            foreach (XmlNode node in Children(result, "CommonPrefixes"))
            {
                TItem item = NewItem();
                item.name = last = Child(node, "Prefix");
                into.Add(item);
            }
            if (!string.Equals(Child(result, "IsTruncated"), "true", StringComparison.OrdinalIgnoreCase)) return "";
            string next = Child(result, "NextMarker");
            return next.Length > 0 ? next : last;
        }

        /// <summary>Deletes every object of the current bucket whose key starts with keyPrefix.</summary>
        public void mb(string keyPrefix)
        {
            ResultList found = new ResultList();
            string next = "";
            do { next = ListPage(keyPrefix ?? "", "", next, found); } while (next.Length > 0);
            foreach (StorageItem item in found) mp(item.name);
        }

        /// <summary>Deletes one object of the current bucket.</summary>
        public void mp(string key) => ObjectRequest(key, 4);

        /// <summary>Writes an object of the current bucket with the object data.</summary>
        public void mk(string key)
        {
            qB();
            TextBuffer2 url = new TextBuffer2();
            D(h.A(), key, url);
            p(url.A(), 5, rdx);
        }

        /// <summary>Asks for an object's headers; the service's "not found" arrives as ApiException2.</summary>
        public void mL(string key) => ObjectRequest(key, 2);

        /// <summary>Creates the current bucket.</summary>
        public void tF() => ObjectRequest("", 5);

        /// <summary>Deletes the current bucket.</summary>
        public void tc() => ObjectRequest("", 4);

        /// <summary>Copies an object of the current bucket to another bucket and key.</summary>
        public void c(string sourceKey, string destinationBucket, string destinationKey)
        {
            qB();
            TextBuffer2 url = new TextBuffer2();
            D(destinationBucket, destinationKey, url);
            W("x-amz-copy-source", "/" + h.A() + "/" + EscapeKey(sourceKey));
            js(url.A(), 5, "");
        }

        private void ObjectRequest(string key, int method)
        {
            qB();
            TextBuffer2 url = new TextBuffer2();
            D(h.A(), key, url);
            js(url.A(), method, "");
        }

        /// <summary>
        /// Uploads one chunk of an object of the current bucket: a lone chunk is one PUT; otherwise
        /// the first chunk starts a multipart upload, each chunk is sent as part index + 1, and the
        /// last one completes the upload with the ETags of all parts.
        /// </summary>
        protected internal virtual void UploadChunk(string path, int index, byte[] buffer, int count, bool isLast)
        {
            byte[] data = new byte[count];
            Array.Copy(buffer, data, count);
            TextBuffer2 url = new TextBuffer2();
            D(h.A(), path, url);
            if (index == 0 && isLast)
            {
                qB();
                p(url.A(), 5, data);
                return;
            }
            StorageTransfer transfer = null;
            foreach (StorageTransfer pending in GetTransfers())
                if (pending.name == path) transfer = pending;
            if (index == 0 || transfer == null)
            {
                if (transfer != null) GetTransfers().Remove(transfer);
                qB();
                cD("uploads", "");
                js(url.A(), 3, "");
                base.L("/InitiateMultipartUploadResult/UploadId");
                transfer = NewTransfer();
                transfer.name = path;
                transfer.uploadId = I();
                GetTransfers().Add(transfer);
            }
            qB();
            cD("partNumber", (index + 1).ToString(CultureInfo.InvariantCulture));
            cD("uploadId", transfer.uploadId);
            p(url.A(), 5, data);
            while (transfer.eTags.Count <= index) transfer.eTags.Add("");
            transfer.eTags[index] = responseHeaders["ETag"] ?? "";
            if (!isLast) return;
            StringBuilder body = new StringBuilder("<CompleteMultipartUpload>");
            for (int part = 0; part < transfer.eTags.Count; part++)
                body.Append("<Part><PartNumber>").Append(part + 1).Append("</PartNumber><ETag>")
                    .Append(SecurityElementEscape(transfer.eTags[part])).Append("</ETag></Part>");
            body.Append("</CompleteMultipartUpload>");
            qB();
            cD("uploadId", transfer.uploadId);
            js(url.A(), 3, body.ToString());
            GetTransfers().Remove(transfer);
        }

        private static string SecurityElementEscape(string text) => System.Security.SecurityElement.Escape(text);

        /// <summary>Drops what belongs to the last request (parameters, headers, reply).</summary>
        public virtual void Reconnect()
        {
            qB();
            reply = null;
            statusCode = 0;
        }

        /// <summary>Puts every setting back to its default and reconnects.</summary>
        public virtual void Reset()
        {
            h.E();
            rdx = new byte[0];
            prefix = delimiter = marker = "";
            skipPrefixEntry = false;
            accessKey = secretKey = authorization = "";
            region = "us-east-1";
            endpoint = "";
            useSSL = useVirtualHosting = true;
            logLevel = 1;
            GetBuckets().Clear();
            GetItems().Clear();
            GetTransfers().Clear();
            G = true;
            try { Reconnect(); }
            finally { G = false; }
        }
    }
}
