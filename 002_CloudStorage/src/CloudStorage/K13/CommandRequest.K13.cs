namespace CloudStorage
{
    public partial class CommandRequest
    {
        /// <summary>The setting name the request asks for.</summary>
        internal string RequestName() => name;
    }
}
