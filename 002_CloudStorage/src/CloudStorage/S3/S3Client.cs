using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using nsoftware.async.CloudStorage;

namespace CloudStorage
{
    /// <summary>
    /// The S3 engine of the S3, AmazonS3 and GoogleStorage components (their obj). The requests
    /// are built, signed (AWS Signature Version 4 from the access and secret key, or the
    /// Authorization value) and sent by the S3-family connection it holds (StorageConnectionBase:
    /// the generic provider, or GoogleStorageCore for Google); this class keeps the component's
    /// settings, adds the parameters and headers of each S3 request, and reads the XML replies into
    /// the lists and events the components expose.
    /// </summary>
    internal sealed class S3Client : ComponentSettings
    {
        /// <summary>Provider ids of the S3-family connections.</summary>
        internal const int ProviderGeneric = 1, ProviderGoogle = 2;
        /// <summary>
        /// XML namespace of the CreateBucketConfiguration and VersioningConfiguration bodies.
        /// </summary>
        const string Namespace = "http://s3.amazonaws.com/doc/2006-03-01/";

        internal readonly StorageConnectionBase<StorageBucket, StorageItem, StorageTransfer> conn;
        readonly ICloudEventSource events;
        readonly ICloudStorageClient objectEvents;

        int accessPolicy, compressionMethod, serviceProvider, followRedirects;
        string contentDisposition = "", contentType = "", objectDelimiter = "", objectMarker = "", objectPrefix = "";
        string otherHeaders = "", partMarker = "", range = "", versionId = "", versionMarker = "", projectId = "";
        string copyPartRange = "";
        byte[] objectData = new byte[0];
        bool idle = true, skipPrefixEntry;
        Stream uploadStream, downloadStream;
        OAuthData oauth = new OAuthData();

        readonly ResultList buckets = new ResultList(), objects = new ResultList(), parts = new ResultList();
        readonly NameValueList metadata = new NameValueList(), queryParams = new NameValueList(), parsedHeaders = new NameValueList();

        public S3Client(object owner, int providerId) : base(owner, null)
        {
            events = owner as ICloudEventSource;
            objectEvents = owner as ICloudStorageClient;
            if (providerId == ProviderGoogle) conn = new GoogleStorageCore(null, null);
            else conn = new GenericStorageClient(null, null);
            // The connection is built without it and gets this object only afterwards.
            conn.http = this;
        }

        // ---- properties ----
        public string y() => conn.B();
        public void F(string value) => conn.x(value);
        public string QW() => conn.tr();
        public void FO(string value) => conn.mY(value);
        public string df() => conn.GetCurrentPath();
        public void jQ(string value) => conn.SetCurrentPath(value);
        public OAuthData I() => oauth;

        public int L() => accessPolicy;
        public void k(int value) => accessPolicy = value;
        public string J() => conn.h.A();
        public void D(string value) => conn.c(value);
        public ResultList W() => buckets;
        public int wh() => compressionMethod;
        public void S(int value) => compressionMethod = value;
        public new string p() => contentDisposition;
        public void n(string value) => contentDisposition = value ?? "";
        public string M() => contentType;
        public void E(string value) => contentType = value ?? "";
        public NameValueList F() => metadata;
        public byte[] B() => objectData;
        /// <summary>
        /// Null is stored as an empty array, so UploadData never returns null from here.
        /// </summary>
        public void H(byte[] value) => objectData = value ?? new byte[0];
        public string Qv() => objectDelimiter;
        public new void W(string value) => objectDelimiter = value ?? "";
        public string QQ() => objectMarker;
        public new void r(string value) => objectMarker = value ?? "";
        public string Qy() => objectPrefix;
        public void L(string value) => objectPrefix = value ?? "";
        public new ResultList k() => objects;
        public string Qa() => otherHeaders;
        public void c(string value) => otherHeaders = value ?? "";
        public NameValueList xT() => parsedHeaders;
        public string QG() => partMarker;
        public void x(string value) => partMarker = value ?? "";
        public ResultList QL() => parts;
        public NameValueList QN() => queryParams;
        public string QX() => range;
        public void FF(string value) => range = value ?? "";
        public string QT() => Setting("Region");
        public void FY(string value) => Setting("Region=" + value);
        public int yN() => serviceProvider;
        public void Fx(int value) => serviceProvider = value;
        public string QR() => projectId;
        public void Fi(string value) => projectId = value ?? "";
        public long wM() => StartByte;
        public void W(long value) => StartByte = value;
        /// <summary>
        /// bool.ToString gives "True" or "False", so FG and Qu round-trip through the config.
        /// </summary>
        public bool Qu() => string.Equals(Setting("UseSSL"), "True", StringComparison.OrdinalIgnoreCase);
        public void FG(bool value) => Setting("UseSSL=" + value);
        public bool QO() => string.Equals(Setting("UseVirtualHosting"), "True", StringComparison.OrdinalIgnoreCase);
        public void FU(bool value) => Setting("UseVirtualHosting=" + value);
        public string QD() => versionId;
        public void FE(string value) => versionId = value ?? "";
        public string QF() => versionMarker;
        public void FS(string value) => versionMarker = value ?? "";
        /// <summary>Leaves the object named like the prefix itself (a folder marker) out of listings.</summary>
        public void FD(bool value) => skipPrefixEntry = value;

        public int xO() => followRedirects;
        public void JG(int value) => followRedirects = value;
        public bool mR() => idle;
        public void X(object value) => syncRoot = value;

        /// <summary>The TLS events of its connection go to the component.</summary>
        internal override void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept)
            => events?.FireSSLServerAuthentication(certEncoded, certSubject, certIssuer, status, accept);
        internal override void FireSSLStatus(string message) => events?.FireSSLStatus(message);

        /// <summary>Where a download is written instead of ObjectData / what an upload sends.</summary>
        public void SetDownloadStream(Stream stream) => downloadStream = stream;
        public void SetUploadStream(Stream stream) => uploadStream = stream;

        string Setting(string request) => conn.GetConfigValue(new RequestArgs(request));

        // ---- methods ----
        public Task<string> Y(string configuration, CancellationToken ct) => Run(ct, () =>
        {
            RequestArgs request = new RequestArgs(configuration);
            // CopyPartRange is kept in this object because QU reads it when building the
            // copy-range header. For Google the name goes on to the connection's config like any
            // other.
            if (request.F("CopyPartRange") && conn.providerId != ProviderGoogle)
            {
                if (request.H()) return copyPartRange;
                copyPartRange = request.U();
                return "";
            }
            return conn.GetConfigValue(request);
        });

        public Task t(string name, string value, CancellationToken ct) => Run(ct, () => { metadata.Add(new NameValuePair(name, value)); });
        public Task u(string name, string value, CancellationToken ct) => Run(ct, () => { queryParams.Add(new NameValuePair(name, value)); });
        /// <summary>
        /// Completes at once without doing anything.
        /// </summary>
        public Task CU(CancellationToken ct) => Task.FromResult(0);

        /// <summary>ListBuckets: the account's buckets into W().</summary>
        public Task QD(CancellationToken ct) => Run(ct, () =>
        {
            buckets.Clear();
            // Lists buckets with no bucket or key in the URL. x-goog-project-id is added only when
            // a project id is set.
            Send("", "", 1, null, ProjectHeader);
            foreach (XmlNode list in FileClientBase.Children(conn.reply?.DocumentElement, "Buckets"))
                foreach (XmlNode node in FileClientBase.Children(list, "Bucket"))
                    buckets.Add(new S3BucketEntry { name = FileClientBase.Child(node, "Name"), creationDate = FileClientBase.Child(node, "CreationDate") });
        });

        public Task QV(CancellationToken ct) => Run(ct, () =>
        {
            string region = QT();
            string body = "";
            // LocationConstraint is sent only to the generic provider, and only for a region other
            // than us-east-1. That region is the service default and gets an empty body, as does
            // an empty Region.
            if (conn.providerId == ProviderGeneric && region.Length > 0 && region != "us-east-1")
                body = "<CreateBucketConfiguration xmlns=\"" + Namespace + "\"><LocationConstraint>" + SecurityElement.Escape(region) + "</LocationConstraint></CreateBucketConfiguration>";
            Send(J(), "", 5, Encoding.UTF8.GetBytes(body), ProjectHeader);
        });

        public Task QB(CancellationToken ct) => Run(ct, () => Send(J(), "", 4, null));

        /// <summary>BucketExists: a HEAD of the bucket; "not found" is false, any other failure is thrown.</summary>
        public Task<bool> QP(CancellationToken ct) => Run(ct, () =>
        {
            // Only 404 is turned into false. Any other status propagates and Run rethrows it as an
            // ApiException.
            try { Send(J(), "", 2, null); return true; }
            catch (ApiException2 e) when (e.F() == 404) { return false; }
        });

        public Task<string> QA(CancellationToken ct) => Run(ct, () =>
        {
            Send(J(), "", 1, null, () => conn.cD("location", ""));
            // The text of the reply's root element, or "" when no reply was parsed.
            return conn.reply?.DocumentElement?.InnerText ?? "";
        });

        public Task QY(CancellationToken ct) => Versioning("Enabled", ct);
        public Task QM(CancellationToken ct) => Versioning("Suspended", ct);

        Task Versioning(string status, CancellationToken ct) => Run(ct, () =>
            Send(J(), "", 5, Encoding.UTF8.GetBytes("<VersioningConfiguration xmlns=\"" + Namespace + "\"><Status>" + status + "</Status></VersioningConfiguration>"), () => conn.cD("versioning", "")));

        public Task<bool> QQ(CancellationToken ct) => Run(ct, () =>
        {
            Send(J(), "", 1, null, () => conn.cD("versioning", ""));
            // Both conditions are needed: a bucket that never had versioning has no Status node,
            // and "Suspended" is also false.
            return conn.y("/VersioningConfiguration/Status") && conn.I() == "Enabled";
        });

        /// <summary>CreateObject: PUT of the local file, the upload stream or ObjectData (encrypted when an encryption password is set), with the metadata and content headers.</summary>
        public Task QZ(string objectName, CancellationToken ct) => Run(ct, () =>
        {
            byte[] data = UploadData();
            // Of the upload paths shown, only this one encrypts; AppendObject and UploadPart send
            // the data as read.
            if (wQ()) data = Crypt(data, true);
            events?.FireStartTransfer(0);
            Send(J(), objectName, 5, data, ContentHeaders);
            Transferred(0, data);
        });

        /// <summary>AppendObject: the data appended to an object (PUT ?append, the providers that have it).</summary>
        public Task v(string objectName, CancellationToken ct) => Run(ct, () =>
        {
            byte[] data = UploadData();
            Send(J(), objectName, 5, data, () => { conn.cD("append", ""); ContentHeaders(); });
            Transferred(0, data);
        });

        /// <summary>GetObject: the object (Range, StartByte, VersionId), decrypted when an encryption password is set, into the local file, the download stream or ObjectData.</summary>
        public Task QI(string objectName, CancellationToken ct) => Run(ct, () =>
        {
            string file = x();
            // An existing local file is refused unless T() holds or StartByte is nonzero. A
            // nonzero StartByte appends to that file, so it is expected to exist.
            if (file.Length > 0 && File.Exists(file) && !T() && StartByte == 0)
                throw new ApiException2(118, "Local file already exists: " + file);
            events?.FireStartTransfer(1);
            Send(J(), objectName, 1, null, () =>
            {
                Version();
                // Range wins over StartByte. A value without the prefix gets one: "0-99" becomes
                // "bytes=0-99", and StartByte 500 becomes "bytes=500-".
                if (range.Length > 0) conn.W("Range", range.StartsWith("bytes=", StringComparison.Ordinal) ? range : "bytes=" + range);
                else if (StartByte > 0) conn.W("Range", "bytes=" + StartByte.ToString(CultureInfo.InvariantCulture) + "-");
            });
            byte[] data = wQ() ? Crypt(conn.replyBytes, false) : conn.replyBytes;
            if (file.Length > 0)
                using (FileStream stream = new FileStream(file, StartByte > 0 ? FileMode.Append : FileMode.Create, FileAccess.Write))
                    stream.Write(data, 0, data.Length);
            else if (downloadStream != null) downloadStream.Write(data, 0, data.Length);
            else objectData = data;
            Transferred(1, data);
        });

        /// <summary>GetObjectInfo: a HEAD of the object; its metadata into F(), the object into k().</summary>
        public Task QJ(string objectName, CancellationToken ct) => Run(ct, () =>
        {
            Send(J(), objectName, 2, null, Version);
            metadata.Clear();
            objects.Clear();
            foreach (string name in conn.responseHeaders.AllKeys)
                if (name.StartsWith("x-amz-meta-", StringComparison.OrdinalIgnoreCase))
                    metadata.Add(new NameValuePair(name.Substring(11).ToLowerInvariant(), conn.responseHeaders[name]));
            S3ObjectEntry entry = new S3ObjectEntry { name = objectName, lastModified = conn.responseHeaders["Last-Modified"] ?? "", eTag = conn.responseHeaders["ETag"] ?? "", versionId = conn.responseHeaders["x-amz-version-id"] ?? "" };
            // An absent or unparsable Content-Length leaves size 0.
            long.TryParse(conn.responseHeaders["Content-Length"], NumberStyles.Integer, CultureInfo.InvariantCulture, out entry.size);
            AddObject(entry);
        });

        public Task QC(string objectName, CancellationToken ct) => Run(ct, () => Send(J(), objectName, 4, null, Version));

        /// <summary>CopyObject: the object of the current bucket (VersionId) copied to destBucket/destObjectName.</summary>
        public Task QR(string srcObjectName, string destBucket, string destObjectName, CancellationToken ct) => Run(ct, () =>
            Send(destBucket, destObjectName, 5, null, () => CopySource(srcObjectName)));

        /// <summary>CopyPart: the object (or CopyPartRange of it) as part destPartNumber of a multipart upload.</summary>
        public Task QU(string srcObjectName, string destBucket, string destObjectName, int destPartNumber, string destUploadId, CancellationToken ct) => Run(ct, () =>
            Send(destBucket, destObjectName, 5, null, () =>
            {
                PartQuery(destPartNumber, destUploadId);
                CopySource(srcObjectName);
                if (copyPartRange.Length > 0) conn.W("x-amz-copy-source-range", copyPartRange.StartsWith("bytes=", StringComparison.Ordinal) ? copyPartRange : "bytes=" + copyPartRange);
            }));

        /// <summary>Starts a multipart upload of objectName (with the metadata and content headers); gives its upload id.</summary>
        public Task<string> StartMultipartUpload(string objectName, CancellationToken ct) => Run(ct, () =>
        {
            Send(J(), objectName, 3, null, () => { conn.cD("uploads", ""); ContentHeaders(); });
            // Gives "" when the reply has no UploadId.
            return conn.y("/InitiateMultipartUploadResult/UploadId") ? conn.I() : "";
        });

        /// <summary>Sends the upload data as part partNumber of a multipart upload; gives the part's ETag.</summary>
        public Task<string> UploadPart(string objectName, int partNumber, string uploadId, CancellationToken ct) => Run(ct, () =>
        {
            byte[] data = UploadData();
            Send(J(), objectName, 5, data, () => PartQuery(partNumber, uploadId));
            Transferred(0, data);
            return conn.responseHeaders["ETag"] ?? "";
        });

        /// <summary>ListParts: the parts of a multipart upload into QL(), one PartList event each.</summary>
        public Task ListParts(string objectName, string uploadId, CancellationToken ct) => Run(ct, () => ReadParts(objectName, uploadId));

        void ReadParts(string objectName, string uploadId)
        {
            parts.Clear();
            Send(J(), objectName, 1, null, () =>
            {
                conn.cD("uploadId", uploadId);
                // A set PartMarker continues a listing from that part number onward.
                if (partMarker.Length > 0) conn.cD("part-number-marker", partMarker);
            });
            XmlNode result = conn.reply?.DocumentElement;
            foreach (XmlNode node in FileClientBase.Children(result, "Part"))
            {
                S3PartEntry part = new S3PartEntry { lastModified = FileClientBase.Child(node, "LastModified"), eTag = FileClientBase.Child(node, "ETag") };
                int.TryParse(FileClientBase.Child(node, "PartNumber"), NumberStyles.Integer, CultureInfo.InvariantCulture, out part.partNumber);
                long.TryParse(FileClientBase.Child(node, "Size"), NumberStyles.Integer, CultureInfo.InvariantCulture, out part.size);
                parts.Add(part);
                // The owner is read from the listing's root, not from the part node, so every
                // PartList event of one page carries the same owner.
                XmlNode owner = FileClientBase.Children(result, "Owner").Count > 0 ? FileClientBase.Children(result, "Owner")[0] : null;
                events?.FirePartList(part.partNumber, objectName, part.lastModified, part.size, part.eTag, FileClientBase.Child(owner, "ID"), FileClientBase.Child(owner, "DisplayName"));
            }
            // partMarker is left "" after the last page; QS relies on this to end its loop.
            partMarker = IsTruncated(result) ? FileClientBase.Child(result, "NextPartNumberMarker") : "";
        }

        /// <summary>CompleteMultipartUpload: the upload's parts, as the service lists them, joined into the object.</summary>
        public Task QS(string objectName, string uploadId, CancellationToken ct) => Run(ct, () =>
        {
            List<S3PartEntry> all = new List<S3PartEntry>();
            // Starts from the first part whatever marker a previous ListParts left behind; each
            // ReadParts below advances partMarker until the listing is no longer truncated.
            partMarker = "";
            do
            {
                ReadParts(objectName, uploadId);
                foreach (S3PartEntry part in parts) all.Add(part);
            } while (partMarker.Length > 0);
            StringBuilder body = new StringBuilder("<CompleteMultipartUpload>");
            foreach (S3PartEntry part in all)
                body.Append("<Part><PartNumber>").Append(part.partNumber).Append("</PartNumber><ETag>").Append(SecurityElement.Escape(part.eTag)).Append("</ETag></Part>");
            body.Append("</CompleteMultipartUpload>");
            // The request carries the uploadId parameter; the part list goes in the body.
            Send(J(), objectName, 3, Encoding.UTF8.GetBytes(body.ToString()), () => conn.cD("uploadId", uploadId));
            // The service can answer this request with success status and still put an Error
            // document in the body, so the body is checked and its code thrown as an ApiException2
            // with the reply's status.
            if (conn.y("/Error/Code")) throw new ApiException2(conn.statusCode, conn.I());
        });

        public Task QK(string objectName, string uploadId, CancellationToken ct) => Run(ct, () => Send(J(), objectName, 4, null, () => conn.cD("uploadId", uploadId)));

        /// <summary>ListMultipartUploads: the uploads in progress in the bucket into k(), with their upload ids.</summary>
        public Task ListMultipartUploads(CancellationToken ct) => Run(ct, () =>
        {
            objects.Clear();
            Send(J(), "", 1, null, () =>
            {
                conn.cD("uploads", "");
                if (objectPrefix.Length > 0) conn.cD("prefix", objectPrefix);
            });
            foreach (XmlNode node in FileClientBase.Children(conn.reply?.DocumentElement, "Upload"))
            {
                XmlNode owner = FileClientBase.Children(node, "Owner").Count > 0 ? FileClientBase.Children(node, "Owner")[0] : null;
                AddObject(new S3ObjectEntry { name = FileClientBase.Child(node, "Key"), uploadId = FileClientBase.Child(node, "UploadId"), lastModified = FileClientBase.Child(node, "Initiated"), ownerId = FileClientBase.Child(owner, "ID"), ownerName = FileClientBase.Child(owner, "DisplayName") });
            }
        });

        /// <summary>
        /// ListObjects: one page of the bucket (ObjectPrefix, ObjectDelimiter, ObjectMarker) into k()
        /// (a page asked for with no marker starts a new list), a PrefixList event per common prefix;
        /// ObjectMarker then holds where the next page starts ("" after the last).
        /// </summary>
        public Task yL(CancellationToken ct = default(CancellationToken)) => Run(ct, () =>
        {
            // The list is cleared only when no marker is set, so successive pages accumulate in
            // k() until ObjectMarker comes back "".
            if (objectMarker.Length == 0) objects.Clear();
            Send(J(), "", 1, null, () =>
            {
                if (objectPrefix.Length > 0) conn.cD("prefix", objectPrefix);
                if (objectDelimiter.Length > 0) conn.cD("delimiter", objectDelimiter);
                if (objectMarker.Length > 0) conn.cD("marker", objectMarker);
            });
            XmlNode result = conn.reply?.DocumentElement;
            string last = "";
            foreach (XmlNode node in FileClientBase.Children(result, "Contents"))
            {
                last = FileClientBase.Child(node, "Key");
                // A skipped folder marker still updates last, so the next-page marker advances
                // past it.
                if (skipPrefixEntry && last == objectPrefix) continue;
                XmlNode owner = FileClientBase.Children(node, "Owner").Count > 0 ? FileClientBase.Children(node, "Owner")[0] : null;
                S3ObjectEntry entry = new S3ObjectEntry { name = last, lastModified = FileClientBase.Child(node, "LastModified"), eTag = FileClientBase.Child(node, "ETag"), ownerId = FileClientBase.Child(owner, "ID"), ownerName = FileClientBase.Child(owner, "DisplayName"), latestVersion = true };
                long.TryParse(FileClientBase.Child(node, "Size"), NumberStyles.Integer, CultureInfo.InvariantCulture, out entry.size);
                AddObject(entry);
            }
            foreach (XmlNode node in FileClientBase.Children(result, "CommonPrefixes"))
            {
                last = FileClientBase.Child(node, "Prefix");
                events?.FirePrefixList(J(), last);
            }
            string next = FileClientBase.Child(result, "NextMarker");
            // NextMarker is absent when no delimiter is given, so the last key or prefix seen
            // becomes the marker. A page that is not truncated leaves "", which ends paging.
            objectMarker = IsTruncated(result) ? (next.Length > 0 ? next : last) : "";
        });

        /// <summary>ComposeObjects (Google): the objects listed in k(), in order, joined into composedObjectName.</summary>
        public Task ComposeObjects(string composedObjectName, CancellationToken ct) => Run(ct, () =>
        {
            StringBuilder body = new StringBuilder("<ComposeRequest>");
            foreach (S3ObjectEntry entry in objects)
                body.Append("<Component><Name>").Append(SecurityElement.Escape(entry.name)).Append("</Name></Component>");
            body.Append("</ComposeRequest>");
            Send(J(), composedObjectName, 5, Encoding.UTF8.GetBytes(body.ToString()), () => { conn.cD("compose", ""); ContentHeaders(); });
        });

        /// <summary>Authorize / CalcAuthorization (Google): a token from the OAuth settings becomes the Authorization value.</summary>
        public Task Authorize(CancellationToken ct) => Run(ct, () =>
        {
            if (!(conn is GoogleStorageCore google)) throw new ApiException2(1, "OAuth is not available for this provider.");
            google.RefreshAccessToken();
        });

        /// <summary>GetLink: a presigned GET URL of the object, valid for expires seconds.</summary>
        public Task<string> l(string objectName, int expires, CancellationToken ct) => Run(ct, () =>
        {
            TextBuffer2 url = new TextBuffer2();
            conn.D(J(), objectName, url);
            HeaderUtil signer = new HeaderUtil(null);
            signer.S(conn.B(), conn.tr(), "s3");
            // The URL is signed at the current UTC time for expires seconds, in the region set by
            // Region.
            return signer.Presign("GET", QT(), url.A(), expires, DateTime.UtcNow);
        });

        // ---- request plumbing ----

        /// <summary>
        /// One request through the connection: the request's own parameters and headers (extra),
        /// then the QueryParams and OtherHeaders set by the user; the reply headers are kept in xT().
        /// </summary>
        void Send(string bucket, string key, int method, byte[] body, Action extra = null)
        {
            conn.qB();
            // The request's own parameters and headers go in before the user's QueryParams and
            // OtherHeaders.
            extra?.Invoke();
            foreach (NameValuePair param in queryParams) conn.cD(param.F(), param.E());
            // Lines may end in CRLF or LF, and empty lines are dropped. Only the first colon
            // splits, so "X-A: b:c" gives name "X-A" and value "b:c". A line without a colon, or
            // starting with one, is ignored.
            foreach (string line in otherHeaders.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                int colon = line.IndexOf(':');
                if (colon > 0) conn.W(line.Substring(0, colon).Trim(), line.Substring(colon + 1).Trim());
            }
            TextBuffer2 url = new TextBuffer2();
            conn.D(bucket, key, url);
            // Reply headers are copied in finally, so xT() also reflects a request that failed.
            try { conn.p(url.A(), method, body ?? new byte[0]); }
            finally { KeepHeaders(); }
        }

        void KeepHeaders()
        {
            parsedHeaders.Clear();
            foreach (string name in conn.responseHeaders.AllKeys) parsedHeaders.Add(new NameValuePair(name, conn.responseHeaders[name]));
        }

        void ProjectHeader()
        {
            if (projectId.Length > 0) conn.W("x-goog-project-id", projectId);
        }

        void Version()
        {
            if (versionId.Length > 0) conn.cD("versionId", versionId);
        }

        void PartQuery(int partNumber, string uploadId)
        {
            conn.cD("partNumber", partNumber.ToString(CultureInfo.InvariantCulture));
            conn.cD("uploadId", uploadId);
        }

        void CopySource(string srcObjectName)
        {
            // Each path segment is escaped and the slashes are kept: "a b/c.txt" in bucket "bk"
            // becomes "/bk/a%20b/c.txt". The source is always the current bucket.
            string source = "/" + J() + "/" + string.Join("/", Array.ConvertAll((srcObjectName ?? "").Split('/'), Uri.EscapeDataString));
            // The same VersionId that GetObject and DeleteObject use selects the source version
            // here.
            if (versionId.Length > 0) source += "?versionId=" + Uri.EscapeDataString(versionId);
            conn.W("x-amz-copy-source", source);
        }

        void ContentHeaders()
        {
            if (contentType.Length > 0) conn.W("Content-Type", contentType);
            if (contentDisposition.Length > 0) conn.W("Content-Disposition", contentDisposition);
            foreach (NameValuePair item in metadata)
                conn.W((conn.providerId == ProviderGoogle && conn.GetCurrentPath().Length > 0 ? "x-goog-meta-" : "x-amz-meta-") + item.F(), item.E());
        }

        byte[] UploadData()
        {
            string file = x();
            // Precedence is local file, then upload stream, then ObjectData. The stream is read
            // from its current position to its end, and the whole body is held in memory.
            if (file.Length > 0) return File.ReadAllBytes(file);
            if (uploadStream != null)
            {
                using (MemoryStream buffer = new MemoryStream())
                {
                    uploadStream.CopyTo(buffer);
                    return buffer.ToArray();
                }
            }
            return objectData;
        }

        void Transferred(int direction, byte[] data)
        {
            // Fires once after the whole body has gone, reporting 100 percent in a single step.
            events?.FireTransfer(direction, data.Length, 100, data);
            events?.FireProgress(direction, data.Length, data.Length, 100);
        }

        void AddObject(S3ObjectEntry entry)
        {
            objects.Add(entry);
            objectEvents?.FireObjectList(J(), entry.name, entry.lastModified, entry.size, entry.eTag, entry.ownerId, entry.ownerName, entry.uploadId, entry.versionId, entry.latestVersion, entry.deleted);
        }

        static bool IsTruncated(XmlNode result) => string.Equals(FileClientBase.Child(result, "IsTruncated"), "true", StringComparison.OrdinalIgnoreCase);

        Task Run(CancellationToken ct, Action work) => Run(ct, () => { work(); return 0; });

        /// <summary>
        /// Runs an operation off the caller's thread; a failure the service or the connection
        /// reports arrives as ApiException (the HTTP status and the service's error code and
        /// message), and so does a failure of an event handler during it.
        /// </summary>
        async Task<T> Run<T>(CancellationToken ct, Func<T> work)
        {
            // Checked before the busy flag is set, so a call that is already cancelled leaves mR()
            // true.
            ct.ThrowIfCancellationRequested();
            idle = false;
            bci = null;
            T result;
            // The token only stops work that has not yet started. Once running, the operation is
            // not interrupted.
            try { result = await Task.Run(work, ct); }
            catch (ApiException2 e) { throw new ApiException(e, e.F(), e.Message); }
            catch (IOException e) { throw new ApiException(e, 151, ApiException.x(e)); }
            finally { idle = true; }
            // Reached only when the work succeeded.
            V();
            return result;
        }
    }
}
