/*
 * Turns a parsed list-response document into records and events. ParseBlobListResponseAsync walks
 * the children of /EnumerationResults/Blobs. For each Blob child it builds a ReportState from
 * optional property paths, adds it to blobItems, fires FireBlobList and may report metadata. For
 * each BlobPrefix child it fires FirePrefixList and may add the name to segments.
 * ParseBlockListResponseAsync refills blockList through ExecuteRequestAsync, committed blocks
 * first and then uncommitted. Every select moves the shared current node, so each read has to
 * follow its own select.
 */
using System;
using System.Threading.Tasks;

namespace CloudStorage {
	internal partial class BlobClient : StorageClientBase, IComponentHost, IEventSource, IStorageClient {
		private async Task ParseBlobListResponseAsync() {
			UrlBuilder nameBuilder = new UrlBuilder();
			// If the attribute read returns false, containerName2 is used as the container name
			// for every item.
			if (!(await ReadAttributeAsync("/EnumerationResults", "ContainerName", nameBuilder))) {
				nameBuilder.AppendText(containerName2);
			}
			SelectPath("/EnumerationResults/Blobs");
			int count = GetChildCount();
			UrlBuilder itemPath = new UrlBuilder();
			// Children are indexed from 1 to count inclusive, so a count of zero parses nothing.
			for (int index = 1; index <= count; index++) {
				I("/EnumerationResults/Blobs", index);
				if (s("Blob", g()) == 0) {
					// The item's path is saved before any TrySelectAsync call moves the selection,
					// and every property below is looked up relative to it.
					itemPath.SetText(((StorageClientBase)this).GetCurrentPath());
					ReportState item = new ReportState();
					item.SetNotes(nameBuilder.GetText());
					// Each property is optional. When TrySelectAsync returns false the setter is
					// skipped and that field keeps its ReportState default.
					if (await TrySelectAsync(itemPath.GetText(), "/Properties/AccessTier")) {
						item.SetTitle(O());
					}
					if (await TrySelectAsync(itemPath.GetText(), "/Properties/AccessTierChangeTime")) {
						item.SetDescription(O());
					}
					if (await TrySelectAsync(itemPath.GetText(), "/Properties/AccessTierInferred")) {
						item.SetActive(((StorageClientBase)this).ReadBool());
					}
					if (await TrySelectAsync(itemPath.GetText(), "/Properties/ArchiveStatus")) {
						item.SetCategory(O());
					}
					if (await TrySelectAsync(itemPath.GetText(), "/Properties/Cache-Control")) {
						item.SetLabel(O());
					}
					if (await TrySelectAsync(itemPath.GetText(), "/Properties/Content-Disposition")) {
						item.SetSource(O());
					}
					if (await TrySelectAsync(itemPath.GetText(), "/Properties/Content-Encoding")) {
						item.SetTarget(O());
					}
					if (await TrySelectAsync(itemPath.GetText(), "/Properties/Content-Language")) {
						item.SetOwner(O());
					}
					if (await TrySelectAsync(itemPath.GetText(), "/Properties/Content-Length")) {
						item.SetTimestamp(((StorageClientBase)this).ReadLong());
					}
					if (await TrySelectAsync(itemPath.GetText(), "/Properties/Content-MD5")) {
						item.SetLocation(O());
					}
					if (await TrySelectAsync(itemPath.GetText(), "/Properties/Content-Type")) {
						item.SetReference(O());
					}
					if (await TrySelectAsync(itemPath.GetText(), "/Properties/Creation-Time")) {
						item.SetSummary(O());
					}
					if (await TrySelectAsync(itemPath.GetText(), "/Properties/Etag")) {
						item.SetTag(O());
					}
					if (await TrySelectAsync(itemPath.GetText(), "/Properties/LeaseStatus")) {
						// LeaseStatus and LeaseDuration become booleans that are set only when s
						// returns 0 for the given literal.
						item.SetDeleted(s("locked", O()) == 0);
					}
					if (await TrySelectAsync(itemPath.GetText(), "/Properties/LeaseDuration")) {
						item.SetHidden(s("infinite", O()) == 0);
					}
					if (await TrySelectAsync(itemPath.GetText(), "/Properties/LeaseState")) {
						item.SetPriority(ParseLeaseState(O()));
					}
					if (await TrySelectAsync(itemPath.GetText(), "/Properties/RemainingRetentionDays")) {
						item.SetRank(((StorageClientBase)this).ReadInt());
					}
					if (await TrySelectAsync(itemPath.GetText(), "/Properties/Last-Modified")) {
						// Last-Modified is passed to EncodeMetadataValue together with the HTTP
						// date pattern and dateFormat.
						item.SetPath(EncodeMetadataValue(O(), "ddd, dd MMM yyyy HH':'mm':'ss 'GMT'", dateFormat));
					}
					if (await TrySelectAsync(itemPath.GetText(), "/Name")) {
						item.SetCode(O());
					}
					if (await TrySelectAsync(itemPath.GetText(), "/Properties/x-ms-blob-sequence-number")) {
						item.SetDuration(((StorageClientBase)this).ReadLong());
					}
					if (await TrySelectAsync(itemPath.GetText(), "/Snapshot")) {
						item.SetUri(O());
					}
					if (await TrySelectAsync(itemPath.GetText(), "/Deleted")) {
						item.SetLocked(((StorageClientBase)this).ReadBool());
					}
					if (await TrySelectAsync(itemPath.GetText(), "/Properties/DeletedTime")) {
						item.SetVersion(O());
					}
					if (await TrySelectAsync(itemPath.GetText(), "/Properties/BlobType")) {
						item.SetLevel(ParseBlobType(O()));
					}
					if (await TrySelectAsync(itemPath.GetText(), "/Properties/ResourceType")) {
						item.SetComment(O());
					}
					blobItems.Add(item);
					// The event fires after the item has been added, so handlers already find it
					// in blobItems.
					FireBlobList(item.GetCode(), item.GetNotes(), item.GetLevel(), item.GetUri(), item.GetTimestamp(), item.GetReference(), item.GetSummary(), item.GetPath(), item.GetTag(), item.IsLocked(), item.IsDeleted(), item.GetPriority());
					bool includeMetadata = isRecursive;
					// Metadata is read only when isRecursive is set. The && short-circuits, so
					// TrySelectAsync is not called otherwise, and GetChildCount counts the
					// selected Metadata node.
					if ((includeMetadata && await TrySelectAsync(itemPath.GetText(), "/Metadata")) && GetChildCount() > 0) {
						// itemPath is reused for the Metadata node path. All of this item's
						// property reads are already finished at this point.
						itemPath.SetText(((StorageClientBase)this).GetCurrentPath());
						int metadataCount = GetChildCount();
						for (int metadataIndex = 1; metadataIndex <= metadataCount; metadataIndex++) {
							I(itemPath.GetText(), metadataIndex);
							// Only children for which s returns nonzero against
							// "x-ms-invalid-name" are reported.
							if (s("x-ms-invalid-name", g()) != 0) {
								FireMetadataList(item.GetNotes(), item.GetCode(), item.GetUri(), g(), O());
							}
						}
					}
				} else if (s("BlobPrefix", g()) == 0) {
					SelectChildPath("/EnumerationResults/Blobs", index, "/Name");
					// Prefix names are collected into segments only when autoRetry is set, but
					// FirePrefixList fires either way.
					if (autoRetry) {
						segments.AddSegment(O());
					}
					FirePrefixList(O());
				}
			}
		}

		private async Task ParseBlockListResponseAsync() {
			// Clearing first keeps repeated parses from piling up entries in blockList.
			blockList.Clear();
			// Committed blocks are read with state 0, then uncommitted with state 1, and this
			// order fixes their order in blockList.
			await ExecuteRequestAsync("/BlockList/CommittedBlocks", 0);
			await ExecuteRequestAsync("/BlockList/UncommittedBlocks", 1);
		}

		private async Task ExecuteRequestAsync(string path, int blockState) {
			// If the section is absent, nothing is added and no events fire.
			if (await ((StorageClientBase)this).SelectNodeAsync(path)) {
				int count = GetChildCount();
				for (int index = 1; index <= count; index++) {
					RetryState block = new RetryState();
					SelectChildPath(path, index, "/Name");
					// When encodeBlockIds is set, the name text is passed through blockIdDecoder
					// before it is stored.
					if (encodeBlockIds) {
						blockIdDecoder.SetText(O());
						blockIdDecoder.Decode();
						block.SetValue(blockIdDecoder.GetText());
					} else {
						block.SetValue(O());
					}
					SelectChildPath(path, index, "/Size");
					// The block's Size goes into SetAttempt and the state passed by the caller
					// goes into SetLimit.
					block.SetAttempt(((StorageClientBase)this).ReadInt());
					block.SetLimit(blockState);
					blockList.Add(block);
					FireBlockList(block.GetValue(), block.GetLimit(), block.GetAttempt());
				}
			}
		}
	}
}
