/*
 * Sends one request through the flv object and waits on the shared fjz state, reads the response
 * status lines and checks that the body arrived in full, and writes request bodies in chunks read
 * from a content source. SendRequestAsync builds and sends the headers, then any post data, fxt
 * source or fxu bytes as the body, then awaits jj() until fjz reaches 4. ReadResponseAsync resets
 * fjz to 0 and handles one status line per pass. The fla, fjz, fks and fki fields are shared by
 * both methods, and the start and end transfer events are fired from finally blocks keyed on fks
 * and fki.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace CloudStorage
{
	internal partial class Http2Connection : TransportBase
	{


		#region Methods [Async]

		private async Task SendRequestAsync(string RequestUrl, bool CountHeaderBytes)
		{
			this.fmo.Clear();
			this.fmg.g();
			if (!this.jt())
			{
				this.cQ(RequestUrl);
			}
			else
			{
				this.Fc("Already Connected. Sending Request: " + RequestUrl + " (HTTP " + this.flb + ") to " + this.mT());
			}
			// A non-empty jR replaces the URL passed in, so header building and the requested URL
			// both use jR from here on.
			if (this.jR.Length > 0)
			{
				RequestUrl = this.jR;
			}
			if (!this.BC())
			{
				throw new ApiException(166, "Plaintext URLs are not supported over HTTP/3.");
			}
			if (!this.jt())
			{
				await this.flv.InitializeAsync();
				this.V("Remote Host IP: " + this.flv.kh(), "Info");
			}
			bool hasUploadBody = false;
			long transferId = -1L;
			try
			{
				// uploadSize stays 0 unless CountHeaderBytes and J() are both true; it is then the
				// base-class J() value plus the post data length, e.g. 1000 plus 24 bytes in s
				// gives 1024.
				long uploadSize = 0L;
				if (CountHeaderBytes && this.J())
				{
					uploadSize = ((TransportBase)this).J() + this.s.Length;
				}
				NameValueList headers = await this.flv.BuildHeadersAsync(this.j, RequestUrl, this.Z ? this.fkk : this.fkl);
				transferId = this.flv.OpenRequestStream();
				fmd = await this.cp(RequestUrl);
				string headerText = "";
				// headers holds names and values in alternating slots, so the loop steps by two
				// and pairs each index with the next one.
				for (int headerIndex = 0; headerIndex < headers.Count; headerIndex += 2)
				{
				     headerText = headerText + headers[headerIndex] + ": " + headers[headerIndex + 1] + "\r\n";
				}
				fmd = bch.S(headerText);
				V("Sending Headers", "Info");
				if (fmv >= 3)
				{
					headerText = dm(headerText);
					V(headerText, "RequestHeaders");
				}
				// A body is expected when uploadSize is positive or fkf is set with a non-null
				// fxt; only when none is expected does the header call pass true as its last
				// argument.
				hasUploadBody = uploadSize > 0 || (fkf && fxt != null);
				await this.flv.SendHeadersAsync(transferId, headers, !hasUploadBody);
				if (hasUploadBody)
				{
					Q("Upload Size: " + uploadSize, "Info");
					fxy[0].U = uploadSize;
					fxx = 0L;
					// Start transfer fires here when fks is empty or fki is set, which within this
					// branch matches the condition the finally block uses to fire end transfer.
					if (fks.Length == 0 || fki)
					{
						FireStartTransfer(0);
					}
					if (s.Length > 0)
					{
						Q("Preparing PostData", "Info");
						await this.flv.SendBodyAsync(transferId, (ConnectionSettings)new ByteArrayContent(s), true);
					}
					// fxt takes priority over fxu; fxt is set to null after sending only when bty
					// is true, the same flag passed to SendBodyAsync.
					if (fxt != null)
					{
						await this.flv.SendBodyAsync(transferId, fxt, bty);
						if (bty)
						{
							fxt = null;
						}
					}
					else if (fxu != null && fxu.Length > 0)
					{
						try
						{
							await this.flv.SendBodyAsync(transferId, (ConnectionSettings)new StreamWrapper(new MemoryContent(fxu)), true);
						}
						catch (IOException ioError)
						{
							throw new ApiException(ioError, 151, "Cannot open AttachedFile: " + ApiException.x(ioError));
						}
					}
				}
				else if (fki)
				{
					FireStartTransfer(0);
				}
				Q("Request Sent", "Info");
				await this.Jo(true);
				// Waits by repeatedly awaiting jj() until fjz reaches 4 or jt() turns false.
				while (jt() && fjz != 4)
				{
					await this.jj();
				}
				headers = null;
				headerText = null;
			}
			catch (Exception fault)
			{
				// Any failure while sending releases the flv transport before being rethrown as
				// ApiException, so the draining step below is skipped.
				flv.ReleaseTransport();
				throw new ApiException(fault);
			}
			try
			{
				if (transferId >= 0)
				{
					await this.flv.DrainRequestStreamAsync(transferId);
				}
				if (!i)
				{
					await this.flv.D();
				}
				p();
			}
			finally
			{
				// End transfer fires even if draining or D() throws.
				if ((hasUploadBody && fks.Length == 0) || fki)
				{
					FireEndTransfer(0);
				}
			}
		}

		/// <summary>
		/// pendingError is rethrown only when ByteSegmentFactory.Fp accepts the final status line;
		/// a stored bci error is thrown instead when no pendingError was passed.
		/// </summary>
		private async Task ReadResponseAsync(Exception pendingError)
		{
			bool endFired = false;
			try
			{
				((TransferGate)btf).W(true);
				fjz = 0;
				await UpdateResponseStateAsync(true, 0L);
				// Each pass parses one status line, sets fjz to 1 and awaits jj() until fjz
				// changes, so a further pass happens only if fjz returns to 0.
				while (jt() && fjz == 0)
				{
					Q("Response Received", "Info");
					fla = await B(0, BS());
					try
					{
						string codeText = cb(this.fla);
						string reasonText = cM(this.fla);
						l(xx(), int.Parse(codeText.Trim()), reasonText);
						Q("Status Line: " + this.fla, "Info");
					}
					catch (Exception)
					{
						// When the status code will not parse, fjz becomes 2, the raw line plus
						// CRLF is replayed through Y, and jj() is awaited until fjz leaves 2
						// before error 163 is thrown.
						fjz = 2;
						fkb = 1;
						await ((HttpProxyTunnel)this).cl(false);
						await Y(ByteSegmentFactory.ct(fla + "\r\n", BS()), false);
						((HttpProxyTunnel)this).Fs(ComponentCore.bbs);
						await Jo(true);
						while (jt() && fjz == 2)
						{
							await jj();
						}
						throw new ApiException(163, "HTTP protocol error. Cannot parse response code in \"" + d + "\".");
					}
					fla = d;
					fmg.g();
					fmo.Clear();
					fjz = 1;
					await Jo(true);
					while (jt() && fjz == 1)
					{
						await jj();
					}
				}
				if (pendingError == null && bci != null)
				{
					throw bci;
				}
				while (jt() && fjz != 3 && (fjy != 3 || fjz != 2))
				{
					await jj();
				}
				// This check matters only when the wait above stopped because jt() turned false:
				// fka of 2 or 3 reports incomplete chunked data, fka of 1 with a positive fkc
				// reports incomplete data, and other values pass.
				if (fjz != 3 && (fjy != 3 || fjz != 2))
				{
					if (fka == 3 || fka == 2)
					{
						throw new ApiException(164, "Connection was closed before all chunked data was received. Chunked data is incomplete.");
					}
					if (fka == 1 && fkc > 0)
					{
						throw new ApiException(165, "Connection was closed before all data was received. Http response data is incomplete.");
					}
				}
				Q("Transfer Complete", "Info");
				Fc("Response: " + fla + ", " + h.ToString() + " Bytes Transferred");
				if (pendingError != null && ByteSegmentFactory.Fp(this.fla))
				{
					throw new ApiException(pendingError);
				}
				p();
			}
			finally
			{
				await Jo(false);
				((TransferGate)btf).W(false);
				// statusCode stays -1 when fla has no parsable code; for 401 or 407, end transfer
				// fires inside finally even if an exception is escaping, and endFired blocks a
				// second call below.
				int statusCode = -1;
				try
				{
					statusCode = int.Parse(cb(this.fla).Trim());
				}
				catch (Exception)
				{
				}
				if ((statusCode == 401 || statusCode == 407) && fks.Length == 0)
				{
					endFired = true;
					FireEndTransfer(1);
				}
			}
			// Being after the finally block, this end transfer fires only when no exception
			// escaped.
			if (fks.Length == 0 && !endFired)
			{
				FireEndTransfer(1);
			}
		}

		/// <summary>
		/// Uses a buffer of fmr bytes when fkf is set and fmr is positive, else 8192 bytes; with
		/// fkf set, each chunk is preceded by its Fj length text plus CRLF and followed by
		/// ComponentCore.H.
		/// </summary>
		private async Task WriteBodyAsync(ConnectionSettings content, string uploadName, bool ownsContent)
		{
			int chunkLength = 0;
			byte[] buffer = null;
			try
			{
				try
				{
					if (fkf && fmr > 0)
					{
						buffer = new byte[fmr];
					}
					else
					{
						buffer = new byte[8192];
					}
					Q("Sending Body", "Info");
					// Reading stops once c returns 0 or less, so an empty chunk is never written.
					while ((chunkLength = await content.c(buffer, 0, buffer.Length)) > 0)
					{
						if (fkf)
						{
							if (fmv >= 3)
							{
								V(ByteSegmentFactory.Fj(chunkLength) + "\r\n", "RequestBody");
							}
							await I(ByteSegmentFactory.Fj(chunkLength) + "\r\n", 1);
						}
						if (fmv >= 3)
						{
							V(ByteSegmentFactory.cD(buffer, 0, chunkLength), "RequestBody");
						}
						await c(buffer, 0, chunkLength, 2);
						if (fkf)
						{
							if (fmv >= 3)
							{
								V("\r\n", "RequestBody");
							}
							await C(ComponentCore.H, 1);
						}
					}
					buffer = null;
				}
				catch (Exception failure)
				{
					string errorMessage = "Cannot upload " + uploadName + ": " + ApiException.x(failure);
					throw new ApiException(failure, 151, errorMessage);
				}
			}
			finally
			{
				// Only owned content is closed through iY, and an IOException from that close is
				// swallowed so it cannot replace an upload error already being thrown.
				if (ownsContent)
				{
					try
					{
						content.iY();
					}
					catch (IOException)
					{
					}
				}
			}
		}

		/// <summary>
		/// Same read loop as WriteBodyAsync, but with no per-chunk length text; each read goes
		/// straight to flu.SendDataAsync with false as its last argument.
		/// </summary>
		private async Task WriteBodyToStreamAsync(ConnectionSettings content, string label, bool ownsContent)
		{
			Q("Sending Body", "Info");
			int chunkLength = 0;
			byte[] buffer = null;
			try
			{
				try
				{
					// The buffer is sized by flu.GetMaxFrameSize(), so each write passed to flu fits that limit.
					buffer = new byte[flu.GetMaxFrameSize()];
					while ((chunkLength = await content.c(buffer, 0, buffer.Length)) > 0)
					{
						// Chunks are logged through ByteSegmentFactory.v and FE only when fmv is 3
						// or more.
						if (fmv >= 3)
						{
							V(ByteSegmentFactory.FE(ByteSegmentFactory.v(8, buffer, 0, chunkLength, true)), "RequestBody");
						}
						await flu.SendDataAsync(buffer, 0, chunkLength, false);
					}
					buffer = null;
				}
				catch (Exception failure)
				{
					// Any read or send failure is rethrown as ApiException 151 naming the label.
					string errorMessage = "Cannot upload " + label + ": " + ApiException.x(failure);
					throw new ApiException(failure, 151, errorMessage);
				}
			}
			finally
			{
				if (ownsContent)
				{
					try
					{
						content.iY();
					}
					catch (IOException)
					{
					}
				}
			}
		}
		#endregion
	}
}
