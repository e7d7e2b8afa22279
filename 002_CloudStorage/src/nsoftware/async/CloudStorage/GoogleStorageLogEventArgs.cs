namespace nsoftware.async.CloudStorage {
	using System;

	///<summary> A GoogleStorageLogEventArgs object is included with the @link{GoogleStorage.OnLog} event. </summary>
	public class GoogleStorageLogEventArgs : EventArgs {

		internal String Charset = null;

		/// <summary>
		/// The level of detail that is logged.
		/// </summary>
		/// <remarks>
		/// The level of detail that is logged.
		/// </remarks>
		public int LogLevel
		{
			get {
				return _LogLevel;
			}
		}
		/// <summary>
		/// LogLevel is a raw int and LogType a free string; neither is checked against a fixed set
		/// here. They default to 0 and null.
		/// </summary>
		internal int _LogLevel = 0;

		/// <summary>
		/// One line of the log.
		/// </summary>
		/// <remarks>
		/// One line of the log.
		/// </remarks>
		public string Message
		{
			get {
				return _Message;
			}
		}
		internal string _Message = null;

		/// <summary>
		/// The type of event described by the log message.
		/// </summary>
		/// <remarks>
		/// The type of event described by the log message.
		/// </remarks>
		public string LogType
		{
			get {
				return _LogType;
			}
		}
		internal string _LogType = null;
	}
}
