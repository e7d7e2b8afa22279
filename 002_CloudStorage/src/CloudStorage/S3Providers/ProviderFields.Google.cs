namespace CloudStorage
{
    // The fields of the Google provider.

    internal partial class GoogleStorageCore
    {
        private ResultList w, m, x;
        /// <summary>The Authorization value set on this provider.</summary>
        private TextBuffer2 k;
        private GoogleTransferListener rva;
        private OAuthClient2 ruz;
    }

    internal sealed partial class GoogleStorageProvider
    {
        private ChangeListener s;
    }
}
