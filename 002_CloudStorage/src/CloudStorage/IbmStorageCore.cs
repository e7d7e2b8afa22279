/*
 * Fills in StorageConnectionBase for IBM storage. The constructor passes 7 to the base and builds
 * three ResultList objects, which the Get overrides return unchanged on every call. New elements
 * come from plain constructors. Fragment and part events reach the owner only when the owner is an
 * IbmTransferListener.
 */
using System;

namespace CloudStorage
{
	internal partial class IbmStorageCore : StorageConnectionBase<StorageBucket, StorageItem, StorageTransfer>
	{
		public IbmStorageCore(Object owner, Object settings) : base(owner, settings, 7)
		{
			k = new ResultList();
			B = new ResultList();
			w = new ResultList();
			s = null;
			// Any other owner, null included, leaves s null, and both Fire overrides then do
			// nothing.
			if (owner is IbmTransferListener)
			{
				s = (IbmTransferListener) owner;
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
			return k;
		}
		
		protected internal override ResultList GetItems()
		{
			return B;
		}
		
		protected internal override ResultList GetTransfers()
		{
			return w;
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
			if (s != null)
			{
				s.FireFragmentComplete(fragment, fragmentCount, interrupt);
			}
		}
		
		public override void FirePartList(int partNumber, string partId, string eTag, long size, string lastModified, string uploadId, string info)
		{
			if (s != null)
			{
				s.FirePartList(partNumber, partId, eTag, size, lastModified, uploadId, info);
			}
		}
	}
}
