/*
 * Writes a payload to a remote path and turns server error responses into ApiException codes.
 * WriteAsync makes a fixed series of calls on the client before awaiting the send, and its finally
 * block runs cleanup even when the send fails. ParseErrorAsync reads the error message as JSON,
 * builds "Server Error [code]: message" text and picks an exception code from keywords in that
 * text.
 */
using System;
using System.Windows.Forms;
using System.Threading.Tasks;

namespace CloudStorage {
	internal partial class B2Client : DriveClientBase, IB2Account, IEventSource, IStorageClient {

		protected internal override async Task WriteAsync(string path, int timeout, byte[] payload, int payloadLength, bool append)  {
			// A negative length means the whole array: -1 with a 64-byte payload sends 64 bytes.
			if (payloadLength < 0) payloadLength = payload.Length;
			TextBuffer _str = new TextBuffer();
			try { 
				if (this.C == 0) { this.jQ(this.dhq.x()); }
				this.mw(path, _str);
                this.Gw();
				this.Gl();
				this.co(_str.x());
				this.g(payload, 0, payloadLength);
				await this.oN(timeout, append);
			} finally { 
				if (!this.ifh) this.wr();
				this.wl(); this.da(); 
			}
		}


		private async Task ParseErrorAsync(TextBuffer message) {
			TextBuffer log = new TextBuffer();
			((DriveClientBase)this).B();
			try {
				((DriveClientBase)this).O.B(message.x());
				await ((DriveClientBase)this).O.pX();
				((DriveClientBase)this).O.q("/json/code");
				log.O("Server Error [%s]", new Object[] {this.c()});
				// The message part is added only when "/json/message" is found and q() returns
				// false.
				if (await this.I("/json/message") && !this.q()) { log.k(": %s", new Object[] {this.c()}); }
			} catch (Exception) {
				// Parse failures are swallowed, so the keyword checks below still throw an
				// ApiException.
				log.E("Unable to parse the response error from the received data.");
			}

			if (log.ma("bad_auth_token") || log.ma("expired_auth_token")) {
				int _c = 700;
				// With C at 0, or any value not listed, the code stays 700; 1 gives 701, and 2 or
				// 3 give 702.
				switch (this.C) {
					case 0: this.dhq.T(); break;
					case 1: _c = 701; break;
					case 2: _c = 702; break;
					case 3: this.j.T(); this.dhn.T(); _c = 702; break;
				}
				throw new ApiException(_c, log.x());
			}
			// Both keywords are needed for 702; otherwise auth-related text gives 603 and anything
			// else 600.
			if (log.ma("service_unavailable") && log.ma("busy")) { throw new ApiException(702, log.x()); }
			if (log.ma("unauthorized") || log.ma("unsupported")) { throw new ApiException(603, log.x()); }
			throw new ApiException(600, log.x());
		}
    }
}
