namespace CloudStorage
{
    // The fields of the S3-family providers.

    internal sealed partial class GenericStorageClient
    {
        /// <summary>
        /// None of these fields has an initializer here, so each is null until assigned.
        /// </summary>
        private ResultList i, F, Y;
        private GenericTransferListener k;
    }

    internal partial class IbmStorageCore
    {
        private ResultList k, B, w;
        private IbmTransferListener s;
    }

    internal sealed partial class IbmStorageProvider
    {
        private ChangeListener rpq;
    }

    internal partial class LinodeStorageCore
    {
        private ResultList w, m, x;
        private ILinodeTransferListener U;
    }

    internal sealed partial class LinodeStorageProvider
    {
        private ChangeListener M;
    }
}
