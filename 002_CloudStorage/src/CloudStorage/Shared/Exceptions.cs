using System;

namespace CloudStorage
{
    /// <summary>Engine error of the ComponentCore engines: a numeric code and a message.</summary>
    public class ApiException : Exception
    {
        internal readonly int code;

        public ApiException(int code, string message) : base(message) { this.code = code; }
        public ApiException(Exception inner, int code, string message) : base(message, inner) { this.code = code; }
        /// <summary>Wraps another failure; an ApiException keeps its code, anything else gets 0.</summary>
        public ApiException(Exception inner) : base(inner?.Message, inner) { code = inner is ApiException a ? a.code : 0; }

        public int c() => code;
        public int GetCode() => code;
        public string J() => Message;

        /// <summary>The text reported for a caught exception: its message, with that of its cause.</summary>
        public static string x(Exception e)
        {
            if (e == null) return "";
            string text = e.Message;
            if (e.InnerException != null && !string.IsNullOrEmpty(e.InnerException.Message) && text.IndexOf(e.InnerException.Message, StringComparison.Ordinal) < 0)
                text += " (" + e.InnerException.Message + ")";
            return text;
        }
    }

    /// <summary>Engine error of the StringHelper engines: a numeric code and a message.</summary>
    public class ApiException2 : Exception
    {
        internal readonly int code;

        public ApiException2(int code, string message) : base(message) { this.code = code; }

        public int F() => code;
        /// <summary>The code of a caught failure (0 when it carries none).</summary>
        public static int J(Exception e) => e is ApiException2 b ? b.code : e is ApiException a ? a.code : 0;
        /// <summary>The message of a caught failure.</summary>
        public static string c(Exception e) => e?.Message ?? "";
    }
}

namespace nsoftware.async.CloudStorage
{
    /// <summary>The error the public components throw: the engine's code and message, tagged with the component.</summary>
    public class CloudStorageException : Exception
    {
        public CloudStorageException(global::CloudStorage.ApiException ex, string component)
            : base(ex?.Message, ex)
        {
            Source = component;
        }
    }
}
