using System;
using System.Collections.Generic;
using System.Text;

namespace CloudStorage
{
    /// <summary>DriveClientBase members the Graph engine (DriveClient2) calls: its header block as text and the settings it saves and restores.</summary>
    internal abstract partial class DriveClientBase
    {
        /// <summary>
        /// Called with a URL an OAuth provider hands over (flags[0] cancels); the base has nothing to
        /// add, engines whose URLs carry their own credential override it.
        /// </summary>
        public virtual void ApplyTempAuth(string url, bool[] flags) { }

        /// <summary>The added request headers as text ("Name: value" lines, each ending in CRLF).</summary>
        internal string mz()
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, string> h in requestHeaders) sb.Append(h.Key).Append(": ").Append(h.Value).Append("\r\n");
            return sb.ToString();
        }

        /// <summary>Replaces the added request headers with the "Name: value" lines of text.</summary>
        internal void Jb(string text)
        {
            requestHeaders.Clear();
            foreach (string line in (text ?? "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                int colon = line.IndexOf(':');
                if (colon > 0) of(line.Substring(0, colon).Trim(), line.Substring(colon + 1).Trim());
            }
        }

        /// <summary>The content type request bodies are sent with (JJ sets it).</summary>
        internal string ma() => defaultContentType;
        /// <summary>The redirect mode (JG sets it).</summary>
        internal int xO() => redirectMode;
    }
}
