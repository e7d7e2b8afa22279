using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace CloudStorage
{
    /// <summary>More of the request and reply helpers the engines share: name/value lists, method names, the attached upload file, the URL encoding setting and the raw reply.</summary>
    internal abstract partial class DriveClientBase
    {
        private bool encodeUrl;
        private string attachedFile = "";
        private ByteBuffer2 measuredData;

        /// <summary>Adds name=value to list (with replace set, an entry of that name gets the value instead).</summary>
        internal void I(NameValueList list, string name, string value, bool replace)
        {
            if (replace)
                foreach (object o in list)
                    if (o is NameValuePair p && p.F() == name) { p.SetValue(value ?? ""); return; }
            list.Add(new NameValuePair(name, value ?? ""));
        }
        /// <summary>The list holds an entry named name.</summary>
        internal bool oK(NameValueList list, string name)
        {
            foreach (object o in list) if (o is NameValuePair p && p.F() == name) return true;
            return false;
        }
        internal void oR(string name, long value) => oQ(name, value.ToString(CultureInfo.InvariantCulture));

        /// <summary>The action of an HTTP method name (1 GET, 2 POST, 3 HEAD, 5 PUT, 6 DELETE, 7 PATCH); empty gives the default, anything else 0.</summary>
        internal int E(string method, int defaultAction)
        {
            switch ((method ?? "").Trim().ToUpperInvariant())
            {
                case "": return defaultAction;
                case "GET": return 1;
                case "POST": return 2;
                case "HEAD": return 3;
                case "PUT": return 5;
                case "DELETE": return 6;
                case "PATCH": return 7;
                default: return 0;
            }
        }

        /// <summary>Compares the first count characters of a and b (0 when equal).</summary>
        internal int B(string a, string b, int count) => string.Compare(a ?? "", 0, b ?? "", 0, count, StringComparison.Ordinal);

        /// <summary>Splits text at separator into list (cleared first when asked); parts trimmed when asked, empty ones kept only when asked.</summary>
        internal void A(string text, string separator, JsonWriter list, bool trim, bool keepEmpty, bool clear)
        {
            if (clear) list.O();
            foreach (string part in (text ?? "").Split(new[] { separator }, StringSplitOptions.None))
            {
                string item = trim ? part.Trim() : part;
                if (item.Length > 0 || keepEmpty) list.ed(item);
            }
        }

        /// <summary>The last reply is JSON.</summary>
        internal bool y()
        {
            foreach (HeaderEntry h in responseHeaderList)
                if (string.Equals(h.J(), "Content-Type", StringComparison.OrdinalIgnoreCase)) return h.U().IndexOf("json", StringComparison.OrdinalIgnoreCase) >= 0;
            return false;
        }
        /// <summary>The text of the last reply.</summary>
        internal void FO(TextBuffer text) => text.E(Encoding.UTF8.GetString(responseBytes));
        /// <summary>Reads text as the JSON reply.</summary>
        protected internal override async Task jN(TextBuffer text)
        {
            O.B(text.x());
            await O.pX();
        }

        /// <summary>
        /// The upload source of the next request: the file at path (an encrypted copy) or else the
        /// local file is sent instead of the body; true when there is something to send.
        /// </summary>
        internal Task<bool> FY(string path)
        {
            attachedFile = !string.IsNullOrEmpty(path) && File.Exists(path) ? path : x();
            bool hasData = attachedFile.Length > 0 || measuredData != null && measuredData.H() > 0 || ife != null;
            return Task.FromResult(hasData);
        }
        /// <summary>Drops the upload source.</summary>
        internal void wx()
        {
            attachedFile = "";
            uploadLength = -1;
            measuredData = null;
        }

        /// <summary>Settings of the base: EncodeURL (characters not allowed in a URL are percent-encoded before sending).</summary>
        private Task<string> BaseSetting(CommandRequest request)
        {
            if (request.F("EncodeURL"))
            {
                if (request.H()) return Task.FromResult(encodeUrl ? "True" : "False");
                encodeUrl = request.J();
            }
            return Task.FromResult("");
        }

        /// <summary>The URL as sent (EncodeURL applied).</summary>
        private string Encoded(string url)
        {
            if (!encodeUrl) return url;
            StringBuilder sb = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(url))
            {
                char c = (char)b;
                if (b < 128 && (char.IsLetterOrDigit(c) || "-._~:/?#[]@!$&'()*+,;=%".IndexOf(c) >= 0)) sb.Append(c);
                else sb.Append('%').Append(b.ToString("X2", CultureInfo.InvariantCulture));
            }
            return sb.ToString();
        }

        /// <summary>The body of the next request: the attached file when there is one.</summary>
        private byte[] OutgoingBody(byte[] body)
        {
            if (attachedFile.Length == 0 || !File.Exists(attachedFile)) return body;
            return File.ReadAllBytes(attachedFile);
        }
    }
}
