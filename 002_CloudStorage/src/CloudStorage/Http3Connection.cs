/*
 * Runs HTTP/3 exchanges for an owning Http2Connection over the Http3Base QUIC layer. It opens the
 * local control stream and the QPACK encoder and decoder streams, QPACK-encodes request headers
 * and sends bodies as DATA frames. Incoming bytes enter through OnStreamDataAsync, which
 * identifies each new peer unidirectional stream by its type byte and keeps partial frames in a
 * per-stream buffer. It sends QPACK instructions to the codec and passes whole frames to
 * ReceiveFrameAsync, which turns them into response events on the owner. Stream ids, buffers and
 * the codec are shared state that ResetState rebuilds, so OpenControlStreamsAsync must run before
 * any request is sent.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace CloudStorage
{
	internal sealed class Http3Connection : Http3Base
	{
		/// <summary>
		/// Receives the response events, logging and errors; ReleaseTransport sets it to null,
		/// after which any callback that uses it would fail.
		/// </summary>
		private Http2Connection owner;

		private QpackCodec qpack;

		/// <summary>
		/// Each stream id field uses -1 for "not opened yet", so GetStreamName cannot match it
		/// against a real QUIC stream id.
		/// </summary>
		private long ourControlStreamId;

		private long peerControlStreamId;

		private long ourEncoderStreamId;

		private long peerEncoderStreamId;

		private long ourDecoderStreamId;

		private long peerDecoderStreamId;

		/// <summary>
		/// Maps a peer push stream id to the push id read from its header.
		/// </summary>
		private Hashtable pushStreams;

		private long maxPushId;

		private long maxTableCapacity;

		private long blockedStreams;

		private long peerMaxFieldSectionSize;

		private NameValueList trailers;

		/// <summary>
		/// Per-stream bytes not yet consumed, so a frame split across two deliveries is finished on
		/// the next call.
		/// </summary>
		private Hashtable streamBuffers;

		private Hashtable requestStreams;

		/// <summary>
		/// Content-Length of the current response, or -1 when it was absent; IsResponseComplete
		/// compares it with the owner's received count.
		/// </summary>
		private long contentLength;

		private bool enabled;

		private long streamLimit;

		public Http3Connection(
			Http2Connection owner
		)
			: base(null, ((ApiSessionBase)owner).p())
		{
			this.ourControlStreamId = -1L;
			this.peerControlStreamId = -1L;
			this.ourEncoderStreamId = -1L;
			this.peerEncoderStreamId = -1L;
			this.ourDecoderStreamId = -1L;
			this.peerDecoderStreamId = -1L;
			this.pushStreams = new Hashtable();
			// Equals int.MaxValue, so a MAX_PUSH_ID frame is always sent unless this value is
			// lowered to zero or below.
			this.maxPushId = 2147483647L;
			// 1 MiB dynamic table capacity and 10 blocked streams are advertised in our SETTINGS
			// and given to the local QPACK side.
			this.maxTableCapacity = 1048576L;
			this.blockedStreams = 10L;
			this.peerMaxFieldSectionSize = -1L;
			this.trailers = new NameValueList();
			this.streamBuffers = new Hashtable();
			this.requestStreams = new Hashtable();
			this.contentLength = -1L;
			this.enabled = false;
			this.streamLimit = 1L;
			this.owner = owner;
			Configure();
		}

		public long GetMaxPushId()
		{
			return maxPushId;
		}

		public bool IsEnabled()
		{
			return enabled;
		}

		public void SetEnabled(
			bool value
		)
		{
			enabled = value;
		}

		public async Task ReconnectAsync(
			bool useReset
		)
		{
			if (useReset)
			{
				// A reset opens a new connection and new control streams; otherwise only the base
				// U() step runs on the current connection.
				await OpenControlStreamsAsync();
			}
			else
			{
				await InitializeAsync();
			}
		}

		public async Task OpenControlStreamsAsync()
		{
			// Must run first: every stream id below replaces a value that ResetState has just
			// cleared to -1.
			ResetState();
			await P("ConnectionTimeout=" + owner.jV().ToString());
			blx = owner.jV();
			await O(owner.R, owner.flw);
			ourControlStreamId = k();
			NameValueList frames = new NameValueList();
			SettingsFrame settings = new SettingsFrame();
			settings.E(maxTableCapacity);
			settings.v(blockedStreams);
			frames.Add(settings);
			if (GetMaxPushId() > 0)
			{
				MaxPushIdFrame maxPushIdFrame = new MaxPushIdFrame();
				maxPushIdFrame.F(GetMaxPushId());
				frames.Add(maxPushIdFrame);
			}
			// Prefix 0 is written before the frames as the control stream type byte, as HTTP/3
			// requires at the start of a control stream.
			await SendFramesAsync(ourControlStreamId, frames, 0, false);
			ourEncoderStreamId = k();
			// A single byte, 2 or 3, marks the new unidirectional stream as the QPACK encoder or
			// decoder stream. No frames follow.
			await F(ourEncoderStreamId, new byte[1]
			{
				2
			}, 0, 1);
			ourDecoderStreamId = k();
			await F(ourDecoderStreamId, new byte[1]
			{
				3
			}, 0, 1);
			Log(3, "Open Our Encoder Stream(id=" + ourEncoderStreamId.ToString() + ")", "Info");
			Log(3, "Open Our Decoder Stream(id=" + ourDecoderStreamId.ToString() + ")", "Info");
			// The local codec is configured only after the peer can see our encoder and decoder
			// streams.
			qpack.A(true, maxTableCapacity, blockedStreams);
		}

		private void ResetState()
		{
			// A new codec per connection keeps dynamic-table entries from one connection out of
			// the next.
			this.qpack = new QpackCodec(this);
			this.he(enabled ? owner.fmv : 0);
			F((int)streamLimit);
			this.ourControlStreamId = -1L;
			this.peerControlStreamId = -1L;
			this.ourEncoderStreamId = -1L;
			this.peerEncoderStreamId = -1L;
			this.ourDecoderStreamId = -1L;
			this.peerDecoderStreamId = -1L;
			this.pushStreams.Clear();
			this.streamBuffers.Clear();
			this.requestStreams.Clear();
			this.contentLength = -1L;
		}

		public async Task InitializeAsync()
		{
			await U();
		}

		public async Task<NameValueList> BuildHeadersAsync(
			string scheme,
			string method,
			string path
		)
		{
			// Headers are a flat list of alternating names and values. The pseudo-headers come
			// first because HTTP/3 requires them ahead of regular fields.
			NameValueList headers = new NameValueList();
			headers.Add(":method");
			headers.Add(method.ToUpper(CultureInfo.InvariantCulture));
			headers.Add(":scheme");
			headers.Add(scheme);
			headers.Add(":path");
			headers.Add(path);
			headers.Add(":authority");
			// Example: scheme "https" with owner port 8443 gives "host:8443", while port 443 gives
			// just "host". Any scheme other than https uses 80 as its default.
			int defaultPort = scheme.ToLower(CultureInfo.InvariantCulture).Equals("https") ? 443 : 80;
			headers.Add(owner.R + ((owner.flw != defaultPort) ? (":" + owner.flw.ToString()) : ""));
			string headerText = await owner.B(method, false);
			// The owner's request headers arrive as CRLF-separated text. Lines without a colon are
			// skipped.
			string[] lines = CertificateUtils.cF(headerText, "\r\n");
			for (int index = 0; index < lines.Length; index++)
			{
				string line = lines[index];
				int colon = line.IndexOf(":", StringComparison.Ordinal);
				if (colon < 0)
				{
					continue;
				}
				string name = CertificateUtils.cc(line, 0, colon).Trim();
				string value = CertificateUtils.cN(line, colon + 1).Trim();
				// Host is already carried by :authority, and Connection is a connection-specific
				// field that HTTP/3 does not allow.
				if (!CertificateUtils.cp(name, "Host") && !CertificateUtils.cp(name, "Connection"))
				{
					headers.Add(name);
					headers.Add(value);
				}
			}
			return headers;
		}

		public long OpenRequestStream()
		{
			long streamId = base.A();
			// Registering the id lets OnStreamDataAsync accept frames on this stream and lets
			// GetStreamName label it.
			CollectionHelper.r(requestStreams, streamId, streamId);
			return streamId;
		}

		public async Task SendHeadersAsync(
			long streamId,
			NameValueList headers,
			bool endStream
		)
		{
			FrameStream headerBlock = new FrameStream();
			FrameStream encoderInstructions = new FrameStream();
			qpack.F(headers, encoderInstructions, headerBlock);
			// Encoder instructions go out on our encoder stream before the HEADERS frame, so the
			// peer can resolve dynamic-table references in the block.
			if (encoderInstructions.c() > 0)
			{
				await F(ourEncoderStreamId, encoderInstructions.y(), 0, encoderInstructions.c());
			}
			HeadersFrame frame = new HeadersFrame();
			frame.x(headerBlock.y());
			Log(3, "==> stream id: " + streamId.ToString() + ", frame: " + frame.ToString(), "Frame");
			FrameBuffer buffer = new FrameBuffer();
			frame.B(buffer);
			await k(streamId, buffer.y(), 0, buffer.c(), endStream);
		}

		private async Task SendFramesAsync(
			long streamId,
			NameValueList frames,
			int prefix,
			bool endStream
		)
		{
			FrameBuffer buffer = new FrameBuffer();
			// A negative prefix means no leading type byte is written.
			if (!(prefix < 0))
			{
				buffer.cs(prefix);
			}
			StringBuilder logText = new StringBuilder();
			// All frames are serialized into one buffer and written with one call. Logging happens
			// only after the write completes.
			for (int index = 0; index < frames.Count; index++)
			{
				Frame frame = (Frame)frames[index];
				frame.B(buffer);
				if (index > 0)
				{
					logText.Append("\r\n");
				}
				logText.Append("Sending (StreamId:" + streamId.ToString() + ", StreamName:" + GetStreamName(streamId) + ")\r\n==> " + frame.ToString());
			}
			await k(streamId, buffer.y(), 0, buffer.c(), endStream);
			Log(3, logText.ToString(), "Info");
		}

		public async Task SendBodyAsync(
			long streamId,
			ConnectionSettings body,
			bool closeBody
		)
		{
			try
			{
				try
				{
					owner.Q("Sending Body", "Info");
					int count = 0;
					// 5 MiB chunks. A full read is sent as is; a short read is copied to its exact
					// length so the frame carries no stale bytes.
					byte[] buffer = new byte[5242880];
					while ((count = await body.c(buffer, 0, buffer.Length)) > 0)
					{
						// Body bytes are logged only when the owner's fmv value is 3 or more.
						if (!(owner.fmv < 3))
						{
							owner.V(CertificateUtils.FE(CertificateUtils.v(8, buffer, 0, count, true)), "RequestBody");
						}
						DataFrame frame = new DataFrame();
						frame.F(count == buffer.Length ? buffer : CertificateUtils.c(buffer, 0, count));
						// The stream is ended after the loop, once the body reports no more data.
						await SendFrameAsync(streamId, frame, -1, false);
					}
					// An empty DATA frame carries the end-of-stream flag, so the stream is closed
					// even when the body was empty.
					DataFrame lastFrame = new DataFrame();
					lastFrame.F(new byte[0]);
					await SendFrameAsync(streamId, lastFrame, -1, true);
				}
				catch (Exception ex)
				{
					// Any failure while reading or sending is rethrown as an ApiException with
					// code 151 and the original exception attached.
					string message = "Failed to send body: " + ApiException.x(ex);
					throw new ApiException(ex, 151, message);
				}
			}
			finally
			{
				if (closeBody)
				{
					try
					{
						// Close errors are ignored so they do not replace an exception already
						// being thrown from the try block.
						body.iY();
					}
					catch (IOException)
					{
					}
				}
				owner.Q("Finished sending body", "Info");
			}
		}

		public async Task DrainRequestStreamAsync(
			long streamId
		)
		{
			// 256 (0x100) is the HTTP/3 no-error code.
			await q(streamId, 256L);
			requestStreams.Remove(streamId);
		}

		private async Task SendFrameAsync(
			long streamId,
			Frame frame,
			int prefix,
			bool endStream
		)
		{
			FrameBuffer buffer = new FrameBuffer();
			if (!(prefix < 0))
			{
				buffer.cs(prefix);
			}
			frame.B(buffer);
			await k(streamId, buffer.y(), 0, buffer.c(), endStream);
			Log(3, "Sending (StreamId:" + streamId.ToString() + ", StreamName:" + GetStreamName(streamId) + ")", "Info");
			Log(3, "==> " + frame.ToString(), "Frame");
		}

		private async Task ReceiveFrameAsync(
			long streamId,
			Frame frame
		)
		{
			Log(3, "Receiving (StreamId:" + streamId.ToString() + ", StreamName:" + GetStreamName(streamId) + ")", "Info");
			Log(3, "<== " + frame.ToString(), "Frame");
			// Event codes sent to the owner: 0 for each header pair, 1 at the end of the headers,
			// 2 for body bytes, 3 when the response is complete. Frame types not listed here are
			// logged and ignored.
			switch ((int)frame.D())
			{
			case 0:
			{
				await owner.WriteResponseEvent(2, ((DataFrame)frame).k());
				if (IsResponseComplete(streamId))
				{
					await owner.WriteResponseEvent(3, "");
				}
				break;
			}
			case 1:
			{
				NameValueList headers = new NameValueList();
				FrameBuffer decoderInstructions = new FrameBuffer();
				// Decoding may produce decoder-stream acknowledgements, which must reach the peer
				// so its encoder can proceed.
				qpack.D(((HeadersFrame)frame).B(), headers, streamId, decoderInstructions);
				if (decoderInstructions.c() > 0)
				{
					await g(ourDecoderStreamId, decoderInstructions.y(), 0, decoderInstructions.c(), false);
				}
				MoveStatusFirst(headers);
				NameValueList pair = new NameValueList();
				// Each name/value pair is reused in one two-item list for each event. The list is
				// cleared before every pair.
				for (int index = 0; index < headers.Count; index += 2)
				{
					pair.Clear();
					pair.Add(headers[index]);
					pair.Add(headers[index + 1]);
					await owner.WriteResponseEvent(0, pair);
				}
				ReadContentLength(headers);
				await owner.WriteResponseEvent(1, "");
				if (IsResponseComplete(streamId))
				{
					await owner.WriteResponseEvent(3, "");
				}
				break;
			}
			case 4:
			{
				SettingsFrame settings = (SettingsFrame)frame;
				peerMaxFieldSectionSize = settings.c();
				// The peer's table capacity and blocked-stream limit configure the codec's other
				// direction; the local one is set with true in OpenControlStreamsAsync.
				qpack.A(false, settings.J(), settings.F());
				break;
			}
			case 5:
			{
				// Trailers replace the previous set and are only decoded; no header events are
				// raised for them.
				trailers.Clear();
				FrameBuffer decoderInstructions = new FrameBuffer();
				qpack.D(((TrailerFrame)frame).D(), trailers, streamId, decoderInstructions);
				if (decoderInstructions.c() > 0)
				{
					await g(ourDecoderStreamId, decoderInstructions.y(), 0, decoderInstructions.c(), false);
				}
				if (IsResponseComplete(streamId))
				{
					await owner.WriteResponseEvent(3, "");
				}
				break;
			}
			}
		}

		public void Configure()
		{
			// Runs from the constructor, so the transport options, the "h3" value and a fresh
			// state exist before any connect call.
			TaskHelper.k(P("KeepAlive=true"));
			T("h3");
			TaskHelper.k(P("MaxCloseDelay=0"));
			ResetState();
		}

		public void ReleaseTransport()
		{
			owner = null;
		}

		private string GetStreamName(long streamId)
		{
			if (streamId == ourControlStreamId)
			{
				return "Our Control Stream";
			}
			if (streamId == peerControlStreamId)
			{
				return "Peer Control Stream";
			}
			if (streamId == ourEncoderStreamId)
			{
				return "Our Encoder Stream";
			}
			if (streamId == peerEncoderStreamId)
			{
				return "Peer Encoder Stream";
			}
			if (streamId == ourDecoderStreamId)
			{
				return "Our Decoder Stream";
			}
			if (streamId == peerDecoderStreamId)
			{
				return "Peer Decoder Stream";
			}
			if (requestStreams.ContainsKey(streamId))
			{
				return "Request/Response Stream";
			}
			if (pushStreams.ContainsKey(streamId))
			{
				return "Push Stream";
			}
			return "Unknown stream";
		}

		private void MoveStatusFirst(
			NameValueList headers
		)
		{
			int index = headers.IndexOf(":status");
			// Index -1 (no status) or 0 (already first) leaves the list unchanged. Example:
			// [content-type, text/html, :status, 200] gives index 2 and becomes [:status, 200,
			// content-type, text/html]. The value is removed before the name so the index stays
			// valid.
			if (index > 0)
			{
				string status = (string)headers[index + 1];
				headers.RemoveAt(index + 1);
				headers.RemoveAt(index);
				headers.x(":status", 0);
				headers.x(status, 1);
			}
		}

		private void ReadContentLength(
			NameValueList headers
		)
		{
			// Resetting first keeps a previous response's length from applying when this one has
			// none. If the header repeats, the last value wins.
			contentLength = -1L;
			for (int index = 0; index < headers.Count; index += 2)
			{
				string name = (string)headers[index];
				if (CertificateUtils.cp(name, "content-length"))
				{
					contentLength = CertificateUtils.FT((string)headers[index + 1]);
				}
			}
		}

		private bool IsResponseComplete(
			long streamId
		)
		{
			StreamInfo info = A(streamId);
			// An unknown stream counts as complete.
			if (info == null)
			{
				return true;
			}
			FrameBuffer buffer = (FrameBuffer)CollectionHelper.X(streamBuffers, streamId);
			// Leftover bytes mean a frame is only partly received.
			if (buffer != null && buffer.c() > 0)
			{
				return false;
			}
			if (info.BB())
			{
				return true;
			}
			// Example: contentLength 100 and owner.h 100 gives true. A length of 0 or -1 never
			// completes by this rule.
			if (contentLength > 0 && !(owner.h < contentLength))
			{
				return true;
			}
			return false;
		}

		public void Log(
			int level,
			string message,
			string type
		)
		{
			owner.FireLog(level, message, type);
		}

		public override void OnStreamOpened(
			long streamId
		)
		{
		}

		public override async Task OnStreamDataAsync(
			long streamId,
			byte[] data,
			int offset,
			int length
		)
		{
			try
			{
				FrameBuffer buffer = (FrameBuffer)CollectionHelper.X(streamBuffers, streamId);
				if (buffer == null)
				{
					StreamInfo info = A(streamId);
					// Only the first delivery on a stream reaches this check, because the buffer
					// stored below makes later calls skip it. Type 3 from A() is handled as a peer
					// unidirectional stream that starts with a type byte.
					if (info.M() == 3)
					{
						byte streamType = data[0];
						if (streamType == 0)
						{
							Log(3, "Peer Control Stream opened(id=" + streamId.ToString() + ")", "Info");
							peerControlStreamId = streamId;
						}
						else if (streamType == 1)
						{
							// The push id follows the type byte. Offset and length move past it by
							// the number of bytes the parse consumed, and past the type byte
							// below.
							FrameBuffer pushHeader = new FrameBuffer(CertificateUtils.c(data, 1, data.Length - 1));
							long pushId = pushHeader.k();
							CollectionHelper.r(pushStreams, streamId, pushId);
							Log(3, "Peer Push Stream opened(id=" + streamId.ToString() + ", push id=" + pushId.ToString() + ")", "Info");
							offset += pushHeader.J();
							length -= pushHeader.J();
						}
						else if (streamType == 2)
						{
							Log(3, "Peer Encoder Stream opened(id=" + streamId.ToString() + ")", "Info");
							peerEncoderStreamId = streamId;
						}
						else if (streamType == 3)
						{
							Log(3, "Peer Decoder Stream opened(id=" + streamId.ToString() + ")", "Info");
							peerDecoderStreamId = streamId;
						}
						else
						{
							// Data on an unrecognized stream type is reported and dropped. No
							// buffer is stored, so the next delivery is inspected again.
							FireError(202, "Unknown Server Initiated Unidirectional Stream: " + streamId.ToString() + ", ignore the data: " + CertificateUtils.FD(data));
							return;
						}
						offset++;
						length--;
					}
					buffer = new FrameBuffer();
					CollectionHelper.r(streamBuffers, streamId, buffer);
				}
				((FrameStream)buffer).I(buffer.c());
				buffer.E(data, offset, length);
				if (buffer.c() == 0)
				{
					return;
				}
				buffer.F();
				if (streamId == peerEncoderStreamId)
				{
					FrameBuffer decoderInstructions = new FrameBuffer();
					qpack.M(buffer, decoderInstructions);
					if (decoderInstructions.c() > 0)
					{
						await g(ourDecoderStreamId, decoderInstructions.y(), 0, decoderInstructions.c(), false);
					}
				}
				else if (streamId == peerDecoderStreamId)
				{
					qpack.D(buffer);
				}
				else if (streamId == peerControlStreamId || pushStreams.ContainsKey(streamId) || requestStreams.ContainsKey(streamId))
				{
					// Frame.y returns null on an incomplete frame. The remaining bytes stay
					// buffered until more data arrives.
					while (buffer.D() > 0)
					{
						Frame frame = Frame.y(buffer);
						if (frame == null)
						{
							break;
						}
						await ReceiveFrameAsync(streamId, frame);
					}
				}
				else
				{
					Log(3, "Unknown stream(id=" + streamId.ToString() + "), ignore the data", "Info");
				}
			}
			catch (Exception ex)
			{
				// Errors are logged and passed to the owner instead of being thrown back into the
				// transport callback.
				Log(1, "Error: " + ApiException.x(ex), "Info");
				owner.B(ex);
			}
		}

		public override void OnStreamClosed(
			long streamId
		)
		{
			Log(3, GetStreamName(streamId) + " is close(id=" + streamId.ToString() + ")", "Info");
			// Closing the stream drops its buffer and registrations, so a later reuse of the id
			// starts with fresh stream-type detection.
			if (requestStreams.ContainsKey(streamId))
			{
				requestStreams.Remove(streamId);
			}
			if (streamBuffers.ContainsKey(streamId))
			{
				streamBuffers.Remove(streamId);
			}
			if (pushStreams.ContainsKey(streamId))
			{
				pushStreams.Remove(streamId);
			}
		}

		public override void OnStatusText(
			string text
		)
		{
			owner.ct(text);
		}

		public override void OnHeaderBlock(
			byte[] data,
			string first,
			string second,
			string third,
			bool[] flags
		)
		{
			owner.FireSSLServerAuthentication(data, first, second, third, flags);
		}

		public override async Task OnGoAwayAsync(
			int errorCode,
			string message
		)
		{
			await owner.a(errorCode, message);
		}

		public override void OnConnectionEvent(
			string name,
			int code,
			string description
		)
		{
			owner.m(name, code, description, "");
		}

		public override async Task OnProtocolErrorAsync(
			int errorCode,
			string message
		)
		{
			// Zero and 256, the HTTP/3 no-error code, are not raised as failures, but owner.X is
			// still notified in every case.
			if (errorCode > 0 && errorCode != 256)
			{
				owner.B(new ApiException(errorCode, message));
			}
			await owner.X(errorCode, message);
		}

		public override void FireError(
			int code,
			string message
		)
		{
			owner.FireError(code, message);
		}

		public override void OnLog(
			int level,
			string message,
			string type
		)
		{
			// The "[QUIC]" prefix separates transport-level log lines from this class's own HTTP/3
			// lines.
			owner.FireLog(level, "[QUIC]" + message, type);
		}

		public override void OnStreamAborted(
			long streamId
		)
		{
		}
	}
}
