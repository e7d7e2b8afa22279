using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace CloudStorage
{
    /// <summary>
    /// A multipart (MIME) body of the engines, e.g. the Azure blob batch. Encoding: parts
    /// are added (cp().Add(cu())), given a content type (r), a transfer encoding (A; 4 = binary) and
    /// a body (y); cs() writes the body (cy) and the message headers (ce, Content-Type with the
    /// boundary). Decoding: JJ takes a whole message (headers, blank line, body), W() splits it at
    /// the boundary of its Content-Type (or of its first "--" line), cA() counts the parts and Jy(i)
    /// gives one.
    /// </summary>
    public class BatchRequest
    {
        private static readonly string[] Encodings = { "7bit", "quoted-printable", "base64", "8bit", "binary" };
        private readonly object owner, context;
        private readonly NameValueList parts = new NameValueList();
        private readonly NameValueList headers = new NameValueList();
        private string contentType = "multipart/mixed", body = "";
        private byte[] message = new byte[0];

        public BatchRequest(object owner, object context)
        {
            this.owner = owner;
            this.context = context;
        }

        /// <summary>Room for this many parts.</summary>
        public void k(int count) => parts.Capacity = Math.Max(parts.Capacity, count);
        public void JB(string value) => contentType = value ?? "";
        public NameValueList cp() => parts;
        public BatchSubresponse cu() => new BatchSubresponse();
        public void r(int index, string value) => Part(index).contentType = value ?? "";
        public void A(int index, int encoding) => Part(index).encoding = encoding;
        public void y(int index, byte[] data) => Part(index).body = Latin1(data);

        public Task cs()
        {
            string boundary = "batch_" + Guid.NewGuid().ToString();
            var sb = new StringBuilder();
            foreach (BatchSubresponse part in parts)
            {
                sb.Append("--").Append(boundary).Append("\r\n");
                if (part.contentType.Length > 0) sb.Append("Content-Type: ").Append(part.contentType).Append("\r\n");
                if (part.encoding >= 0 && part.encoding < Encodings.Length) sb.Append("Content-Transfer-Encoding: ").Append(Encodings[part.encoding]).Append("\r\n");
                sb.Append("\r\n").Append(part.body).Append("\r\n");
            }
            sb.Append("--").Append(boundary).Append("--\r\n");
            body = sb.ToString();
            headers.Clear();
            headers.Add(new HeaderEntry("Content-Type", contentType + "; boundary=" + boundary));
            return Task.CompletedTask;
        }

        public string cy() => body;
        public NameValueList ce() => headers;

        public void JJ(byte[] data) => message = data ?? new byte[0];

        public Task W()
        {
            string text = Latin1(message);
            parts.Clear();
            Match m = Regex.Match(text, "boundary=\"?([^\";\\r\\n]+)\"?", RegexOptions.IgnoreCase);
            string boundary = m.Success ? m.Groups[1].Value.Trim() : null;
            if (boundary == null)
            {
                Match line = Regex.Match(text, "^--(\\S+)\\r?$", RegexOptions.Multiline);
                if (!line.Success) return Task.CompletedTask;
                boundary = line.Groups[1].Value;
            }
            string delimiter = "--" + boundary;
            int index = DelimiterAt(text, delimiter, 0);
            while (index >= 0)
            {
                int after = index + delimiter.Length;
                if (string.CompareOrdinal(text, after, "--", 0, 2) == 0) break;
                int start = text.IndexOf('\n', after);
                if (start < 0) break;
                start++;
                int next = DelimiterAt(text, delimiter, start);
                int end = next < 0 ? text.Length : next;
                // the line break before a delimiter belongs to the delimiter
                if (end > start && text[end - 1] == '\n') end--;
                if (end > start && text[end - 1] == '\r') end--;
                parts.Add(BatchSubresponse.Read(text.Substring(start, end - start)));
                index = next;
            }
            return Task.CompletedTask;
        }

        public int cA() => parts.Count;
        public BatchSubresponse Jy(int index) => (BatchSubresponse)parts[index];

        private BatchSubresponse Part(int index) => (BatchSubresponse)parts[index];

        /// <summary>Where a delimiter line starts (at the text start or after a line break), from position from.</summary>
        private static int DelimiterAt(string text, string delimiter, int from)
        {
            for (int i = text.IndexOf(delimiter, from, StringComparison.Ordinal); i >= 0; i = text.IndexOf(delimiter, i + 1, StringComparison.Ordinal))
                if (i == 0 || text[i - 1] == '\n') return i;
            return -1;
        }

        internal static string Latin1(byte[] data)
        {
            var sb = new StringBuilder(data?.Length ?? 0);
            if (data != null) foreach (byte b in data) sb.Append((char)b);
            return sb.ToString();
        }
    }

    /// <summary>One part of a BatchRequest: content type, transfer encoding and body (rC).</summary>
    public class BatchSubresponse
    {
        internal string contentType = "", body = "";
        internal int encoding = -1;

        public string rC() => body;

        /// <summary>A part as read from a message: its header lines end at the first blank line, the body follows.</summary>
        internal static BatchSubresponse Read(string text)
        {
            var part = new BatchSubresponse { body = text };
            if (text.StartsWith("\r\n", StringComparison.Ordinal)) part.body = text.Substring(2);
            else
            {
                int blank = text.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                if (blank >= 0) part.body = text.Substring(blank + 4);
            }
            return part;
        }
    }
}
