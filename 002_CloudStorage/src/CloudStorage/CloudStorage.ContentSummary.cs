/*
 * Holds a directory summary: directory and file counts, quota, length, space quota and space
 * consumed. It also keeps three parallel lists of per-type quota, name and consumed values, which
 * AddTypeQuota grows in step. A selected index picks one entry from those lists, and the
 * GetCurrentType getters read that entry or return -1, an empty string or 0 while nothing is
 * selected. Reset restores the defaults, and Clone gives the copy lists of its own.
 */
using System;
using System.Runtime.CompilerServices;

namespace CloudStorage {
	internal sealed class ContentSummary : System.ICloneable { // for hadoop (full) contentsummary
		public ContentSummary() { Reset(); }
		/// <summary>
		/// Quota and space quota start at -1 while the counts start at 0. The index goes back to -1
		/// together with the lists, so it never points past them.
		/// </summary>
		public void Reset() { // Clear
			directoryCount = 0;
			fileCount = 0;
			quota = -1;
			length = 0;
			spaceQuota = -1;
			spaceConsumed = 0;
			currentTypeIndex = -1;
			typeNames.S();
			typeQuotas.x();
			typeConsumed.x();
		}
		/// <summary>
		/// GetTypeCount reads only the quota list, so all three lists must be appended together to
		/// keep index i meaning the same type in each.
		/// </summary>
		internal void AddTypeQuota(long quotaValue, string typeName, long consumed) { // AddQuotaUsed
			typeQuotas.O(quotaValue);
			typeNames.O(typeName);
			typeConsumed.O(consumed);
		}
		public long GetDirectoryCount() { //DirectoryCount.get
			return directoryCount;
		}
		public void SetDirectoryCount(long value) { //DirectoryCount.set
			directoryCount = value;
		}
		public long GetFileCount() { //FileCount.get
			return fileCount;
		}
		public void SetFileCount(long value) { //FileCount.set
			fileCount = value;
		}
		public long GetQuota() { //Quota.get
			return quota;
		}
		public void SetQuota(long value) { //Quota.set
			quota = value;
		}
		public long GetLength() { //Length.get
			return length;
		}
		public void SetLength(long value) { //Length.set
			length = value;
		}
		public long GetSpaceQuota() { //SpaceQuota.get
			return spaceQuota;
		}
		public void SetSpaceQuota(long value) { //SpaceQuota.set
			spaceQuota = value;
		}
		public long GetSpaceConsumed() { //SpaceConsumed.get
			return spaceConsumed;
		}
		public void SetSpaceConsumed(long value) { //SpaceConsumed.set
			spaceConsumed = value;
		}
		public long GetCurrentTypeQuota() {
			return (currentTypeIndex > -1) ? typeQuotas.x(currentTypeIndex) : -1;
		}
		public int GetTypeCount() { //Count.get
			return typeQuotas.O();
		}
		public int GetCurrentTypeIndex() { //SelectedIndex.get
			return currentTypeIndex;
		}
		public void SetCurrentTypeIndex(int value) { //SelectedIndex.set
			// Values outside -1 to count-1 are ignored and the old selection stays. With two
			// types, 2 is dropped, 1 selects the second entry and -1 clears the selection.
			if ((value >= -1) && (value < GetTypeCount())) currentTypeIndex = value;
		}
		public string GetCurrentTypeName() { //Type.get
			return (currentTypeIndex > -1) ? typeNames.F(currentTypeIndex) : "";
		}
		public long GetCurrentTypeConsumed() { //TypeConsumed.get
			return (currentTypeIndex > -1) ? typeConsumed.x(currentTypeIndex) : 0;
		}
		public object Clone() {
			// MemberwiseClone carries over the counts, quotas and selected index as they are, so
			// the copy keeps the same selection.
			ContentSummary copy = (ContentSummary)MemberwiseClone();
			// The type lists are copied, so Reset or AddTypeQuota on either one leaves the other as it was.
			copy.typeQuotas = new LongList();
			copy.typeNames = new StringList();
			copy.typeConsumed = new LongList();
			for (int i = 0; i < GetTypeCount(); i++) copy.AddTypeQuota(typeQuotas.x(i), typeNames.F(i), typeConsumed.x(i));
			return copy;
		}
		private long directoryCount;
        private long fileCount;
        private long quota;
        private long length;
        private long spaceQuota;
        private long spaceConsumed;
        private int currentTypeIndex;
		private LongList typeQuotas = new LongList();
		private StringList typeNames = new StringList();
		private LongList typeConsumed = new LongList();
	}
}
