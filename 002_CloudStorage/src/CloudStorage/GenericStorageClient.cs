/*
 * Fills in StorageConnectionBase for a generic service. The constructor passes 1 to the base and
 * builds three ResultList objects, which the Get overrides return unchanged on every call. New
 * elements come from plain constructors. Fragment and part events reach the owner only when the
 * owner is a GenericTransferListener.
 */
using System;

namespace CloudStorage
{
	internal sealed partial class GenericStorageClient : StorageConnectionBase<StorageBucket, StorageItem, StorageTransfer>
	{
		public GenericStorageClient(Object owner, Object settings) : base(owner, settings, 1)
		{
			i = new ResultList();
			F = new ResultList();
			Y = new ResultList();
			k = null;
			// Any other owner, null included, leaves k null, and both Fire overrides then do
			// nothing.
			if (owner is GenericTransferListener)
			{
				k = (GenericTransferListener) owner;
			}
		}
		
		protected internal override StorageBucket NewBucket()
		{
			return new StorageBucket();
		}
		
		protected internal override StorageItem NewItem()
		{
			return new StorageItem();
		}
		
		protected internal override StorageTransfer NewTransfer()
		{
			return new StorageTransfer();
		}
		
		protected internal override ResultList GetBuckets()
		{
			return i;
		}
		
		protected internal override ResultList GetItems()
		{
			return F;
		}
		
		protected internal override ResultList GetTransfers()
		{
			return Y;
		}
		
		protected internal override string GetConfigValue(RequestArgs request)
		{
			// The expression reduces to a plain OR. It throws 202 when request.F is true for any
			// of the six names, UseServerSideEncryption included, and every other name goes to the
			// base.
			if (!(!request.F("EnableTransferAcceleration") && !request.F("UseTransferAcceleration") && !request.F("StorageClass") && !request.F("ProductToken") && !request.F("UserToken")) || request.F("UseServerSideEncryption"))
			{
				throw new ApiException2(202, "Unknown config property name \"" + request.c() + "\".");
			}
			return base.GetConfigValue(request);
		}
		
		public override void FireFragmentComplete(int fragment, int fragmentCount, bool[] interrupt)
		{
			if (k != null)
			{
				k.FireFragmentComplete(fragment, fragmentCount, interrupt);
			}
		}
		
		public override void FirePartList(int partNumber, string partId, string eTag, long size, string lastModified, string uploadId, string info)
		{
			if (k != null)
			{
				k.FirePartList(partNumber, partId, eTag, size, lastModified, uploadId, info);
			}
		}
	}
}
