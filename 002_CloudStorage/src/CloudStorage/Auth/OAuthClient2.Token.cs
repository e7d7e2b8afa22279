using System;
using System.Globalization;
using System.Text;

namespace CloudStorage
{
    /// <summary>
    /// The StringHelper engines' OAuth client, token side: the settings it answers for its engine (k/T on
    /// RequestArgs), the token request (x), whether a token is held or can be had without the user (g),
    /// whether it must be fetched (again) before a request (H), and the Authorization value (p).
    /// </summary>
    internal partial class OAuthClient2
    {
        private string accessToken = "", refreshToken = "";
        /// <summary>When the access token runs out (MaxValue: no lifetime is known).</summary>
        private DateTime expiresAt = DateTime.MaxValue;
        private int logLevel = 1;

        /// <summary>True for the settings this client answers: OAuthAccessToken, OAuthRefreshToken, OAuthTokenExpiresIn.</summary>
        public bool k(RequestArgs request)
        {
            return request.F("OAuthAccessToken") || request.F("OAuthRefreshToken") || request.F("OAuthTokenExpiresIn");
        }

        /// <summary>
        /// Reads (a query) or writes one of its settings, and LogLevel; OAuthTokenExpiresIn is the
        /// seconds left to the access token (-1: not known; a negative value written means not known).
        /// </summary>
        public string T(RequestArgs request)
        {
            if (request.F("OAuthAccessToken"))
            {
                if (request.H()) return accessToken;
                accessToken = request.U();
                expiresAt = DateTime.MaxValue;
            }
            else if (request.F("OAuthRefreshToken"))
            {
                if (request.H()) return refreshToken;
                refreshToken = request.U();
            }
            else if (request.F("OAuthTokenExpiresIn"))
            {
                if (request.H())
                    return expiresAt == DateTime.MaxValue ? "-1" : Math.Max(0L, (long)(expiresAt - DateTime.UtcNow).TotalSeconds).ToString(CultureInfo.InvariantCulture);
                expiresAt = ExpiryIn(request.U());
            }
            else if (request.F("LogLevel"))
            {
                if (request.H()) return logLevel.ToString(CultureInfo.InvariantCulture);
                logLevel = request.L();
            }
            else
            {
                throw new ApiException2(202, "Unknown config property name \"" + request.c() + "\".");
            }
            return "";
        }

        /// <summary>True when a token is held or can be had without the user (a refresh token or an authorization code).</summary>
        public bool g()
        {
            return accessToken.Length > 0 || refreshToken.Length > 0 || k().GetAuthorizationCode().Length > 0;
        }

        /// <summary>True when there is no access token or it has run out.</summary>
        public bool H()
        {
            return accessToken.Length == 0 || DateTime.UtcNow >= expiresAt;
        }

        /// <summary>The Authorization value of the access token held ("" when there is none).</summary>
        public string p()
        {
            return accessToken.Length > 0 ? "Bearer " + accessToken : "";
        }

        /// <summary>
        /// Asks the token endpoint (the configuration's Password when set, else the one given with F) for
        /// a token: with the refresh token held, else with the configuration's authorization code, and the
        /// client id and secret. Without force nothing is asked while the token held is good.
        /// </summary>
        public void x(bool force)
        {
            if (!force && !H()) return;
            OAuth2Config settings = k();
            string code = settings.GetAuthorizationCode();
            string url = settings.GetPassword().Length > 0 ? settings.GetPassword() : tokenUrl;
            if (settings.GetClientId().Length == 0) throw new ApiException2(803, "The ClientId must be set before a token is requested.");
            if (refreshToken.Length == 0 && code.Length == 0) throw new ApiException2(809, "No AuthorizationCode specified.");
            if (url.Length == 0) throw new ApiException2(810, "No token URL specified.");
            StringBuilder form = new StringBuilder();
            if (refreshToken.Length > 0)
            {
                form.Append("grant_type=refresh_token&refresh_token=").Append(TextBufferCore.UrlEncode(refreshToken));
            }
            else
            {
                form.Append("grant_type=authorization_code&code=").Append(TextBufferCore.UrlEncode(code));
                if (settings.GetRedirectUri().Length > 0) form.Append("&redirect_uri=").Append(TextBufferCore.UrlEncode(settings.GetRedirectUri()));
            }
            form.Append("&client_id=").Append(TextBufferCore.UrlEncode(settings.GetClientId()));
            if (settings.GetClientSecret().Length > 0) form.Append("&client_secret=").Append(TextBufferCore.UrlEncode(settings.GetClientSecret()));
            PostTokenRequest(url, form.ToString());
        }

        /// <summary>
        /// Posts the form and keeps the access token, the refresh token (when one comes) and the
        /// lifetime of the reply; an "error" in the reply or an HTTP error raises ApiException2.
        /// </summary>
        private void PostTokenRequest(string url, string form)
        {
            byte[] data = Encoding.UTF8.GetBytes(form);
            Http2Connection http = new Http2Connection(null, null) { i = false };
            http.SendHttpAsync("POST", url, "Accept: application/json\r\n", "application/x-www-form-urlencoded", data, false).GetAwaiter().GetResult();
            int status = ((TransportBase)http).statusCode;
            string statusText = http.statusReason, text = Encoding.UTF8.GetString(http.xF()).Trim();
            JsonNode reply = null;
            if (text.StartsWith("{", StringComparison.Ordinal))
            {
                try { reply = JsonNode.Parse(text); }
                catch (ApiException) { }
            }
            string error = reply == null ? "" : reply.z("error").cJ();
            if (error.Length > 0)
            {
                string description = reply.z("error_description").cJ();
                throw new ApiException2(status >= 300 ? status : 811, "Error: " + error + (description.Length > 0 ? ", description: " + description : ""));
            }
            if (status >= 300) throw new ApiException2(status, statusText);
            if (reply == null || reply.z("access_token").cJ().Length == 0) throw new ApiException2(811, "Unexpected response: " + text);
            accessToken = reply.z("access_token").cJ();
            string refresh = reply.z("refresh_token").cJ();
            if (refresh.Length > 0) refreshToken = refresh;
            expiresAt = ExpiryIn(reply.z("expires_in").cJ());
        }

        private static DateTime ExpiryIn(string seconds)
        {
            if (!long.TryParse((seconds ?? "").Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out long value) || value < 0) return DateTime.MaxValue;
            return DateTime.UtcNow.AddSeconds(value);
        }
    }
}
