/*
 * Describes one file-system entry returned by a status request or a directory listing. Times,
 * block size, child count, length, replication and a type code are kept as numbers, while group,
 * path suffix, owner, full path, permission and symlink are kept in text buffers. The WebHDFS
 * client fills an instance field by field from the JSON reply, then either derives the full path
 * from a parent through BuildFullPath or sets it directly. Clone and CopyFrom move every one of
 * the thirteen fields through the getters and setters, which is how cached listing entries are
 * handed out without being shared.
 */
using System;
using System.Net.Sockets;
using System.Windows.Forms;
using Microsoft;
using Microsoft.Win32;
using nsoftware.CloudStorage;
using System.Runtime.CompilerServices;

namespace CloudStorage {
	// for creating items in listfilestatus result sets
	internal sealed class FileStatus : System.ICloneable {
		public FileStatus() {
			Reset();
		}
		public void Reset() { // Clear
			accessTime = 0;
			blockSize = 0;
			childrenNum = 0;
			modificationTime = 0;
			replication = 0;
			length = 0;
			fileType = 0;
			group.E();
			pathSuffix.E(); 
			owner.E();
			fullPath.E(); 
			permission.E(); 
			symlink.E();
		}
		public long GetAccessTime() { //AccessTime.get
			return accessTime;
		}
		public void SetAccessTime(long value) { //AccessTime.set
			accessTime = value;
		}
		public long GetBlockSize() { //BlockSize.get
			return blockSize;
		}
		public void SetBlockSize(long value) { //BlockSize.set
			blockSize = value;
		}
		public long GetChildrenNum() { //ChildrenNum.get
			return childrenNum;
		}
		public void SetChildrenNum(long value) { //ChildrenNum.set
			childrenNum = value;
		}
		public string GetGroup() { //Group.get
			return group.A();
		}
		public void SetGroup(string value) { //Group.set
			group.W(value);
		}
		public long GetModificationTime() { //ModificationTime.get
			return modificationTime;
		}
		public void SetModificationTime(long value) { //ModificationTime.set
			modificationTime = value;
		}
		public string GetPathSuffix() { //PathSuffix.get
			return pathSuffix.A();
		}
		public void SetPathSuffix(string value) { //PathSuffix.set
			pathSuffix.W(value);
		}
		public string GetOwner() {
			return owner.A();
		}
		public void SetOwner(string value) {
			owner.W(value);
		}
		public string GetFullPath() { //FilePath.get
			return fullPath.A();
		}
		public void SetFullPath(string value) { //FilePath.set
			fullPath.W(value);
		}
		/// <summary>
		/// Leaves the full path alone when there is no suffix. Otherwise the suffix follows the
		/// parent directly, so the caller supplies a parent ending in '/', as ParseFileStatusList
		/// does: "/dir/" and "a.txt" give "/dir/a.txt".
		/// </summary>
		internal void BuildFullPath(string parentPath) {
			if (pathSuffix.g() == 0) return;
			fullPath.W(parentPath);
			fullPath.U(pathSuffix.A());
		}
		public string GetPermission() {
			return permission.A();
		}
		public void SetPermission(string value) {
			permission.W(value);
		}
		public int GetReplication() { //Replication.get
			return replication;
		}
		public void SetReplication(int value) { //Replication.set
			replication = value;
		}
		public long GetLength() { //Length.get
			return length;
		}
		public void SetLength(long value) { //Length.set
			length = value;
		}
		public string GetSymlink() { //Symlink.get
			return symlink.A();
		}
		public void SetSymlink(string value) { //Symlink.set
			symlink.W(value);
		}
		/// <summary>
		/// 0 is a file, 1 a folder and 2 a symlink, as ParseFileStatus assigns them; DownloadFile
		/// refuses type 1.
		/// </summary>
		public int GetFileType() {
			return fileType;
		}
		public void SetFileType(int value) {
			fileType = value;
		}
		public object Clone() { // a copy with text buffers of its own
			FileStatus copy = new FileStatus();
			copy.CopyFrom(this);
			return copy;
		}
		/// <summary>
		/// The full path is copied as stored rather than rebuilt, so the copy keeps the source's
		/// path even when its suffix is empty.
		/// </summary>
		public void CopyFrom(FileStatus other) {
			SetAccessTime(other.GetAccessTime());
			SetBlockSize(other.GetBlockSize());
			SetChildrenNum(other.GetChildrenNum());
			SetGroup(other.GetGroup());
			SetModificationTime(other.GetModificationTime());
			SetPathSuffix(other.GetPathSuffix());
			SetOwner(other.GetOwner());
			SetFullPath(other.GetFullPath());
			SetPermission(other.GetPermission());
			SetReplication(other.GetReplication());
			SetLength(other.GetLength());
			SetSymlink(other.GetSymlink());
			SetFileType(other.GetFileType());
		}
		private long accessTime;
        private long blockSize;
        private long childrenNum;
		private long modificationTime;
		private int replication;
        private long length;
        private int fileType;
		private TextBuffer2 group = new TextBuffer2();
		private TextBuffer2 pathSuffix = new TextBuffer2();
		private TextBuffer2 owner = new TextBuffer2();
		private TextBuffer2 fullPath = new TextBuffer2();
		private TextBuffer2 permission = new TextBuffer2();
		private TextBuffer2 symlink = new TextBuffer2();
	}
}
