using System;
using System.Collections.Generic;
using System.Globalization;

namespace CloudStorage
{
    /// <summary>
    /// Re-writes a date given in one format into another (.NET custom format strings, invariant
    /// culture, UTC). A value that does not read in its format is handed back unchanged.
    /// </summary>
    public class DateFormatter
    {
        private readonly string value;
        private readonly string inputFormat;

        public DateFormatter(string value, string inputFormat)
        {
            this.value = value ?? "";
            this.inputFormat = inputFormat ?? "";
        }

        public string I(string outputFormat) => Convert(outputFormat);
        public string T(string outputFormat) => Convert(outputFormat);

        internal string Convert(string outputFormat)
        {
            const DateTimeStyles style = DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal;
            if (!DateTime.TryParseExact(value, inputFormat, CultureInfo.InvariantCulture, style, out DateTime t)
                && !DateTime.TryParse(value, CultureInfo.InvariantCulture, style, out t))
                return value;
            return t.ToString(outputFormat, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>The same conversion under the name BlobClient uses (r = convert).</summary>
    public class ValueTransformer : DateFormatter
    {
        public ValueTransformer(string value, string inputFormat) : base(value, inputFormat) { }
        public string r(string outputFormat) => Convert(outputFormat);
    }

    /// <summary>Writes a time given in milliseconds since 1970 (UTC); "xxx" in the format stands for the milliseconds.</summary>
    public class TimeFormatter
    {
        private long time;
        public void SetTime(long millis) => time = millis;
        public void FormatTo(TextBuffer2 target, string format)
        {
            DateTime t = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(time);
            target.Append(t.ToString((format ?? "").Replace("xxx", "fff"), CultureInfo.InvariantCulture));
        }
    }

    /// <summary>A text buffer for names and paths read from listings.</summary>
    public class UrlBuilder : TextBuffer
    {
        public void AppendText(TextBuffer other) => Append(other?.ToString());
    }

    /// <summary>The set of item paths a ShareFile session has seen; Reset empties it.</summary>
    public partial class PathSet
    {
        private readonly HashSet<string> paths = new HashSet<string>(StringComparer.Ordinal);
        public void Reset() => paths.Clear();
    }
}
