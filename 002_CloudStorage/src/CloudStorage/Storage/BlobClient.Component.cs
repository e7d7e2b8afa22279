namespace CloudStorage {
  /// <summary>
  /// What the AzureBlob component reads and sets that no other BlobClient member held: the blob
  /// delimiter and container marker of listings, the OAuth Authorization value ("scheme token", or a
  /// token sent as Bearer) which requests carry when no shared key or SAS signs them, Idle (no
  /// operation in progress) and the sync root; its transport's connection events go to the component.
  /// </summary>
  internal partial class BlobClient {
    internal TextBuffer blobDelimiter = new TextBuffer();
    internal TextBuffer containerMarker = new TextBuffer();
    internal bool mR() => !inProgress;
    internal void X(object value) => syncRoot = value;

    internal override void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept)
        => (owner as ITransportEvents)?.FireSSLServerAuthentication(certEncoded, certSubject, certIssuer, status, accept);
    internal override void FireSSLStatus(string message) => (owner as ITransportEvents)?.FireSSLStatus(message);
    internal override void FireStartTransfer(int direction) => (owner as ITransportEvents)?.FireStartTransfer(direction);
    internal override void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text)
        => (owner as ITransportEvents)?.FireTransfer(direction, bytesTransferred, percentDone, text);

    internal void SetOAuthAuthorization(string value) {
      string text = (value ?? "").Trim();
      int space = text.IndexOf(' ');
      extraResolver.of(space > 0 ? text.Substring(0, space) : "");
      extraResolver.E(space > 0 ? text.Substring(space + 1).Trim() : text);
    }
  }
}
