/*
 * Handles a Box storage client's configuration properties through one get/set dispatcher, builds
 * the JSON body for a copy request, rebuilds request URLs from query pairs, resets session flags
 * and relays events to an attached sink. In ConfigAsync, when `k.H()` is true the current value is
 * returned as a string; otherwise the supplied value is stored and an empty string is returned.
 * Names it does not match go to `dmk` if that object claims them, and otherwise to the base
 * `ExecuteRequestAsync`. ResumeAsync sets `isResumed`, and AppendQueryParameters reads that flag
 * to decide whether `resources` are copied into the query.
 */
using System;

namespace CloudStorage {
	internal partial class BoxApiClient : DriveClientBase, IFileSource, IEventSource, IStorageClient {

        private System.Threading.Tasks.Task AuthenticateAsync() { return base.ConnectAsync(); }

        /// <summary>
        /// `B` runs only after the base connection task has completed, because the call is awaited
        /// first.
        /// </summary>
        private async System.Threading.Tasks.Task RunAuthenticationAsync() {
			await AuthenticateAsync();
			this.B();
		}

        private System.Threading.Tasks.Task<string> GetPropertyAsync(CommandRequest c) { return base.ExecuteRequestAsync(c); }

        /// <summary>
        /// Names are tested in order with `k.F`, so the first matching branch wins. Boolean
        /// properties are formatted as the literal strings "True" and "False".
        /// </summary>
        private async System.Threading.Tasks.Task<string> ConfigAsync(CommandRequest k) {
			String return_value;
			// This branch only handles reads, so a write of this name falls through to the later
			// branches and ends at `dmk` or the base request.
			if (k.F("AccountMaxFileSize") && k.H()) {
				return_value = dlp.A().ToString();
			}
			else if (k.F("ClientCreatedTime")) {
				if (k.H())
					return_value = dmg.x();
				else
				{
					dmg.E(k.U());
					return "";
				}
			}
			else if (k.F("ClientModifiedTime")) {
				if (k.H())
					return_value = u.x();
				else
				{
					u.E(k.U());
					return "";
				}
			}
			else if (k.F("CreateLinkAccess")) {
				if (k.H())
					return_value = F().ToString();
				else
				{
					S(k.L());
					return "";
				}
			}
			else if (k.F("CreateLinkAllowDownloads")) {
				if (k.H())
					return_value = dlv?"True":"False";
				else
				{
					dlv = k.J();
					return "";
				}
			}
			else if (k.F("CreateLinkExpiration")) {
				if (k.H())
					return_value = dlw.x();
				else
				{
					dlw.E(k.U());
					return "";
				}
			}
			else if (k.F("CreateLinkPassword")) {
				if (k.H())
					return_value = o.x();
				else
				{
					o.E(k.U());
					return "";
				}
			}
			else if (k.F("DefaultAccountFields")) {
				if (k.H())
					return_value = Y.x();
				else
				{
					Y.E(k.U());
					return "";
				}
			}
			else if (k.F("DefaultResourceFields")) {
				if (k.H())
					return_value = dlx.x();
				else
				{
					dlx.E(k.U());
					return "";
				}
			}
			else if (k.F("HashSimpleUploads")) {
				if (k.H())
					return_value = dly?"True":"False";
				else
				{
					dly = k.J();
					return "";
				}
			}
			else if (k.F("MaxResults")) {
				if (k.H())
					return_value = M().ToString();
				else
				{
					D(k.L());
					return "";
				}
			}
			else if (k.F("MaxSearchResults")) {
				if (k.H())
					return_value = J().ToString();
				else
				{
					F(k.L());
					return "";
				}
			}
			else if (k.F("MetadataUpdateOrder")) {
				if (k.H())
					return_value = C.x();
				else
				{
					C.E(k.U());
					return "";
				}
			}
			else if (k.F("ResourceClientCreatedTime") && k.H()) {
				// Each Resource* branch is read-only and takes its index from `k.F()`. With three
				// entries in `dls`, an index of 3 or -1 throws ApiException 605 before the entry
				// is cast to MetadataSink.
				int resourceIndex = k.F();
				if(resourceIndex < 0 || resourceIndex >= dls.Count) { throw new ApiException(605, "Invalid index."); }
				return_value = ((MetadataSink)dls[resourceIndex]).dt();
			}
			else if (k.F("ResourceClientModifiedTime") && k.H()) {
				int resourceIndex = k.F();
				if(resourceIndex < 0 || resourceIndex >= dls.Count) { throw new ApiException(605, "Invalid index."); }
				return_value = ((MetadataSink)dls[resourceIndex]).ds();
			}
			else if (k.F("ResourceExpirationTime") && k.H()) {
				int resourceIndex = k.F();
				if(resourceIndex < 0 || resourceIndex >= dls.Count) { throw new ApiException(605, "Invalid index."); }
				return_value = ((MetadataSink)dls[resourceIndex]).dK();
			}
			else if (k.F("ResourcePurgeTime") && k.H()) {
				int resourceIndex = k.F();
				if(resourceIndex < 0 || resourceIndex >= dls.Count) { throw new ApiException(605, "Invalid index."); }
				return_value = ((MetadataSink)dls[resourceIndex]).id();
			}
			else if (k.F("ResourceSharedLinkCanDownload") && k.H()) {
				int resourceIndex = k.F();
				if(resourceIndex < 0 || resourceIndex >= dls.Count) { throw new ApiException(605, "Invalid index."); }
				return_value = ((MetadataSink)dls[resourceIndex]).iR()?"True":"False";
			}
			else if (k.F("ResourceSharedLinkDownloadURL") && k.H()) {
				int resourceIndex = k.F();
				if(resourceIndex < 0 || resourceIndex >= dls.Count) { throw new ApiException(605, "Invalid index."); }
				return_value = ((MetadataSink)dls[resourceIndex]).iG();
			}
			else if (k.F("ResourceSharedLinkExpiration") && k.H()) {
				int resourceIndex = k.F();
				if(resourceIndex < 0 || resourceIndex >= dls.Count) { throw new ApiException(605, "Invalid index."); }
				return_value = ((MetadataSink)dls[resourceIndex]).iC();
			}
			else if (k.F("RetryAfter")) {
				if (k.H())
					return_value = dmd.x();
				else
				{
					dmd.E(k.U());
					return "";
				}
			}
			else if (k.F("ThumbnailFormat")) {
				if (k.H())
					return_value = CC().ToString();
				else
				{
					p(k.L());
					return "";
				}
			}
			else if (k.F("ThumbnailSize")) {
				if (k.H())
					return_value = Cw().ToString();
				else
				{
					z(k.L());
					return "";
				}
			}
			else if (k.F("UploadExpDate") && k.H()) {
				return_value = h.x();
			}
			else if (k.F("UploadFragmentSize") || k.F("FragmentSize")) {
				if (k.H())
					return_value = iet.ToString();
				else
					return "";
			}
			else if (k.F("UploadTempFile")) {
				if (k.H())
					return_value = dmo.x();
				else
				{
					dmo.E(k.U());
					return "";
				}
			}
			else if (k.F("VersionId")) {
				if (k.H())
					return_value = dmh.x();
				else
				{
					dmh.E(k.U());
					return "";
				}
			}
			else if (this.dmk != null && this.dmk.HandlesProperty(k)) {
				return_value = await this.dmk.GetPropertyAsync(k);
			}
			else if (k.F("LogLevel")) {
				if (k.H()) {
					return_value = await GetPropertyAsync(k);
				}
				else {
					await dmk.GetPropertyAsync(k);
					return_value = await GetPropertyAsync(k);
				}
			}
			else {
				return_value = await GetPropertyAsync(k);
			}

			return return_value;
		}

        private async System.Threading.Tasks.Task ResumeAsync() {
			// `oP` rejects the call with the given message unless the resume URL in `dmc` is set.
			oP(dmc.x(), "ResumeURL must be set before calling this method.");
			// The flag is set before the resumed request so that query building skips re-adding
			// `resources`.
			isResumed = true;
			await T(dmc.x(), 6, "", false);
			// After the request, the resume URL and upload expiration are cleared, the counter `m`
			// is zeroed and `iet` is set to -1, so a later read of the fragment size returns "-1".
			dmc.T();
			h.T();
			((ComponentSettings)this).m = 0L;
			iet = -1;
		}

        private async System.Threading.Tasks.Task ProcessListAsync(string sourceId, string destinationId) {
			// The whole `resources` list and both ids are handed to `I` with `false`.
			I(resources, sourceId, destinationId, false);
		}

        private void SetCurrentFolder(string X) { base.jQ(X); }

        private async System.Threading.Tasks.Task RefreshTokenAsync() {
			// The refresh is awaited before `dmk.r()` is read, so the current folder is set from
			// the refreshed state.
			await dmk.M(true);
			SetCurrentFolder(dmk.r());
		}

        private async System.Threading.Tasks.Task<string> CopyResourceAsync(string resourceId, string parentId, string name) {
			// Both ids are checked through `k` before any body text is written, with different
			// flag combinations for each.
			k("ResourceId", resourceId, true, true, false);
			k("ParentId", parentId, false, true, true);
			TextBuffer requestBody = new TextBuffer();

			// `hasVersion` is computed once and used both for the version field and for resolving
			// the returned id.
			bool hasVersion = this.RX(resourceId);

			// Copy the source.
			N("/copy", resourceId, requestBody);
			v();
			await ebf.pY();

			await n("name", name, 2);

			// Set the destination parent, or the root folder when it is unknown.
			await ebf.r("parent");
			await ebf.pY();
			// A parent id for which `W` returns 0 or less is replaced by "d:0".
			await c("id", RI(((ComponentCore)this).W(parentId) > 0 ? parentId : "d:0"));
			await ebf.pD();

			// If a version was requested, set the version id.
			await n("version", (hasVersion ? dmh.x() : ""), 2);
			await ebf.pD();

			// The accumulated body text is sent, and the result is then resolved from
			// `hasVersion`.
			await M(requestBody.x(), 2, ebf.J());
			String rUrl = await ResolveResourceIdAsync(hasVersion);
			return rUrl;
		}

        /// <summary>
        /// The query string of `ad` is parsed into name/value pairs, and the URL is then rewritten
        /// with every pair in `ifg`.
        /// </summary>
        private void AppendQueryParameters(string ad, TextBuffer af) {
			af.E(ad);

			af.H();
			// On a resumed request the stored `resources` pairs are not added again.
			if (!isResumed) {
				for (int ai = 0; ai < this.resources.Count; ai++) {
					NameValuePair hn = (NameValuePair)this.resources[ai];
					this.oQ(hn.F(), hn.E());
				}
			}

			//This request may have a query string, in which case
			//it is split into its parameters.
			int al = af.mF('?');
			// The text after '?' is split on '&', and `af` is truncated at the '?' so the query
			// can be rebuilt.
			if (al > -1) {
				JsonWriter at = new JsonWriter();
				this.q(af.mQ(al + 1), "&", at);
				af.U(0, al);
				TextBuffer bv = new TextBuffer();
				TextBuffer by = new TextBuffer();
				for (int db = 0; db < at.x(); db++) {
					bv.E(at.eh(db));
					int dd = bv.mF('=');
					// For "a=b", `dd` is 1, so the name ends before '=' and the value starts at
					// index 2. A piece "=x" has `dd` 0 and is skipped. A trailing "a=" or a bare
					// "a" produces an empty value.
					if (dd < 0 || dd >= (bv.F() - 1)) {
						if (dd == 0) continue;
						if (dd > 0) bv.U(0, dd);
						by.T();
					} else if (dd > 0) {
						by.E(bv.mQ(dd + 1));
						bv.U(0, dd);
					} else continue;
					this.oQ(bv.x(), by.x());
				}
			}

			// '?' precedes the first pair and '&' precedes each later one, and every name and
			// value is written through `mU`.
			for (int de = 0; de < this.ifg.Count; de++) {
				NameValuePair di = (NameValuePair)this.ifg[de];
				af.L(de > 0 ? '&' : '?');
				af.mU(di.F());
				af.L('=');
				af.mU(di.E());
			}
		}

		/* Reset */
		protected internal override void da() {
			// A disposed instance is left untouched. Otherwise both flags are cleared before the
			// base reset runs.
			if (!isDisposed) {
				isActive = false;
				isResumed = false;

				base.da();
			}
		}

		/* Fragment Complete */
		public override void FireFragmentComplete(int lastFragmentNumber, int resourceType, bool[] resourceFlags) {

			// The event is dropped when no sink is attached, and the other Fire methods below
			// follow the same rule.
			if (eventSink != null)
				eventSink.FireFragmentComplete(lastFragmentNumber, resourceType, resourceFlags); 
		}

		/* Metadata List */
		public void FireMetadataList(
			string	_query,
			string	_resourceId,
			int		_resourceCount,
			string	_metadata,
			string	_name,
			string	_value) {

			if (eventSink != null)
				eventSink.FireMetadataList(_query, _resourceId, _resourceCount, _metadata, _name, _value); 
		}

		/* Resource List */
		public void FireResourceList (
			string	_query,
			string	_resourceId,
			string	_parentId,
			int		_resourceCount,
			string	_type,
			string	_path,
			long	_size,
			string	_clientCreated,
			string	_clientModified,
			string	_md5,
			bool	_shareable,
			string	_permalink) {

			if (eventSink != null)
				eventSink.FireResourceList(_query, _resourceId, _parentId, _resourceCount, _type, _path, _size, _clientCreated, _clientModified, _md5, _shareable, _permalink);
		}
	}
}
