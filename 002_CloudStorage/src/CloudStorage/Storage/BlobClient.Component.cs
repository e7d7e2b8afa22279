namespace CloudStorage {
  /// <summary>
  /// What the AzureBlob component reads and sets that no other BlobClient member held: the blob
  /// delimiter and container marker of listings, the OAuth Authorization value ("scheme token", or a
  /// token sent as Bearer) which requests carry when no shared key or SAS signs them, Idle (no
  /// operation in progress) and the sync root.
  /// </summary>
  internal partial class BlobClient {
    internal TextBuffer blobDelimiter = new TextBuffer();
    internal TextBuffer containerMarker = new TextBuffer();
    internal bool mR() => !inProgress;
    internal void X(object value) => syncRoot = value;

    internal void SetOAuthAuthorization(string value) {
      string text = (value ?? "").Trim();
      int space = text.IndexOf(' ');
      extraResolver.of(space > 0 ? text.Substring(0, space) : "");
      extraResolver.E(space > 0 ? text.Substring(space + 1).Trim() : text);
    }
  }
}
