/*
 * Extends StorageConnectionBase for Wasabi storage; the constructor passes 3 to the base. It holds
 * a rename-overwrite flag V and two compliance objects A and t, which ResetDefaults sets at
 * construction and again on Reset. V is read and written through the OverwriteOnRename config name
 * and decides whether CopyItem sends the Overwrite pair. LoadCompliance fills A or t from a
 * response, and SaveCompliance writes one of them into an XML body. Events go to the owner only
 * when it is an IWasabiTransferListener.
 */
using System;

namespace CloudStorage
{
	internal sealed partial class WasabiStorageProvider : StorageConnectionBase<StorageBucket, StorageItem, StorageTransfer>
	{
		public WasabiStorageProvider(Object owner, Object settings) : base(owner, settings, 3)
		{
			j = new ResultList();
			rzk = new ResultList();
			rzl = new ResultList();
			A = new BucketComplianceSettings();
			t = new ObjectComplianceSettings();
			u = null;
			if (owner is IWasabiTransferListener)
			{
				u = (IWasabiTransferListener) owner;
			}
			ResetDefaults();
		}
		
		private void ResetDefaults()
		{
			// V starts true, so copies send the Overwrite pair until OverwriteOnRename is set to
			// false.
			this.V = true;
			A.T();
			t.M();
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
			return j;
		}
		
		protected internal override ResultList GetItems()
		{
			return rzk;
		}
		
		protected internal override ResultList GetTransfers()
		{
			return rzl;
		}
		
		public BucketComplianceSettings GetBucketCompliance()
		{
			return A;
		}
		
		public void SetBucketCompliance(BucketComplianceSettings settings)
		{
			// Reset and LoadCompliance call T() on whatever object is held here.
			A = settings;
		}
		
		public ObjectComplianceSettings GetObjectCompliance()
		{
			return t;
		}
		
		public void SetObjectCompliance(ObjectComplianceSettings settings)
		{
			// Reset and LoadCompliance call M() on whatever object is held here.
			t = settings;
		}
		
		public override void Reset()
		{
			// The base reset runs first, then V is restored and T() and M() run on the compliance
			// objects currently held.
			base.Reset();
			ResetDefaults();
		}
		
		protected internal override string GetConfigValue(RequestArgs request)
		{
			if (request.F("OverwriteOnRename"))
			{
				if (request.H())
				{
					// bool.ToString gives "True" or "False", capitalised. A write takes
					// request.J() and returns an empty string.
					return this.V.ToString() + "";
				}
				this.V = request.J();
			}
			else
			{
				// Throws 202 when request.F is true for any of the six names; other names go to
				// the base.
				if (!(!request.F("EnableTransferAcceleration") && !request.F("UseTransferAcceleration") && !request.F("StorageClass") && !request.F("ProductToken") && !request.F("UserToken")) || request.F("UseServerSideEncryption"))
				{
					throw new ApiException2(202, "Unknown config property name \"" + request.c() + "\".");
				}
				return base.GetConfigValue(request);
			}
			return "";
		}
		
		public void AppendObject(string objectName)
		{
			qB();
			TextBuffer2 url = new TextBuffer2();
			this.D(base.h.A(), objectName, url);
			this.cD("append", "");
			p(url.A(), 5, rdx);
		}
		
		public void LoadCompliance(string objectName)
		{
			qB();
			TextBuffer2 url = new TextBuffer2();
			this.D(base.h.A(), objectName, url);
			this.cD("compliance", "");
			this.js(url.A(), 1, "");
			// The bucket root is tried first. When neither root matches, A and t are left as they
			// were.
			if (((FileClientBase) this).L("/BucketComplianceConfiguration"))
			{
				// T() runs before the child reads, so a field missing from the response keeps
				// whatever T() leaves rather than an earlier loaded value. RetentionDays is read
				// with U(), the others with I().
				A.T();
				if (base.y("/BucketComplianceConfiguration/Status"))
				{
					A.F(((FileClientBase) this).I());
				}
				if (base.y("/BucketComplianceConfiguration/LockTime"))
				{
					A.A(((FileClientBase) this).I());
				}
				if (base.y("/BucketComplianceConfiguration/IsLocked"))
				{
					A.p(((FileClientBase) this).I());
				}
				if (base.y("/BucketComplianceConfiguration/RetentionDays"))
				{
					A.T(((FileClientBase) this).U());
				}
				if (base.y("/BucketComplianceConfiguration/ConditionalHold"))
				{
					A.S(((FileClientBase) this).I());
				}
				if (base.y("/BucketComplianceConfiguration/DeleteAfterRetention"))
				{
					A.y(((FileClientBase) this).I());
				}
			}
			else if (((FileClientBase) this).L("/ObjectComplianceConfiguration"))
			{
				// M() likewise comes first. SHA256 is read here, but SaveCompliance never writes
				// it.
				t.M();
				if (base.y("/ObjectComplianceConfiguration/RetentionTime"))
				{
					t.A(((FileClientBase) this).I());
				}
				if (base.y("/ObjectComplianceConfiguration/ConditionalHold"))
				{
					t.r(((FileClientBase) this).I());
				}
				if (base.y("/ObjectComplianceConfiguration/LegalHold"))
				{
					t.E(((FileClientBase) this).I());
				}
				if (base.y("/ObjectComplianceConfiguration/SHA256"))
				{
					t.g(((FileClientBase) this).I());
				}
			}
		}
		
		public void CopyObjectToDestination(string bucketName, string destination)
		{
			TextBuffer2 url = new TextBuffer2();
			// This method uses bucketName directly with an empty object name. Unlike CopyItem, it
			// neither calls qB() nor adds the Overwrite pair.
			this.D(bucketName, "", url);
			W("Destination", destination);
			this.js(url.A(), 8, "");
		}
		
		public void CopyFolder(string sourceName, string destination)
		{
			CopyItem(sourceName, destination, true);
		}
		
		public void CopyObject(string sourceName, string destination)
		{
			CopyItem(sourceName, destination, false);
		}
		
		public void SaveCompliance(string objectName)
		{
			qB();
			TextBuffer2 url = new TextBuffer2();
			XmlBodyWriter writer = new XmlBodyWriter();
			this.D(base.h.A(), objectName, url);
			this.cD("compliance", "");
			writer.D(false);
			// A W(objectName) of 0 selects the bucket document; any other name selects the object
			// document.
			if (((StringHelper) this).W(objectName) == 0)
			{
				writer.I("BucketComplianceConfiguration");
				writer.E("Status", A.v());
				// When ty("disabled") is true, the element holds only Status.
				if (!writer.ty("disabled"))
				{
					writer.E("LockTime", A.k());
					// A value of -1 or lower is left out; 0 is still written.
					if (A.B() > -1)
					{
						writer.B("RetentionDays", A.B());
					}
					writer.E("ConditionalHold", A.O());
					writer.E("DeleteAfterRetention", A.D());
				}
				writer.J("BucketComplianceConfiguration");
			}
			else
			{
				writer.I("ObjectComplianceConfiguration");
				writer.E("RetentionTime", t.B());
				writer.E("ConditionalHold", t.H());
				writer.E("LegalHold", t.k());
				writer.J("ObjectComplianceConfiguration");
			}
			this.js(url.A(), 5, writer.A());
		}
		
		private void CopyItem(string sourceName, string destination, bool isPrefix)
		{
			qB();
			TextBuffer2 url = new TextBuffer2();
			this.D(base.h.A(), sourceName, url);
			W("Destination", destination);
			// The Overwrite pair follows V at call time, so an OverwriteOnRename change affects
			// the next copy.
			if (this.V)
			{
				W("Overwrite", "true");
			}
			// CopyFolder passes true and CopyObject false; this is the only difference between
			// them.
			if (isPrefix)
			{
				W("X-Wasabi-Prefix", "true");
			}
			this.js(url.A(), 8, "");
		}
		
		public override void FireFragmentComplete(int fragment, int fragmentCount, bool[] interrupt)
		{
			// Events are dropped unless the owner was an IWasabiTransferListener at construction.
			if (u != null)
			{
				u.FireFragmentComplete(fragment, fragmentCount, interrupt);
			}
		}
		
		public override void FirePartList(int partNumber, string partId, string eTag, long size, string lastModified, string uploadId, string info)
		{
			if (u != null)
			{
				u.FirePartList(partNumber, partId, eTag, size, lastModified, uploadId, info);
			}
		}
	}
}
