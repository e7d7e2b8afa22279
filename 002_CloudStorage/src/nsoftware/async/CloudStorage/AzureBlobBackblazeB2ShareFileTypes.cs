using System.Collections;
using global::CloudStorage;

namespace nsoftware.async.CloudStorage
{
    // The enums, list types and settings wrappers of the AzureBlob, BackblazeB2 and ShareFile
    // components: only the values and members their code names. The lists are views of the engine's
    // lists (EngineListView, S3Lists.cs); each item keeps the engine's entry.

    public enum AzureBlobEncryptionAlgorithms { eaAES }
    /// <summary>
    /// Each encryption enum has the single member eaAES, so eaAES (0) is also its default value.
    /// </summary>
    public enum BackblazeB2EncryptionAlgorithms { eaAES }
    public enum ShareFileEncryptionAlgorithms { eaAES }

    /// <summary>One entry of an engine list, as the engine read it.</summary>
    public class EngineEntry
    {
        /// <summary>
        /// The wrapper does not interpret the entry. The field is readonly, so a wrapper always
        /// refers to the same engine entry.
        /// </summary>
        internal readonly object entry;
        /// <summary>
        /// Because the constructor is internal, code outside the assembly gets entries only from
        /// the lists.
        /// </summary>
        internal EngineEntry(object entry) { this.entry = entry; }
    }

    public class AzureAccessPolicy : EngineEntry { internal AzureAccessPolicy(object e) : base(e) { } }
    public class AzureBlobBlob : EngineEntry { internal AzureBlobBlob(object e) : base(e) { } }
    public class AzureBlobBlock : EngineEntry { internal AzureBlobBlock(object e) : base(e) { } }
    public class AzureBlobContainer : EngineEntry { internal AzureBlobContainer(object e) : base(e) { } }
    public class B2AppKey : EngineEntry { internal B2AppKey(object e) : base(e) { } }
    public class B2Bucket : EngineEntry { internal B2Bucket(object e) : base(e) { } }
    public class B2File : EngineEntry { internal B2File(object e) : base(e) { } }
    public class ShareFileItem : EngineEntry { internal ShareFileItem(object e) : base(e) { } }
    public class ShareFileLinkEntry : EngineEntry { internal ShareFileLinkEntry(object e) : base(e) { } }
    public class ShareFilePermissionEntry : EngineEntry { internal ShareFilePermissionEntry(object e) : base(e) { } }

    /// <summary>
    /// Each list pairs Wrap and Unwrap. Wrap makes a new wrapper on every call, and Unwrap returns
    /// the stored entry, so Unwrap(Wrap(e)) is e itself.
    /// </summary>
    public class AzureAccessPolicyList : EngineListView<AzureAccessPolicy>
    {
        /// <summary>
        /// The engine's list and the read-only flag go to EngineListView unchanged; the view
        /// enforces readOnly.
        /// </summary>
        internal AzureAccessPolicyList(ArrayList list, bool readOnly) : base(list, readOnly) { }
        internal override AzureAccessPolicy Wrap(object entry) => new AzureAccessPolicy(entry);
        internal override object Unwrap(AzureAccessPolicy item) => item.entry;
    }

    public class AzureBlobBlobList : EngineListView<AzureBlobBlob>
    {
        internal AzureBlobBlobList(ArrayList list, bool readOnly) : base(list, readOnly) { }
        internal override AzureBlobBlob Wrap(object entry) => new AzureBlobBlob(entry);
        internal override object Unwrap(AzureBlobBlob item) => item.entry;
    }

    public class AzureBlobBlockList : EngineListView<AzureBlobBlock>
    {
        internal AzureBlobBlockList(ArrayList list, bool readOnly) : base(list, readOnly) { }
        internal override AzureBlobBlock Wrap(object entry) => new AzureBlobBlock(entry);
        internal override object Unwrap(AzureBlobBlock item) => item.entry;
    }

    public class AzureBlobContainerList : EngineListView<AzureBlobContainer>
    {
        internal AzureBlobContainerList(ArrayList list, bool readOnly) : base(list, readOnly) { }
        internal override AzureBlobContainer Wrap(object entry) => new AzureBlobContainer(entry);
        internal override object Unwrap(AzureBlobContainer item) => item.entry;
    }

    public class B2AppKeyList : EngineListView<B2AppKey>
    {
        internal B2AppKeyList(ArrayList list, bool readOnly) : base(list, readOnly) { }
        internal override B2AppKey Wrap(object entry) => new B2AppKey(entry);
        internal override object Unwrap(B2AppKey item) => item.entry;
    }

    public class B2BucketList : EngineListView<B2Bucket>
    {
        internal B2BucketList(ArrayList list, bool readOnly) : base(list, readOnly) { }
        internal override B2Bucket Wrap(object entry) => new B2Bucket(entry);
        internal override object Unwrap(B2Bucket item) => item.entry;
    }

    public class B2FileList : EngineListView<B2File>
    {
        internal B2FileList(ArrayList list, bool readOnly) : base(list, readOnly) { }
        internal override B2File Wrap(object entry) => new B2File(entry);
        internal override object Unwrap(B2File item) => item.entry;
    }

    public class ShareFileItemList : EngineListView<ShareFileItem>
    {
        internal ShareFileItemList(ArrayList list, bool readOnly) : base(list, readOnly) { }
        internal override ShareFileItem Wrap(object entry) => new ShareFileItem(entry);
        internal override object Unwrap(ShareFileItem item) => item.entry;
    }

    public class ShareFileLinkList : EngineListView<ShareFileLinkEntry>
    {
        internal ShareFileLinkList(ArrayList list, bool readOnly) : base(list, readOnly) { }
        internal override ShareFileLinkEntry Wrap(object entry) => new ShareFileLinkEntry(entry);
        internal override object Unwrap(ShareFileLinkEntry item) => item.entry;
    }

    public class ShareFilePermissionList : EngineListView<ShareFilePermissionEntry>
    {
        internal ShareFilePermissionList(ArrayList list, bool readOnly) : base(list, readOnly) { }
        internal override ShareFilePermissionEntry Wrap(object entry) => new ShareFilePermissionEntry(entry);
        internal override object Unwrap(ShareFilePermissionEntry item) => item.entry;
    }

    /// <summary>The account the B2 application key authorized.</summary>
    public class B2Account
    {
        readonly AccountInfo info;
        /// <summary>
        /// The account information is kept as the engine produced it.
        /// </summary>
        internal B2Account(AccountInfo info) { this.info = info; }
    }

    /// <summary>The link options ShareFile creates links with (the engine's LinkOptionsEngine).</summary>
    public class ShareFileLink
    {
        readonly LinkOptionsEngine options;
        internal ShareFileLink(LinkOptionsEngine options) { this.options = options; }
        /// <summary>
        /// The same options object is returned, so changes made through it show in this
        /// ShareFileLink too.
        /// </summary>
        internal LinkOptionsEngine Unwrap() => options;
    }

    /// <summary>The permission options ShareFile creates permissions with (the engine's PermissionOptionsEngine).</summary>
    public class ShareFilePermission
    {
        readonly PermissionOptionsEngine options;
        internal ShareFilePermission(PermissionOptionsEngine options) { this.options = options; }
        /// <summary>
        /// This returns the very options object held, not a copy.
        /// </summary>
        internal PermissionOptionsEngine Unwrap() => options;
    }
}
