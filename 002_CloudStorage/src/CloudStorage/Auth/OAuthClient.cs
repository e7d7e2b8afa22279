using System.Threading.Tasks;

namespace CloudStorage
{
    /// <summary>
    /// The OAuth client the Azure, ShareFile and OneDrive engines hold: OAuthClient3 with the members
    /// those engines call. B/SetCredentials set the service's authorization and token URLs and scope,
    /// E/GetData the settings (a view of OAuthClient3's fields), r/GetAuthorization the Authorization
    /// value of the token held.
    /// </summary>
    internal class OAuthClient : OAuthClient3
    {
        private readonly OAuthData settings;

        public OAuthClient(object owner, object context, object host) : base(owner, context)
        {
            settings = new OAuthData(this);
        }

        /// <summary>Sets the authorization and token URLs and the default scope of the service, dropping any token.</summary>
        public void B(string authorizationUrl, string tokenRequestUrl, string defaultScope)
        {
            ServerAuthUrl = authorizationUrl ?? "";
            ServerTokenUrl = tokenRequestUrl ?? "";
            Scope = defaultScope ?? "";
            IdToken = RefreshToken = AuthorizationCode = "";
        }
        public void SetCredentials(string authorizationUrl, string tokenRequestUrl, string defaultScope) => B(authorizationUrl, tokenRequestUrl, defaultScope);

        /// <summary>The OAuth settings (the component's OAuth property).</summary>
        public OAuthData E() => settings;
        public OAuthData GetData() => settings;

        /// <summary>OAuth is set up: a client id or a token is given.</summary>
        public bool y() => ClientId.Length > 0 || IdToken.Length > 0;
        public bool HasProfile() => y();

        /// <summary>A token has to be got before the next request.</summary>
        public new bool W() => y() && IdToken.Length == 0;
        public bool NeedsAuthorization() => W();

        /// <summary>
        /// Makes sure a token is held: one already set is kept; else the authorization code (got in
        /// the browser flow when none is given) is exchanged at the token URL.
        /// </summary>
        public Task M(bool force) => EnsureAccessToken();
        public Task AuthorizeAsync(bool force) => M(force);

        /// <summary>The Authorization value of the token held ("" without one).</summary>
        public new string r() => IdToken.Length == 0 ? "" : (TokenType.Length > 0 ? TokenType : "Bearer") + " " + IdToken;
        public string GetAuthorization() => r();

        /// <summary>Config settings the OAuth client answers itself (none so far).</summary>
        public bool HandlesProperty(CommandRequest request) => false;
        /// <summary>A setting the engine passes on as well: LogLevel sets the client's log level.</summary>
        public Task<string> GetPropertyAsync(CommandRequest request)
        {
            if (request.F("LogLevel") && !request.H()) fmv = request.L();
            return Task.FromResult("");
        }
    }
}
