using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace CloudStorage
{
    /// <summary>
    /// Base of the REST engines (B2, ShareFile, Google Drive, OneDrive, Box, Dropbox, HDFS):
    /// the request being built (query parameters, headers, Authorization, content type, body), the
    /// request itself (M: relative paths go to the engine's base URL), the JSON reply and its
    /// selection (J/Q/I/N select, c/W/r/S read the selected value), and the JSON body writer (ebf).
    /// A reply outside 2xx goes to the engine's error reader (OnErrorAsync).
    /// </summary>
    internal abstract partial class DriveClientBase : ComponentSettings
    {
        /// <summary>Reader of the last JSON reply.</summary>
        internal JsonReader O;
        /// <summary>Writer of the next JSON request body.</summary>
        internal JsonReader ebf;
        /// <summary>Headers added by oo/of are kept for the next request while this is set.</summary>
        internal bool ifh;
        /// <summary>Part (fragment) size of multi-part uploads; -1 until set.</summary>
        internal int iet = -1;
        /// <summary>Re-applies the authorization endpoints when the engine is reset.</summary>
        internal bool ifa;

        private readonly List<KeyValuePair<string, string>> requestHeaders = new List<KeyValuePair<string, string>>();
        private string authorization = "";
        private string contentType = "", defaultContentType = "";
        private string requestUrl = "";
        private byte[] requestBody;
        private string selectedPath = "/json";
        /// <summary>The reply of the request under way is a download's content (T).</summary>
        private bool contentReply;
        /// <summary>The download request under way resumes (Fq): B appends from StartByte.</summary>
        private bool appendContent;
        internal int statusCode;
        internal byte[] responseBytes = new byte[0];
        internal readonly NameValueList responseHeaderList = new NameValueList();

        protected DriveClientBase(object owner, object context) : base(owner, context)
        {
            O = new JsonReader(this, context);
            ebf = new JsonReader(this, context);
        }

        /// <summary>The service's base URL, which relative request paths are appended to.</summary>
        internal virtual string GetBaseUrl() => "";

        /// <summary>Reads an error reply (status outside 2xx) and throws; by default the status and the reply text.</summary>
        protected internal virtual Task ReadResponseAsync(TextBuffer body)
            => throw new ApiException(151, "HTTP protocol error. " + statusCode.ToString(CultureInfo.InvariantCulture) + (body.F() > 0 ? ": " + body.x() : ""));

        /// <summary>Config settings; the base knows none and answers empty.</summary>
        protected internal virtual Task<string> ExecuteRequestAsync(CommandRequest request) => BaseSetting(request);
        public Task<string> ExecuteRequestAsync(string setting) => ExecuteRequestAsync(new CommandRequest(setting));

        // ---- authentication and reset ----

        private int authScheme = 3;
        private string user = "", password = "";

        /// <summary>The HTTP authentication scheme: 0 Basic, 1 Digest, 3 none, 4 NTLM, 5 Negotiate, 6 the Authorization value as set.</summary>
        internal void JA(int scheme) => authScheme = scheme;
        internal void JN(string value) => user = value ?? "";
        internal void Jp(string value) => password = value ?? "";
        /// <summary>The engine's authentication mechanism (the HTTP scheme unless the engine has its own).</summary>
        public virtual int GetAuthMechanism() => authScheme;

        /// <summary>Resets the request state, the credentials and the last reply (the component's Reset).</summary>
        public virtual Task ConnectAsync()
        {
            ifh = false;
            da();
            wr();
            wl();
            wi();
            authorization = user = password = "";
            authScheme = 3;
            B();
            return Task.FromResult(0);
        }

        // ---- checks ----

        /// <summary>Throws error 202 when value is empty (with trim set, when it is blank).</summary>
        internal void c(string value, string message, bool trim)
        {
            if ((trim ? (value ?? "").Trim() : value ?? "").Length == 0) throw new ApiException(202, message);
        }
        /// <summary>Throws error 202 when value is empty.</summary>
        internal void oP(string value, string message) => c(value, message, false);

        /// <summary>Checks the local file an upload reads from, when one is set.</summary>
        internal void wo()
        {
            string file = x();
            if (file.Length > 0 && !File.Exists(file)) throw new ApiException(204, "Cannot open local file: " + file);
        }

        /// <summary>Bytes an upload sends: the local file when set, else the data.</summary>
        internal long FG(ByteBuffer2 data)
        {
            measuredData = data;
            string file = x();
            if (file.Length > 0) return new System.IO.FileInfo(file).Length;
            return data.H();
        }


        // ---- the request ----

        /// <summary>Sets the Authorization value requests carry.</summary>
        public virtual void jQ(string value) => authorization = value ?? "";
        /// <summary>The Authorization value requests carry.</summary>
        public virtual string df() => authorization;
        /// <summary>Sets the content type request bodies are sent with.</summary>
        internal void JJ(string value) => defaultContentType = value ?? "";
        /// <summary>Sets the content type of the next request body only (wl drops it).</summary>
        internal void Av(string value) => contentType = value ?? "";

        /// <summary>Adds a numeric query parameter when the condition holds.</summary>
        internal void S(bool condition, string name, int value) { if (condition) ol(name, value); }
        /// <summary>Adds a query parameter when the condition holds.</summary>
        internal void I(bool condition, string name, string value) { if (condition) oQ(name, value); }

        /// <summary>Adds a header with its value percent-encoded (UTF-8, '/' kept).</summary>
        internal void oo(string name, string value) => of(name, Uri.EscapeDataString(value ?? "").Replace("%2F", "/"));
        /// <summary>Adds a header as given (an empty value adds none).</summary>
        internal void of(string name, string value) { if (!string.IsNullOrEmpty(value)) requestHeaders.Add(new KeyValuePair<string, string>(name, value)); }
        internal void oE(string name, int value) => of(name, value.ToString(CultureInfo.InvariantCulture));

        /// <summary>Clears the added headers.</summary>
        internal void wr() => requestHeaders.Clear();
        /// <summary>Drops the content type of the last request body.</summary>
        internal void wl() => contentType = "";
        /// <summary>Per-request reset: query parameters, URL and body (headers too unless ifh keeps them).</summary>
        protected internal virtual void da()
        {
            ifg.Clear();
            requestUrl = "";
            requestBody = null;
            if (!ifh) requestHeaders.Clear();
        }

        /// <summary>Sets the URL of the next request.</summary>
        internal void co(string url) => requestUrl = url ?? "";
        /// <summary>Sets the body of the next request.</summary>
        internal void g(byte[] data, int offset, int count) => requestBody = ByteSegmentFactory.c(data, offset, count);

        /// <summary>The URL with the query parameters added (a relative path goes to the base URL).</summary>
        internal string BuildUrl(string url)
        {
            StringBuilder sb = new StringBuilder();
            if (url.IndexOf("://", StringComparison.Ordinal) < 0) sb.Append(GetBaseUrl());
            sb.Append(url);
            bool first = url.IndexOf('?') < 0;
            foreach (NameValuePair p in ifg)
            {
                sb.Append(first ? '?' : '&').Append(Uri.EscapeDataString(p.F())).Append('=').Append(Uri.EscapeDataString(p.E()));
                first = false;
            }
            return sb.ToString();
        }

        /// <summary>
        /// Sends a request: action 1 GET, 2 POST, 3 HEAD, 5 PUT, 6 DELETE, 7 PATCH, with body as the
        /// text sent, through the engine's WriteAsync. The query parameters are used up.
        /// </summary>
        internal Task M(string url, int action, string body)
        {
            byte[] data = string.IsNullOrEmpty(body) ? new byte[0] : Encoding.UTF8.GetBytes(body);
            return WriteAsync(url, action, data, data.Length, false);
        }

        /// <summary>
        /// One request of an engine: the URL (a relative one goes to the base URL, the query
        /// parameters are added), the body, the send; then the per-request state is reset.
        /// </summary>
        protected internal virtual async Task WriteAsync(string path, int action, byte[] data, int length, bool followRedirects)
        {
            if (length < 0) length = data.Length;
            try
            {
                co(BuildUrl(path));
                g(data, 0, length);
                await oN(action, followRedirects);
            }
            finally
            {
                if (!ifh) wr();
                wl();
                da();
            }
        }

        /// <summary>Sends the body set with g to the URL set with co (action as for M); redirects are followed when asked.</summary>
        internal async Task oN(int action, bool followRedirects)
        {
            string method = action == 1 ? "GET" : action == 2 ? "POST" : action == 3 ? "HEAD" : action == 5 ? "PUT" : action == 6 ? "DELETE" : action == 7 ? "PATCH" : "GET";
            byte[] data = OutgoingBody(requestBody ?? new byte[0]);
            if (data.Length == 0 && action != 2 && action != 5 && action != 7) data = null;
            await ExchangeAsync(method, Encoded(requestUrl), data, followRedirects || redirectMode != 0);
        }

        private async Task ExchangeAsync(string method, string url, byte[] data, bool followRedirects)
        {
            List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>(requestHeaders);
            AddHeaderLines(headers);
            if (authScheme == 0 && user.Length > 0)
                headers.Add(new KeyValuePair<string, string>("Authorization", "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password))));
            else if (authScheme == 1 || authScheme == 4 || authScheme == 5)
                throw new ApiException(161, (authScheme == 1 ? "Digest" : authScheme == 4 ? "NTLM" : "Negotiate") + " authentication is not available on this platform.");
            else if (authorization.Length > 0) headers.Add(new KeyValuePair<string, string>("Authorization", authorization));
            string type = contentType.Length > 0 ? contentType : defaultContentType;
            if (data != null && type.Length > 0) headers.Add(new KeyValuePair<string, string>("Content-Type", type));
            responseHeaderList.Clear();
            HttpReply reply = await SendAsync(method, url, headers, data, followRedirects);
            statusCode = reply.Status;
            responseBytes = reply.Body;
            foreach (KeyValuePair<string, string> h in reply.Headers) responseHeaderList.Add(new HeaderEntry(h.Key, h.Value));
            string text = Encoding.UTF8.GetString(responseBytes);
            if (statusCode < 200 || statusCode > 299)
            {
                TextBuffer message = new TextBuffer();
                message.E(text);
                await ReadResponseAsync(message);
                return;
            }
            selectedPath = "/json";
            // A download's content (T) and a reply that is no JSON read as an empty object.
            string trimmed = text.TrimStart();
            if (!contentReply && (trimmed.StartsWith("{", StringComparison.Ordinal) || trimmed.StartsWith("[", StringComparison.Ordinal)))
            {
                O.B(text);
                await O.pX();
            }
            else
            {
                O.B("{}");
                await O.pX();
            }
        }

        // ---- downloads ----

        /// <summary>The reply goes to the local file when one is set.</summary>
        internal void Fp(bool value) => toFile = value;
        /// <summary>The Range of the next request, as given (an empty value leaves the one set).</summary>
        internal void Au(string range)
        {
            if (string.IsNullOrEmpty(range)) return;
            requestHeaders.RemoveAll(h => string.Equals(h.Key, "Range", StringComparison.OrdinalIgnoreCase));
            of("Range", range);
        }

        /// <summary>A download request: the reply body is kept for B and is not read as JSON.</summary>
        internal async Task T(string url, int action, string body, bool followRedirects)
        {
            byte[] data = string.IsNullOrEmpty(body) ? new byte[0] : Encoding.UTF8.GetBytes(body);
            contentReply = true;
            appendContent = resumeFile;
            try { await WriteAsync(url, action, data, data.Length, followRedirects); }
            finally { contentReply = false; }
        }

        /// <summary>The downloaded content: into the local file when one is set, else into data.</summary>
        internal Task B(ByteBuffer2 data, bool fromReply)
        {
            string file = x();
            byte[] content = wQ() ? Crypt(responseBytes, false) : responseBytes;
            if (file.Length == 0) data.S(content);
            else
            {
                bool append = StartByte > 0 && appendContent;
                using (FileStream fs = new FileStream(file, append ? FileMode.Append : FileMode.Create))
                    fs.Write(content, 0, content.Length);
            }
            return Task.FromResult(0);
        }

        // ---- the JSON reply ----

        /// <summary>Selects path (it must exist).</summary>
        internal void J(string path) { O.q(path); selectedPath = path; }
        /// <summary>Selects element index (1-based) of the array at path.</summary>
        internal void Q(string path, int index) => J(path + "/[" + index.ToString(CultureInfo.InvariantCulture) + "]");
        /// <summary>Selects field of element index (1-based) of the array at path.</summary>
        internal void Q(string path, int index, string field) => J(path + "/[" + index.ToString(CultureInfo.InvariantCulture) + "]" + field);
        /// <summary>The path of the selected value.</summary>
        internal string F() => selectedPath;

        /// <summary>Selects path when it exists; tells whether it did.</summary>
        internal Task<bool> I(string path)
        {
            bool found = O.x(path);
            if (found) selectedPath = path;
            return Task.FromResult(found);
        }
        /// <summary>Selects basePath + field when it exists.</summary>
        internal Task<bool> N(string basePath, string field)
        {
            if (field.Length > 0 && field[0] != '/' && !basePath.EndsWith("/", StringComparison.Ordinal)) basePath += "/";
            return I(basePath + field);
        }
        /// <summary>When path exists, puts its text into target; tells whether it did.</summary>
        internal async Task<bool> I(string path, TextBuffer target)
        {
            if (!await I(path)) return false;
            target.E(c());
            return true;
        }
        /// <summary>
        /// When path exists (and, with skipNull, is not null), puts its text into target; tells
        /// whether it did.
        /// </summary>
        internal async Task<bool> v(string path, bool skipNull, TextBuffer target)
        {
            if (!await I(path) || skipNull && q()) return false;
            target.E(c());
            return true;
        }

        /// <summary>Drops the last reply (an empty document is selected).</summary>
        internal void B()
        {
            O.B("{}");
            O.pX();
            selectedPath = "/json";
        }

        /// <summary>Text of the selected value (strings unescaped).</summary>
        internal string c() => O.T();
        /// <summary>The selected value is null.</summary>
        internal bool q() => O.L() == 5;
        /// <summary>The selected value as a number.</summary>
        internal long W()
        {
            long.TryParse(c().Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out long n);
            return n;
        }
        internal int S() => (int)W();
        /// <summary>The selected value as a flag.</summary>
        internal bool r() => string.Equals(c().Trim(), "true", StringComparison.OrdinalIgnoreCase);
        /// <summary>Children (elements or members) of the selected value.</summary>
        internal int p() => O.q()?.z() ?? 0;

        /// <summary>Puts the texts of the selected array's elements into list.</summary>
        internal void F(JsonWriter list)
        {
            list.O();
            JsonNode node = O.q();
            if (node == null) return;
            foreach (JsonNode child in node.children) list.ed(child.value);
        }

        // ---- the JSON body ----

        /// <summary>Starts a new JSON body.</summary>
        internal void v() => ebf.ResetAsync();
        /// <summary>Writes a string member.</summary>
        internal Task c(string name, string value) => ebf.J(name, value, 2);
        /// <summary>Writes a member when the value is not empty (type 2 a string, else as written).</summary>
        internal Task n(string name, string value, int type) => string.IsNullOrEmpty(value) ? Task.FromResult(0) : ebf.J(name, value, type);
        /// <summary>Writes an array member of the list's items when it has any.</summary>
        internal Task S(string name, JsonWriter items, int type)
        {
            if (items.Count == 0) return Task.FromResult(0);
            StringBuilder sb = new StringBuilder("[");
            for (int i = 0; i < items.Count; i++) sb.Append(i > 0 ? "," : "").Append(type == 2 ? JsonNode.Quote(items[i]) : items[i]);
            return ebf.J(name, sb.Append(']').ToString(), 1);
        }
        internal Task J(string name, bool value) => ebf.J(name, value ? "true" : "false", 4);

        /// <summary>A fragment of an upload was sent (interrupt[0] set by the listener stops the upload).</summary>
        public virtual void FireFragmentComplete(int fragmentNumber, int fragmentCount, bool[] interrupt) { }

        // ---- the transport ----

        internal sealed class HttpReply
        {
            internal int Status;
            internal byte[] Body = new byte[0];
            internal List<KeyValuePair<string, string>> Headers = new List<KeyValuePair<string, string>>();
        }
    }

    internal static class ByteArrayJoin
    {
        internal static byte[] Concat(this byte[] first, byte[] second)
        {
            byte[] r = new byte[first.Length + second.Length];
            Buffer.BlockCopy(first, 0, r, 0, first.Length);
            Buffer.BlockCopy(second, 0, r, first.Length, second.Length);
            return r;
        }
    }
}
