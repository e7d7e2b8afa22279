/*
 * Keeps OAuth 2 client settings as plain fields with getters and setters. BuildAuthorizationUrl
 * pushes some of them into the OAuthClient2 given to the constructor and returns that client's
 * result. With the parameterless constructor there is no client, and the URL is always an empty
 * string. ResetDefaults sets the strings to empty, the numbers to 0 and offline access to true.
 */
using System;
namespace CloudStorage {
	internal sealed class OAuth2Config : OAuthConfigBase {
		public OAuth2Config() { }
		public OAuth2Config(OAuthClient2 c) { client = c; }
		public string GetClientId() {
			return clientId;
		}
		public string GetRedirectUri() {
			return redirectUri;
		}
		public string GetScope() {
			return scope;
		}
		public string GetClientSecret() {
			return clientSecret;
		}
		public string GetAudience() {
			return audience;
		}
		public int GetExpiresIn() {
			return expiresIn;
		}
		public int GetRefreshTokenMaxAge() {
			return refreshTokenMaxAge;
		}
		public string GetTokenFile() {
			return tokenFile;
		}
		public string GetAuthorizationCode() {
			return authorizationCode;
		}
		public string GetUsername() {
			return username;
		}
		public string GetPassword() {
			return password;
		}
		public bool IsOfflineAccess() {
			return offlineAccess;
		}
		public int GetAccessTypeMode() {
			return accessTypeMode;
		}
		public string BuildAuthorizationUrl() {
			if (client == null) return "";
			// An ExpiresIn of 2 is rejected with error 202 before any value reaches the client.
			if (GetExpiresIn() == 2) throw new ApiException2(202, "Unsupported client profile Device.");
			// Offline access is requested in one of three ways, chosen by mode. Modes 0 and 1 send
			// a token_access_type or access_type value of offline. Mode 2 prepends offline_access
			// to the stored scope unless it already contains it, so "files.read" becomes
			// "offline_access files.read" and a second call leaves it unchanged. Any other mode
			// adds nothing.
			if (IsOfflineAccess()) {
				int mode = GetAccessTypeMode();
				if (mode == 0) {
					client.q("token_access_type", "offline");
				}
				else if (mode == 1) {
					client.q("access_type", "offline");
				}
				else if (mode == 2) {
					string currentScope = GetScope();
					if (!currentScope.Contains("offline_access")) {
						SetScope("offline_access " + currentScope);
					}
				}
			}
			// These calls run after the offline step, so the scope handed over at the end includes
			// any offline_access prefix. The client id, redirect URI, audience, token file and
			// password are not passed here.
			client.g(GetClientSecret());
			client.T(GetUsername());
			client.I(GetExpiresIn());
			client.O(GetRefreshTokenMaxAge());
			client.F(GetAuthorizationCode());
			client.D(GetScope());
			return client.Kl();
		}
		public void SetClientId(string c) {
			clientId = c;
		}
		public void SetRedirectUri(string c) {
			redirectUri = c;
		}
		public void SetScope(string c) {
			scope = c;
		}
		public void SetClientSecret(string c) {
			clientSecret = c;
		}
		public void SetAudience(string c) {
			audience = c;
		}
		public void SetExpiresIn(int c) {
			expiresIn = c;
		}
		public void SetRefreshTokenMaxAge(int c) {
			refreshTokenMaxAge = c;
		}
		public void SetTokenFile(string c) {
			tokenFile = c;
		}
		public void SetAuthorizationCode(string c) {
			authorizationCode = c;
		}
		public void SetUsername(string c) {
			username = c;
		}
		public void SetPassword(string c) {
			password = c;
		}
		public void SetOfflineAccess(bool c) {
			offlineAccess = c;
		}
		public void SetAccessTypeMode(int c) {
			accessTypeMode = c;
		}
		/// <summary>
		/// The access type mode and the client are left unchanged.
		/// </summary>
		public void ResetDefaults() { // Reset
			clientId = "";
			redirectUri = "";
			scope = "";
			clientSecret = "";
			audience = "";
			expiresIn = 0;
			refreshTokenMaxAge = 0;
			tokenFile = "";
			authorizationCode = "";
			username = "";
			password = "";
			offlineAccess = true;
		}
		private string clientId = "";
		private string redirectUri = "";
		private string scope = "";
		private string clientSecret = "";
		private string audience = "";
		private int expiresIn = 0;
		private int refreshTokenMaxAge = 0;
		private string tokenFile = "";
		private string authorizationCode = "";
		private string username = "";
		private string password = "";
		private bool offlineAccess = true;
		private int accessTypeMode = 2;
		private OAuthClient2 client = null;
	}
}
