namespace CloudStorage
{
    /// <summary>
    /// A B2 file (b2_list_file_names/versions, b2_get_file_info): J()=fileId, M()=fileName,
    /// y()=bucketId, D()=contentLength, L()=contentType, T()=contentSha1, p()=uploadTimestamp,
    /// W()=action, O()=contentMd5. The engine's parser sets the fields.
    /// </summary>
    public class FileInfo
    {
        internal string fileId = "", fileName = "", bucketId = "", contentType = "", contentSha1 = "", action = "", contentMd5 = "";
        internal long contentLength, uploadTimestamp;
        public string J() => fileId;
        public string M() => fileName;
        public string y() => bucketId;
        public long D() => contentLength;
        public string L() => contentType;
        public string T() => contentSha1;
        public long p() => uploadTimestamp;
        public string W() => action;
        public string O() => contentMd5;
    }

    /// <summary>A B2 application key (b2_list_keys).</summary>
    public class AppKeyInfo
    {
        internal string keyId = "", keyName = "", bucketId = "", namePrefix = "", capabilities = "";
        internal long expiration;
        public void H(string value) => keyId = value ?? "";
        public void J(string value) => keyName = value ?? "";
        public void E(string value) => bucketId = value ?? "";
        public void v(string value) => namePrefix = value ?? "";
        public void D(string value) => capabilities = value ?? "";
        public void g(long value) => expiration = value;
        public string H() => keyId;
        public string v() => keyName;
        public string F() => bucketId;
        public string O() => capabilities;
        /// <summary>The expiration as text (empty for a key that does not expire).</summary>
        public string T() => expiration > 0 ? expiration.ToString(System.Globalization.CultureInfo.InvariantCulture) : "";
        public long c() => expiration;
    }

    /// <summary>A B2 bucket (b2_list_buckets): I()=bucketId, F()=bucketName, D()=bucketType, v()=revision.</summary>
    public class BucketInfo
    {
        internal string bucketId = "", bucketType = "", bucketName = "";
        internal long revision;
        public void F(string value) => bucketId = value ?? "";
        public void k(string value) => bucketType = value ?? "";
        public void O(string value) => bucketName = value ?? "";
        public void T(long value) => revision = value;
        public string I() => bucketId;
        public string F() => bucketName;
        public string D() => bucketType;
        public long v() => revision;
    }

    /// <summary>The B2 account the application key is authorized for (b2_authorize_account).</summary>
    public class AccountInfo
    {
        internal string accountId = "", bucketId = "", bucketName = "", namePrefix = "", authorizationToken = "", capabilities = "";
        internal long absoluteMinimumPartSize, recommendedPartSize;
        public void k(string value) => accountId = value ?? "";
        public void B(string value) => bucketId = value ?? "";
        public void v(string value) => bucketName = value ?? "";
        public void S(string value) => namePrefix = value ?? "";
        public void D(string value) => authorizationToken = value ?? "";
        public void x(string value) => capabilities = value ?? "";
        public void n(long value) => absoluteMinimumPartSize = value;
        public void H(long value) => recommendedPartSize = value;
        /// <summary>The name prefix the key is restricted to.</summary>
        public string y() => namePrefix;
    }
}

namespace CloudStorage
{
    /// <summary>A part of a B2 large file (b2_list_parts, and each part uploaded).</summary>
    public class PartInfo
    {
        internal int partNumber;
        internal string fileId = "", contentSha1 = "";
        internal long contentLength, uploadTimestamp;
    }
}
