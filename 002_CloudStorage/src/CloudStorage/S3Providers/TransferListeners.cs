namespace CloudStorage
{
    // The transfer events the S3-family providers forward to an owner that listens for them.

    public partial interface GenericTransferListener
    {
        /// <summary>
        /// interrupt is an array so the listener can write into it and the firing code sees that
        /// value after the call returns.
        /// </summary>
        void FireFragmentComplete(int fragment, int fragmentCount, bool[] interrupt);
        void FirePartList(int partNumber, string partId, string eTag, long size, string lastModified, string uploadId, string info);
    }

    public partial interface IbmTransferListener
    {
        void FireFragmentComplete(int fragment, int fragmentCount, bool[] interrupt);
        void FirePartList(int partNumber, string partId, string eTag, long size, string lastModified, string uploadId, string info);
    }

    public partial interface ILinodeTransferListener
    {
        void FireFragmentComplete(int fragment, int fragmentCount, bool[] interrupt);
        void FirePartList(int partNumber, string partId, string eTag, long size, string lastModified, string uploadId, string info);
    }

    public partial interface IWasabiTransferListener
    {
        void FireFragmentComplete(int fragment, int fragmentCount, bool[] interrupt);
        void FirePartList(int partNumber, string partId, string eTag, long size, string lastModified, string uploadId, string info);
    }

    public partial interface GoogleTransferListener
    {
        /// <summary>
        /// Google listeners get fragment progress only; FirePartList is not declared for them.
        /// </summary>
        void FireFragmentComplete(int fragment, int fragmentCount, bool[] interrupt);
    }
}
