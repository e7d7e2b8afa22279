/*
 * A sealed StorageSessionBase session that, as an IWasabiTransferListener owner, receives
 * WasabiStorageProvider fragment and part events.
 */
namespace CloudStorage
{
	internal sealed class StandardStorageClient : StorageSessionBase<StorageBucket, StorageItem, StorageTransfer>, IWasabiTransferListener, IStorageSession, IFileOperations2, IBoxRequestHandler, IBoxSessionEvents
	{
		public StandardStorageClient(ChangeListener listener) : base(listener)
		{
		}
	}
}
