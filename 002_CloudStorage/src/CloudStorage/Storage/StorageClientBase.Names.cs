using System;
using System.IO;
using System.Threading.Tasks;

namespace CloudStorage
{
    /// <summary>
    /// The members FileShareClient calls under its own names; each does the work of the member it
    /// names (the two engines' files were named apart).
    /// </summary>
    internal abstract partial class StorageClientBase
    {
        internal void AddQueryParam(string name, string value) => oQ(name, value);
        internal void AddQueryParamInt(string name, int value) => oQ(name, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
        /// <summary>Index of the first pair named name (any case) in list, -1 when there is none.</summary>
        internal int FindParam(NameValueList list, string name)
        {
            for (int index = 0; index < list.Count; index++)
                if (s(((NamedValue)list[index]).GetName(), name) == 0) return index;
            return -1;
        }
        internal bool ContainsParam(NameValueList list, string name) => FindParam(list, name) >= 0;

        /// <summary>Sets a request header (the value replaces one of that name already set).</summary>
        internal void SetRequestHeader(string name, string value) => I(requestHeaders, name, value, true);
        internal void SetRequestHeaderIfSet(string name, string value) { if (W(value) > 0) SetRequestHeader(name, value); }
        internal void SetRequestHeaderInt(string name, int value) => SetRequestHeader(name, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
        internal void SetRequestHeaderLong(string name, long value) => SetRequestHeader(name, value.ToString(System.Globalization.CultureInfo.InvariantCulture));

        internal void RequireParameter(string value, string message, bool checkName) => c(value, message, checkName);
        internal void SplitString(string value, string separator, JsonWriter parts) => A(value, separator, parts, false, false, false);

        /// <summary>Pages of a listing add to the results gathered so far.</summary>
        internal bool AccumulateResults => b;
        /// <summary>An existing item may be replaced (the Overwrite setting).</summary>
        internal bool replaceIfExists => ((ComponentSettings)this).T();

        // ---- the XML reply ----
        /// <summary>The text of the element at path into value, when there is one.</summary>
        internal async Task<bool> TryReadXPathAsync(string path, TextBuffer value)
        {
            if (!await v(path)) return false;
            value.E(O());
            return true;
        }

        // ---- the response ----
        internal byte[] GetResponseData() => responseBody;
        internal string DecodeText(byte[] data) => ByteSegmentFactory.Fn(data);

        // ---- downloads ----

        /// <summary>The x-ms-range value of the Range setting ("bytes=first-last"; empty when not set).</summary>
        internal void GetRangeValue(TextBuffer range)
        {
            string value = rangeHeader.x().Trim();
            range.E(value.Length == 0 || value.StartsWith("bytes=", StringComparison.OrdinalIgnoreCase) ? value : "bytes=" + value);
        }
        /// <summary>The body of the next response is kept (always, here: responses are read whole).</summary>
        internal void SetBufferResponse(bool value) { }
        internal void SetTransferMode(bool download) { }
        internal Task SendDownloadAsync(string url, int verb, string text, bool unused) => M(url, verb, text);
        /// <summary>Keeps what arrived of a download that failed part way.</summary>
        internal void KeepPartialContent(ByteBuffer2 content) => content.S(responseBody);
        internal void EndDownload() { }
        /// <summary>Delivers a download (decrypted when an encryption password is set): to the local file when one is set (Overwrite allowing), else into content.</summary>
        internal Task CompleteDownloadAsync(ByteBuffer2 content, bool unused)
        {
            byte[] data = wQ() ? Crypt(responseBody, false) : responseBody;
            if (W(x()) == 0)
            {
                content.S(data);
                return Task.FromResult(0);
            }
            if (File.Exists(x()) && !((ComponentSettings)this).T())
                throw new ApiException(150, "Local file already exists.");
            File.WriteAllBytes(x(), data);
            return Task.FromResult(0);
        }
    }
}
