// Stand-in for the outside class nsoftware.IPWorks.JSON (a parser with an XPath cursor and a
// streaming writer) and its enums, which can't be had here. Only the members RalraVel calls are
// here; the work is done on System.Text.Json's JsonNode. RuntimeLicense only holds the string the
// caller sets.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace nsoftware.IPWorks
{
    /// <summary>Value type of PutProperty; the numbers are those of its int overload.</summary>
    public enum JSONValTypes { jsString = 2 }

    /// <summary>Element type of the cursor; the three spellings of the array value the callers use are one value.</summary>
    public enum JSONXElementTypes
    {
        etObject = 0, etArray = 1, etString = 2, etNumber = 3, etBool = 4, etNull = 5,
        jxtArray = etArray, tetArray = etArray
    }

    public enum TXElementTypes { etObject = 0, etArray = 1, etString = 2, etNumber = 3, etBool = 4, etNull = 5 }

    /// <summary>One child of the cursor, as listed by JSON.XChildren.</summary>
    public class JSONElement
    {
        public string Name { get; internal set; }
        public string XText { get; internal set; }
        public TXElementTypes ElementType { get; internal set; }
    }

    public class JSON
    {
        static readonly JsonSerializerOptions Compact = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        static readonly JsonSerializerOptions Pretty = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping, WriteIndented = true };

        int _stringOptions;
        bool _pretty;
        JsonNode _root;
        // The cursor: the node itself (null for a JSON null) and where it hangs.
        JsonNode _cur, _curParent;
        string _curName;
        int _curIndex = -1;
        string _curPath;

        StringBuilder _out;
        readonly Stack<bool> _firstInLevel = new Stack<bool>();
        bool _afterName;

        public string RuntimeLicense { get; set; }
        public bool BuildDOM { get; set; }
        public string InputData { get; set; } = "";
        public string InputFile { get; set; } = "";
        public string OutputFile { get; set; } = "";
        public bool Overwrite { get; set; }

        string _outputData = "";
        public string OutputData
        {
            get { return _out != null ? _out.ToString() : _outputData; }
        }

        public string Config(string setting)
        {
            int eq = setting.IndexOf('=');
            string name = eq < 0 ? setting : setting.Substring(0, eq);
            string value = eq < 0 ? null : setting.Substring(eq + 1);
            if (name.Equals("StringProcessingOptions", StringComparison.OrdinalIgnoreCase))
            {
                if (value != null) _stringOptions = int.Parse(value);
                return _stringOptions.ToString();
            }
            if (name.Equals("PrettyPrint", StringComparison.OrdinalIgnoreCase))
            {
                if (value != null) _pretty = value.Equals("true", StringComparison.OrdinalIgnoreCase) || value == "1";
                return _pretty.ToString();
            }
            // EscapeForwardSlashes: "/" is never escaped here.
            return "";
        }

        /// <summary>Clears input, output and the document; settings made through Config stay.</summary>
        public void Reset()
        {
            InputData = ""; InputFile = ""; OutputFile = ""; _outputData = "";
            _out = null; _firstInLevel.Clear(); _afterName = false;
            _root = null; SetCursor(null, null, null, -1, "$");
        }

        /// <summary>Parses InputFile or InputData into the document; with neither set (a writer) it does nothing.</summary>
        public void Parse()
        {
            string text;
            if (!string.IsNullOrEmpty(InputFile)) text = File.ReadAllText(InputFile);
            else if (!string.IsNullOrEmpty(InputData)) text = InputData;
            else return;
            _root = JsonNode.Parse(text, null, new JsonDocumentOptions { AllowTrailingCommas = false });
            SetCursor(_root, null, null, -1, "$");
        }

        void SetCursor(JsonNode node, JsonNode parent, string name, int index, string path)
        {
            _cur = node; _curParent = parent; _curName = name; _curIndex = index; _curPath = path;
        }

        /// <summary>Resolves "$", "$.a.b", "$.a[0]" (0-based), a path relative to the cursor, or ".." (the parent).</summary>
        bool Resolve(string path, out JsonNode node, out JsonNode parent, out string name, out int index, out string full)
        {
            node = null; parent = null; name = null; index = -1; full = null;
            if (_root == null || string.IsNullOrEmpty(path)) return false;
            if (path == "..")
            {
                if (_curParent == null) return false;
                JsonNode p = _curParent;
                string pp = _curPath.Substring(0, _curPath.LastIndexOfAny(new[] { '.', '[' }));
                JsonNode gp = p.Parent;
                if (gp is JsonObject) { node = p; parent = gp; name = p.GetPropertyName(); full = pp; return true; }
                if (gp is JsonArray) { node = p; parent = gp; index = p.GetElementIndex(); full = pp; return true; }
                node = p; full = "$"; return true;
            }
            JsonNode at; JsonNode atParent = null; string atName = null; int atIndex = -1;
            int i;
            if (path[0] == '$') { at = _root; i = 1; full = "$"; }
            else { at = _cur; atParent = _curParent; atName = _curName; atIndex = _curIndex; i = 0; full = _curPath; path = "." + path; }
            while (i < path.Length)
            {
                if (path[i] == '.')
                {
                    int j = i + 1;
                    while (j < path.Length && path[j] != '.' && path[j] != '[') j++;
                    string key = path.Substring(i + 1, j - i - 1);
                    if (!(at is JsonObject obj) || !obj.TryGetPropertyValue(key, out JsonNode next)) return false;
                    atParent = at; atName = key; atIndex = -1; at = next; full += "." + key; i = j;
                }
                else if (path[i] == '[')
                {
                    int j = path.IndexOf(']', i);
                    if (j < 0 || !int.TryParse(path.Substring(i + 1, j - i - 1), out int k)) return false;
                    if (!(at is JsonArray arr) || k < 0 || k >= arr.Count) return false;
                    atParent = at; atName = null; atIndex = k; at = arr[k]; full += "[" + k + "]"; i = j + 1;
                }
                else return false;
            }
            node = at; parent = atParent; name = atName; index = atIndex;
            return true;
        }

        public bool HasXPath(string path)
        {
            return Resolve(path, out _, out _, out _, out _, out _);
        }

        public bool TryXPath(string path)
        {
            if (!Resolve(path, out JsonNode n, out JsonNode p, out string name, out int index, out string full)) return false;
            SetCursor(n, p, name, index, full);
            return true;
        }

        public string XPath
        {
            get { return _curPath; }
            set
            {
                if (!TryXPath(value)) throw new InvalidOperationException("XPath not found: " + value);
            }
        }

        static TXElementTypes TypeOf(JsonNode n)
        {
            if (n == null) return TXElementTypes.etNull;
            switch (n.GetValueKind())
            {
                case JsonValueKind.Object: return TXElementTypes.etObject;
                case JsonValueKind.Array: return TXElementTypes.etArray;
                case JsonValueKind.String: return TXElementTypes.etString;
                case JsonValueKind.Number: return TXElementTypes.etNumber;
                case JsonValueKind.True:
                case JsonValueKind.False: return TXElementTypes.etBool;
                default: return TXElementTypes.etNull;
            }
        }

        public JSONXElementTypes XElementType
        {
            get { return (JSONXElementTypes)(int)TypeOf(_cur); }
        }

        /// <summary>Text of a node: strings unquoted (option 1) and unescaped (option 2), everything else as JSON text.</summary>
        string TextOf(JsonNode n)
        {
            if (n == null) return "null";
            if (n.GetValueKind() == JsonValueKind.String)
            {
                string s = n.GetValue<string>();
                switch (_stringOptions & 3)
                {
                    case 3: return s;
                    case 2: return "\"" + s + "\"";
                    case 1: return Quote(s).Trim('"');
                    default: return Quote(s);
                }
            }
            return n.ToJsonString(Compact);
        }

        public string XText
        {
            get { return TextOf(_cur); }
        }

        public List<JSONElement> XChildren
        {
            get
            {
                var list = new List<JSONElement>();
                if (_cur is JsonObject obj)
                    foreach (var kv in obj) list.Add(new JSONElement { Name = kv.Key, XText = TextOf(kv.Value), ElementType = TypeOf(kv.Value) });
                else if (_cur is JsonArray arr)
                    foreach (var v in arr) list.Add(new JSONElement { Name = "", XText = TextOf(v), ElementType = TypeOf(v) });
                return list;
            }
        }

        static JsonNode ValueNode(string value, int type)
        {
            if (value == null) return null;
            if (type == 2) return JsonValue.Create(value);
            return JsonNode.Parse(value);
        }

        /// <summary>Inserts into the parsed document: position 0 before the cursor (same level), 2 as the cursor's first child.</summary>
        public void InsertProperty(string name, string value, int valueType, int position)
        {
            JsonObject target; int at;
            if (position == 0)
            {
                if (!(_curParent is JsonObject po)) throw new InvalidOperationException("InsertProperty: cursor is not an object member");
                target = po; at = po.IndexOf(_curName);
            }
            else if (position == 2)
            {
                if (!(_cur is JsonObject co)) throw new InvalidOperationException("InsertProperty: cursor is not an object");
                target = co; at = 0;
            }
            else throw new ArgumentOutOfRangeException(nameof(position));
            target.Insert(at, name, ValueNode(value, valueType));
        }

        /// <summary>Serializes the document to OutputFile, or else to OutputData.</summary>
        public void Save()
        {
            string text = _root == null ? "" : _root.ToJsonString(_pretty ? Pretty : Compact);
            Emit(text);
        }

        void Emit(string text)
        {
            if (!string.IsNullOrEmpty(OutputFile))
            {
                if (File.Exists(OutputFile) && !Overwrite) throw new IOException("File exists: " + OutputFile);
                File.WriteAllText(OutputFile, text);
            }
            _out = null;
            _outputData = text;
        }

        // ---- writer ----

        static string Quote(string s)
        {
            return JsonSerializer.Serialize(s, Compact);
        }

        StringBuilder Out()
        {
            if (_out == null) { _out = new StringBuilder(); _firstInLevel.Clear(); _afterName = false; }
            return _out;
        }

        void BeforeValue()
        {
            var sb = Out();
            if (_afterName) { _afterName = false; return; }
            if (_firstInLevel.Count > 0)
            {
                if (!_firstInLevel.Pop()) sb.Append(',');
                _firstInLevel.Push(false);
            }
        }

        public void PutName(string name)
        {
            BeforeValue();
            Out().Append(Quote(name)).Append(':');
            _afterName = true;
        }

        void Open(char c) { BeforeValue(); Out().Append(c); _firstInLevel.Push(true); }
        void Close(char c) { Out().Append(c); if (_firstInLevel.Count > 0) _firstInLevel.Pop(); }

        public void StartObject() { Open('{'); }
        public void EndObject() { Close('}'); }
        public void StartArray() { Open('['); }
        public void EndArray() { Close(']'); }

        /// <summary>Writes "name":value; type 2 writes a JSON string, 3 and 4 write the text as it is; null writes null.</summary>
        public void PutProperty(string name, string value, int valueType)
        {
            PutName(name);
            BeforeValue();
            if (value == null) Out().Append("null");
            else if (valueType == 2) Out().Append(Quote(value));
            else Out().Append(value);
        }

        public void PutProperty(string name, string value, JSONValTypes valueType)
        {
            PutProperty(name, value, (int)valueType);
        }

        /// <summary>Ends writing: the text goes to OutputFile when set, and to OutputData.</summary>
        public void Flush()
        {
            string text = _out == null ? _outputData : _out.ToString();
            if (_pretty && text.Length > 0) text = JsonNode.Parse(text).ToJsonString(Pretty);
            Emit(text);
        }
    }
}
