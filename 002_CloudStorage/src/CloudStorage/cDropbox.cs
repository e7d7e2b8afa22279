/*
 * Wraps DropboxClient2 and forwards change notifications to an optional listener. Each public
 * method maps to one base call, or a short fixed sequence of them, on the given remote path.
 */
namespace CloudStorage
{
	internal sealed class cDropbox : DropboxClient2
	{
		private ChangeListener listener;

		public cDropbox(object caller, object builder, ChangeListener listener) : base(caller, builder)
		{
			this.listener = listener;
		}

		protected internal override void NotifyChanged(ChangeArgs args)
		{
			if (listener != null) listener.OnChanged(args);
		}

		public void Mount(string remotePath)
		{
			DeleteResource(remotePath);
		}
		public void SetContent(string remotePath)
		{
			ResourceMetadata metadata = new ResourceMetadata();
			// The loaded metadata becomes the only entry of GetResourceEntries() before
			// DownloadResource runs.
			LoadMetadata(remotePath, metadata);
			GetResourceEntries().Clear();
			GetResourceEntries().Add(metadata);
			DownloadResource(remotePath);
		}
		public bool SetIfRevision(string remotePath)
		{
			ResourceMetadata metadata = new ResourceMetadata();
			bool found;
			// Any ApiException2 from LoadMetadata counts as not found, while other exceptions
			// propagate.
			try
			{
				LoadMetadata(remotePath, metadata);
				found = true;
			}
			catch (ApiException2)
			{
				found = false;
			}
			return found;
		}
		public void SetFolderCursor(string remotePath)
		{
			do
			{
				// ContinueListFolder repeats until GetListFolderCursor() is empty.
				ContinueListFolder(remotePath);
			} while (Len(GetListFolderCursor()) > 0);
		}
		public void SetSearchCursor(string remotePath)
		{
			CreateFolder(remotePath);
		}
		public void Reload(string remotePath)
		{
			Mount(remotePath);
		}
		public void LinkChild(string remotePath, string newName)
		{
			TextBuffer2 np = new TextBuffer2();
			np.Assign(remotePath);
			// Cuts the buffer just past the last '/', so newName replaces only the final segment.
			// With no '/', LastIndexOf gives -1 and the whole path is replaced.
			np.Assign(0, np.LastIndexOf('/') + 1);
			np.Append(newName);
			MoveResource(remotePath, np.ToString());
		}
		public void ConfigureBuffer(string localFile)
		{
			SetOverwrite(true);
			// 5242880 is 5 * 1024 * 1024.
			SetChunkSize(5242880);
			UploadFile(localFile);
		}
		public void ApplyOptions(string remotePath, string newPath)
		{
			CopyResource(remotePath, newPath);
		}
	}
}
