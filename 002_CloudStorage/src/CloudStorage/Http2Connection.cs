/*
 * Sends one HTTP request and reads its reply. Aa picks a path from the version string in flb, and
 * SendWithPlatformClientAsync carries out the platform-client path on HttpWebRequest. That path
 * fills the request from connection fields and from the header block B returns, chooses a proxy,
 * and can stream a body. It then waits for the response by polling, copies the response headers,
 * and either stores the body in fmh or hands it to k. Failures are wrapped as ApiException, with
 * code 151 for send and connect errors and 163 for read errors.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Threading;
using System.Runtime.CompilerServices;
using System.Security;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography;

namespace CloudStorage
{
	internal partial class Http2Connection : TransportBase
	{
		/// <summary>
		/// Only the exact strings "2.0" and "3.0" select the platform client and H; any other value
		/// of flb goes to x.
		/// </summary>
		public async Task Aa(string method, bool keepAlive)
		{
			Jh(flb);
			Q("HTTP Method: " + method, "Info");
			Q("HTTP Version: " + flb, "Info");
			C = flb;

			if (!jt())
				((HttpProxyTunnel)this).D("");

			V("UsePlatformHTTPClient: " + fle, "Info");
			// The logged value is true when flb is "3.0" or when J() returns true.
			V("UseInternalSecurityAPI: " + (flb.Equals("3.0") || ((ComponentCore)this).J()), "Info");

			if (flb.Equals("2.0")) {
				await SendWithPlatformClientAsync(method, keepAlive);
			} else if (flb.Equals("3.0")) {
				await H(method, keepAlive);
			} else {
				await x(method, keepAlive);
			}
		}

		/// <summary>
		/// When useSyncPath is true, the request body is uploaded before the response is awaited.
		/// When it is false, no body is written and only the start and end transfer events fire,
		/// and only if fki is set.
		/// </summary>
		async Task SendWithPlatformClientAsync(string method, bool useSyncPath)
		{
			// The timeout is jV() times blz. A result of 0 becomes -1 below, which HttpWebRequest
			// treats as no timeout.
			int timeoutMs = jV() * blz;
			int protocolFlags = 0;
			int protocolMask = wQ();

			// A protocol pair is added only when both of its bits are set in the mask. For
			// example, mask 240 keeps both 48 and 192, while mask 16 keeps neither.
			if ((protocolMask & 48) == 48) protocolFlags |= 48;
			if ((protocolMask & 192) == 192) protocolFlags |= 192;

			// The Enum.IsDefined checks skip values this runtime's SecurityProtocolType lacks.
			// ServicePointManager.SecurityProtocol is process-wide, and it is left untouched when
			// no flag is selected.
			if (Enum.IsDefined(typeof(SecurityProtocolType), 768)) {
				if ((protocolMask & 768) == 768) protocolFlags |= 768;
			}
			if (Enum.IsDefined(typeof(SecurityProtocolType), 3072)) {
				if ((protocolMask & 3072) == 3072) protocolFlags |= 3072;
			}

			if (protocolFlags != 0) {
				ServicePointManager.SecurityProtocol = (SecurityProtocolType)protocolFlags;
			}

			string requestUrl = j + "://" + R + ":" + flw.ToString () + fkl;

			HttpWebRequest request = (HttpWebRequest)WebRequest.Create (new Uri (requestUrl));
			request.Method = method;

			// needsAuthRetry decides whether the Authorization header from B is copied. It becomes
			// true when fkt is set and h is 0, or when fkt is empty and h is none of 2, 4 or 5.
			bool needsAuthRetry = false;
			if (((TransportBase)this).h == 2) {
				request.Headers["Authorization"] = e;
			}

			if ((fkt == null || fkt.Length == 0) && (((TransportBase)this).h == 4 || ((TransportBase)this).h == 5)) {
				request.Credentials = CredentialCache.DefaultCredentials;
			} else if (fkt != null && fkt.Length > 0) {
				request.Credentials = new NetworkCredential (fkt, fku, btg);
				if (((TransportBase)this).h == 0) needsAuthRetry = true;
			} else if (((TransportBase)this).h != 2) {
				needsAuthRetry = true;
			}

			request.AllowAutoRedirect = (fkr != 0);
			request.SendChunked = fkf;
			request.KeepAlive = i;
			request.PreAuthenticate = fln;
			if (fke) {
				request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
			}
			request.Timeout = (timeoutMs == 0) ? -1 : timeoutMs;
			request.ReadWriteTimeout = (timeoutMs == 0) ? -1 : timeoutMs;

			cV (request);

			if (fma != null && fma.Length > 0) {
				request.ContentType = fma;
			}

			// With buffering off, the body goes straight to the network, so ContentLength copied
			// from the headers below, or SendChunked, must match what is actually written.
			request.AllowWriteStreamBuffering = false;

			fmd = await cp (method);

			NameValueList headers = new NameValueList ();
			// HttpWebRequest rejects restricted headers set through its Headers collection, so
			// those are mapped to properties or skipped. Authorization falls through to the
			// generic copy only when needsAuthRetry is true. A non-numeric Content-Length or an
			// unparsable date throws here.
			HeaderParser.D (headers, await B (method, false));

			foreach (HeaderEntry header in headers) {
				string headerName = header.J ();
				switch (headerName) {
				case "Authorization":
					if (!needsAuthRetry)
						continue;
					break;
				case "Connection":
				case "Host":
				case "Proxy-Authorization":
				case "Transfer-Encoding":
					continue;
				case "Accept":
					request.Accept = header.U ();
					continue;
				case "Content-Type":
					request.ContentType = header.U ();
					continue;
				case "Content-Length":
					request.ContentLength = Int64.Parse (header.U ());
					continue;
				case "If-Modified-Since":
					request.IfModifiedSince = DateTime.Parse (header.U ());
					continue;
				case "Referer":
					request.Referer = header.U ();
					continue;
				case "User-Agent":
					request.UserAgent = header.U ();
					continue;
				case "Date":
					request.Date = DateTime.Parse (header.U ());
					continue;
				}
				request.Headers[header.J ()] = header.U ();
			}

			bool proxyConfigured = false;

			// When Q.D() is true, the system default proxy is used. Otherwise Q.r() codes 1, 4 and
			// 5 build an explicit proxy, with credentials from Q.B()/Q.x() if B() is non-empty and
			// default credentials if not. Code 0 leaves the proxy alone, and any other code throws
			// 118.
			if (((HttpProxyTunnel)this).Q.D ()) {
				request.Proxy = WebProxy.GetDefaultProxy ();
				proxyConfigured = true;
			} else {
				switch (((HttpProxyTunnel)this).Q.r ()) {
				case 1:
				case 4:
				case 5:
					request.Proxy = new WebProxy (((HttpProxyTunnel)this).Q.U (), ((HttpProxyTunnel)this).Q.T ());
					proxyConfigured = true;
					if (((HttpProxyTunnel)this).Q.B () != null && ((HttpProxyTunnel)this).Q.B ().Length > 0)
						request.Proxy.Credentials = new NetworkCredential (((HttpProxyTunnel)this).Q.B (), ((HttpProxyTunnel)this).Q.x ());
					else
						request.Proxy.Credentials = CredentialCache.DefaultCredentials;
					break;
				case 0: //no firewall
					break;
				default:
					throw new ApiException (118, "Only HTTP/NTLM/NEGOTIATE firewall tunnels are support with platform client.");
				}
			}

			// fmj is consulted only when Q configured nothing. fmj.y() selects the default proxy;
			// otherwise an explicit proxy is used when ByteSegmentFactory.Fp(fmj.x()) is false.
			if (!proxyConfigured) {
				if (fmj.y ()) {
					request.Proxy = WebProxy.GetDefaultProxy ();
				} else if (!ByteSegmentFactory.Fp (fmj.x ())) {
					request.Proxy = new WebProxy (fmj.x (), fmj.D ());
					if (!ByteSegmentFactory.Fp (fmj.H ()))
						request.Proxy.Credentials = new NetworkCredential (fmj.H (), fmj.S ());
					else
						request.Proxy.Credentials = CredentialCache.DefaultCredentials;
				}
			}

			// This sends the body at once instead of waiting for an interim 100 Continue reply.
			request.ServicePoint.Expect100Continue = false;

			IAsyncResult asyncResult = null;

			AsyncCallbackState asyncState = new AsyncCallbackState ();

			Stream requestStream;

			//Request Raw Stream
			if (useSyncPath) {
				requestStream = null;
				try {
					// The loop polls asyncState.o, calling cu and awaiting jj each round, and
					// EndGetRequestStream runs only after the flag turns true. On this path Dc is
					// called here; on the other path it is called after the response attempt.
					asyncResult = request.BeginGetRequestStream (cl, asyncState);
					while (!asyncState.o) {
						cu (request);
						await jj ();
					}
					requestStream = request.EndGetRequestStream (asyncResult);
					await Dc (null);
				} catch (WebException webException) {
					ApiException wrappedError = new ApiException (webException, 151, "Cannot get HTTP request stream: " + ApiException.x (webException));
					await Dc (wrappedError);
					throw wrappedError;
				}
				Stream stream = requestStream;
				Stream uploadStream = null;
				bool disposeUploadStream = false;
				string transferKind = "";
				try {
					// When fmp.n() is true, the body comes from CompressBodyAsync and is always
					// disposed. Otherwise it is fxt, disposed only if bty is set. If fxt is null
					// and fxu is non-empty, the file named by fxu is opened and then owned.
					if ((fmp.n ())) {
						uploadStream = (Stream)await CompressBodyAsync ();
						disposeUploadStream = true;
						transferKind = "DeflateStream";
					} else {
						uploadStream = (Stream)fxt;
						disposeUploadStream = bty;
						transferKind = "UploadStream";

						if ((uploadStream == null) && (fxu != null) && (fxu.Length > 0)) {

							try {
								uploadStream = new System.IO.FileStream (fxu, FileMode.Open, System.IO.FileAccess.Read);
								transferKind = "AttachedFile";
								disposeUploadStream = true;
							} catch (System.IO.IOException attachIoError) {
								throw new ApiException (attachIoError, 151, "Cannot open AttachedFile: " + ApiException.x (attachIoError));
							}
						}
					}

					// fxx counts bytes sent. fxy[0].U is the planned total: the length of s plus
					// the upload stream length.
					fxx = 0;
					fxy [0].U = 0;

					if (this.s != null)
						fxy [0].U += this.s.Length;

					if (uploadStream != null)
						fxy [0].U += uploadStream.Length;

					if ((fxy [0].U > 0) || fki)
						FireStartTransfer (0);

					if (this.s != null) {
						try {

							// s is written in chunks of at most 4096 bytes. For example, 10000
							// bytes go as 4096, 4096 and 1808, and the loop ends when chunkSize
							// reaches 0. Each chunk is also passed to fme.v when fme is set, and
							// progress is reported through b.
							int remaining = s.Length;
							int offset = 0;
							int chunkSize = Math.Min (remaining, 4096);
							while (chunkSize > 0) {

								cu (request);

								requestStream.Write (this.s, offset, chunkSize);

								if (fme != null) {
									fme.v (this.s, offset, chunkSize);
								}

								fxx += chunkSize;
								fmw = chunkSize;

								await b (0, fxx, ByteSegmentFactory.c (this.s, offset, chunkSize));

								remaining -= chunkSize;
								offset += chunkSize;
								chunkSize = Math.Min (remaining, 4096);
							}
						} catch (System.IO.IOException uploadIoError) {
							throw new ApiException (uploadIoError, 151, "Cannot upload data: " + ApiException.x (uploadIoError));
						}
					}

					if (uploadStream != null) {
						try {
							int bytesRead = 0;
							byte[] buffer = new byte[4096];

							// The stream is copied in 4096-byte blocks until Read returns 0. The
							// finally closes it only when this method owns it.
							while ((bytesRead = uploadStream.Read (buffer, 0, buffer.Length)) > 0) {

								cu (request);

								requestStream.Write (buffer, 0, bytesRead);

								if (fme != null) {
									fme.v (buffer, 0, bytesRead);
								}

								fxx += bytesRead;
								fmw = bytesRead;

								await D (0, fxx, buffer, 0, bytesRead);
							}
							buffer = null;
						} catch (System.IO.IOException contentIoError) {
							throw new ApiException (contentIoError, 151, "Cannot upload " + transferKind + ": " + ApiException.x (contentIoError));
						} finally {
							if (disposeUploadStream)
								uploadStream.Close ();
						}
					}
					if ((fxy [0].U > 0) || fki)
						FireEndTransfer (0);
				} finally {
					// The request stream is disposed even when the upload throws.
					if (stream != null)
						((IDisposable)stream).Dispose ();
				}
			} else {
				if (fki) {
					FireStartTransfer (0);
					FireEndTransfer (0);
				}
			}

			requestStream = null;

			//Response
			int statusCode = 0;
			string statusDescription = "";

			// The flag is reset so the same state object can serve the second wait.
			asyncState.o = false;
			HttpWebResponse response = null;

			ApiException pendingError = null;

			try {
				asyncResult = request.BeginGetResponse (cl, asyncState);
				while (!asyncState.o) {
					cu (request);
					await jj ();
				}
				response = (HttpWebResponse)request.EndGetResponse (asyncResult);
			} catch (WebException responseWebError) {
				// A WebException that carries a response, such as an error status, is treated as a
				// normal reply so its status and body are still processed. Without a response, the
				// error is held and thrown only after Dc has run on the no-body path.
				if (responseWebError.Response != null) {
					response = (HttpWebResponse)responseWebError.Response;
				} else {
					pendingError = new ApiException (responseWebError, 151, "Cannot retrieve HTTP response: " + ApiException.x (responseWebError));
				}
			} catch (ApiException responseHttpError) {
				pendingError = responseHttpError;
			} catch (Exception responseError) {
				pendingError = new ApiException (responseError, 151, "Cannot retrieve HTTP response: " + ApiException.x (responseError));
			}

			if (!useSyncPath) {
				await Dc (pendingError);
			}

			if (pendingError != null) {
				throw pendingError;
			}

			try {

				statusCode = (int)response.StatusCode;
				statusDescription = response.StatusDescription;

				l (xx (), statusCode, statusDescription);
				// If xx() gives 1.1, a 404 reply is stored as "HTTP/1.1 404 Not Found".
				fla = "HTTP/" + xx () + " " + statusCode.ToString () + " " + statusDescription;

				headers.Clear ();

				fmg.g ();

				// A header with several values adds one "Name: value\r\n" line to fmg, and makes
				// one M call, per value.
				foreach (string headerKey in response.Headers.Keys) {
					string[] headerValues = response.Headers.GetValues (headerKey);
					for (int valueIndex = 0; valueIndex < headerValues.Length; valueIndex++) {
						fmg.U (ByteSegmentFactory.ct (headerKey + ": " + headerValues [valueIndex] + "\r\n", bch.p ()));
						M (headerKey, headerValues [valueIndex]);
					}
				}
				try {

					Stream responseStream = response.GetResponseStream ();
					try {
						B ();

						fmh.J ();

						// When H() returns true, fkb is set to 2 and the body is passed through k.
						// Otherwise fkb is 1 and the body is stored in fmh.
						if (((TransportBase)this).H ()) {
							fkb = 2;
							if (((TransportBase)this).x != null && ((TransportBase)this).x.Length > 0)
								H (z ());
						} else {
							fkb = 1;
						}

						int count = 0;
						byte[] readBuffer = new byte[4096];
						FireStartTransfer (1);

						while ((count = responseStream.Read (readBuffer, 0, readBuffer.Length)) > 0) {
							cu (request);
							// h and o grow by the full read size, before any cap set by fmc is
							// applied.
							h += count;
							o += count;

							if (fkb == 1) {
								if (fmc > 0) {
									// Stored bytes are capped at fmc: with fmc 100 and 90 already
									// held, only 10 more are kept.
									count = Math.Min (count, (int)(fmc - fmh.L ()));
								}
								// Once the cap is reached nothing more is stored, but b is still
								// called with the reduced count.
								if (count > 0) {
									fmh.v (readBuffer, 0, count);
								}

								fmw = count;
								await b (1, h, ByteSegmentFactory.c (readBuffer, 0, count));
							} else if (fkb == 2) {
								try {
									await k (readBuffer, 0, count, ComponentCore.bbs);
									fmw = 0;
									await b (1, h, ComponentCore.bbs);
								} catch (ApiException protocolHttpError) {
									fkb = 0;
									B ((Exception)protocolHttpError);
									t (protocolHttpError);
								}
							}
						}

						FireEndTransfer (1);
						readBuffer = null;
					} finally {
						if (responseStream != null)
							((IDisposable)responseStream).Dispose ();
					}
					responseStream = null;

					// DJ gets null on success and the wrapped 163 error on any read failure. p()
					// runs in both cases, and the response is disposed afterwards.
					await DJ (null);


				} catch (Exception readException) {
					ApiException readWrapped = new ApiException (readException, 163, "HTTP protocol error. Cannot read reply: " + ApiException.x (readException));
					await DJ (readWrapped);
					throw readWrapped;

				} finally {
					p ();
				}

			} finally {
				if (response != null)
					((IDisposable)response).Dispose ();
			}

			response = null;
		}
	}
}
