namespace CloudStorage
{
    // The fields of the Wasabi provider.

    internal sealed partial class WasabiStorageProvider
    {
        private ResultList j, rzk, rzl;
        private BucketComplianceSettings A;
        private ObjectComplianceSettings t;
        private IWasabiTransferListener u;
        /// <summary>OverwriteOnRename: copies send "Overwrite: true".</summary>
        private bool V;
    }
}
