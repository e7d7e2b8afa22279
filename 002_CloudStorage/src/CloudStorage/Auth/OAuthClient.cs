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
        private string authorization = "", authUrl = "", tokenUrl = "", scope = "";

        public OAuthClient(object owner, object context, object host)
        {
            this.owner = owner;
            this.context = context;
            this.host = host;
        }

        /// <summary>Sets the authorization and token URLs and the default scope of the service (empty: none), dropping any token.</summary>
        public void B(string authorizationUrl, string tokenRequestUrl, string defaultScope)
        {
            authUrl = authorizationUrl ?? "";
            tokenUrl = tokenRequestUrl ?? "";
            scope = defaultScope ?? "";
            settings = new OAuthData();
            authorization = "";
        }

        /// <summary>The OAuth settings (the component's OAuth property).</summary>
        public OAuthData E() => settings;

        /// <summary>An OAuth grant is set up.</summary>
        public bool y() => false;

        /// <summary>A token has to be got before the next request.</summary>
        public bool W() => y() && authorization.Length == 0;

        /// <summary>Gets a token (force: even when one is held).</summary>
        public Task M(bool force) => Task.FromResult(0);

        /// <summary>The Authorization value of the token held.</summary>
        public string r() => authorization;
    }
}
