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
        internal NameValueList headerList = new NameValueList();
        /// <summary>Extra header lines the caller set ("Name: value" a line, the OtherHeaders setting).</summary>
        internal TextBuffer otherHeaders = new TextBuffer();
        /// <summary>A scratch buffer the engines format values into.</summary>
        internal TextBuffer workBuffer = new TextBuffer();
        internal TextBuffer ifl => workBuffer;
        /// <summary>A user-set Authorization value (Bearer token), sent when the engine does not sign.</summary>
        internal TextBuffer authorizationValue = new TextBuffer();
        /// <summary>Body and method of the request set up piecewise (SendRequest, g, oN).</summary>
        private byte[] pendingBody;
        private string pendingUrl = "";
        /// <summary>Body bytes of the request being sent (what its signature states as Content-Length).</summary>
        internal long sendLength;
        /// <summary>Bytes a request's body is cut into when an upload goes in blocks (100 MiB).</summary>
        internal int iet;
        internal int chunkSize { get => iet; set => iet = value; }
        /// <summary>An operation (begun with BeginOperation) is running.</summary>
        internal bool inProgress;

        // ---- the response ----
        internal int statusCode;
        internal string statusText = "";
        internal NameValueList responseHeaders = new NameValueList();
        internal byte[] responseBody = new byte[0];
        internal XmlResponse ihk = new XmlResponse();

        protected StorageClientBase(object owner, object context) : base(owner, context) { iet = 104857600; }

        // ---- what the engine supplies ----

        /// <summary>The URL of a container (or share) and a name in it, with the engine's fixed query (a SAS).</summary>
        internal abstract void BuildUrl(string container, string name, TextBuffer url);
        internal void v(string container, string name, TextBuffer url) => BuildUrl(container, name, url);

        /// <summary>
        /// Signs a request: adds the headers the service wants (date, version unless subrequest) to
        /// headers and writes the Authorization value (empty when the request is not signed).
        /// </summary>
        internal abstract void N(int method, string url, NameValueList queryParams, NameValueList headers, bool subrequest, TextBuffer authorization);

        /// <summary>Reads the service's error reply; throws the error it describes.</summary>
        internal virtual Task ParseErrorResponseAsync(TextBuffer body) => Task.FromResult(0);

        // ---- checks ----

        /// <summary>Starts an operation: the query parameters and headers of the last one are dropped.</summary>
        internal void BB()
        {
            queryParameters.Clear();
            headerList.Clear();
            pendingBody = null;
        }
        internal void BeginRequest() => BB();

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
        internal int CompareText(string a, string b) => s(a, b);
        /// <summary>Compares the first count characters, case ignored (0: equal).</summary>
        internal int B(string a, string b, int count)
        {
            a = a ?? ""; b = b ?? "";
            return string.Compare(a.Substring(0, Math.Min(count, a.Length)), b.Substring(0, Math.Min(count, b.Length)), StringComparison.OrdinalIgnoreCase);
        }
        internal int StringLength(string value) => W(value);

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
        internal void SetOptionalQueryParameter(string name, string value) => oD(name, value);
        internal void I(bool condition, string name, string value) { if (condition) oQ(name, value); }

        internal void oo(string name, string value) => headerList.Add(new NameValuePair(name, value));
        internal void AddHeader(string name, string value) => oo(name, value);
        internal void of(string name, string value) { if (W(value) > 0) oo(name, value); }
        internal void AddOptionalHeader(string name, string value) => of(name, value);
        internal void ov(string name, long value) => oo(name, value.ToString(CultureInfo.InvariantCulture));

        /// <summary>Adds a pair to a list (replace: the first pair of that name takes the value instead).</summary>
        internal void I(NameValueList list, string name, string value, bool replace)
        {
            if (replace)
                foreach (NameValuePair pair in list)
                    if (s(pair.GetName(), name) == 0) { pair.SetValue(value); return; }
            list.Add(new NameValuePair(name, value));
        }

        /// <summary>url followed by the query parameters of the request, each encoded.</summary>
        internal void ParseUriQuery(string url, TextBuffer result)
        {
            var sb = new StringBuilder(url ?? "");
            foreach (NameValuePair pair in queryParameters)
            {
                sb.Append(sb.ToString().IndexOf('?') < 0 ? '?' : '&');
                sb.Append(Uri.EscapeDataString(pair.GetName())).Append('=').Append(Uri.EscapeDataString(pair.GetValue()));
            }
            result.E(sb.ToString());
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
        /// <summary>The code of a method name (fallback when the name is none of them).</summary>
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

        /// <summary>Sends the request built so far to url with method and body (text) and reads the response.</summary>
        internal Task M(string url, int method, string body) => ExecuteAsync(url, false, method, W(body) == 0 ? null : Encoding.UTF8.GetBytes(body));
        internal Task SendRequest(string url, int method, string body) => M(url, method, body);

        /// <summary>Piecewise form: method and URL (its query already in it, ParseUriQuery), then the body (g), then oN sends.</summary>
        internal void SendRequest(int method, string url) => pendingUrl = url;
        internal void g(byte[] data, int offset, int count) => pendingBody = ByteSegmentFactory.c(data ?? new byte[0], offset, count);
        internal Task oN(int method, bool unused) => ExecuteAsync(pendingUrl, true, method, pendingBody);

        private async Task ExecuteAsync(string url, bool queryIncluded, int method, byte[] body)
        {
            TextBuffer full = new TextBuffer();
            if (queryIncluded) full.E(url);
            else ParseUriQuery(url, full);
            NameValueList headers = new NameValueList();
            foreach (NameValuePair pair in headerList) headers.Add(pair);
            foreach (string line in otherHeaders.x().Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                int colon = line.IndexOf(':');
                if (colon > 0) headers.Add(new NameValuePair(line.Substring(0, colon).Trim(), line.Substring(colon + 1).Trim()));
            }
            TextBuffer authorization = new TextBuffer();
            sendLength = body?.Length ?? 0;
            N(method, full.x(), queryParameters, headers, false, authorization);
            if (authorization.F() == 0) authorization.E(authorizationValue.x());
            if (authorization.F() > 0) headers.Add(new NameValuePair("Authorization", authorization.x()));
            queryParameters.Clear();
            headerList.Clear();
            pendingBody = null;

            await ExchangeAsync(GetVerbName(method), full.x(), headers, body ?? new byte[0]);
            ihk.iw(ByteSegmentFactory.Fn(responseBody));
            if (statusCode < 200 || statusCode > 299)
            {
                TextBuffer reply = new TextBuffer();
                reply.E(ByteSegmentFactory.Fn(responseBody));
                await ParseErrorResponseAsync(reply);
                throw new ApiException(600, "Server Error: " + statusCode + " " + statusText);
            }
        }

        // ---- the response ----

        /// <summary>A response header (empty when absent).</summary>
        internal string FZ(string name)
        {
            foreach (HeaderEntry header in responseHeaders)
                if (header.r(name)) return header.U();
            return "";
        }
        internal string GetResponseHeader(string name) => FZ(name);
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
        internal void SelectXPath(string path) => k(path);
        /// <summary>Selects the element at path when there is one.</summary>
        internal new Task<bool> v(string path) => Task.FromResult(ihk.Select(path));
        internal Task<bool> SelectNodeAsync(string path) => v(path);
        internal Task<bool> TrySelectXPathAsync(string path) => v(path);
        internal Task<bool> M(string basePath, string relative) => v(basePath + relative);
        internal Task<bool> TrySelectAsync(string basePath, string relative) => v(basePath + relative);
        /// <summary>Selects the index-th child element (from 1) of the element at path.</summary>
        internal void I(string path, int index) => k(path + "/[" + index.ToString(CultureInfo.InvariantCulture) + "]");
        internal void SelectChild(string path, int index) => I(path, index);
        internal void SelectIndexed(string path, int index) => I(path, index);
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
        internal string GetElementText() => O();
        /// <summary>Local name of the selected element.</summary>
        internal string g() => ihk.current?.LocalName ?? "";
        internal string GetElementName() => g();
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
