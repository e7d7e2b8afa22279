/*
 * Carries a single read-only SSL status message to event handlers.
 */
namespace nsoftware.CloudStorage {
    using System;


    public class CloudFilesSSLStatusEventArgs : System.EventArgs {

		internal string Charset = null;

		internal string _Message = null;
		public string Message {
			get { return _Message; }
		}

    }
}
