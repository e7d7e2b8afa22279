namespace CloudStorage
{
    /// <summary>The OAuth settings FileShareClient reads and sets: client id, scope, endpoints and the tokens held.</summary>
    public partial class OAuthData
    {
        private string clientId = "", scope = "", authUrl = "", tokenUrl = "", accessToken = "", refreshToken = "", authorizationCode = "";

        public string GetClientId() => clientId;
        public void SetClientId(string value) => clientId = value ?? "";
        public string GetScope() => scope;
        public void SetScope(string value) => scope = value ?? "";
        public string GetAuthUrl() => authUrl;
        public void SetAuthUrl(string value) => authUrl = value ?? "";
        public string GetTokenUrl() => tokenUrl;
        public void SetTokenUrl(string value) => tokenUrl = value ?? "";
        public string GetAccessToken() => accessToken;
        public void SetAccessToken(string value) => accessToken = value ?? "";
        public void SetRefreshToken(string value) => refreshToken = value ?? "";
        public void SetAuthorizationCode(string value) => authorizationCode = value ?? "";
    }
}
