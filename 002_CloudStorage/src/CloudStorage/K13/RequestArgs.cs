namespace CloudStorage
{
    /// <summary>
    /// One Config request as the build-B engines take it; the same request as CommandRequest
    /// (build A), where c() gives the name the request asks for.
    /// </summary>
    public class RequestArgs : CommandRequest
    {
        public RequestArgs(string text) : base(text) { }

        public new string c() => RequestName();
    }
}
