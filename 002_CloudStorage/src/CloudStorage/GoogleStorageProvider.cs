/*
 * Adds bucket-and-key file operations to GoogleStorageCore. Each public method hands its remote
 * path and two fresh TextBuffer2 objects to ReplaceFlag.S. It passes the one named bucket through
 * SelectBucket and calls inherited members with the other. Only TransferFolder accepts an empty
 * bucket. The constructor's listener is kept in s.
 */
using System;

namespace CloudStorage
{
	internal sealed partial class GoogleStorageProvider : GoogleStorageCore
	{
		public GoogleStorageProvider(Object owner, Object settings, ChangeListener listener) : base(owner, settings)
		{
			s = listener;
			
		}
		
		private bool ItemExists(string path)
		{
			bool returnValue;
			// Only ApiException2 from mL counts as absent; other exception types propagate.
			try
			{
				this.mL(path);
				returnValue = true;
			}
			catch (ApiException2)
			{
				returnValue = false;
			}
			return returnValue;
		}
		
		private void SelectBucket(TextBuffer2 bucket)
		{
			// An empty bucket stops every caller with 604 before c is called.
			if (bucket.g() == 0)
			{
				throw new ApiException2(604, "RemotePath must be specified.");
			}
			base.c(bucket.A());
		}
		
		public void DeleteFolder(string remotePath)
		{
			TextBuffer2 bucket = new TextBuffer2();
			TextBuffer2 path = new TextBuffer2();
			ReplaceFlag.S(remotePath, bucket, path, true);
			SelectBucket(bucket);
			// The key reaches mb as given, without the "/" step that DeleteAllItems applies.
			this.mb(path.A());
		}
		
		public void DeleteFile(string remotePath)
		{
			TextBuffer2 bucket = new TextBuffer2();
			TextBuffer2 path = new TextBuffer2();
			ReplaceFlag.S(remotePath, bucket, path, true);
			SelectBucket(bucket);
			mp(path.A());
		}
		
		public void TransferFolder(string remotePath, bool recursive)
		{
			TextBuffer2 bucket = new TextBuffer2();
			TextBuffer2 prefix = new TextBuffer2();
			ReplaceFlag.S(remotePath, bucket, prefix, true);
			// With no bucket only BU() runs, and the settings cleared in finally are left alone.
			if (bucket.g() == 0)
			{
				BU();
			}
			else
			{
				base.c(bucket.A());
				if (!recursive)
				{
					this.L("/");
				}
				// An empty prefix skips both z and mG(true).
				if (prefix.g() > 0)
				{
					if (!prefix.tU("/"))
					{
						prefix.U("/");
					}
					this.z(prefix.A());
					mG(true);
				}
				// finally empties L, z and U and turns mG off even if BB() throws, so the next
				// call on this object does not inherit them.
				try
				{
					do
					{
						BB();
					}
					while (((StringHelper) this).W(c()) > 0);
				}
				finally
				{
					this.L("");
					this.z("");
					base.U("");
					mG(false);
					
				}
			}
		}
		
		public void CreateFolder(string remotePath)
		{
			TextBuffer2 bucket = new TextBuffer2();
			TextBuffer2 path = new TextBuffer2();
			ReplaceFlag.S(remotePath, bucket, path, true);
			SelectBucket(bucket);
			// An empty key calls tF() and never reaches mk.
			if (path.g() == 0)
			{
				tF();
			}
			else
			{
				if (!path.tU("/"))
				{
					path.U("/");
				}
				mk(path.A());
			}
		}
		
		public void DeleteAllItems(string remotePath)
		{
			TextBuffer2 bucket = new TextBuffer2();
			TextBuffer2 path = new TextBuffer2();
			ReplaceFlag.S(remotePath, bucket, path, true);
			SelectBucket(bucket);
			if (path.g() == 0)
			{
				// An empty key lists the bucket page by page and deletes each listed item before the
				// final call.
				do
				{
					BB();
					for (int index = 0; index < GetItems().Count; index++)
					{
						this.mb(((StorageItem) GetItems()[index]).n());
					}
				}
				while (((StringHelper) this).W(c()) > 0);
				tc();
			}
			else
			{
				if (!path.tU("/"))
				{
					path.U("/");
				}
				// A non-empty key is passed to mb once, with no listing.
				this.mb(path.A());
			}
		}
		
		public void RenameFile(string remotePath, string newName)
		{
			// Always throws 601, and both arguments are ignored.
			throw new ApiException2(601, "RenameFile is not supported for GoogleStorage.");
		}
		
		public void CreateFile(string remotePath, bool overwrite)
		{
			TextBuffer2 bucket = new TextBuffer2();
			TextBuffer2 path = new TextBuffer2();
			ReplaceFlag.S(remotePath, bucket, path, true);
			SelectBucket(bucket);
			// With overwrite true the check is skipped. With false, an mL call comes first, and
			// the method stops with 608 when that call succeeds.
			if (!overwrite && ItemExists(path.A()))
			{
				throw new ApiException2(608, "Item with the same name already exists.");
			}
			mk(path.A());
		}
		
		public void CopyFile(string sourcePath, string destinationPath)
		{
			TextBuffer2 sourceBucket = new TextBuffer2();
			TextBuffer2 sourceKey = new TextBuffer2();
			TextBuffer2 destinationBucket = new TextBuffer2();
			TextBuffer2 destinationKey = new TextBuffer2();
			ReplaceFlag.S(sourcePath, sourceBucket, sourceKey, true);
			ReplaceFlag.S(destinationPath, destinationBucket, destinationKey, true);
			// The destination is checked first, so an empty destination reports 604 even when the
			// source is empty too. The source bucket is the last one given to c before the
			// three-argument call.
			SelectBucket(destinationBucket);
			SelectBucket(sourceBucket);
			c(sourceKey.A(), destinationBucket.A(), destinationKey.A());
		}
	}
}
