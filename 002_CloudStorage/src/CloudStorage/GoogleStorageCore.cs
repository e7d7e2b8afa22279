/*
 * Adapts StorageConnectionBase for Google storage. The constructor passes 2 to the base and builds
 * three result lists, a TextBuffer2 k used for the current path, and an OAuthClient2 ruz set up
 * with Google's OAuth 2.0 endpoints and cloud-platform scope. Before chunk uploads and on an
 * explicit refresh, ruz supplies the value given to base.SetCurrentPath.
 */
using System;

namespace CloudStorage
{
	internal partial class GoogleStorageCore : StorageConnectionBase<StorageBucket, StorageItem, StorageTransfer>
	{
		public GoogleStorageCore(Object owner, Object settings) : base(owner, settings, 2)
		{
			w = new ResultList();
			m = new ResultList();
			x = new ResultList();
			k = new TextBuffer2();
			rva = null;
			
			ruz = new OAuthClient2(null, settings, this);
			ruz.F("https://accounts.google.com/o/oauth2/auth", "https://accounts.google.com/o/oauth2/token", "https://www.googleapis.com/auth/cloud-platform");
			ruz.k().SetAccessTypeMode(1);
			if (owner is GoogleTransferListener)
			{
				rva = (GoogleTransferListener) owner;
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
		
		public override void SetCurrentPath(string path)
		{
			// path goes to k.W before the base, and GetCurrentPath answers from k.A() rather than
			// from the base value.
			k.W(path);
			base.SetCurrentPath(path);
		}
		
		public override string GetCurrentPath()
		{
			return k.A();
		}
		
		public OAuth2Config GetOAuthSession()
		{
			return ruz.k();
		}
		
		public override void Reconnect()
		{
			base.Reconnect();
			// The endpoints, scope and access type mode are applied again only when G is true,
			// with the same values the constructor used.
			k.E();
			if (G)
			{
				ruz.F("https://accounts.google.com/o/oauth2/auth", "https://accounts.google.com/o/oauth2/token", "https://www.googleapis.com/auth/cloud-platform");
				ruz.k().SetAccessTypeMode(1);
			}
		}
		
		protected internal override string GetConfigValue(RequestArgs request)
		{
			// For AccessKey and SecretKey, H() true reads the value. Otherwise U() is stored and
			// the method falls through to return an empty string.
			if (request.F("AccessKey"))
			{
				if (request.H())
				{
					return this.B();
				}
				x(request.U());
			}
			else if (request.F("SecretKey"))
			{
				if (request.H())
				{
					return tr();
				}
				mY(request.U());
			}
			else
			{
				// Throws 202 when request.F is true for any of the thirteen names; the trailing OR
				// adds UseTransferAcceleration.
				if (!(!request.F("CopyPartRange") && !request.F("EnableTransferAcceleration") && !request.F("ProductToken") && !request.F("ResponseCacheControl") && !request.F("ResponseContentDisposition") && !request.F("ResponseContentEncoding") && !request.F("ResponseContentLanguage") && !request.F("ResponseContentType") && !request.F("ResponseExpires") && !request.F("SessionToken") && !request.F("UserToken") && !request.F("UseServerSideEncryption")) || request.F("UseTransferAcceleration"))
				{
					throw new ApiException2(202, "Unknown config property name \"" + request.c() + "\".");
				}
				// Names that ruz.k accepts are answered by ruz alone and never reach the base.
				// LogLevel writes go to ruz.T as well as to the base.
				if (ruz != null && ruz.k(request))
				{
					return ruz.T(request);
				}
				if (request.F("LogLevel"))
				{
					if (request.H())
					{
						return base.GetConfigValue(request);
					}
					ruz.T(request);
					return base.GetConfigValue(request);
				}
				return base.GetConfigValue(request);
			}
			return "";
		}
		
		public void RefreshAccessToken()
		{
			ruz.x(true);
			// base.SetCurrentPath bypasses this class's override, so k.W is not called with the
			// refreshed value.
			base.SetCurrentPath(ruz.p());
		}
		
		protected internal override void UploadChunk(string path, int index, byte[] buffer, int count, bool isLast)
		{
			// ruz.x(false) runs only if ruz.H() is also true, and the base path is set from
			// ruz.p() whether or not it ran.
			if (ruz.g() && k.g() == 0)
			{
				if (ruz.H())
				{
					ruz.x(false);
				}
				base.SetCurrentPath(ruz.p());
			}
			base.UploadChunk(path, index, buffer, count, isLast);
		}
		
		public override void FireFragmentComplete(int fragment, int fragmentCount, bool[] interrupt)
		{
			if (rva != null)
			{
				rva.FireFragmentComplete(fragment, fragmentCount, interrupt);
			}
		}
	}
}
