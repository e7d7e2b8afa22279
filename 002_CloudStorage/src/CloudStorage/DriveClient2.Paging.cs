/*
 * Loads one page of drive items or drive records at a time from a JSON list response. The request
 * depends on the mode (0 delta, 1 children, 2 search, 3 shared-with-me). It either continues from
 * a saved link or builds a new path. LoadPageAsync builds the request, reloads entries through
 * LoadRemoteItemsAsync, then stores the response's continuation links and the mode for the next
 * call. The loaders walk the value array by one-based index, fill a record from each element,
 * register it and raise a notification.
 */
namespace CloudStorage
{
using System.Threading.Tasks;

internal partial class DriveClient2 : DriveClientBase, IDriveListener, IEventSource, IStorageClient
{
private async Task
LoadPageAsync (int mode, string searchText)
{
TextBuffer requestBuilder = new TextBuffer ();
bool fromCache = true;
// In each mode a non-empty saved link is reused as it stands; otherwise a fresh path is built and
// fromCache becomes false, which later allows $top and forces existing entries to be cleared.
switch (mode)
{
case 0:
if (this.userId.mm ("latest"))
{
this.oQ ("token", "latest");
this.userId.T ();
}
if (this.userId.F () > 0)
requestBuilder.E (this.userId.x ());
else if (this.parentId.F () > 0)
requestBuilder.E (this.parentId.x ());
else
{
this.BuildItemPathById ("delta", "", "", requestBuilder);
fromCache = false;
}
break;
case 1:
// Modes 1 and 3 share uploadUrl as their saved link, so it is reused only when the previous call
// used the same mode; going from mode 1 to mode 3 builds a fresh path.
if (this.retryCount == mode && this.uploadUrl.F () > 0)
requestBuilder.E (this.uploadUrl.x ());
else
{
this.BuildSelectedItemPath ("children", "", requestBuilder);
fromCache = false;
}
break;
case 3:
if (this.retryCount == mode && this.uploadUrl.F () > 0)
requestBuilder.E (this.uploadUrl.x ());
else
{
if (this.userPrincipal.F () > 0)
requestBuilder.O ("/users/%s/drive/sharedWithMe", this.userPrincipal.x ());
else
requestBuilder.E ("/me/drive/sharedWithMe");
fromCache = false;
}
break;
case 2:
if (this.description.F () > 0)
requestBuilder.E (this.description.x ());
else
{
this.BuildSelectedItemPath ("search", "", requestBuilder);
// The search text goes after the search path as (q='text'), so "report" appends (q='report').
requestBuilder.x ("(q='");
requestBuilder.mU (searchText);
requestBuilder.x ("')");
fromCache = false;
}
break;
}
// Page size is added only to freshly built paths, never to a reused saved link.
if (!fromCache && this.maxResults > 0)
this.ol ("$top", this.maxResults);
this.useCustomBase = this.suppressQueryBuild = fromCache;
await this.M (requestBuilder.x (), 1, "");

// Existing entries are kept only when a saved link is continued in the same mode as the last call
// and b is set; otherwise the list starts over.
if (!(this.b && this.retryCount == mode) || !fromCache)
this.ClearDriveEntries ();
await this.LoadRemoteItemsAsync ();

// Each mode stores its link from the response, or an empty string when the field is absent, so the
// next call falls back to a fresh path; mode 0 uses nextLink first and deltaLink once nextLink is
// empty.
switch (mode)
{
case 0:
this.SetUserId ((await this.I ("/json/@odata.nextLink"))
? this.c () : "");
this.SetParentId ((await this.I ("/json/@odata.deltaLink"))
? this.c () : "");
break;
case 1:
case 3:
this.SetUploadUrl ((await this.I ("/json/@odata.nextLink"))
? this.c () : "");
break;
case 2:
this.SetDescription ((await this.I ("/json/@odata.nextLink"))
? this.c () : "");
break;
}
// Recorded so that modes 1 and 3 can tell whether uploadUrl was saved by their own mode.
this.retryCount = mode;
}

private async Task
LoadValueItemsAsync ()
{
TextBuffer requestBuilder = new TextBuffer ();
this.J ("/json/value");
int lastIndex = this.p ();
// Indices are one-based, and a count of 0 skips the loop.
for (int index = 1; index <= lastIndex; index++)
{
DriveInfoRecord item = new DriveInfoRecord ();
requestBuilder.O ("/json/value/[%d]", index);
await this.LoadDriveInfoAsync (requestBuilder.x (), item);
this.AddListener (item);
this.NotifyDriveList (item.S (), item.D (), item.v (), item.r (), item.x (), item.n ());
}
}

private async Task
LoadDriveInfoAsync (string itemId, DriveInfoRecord target)
{
// A field missing from the element leaves the record's value unchanged.
if (await ((DriveClientBase) this).N (itemId, "/quota/deleted"))
target.F (((DriveClientBase) this).W ());
if (await ((DriveClientBase) this).N (itemId, "/description"))
target.k (this.c ());
if (await ((DriveClientBase) this).N (itemId, "/id"))
target.O (this.c ());
if (await ((DriveClientBase) this).N (itemId, "/name"))
target.T (this.c ());
if (await ((DriveClientBase) this).N (itemId, "/owner/user/id"))
target.D (this.c ());
if (await ((DriveClientBase) this).N (itemId, "/owner/user/displayName"))
target.U (this.c ());
// Group owner fields go through the same setters as the user fields and are read later, so a group
// owner overwrites a user owner when both appear.
if (await ((DriveClientBase) this).N (itemId, "/owner/group/id"))
target.D (this.c ());
if (await ((DriveClientBase) this).N (itemId, "/owner/group/displayName"))
target.U (this.c ());
if (await ((DriveClientBase) this).N (itemId, "/quota/remaining"))
target.n (((DriveClientBase) this).W ());
if (await ((DriveClientBase) this).N (itemId, "/quota/state"))
target.E (this.ParseQuotaState (this.c ()));
if (await ((DriveClientBase) this).N (itemId, "/quota/total"))
target.S (((DriveClientBase) this).W ());
if (await ((DriveClientBase) this).N (itemId, "/driveType"))
target.v (this.ParseDriveType (this.c ()));
if (await ((DriveClientBase) this).N (itemId, "/quota/used"))
target.H (((DriveClientBase) this).W ());
}

private async Task
LoadRemoteItemsAsync ()
{
TextBuffer requestBuilder = new TextBuffer ();
this.J ("/json/value");
int count = this.p ();
for (int index = 1; index <= count; index++)
{
DriveItemRecord item = new DriveItemRecord ();
// When isConnected, the nested remoteItem of each element is read, so index 2 gives
// /json/value/[2]/remoteItem.
requestBuilder.O ((this.isConnected) ? "/json/value/[%d]/remoteItem" : "/json/value/[%d]", index);
await this.ItemDetailLoader (requestBuilder.x (), item);
this.AddDriveEntry (item);
this.FireResourceList (item.r (), item.c (), item.FF (), item.E (), item.FT (), item.U (), item.p (), item.FO (), item.v (), item.n ());
}
}
}
}
