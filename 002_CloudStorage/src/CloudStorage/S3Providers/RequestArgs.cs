namespace CloudStorage
{
    /// <summary>
    /// One Config request as the StringHelper engines take it; the same request as CommandRequest,
    /// where c() gives the name the request asks for.
    /// </summary>
    public class RequestArgs : CommandRequest
    {
        public RequestArgs(string text) : base(text) { }

        public new string c() => RequestName();
    }
}
