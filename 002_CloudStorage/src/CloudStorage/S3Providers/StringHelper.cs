namespace CloudStorage
{
    /// <summary>
    /// Root of the StringHelper engines, on ComponentCore: it holds the owner and the
    /// settings object the engine was made with and the text helpers (W: length of a text).
    /// </summary>
    internal class StringHelper : ComponentCore
    {
        public StringHelper(object owner, object settings) : base(owner, settings) { }
    }

    /// <summary>Engine root with the path splitting the StringHelper engines share (as ComponentSettings has it).</summary>
    internal class ReplaceFlag : StringHelper
    {
        public ReplaceFlag(object owner, object settings) : base(owner, settings) { }

        /// <summary>Splits a remote path into its first part (bucket) and the rest, as ComponentSettings.J does.</summary>
        public static void S(string path, TextBuffer2 first, TextBuffer2 rest, bool rootAndFolder)
        {
            TextBuffer head = new TextBuffer();
            TextBuffer tail = new TextBuffer();
            ComponentSettings.J(path, head, tail, rootAndFolder);
            first.W(head.x());
            rest.W(tail.x());
        }
    }
}
