namespace CloudStorage
{
    internal abstract partial class FileClientBase
    {
        /// <summary>The body of the last reply as received (an object's bytes for a GET).</summary>
        internal byte[] replyBytes = new byte[0];
    }
}
