namespace nsoftware.async.CloudStorage {
	using System;

	///<summary> A GoogleStorageFragmentCompleteEventArgs object is included with the @link{GoogleStorage.OnFragmentComplete} event. </summary>
	public class GoogleStorageFragmentCompleteEventArgs : EventArgs {

		internal String Charset = null;

		/// <summary>
		/// The serial number of this fragment.
		/// </summary>
		/// <remarks>
		/// The serial number of this fragment.
		/// </remarks>
		public int FragmentNumber
		{
			get {
				return _FragmentNumber;
			}
		}
		internal int _FragmentNumber = 0;

		/// <summary>
		/// The total number of fragments.
		/// </summary>
		/// <remarks>
		/// The total number of fragments.
		/// </remarks>
		public int FragmentCount
		{
			get {
				return _FragmentCount;
			}
		}
		internal int _FragmentCount = 0;

		/// <summary>
		/// This parameter may be used to interrupt a data transfer.
		/// </summary>
		/// <remarks>
		/// This parameter may be used to interrupt a data transfer.
		/// </remarks>
		public bool Interrupt
		{
			get {
				return _Interrupt;
			}
			// Interrupt is the only property here with a setter, so it is the one way a handler
			// can signal back to the transfer. It starts false.
			set {
				_Interrupt = value;
			}
		}
		internal bool _Interrupt = false;
	}
}
