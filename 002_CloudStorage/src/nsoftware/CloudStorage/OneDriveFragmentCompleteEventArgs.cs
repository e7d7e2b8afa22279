/*
 * Reports the number of the fragment that finished and the total fragment count.
 */
using System;

namespace nsoftware.CloudStorage {
	public class OneDriveFragmentCompleteEventArgs : System.EventArgs {
		public int			FragmentNumber		{ get { return _FragmentNumber; } }
		public int			FragmentCount		{ get { return _FragmentCount; } }
		/// <summary>
		/// Interrupt alone has a setter, so a handler can change _Interrupt. The other properties
		/// are read-only.
		/// </summary>
		public bool			Interrupt			{ get { return _Interrupt; } set { _Interrupt = value; } }

		internal String Charset = null;
		internal int _FragmentNumber;
		internal int _FragmentCount;
		internal bool _Interrupt;


		public OneDriveFragmentCompleteEventArgs() {}
	}
}
