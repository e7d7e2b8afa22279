/*
 * Copies the values of a drive item, a share link and a permission set into sink objects, one key
 * at a time. Each method awaits N for a key under itemId. Only when that returns true does it
 * forward a value to the matching sink setter, read through c() or, for numeric and flag keys,
 * through a base-class reader. Keys are awaited one after another, so the reads never overlap. A
 * key for which N returns false leaves its sink setter uncalled.
 */
namespace CloudStorage {
  internal sealed partial class ContentClient : DriveClientBase, ICloudStorageComponent, IEventSource, IStorageClient {
    private async System.Threading.Tasks.Task ReadItemInfoAsync(string itemId, IItemInfoSink sink) {
      // Holds the lookup text for the parent Id. It is filled only after all the item's own keys
      // have been tried.
      TextBuffer parentPath = new TextBuffer();
      if (await N(itemId, "CreatorFirstName")) {
        sink.W(c());
      }
      if (await N(itemId, "CreatorLastName")) {
        sink.D(c());
      }
      if (await N(itemId, "CreationDate")) {
        sink.y(c());
      }
      if (await N(itemId, "Description")) {
        sink.p(c());
      }
      if (await N(itemId, "ExpirationDate")) {
        sink.J(c());
      }
      if (await N(itemId, "id")) {
        sink.g(c());
      }
      if (await N(itemId, "Name")) {
        sink.n(c());
      }
      if (await N(itemId, "path")) {
        sink.r(c());
      }
      if (await N(itemId, "odata.type")) {
        // odata.type is converted by ParseItemType before reaching the sink instead of being
        // passed on as raw text.
        sink.E(ParseItemType(c()));
      }
      if (await N(itemId, "FileSizeBytes")) {
        sink.F(((DriveClientBase)this).W());
      }
      parentPath.E(itemId);
      parentPath.x("Parent/");
      // The parent Id is looked up with a first argument built from itemId followed by "Parent/",
      // not with itemId alone.
      if (await N(parentPath.x(), "Id")) {
        sink.v(c());
      }
    }

    private async System.Threading.Tasks.Task ReadShareInfoAsync(string itemId, LinkOptionsEngine shareSink) {
      if (await N(itemId, "Id")) {
        shareSink.H(c());
      }
      if (await N(itemId, "Uri")) {
        shareSink.p(c());
      }
      if (await N(itemId, "Title")) {
        shareSink.r(c());
      }
      if (await N(itemId, "ShareType")) {
        // ShareType and ShareAccessLevel go through their parsers, so the sink receives converted
        // values rather than the text read by c().
        shareSink.A(ParseRequestMode(c()));
      }
      if (await N(itemId, "ShareAccessLevel")) {
        shareSink.x(ParseAccessLevel(c()));
      }
      if (await N(itemId, "CreationDate")) {
        shareSink.y(c());
      }
      if (await N(itemId, "ExpirationDate")) {
        shareSink.E(c());
      }
      if (await N(itemId, "IsViewOnly")) {
        shareSink.F(((DriveClientBase)this).r());
      }
      if (await N(itemId, "MaxDownloads")) {
        shareSink.U(((DriveClientBase)this).S());
      }
      // Nested keys are written as slash-separated paths under the same itemId.
      if (await N(itemId, "Settings/NotifyOnUse")) {
        shareSink.O(((DriveClientBase)this).r());
      }
      if (await N(itemId, "TotalDownloads")) {
        shareSink.q(((DriveClientBase)this).S());
      }
    }

    private async System.Threading.Tasks.Task ReadPermissionsAsync(string itemId, PermissionOptionsEngine permissionSink) {
      TextBuffer idUrlBuilder = new TextBuffer();
      TextBuffer linkUrlBuilder = new TextBuffer();
      TextBuffer shareUrlBuilder = new TextBuffer();
      if (await N(itemId, "CanUpload")) {
        permissionSink.D(((DriveClientBase)this).r());
      }
      if (await N(itemId, "CanDownload")) {
        permissionSink.J(((DriveClientBase)this).r());
      }
      if (await N(itemId, "CanView")) {
        permissionSink.y(((DriveClientBase)this).r());
      }
      if (await N(itemId, "CanDelete")) {
        permissionSink.c(((DriveClientBase)this).r());
      }
      if (await N(itemId, "CanManagePermissions")) {
        permissionSink.F(((DriveClientBase)this).r());
      }
      if (await N(itemId, "NotifyOnDownload")) {
        permissionSink.p(((DriveClientBase)this).r());
      }
      if (await N(itemId, "NotifyOnUpload")) {
        permissionSink.A(((DriveClientBase)this).r());
      }
      if (await N(itemId, "IsOwner")) {
        permissionSink.I(((DriveClientBase)this).r());
      }
      // Unlike the flags above, Id is not gated on N. ProcessResponseAsync writes it into
      // idUrlBuilder, which every later line reads, so this await must come first.
      await ProcessResponseAsync(itemId, "Id", idUrlBuilder);
      linkUrlBuilder.E(idUrlBuilder.x());
      shareUrlBuilder.E(idUrlBuilder.x());
      // Both builders start from the same Id text. Each is then given positions found by searching
      // idUrlBuilder for '=' and ','. The +1 moves one past the '=' position.
      shareUrlBuilder.U(idUrlBuilder.mF('=') + 1, idUrlBuilder.mF(','));
      linkUrlBuilder.z(idUrlBuilder.mc('=') + 1);
      // The link and share values differ only through those position adjustments, and each is
      // handed to its own permission setter.
      permissionSink.M(linkUrlBuilder.x());
      permissionSink.W(shareUrlBuilder.x());
    }
  }
}
