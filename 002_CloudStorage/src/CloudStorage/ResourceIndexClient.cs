using System;
using System.Threading.Tasks;

namespace CloudStorage
{
    /// <summary>
    /// Client that keeps a selected drive index; -1 means no drive has been chosen, so calls fall
    /// back to resolving the path directly.
    /// </summary>
    sealed class ResourceIndexClient : DriveClient2
    {
        private DirectorySyncer syncer;
        private int resourceIndex;

        public ResourceIndexClient(object ad, object af, DirectorySyncer ai) : base(ad, af)
        {
            syncer = ai;
            resourceIndex = -1;
        }

        private async Task<string> CallBaseProcessRequestAsync(CommandRequest ad)
        {
            return await base.ExecuteRequestAsync(ad);
        }

        protected internal override async Task<string> ExecuteRequestAsync(CommandRequest ad)
        {
            // Only the "OneDriveResourceIndex" command is handled here; all other commands go to
            // the base client.
            if (ad.F("OneDriveResourceIndex"))
            {
                // A query returns the current index as text, so an unset index reads back as "-1".
                if (ad.H())
                {
                    return resourceIndex.ToString() ?? "";
                }
                // The value is stored without a range check; RefreshIndexAsync ignores it unless
                // it falls within the current drive entry count.
                resourceIndex = ad.L();
                return "";
            }
            else
            {
                return await CallBaseProcessRequestAsync(ad);
            }
        }

        public async Task PrepareResourceAsync(string ad)
        {
            this.SetRemotePath(ad);
            await this.CP();
        }

        public async Task RefreshIndexAsync(string ad)
        {
            DriveItemRecord qrVar = new DriveItemRecord();

            try
            {
                // The stored index is used only while connected and in range; otherwise the path
                // is resolved and becomes the sole drive entry.
                if (this.IsConnected() && resourceIndex >= 0 && resourceIndex < this.GetDriveEntryCount())
                {
                    var xe = this.GetDriveEntry(resourceIndex);
                    this.SetDriveId(xe.S());
                    this.SetRemoteId(xe.r());
                }
                else
                {
                    await this.x("", ad, "", qrVar);
                    this.GetDriveEntries().Clear();
                    this.GetDriveEntries().Add(qrVar);
                }
            }
            finally
            {
                qrVar = null;
            }

            this.SetRemotePath(ad);
            await this.Cu();

            // Drive and remote ids are cleared after the refresh so later calls do not reuse this
            // item's target.
            this.SetDriveId("");
            this.SetRemoteId("");
        }

        /// <summary>
        /// Returns false only on ApiException; other exceptions still propagate to the caller.
        /// </summary>
        public async Task<bool> TryLoadAsync(string ad)
        {
            DriveItemRecord qrVar = new DriveItemRecord();

            try
            {
                await this.x("", ad, "", qrVar);
                return true;
            }
            catch (ApiException)
            {
            }

            return false;
        }

        public async Task DrainQueueAsync(string ad)
        {
            this.SetRemotePath(ad);

            // Cx runs at least once and repeats while W on the upload URL stays positive.
            do
            {
                await this.Cx();
            } while (((ComponentCore)this).W(this.GetUploadUrl()) > 0);
        }

        public async Task FetchResourceAsync(string ad, string af)
        {
            this.SetRemotePath(ad);
            await this.jE(af);
        }

        public async Task WaitForSetupAsync(string ad)
        {
            await this.PrepareResourceAsync(ad);
        }

        public async Task IndexAndSyncAsync(string ad, string af)
        {
            DriveItemRecord qrVar = new DriveItemRecord();
            await this.x("", ad, "", qrVar);
            qrVar.cJ(af);
            this.GetDriveEntries().Clear();
            this.GetDriveEntries().Add(qrVar);
            this.SetRemotePath(ad);
            await CS();
            qrVar = null;
        }

        public async Task ConfigureAsync(string ad, string af)
        {
            this.SetRemotePath(ad);
            this.T(true);
            await this.jx(af);
        }

        public async Task MergeIndexAsync(string ad, string af)
        {
            DriveItemRecord qrVar = new DriveItemRecord();
            DriveItemRecord qrVar2 = new DriveItemRecord();
            TextBuffer hYaVar = new TextBuffer();
            TextBuffer hYaVar2 = new TextBuffer();
            // J splits af into two buffers; the first is resolved as a path for the target item
            // and the second is passed to the merge call.
            ComponentSettings.J(af, hYaVar, hYaVar2, true);
            await this.x("", ad, "", qrVar);
            await this.x("", hYaVar.x(), "", qrVar2);
            this.SetRemotePath(ad);
            // The remote id is set to the source item only for the merge call, then reset to
            // empty.
            this.SetRemoteId(qrVar.r());
            await this.x(qrVar2.r(), hYaVar2.x());
            this.SetRemoteId("");
            qrVar = null;
            qrVar2 = null;
            hYaVar = null;
            hYaVar2 = null;
        }
    }

}
