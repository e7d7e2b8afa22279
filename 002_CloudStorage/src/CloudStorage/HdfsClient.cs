/*
 * Gives a client access to a Hadoop file system over an HTTP interface. Each public operation
 * checks its path arguments, builds a URL from the name node prefix and the path through BuildUrl,
 * tags it with an "op" value, sends it through the inherited M helper, and reads named values from
 * the JSON reply. File metadata is parsed into FileStatus objects kept in fileStatuses, which
 * serve as a lookup cache for downloads and feed FireResourceList. Uploads take two requests:
 * ConnectDataNodeAsync asks for a data node Location with noredirect, then CreateFileAsync sends
 * the data there with dataNodeRequest set so BuildRequestUrl leaves that URL untouched.
 */
using System;
using System.Windows.Forms;
using System.Threading.Tasks;

namespace CloudStorage
{
	/// <summary>
	/// Implements FireResourceList itself and forwards each call to the constructor's control, but
	/// only when that control also implements IResourceListener.
	/// </summary>
	class HdfsClient : DriveClientBase, IResourceListener, IEventSource, IStorageClient
	{
		// PropAuthMechanism determines the authentication method to use when connecting to HadoopFS.
		private int authMechanism;
		// PropFileLength specifies a region of the remote file to download.
		private long fileLength;
		// PropRecursiveDelete determines if the delete operation should act recursively on subfolders.
		private bool recursiveDelete;
		/// <summary>
		/// Set by CreateFileAsync just before the data node request and cleared in da(). While it
		/// is true, BuildRequestUrl returns right after copying the URL, so no user.name, stored
		/// parameters or rebuilt query are added.
		/// </summary>
		private bool dataNodeRequest;
		/// <summary>
		/// One shared instance that GetContentSummaryAsync resets and refills. A caller holding the
		/// object returned by GetContentSummary sees it change on the next summary request.
		/// </summary>
		private ContentSummary contentSummary = new ContentSummary();
		/// <summary>
		/// Pairs stored by AddHeaderAsync. AddParameters replays them on every request URL that
		/// BuildRequestUrl builds, except data node requests.
		/// </summary>
		private NameValueList parameters = new NameValueList();
		/// <summary>
		/// Holds the results of the last ListStatusAsync or RefreshResourcesAsync, since each
		/// clears it before adding. FindCachedStatus searches it by full path.
		/// </summary>
		private NameValueList fileStatuses = new NameValueList();
		/// <summary>
		/// Read and written only through the CreatePermission keyword in ExecuteRequestAsync. Sent
		/// as the "permission" value on MKDIRS and CREATE requests.
		/// </summary>
		private TextBuffer createPermission = new TextBuffer();
		/// <summary>
		/// Handed to the base class by UpdateAuthScheme only when authMechanism is 5.
		/// </summary>
		private TextBuffer address = new TextBuffer();
		private TextBuffer password = new TextBuffer();
		// PropNameNode specifies an HDFS namenode to connect to.
		private TextBuffer workingDirectory = new TextBuffer();
		/// <summary>
		/// Added as the user.name query value only when authMechanism is 1 and the name is
		/// non-empty. For mechanisms 2 to 4 it goes to the base class with the password.
		/// </summary>
		private TextBuffer userName = new TextBuffer();
		/// <summary>
		/// Supplies the upload data in CreateFileAsync and WriteAsync, and is passed to B at the
		/// end of OpenStreamAsync after a download.
		/// </summary>
		private ByteBuffer2 buffer = new ByteBuffer2();

		// EventRaiser property
		private IResourceListener eventRaiser = null;

		// Constructors
		public HdfsClient(object control, object host) : base (control, host)
		{
			// If the control does not implement IResourceListener, eventRaiser stays null and
			// FireResourceList drops every event.
			if (control is IResourceListener) eventRaiser = (IResourceListener)control;
            // ResetProperties runs after the field initializers, so the defaults below win over
            // nothing else.
            ResetProperties();
		}

		/// <summary>
		/// Restores defaults. Runs from the constructor and again after every ConnectAsync, so
		/// credentials, the name node, keyword settings and the caches are all cleared by
		/// connecting.
		/// </summary>
		private void ResetProperties()
		{
            dataNodeRequest = false;

			// Properties
			authMechanism = 0; // AuthMechanism
			// -1 means no limit: OpenStreamAsync sends "length" only for values above -1, so 0 is
			// sent as length=0.
			fileLength = -1; // FileLength
			// With this default, DeleteAsync sends recursive=true until the RecursiveDelete
			// keyword changes it.
			recursiveDelete = true; // RecursiveDelete

			// Same scheme code that UpdateAuthScheme picks for mechanisms 0 and 1, which keeps the
			// default consistent with authMechanism = 0.
			JA(3); // MessageType
			createPermission.T(); // CreatePermission
			contentSummary.Reset(); // ContentSummary
			address.T(); // Address
			password.T(); // Password
			workingDirectory.T(); // NameNode
			userName.T(); // User

			buffer.g();
			parameters.Clear();
			fileStatuses.Clear();
		}

		// Methods

		public string GetAddress()
		{
			return address.x();
		}

		public void SetAddress(string val)
		{
			if (!address.mw(val))
			{
				address.E(val);
				// UpdateAuthScheme reads address, so it has to run after the buffer is updated.
				UpdateAuthScheme();
			}
		}
		public override int GetAuthMechanism()
		{
			return authMechanism;
		}

		public void SetAuthMechanism(int val)
		{
			// Range check happens before any state changes, so a rejected value leaves the current
			// mechanism in place.
			if (val < 0 || val > 5) throw new ApiException(202, "AuthMechanism must be set to 0, 1, 2, 3, 4, or 5.");

			// Recomputes only on a real change. Mechanisms 0 and 1 share one scheme code; 1
			// differs only by the user.name value added in BuildRequestUrl.
			if (authMechanism != val)
			{
				authMechanism = val;
				UpdateAuthScheme();
			}
		}

		public ContentSummary GetContentSummary()
		{
			return contentSummary;
		}

		public string GetPassword()
		{
			return password.x();
		}

		public void SetPassword(string val)
		{
			if (!password.mw(val))
			{
				password.E(val);
				UpdateAuthScheme();
			}
		}

		public NameValueList GetParameters()
		{
			return parameters;
		}

		public long GetLength()
		{
			return fileLength;
		}

		/// <summary>
		/// No validation here: any value of -1 or below disables the length value in
		/// OpenStreamAsync.
		/// </summary>
		public void SetLength(long val)
		{
			fileLength = val;
		}

		public byte[] GetBuffer()
		{
			return buffer.v();
		}

		public void SetBuffer(byte[] val)
		{
			buffer.S(val);
		}

		public NameValueList GetFileStatuses()
		{
			return fileStatuses;
		}

		public string GetWorkingDirectory()
		{
			return workingDirectory.x();
		}

		public void SetWorkingDirectory(string val)
		{
			// The value is stored before the checks below, so an empty string clears the name
			// node.
			workingDirectory.E(val);
			if (workingDirectory.F() > 0)
			{
				// Trim any ending / chars
				if (workingDirectory.mx("/"))
				{
					// Only one trailing character is removed per call, as the existing comment's
					// check runs once.
					workingDirectory.U(0, workingDirectory.F() - 1);
				}
				// Validate the namenode's naming scheme
				if (!workingDirectory.ma("")) workingDirectory.x("");
			}
		}

		public string GetUserName()
		{
			return userName.x();
		}

		public void SetUserName(string val)
		{
			if (!userName.mw(val))
			{
				userName.E(val);
				UpdateAuthScheme();
			}
		}

		// End Of Properties

		public override async System.Threading.Tasks.Task ConnectAsync()
		{
            await base.ConnectAsync();
            ResetProperties();
		}

		/// <summary>
		/// Handles three keywords locally and passes all others to the base. For CreatePermission
		/// and RecursiveDelete, the H branch returns the current value; the other branch stores the
		/// new value and returns "".
		/// </summary>
		protected internal override async System.Threading.Tasks.Task<string> ExecuteRequestAsync(CommandRequest intent)
		{
			// keyword support
			if (intent.F("CreatePermission"))
			{
				if (intent.H())
				{
					return createPermission.x();
				}
				createPermission.E(intent.U());
				return "";
			}
			// HomeDir is answered only on the H branch; otherwise it falls through to the base.
			// Each read sends a new GETHOMEDIRECTORY request and returns the path left in the
			// shared ifl buffer.
			if (intent.F("HomeDir") && intent.H())
			{
                await GetHomeDirectoryAsync(ifl);
                return ifl.x();
			}
			if (intent.F("RecursiveDelete"))
			{
				if (intent.H())
				{
					return recursiveDelete ? "True" : "False";
				}
				// The keyword value is converted by J into the flag that DeleteAsync later sends.
				recursiveDelete = intent.J();
				return "";
			}
			// Keywords not matched above, including the EncodeURL values that WriteAsync sends,
			// end up here.
			return await base.ExecuteRequestAsync(intent);
		}


		public async System.Threading.Tasks.Task AddHeaderAsync(string iParam, string fParam)
		{
            // Stores the pair only; nothing is sent until a later request runs through
            // BuildRequestUrl.
            I(parameters, iParam, fParam, false);
		}

		public async System.Threading.Tasks.Task CheckPathAsync(string filePath)
		{
			c(filePath, "FilePath must be specified when calling this method.", true);
            // Runs the upload path as APPEND with uploadData false, so a data node is resolved and
            // a request is sent to it without writing the temp file.
            await CreateFileAsync(filePath, true, false);
		}

		public async System.Threading.Tasks.Task DeleteAsync(string filePath)
		{
			c(filePath, "Path must be specified when calling this method.", true);
			TextBuffer urlBuffer = new TextBuffer();
			BuildUrl("DELETE", filePath, urlBuffer);
            // The recursive flag is sent as lowercase "true" or "false", unlike the "True"/"False"
            // the keyword returns.
            oQ("recursive", (recursiveDelete ? "true" : "false"));
            await M(urlBuffer.x(), 6, "");
		}

		public async System.Threading.Tasks.Task DownloadAsync(string filePath)
		{
			c(filePath, "FilePath must be specified when calling this method.", true);
			// Retrieve information regarding the file to download
			FileStatus downloadInfo = new FileStatus();
            // May use a cached entry from the last listing instead of asking the server.
            await EnsureFileStatusAsync(filePath, downloadInfo);
			// Type 1 is what LoadFileStatusAsync sets for a "DIRECTORY" entry.
			if (downloadInfo.GetFileType() == 1) throw new ApiException(607, "The specified resource is a folder and cannot be downloaded");
			// Do the download
            await OpenStreamAsync(filePath);
		}

		/// <summary>
		/// Sends any op with a caller-chosen method. Unlike the other operations, path is not
		/// checked, so it may be empty.
		/// </summary>
		public async System.Threading.Tasks.Task SendRequestAsync(string httpMethod, string path, string op)
		{
			oP(op, "Op must be specified when calling this method.");
			int method = E(httpMethod, 1);
			// Only codes 1, 2, 5 and 6 are accepted; any other result of E is rejected before a
			// URL is built.
			if (method != 1 && method != 2 && method != 5 && method != 6) throw new ApiException(202, "HttpMethod must be GET, POST, PUT, or DELETE.");
			TextBuffer urlBuffer;
			urlBuffer = new TextBuffer();
			BuildUrl(op, path, urlBuffer);
            await M(urlBuffer.x(), method, "");
			// The reply body goes to jN only when y() is true.
			if (y())
			{
				TextBuffer responseBuffer = new TextBuffer();
				FO(responseBuffer);
				await jN(responseBuffer);
			}
		}

		/// <summary>
		/// Does not check dirPath, unlike most operations.
		/// </summary>
		public async System.Threading.Tasks.Task GetContentSummaryAsync(string dirPath)
		{
			TextBuffer folderPath;
			folderPath = new TextBuffer();
			BuildUrl("GETCONTENTSUMMARY", dirPath, folderPath);
            await M(folderPath.x(), 1, "");
            // Reset happens after the request returns and before loading, so fields missing from
            // the reply keep reset values instead of the previous summary's.
            contentSummary.Reset();
            await LoadContentSummaryAsync(contentSummary);
		}

		public async System.Threading.Tasks.Task RefreshResourcesAsync(string path)
		{
			// After this call the cache holds exactly one entry, the status for path, and one
			// event is fired for it.
			fileStatuses.Clear();
			FileStatus childInfo;
			childInfo = new FileStatus();
            await GetFileStatusAsync(path, childInfo);
			fileStatuses.Add((object)childInfo);
			FireResourceList(childInfo.GetPathSuffix(), childInfo.GetFullPath(), childInfo.GetFileType(), childInfo.GetModificationTime(), childInfo.GetAccessTime(), childInfo.GetLength(), childInfo.GetPermission(), childInfo.GetOwner(), childInfo.GetGroup(), childInfo.GetReplication());
		}

		public async System.Threading.Tasks.Task SetPermissionAsync(string filePath, string newPermission)
		{
			c(filePath, "Path must be specified when calling this method.", true);
			TextBuffer filePathBuffer;
			filePathBuffer = new TextBuffer();
			BuildUrl("SETPERMISSION", filePath, filePathBuffer);
            oD("permission", newPermission);
            await M(filePathBuffer.x(), 5, "");
		}

		/// <summary>
		/// A negative time means "leave unchanged". For example, modTime -1 and accessTime 1000
		/// send only accesstime=1000; if both are negative, no request is sent.
		/// </summary>
		public async System.Threading.Tasks.Task SetTimesAsync(string filePath, long modTime, long accessTime)
		{
			c(filePath, "Path must be specified when calling this method.", true);
			if ((modTime >= 0) || (accessTime >= 0))
			{
				TextBuffer filePathBuffer;
				filePathBuffer = new TextBuffer();
				BuildUrl("SETTIMES", filePath, filePathBuffer);
				if (!((modTime < 0)))
				{
					oR("modificationtime", modTime);
				} // End If
				if (!((accessTime < 0)))
				{
					oR("accesstime", accessTime);
				} // End If
                await M(filePathBuffer.x(), 5, "");
			} // End If
        }

		/// <summary>
		/// Returns the server's /json/boolean value as is, so a false reply comes back as false
		/// instead of raising an error. newSize 0 is allowed.
		/// </summary>
		public async System.Threading.Tasks.Task<bool> TruncateAsync(string filePath, long newSize)
		{
			c(filePath, "FilePath must be specified when calling this method.", true);
			if (newSize < 0) throw new ApiException(202, "NewSize must be greater than or equal to 0.");
			TextBuffer filePathBuffer;
			filePathBuffer = new TextBuffer();
			BuildUrl("TRUNCATE", filePath, filePathBuffer);
			oR("newlength", newSize);
            await M(filePathBuffer.x(), 2, ""); // POST method
			bool retVal;
			J("/json/boolean");
			retVal = r();
			return retVal;
		}

		public async System.Threading.Tasks.Task<string> NormalizePathAsync(string newFilePath)
		{
			c(newFilePath, "NewFilePath must be specified when calling this method.", true);
			string filePath;
			// The formatted path is copied into a local string before CreateFileAsync runs, and
			// the method then returns what ifl holds.
			FormatPath(newFilePath, ifl);
			filePath = ifl.x();
            // append false and uploadData true: a CREATE request followed by writing the buffer
            // contents to the data node.
            await CreateFileAsync(filePath, false, true);
            return ifl.x();
        }

		public async System.Threading.Tasks.Task SetReplicationAsync(string dirPath, int replication)
		{
			c(dirPath, "FilePath must be specified when calling this method.", true);
			// 0 passes the check but omits the replication value, leaving it up to the server; for
			// example 3 sends replication=3.
			if ((replication < 0) || (replication > 32767)) throw new ApiException(202, "Replication must be a value in the range 0-32767 (inclusive).");
			TextBuffer dirPathBuffer;
			dirPathBuffer = new TextBuffer();
			BuildUrl("SETREPLICATION", dirPath, dirPathBuffer);
			if (replication > 0)
			{
				ol("replication", replication);
			} // End If
            await M(dirPathBuffer.x(), 5, "");
            CheckBooleanResult();
		}

		public async System.Threading.Tasks.Task RenameAsync(string srcPath, string destPath)
		{
			c(srcPath, "FromPath must be specified when calling this method.", true);
			c(destPath, "ToPath must be specified when calling this method.", true);
			TextBuffer pathBuffer;
			pathBuffer = new TextBuffer();
			BuildUrl("RENAME", srcPath, pathBuffer);
			// The source goes into the URL path and the destination is sent as a query value.
			oQ("destination", destPath);
			await M(pathBuffer.x(), 5, "");
			CheckBooleanResult();
		}

        /// <summary>
        /// Reads /json/boolean from the last reply and turns a false reply into ApiException 600.
        /// Used by SetReplication, Rename and Mkdirs; TruncateAsync reads the same value but
        /// returns it.
        /// </summary>
        private void CheckBooleanResult()
        {
            J("/json/boolean");
            if (!(r())) throw new ApiException(600, "The operation failed for an unspecified reason (the server returned 'false')");
        }

        /// <summary>
        /// Converts authMechanism into a JA scheme code: 0 and 1 give 3, 2 gives 0, 3 gives 4, 4
        /// gives 5, and 5 gives 6 plus the address. Mechanisms 2 to 4 also pass the user name and
        /// password to the base.
        /// </summary>
        private void UpdateAuthScheme()
        {
            if (authMechanism == 0 || authMechanism == 1)
            {
                JA(3);
            }
            else if (authMechanism == 5)
            {
                JA(6);
                base.jQ(address.x());
            }
            else
            {
                if (authMechanism == 2)
                {
                    JA(0);
                }
                else if (authMechanism == 3)
                {
                    JA(4);
                }
                else if (authMechanism == 4)
                {
                    JA(5);
                }
                else
                {
                    throw new ApiException(202, "Unknown AuthMechanism.");
                }
                base.JN(userName.x());
                base.Jp(password.x());
            }
        }

        /// <summary>
        /// Returns the formatted path, not the caller's text, so callers get the form that was
        /// sent. The permission is always sent, even when the CreatePermission keyword was never
        /// set.
        /// </summary>
        public async System.Threading.Tasks.Task<string> MkdirsAsync(string dirPath)
		{
			c(dirPath, "NewDirPath must be specified when calling this method.", true);
			FormatPath(dirPath, ifl);
			TextBuffer dirPathBuffer;
			dirPathBuffer = new TextBuffer();
			BuildUrl("MKDIRS", ifl.x(), dirPathBuffer);
			oD("permission", createPermission.x());
            await M(dirPathBuffer.x(), 5, "");
            CheckBooleanResult();
            return ifl.x();
        }

		public async System.Threading.Tasks.Task SetOwnerAsync(string filePath, string newOwner, string newGroup)
		{
			c(filePath, "Path must be specified when calling this method.", true);
			// The request is skipped unless W is non-zero for owner or group; when it is sent,
			// both values are passed even if one is empty.
			if ((((ComponentCore)this).W(newOwner) != 0) || (((ComponentCore)this).W(newGroup) != 0))
			{
				TextBuffer filePathBuffer;
				filePathBuffer = new TextBuffer();
				BuildUrl("SETOWNER", filePath, filePathBuffer);
                oD("owner", newOwner);
                oD("group", newGroup);
                await M(filePathBuffer.x(), 5, "");
			} // End If

        }

        /// <summary>
        /// The target and every source receive a leading "/" when B reports one is needed. The
        /// sources are then joined with commas and sent as the "sources" value with code 2.
        /// </summary>
        public async System.Threading.Tasks.Task ConcatAsync(string targetFilePath, string sourceFilePaths)
		{
			c(targetFilePath, "TargetFilePath must be specified when calling this method", true);
			c(sourceFilePaths, "SourceFilePaths must be specified when calling this method", true);
			TextBuffer filePathBuffer;
			filePathBuffer = new TextBuffer();
			JsonWriter srcPathList;
			int i;
			srcPathList = new JsonWriter();
			if (B("/", targetFilePath, 1) != 0)
			{
				filePathBuffer.L('/');
			} // End If
			filePathBuffer.x(targetFilePath);
			// Splits sourceFilePaths on commas into srcPathList. An input like "a,/b" leads to
			// "/a,/b" after the loop.
			A(sourceFilePaths, ",", srcPathList, true, false, true);
			// A list like "," yields no entries and is rejected before any request.
			if (srcPathList.x() == 0) throw new ApiException(202, "Invalid SourceFilePaths value; must contain at least one non-empty path.");
			for (i = 0;i < srcPathList.x();i++)
			{
				if (B("/", srcPathList.eh(i), 1) != 0)
				{
					ifl.E("/");
					ifl.x(srcPathList.eh(i));
					srcPathList.B(i, ifl.x());
				}
			}
			W(srcPathList, ",", ifl);
			TextBuffer urlBuffer;
			urlBuffer = new TextBuffer();
			BuildUrl("CONCAT", filePathBuffer.x(), urlBuffer);
			oQ("sources", ifl.x());
			await M(urlBuffer.x(), 2, ""); // POST method
        }

        public async System.Threading.Tasks.Task ListStatusAsync(string folderPath)
		{
			TextBuffer folderPathBuffer;
			folderPathBuffer = new TextBuffer();
			BuildUrl("LISTSTATUS", folderPath, folderPathBuffer);
            await M(folderPathBuffer.x(), 1, "");
            // The cache is cleared only after M returns, so if M throws, the previous listing
            // stays in fileStatuses.
            fileStatuses.Clear();
            await ListStatusEntriesAsync(folderPath);
		} // End Function

		/// <summary>
		/// Builds the request URL: the name node prefix, a "/" when B reports the path needs one,
		/// then the path through mU. Every "%2F" is then turned back into "/" so the path
		/// separators stay literal. The op is registered through oQ rather than written into
		/// outUrl.
		/// </summary>
		private void BuildUrl(string op, string path, TextBuffer outUrl)
		{
			TextBuffer pathBuffer = new TextBuffer();
			pathBuffer.E(path);
			outUrl.E(workingDirectory.x());
			if (B("/", path, 1) != 0)
			{
				outUrl.L('/');
			}
			outUrl.mU(pathBuffer.x());
			outUrl.p("%2F", "/");
			oQ("op", op);
		}

		private void FormatPath(string path, TextBuffer outPath)
		{
			outPath.T();
			if (B("/", path, 1) != 0)
			{
				outPath.L('/');
			}
			outPath.x(path);
			if (outPath.F() > 1 && outPath.mx("/"))
			{
				outPath.U(0, outPath.F() - 1);
			}
		}

		/// <summary>
		/// The settings from Fp, Fq and JG(1) are made before the request. wi() runs in finally
		/// even if T throws. da() later resets JG to 0.
		/// </summary>
		private async System.Threading.Tasks.Task OpenStreamAsync(string iFilePath)
		{
			try
			{
				TextBuffer pathBuffer;
				pathBuffer = new TextBuffer();
				BuildUrl("OPEN", iFilePath, pathBuffer);
	            Fp(true);
	            // The offset is sent only when m is positive; the length only when fileLength was
	            // set to -1 or above.
	            if (m > 0) oR("offset", m);
	            if (fileLength > -1) oR("length", fileLength);
	            Fq(true);
				JG(1);
                await T(pathBuffer.x(), 1, "", false);
			} finally
			{
                wi();
            }
			// Runs only if the request did not throw, after the finally cleanup.
			await B(buffer, true);
		}

		/// <summary>
		/// A cached entry is copied into rSearchResult rather than returned, so the caller cannot
		/// change the cache through it.
		/// </summary>
		private async System.Threading.Tasks.Task EnsureFileStatusAsync(string iFilePath, FileStatus rSearchResult)
		{
			FileStatus cachedResult;
			cachedResult = FindCachedStatus(iFilePath);
			if (cachedResult != null)
			{
				rSearchResult.CopyFrom(cachedResult);
			}
			else
			{
                await GetFileStatusAsync(iFilePath, rSearchResult);
			}
		}

		/// <summary>
		/// Linear scan that returns the first entry whose full path matches under s, or null; the
		/// path is compared as given, without FormatPath.
		/// </summary>
		private FileStatus FindCachedStatus(string key)
		{
			int i;
			FileStatus retVal;
			for(i = 0;i < fileStatuses.Count;i++)
			{
				retVal = (FileStatus) fileStatuses[i];
				if (s(key, retVal.GetFullPath()) == 0)
				{
					return retVal;
				}
			}
			return null;
		}

		private async System.Threading.Tasks.Task GetHomeDirectoryAsync(TextBuffer homeDirPath)
		{
			TextBuffer urlBuffer;
			urlBuffer = new TextBuffer();
			// Empty path: the op applies to the name node prefix itself. The reply's /json/Path
			// replaces the contents of homeDirPath.
			BuildUrl("GETHOMEDIRECTORY", "", urlBuffer);
            await M(urlBuffer.x(), 1, "");
            J("/json/Path");
            homeDirPath.E(c());
		}

		/// <summary>
		/// FullPath is set from the formatted request path, since the server's status reply for a
		/// single path carries no usable suffix.
		/// </summary>
		protected internal async System.Threading.Tasks.Task GetFileStatusAsync(string iFilePath, FileStatus rSearchResults)
		{
			TextBuffer parentFolderPath;
			TextBuffer queryPath;
			int folderDelim;
			parentFolderPath = new TextBuffer();
			queryPath = new TextBuffer();
			FormatPath(iFilePath, parentFolderPath);
			BuildUrl("GETFILESTATUS", parentFolderPath.x(), queryPath);
            await M(queryPath.x(), 1, "");
            await LoadFileStatusAsync("/json/FileStatus", rSearchResults);
			// Must happen before z() cuts the buffer below; x() has already handed over the whole
			// path as a string.
			rSearchResults.SetFullPath(parentFolderPath.x());
			// The F() > 1 guard leaves a root "/" without a derived suffix. For "/a/b.txt", mc
			// finds the last "/" and the suffix becomes "b.txt".
			if ((parentFolderPath.F() > 1) && ((folderDelim = parentFolderPath.mc('/')) > -1))
			{
				parentFolderPath.z(folderDelim + 1);
				rSearchResults.SetPathSuffix(parentFolderPath.x());
			} 
		}

		private async System.Threading.Tasks.Task LoadContentSummaryAsync(ContentSummary folderProps)
		{
			bool hasProperty;
			int i, count;
			TextBuffer nextInProperty;
			long numParams;
			long nextParam;
            hasProperty = await I("/json/ContentSummary/directoryCount");
            if (hasProperty) folderProps.SetDirectoryCount(W());
            hasProperty = await I("/json/ContentSummary/fileCount");
            if (hasProperty) folderProps.SetFileCount(W());
            hasProperty = await I("/json/ContentSummary/quota");
            if (hasProperty) folderProps.SetQuota(W());
            hasProperty = await I("/json/ContentSummary/length");
            if (hasProperty) folderProps.SetLength(W());
            hasProperty = await I("/json/ContentSummary/spaceQuota");
            if (hasProperty) folderProps.SetSpaceQuota(W());
            hasProperty = await I("/json/ContentSummary/spaceConsumed");
            if (hasProperty) folderProps.SetSpaceConsumed(W());
            hasProperty = await I("/json/ContentSummary/typeQuota");
            if (hasProperty)
			{
				count = p();
				// The JSON array index is 1-based, so the loop runs from 1 to count.
				for (i = 1;i <= count;i++)
				{
					nextInProperty = new TextBuffer();
					Q("/json/ContentSummary/typeQuota", i);
                    nextInProperty.E(c());
                    Q("/json/ContentSummary/typeQuota", i, "/quota");
					numParams = W();
					Q("/json/ContentSummary/typeQuota", i, "/consumed");
					nextParam = W();
					// Arguments are passed as quota, type name, then consumed.
					folderProps.AddTypeQuota(numParams, nextInProperty.x(), nextParam);
				}
			}

        }

		/// <summary>
		/// Adds one FileStatus per listing entry to fileStatuses and fires one event per entry, in
		/// reply order.
		/// </summary>
		private async System.Threading.Tasks.Task ListStatusEntriesAsync(string dirPath)
		{
			FileStatus tmpResult;
			TextBuffer folderPath;
			TextBuffer statusPath;
			int i, count;
			folderPath = new TextBuffer();
			// Builds the parent prefix with a leading and trailing "/", so "data" becomes "/data/"
			// before BuildFullPath joins it to each entry's suffix.
			if (B("/", dirPath, 1) != 0)
			{
				folderPath.L('/');
			} // End If
			folderPath.x(dirPath);
			if (!folderPath.mx("/"))
			{
				folderPath.L('/');
			} // End If
			statusPath = new TextBuffer();
            J("/json/FileStatuses/FileStatus");
			count = p();
			for (i = 1;i <= count;i++)
			{
				tmpResult = new FileStatus();
				// The array index is 1-based and inserted through %d.
				statusPath.O("/json/FileStatuses/FileStatus/[%d]", new object[]{ i });
                await LoadFileStatusAsync(statusPath.x(), tmpResult);
                tmpResult.BuildFullPath(folderPath.x());
				fileStatuses.Add((object)tmpResult);
				FireResourceList(tmpResult.GetPathSuffix(), tmpResult.GetFullPath(), tmpResult.GetFileType(), tmpResult.GetModificationTime(), tmpResult.GetAccessTime(), tmpResult.GetLength(), tmpResult.GetPermission(), tmpResult.GetOwner(), tmpResult.GetGroup(), tmpResult.GetReplication());
			}
		}

		/// <summary>
		/// Every property is optional; missing ones leave rFileProps as it was.
		/// </summary>
		private async System.Threading.Tasks.Task LoadFileStatusAsync(string iFilePath, FileStatus rFileProps)
		{
			bool hasProperty;
			TextBuffer infoBuffer;
            hasProperty = await N(iFilePath, "/accessTime");
            if (hasProperty) rFileProps.SetAccessTime(W());
            hasProperty = await N(iFilePath, "/blockSize");
            if (hasProperty) rFileProps.SetBlockSize(W());
            hasProperty = await N(iFilePath, "/childrenNum");
            if (hasProperty) rFileProps.SetChildrenNum(W());
            hasProperty = await N(iFilePath, "/group");
            if (hasProperty) rFileProps.SetGroup(c());
            hasProperty = await N(iFilePath, "/modificationTime");
            if (hasProperty) rFileProps.SetModificationTime(W());
            hasProperty = await N(iFilePath, "/pathSuffix");
            if (hasProperty)
			{
				infoBuffer = new TextBuffer();
				infoBuffer.E(c());
				rFileProps.SetPathSuffix(infoBuffer.x());
			}

			hasProperty = await N(iFilePath, "/owner");
            if (hasProperty) rFileProps.SetOwner(c());
            hasProperty = await N(iFilePath, "/permission");
            if (hasProperty) rFileProps.SetPermission(c());
            hasProperty = await N(iFilePath, "/replication");
            if (hasProperty)
			{
				rFileProps.SetReplication(S());
			} // End If
			hasProperty = await N(iFilePath, "/length");
            if (hasProperty) rFileProps.SetLength(W());
            hasProperty = await N(iFilePath, "/symlink");
            if (hasProperty) rFileProps.SetSymlink(c());
            hasProperty = await N(iFilePath, "/type");
            if (hasProperty)
			{
				// "DIRECTORY" maps to 1, "SYMLINK" to 2, and any other type string to 0.
				if (s("DIRECTORY", c()) == 0)
				{
					rFileProps.SetFileType(1);
				}
				else
				{
					if (s("SYMLINK", c()) == 0)
					{
						rFileProps.SetFileType(2);
					}
					else
					{
						rFileProps.SetFileType(0); // FILE
					}
				}

			}

		}

		/// <summary>
		/// Asks the name node where the data should go instead of following a redirect. The code is
		/// 5 for CREATE, 1 for OPEN and 2 for any other method, such as APPEND. On return outUrl
		/// holds the data node Location, replacing the name node URL built into it.
		/// </summary>
		protected internal async System.Threading.Tasks.Task ConnectDataNodeAsync(string filePath, string method, TextBuffer outUrl)
		{
			int redirectKind;
			bool hasProperty;
			{
				redirectKind = 2;
				if (s(method, "CREATE") == 0)
				{
					redirectKind = 5;
				}
				else if (s(method, "OPEN") == 0)
				{
					redirectKind = 1;
				}
				BuildUrl(method, filePath, outUrl);
				if (s(method, "CREATE") == 0)
                {
                    // Only CREATE sends overwrite (from T()) and the creation permission; APPEND
                    // sends neither.
                    oQ("overwrite", (T() ? "true" : "false"));
					// Pass along a creation mask
                    oD("permission", createPermission.x());
				}
                oQ("noredirect", "true");
                await M(outUrl.x(), redirectKind, "");
				hasProperty = await I("/json/Location", outUrl);
                // verify we got a location to redirect to
				if (!(hasProperty) || (outUrl.F() == 0)) throw new ApiException(600, "Server didn't redirect to a data node.");
			}

		}

		/// <summary>
		/// Order matters: the temp file is written first, ifh is raised, the data node is resolved
		/// with normal request parameters, and only then is dataNodeRequest set for the data
		/// transfer. The finally block clears ifh, calls wx, deletes the temp file only if one was
		/// made, and calls da.
		/// </summary>
		private async System.Threading.Tasks.Task CreateFileAsync(string filePath, bool append, bool uploadData)
		{
			TextBuffer tempFile;
			TextBuffer dataNodeUrl;
			bool tempFileCreated;
			bool hasData;
			long dataSize;
			int method;
			wo();
			tempFile = new TextBuffer();
			tempFileCreated = false;
			dataSize = FG(buffer);
			// A temp file is made only for uploads that have buffer data or a set ife, and only
			// when wQ() allows it. dataSize is then taken from the temp file.
			if (uploadData && (dataSize > 0 || ife != null) && wQ())
			{
				FB(tempFile);
				await M(tempFile.x(), true, buffer, ife);
				tempFileCreated = true;
				dataSize = Fr(tempFile.x());
			}
			try
			{
				// While ifh is true, WriteAsync's finally skips wr(), so wr() runs once here
				// rather than again after the write.
				ifh = true;
				dataNodeUrl = new TextBuffer();
				wr();
				// Resolve the data path and retrieve the correct data node
				await ConnectDataNodeAsync(filePath, append ? "APPEND" : "CREATE", dataNodeUrl);
				hasData = await FY(tempFile.x());
				// Matches the codes ConnectDataNodeAsync uses for those ops: 2 for APPEND, 5 for
				// CREATE.
				method = append ? 2 : 5;
				// Set after ConnectDataNodeAsync, so the name node request still got user.name and
				// the stored parameters. The data node URL goes out unchanged.
				dataNodeRequest = true;
				FN(dataSize);
				if (hasData)
				{
					await WriteAsync(dataNodeUrl.x(), method, buffer.v(), buffer.H(), true);
				}
				else
				{
					await M(dataNodeUrl.x(), method, "");
				}
			}
			finally
			{
				ifh = false;
				wx();
				if (tempFileCreated) FI(tempFile.x());
				da();
			}
		}

		/// <summary>
		/// With skipExisting true, names that oK finds in ifg are skipped. The only call shown
		/// passes false, so every stored pair is added again.
		/// </summary>
		private void AddParameters(bool skipExisting)
		{
			int i;
			NameValuePair param;
			for (i = 0; i < parameters.Count; i++)
			{
				param = (NameValuePair)parameters[i];
				if (skipExisting && oK(ifg, param.F())) continue;
				oQ(param.F(), param.E());
			}
		}

		/// <summary>
		/// Adds user.name and the stored parameters, then takes any query already in url, registers
		/// each pair again, cuts the query off, and rebuilds it from ifg.
		/// </summary>
		private void BuildRequestUrl(string url, TextBuffer outUrl)
		{
			int queryStart;
			int i;
			outUrl.E(url);
			outUrl.H();
			// Data node URLs from a Location are used exactly as received.
			if (dataNodeRequest) return;
			if (authMechanism == 1 && userName.F() > 0)
			{
				oQ("user.name", userName.x());
			}
			AddParameters(false);
			queryStart = outUrl.mF('?');
			if (queryStart > -1)
			{
				JsonWriter pairs = new JsonWriter();
				q(outUrl.mQ(queryStart + 1), "&", pairs);
				outUrl.U(0, queryStart);
				TextBuffer name = new TextBuffer();
				TextBuffer value = new TextBuffer();
				for (i = 0; i < pairs.x(); i++)
				{
					name.E(pairs.eh(i));
					int separator = name.mF('=');
					// For "b" or "c=", the value is empty and the name is cut at "="; for "a=1",
					// it is name a with value 1; a pair such as "=v" with "=" first hits continue
					// and is dropped.
					if (separator < 0 || !(separator < name.F() - 1))
					{
						value.T();
						if (separator > 0) name.U(0, separator);
					}
					else if (separator > 0)
					{
						value.E(name.mQ(separator + 1));
						name.U(0, separator);
					}
					else
					{
						continue;
					}
					oQ(name.x(), value.x());
				}
			}
			// Writes each pair of ifg, putting "?" before the first and "&" before the rest, with
			// name and value both passed through mU.
			for (i = 0; i < ifg.Count; i++)
			{
				NameValuePair param = (NameValuePair)ifg[i];
				outUrl.L(i > 0 ? '&' : '?');
				outUrl.mU(param.F());
				outUrl.L('=');
				outUrl.mU(param.E());
			}
		}

		protected internal override async System.Threading.Tasks.Task WriteAsync(string dataPath, int method, byte[] dataArr, int dataLen, bool requireRedirect)
		{
			TextBuffer requestUrl;
			// If the data length is negative, use the whole array
			if (dataLen < 0) dataLen = dataArr.Length;
			requestUrl = new TextBuffer();
			try
			{
				BuildRequestUrl(dataPath, requestUrl);
                // The EncodeURL choice follows ByteSegmentFactory.Fb on the finished URL. It goes
                // through this class's ExecuteRequestAsync, which does not handle it and passes it
                // to the base.
                await ExecuteRequestAsync(ByteSegmentFactory.Fb(requestUrl.x()) ? "EncodeURL=FALSE" : "EncodeURL=TRUE");
                base.co(requestUrl.x());
                g(dataArr, 0, dataLen);
                await oN(method, requireRedirect);
			}
			finally
			{
				// wr() runs here only for writes not started by CreateFileAsync. wl() and da() run
				// after every write, which also clears dataNodeRequest.
				if (!ifh) wr();
				wl();
				da();
			}
		}

		/// <summary>
		/// Clears dataNodeRequest and resets JG to 0, undoing JG(1) from OpenStreamAsync, before
		/// the base cleanup.
		/// </summary>
		protected internal override void da()
		{
            dataNodeRequest = false;
            JG(0);
            base.da();
		}

        /// <summary>
        /// Always ends by throwing. The message reads "Server Error [exception]", plus ": message"
        /// when present. Any parsing failure replaces it with a fixed text. SecurityException or
        /// AccessControlException in the text gives 603; anything else gives 600.
        /// </summary>
        protected internal override async System.Threading.Tasks.Task ReadResponseAsync(TextBuffer responseBuffer)
        {
            TextBuffer tmpBuffer = new TextBuffer();
            B();

            try
            {
                O.B(responseBuffer.x());
                await O.pX();
                O.q("/json/RemoteException/exception");
                tmpBuffer.O("Server Error [%s]", new object[] {c()});
                if (await I("/json/RemoteException/message"))
                {
                    tmpBuffer.x(": ");
                    tmpBuffer.x(c());
                }
            }
            catch (Exception)
            {
                tmpBuffer.E("Unable to parse the response error from the received data.");
            }

            if (tmpBuffer.ma("SecurityException") || tmpBuffer.ma("AccessControlException"))
            {
                throw new ApiException(603, tmpBuffer.x());
            }
            else
            {
                throw new ApiException(600, tmpBuffer.x());
            }
        }

        // End Of Methods

        ////////////////////////////////////////////////////////////////////////
        // Events                                                             //
        ////////////////////////////////////////////////////////////////////////

        public void FireResourceList(string name, string path, int absPath, long size, long childNum, long modified, string uid, string gid, string mask, int permissions)
        {
            if (eventRaiser != null)
            {
                eventRaiser.FireResourceList(name, path, absPath, size, childNum, modified, uid, gid, mask, permissions);
            }
        }
    }
}
