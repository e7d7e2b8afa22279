/*
 * A sealed StorageSessionBase session that, as an ILinodeTransferListener owner, receives
 * LinodeStorageCore fragment and part events.
 */
namespace CloudStorage
{
	internal sealed class LegacyStorageClient : StorageSessionBase<StorageBucket, StorageItem, StorageTransfer>, ILinodeTransferListener, IStorageSession, IFileOperations2, IBoxRequestHandler, IBoxSessionEvents
	{
		public LegacyStorageClient(ChangeListener listener) : base(listener)
		{
		}
	}
}
