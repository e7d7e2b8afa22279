using System.Threading.Tasks;

namespace CloudStorage
{
    /// <summary>
    /// JSON document of CloudGlacierCore and OAuthClient3: vS parses a text, vv/vn test and select a
    /// path ("/" or "/json" is the root, "/json/list/[1]" the first element), FU reads the selected
    /// value, FT counts its children and gbf is the selected node (gbf.A() its first child).
    /// FU gives a string value as written, in quotes, unless r(true) asked for unquoted values.
    /// </summary>
    public class JsonParser
    {
        private readonly object owner, context;
        private bool buildTree, unquote;
        private JsonNode root;
        /// <summary>The selected node.</summary>
        public JsonNode gbf;

        public JsonParser(object owner, object context)
        {
            this.owner = owner;
            this.context = context;
        }

        /// <summary>Reset: drops the document and the options.</summary>
        public void O()
        {
            root = gbf = null;
            buildTree = unquote = false;
        }
        public void k() => O();

        public void S(bool value) => buildTree = value;
        public void r(bool value) => unquote = value;

        public Task vS(string text)
        {
            root = gbf = JsonNode.Parse(text);
            return Task.CompletedTask;
        }

        public bool vv(string path) => JsonNode.Select(root, path) != null;

        public void vn(string path)
        {
            JsonNode node = JsonNode.Select(root, path);
            if (node == null) throw new ApiException(102, "JSON path not found: " + path);
            gbf = node;
        }

        public string FU() => gbf == null ? "" : unquote ? gbf.value : gbf.raw;
        public int FT() => gbf?.z() ?? 0;
    }
}
