using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Threading.Tasks;
using System.Xml;

namespace CloudStorage
{
    /// <summary>
    /// Base of the Azure Storage engines (BlobClient, FileShareClient): the request being built (query
    /// parameters, headers, body), its sending and the response (status, headers, body), and the
    /// path-style reading of an XML response ("/EnumerationResults/Blobs", children counted from 1).
    /// The engine supplies the URL (BuildUrl), the signing (N) and the reading of an error reply.
    /// </summary>
    internal abstract partial class StorageClientBase : ComponentSettings
    {
        // ---- the request being built ----
        internal NameValueList queryParameters = new NameValueList();
        internal NameValueList requestHeaders = new NameValueList();
        /// <summary>Extra header lines the caller set ("Name: value" a line; BlobClient's OtherHeaders).</summary>
        internal TextBuffer otherHeaders = new TextBuffer();
        /// <summary>The Range setting (FileShareClient's "Range" config).</summary>
        internal TextBuffer rangeHeader = new TextBuffer();
        /// <summary>A scratch buffer the engines format values into.</summary>
        internal TextBuffer workBuffer = new TextBuffer();
        internal TextBuffer ifl => workBuffer;
        /// <summary>What ExecuteAsync sends: header lines, Authorization, Content-Type, URL and body.</summary>
        private string headerText = "", authorization = "", contentType = "", resourcePath = "";
        private byte[] body = new byte[0];
        /// <summary>Bytes a request's body is cut into when an upload goes in chunks.</summary>
        internal int iet;
        internal int chunkSize { get => iet; set => iet = value; }
        /// <summary>An operation (begun with BeginOperation) is running.</summary>
        internal bool inProgress;
        /// <summary>Credentials are reset with the other settings.</summary>
        internal bool resetCredentials;

        // ---- the response ----
        internal int statusCode;
        internal string statusText = "";
        internal NameValueList responseHeaders = new NameValueList();
        internal byte[] responseBody = new byte[0];
        internal XmlResponse ihk = new XmlResponse();
        internal XmlResponse xmlParser => ihk;

        protected StorageClientBase(object owner, object context) : base(owner, context) { iet = 104857600; }

        // ---- what the engine supplies ----

        /// <summary>
        /// Sends data (length bytes; none: the upload stream, if open) to url with the method code: the
        /// engine adds its query parameters and headers, signs, then calls ExecuteAsync.
        /// </summary>
        protected internal abstract Task WriteChunkAsync(string url, int verb, byte[] data, int length, bool flag);

        /// <summary>Sends one chunk of an upload (UploadInChunksAsync) at position.</summary>
        protected internal abstract Task AppendBytesAsync(ByteBuffer2 data, long position);

        /// <summary>Reads the service's error reply; throws the error it describes.</summary>
        protected internal virtual Task ParseErrorResponseAsync(TextBuffer response) => Task.FromResult(0);

        /// <summary>Throws the error a response without a body reports in its headers, if the engine knows how.</summary>
        protected internal virtual void ThrowOnError() { }

        /// <summary>A chunk of an upload was sent.</summary>
        public virtual void FireFragmentComplete(int completedFragment, int remainingFragments, bool[] completedTransfers) { }

        public virtual string GetRangeHeader() => rangeHeader.x();
        public virtual void SetRangeHeader(string value) => rangeHeader.E(value);

        /// <summary>Back to the state after construction: no request, response or upload in progress.</summary>
        public virtual Task InitializeAsync()
        {
            ResetRequest();
            ResetState();
            ClearBody();
            return Task.FromResult(0);
        }

        /// <summary>A Config setting the engine does not handle itself.</summary>
        protected internal virtual Task<string> GetPropertyAsync(CommandRequest request)
            => throw new ApiException(201, "Unknown configuration setting: " + (request.ToText()));

        // ---- checks ----

        /// <summary>Starts an operation: the query parameters and headers of the last one are dropped.</summary>
        internal void BB() => ResetRequest();

        /// <summary>Throws message when value is empty (and, with checkName, when it holds a control character).</summary>
        internal void c(string value, string message, bool checkName)
        {
            if (W(value) == 0) throw new ApiException(202, message);
            if (checkName)
                foreach (char ch in value)
                    if (ch < ' ') throw new ApiException(202, message);
        }
        internal void ValidateName(string value, string message, bool checkName) => c(value, message, checkName);
        internal void RequireValue(string value, string message) => c(value, message, false);
        internal void oP(string value, string message) => c(value, message, false);

        /// <summary>Compares two texts, case ignored (0: equal).</summary>
        internal int c(string a, string b) => s(a, b);
        /// <summary>Compares the first count characters, case ignored (0: equal).</summary>
        internal int B(string a, string b, int count)
        {
            a = a ?? ""; b = b ?? "";
            return string.Compare(a.Substring(0, Math.Min(count, a.Length)), b.Substring(0, Math.Min(count, b.Length)), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Splits value at separator into parts (trimmed, empty ones dropped as asked).</summary>
        internal void A(string value, string separator, JsonWriter parts, bool trim, bool skipEmpty, bool unused)
        {
            parts.O();
            foreach (string part in ByteSegmentFactory.n(value, separator, trim, skipEmpty)) parts.ed(part);
        }

        // ---- query parameters and headers ----

        internal void oQ(string name, string value) => queryParameters.Add(new NameValuePair(name, value));
        internal void AddQueryParameter(string name, string value) => oQ(name, value);
        internal void oD(string name, string value) { if (W(value) > 0) oQ(name, value); }
        internal void I(bool condition, string name, string value) { if (condition) oQ(name, value); }

        internal void oo(string name, string value) => requestHeaders.Add(new NameValuePair(name, value));
        internal void AddHeader(string name, string value) => oo(name, value);
        internal void of(string name, string value) { if (W(value) > 0) oo(name, value); }
        internal void ov(string name, long value) => oo(name, value.ToString(CultureInfo.InvariantCulture));

        /// <summary>Adds a pair to a list (replace: the first pair of that name takes the value instead).</summary>
        internal void I(NameValueList list, string name, string value, bool replace)
        {
            if (replace)
                foreach (NameValuePair pair in list)
                    if (s(pair.GetName(), name) == 0) { pair.SetValue(value); return; }
            list.Add(new NameValuePair(name, value));
        }

        /// <summary>The method name of a method code (1 GET, 2 POST, 3 HEAD, 5 PUT, 6 DELETE, 7 PATCH).</summary>
        internal static string GetVerbName(int method)
        {
            switch (method)
            {
                case 2: return "POST";
                case 3: return "HEAD";
                case 5: return "PUT";
                case 6: return "DELETE";
                case 7: return "PATCH";
                default: return "GET";
            }
        }
        internal void GetVerbName(int method, TextBuffer name) => name.E(GetVerbName(method));
        /// <summary>The code of a method name (fallback when the name is empty, 0 when it is none of them).</summary>
        internal int ParseHttpMethod(string name, int fallback)
        {
            switch ((name ?? "").Trim().ToUpperInvariant())
            {
                case "GET": return 1;
                case "POST": return 2;
                case "HEAD": return 3;
                case "PUT": return 5;
                case "DELETE": return 6;
                case "PATCH": return 7;
                case "": return fallback;
                default: return 0;
            }
        }

        // ---- sending ----

        /// <summary>Sends the request built so far to url with the method code and a text body.</summary>
        internal Task M(string url, int verb, string text)
        {
            byte[] data = W(text) == 0 ? new byte[0] : Encoding.UTF8.GetBytes(text);
            return WriteChunkAsync(url, verb, data, data.Length, false);
        }
        internal Task SendAsync(string url, int verb, string text) => M(url, verb, text);
        internal Task SendRequest(string url, int verb, string text) => M(url, verb, text);
        internal Task SendHttpRequest(string url, int verb, string text, bool unused) => M(url, verb, text);

        internal void SetAuthorization(string value) => authorization = value ?? "";
        /// <summary>The header lines ("Name: value", CRLF-separated) of the request.</summary>
        internal void SetOtherHeaders(string value) => headerText = value ?? "";
        internal void SetContentType(string value) => contentType = value ?? "";
        internal void SetResourcePath(string url) => resourcePath = url ?? "";
        internal void SetBody(byte[] data, int offset, int count) => body = ByteSegmentFactory.c(data ?? new byte[0], offset, count);
        internal void g(byte[] data, int offset, int count) => SetBody(data, offset, count);
        internal void ClearBody() => body = new byte[0];
        /// <summary>Sets the Authorization value (a token the engine got).</summary>
        internal void oK(string value) => SetAuthorization(value);

        /// <summary>Drops the query parameters and headers of the request.</summary>
        protected internal virtual void ResetRequest()
        {
            queryParameters.Clear();
            requestHeaders.Clear();
        }
        /// <summary>
        /// Starts the byte count of a transfer over (after each request, or once at the start of a
        /// chunked upload, whose requests then count on).
        /// </summary>
        internal void ResetState() => transferred = 0;
        /// <summary>Body bytes sent since ResetState.</summary>
        internal long transferred;
        internal void wr() => ResetState();
        internal void wl() => ClearBody();

        /// <summary>
        /// Sends the request set up (URL, header lines, Authorization, Content-Type, body, or the upload
        /// stream when there is no body) and reads the response; an error status throws the error the
        /// engine reads from the reply.
        /// </summary>
        internal async Task ExecuteAsync(int verb, bool unused)
        {
            NameValueList headers = new NameValueList();
            foreach (string line in headerText.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                int colon = line.IndexOf(':');
                if (colon > 0) headers.Add(new NameValuePair(line.Substring(0, colon).Trim(), line.Substring(colon + 1).Trim()));
            }
            if (authorization.Length > 0) headers.Add(new NameValuePair("Authorization", authorization));
            if (contentType.Length > 0) headers.Add(new NameValuePair("Content-Type", contentType));
            byte[] data = body;
            if (data.Length == 0 && ife != null && uploadLength > 0) data = ReadUpload(null, ife.Position, (int)uploadLength);

            await ExchangeAsync(GetVerbName(verb), resourcePath, headers, data);
            transferred += data.Length;
            ihk.iw(ByteSegmentFactory.Fn(responseBody));
            if (statusCode < 200 || statusCode > 299)
            {
                if (responseBody.Length > 0)
                {
                    TextBuffer reply = new TextBuffer();
                    reply.E(ByteSegmentFactory.Fn(responseBody));
                    await ParseErrorResponseAsync(reply);
                }
                ThrowOnError();
                throw new ApiException(600, "Server Error: " + statusCode + " " + statusText);
            }
        }
        internal Task oN(int verb, bool flag) => ExecuteAsync(verb, flag);

        // ---- the response ----

        /// <summary>A response header (empty when absent).</summary>
        internal string FZ(string name)
        {
            foreach (HeaderEntry header in responseHeaders)
                if (header.r(name)) return header.U();
            return "";
        }
        internal NameValueList GetResponseHeaderList() => responseHeaders;
        internal bool HasResponseBody() => responseBody.Length > 0;
        internal void ReadResponseBody(TextBuffer text) => text.E(ByteSegmentFactory.Fn(responseBody));
        /// <summary>The response body.</summary>
        internal byte[] xF() => responseBody;
        /// <summary>The Content-Type line of the response (what its multipart body is read with).</summary>
        internal string xw() => "Content-Type: " + FZ("Content-Type");
        /// <summary>The Content-Length line of the response.</summary>
        internal string xY() => "Content-Length: " + responseBody.Length.ToString(CultureInfo.InvariantCulture);

        // ---- reading an XML response ----

        /// <summary>Selects the element at path (throws when there is none).</summary>
        internal void k(string path)
        {
            if (!ihk.Select(path)) throw new ApiException(202, "XPath not found: " + path);
        }
        internal void SelectPath(string path) => k(path);
        /// <summary>Selects the element at path when there is one.</summary>
        internal new Task<bool> v(string path) => Task.FromResult(ihk.Select(path));
        internal Task<bool> SelectNodeAsync(string path) => v(path);
        internal Task<bool> TrySelectXPathAsync(string path) => v(path);
        internal Task<bool> M(string basePath, string relative) => v(basePath + relative);
        internal Task<bool> TrySelectAsync(string basePath, string relative) => v(basePath + relative);
        /// <summary>Selects the index-th child element (from 1) of the element at path.</summary>
        internal void I(string path, int index) => k(path + "/[" + index.ToString(CultureInfo.InvariantCulture) + "]");
        /// <summary>Selects relative under the index-th child of path.</summary>
        internal void J(string path, int index, string relative) => k(path + "/[" + index.ToString(CultureInfo.InvariantCulture) + "]" + relative);
        internal void SelectChildPath(string path, int index, string relative) => J(path, index, relative);
        internal void SelectIndexedPath(string path, int index, string relative) => J(path, index, relative);
        internal Task<bool> F(string path, int index, string relative) => v(path + "/[" + index.ToString(CultureInfo.InvariantCulture) + "]" + relative);
        /// <summary>An attribute of the element at path, appended to value when present.</summary>
        internal Task<bool> ReadAttributeAsync(string path, string attribute, TextBuffer value)
        {
            if (!ihk.Select(path)) return Task.FromResult(false);
            System.Xml.XmlAttribute found = ihk.current.Attributes?[attribute];
            if (found == null) return Task.FromResult(false);
            value.x(found.Value);
            return Task.FromResult(true);
        }

        /// <summary>Number of child elements of the selected element.</summary>
        internal int D() => ihk.ChildCount();
        internal int GetChildCount() => D();
        /// <summary>Text of the selected element.</summary>
        internal string O() => ihk.current?.InnerText ?? "";
        /// <summary>Local name of the selected element.</summary>
        internal string g() => ihk.current?.LocalName ?? "";
        /// <summary>A path that selects the selected element again.</summary>
        internal string q() => ihk.CurrentPath();
        internal string GetCurrentPath() => q();
        internal new bool H() => s(O(), "true") == 0;
        internal bool ReadBool() => H();
        internal int ReadInt() => ByteSegmentFactory.L(O());
        internal long ReadLong() => ByteSegmentFactory.FT(O());
        /// <summary>Forgets the selection (the parsed reply stays).</summary>
        internal new void T() => ihk.current = null;

        /// <summary>
        /// An XML reply read by path: steps are element local names, "name[i]" the i-th element of that
        /// name and "[i]" the i-th child element, each counted from 1.
        /// </summary>
        internal sealed class XmlResponse
        {
            private string text = "";
            private XmlDocument document;
            internal XmlNode current;

            /// <summary>Sets the text to read.</summary>
            public void iw(string value) { text = value ?? ""; document = null; current = null; }
            public void SetInput(string value) => iw(value);
            public Task ParseAsync() => S();
            /// <summary>Parses the text set.</summary>
            public Task S()
            {
                document = new XmlDocument();
                string body = text.TrimStart('\uFEFF', ' ', '\r', '\n', '\t');
                if (body.Length > 0) document.LoadXml(body);
                return Task.FromResult(0);
            }

            public bool Select(string path)
            {
                if (document == null) S();
                XmlNode node = document;
                foreach (string step in (path ?? "").Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string name = step;
                    int wanted = 1;
                    int open = step.IndexOf('[');
                    if (open >= 0)
                    {
                        name = step.Substring(0, open);
                        wanted = ByteSegmentFactory.L(step.Substring(open + 1).TrimEnd(']'));
                    }
                    XmlNode found = null;
                    int seen = 0;
                    foreach (XmlNode child in node.ChildNodes)
                        if (child.NodeType == XmlNodeType.Element && (name.Length == 0 || child.LocalName == name) && ++seen == wanted) { found = child; break; }
                    if (found == null) return false;
                    node = found;
                }
                if (node == document) return false;
                current = node;
                return true;
            }

            public int ChildCount()
            {
                int count = 0;
                if (current != null) foreach (XmlNode child in current.ChildNodes) if (child.NodeType == XmlNodeType.Element) count++;
                return count;
            }

            public string CurrentPath()
            {
                var steps = new List<string>();
                for (XmlNode node = current; node != null && node.NodeType == XmlNodeType.Element; node = node.ParentNode)
                {
                    int index = 1;
                    for (XmlNode before = node.PreviousSibling; before != null; before = before.PreviousSibling)
                        if (before.NodeType == XmlNodeType.Element) index++;
                    steps.Insert(0, "[" + index.ToString(CultureInfo.InvariantCulture) + "]");
                }
                return "/" + string.Join("/", steps);
            }
        }
    }
}
