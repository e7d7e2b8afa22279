/*
 * Loads one drive item's details into a DriveItemRecord. Each block awaits the base class's N with
 * the item id and a path, and calls a setter on the record only when that await yields true. The
 * checks run one after another, so later steps read values that earlier steps stored on the
 * record. Two optional sections are gated by the getVersions and eqw flags and write to shared
 * instance state (fileName, drivePath, requestHeaders, responseHeaders) rather than to the record.
 */
using System;
using System.Threading.Tasks;
#pragma warning disable 1591

namespace CloudStorage {
internal partial class DriveClient2 : CloudStorage.DriveClientBase, CloudStorage.IDriveListener, CloudStorage.IEventSource, CloudStorage.IStorageClient
{
  private async System.Threading.Tasks.Task ItemDetailLoader(System.String ItemId, DriveItemRecord Sink)
  {
    CloudStorage.TextBuffer PathBuilder = new CloudStorage.TextBuffer();

    if (await ((CloudStorage.DriveClientBase)this).N(ItemId, "/folder/childCount"))
    {
      Sink.c(((CloudStorage.DriveClientBase)this).S());
    }

    if (await ((CloudStorage.DriveClientBase)this).N(ItemId, "/fileSystemInfo/createdDateTime"))
    {
      Sink.J(c());
    }

    if (await ((CloudStorage.DriveClientBase)this).N(ItemId, "/fileSystemInfo/lastModifiedDateTime"))
    {
      Sink.F(c());
    }

    if (await ((CloudStorage.DriveClientBase)this).N(ItemId, "/file/hashes/crc32Hash"))
    {
      Sink.D(c());
    }

    if (await ((CloudStorage.DriveClientBase)this).N(ItemId, "/createdDateTime"))
    {
      Sink.y(c());
    }

    var PendingSink = Sink;

    PendingSink.I(((await ((CloudStorage.DriveClientBase)this).N(ItemId, "/deleted")))?(true):(false));
    PendingSink = null;

    if (await ((CloudStorage.DriveClientBase)this).N(ItemId, "/description"))
    {
      Sink.p(c());
    }

    if (await ((CloudStorage.DriveClientBase)this).N(ItemId, "/parentReference/driveId"))
    {
      Sink.A(c());
    }

    if (await ((CloudStorage.DriveClientBase)this).N(ItemId, "/eTag"))
    {
      Sink.M(c());
    }

    if (await ((CloudStorage.DriveClientBase)this).N(ItemId, "/id"))
    {
      Sink.z(c());
    }

    if (await ((CloudStorage.DriveClientBase)this).N(ItemId, "/file/mimeType"))
    {
      Sink.cs(c());
    }

    if (await ((CloudStorage.DriveClientBase)this).N(ItemId, "/lastModifiedDateTime"))
    {
      Sink.cc(c());
    }

    if (await ((CloudStorage.DriveClientBase)this).N(ItemId, "/name"))
    {
      Sink.cJ(c());
    }

    if (await ((CloudStorage.DriveClientBase)this).N(ItemId, "/parentReference/id"))
    {
      Sink.cF(c());
    }

    // cy is assigned before the path branch so that it is set on every call, even when
    // "/parentReference/path" is absent or F() is not positive.
    Sink.cy("");

    if (await ((CloudStorage.DriveClientBase)this).N(ItemId, "/parentReference/path"))
    {
      PathBuilder.E(c());
      Sink.cD(PathBuilder.mQ(PathBuilder.mF(':') + 1));

      if (PathBuilder.F() > 0)
      {
        // Joins the record's Fi() and c() values with a slash. This relies on those values having
        // been set earlier in this method.
        PathBuilder.O("%s/%s", Sink.Fi(), Sink.c());
        Sink.cy(PathBuilder.x());
      }
    }

    if (await ((CloudStorage.DriveClientBase)this).N(ItemId, "/file/hashes/quickXorHash"))
    {
      Sink.ce(c());
    }

    if (await ((CloudStorage.DriveClientBase)this).N(ItemId, "/file/hashes/sha1Hash"))
    {
      Sink.cQ(c());
    }

    if (await ((CloudStorage.DriveClientBase)this).N(ItemId, "/size"))
    {
      Sink.cI(((CloudStorage.DriveClientBase)this).W());
    }

    PendingSink = Sink;

    // Passes 0 when the "/file" check yields true and 1 otherwise.
    PendingSink.cN(((await ((CloudStorage.DriveClientBase)this).N(ItemId, "/file")))?(0):(1));
    PendingSink = null;

    if (await ((CloudStorage.DriveClientBase)this).N(ItemId, "/webUrl"))
    {
      Sink.cp(c());
    }

    // Counts down 2, 1, 0, so there are at most three attempts. It stops at the first value for
    // which W(Sink.H()) is positive; if none is, the record keeps 0.
    for (var RetryIndex = 2; !(RetryIndex < 0); RetryIndex--)
    {
      Sink.W(RetryIndex);

      if (((CloudStorage.ComponentCore)this).W(Sink.H()) > 0)
      {
        break;
      }
    }

    var ExpandChildren = getVersions;

    if ((ExpandChildren) && (await ((CloudStorage.DriveClientBase)this).N(ItemId, "/value")))
    {
      // fileName is reset before the loop, so the ids come only from this item.
      fileName.T();

      var ChildCount = p();

      for (var ChildIndex = 0; ChildIndex < ChildCount; ChildIndex++)
      {
        var ChildPathBuilder = new CloudStorage.TextBuffer();
        // The paths are one-based: ChildIndex 0 builds "/value/[1]/id".
        ChildPathBuilder.O("/value/[%d]/id", ChildIndex + 1);

        if (await ((CloudStorage.DriveClientBase)this).N(ItemId, ChildPathBuilder.x()))
        {
          // A comma is added only when fileName.F() is positive, so no separator is placed before
          // an appended id otherwise.
          if (fileName.F() > 0)
          {
            fileName.x(",");
          }

          fileName.x(c());
        }

        ChildPathBuilder = null;
      }
    }

    var ListItemsEnabled = eqw;

    if ((ListItemsEnabled)&&(await ((CloudStorage.DriveClientBase)this).N(ItemId, "/listItem/fields")))
    {
      // drivePath and both header collections are reset together before they are refilled.
      drivePath.T();
      requestHeaders.O();
      responseHeaders.O();

      var ListItemCount = p();

      for (var ListItemIndex = 0; ListItemIndex < ListItemCount; ListItemIndex++)
      {
        // Appends two values per index, so requestHeaders gets 2 × ListItemCount entries.
        requestHeaders.ed(O.q().cs(ListItemIndex).F());
        requestHeaders.ed(O.q().cs(ListItemIndex).cJ());
      }

      if (await ((CloudStorage.DriveClientBase)this).N(ItemId, "/listItem/id"))
      {
        drivePath.E(c());
      }
    }
  }

}
}
