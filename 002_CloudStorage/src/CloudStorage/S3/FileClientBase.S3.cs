using System;
using System.Globalization;
using System.Net;

namespace CloudStorage
{
    internal abstract partial class FileClientBase
    {
        /// <summary>The body of the last reply as received (an object's bytes for a GET).</summary>
        internal byte[] replyBytes = new byte[0];

        /// <summary>A Range header ("bytes=first-last" or "bytes=first-"), which HttpWebRequest only takes through AddRange.</summary>
        internal static void AddRange(HttpWebRequest request, string value)
        {
            string spec = (value ?? "").Trim();
            if (spec.StartsWith("bytes=", StringComparison.OrdinalIgnoreCase)) spec = spec.Substring(6);
            int dash = spec.IndexOf('-');
            if (dash < 0) throw new ApiException2(222, "Invalid range \"" + value + "\".");
            string first = spec.Substring(0, dash).Trim(), last = spec.Substring(dash + 1).Trim();
            if (first.Length == 0) request.AddRange(-long.Parse(last, CultureInfo.InvariantCulture));
            else if (last.Length == 0) request.AddRange(long.Parse(first, CultureInfo.InvariantCulture));
            else request.AddRange(long.Parse(first, CultureInfo.InvariantCulture), long.Parse(last, CultureInfo.InvariantCulture));
        }
    }
}
