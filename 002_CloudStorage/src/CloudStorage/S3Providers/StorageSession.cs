namespace CloudStorage
{
    /// <summary>A bucket an S3-family provider listed.</summary>
    internal class StorageBucket
    {
        internal string name = "";
    }

    /// <summary>An object (or, in a delimited listing, a common prefix) an S3-family provider listed.</summary>
    internal class StorageItem
    {
        internal string name = "";
        internal long size;
        internal string lastModified = "", eTag = "";

        public string n() => name;
    }

    /// <summary>A multipart upload in progress: its object, upload id and the ETags of the parts sent.</summary>
    internal class StorageTransfer
    {
        internal string name = "", uploadId = "";
        internal readonly StringList eTags = new StringList();
    }

    /// <summary>
    /// A session that takes an S3-family provider's transfer events and tells its change listener
    /// that the remote side changed.
    /// </summary>
    internal class StorageSessionBase<TBucket, TItem, TTransfer>
        where TBucket : StorageBucket where TItem : StorageItem where TTransfer : StorageTransfer
    {
        internal readonly ChangeListener listener;

        public StorageSessionBase(ChangeListener listener)
        {
            this.listener = listener;
        }

        public void FireFragmentComplete(int fragment, int fragmentCount, bool[] interrupt)
        {
            listener?.OnChanged(new ChangeArgs());
        }

        public void FirePartList(int partNumber, string partId, string eTag, long size, string lastModified, string uploadId, string info)
        {
        }
    }
}
