using System;
using System.Globalization;
using System.Net;
using System.Text;
using System.Xml;

namespace CloudStorage
{
    /// <summary>
    /// Request plumbing of the StringHelper REST engines: the query parameters (cD) and headers (W) of the
    /// next request, the exchange itself, and the XML reply that L/I/U read by element path
    /// ("/Root/Child/Leaf", names compared without their namespace).
    /// </summary>
    internal abstract partial class FileClientBase : ReplaceFlag
    {
        internal readonly NameValueList queryParams = new NameValueList();
        internal readonly NameValueList requestHeaders = new NameValueList();
        internal int statusCode;
        internal WebHeaderCollection responseHeaders = new WebHeaderCollection();
        internal XmlDocument reply;
        /// <summary>The connection requests go through (the S3 engine sets itself; else one of its own).</summary>
        internal Http2Connection http;
        private XmlNode selected;

        protected FileClientBase(object owner, object settings) : base(owner, settings) { }

        /// <summary>Adds a query parameter to the next request ("" as value: the bare name).</summary>
        public void cD(string name, string value) => queryParams.Add(new NameValuePair(name, value));

        /// <summary>Adds a header to the next request.</summary>
        public void W(string name, string value) => requestHeaders.Add(new NameValuePair(name, value));

        /// <summary>Selects the reply element at path; false when the reply has none.</summary>
        public bool L(string path)
        {
            selected = null;
            if (reply?.DocumentElement == null) return false;
            string[] steps = (path ?? "").Trim('/').Split('/');
            XmlNode node = reply.DocumentElement;
            if (node.LocalName != steps[0]) return false;
            for (int index = 1; index < steps.Length && node != null; index++)
            {
                XmlNode next = null;
                foreach (XmlNode child in node.ChildNodes)
                    if (child.NodeType == XmlNodeType.Element && child.LocalName == steps[index]) { next = child; break; }
                node = next;
            }
            selected = node;
            return node != null;
        }

        /// <summary>The child elements of node with that name (the reply's root element when node is null).</summary>
        internal static System.Collections.Generic.List<XmlNode> Children(XmlNode node, string name)
        {
            var result = new System.Collections.Generic.List<XmlNode>();
            if (node != null)
                foreach (XmlNode child in node.ChildNodes)
                    if (child.NodeType == XmlNodeType.Element && child.LocalName == name) result.Add(child);
            return result;
        }

        /// <summary>Text of the first child element of node with that name ("" when there is none).</summary>
        internal static string Child(XmlNode node, string name)
        {
            var found = Children(node, name);
            return found.Count > 0 ? found[0].InnerText : "";
        }

        /// <summary>Text of the selected element.</summary>
        public string I() => selected?.InnerText ?? "";

        /// <summary>The selected element as a number.</summary>
        public int U()
        {
            int.TryParse(I().Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int value);
            return value;
        }

        /// <summary>HTTP method of a request code.</summary>
        internal static string MethodName(int method)
        {
            switch (method)
            {
                case 1: return "GET";
                case 2: return "HEAD";
                case 3: return "POST";
                case 4: return "DELETE";
                case 5: return "PUT";
                case 8: return "COPY";
                default: throw new ApiException2(222, "Unknown request method " + method + ".");
            }
        }

        /// <summary>The URL with the query parameters appended, each name and value percent-encoded.</summary>
        internal string RequestUrl(string url)
        {
            StringBuilder result = new StringBuilder(url);
            char separator = url.IndexOf('?') < 0 ? '?' : '&';
            foreach (NameValuePair param in queryParams)
            {
                result.Append(separator).Append(Uri.EscapeDataString(param.F()));
                if (param.E().Length > 0) result.Append('=').Append(Uri.EscapeDataString(param.E()));
                separator = '&';
            }
            return result.ToString();
        }

        /// <summary>Adds what authorizes the request (headers) before it is sent.</summary>
        internal virtual void Authorize(string method, string url, byte[] body) { }

        /// <summary>
        /// Sends the request with the parameters and headers gathered since the last one, keeps the
        /// status, headers and XML reply, and throws ApiException2 (the HTTP status, the service's
        /// error code and message) when the service answers with an error.
        /// </summary>
        internal void Send(string url, int method, byte[] body)
        {
            try
            {
                string name = MethodName(method);
                body = body ?? new byte[0];
                Authorize(name, url, body);
                StringBuilder lines = new StringBuilder();
                string type = "";
                foreach (NameValuePair header in requestHeaders)
                {
                    string key = header.F();
                    if (key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) type = header.E();
                    else if (!key.Equals("Host", StringComparison.OrdinalIgnoreCase)) lines.Append(key).Append(": ").Append(header.E()).Append("\r\n");
                }
                if (http == null) http = new Http2Connection(null, null);
                http.SendHttpAsync(name, RequestUrl(url), lines.ToString(), type, body, false).GetAwaiter().GetResult();
                statusCode = ((TransportBase)http).statusCode;
                responseHeaders = new WebHeaderCollection();
                foreach (HeaderEntry header in http.fmo) responseHeaders.Add(header.J(), header.U());
                byte[] content = http.xF();
                replyBytes = content;
                ReadReply(content);
                if (statusCode >= 300)
                {
                    string text = L("/Error/Code") ? I() : http.statusReason;
                    if (L("/Error/Message")) text += ": " + I();
                    throw new ApiException2(statusCode, text);
                }
            }
            finally
            {
                queryParams.Clear();
                requestHeaders.Clear();
            }
        }

        private void ReadReply(byte[] content)
        {
            reply = null;
            string text = Encoding.UTF8.GetString(content).TrimStart('\uFEFF', ' ', '\r', '\n', '\t');
            if (!text.StartsWith("<", StringComparison.Ordinal)) return;
            try
            {
                XmlDocument document = new XmlDocument();
                document.LoadXml(text);
                reply = document;
            }
            catch (XmlException) { }
        }
    }
}
