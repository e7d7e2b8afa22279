/*
 * Implements item operations of a drive client against Microsoft Graph endpoints: resolving and
 * creating items, copying or moving them, downloading content, loading item details, and listing
 * site and group ids. Most request methods build a relative path in a TextBuffer, add query
 * options or a JSON body through ebf, and send it with M or T. Per-request headers are swapped in
 * and put back in a finally block, so they do not carry over to later calls even when a request
 * throws. The listing methods follow @odata.nextLink pages until none is returned.
 */
#pragma warning disable
using System;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
namespace CloudStorage
{
		internal partial class DriveClient2 : DriveClientBase, IDriveListener, IEventSource, IStorageClient
		{
			/// <summary>
			/// Needs a selected resource and looks up the entry by remoteId or remotePath; when
			/// nothing matches it throws ApiException 604, naming "id" in the message when
			/// remoteId.F() is positive and "path" otherwise.
			/// </summary>
			private async global::System.Threading.Tasks.Task ResolveItem()
			{
				RequireResourceSelected();
				
				ResourceInfo item = FindDriveEntry(remoteId.x(), remotePath.x());
				
				if (item == null)
				{
					TextBuffer message = new TextBuffer();
					
					message.E("Could not find an item in the Resource");
					message.x("s collection property");
					message.k(" with the specified resource %s.", ((remoteId.F() > 0) ? "id" : "path"));
					
					throw new ApiException(604, message.x());
				}
				
				// The FT() check below runs only after UpdateItem has finished with this same
				// item.
				await UpdateItem(item);
				
				if (item.FT() == 0)
				{
					ResourceInfo payload = new ResourceInfo();
					
					// Only when FT() is 0 is a fresh ResourceInfo filled from the "/json" response
					// and sent back through UploadContent with false, whereas CreateItem passes
					// true.
					await ItemDetailLoader("/json", payload);
					await UploadContent(payload, false);
				}
			}

			/// <summary>
			/// Rejects a missing fileName through oP, uploads a new item carrying that name, then
			/// returns the value read at "/json/id" of the upload response.
			/// </summary>
			private async global::System.Threading.Tasks.Task<string> CreateItem(string fileName)
			{
				oP(fileName, "FileName must be specified when calling this method.");
				
				ResourceInfo item = new ResourceInfo();
				
				item.cJ(fileName);
				
				await this.UploadContent(item, true);
				this.J("/json/id");
				
				return c();
			}

			private async global::System.Threading.Tasks.Task CopyOrMoveItem(string parentId, string itemName, bool copy)
			{
				TextBuffer path = new TextBuffer();
				TextBuffer headers = new TextBuffer();
				TextBuffer savedHeaders = new TextBuffer();
				
				savedHeaders.E(this.mz());
				
				if (copy)
				{
					headers.E(mz());
					
					// CRLF is appended before the Prefer line only when headers exist and the mx
					// check on CRLF fails, so the Prefer header starts on its own line.
					if ((headers.F() > 0) && (!headers.mx("\r\n")))
					{
						headers.x("\r\n");
					}
			
					headers.x("Prefer: respond-async\r\n");
				}
				
				this.BuildSelectedItemPath(copy ? "copy": "", "", path);
				this.SetConflictBehavior();
				this.v();
				
				await ebf.pY();
				
				await ebf.J("@microsoft.graph.conflictBehavior", conflictBehavior.x(), 2);
				
				if (copy) await ((DriveClientBase)this).n("name", itemName, 2);
				
				if (W(parentId) > 0)
				{
					TextBuffer savedDriveId = new TextBuffer();
					TextBuffer parentRef = new TextBuffer();

					parentRef.E(parentId);

					await ebf.r("parentReference");
					await ebf.pY();

					// For a copy, errorMessage holds a target drive id here: it goes into
					// parentReference, and driveId is switched to it so ResolveRootId works
					// against that drive; the finally block restores driveId even if resolution
					// throws.
					if ((copy) && (errorMessage.F() > 0))
					{
						await ebf.J("driveId", errorMessage.x(), 2);

						savedDriveId.E(driveId.x());

						driveId.E(errorMessage.x());
					}

					try
					{
						await ResolveRootId(parentRef);
					}
					finally
					{
						if((copy) && (errorMessage.F() > 0)) driveId.E(savedDriveId.x());
					}

					await ebf.J("id", parentRef.x(), 2);
					await ebf.pD();
				}

				// Closes the outer body object; the parentReference object was already closed
				// inside the branch.
				await ebf.pD();

				try
				{
					// For a move, the headers buffer stays empty; the saved caller headers come
					// back whatever M does.
					Jb(headers.x());
			
					await M(path.x(), copy ? 2 : 7, ebf.J());
				}
				finally
				{
					Jb(savedHeaders.x());
				}

				if(copy)
				{
					// The asynchronous copy reply carries its status monitor URL in the Location
					// header, kept in refreshToken; without it the call fails with ApiException
					// 600.
					refreshToken.E(FZ("Location"));
					
					if(refreshToken.F() == 0) throw new ApiException(600, "Server did not return copy status monitor URL.");
				}
			}

			private async global::System.Threading.Tasks.Task DownloadContent(long size)
			{
				TextBuffer path = new TextBuffer();
				TextBuffer headers = new TextBuffer();
				TextBuffer savedHeaders = new TextBuffer();
				TextBuffer range = new TextBuffer();
				
				try
				{
					this.BuildSelectedItemPath("content", "", path);
					
					this.Fp(true);
					
					// The caller's headers are kept so the finally block puts them back.
					savedHeaders.E(this.mz());
					// A Range header built by FV is sent only when m is positive or iew is set;
					// otherwise the request carries the caller's headers unchanged.
					if ((this.m > 0L) || (this.iew.F() > 0))
					{
						headers.E(this.mz());
					
						if ((headers.F() > 0) && (!headers.mx("\r\n")))
						{
							headers.x("\r\n");
						}
					
						this.FV(range);

						headers.x("Range: ");
						headers.O(range.O());
						headers.x("\r\n");
					
						this.Jb(headers.x());
					}
					
					this.J(true, size);

					await this.T(path.x(), 1, "", false);
				}
				finally
				{
					this.Jb(savedHeaders.x());
						
					this.wi();
				}
				
				// The body in contentBytes is handed to B only after headers are restored and wi
				// has run.
				await B(contentBytes, true);
			}

			private async global::System.Threading.Tasks.Task LoadItem(string prefix, string filter, string fields, ResourceInfo item)
			{
				await this.LoadItemDetails(prefix, filter, fields, false, false, item);
			}

			/// <summary>
			/// includeVersions appends "/versions" to the built path and expandListItem adds
			/// expand=listItem; the response is then read from "/json" into item.
			/// </summary>
			private async global::System.Threading.Tasks.Task LoadItemDetails(string prefix, string filter, string fields, bool includeVersions, bool expandListItem, ResourceInfo item)
			{
				TextBuffer path = new TextBuffer();
				this.BuildItemPath("", prefix, filter, fields, "", path);
				
				if (includeVersions) path.x("/versions");
				
				if (expandListItem) this.oQ("expand", "listItem");
				
				await this.M(path.x(), 1, "");
				await this.ItemDetailLoader("/json", item);
			}

			/// <summary>
			/// With siteIdentifier set the request lists that site's subsites; otherwise it
			/// searches /sites with an empty term. Only ids are selected.
			/// </summary>
			private async global::System.Threading.Tasks.Task ListSites(TextBuffer result)
			{
				TextBuffer path = new TextBuffer();
				JsonWriter ids = new JsonWriter();
				
				path.E("/sites");
				
				if (siteIdentifier.F() > 0)
				{
					path.k("/%s/sites", siteIdentifier.x());
				}
				else
				{
					this.oQ("search", "");
				}
				
				this.oQ("$select", "id");
				
				await M(path.x(), 1, "");
				
				J("/json/value");
				
				int count = this.p();

				while (count > 0)
				{
				
					for (int i = 1; i <= count; i++)
					{
						Q("/json/value", i, "/id");
						
						ids.ed(c());
					}

					if(await I("/json/@odata.nextLink", path))
					{
						useCustomBase=suppressQueryBuild=true;
						await M(path.x(), 1, "");
					
						count = this.p();
					}
					else
					{
						count=0;
					}
				}
				
				W(ids, ";", result);
			}

			/// <summary>
			/// Reads memberOf for userPrincipal, or for /me when none is set, selecting only ids.
			/// </summary>
			private async global::System.Threading.Tasks.Task ListGroups(TextBuffer result)
			{
				TextBuffer path = new TextBuffer();
				JsonWriter groupIds = new JsonWriter();
				
				if (userPrincipal.F() > 0)
				{
					path.O("/users/%s/memberOf", userPrincipal.x());
				}
				else
				{
					path.E("/me/memberOf");
				}
				
				this.oQ("$select", "id");
				
				await M(path.x(), 1, "");
				
				J("/json/value");
				
				int count = this.p();

				while (count > 0)
				{
				
					for (int i = 1; i <= count; i++)
					{
						Q("/json/value", i, "/@odata.type");
						
						// memberOf can also return roles and other directory objects, so only
						// entries whose @odata.type matches the group type have their ids kept.
						if (s("#microsoft.graph.group", c()) == 0)
						{
							Q("/json/value", i, "/id");
							
							groupIds.ed(c());
						}
					}

					if(await I("/json/@odata.nextLink", path))
					{
						useCustomBase=suppressQueryBuild=true;
						await M(path.x(), 1, "");
					
						count = this.p();
					}
					else
					{
						count=0;
					}
				}
				
				W(groupIds, ";", result);
			}
		}
}
