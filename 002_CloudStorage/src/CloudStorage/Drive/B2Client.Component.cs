namespace CloudStorage
{
    /// <summary>
    /// What the BackblazeB2 component reads and sets that no other B2Client member held: the
    /// application key marker, Idle (no transport action running) and the sync root; its transport's
    /// connection events go to the component.
    /// </summary>
    internal partial class B2Client
    {
        internal TextBuffer appKeyMarker = new TextBuffer();
        internal bool mR() => fjy == 0;
        internal void X(object value) => syncRoot = value;

        internal override void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept)
            => (owner as ITransportEvents)?.FireSSLServerAuthentication(certEncoded, certSubject, certIssuer, status, accept);
        internal override void FireSSLStatus(string message) => (owner as ITransportEvents)?.FireSSLStatus(message);
        internal override void FireStartTransfer(int direction) => (owner as ITransportEvents)?.FireStartTransfer(direction);
        internal override void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text)
            => (owner as ITransportEvents)?.FireTransfer(direction, bytesTransferred, percentDone, text);
    }
}
