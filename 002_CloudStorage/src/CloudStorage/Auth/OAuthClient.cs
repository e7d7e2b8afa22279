using System.Threading.Tasks;

namespace CloudStorage
{
    /// <summary>
    /// The OAuth helper BlobClient (and FileShareClient, ContentClient, DriveClient2) hold. Its callers use
    /// OAuthClient3's members, so it becomes a subclass of OAuthClient3 once that class (cs-k10) is in the
    /// build; until then it holds the settings object and reports that no OAuth grant is set up, so the
    /// engines sign with their keys or send the Authorization set.
    /// </summary>
    internal class OAuthClient
    {
        private readonly object owner, context, host;
        private OAuthData settings = new OAuthData();
        private string authorization = "";

        public OAuthClient(object owner, object context, object host)
        {
            this.owner = owner;
            this.context = context;
            this.host = host;
        }

        /// <summary>Sets the authorization and token URLs and the default scope of the service (empty: none), dropping any token.</summary>
        public void B(string authorizationUrl, string tokenRequestUrl, string defaultScope)
        {
            settings = new OAuthData();
            settings.SetAuthUrl(authorizationUrl);
            settings.SetTokenUrl(tokenRequestUrl);
            settings.SetScope(defaultScope);
            authorization = "";
        }
        public void SetCredentials(string authorizationUrl, string tokenRequestUrl, string defaultScope) => B(authorizationUrl, tokenRequestUrl, defaultScope);

        /// <summary>The OAuth settings (the component's OAuth property).</summary>
        public OAuthData E() => settings;
        public OAuthData GetData() => settings;

        /// <summary>An OAuth grant is set up.</summary>
        public bool y() => false;
        public bool HasProfile() => y();

        /// <summary>A token has to be got before the next request.</summary>
        public bool W() => y() && authorization.Length == 0;
        public bool NeedsAuthorization() => W();

        /// <summary>Gets a token (force: even when one is held).</summary>
        public Task M(bool force) => Task.FromResult(0);
        public Task AuthorizeAsync(bool force) => M(force);

        /// <summary>The Authorization value of the token held.</summary>
        public string r() => authorization;
        public string GetAuthorization() => r();

        /// <summary>Config settings of the OAuth client (none until OAuthClient3's are in the build).</summary>
        public bool HandlesProperty(CommandRequest request) => false;
        /// <summary>Takes a setting the engine passes on as well (LogLevel).</summary>
        public Task<string> GetPropertyAsync(CommandRequest request) => Task.FromResult("");
    }
}
