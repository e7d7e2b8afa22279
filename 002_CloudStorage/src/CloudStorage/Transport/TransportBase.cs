using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace CloudStorage
{
    /// <summary>
    /// The HTTP client's settings and request/response state under Http2Connection: the URL parts,
    /// credentials and auth scheme, what is sent (post data, upload stream or attached file), what
    /// came back (status line, headers, body in memory or in the local file), the pending error,
    /// logging and the transfer events.
    /// </summary>
    internal abstract class TransportBase : HttpProxyTunnel
    {
        // URL: scheme, host, port, path (with query), absolute URL, absolute form in the request line.
        internal string j = "http", R = "", fkl = "/", fkk = "";
        internal int flw = 80;
        internal bool Z;
        /// <summary>HTTP version asked for, and the one the request line carries.</summary>
        internal string flb = "1.1", requestVersion = "1.1";
        /// <summary>Method of the current request.</summary>
        internal string jl = "GET";
        /// <summary>Response: status line, last line read, redirect location, other per-attempt text.</summary>
        internal string fla = "", d = "", fks = "", jS = "";
        internal int statusCode;
        internal string statusVersion = "", statusReason = "";
        /// <summary>Response state: 0 status line, 1 headers, 2 body, 3 done, 4 done (event form).</summary>
        internal int fjz;
        /// <summary>Action running: 0 none, 1 GET, 2 POST, 3 HEAD, 4 no request, 5 PUT, 6 DELETE, 7 PATCH.</summary>
        internal int fjy;
        /// <summary>Body framing: 0 to the close, 1 length, 2 chunk size line, 3 chunk data, 4 trailers, 5 chunk end.</summary>
        internal int fka;
        /// <summary>Bytes still owed by the framing.</summary>
        internal long fkc;
        /// <summary>Where the body goes: 1 memory, 2 local file/stream, 0 nowhere.</summary>
        internal int fkb;
        /// <summary>Body bytes kept in memory at most (0: no limit).</summary>
        internal long fmc;
        internal byte[] fmi;
        /// <summary>Follow redirects: 0 never, 1 always, 2 same scheme.</summary>
        internal int fkr;
        /// <summary>Redirects allowed in one action.</summary>
        internal int q = 20;

        // Credentials and authorization.
        internal int h;
        internal string fkt = "", fku = "", btg = "", e = "", flj = "", flk = "", fll = "NTLM", flm = "", bvu = "";
        internal bool G = true, fln, flr, fms, FY, FT, Fk, fkj;
        internal string fmu = "";
        internal DigestAuth fls = new DigestAuth();
        internal NegotiateContext fmt = new NegotiateContext();
        internal NativeProxySettings fmj = new NativeProxySettings();
        internal int fli;

        // What is sent.
        internal byte[] s = new byte[0];
        internal ConnectionSettings fxt;
        internal bool bty;
        internal string fxu = "";
        internal string fma = "";
        /// <summary>Header lines the request carries as they are ("Name: value", CRLF-separated; OtherHeaders).</summary>
        internal string otherHeaders = "";
        internal bool fkf;
        internal int fmr;
        internal byte[] fmd;
        internal long fxx;
        internal int fmw;
        internal TransferProgress[] fxy = { new TransferProgress(), new TransferProgress() };
        internal ByteChain fme;
        internal CharsetCodec bch = new CharsetCodec();

        // What came back.
        internal NameValueList fmo = new NameValueList();
        internal ByteChain fmg = new ByteChain();
        internal ByteChain fmh = new ByteChain();
        internal BodyCodec fmp = new BodyCodec();
        internal string x = "";
        internal Stream outputStream;
        internal bool ownsOutput;
        internal string flz = "";
        internal bool fki, flg, fmq, Og, fke = true, fle;
        internal int bvt;

        internal bool i = true;
        internal int fmv = 1;
        internal int blz = 1000;
        internal int sslProtocols = 4080;
        internal ApiException bci;

        protected TransportBase(object owner, object context) : base(owner, context) { }

        // ---- logging and events (the owner's component overrides what it shows) ----

        internal virtual void FireLog(int level, string message, string logType) { }
        internal virtual void FireError(int code, string description) { }
        internal virtual void FireHeader(string field, string value) { }
        internal virtual void FireStatus(string version, int code, string description) { }
        internal virtual void FireStartTransfer(int direction) { }
        internal virtual void FireEndTransfer(int direction) { }
        internal virtual void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text) { }
        internal virtual void FireRedirect(string location, bool[] accept) { }
        /// <summary>A client connected to / disconnected from the local web server.</summary>
        internal virtual Task FireConnected(int Port, string Address) => Task.FromResult(0);
        internal virtual Task FireDisconnected(int Port, string Address) => Task.FromResult(0);
        /// <summary>A request came to the local web server (its URL and query).</summary>
        internal virtual Task cq(string ConnectionId, string RawUrl, string Query) => Task.FromResult(0);

        /// <summary>Info log (level 2).</summary>
        internal void Q(string message, string logType) { if (fmv >= 2) FireLog(2, message, logType); }
        /// <summary>Verbose log (level 3).</summary>
        internal void V(string message, string logType) { if (fmv >= 3) FireLog(3, message, logType); }
        /// <summary>Basic log (level 1).</summary>
        internal void Fc(string message) { if (fmv >= 1) FireLog(1, message, "Info"); }

        /// <summary>Records the error of this action (null clears it).</summary>
        internal void B(Exception error) => bci = error == null ? null : error as ApiException ?? new ApiException(error);
        /// <summary>Throws the recorded error, if any (it is then no longer recorded).</summary>
        internal void V() { if (bci != null) { ApiException e = bci; bci = null; throw e; } }
        /// <summary>Reports an error that does not stop the action.</summary>
        internal void t(ApiException error) => FireError(error.c(), error.J());

        // ---- URL ----

        internal int DefaultPort => ByteSegmentFactory.cp(j, "https") ? 443 : 80;
        /// <summary>The current URL.</summary>
        internal string mT() => j + "://" + R + (flw == DefaultPort ? "" : ":" + flw.ToString(CultureInfo.InvariantCulture)) + fkl;
        internal string mc() => fkl;
        internal string mH() => flj;

        /// <summary>Splits url into its parts (relative ones keep the current scheme, host and port).</summary>
        internal void g(string url, string[] scheme, string[] host, string[] path, string[] user, string[] password, int[] port, bool allowRelative)
        {
            url = (url ?? "").Trim();
            int sep = url.IndexOf("://", StringComparison.Ordinal);
            if (sep < 0)
            {
                if (!allowRelative) throw new ApiException(101, "Invalid URL: " + url);
                path[0] = url.StartsWith("/", StringComparison.Ordinal) ? url : fkl.Substring(0, fkl.LastIndexOf('/') + 1) + url;
                return;
            }
            scheme[0] = url.Substring(0, sep).ToLowerInvariant();
            string rest = url.Substring(sep + 3);
            int slash = rest.IndexOfAny(new[] { '/', '?' });
            string authority = slash < 0 ? rest : rest.Substring(0, slash);
            path[0] = slash < 0 ? "/" : rest[slash] == '?' ? "/" + rest.Substring(slash) : rest.Substring(slash);
            int at = authority.LastIndexOf('@');
            if (at >= 0)
            {
                string userInfo = authority.Substring(0, at);
                authority = authority.Substring(at + 1);
                int c = userInfo.IndexOf(':');
                user[0] = Uri.UnescapeDataString(c < 0 ? userInfo : userInfo.Substring(0, c));
                password[0] = c < 0 ? "" : Uri.UnescapeDataString(userInfo.Substring(c + 1));
            }
            int colon = authority.LastIndexOf(':');
            if (colon > 0 && authority.IndexOf(']') < colon)
            {
                host[0] = authority.Substring(0, colon);
                port[0] = ByteSegmentFactory.L(authority.Substring(colon + 1));
            }
            else
            {
                host[0] = authority;
                port[0] = scheme[0] == "https" ? 443 : 80;
            }
            host[0] = host[0].Trim('[', ']');
        }

        /// <summary>Makes url (absolute, or relative to the current one) the URL of the next request; a new host, port or scheme closes the connection.</summary>
        internal void g(string url, bool allowRelative)
        {
            string[] scheme = { j }, host = { R }, path = { fkl }, user = { fkt }, password = { fku };
            int[] port = { flw };
            g(url, scheme, host, path, user, password, port, allowRelative);
            if (jt() && (!ByteSegmentFactory.cp(scheme[0], j) || !ByteSegmentFactory.cp(host[0], R) || port[0] != flw))
                TaskHelper.k(O(false, false));
            j = scheme[0]; R = host[0]; fkl = path[0]; fkt = user[0]; fku = password[0]; flw = port[0];
            fkk = mT();
        }

        /// <summary>Asks whether a redirect to location is followed (accept[0]).</summary>
        internal void u(string location, bool[] accept) => FireRedirect(location, accept);

        // ---- request ----

        /// <summary>The charset of status and header lines.</summary>
        internal string BS() => bch.p();
        /// <summary>Timeout in seconds.</summary>
        internal int jV() => readTimeoutSeconds;
        internal void hY(int seconds) => readTimeoutSeconds = seconds;
        internal string mz() => otherHeaders;
        internal void Jb(string value) => otherHeaders = value ?? "";
        /// <summary>The body of the next request.</summary>
        internal void Jc(byte[] data) => s = data ?? new byte[0];
        /// <summary>An Authorization value given as is (empty: built from the credentials again).</summary>
        internal void jQ(string value) { e = value ?? ""; G = e.Length == 0; }
        /// <summary>The proxy settings (Proxy).</summary>
        internal NativeProxySettings mG() => fmj;
        internal void Js(NativeProxySettings value) => fmj = value ?? new NativeProxySettings();
        /// <summary>The allowed SSL/TLS protocol bits.</summary>
        internal int wQ() => sslProtocols;
        internal int mp() => h;
        /// <summary>Most bytes handed on in one piece of body.</summary>
        internal int ta() => 16384;
        /// <summary>The version the request asks for.</summary>
        internal void Jh(string version) => requestVersion = version;
        /// <summary>The URL is https.</summary>
        internal bool BC() => ByteSegmentFactory.cp(j, "https");
        /// <summary>Logs the connection that is about to be made.</summary>
        internal void cQ(string url) => Fc("Connecting to " + url);

        /// <summary>Bytes of the upload stream or attached file (0 without one).</summary>
        internal long J()
        {
            if (fxt != null) return fxt.CanSeek ? fxt.Length - fxt.Position : 0;
            if (!ByteSegmentFactory.Fp(fxu) && File.Exists(fxu)) return new System.IO.FileInfo(fxu).Length;
            return 0;
        }

        /// <summary>Authorization value with credentials masked, for the log.</summary>
        internal string dm(string text)
        {
            if (string.IsNullOrEmpty(text)) return "";
            StringBuilder sb = new StringBuilder();
            foreach (string line in text.Split(new[] { "\r\n" }, StringSplitOptions.None))
            {
                if (sb.Length > 0) sb.Append("\r\n");
                int sp = line.IndexOf(' ');
                if (line.StartsWith("Authorization:", StringComparison.OrdinalIgnoreCase) || line.StartsWith("Proxy-Authorization:", StringComparison.OrdinalIgnoreCase))
                    sb.Append(line.Substring(0, line.IndexOf(':') + 1)).Append(" ***");
                else if (sp > 0 && line.IndexOf(':') < 0 && text.IndexOf("\r\n", StringComparison.Ordinal) < 0)
                    sb.Append(line.Substring(0, sp)).Append(" ***");
                else sb.Append(line);
            }
            return sb.ToString();
        }

        /// <summary>NTLM has no implementation here: the challenge/response needs MD4, which this runtime does not offer.</summary>
        internal string A(string scheme, string user, string password, string host, string challenge)
            => throw new ApiException(161, scheme + " authentication is not available on this platform.");
        /// <summary>The Kerberos service name (empty: HTTP/host).</summary>
        internal string Bn() => bvu;

        /// <summary>Writes text (kind 1: framing) to the connection.</summary>
        internal Task I(string text, int kind) => C(bch.S(text), kind);
        /// <summary>Writes E's text as is.</summary>
        internal Task E(string text) => C(bch.S(text), 1);
        internal Task C(byte[] data, int kind) => c(data, 0, data.Length, kind);
        /// <summary>Writes bytes; kind 2 (body) counts them as uploaded and reports the transfer.</summary>
        internal async Task c(byte[] data, int offset, int count, int kind)
        {
            byte[] piece = ByteSegmentFactory.c(data, offset, count);
            await Bk(piece.Length, piece);
            if (kind == 2)
            {
                fme?.v(piece, 0, piece.Length);
                fxx += count;
                fmw = count;
                await b(0, fxx, piece);
            }
        }

        // ---- response ----

        /// <summary>Reads a status line directly (kept in d).</summary>
        internal async Task<string> B(int unused, string charset)
        {
            d = await ReadLineAsync(charset);
            return d;
        }

        /// <summary>Code of a status line ("HTTP/1.1 200 OK" gives "200").</summary>
        internal string cb(string line)
        {
            string[] parts = (line ?? "").Split(new[] { ' ' }, 3);
            if (parts.Length < 2 || !parts[0].StartsWith("HTTP/", StringComparison.OrdinalIgnoreCase)) throw new ApiException(163, "HTTP protocol error. Cannot parse response code in \"" + line + "\".");
            return parts[1];
        }
        /// <summary>Reason text of a status line.</summary>
        internal string cM(string line)
        {
            string[] parts = (line ?? "").Split(new[] { ' ' }, 3);
            return parts.Length > 2 ? parts[2] : "";
        }
        /// <summary>HTTP version of the response.</summary>
        internal string xx()
        {
            string first = (fla.Length > 0 ? fla : d).Split(' ')[0];
            return first.StartsWith("HTTP/", StringComparison.OrdinalIgnoreCase) ? first.Substring(5) : requestVersion;
        }
        /// <summary>Takes the status.</summary>
        internal void l(string version, int code, string reason)
        {
            statusVersion = version; statusCode = code; statusReason = reason ?? "";
            FireStatus(version, code, statusReason);
        }

        /// <summary>A number in the given radix ("1a" hex is 26).</summary>
        internal long y(string text, int radix)
        {
            try { return Convert.ToInt64((text ?? "").Trim(), radix); }
            catch (FormatException) { throw new ApiException(164, "Illegal or missing hexadecimal sequence in chunked-encoding."); }
            catch (ArgumentException) { throw new ApiException(164, "Illegal or missing hexadecimal sequence in chunked-encoding."); }
        }

        /// <summary>A response header: kept, reported, and read for the body framing, redirects, challenges and decoding.</summary>
        internal void M(string name, string value)
        {
            fmo.Add(new HeaderEntry(name, value));
            FireHeader(name, value);
            if (name == ":status")
            {
                fla = "HTTP/" + flb + " " + value;
                l(flb, ByteSegmentFactory.L(value), "");
            }
            else if (ByteSegmentFactory.cp(name, "Content-Length"))
            {
                if (fka != 2) { fka = 1; fkc = ByteSegmentFactory.FT(value); }
            }
            else if (ByteSegmentFactory.cp(name, "Transfer-Encoding"))
            {
                if (value.IndexOf("chunked", StringComparison.OrdinalIgnoreCase) >= 0) fka = 2;
            }
            else if (ByteSegmentFactory.cp(name, "Location"))
            {
                string code = "";
                try { code = cb(fla); } catch (ApiException) { }
                if (fkr != 0 && code.StartsWith("3", StringComparison.Ordinal) && code != "304" && code != "305") fks = value;
            }
            else if (ByteSegmentFactory.cp(name, "WWW-Authenticate"))
                flj = flj.Length == 0 ? value : flj + ", " + value;
            else if (ByteSegmentFactory.cp(name, "Proxy-Authenticate"))
                flk = value;
            else if (ByteSegmentFactory.cp(name, "Content-Encoding") && fke)
                fmp.Use(value);
        }
        /// <summary>A trailer header.</summary>
        internal void z(string name, string value)
        {
            fmo.Add(new HeaderEntry(name, value));
            FireHeader(name, value);
        }

        /// <summary>The body goes to a local file or stream.</summary>
        internal bool H() => !ByteSegmentFactory.Fp(x) || outputStream != null;
        /// <summary>The local file.</summary>
        internal string z() => x;
        /// <summary>Opens the local file for the body.</summary>
        internal void H(string file)
        {
            try
            {
                outputStream = new FileStream(file, FileMode.Create, FileAccess.Write);
                ownsOutput = true;
            }
            catch (IOException ioError)
            {
                throw new ApiException(ioError, 150, "Cannot open local file: " + ApiException.x(ioError));
            }
        }
        /// <summary>Writes body bytes to the local file/stream.</summary>
        internal async Task k(byte[] data, int offset, int count, byte[] unused)
        {
            try { await outputStream.WriteAsync(data, offset, count); }
            catch (IOException ioError) { throw new ApiException(ioError, 150, "Cannot write to local file: " + ApiException.x(ioError)); }
        }
        /// <summary>Closes the local file opened for the body.</summary>
        internal void B()
        {
            if (ownsOutput && outputStream != null) outputStream.Dispose();
            if (ownsOutput) outputStream = null;
            ownsOutput = false;
        }
        /// <summary>The body kept in memory.</summary>
        internal byte[] xF() => fmh.ToArray();

        /// <summary>Reports a transfer (direction 0 up, 1 down).</summary>
        internal Task b(int direction, long total, byte[] data)
        {
            FireTransfer(direction, total, fxy[direction].F(total), data);
            return Task.FromResult(0);
        }
        internal Task D(int direction, long total, byte[] data, int offset, int count) => b(direction, total, ByteSegmentFactory.c(data, offset, count));

        // ---- per action ----

        /// <summary>Clears the response of the attempt before.</summary>
        internal void jd()
        {
            fka = 0; fkc = 0; fkb = 1; fmi = null; flg = false;
            statusCode = 0; statusVersion = ""; statusReason = "";
            fmh.J();
            fxx = 0; fxy[0].U = 0; fxy[1].U = 0;
        }
        /// <summary>Clears the challenge of the attempt before once it was answered.</summary>
        internal void xG() { if (fli == 0) flj = ""; }
        /// <summary>Logs the credentials in use.</summary>
        internal void mQ() { if (fkt.Length > 0) Q("User: " + fkt, "Info"); }
        /// <summary>An action that sends no request: the response state is cleared.</summary>
        internal void U() { fla = ""; fmo.Clear(); fmg.g(); fmh.J(); }
        /// <summary>Action 0: the connection is dropped.</summary>
        internal Task hR() => O(false, false);
        /// <summary>After the action: the body stream of the request is let go.</summary>
        internal void jR() { if (bty) fxt = null; }
        /// <summary>After the connection was dropped.</summary>
        internal Task Bx() { fmp.B(); return Task.FromResult(0); }

        /// <summary>Whether the same request goes again with credentials, after a 401/407 challenge.</summary>
        internal bool cR(bool[] closeConnection)
        {
            int code = 0;
            try { code = int.Parse(cb(fla).Trim(), CultureInfo.InvariantCulture); } catch (Exception) { }
            if (fli >= 1) return false;
            if (code == 401 && flj.Length > 0 && (fkt.Length > 0 || fku.Length > 0) && (h == 1 || h == 0 && e.Length == 0)) { B((Exception)null); return true; }
            if (code == 407 && flk.Length > 0 && !string.IsNullOrEmpty(fmj.H())) { B((Exception)null); return true; }
            return false;
        }

        // ---- what the HTTP/3 connection reports ----

        internal void ct(string text) => Q(text, "Info");
        internal void m(string name, int code, string description, string extra) => Fc(name + ": " + code + " " + description + extra);
        /// <summary>The server sent GOAWAY: no more requests go over this connection.</summary>
        internal Task a(int code, string message)
        {
            Fc("GOAWAY " + code + (string.IsNullOrEmpty(message) ? "" : ": " + message));
            return Task.FromResult(0);
        }
        /// <summary>The connection ended with code (0 and 256: normally).</summary>
        internal Task X(int code, string message)
        {
            Fc("Connection closed (" + code + ")" + (string.IsNullOrEmpty(message) ? "" : ": " + message));
            return Task.FromResult(0);
        }

        // ---- platform (HttpWebRequest) client hooks ----

        internal void cV(HttpWebRequest request) { }
        internal void cu(HttpWebRequest request) { }
        internal void cl(IAsyncResult result) => ((AsyncCallbackState)result.AsyncState).o = true;
        internal Task Dc(ApiException error) { if (error != null) t(error); return Task.FromResult(0); }
        internal Task DJ(ApiException error) { if (error != null) t(error); return Task.FromResult(0); }
    }
}
