namespace CloudStorage
{
    /// <summary>
    /// What the ShareFile component reads and sets that no other ContentClient member held: Idle (no
    /// transport action running), the sync root and the reply headers as name/value pairs
    /// (ParsedHeaders); its transport's connection events go to the component.
    /// </summary>
    internal sealed partial class ContentClient
    {
        internal bool mR() => fjy == 0;
        internal void X(object value) => syncRoot = value;

        internal override void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept)
            => (owner as ITransportEvents)?.FireSSLServerAuthentication(certEncoded, certSubject, certIssuer, status, accept);
        internal override void FireSSLStatus(string message) => (owner as ITransportEvents)?.FireSSLStatus(message);
        internal override void FireStartTransfer(int direction) => (owner as ITransportEvents)?.FireStartTransfer(direction);
        /// <summary>
        /// Each piece the transport reports; while an upload or download runs, the pieces in its
        /// direction are also its progress (the reply to an upload is no part of it).
        /// </summary>
        internal override void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text)
        {
            (owner as ITransportEvents)?.FireTransfer(direction, bytesTransferred, percentDone, text);
            if (!transferInProgress || direction != (downloading ? 1 : 0)) return;
            TransferProgress progress = downloading ? new TransferProgress { U = expectedSize } : fxy[0];
            (owner as nsoftware.async.CloudStorage.ShareFile)?.FireProgress(direction, bytesTransferred, progress.U, progress.F(bytesTransferred));
        }

        internal NameValueList xT()
        {
            NameValueList headers = new NameValueList();
            foreach (HeaderEntry h in responseHeaderList) headers.Add(new NameValuePair(h.J(), h.U()));
            return headers;
        }
    }
}
