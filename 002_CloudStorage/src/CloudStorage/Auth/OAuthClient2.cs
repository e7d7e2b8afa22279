using System.Collections.Generic;
using System.Text;

namespace CloudStorage
{
    /// <summary>
    /// The StringHelper engines' OAuth client, configuration side: endpoints and default scope (F), the
    /// OAuth2Config it hands out (k), the values OAuth2Config passes to it and the authorization URL
    /// (Kl). The token side (x/H/g/p, and k/T on RequestArgs) is another part of this class.
    /// </summary>
    internal partial class OAuthClient2
    {
        private readonly object owner, context, events;
        private OAuth2Config config;
        private string authUrl = "", tokenUrl = "", scope = "", clientSecret = "", username = "", authorizationCode = "";
        private int clientProfile, refreshTokenMaxAge;
        private readonly List<ResponseField> authParams = new List<ResponseField>();

        public OAuthClient2(object owner, object context, object events)
        {
            this.owner = owner;
            this.context = context;
            this.events = events;
        }

        /// <summary>Sets the authorization and token endpoints and the scope asked for.</summary>
        public void F(string authorizationUrl, string tokenRequestUrl, string defaultScope)
        {
            authUrl = authorizationUrl ?? "";
            tokenUrl = tokenRequestUrl ?? "";
            scope = defaultScope ?? "";
        }

        public OAuth2Config k() => config ?? (config = new OAuth2Config(this));

        /// <summary>Adds a parameter to the authorization URL (a name given again replaces its value).</summary>
        public void q(string name, string value)
        {
            authParams.RemoveAll(p => p.B() == name);
            authParams.Add(new ResponseField(name, value));
        }

        public void g(string secret) => clientSecret = secret ?? "";
        public void T(string user) => username = user ?? "";
        public void I(int profile) => clientProfile = profile;
        public void O(int maxAge) => refreshTokenMaxAge = maxAge;
        public void F(string code) => authorizationCode = code ?? "";
        /// <summary>Sets the scope; an empty one keeps the scope set with the endpoints.</summary>
        public void D(string value) { if (!string.IsNullOrEmpty(value)) scope = value; }

        /// <summary>
        /// The URL the user is sent to: the authorization endpoint with response_type=code,
        /// client_id, redirect_uri, scope (when set) and the added parameters, each value URL-encoded.
        /// </summary>
        public string Kl()
        {
            var url = new StringBuilder(authUrl).Append(authUrl.IndexOf('?') < 0 ? '?' : '&');
            url.Append("response_type=code&client_id=").Append(TextBufferCore.UrlEncode(k().GetClientId()));
            url.Append("&redirect_uri=").Append(TextBufferCore.UrlEncode(k().GetRedirectUri()));
            if (scope.Length > 0) url.Append("&scope=").Append(TextBufferCore.UrlEncode(scope));
            foreach (ResponseField p in authParams)
                url.Append('&').Append(TextBufferCore.UrlEncode(p.B())).Append('=').Append(TextBufferCore.UrlEncode(p.L()));
            return url.ToString();
        }
    }
}
