using System;
using System.Globalization;

namespace CloudStorage
{
    /// <summary>
    /// One Config request as the engines take it: "Name", "Name[index]" (a query) or
    /// "Name[index]=value" (a write). The name is compared without regard to case.
    /// </summary>
    public partial class CommandRequest
    {
        private readonly string name = "";
        private readonly string index;
        private readonly string value = "";
        private readonly bool isGet = true;

        /// <summary>The setting name the request asks for.</summary>
        internal string RequestName() => name;

        public CommandRequest(string text)
        {
            text = text ?? "";
            int eq = text.IndexOf('=');
            string key = eq < 0 ? text : text.Substring(0, eq);
            if (eq >= 0) { isGet = false; value = text.Substring(eq + 1); }
            key = key.Trim();
            int open = key.IndexOf('[');
            int close = open < 0 ? -1 : key.IndexOf(']', open + 1);
            if (open >= 0 && close > open)
            {
                index = key.Substring(open + 1, close - open - 1).Trim();
                key = key.Substring(0, open).Trim();
            }
            name = key;
        }

        /// <summary>True when the request names this setting.</summary>
        public bool F(string setting) => string.Equals(name, setting ?? "", StringComparison.OrdinalIgnoreCase);
        public bool Matches(string setting) => F(setting);
        public bool Is(string setting) => F(setting);

        /// <summary>True for a query (no '=value').</summary>
        public bool H() => isGet;
        public bool IsGet() => isGet;

        /// <summary>The value written.</summary>
        public string U() => value;
        public string A() => value;
        public string GetValue() => value;
        public string GetRawValue() => value;
        public string ToText() => value;

        public int L() => ToNumber(value);
        public int GetIntValue() => ToNumber(value);
        public int ToInt() => ToNumber(value);

        /// <summary>The value as a flag: "True" (any case) or a non-zero number.</summary>
        public bool J() => ToFlag(value);
        public bool GetBoolValue() => ToFlag(value);
        public bool ToBool() => ToFlag(value);

        /// <summary>The text between the brackets (a connection id or an index), or null.</summary>
        public string O() => index;
        /// <summary>The bracketed index as a number (-1 when there is none).</summary>
        public int F() => index == null ? -1 : ToNumber(index);
        public int GetIndex() => F();
        /// <summary>The same request without its bracketed part, for the connection it names.</summary>
        public CommandRequest c() => new CommandRequest(isGet ? name : name + "=" + value);

        private static int ToNumber(string s)
        {
            int.TryParse((s ?? "").Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int v);
            return v;
        }
        private static bool ToFlag(string s)
        {
            s = (s ?? "").Trim();
            if (s.Equals("true", StringComparison.OrdinalIgnoreCase)) return true;
            return int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out int v) && v != 0;
        }
    }

    /// <summary>A ShareFile transfer entry, found by its id (Value()).</summary>
    public partial class TransferState
    {
        private string value;
        public TransferState(string value) { this.value = value ?? ""; }
        public string Value() => value;
    }

    /// <summary>Engine-side firewall settings, wrapped by the public Firewall type.</summary>
    public partial class FirewallSettings { }

    /// <summary>Engine-side OAuth settings, wrapped by the public OAuthSettings type.</summary>
    public partial class OAuthData { }
}
