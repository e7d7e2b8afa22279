namespace CloudStorage
{
    /// <summary>The OAuth settings FileShareClient reads and sets, as a view of its OAuth client's fields.</summary>
    public partial class OAuthData
    {
        private readonly OAuthClient3 client;

        public OAuthData() { }
        internal OAuthData(OAuthClient3 client) { this.client = client; }

        /// <summary>The token is got with an authorization code the user grants (the flow a consent prompt applies to).</summary>
        public bool n() => client != null && client.GrantType == 0;
        public string GetClientId() => client?.ClientId ?? "";
        public string GetScope() => client?.Scope ?? "";
        public void SetScope(string value) { if (client != null) client.Scope = value ?? ""; }
        public string GetAuthUrl() => client?.ServerAuthUrl ?? "";
        public void SetAuthUrl(string value) { if (client != null) client.ServerAuthUrl = value ?? ""; }
        public string GetTokenUrl() => client?.ServerTokenUrl ?? "";
        public void SetTokenUrl(string value) { if (client != null) client.ServerTokenUrl = value ?? ""; }
        public void SetAccessToken(string value) { if (client != null) client.IdToken = value ?? ""; }
        public void SetRefreshToken(string value) { if (client != null) client.RefreshToken = value ?? ""; }
        public void SetAuthorizationCode(string value) { if (client != null) client.AuthorizationCode = value ?? ""; }
    }
}
