/*
 * Wraps WebHdfsClient, mapping each public method on a path to one base call or a short fixed
 * sequence of them. It also formats times through a formatter and a buffer held as fields.
 */
using System;

namespace CloudStorage
{
	internal sealed class cHDFS : WebHdfsClient
	{
		private ChangeListener listener;
		private TimeFormatter formatter = new TimeFormatter();
		private TextBuffer2 timestamp = new TextBuffer2();

		public cHDFS(object caller, object builder, ChangeListener listener) : base(caller, builder)
		{
			this.listener = listener;
		}

		public string FormatTimestamp(long time)
		{
			// The buffer is a field shared by every call and is cleared at the start of each one.
			timestamp.Clear();
			try
			{
				formatter.SetTime(time);
				formatter.FormatTo(timestamp, "yyyy-MM-ddTHH:mm:ss.xxx'Z'");
			}
			catch (Exception)
			{
				// If setting or formatting the time throws, the number itself is appended to the
				// buffer as the result.
				timestamp.Append(time);
			}
			return timestamp.ToString();
		}
		public void CreateDirectory2(string filePath)
		{
			DeletePath(filePath);
		}
		public void ReplaceContent(string filePath)
		{
			FileStatus status = new FileStatus();
			FetchFileStatus(filePath, status);
			GetResourceList().Clear();
			// The fetched status becomes the only entry of GetResourceList() before DownloadFile
			// runs.
			GetResourceList().Add(status);
			DownloadFile(filePath);
		}
		public bool TryOpen(string filePath)
		{
			FileStatus status = new FileStatus();
			bool found;
			try
			{
				FetchFileStatus(filePath, status);
				found = true;
			}
			catch (ApiException2)
			{
				// Only ApiException2 is treated as not found.
				found = false;
			}
			return found;
		}
		public void Delete(string filePath)
		{
			ListDirectory(filePath);
		}
		public void Move(string filePath)
		{
			CreateDirectory(filePath);
		}
		public void Mkdir(string filePath)
		{
			CreateDirectory2(filePath);
		}
		public void LinkChild(string filePath, string newName)
		{
			// for HadoopFS new file name must be specified
			// as a full path
			TextBuffer2 np = new TextBuffer2();
			np.Assign(filePath);
			// Keeps the path through the last '/' and appends newName, so "/data/a.txt" with
			// "b.txt" becomes "/data/b.txt".
			np.Assign(0, np.LastIndexOf('/') + 1);
			np.Append(newName);
			RenameFile(filePath, np.ToString());
		}
		public void Remove(string filePath)
		{
			CreateFile(filePath);
		}
		public void SetParameter(string filePath, string newPath)
		{
			// Always throws error 601 without making a request.
			throw new ApiException2(601, "CopyFile is not supported for HadoopDFS.");
		}
	}
}
