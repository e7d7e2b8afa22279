using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;

namespace CloudStorage
{
    /// <summary>What the HTTP/2 layer reports per stream (settings change, notification).</summary>
    internal interface IHttp2StreamSink
    {
        void c(int streamId, string value);
        void J(int streamId, string message);
    }

    /// <summary>
    /// The part of the HTTP client its other files lean on: its constructor, counters, the HTTP/1.1
    /// send that Aa picks for versions other than 2.0 and 3.0, the HTTP/3 entry, the request head
    /// builder and the hand-over of received data to the response parser.
    /// </summary>
    internal partial class Http2Connection : TransportBase
    {
        /// <summary>Response bytes on the wire (h) and after decoding (o).</summary>
        internal long h, o;
        /// <summary>The HTTP version of the request in progress.</summary>
        internal string C = "1.1";
        /// <summary>A URL that replaces the caller's on the HTTP/3 path (empty: none).</summary>
        internal string jR = "";
        internal Http2Session flu;
        internal Http3Connection flv;
        internal IHttp2StreamSink fml;

        internal Http2Connection(object owner, object context) : base(owner, context) { }

        /// <summary>The action sends a body (POST, PUT, PATCH).</summary>
        internal new bool J() => fjy == 2 || fjy == 5 || fjy == 7;

        internal override Task FireDataIn(bool isFinal, int size, byte[] data) => u(isFinal, size, data);

        /// <summary>The request head: request line when asked, then the header lines, each ending in CRLF.</summary>
        internal async Task<string> B(string method, bool withRequestLine)
        {
            StringBuilder head = new StringBuilder();
            if (withRequestLine) head.Append(method).Append(' ').Append(Z ? fkk : fkl).Append(" HTTP/").Append(requestVersion).Append("\r\n");
            head.Append("Host: ").Append(R.IndexOf(':') >= 0 ? "[" + R + "]" : R);
            if (flw != DefaultPort) head.Append(':').Append(flw.ToString(CultureInfo.InvariantCulture));
            head.Append("\r\n");
            if (fke) head.Append("Accept-Encoding: gzip, deflate\r\n");
            if (e.Length > 0) head.Append("Authorization: ").Append(e).Append("\r\n");
            if (Z && !string.IsNullOrEmpty(fmj.hcf)) head.Append("Proxy-Authorization: ").Append(fmj.hcf).Append("\r\n");
            foreach (string line in otherHeaders.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries))
                head.Append(line.Trim()).Append("\r\n");
            if (J())
            {
                if (fma.Length > 0) head.Append("Content-Type: ").Append(fma).Append("\r\n");
                if (fmp.n()) head.Append("Content-Encoding: gzip\r\n");
                if (fkf) head.Append("Transfer-Encoding: chunked\r\n");
                else
                {
                    long length = fmp.n() ? await GetContentLengthAsync() : s.Length + ((TransportBase)this).J();
                    head.Append("Content-Length: ").Append(length.ToString(CultureInfo.InvariantCulture)).Append("\r\n");
                }
            }
            if (!i) head.Append("Connection: close\r\n");
            return head.ToString();
        }

        /// <summary>The request head as bytes: request line, headers and the empty line.</summary>
        internal async Task<byte[]> cp(string method) => bch.S(await B(method, true) + "\r\n");

        /// <summary>
        /// HTTP/1.1 (and 1.0): connects when not connected (TLS for https), writes the request head
        /// and body (chunked when fkf is set), then reads the response. A status other than 2xx is
        /// recorded as error 151 for the send loop (redirects, credentials, or the caller).
        /// </summary>
        private async Task x(string method, bool hasBody)
        {
            jl = method;
            string requestUrl = mT();
            // Through the proxy (Proxy): a plain request goes to it in absolute form, a TLS one
            // through a CONNECT tunnel; its user and password go as Basic credentials.
            bool viaProxy = !ByteSegmentFactory.Fp(fmj.x());
            Z = viaProxy && !BC();
            if (viaProxy && !ByteSegmentFactory.Fp(fmj.H()))
                fmj.hcf = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(fmj.H() + ":" + fmj.S()));
            bool reused = jt();
            if (!reused)
            {
                cQ(requestUrl);
                if (viaProxy) await OpenAsync(R, flw, BC(), wQ(), fmj.x(), fmj.D(), fmj.hcf);
                else await OpenAsync(R, flw, BC(), wQ());
                V("Remote Host IP: " + remoteAddress, "Info");
            }
            else
            {
                Fc("Already Connected. Sending Request: " + requestUrl + " (HTTP " + flb + ")");
            }
            try
            {
                fmd = await cp(method);
                Q("Sending Headers", "Info");
                if (fmv >= 3) V(dm(TextCodec.T(fmd, bch.p())), "RequestHeaders");
                await C(fmd, 1);
                long uploadSize = hasBody ? s.Length + ((TransportBase)this).J() : 0;
                bool sendsBody = hasBody && (uploadSize > 0 || fkf && fxt != null || fmp.n());
                if (sendsBody)
                {
                    Q("Upload Size: " + uploadSize, "Info");
                    fxy[0].U = uploadSize;
                    fxx = 0L;
                    if (uploadSize > 0 || fki) FireStartTransfer(0);
                    if (fmp.n())
                    {
                        ConnectionSettings packed = await CompressBodyAsync();
                        if (packed != null) await WriteBodyAsync(packed, "PostData", true);
                    }
                    else
                    {
                        if (s.Length > 0) await WriteBodyAsync(new ByteArrayContent(s), "PostData", true);
                        if (fxt != null)
                        {
                            await WriteBodyAsync(fxt, "UploadStream", bty);
                            if (bty) fxt = null;
                        }
                        else if (!ByteSegmentFactory.Fp(fxu))
                        {
                            ConnectionSettings file;
                            try { file = new StreamWrapper(new MemoryContent(fxu)); }
                            catch (System.IO.IOException ioError) { throw new ApiException(ioError, 151, "Cannot open AttachedFile: " + ApiException.x(ioError)); }
                            await WriteBodyAsync(file, "AttachedFile", true);
                        }
                    }
                    // The last chunk: size 0 and the empty line.
                    if (fkf) await I("0\r\n\r\n", 1);
                    if (uploadSize > 0 || fki) FireEndTransfer(0);
                }
                else if (fki)
                {
                    FireStartTransfer(0);
                    FireEndTransfer(0);
                }
                Q("Request Sent", "Info");
                await ReadResponseAsync(null);
            }
            catch (ApiException) when (reused && !interrupted && fla.Length == 0 && fxt == null)
            {
                // A kept connection the server had closed (not Interrupt): the request goes again on a new one.
                await O(false, false);
                await x(method, hasBody);
                return;
            }
            int code = statusCode;
            try { code = int.Parse(cb(fla).Trim(), CultureInfo.InvariantCulture); } catch (Exception) { }
            if (code < 200 || code > 299)
            {
                B(new ApiException(151, "HTTP protocol error. " + (code == 0 ? fla : code.ToString(CultureInfo.InvariantCulture) + " " + cM(fla))));
            }
            // Nothing more of this response may stay behind on a kept connection.
            if (fjz != 3 && !(fjy == 3 && fjz == 2)) await O(false, false);
        }

        /// <summary>
        /// One request of an engine through this connection: method, URL, the engine's header lines
        /// (OtherHeaders), content type and body; redirects followed when asked. The status
        /// (statusCode, statusReason), headers (fmo) and body (xF) stay for the caller, an error
        /// status too: only a failure to get an answer is thrown.
        /// </summary>
        internal async Task SendHttpAsync(string method, string url, string headerLines, string contentType, byte[] body, bool followRedirects)
        {
            int action = Array.IndexOf(new[] { "", "GET", "POST", "HEAD", "", "PUT", "DELETE", "PATCH" }, method);
            if (action <= 0) throw new ApiException(222, "Unknown request method " + method + ".");
            g(url, false);
            otherHeaders = headerLines ?? "";
            fma = contentType ?? "";
            s = body ?? new byte[0];
            fkr = followRedirects ? 1 : 0;
            try { await ResetRetriesAsync(action); }
            catch (ApiException e) when (e.c() == 151 && ((TransportBase)this).statusCode > 0) { }
            finally { otherHeaders = ""; s = new byte[0]; }
        }

        /// <summary>HTTP/3: the request goes through the QUIC connection of flv.</summary>
        private async Task H(string method, bool hasBody)
        {
            jl = method;
            if (flv == null) flv = new Http3Connection(this);
            await SendRequestAsync(mT(), hasBody);
            int code = 0;
            try { code = int.Parse(cb(fla).Trim(), CultureInfo.InvariantCulture); } catch (Exception) { }
            if (code < 200 || code > 299) B(new ApiException(151, "HTTP protocol error. " + code.ToString(CultureInfo.InvariantCulture) + " " + cM(fla)));
        }

        private sealed partial class EmptyStateMachine
        {
            public int state;
            public AsyncTaskMethodBuilder builder;
            public Http2Connection owner;

            /// <summary>The body is empty: the task completes on the first step.</summary>
            void IAsyncStateMachine.MoveNext()
            {
                state = -2;
                builder.SetResult();
            }
        }
    }
}
