/*
 * Fills in StorageConnectionBase for Linode storage. The constructor passes 9 to the base and
 * builds three ResultList objects, which the Get overrides return unchanged on every call. New
 * elements come from plain constructors. Fragment and part events reach the owner only when the
 * owner is an ILinodeTransferListener.
 */
using System;

namespace CloudStorage
{
	internal partial class LinodeStorageCore : StorageConnectionBase<StorageBucket, StorageItem, StorageTransfer>
	{
		public LinodeStorageCore(Object owner, Object settings) : base(owner, settings, 9)
		{
			w = new ResultList();
			m = new ResultList();
			x = new ResultList();
			U = null;
			// Any other owner, null included, leaves U null, and both Fire overrides then do
			// nothing.
			if (owner is ILinodeTransferListener)
			{
				U = (ILinodeTransferListener) owner;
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
			return w;
		}
		
		protected internal override ResultList GetItems()
		{
			return m;
		}
		
		protected internal override ResultList GetTransfers()
		{
			return x;
		}
		
		protected internal override string GetConfigValue(RequestArgs request)
		{
			// The expression reduces to a plain OR. It throws 202 when request.F is true for any
			// of the five names, UseServerSideEncryption included, and every other name goes to
			// the base.
			if (!(!request.F("EnableTransferAcceleration") && !request.F("UseTransferAcceleration") && !request.F("ProductToken") && !request.F("UserToken")) || request.F("UseServerSideEncryption"))
			{
				throw new ApiException2(202, "Unknown config property name \"" + request.c() + "\".");
			}
			return base.GetConfigValue(request);
		}
		
		public override void FireFragmentComplete(int fragment, int fragmentCount, bool[] interrupt)
		{
			if (U != null)
			{
				U.FireFragmentComplete(fragment, fragmentCount, interrupt);
			}
		}
		
		public override void FirePartList(int partNumber, string partId, string eTag, long size, string lastModified, string uploadId, string info)
		{
			if (U != null)
			{
				U.FirePartList(partNumber, partId, eTag, size, lastModified, uploadId, info);
			}
		}
	}
}
