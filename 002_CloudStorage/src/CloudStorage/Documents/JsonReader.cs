using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

namespace CloudStorage
{
    /// <summary>
    /// JSON reader and writer of the ComponentCore engines. Reading: the input text is parsed into a tree
    /// (JsonNode) and a path selects a node whose text (strings unescaped) and node are then read.
    /// Writing: objects, member names and values are written in call order into one JSON text.
    /// DnsClient names: B/U/I/pX/q/x/M/T/L; FileShareClient names: SetInput/ParseAsync/SelectPath/...
    /// </summary>
    public partial class JsonReader
    {
        private readonly object owner, context;
        private string input = "";
        private bool buildTree;
        private int inputMode;
        private JsonNode root, selected;

        private readonly StringBuilder output = new StringBuilder();
        // members written so far at each open object level; a name just written waits for its value
        private readonly Stack<int> levels = new Stack<int>();
        private bool afterName;

        public JsonReader(object owner, object context)
        {
            this.owner = owner;
            this.context = context;
        }

        // ---- reading ----
        public void B(string text) => SetInput(text);
        public void SetInput(string text) => input = text ?? "";
        public void U(bool value) => SetBuildTree(value);
        public void SetBuildTree(bool value) => buildTree = value;
        public void I(int mode) => SetInputMode(mode);
        public void SetInputMode(int mode) => inputMode = mode;

        public Task pX() => ParseAsync();
        public Task ParseAsync()
        {
            root = JsonNode.Parse(input);
            selected = root;
            return Task.CompletedTask;
        }

        /// <summary>Selects the node at path; a path that does not exist throws.</summary>
        public void q(string path) => SelectPath(path);
        public void SelectPath(string path)
        {
            JsonNode node = JsonNode.Select(root, path);
            if (node == null) throw new ApiException(102, "JSON path not found: " + path);
            selected = node;
        }

        /// <summary>Selects the node at path when it exists; tells whether it did.</summary>
        public bool x(string path)
        {
            JsonNode node = JsonNode.Select(root, path);
            if (node != null) selected = node;
            return node != null;
        }
        public Task<bool> M(string path) => Task.FromResult(x(path));
        public Task<bool> TrySelectPathAsync(string path) => Task.FromResult(x(path));

        public JsonNode q() => selected;
        public JsonNode GetSelectedNode() => selected;
        public string T() => selected?.value ?? "";
        public string GetSelectedText() => T();
        /// <summary>Type of the selected node: 0 object, 1 array, 2 string, 3 number, 4 boolean, 5 null.</summary>
        public int L() => selected?.type ?? 5;

        // ---- writing ----
        public Task ResetAsync()
        {
            input = "";
            root = selected = null;
            output.Clear();
            levels.Clear();
            afterName = false;
            return Task.CompletedTask;
        }

        public Task BeginObjectAsync()
        {
            Separate();
            output.Append('{');
            levels.Push(0);
            return Task.CompletedTask;
        }

        public Task EndObjectAsync()
        {
            output.Append('}');
            if (levels.Count > 0) levels.Pop();
            return Task.CompletedTask;
        }

        public Task WriteNameAsync(string name)
        {
            Separate();
            output.Append(JsonNode.Quote(name)).Append(':');
            afterName = true;
            return Task.CompletedTask;
        }

        /// <summary>Writes a member; type 2 writes the value as a JSON string, other types as written (number, true, {}...).</summary>
        public Task WriteValueAsync(string name, string value, int type)
        {
            Separate();
            output.Append(JsonNode.Quote(name)).Append(':');
            output.Append(type == 2 ? JsonNode.Quote(value) : value ?? "");
            return Task.CompletedTask;
        }

        public string GetText() => output.ToString();

        private void Separate()
        {
            if (afterName) { afterName = false; return; }
            if (levels.Count == 0) return;
            int count = levels.Pop();
            if (count > 0) output.Append(',');
            levels.Push(count + 1);
        }
    }
}
