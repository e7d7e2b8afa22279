namespace CloudStorage
{
    public partial class TextBuffer
    {
        /// <summary>Takes the text of another buffer.</summary>
        public void SetFrom(TextBuffer other) => E(other?.x() ?? "");
    }
}
