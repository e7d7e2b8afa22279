using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;

namespace CloudStorage
{
    /// <summary>Who hears that a browser connected to or left the OAuth client's web server.</summary>
    internal interface IListenerEvents
    {
        void FireConnected(int port, string address);
        void FireDisconnected(int port, string address);
    }

    /// <summary>Requests the OAuth client's web server got on another thread than the one waiting, kept for it.</summary>
    internal sealed class PendingRequests
    {
        internal readonly System.Collections.Generic.Queue<string[]> items = new System.Collections.Generic.Queue<string[]>();
        public void x(string connectionId, string rawUrl, string query) { lock (items) items.Enqueue(new[] { connectionId, rawUrl, query }); }
    }

    /// <summary>
    /// The OAuth client's settings and helpers its token request, authorization-code flow and
    /// local web server use: the OAuth properties, the token fields it stores, the authorization
    /// URL (with PKCE), the client-assertion JWT, the browser launch and the listener.
    /// </summary>
    internal partial class OAuthClient3 : Http2Connection
    {
        /// <summary>0 authorization code, 1 implicit (token in the URL fragment), 3 no browser, 4 JWT assertion.</summary>
        internal int GrantType;
        internal string ClientId = "", ClientSecret = "", AuthorizationCode = "", ServerTokenUrl = "", ServerAuthUrl = "", Scope = "", RedirectUri = "";
        internal bool RedirectUriRequired;
        internal string ClientAssertion = "", ClientAssertionCertificate = "", ClientAssertionCertificatePassword = "";
        /// <summary>0 JWT bearer grant, 1 client credentials with a client assertion.</summary>
        internal int ClientAssertionMode;
        /// <summary>0 credentials in the body, 1 HTTP Basic.</summary>
        internal int ClientAuthMethod;
        internal string RefreshToken = "", CodeVerifier = "", TokenType = "", ExpiresIn = "";
        /// <summary>0 ordinary, 4 admin consent.</summary>
        internal int PkceMode;
        /// <summary>PKCE code challenge: 0 none, 1 S256, 2 plain.</summary>
        internal int t;
        internal string ServiceCapability = "", ServiceApiVersion = "", ServiceEndpointUri = "";
        /// <summary>The access token, and the claims of its payload.</summary>
        internal string IdToken = "", TokenPayload = "";
        internal string AuthorizationUrl = "", AuthorizationError = "", ErrorDescription = "";
        internal string ListenerHost = "localhost";
        internal int ListenerPort;
        internal string BrowserOptions = "";
        internal bool allowLaunchBrowser = true;
        internal int TimeoutSeconds = 60, TimeoutTick = 1000;
        internal long TimeoutDeadline;
        internal bool CloseListenerOnRedirect, ReuseListener;
        internal JsonWriter ExtraParameterNames = new JsonWriter(), ExtraParameterValues = new JsonWriter();
        internal NameValueList ResponseFields = new NameValueList();
        internal JsonParser DiscoveryDocument, TokenDocument;
        internal CharsetCodec Serializer = new CharsetCodec { charset = "UTF-8" };
        internal zT Listener;
        internal IListenerEvents gub;
        internal object bmb;
        internal PendingRequests guo = new PendingRequests();
        // Admin consent result: tenant, consent given, error, error description.
        internal string mR = "", gvq = "", gvr = "";
        internal bool gvp;
        /// <summary>The pages sent to the browser: success (d, from file gwc or text gwd) and failure (gus, from md or mv).</summary>
        internal new string d = "";
        internal string gus = "", gwc = "", md = "";
        internal string gwd = "<html><body><h3>OAuth Get Authorization Successful!</h3></body></html>";
        internal string mv = "<html><body><h3>OAuth Get Authorization Failed!</h3></body></html>";
        /// <summary>The authorization URL was built once already.</summary>
        internal new bool i;

        internal OAuthClient3(object owner, object context) : base(owner, context)
        {
            DiscoveryDocument = new JsonParser(owner, context);
            TokenDocument = new JsonParser(owner, context);
            Listener = new zT(this);
        }

        // ---- the browser side and the events the component shows ----

        /// <summary>LaunchBrowser event: the handler may change the URL (url[0]) and the browser command (command[0]).</summary>
        internal virtual void U(string[] url, string[] command) { }
        /// <summary>ReturnURL event: the handler may change the reply's header (headers[0]) and body (bodies[0]).</summary>
        internal virtual void E(string path, string query, string[] headers, string[] bodies) { }

        /// <summary>The browser launched: "default" is the system's.</summary>
        internal static string Oz() => "default";
        /// <summary>Opens url in the browser.</summary>
        internal static void A(string browser, string url, bool newWindow, string options)
        {
            ProcessStartInfo start;
            if (!ByteSegmentFactory.cp(browser, "default")) start = new ProcessStartInfo(browser, (url + " " + (options ?? "")).Trim());
            else if (ComponentCore.s()) start = new ProcessStartInfo(url);
            else start = new ProcessStartInfo("xdg-open", url);
            start.UseShellExecute = ComponentCore.s();
            try { Process.Start(start); }
            catch (Exception e) { throw new ApiException(e, 816, "Cannot launch a browser: " + e.Message); }
        }
        internal bool mP() => allowLaunchBrowser;

        // ---- listener ----

        /// <summary>Starts the local web server.</summary>
        internal Task mz()
        {
            Listener.localHost = ListenerHost;
            Listener.localPort = ListenerPort;
            Listener.Start();
            return Task.FromResult(0);
        }
        /// <summary>Stops the local web server.</summary>
        internal Task mH() => Listener.E();
        /// <summary>The local web server serves https.</summary>
        internal bool W() => Listener.BC();
        internal Task Tn(int port, string address) => Task.FromResult(0);
        /// <summary>Wakes the thread waiting for the queued requests.</summary>
        internal void lU() => ThreadWaiter.T(bmb);
        /// <summary>A page: the file's text when a file is named, else the default text.</summary>
        internal async Task<string> A(string file, string text)
        {
            if (ByteSegmentFactory.Fp(file)) return text;
            using (StreamReader r = new StreamReader(file, Encoding.UTF8)) return await r.ReadToEndAsync();
        }

        // ---- values ----

        internal static bool EE(string value) => string.IsNullOrEmpty(value);
        internal static bool n(string a, string b) => ByteSegmentFactory.cp(a, b);
        /// <summary>The grant type is g.</summary>
        internal bool Eo(int g) => GrantType == g;
        /// <summary>A parameter of this name is among the extra ones.</summary>
        /// <summary>The value of the extra authorization parameter name ("" when absent).</summary>
        internal string EN(string name) { int k = ExtraParameterNames.FindIndex(p => n(p, name)); return k < 0 ? "" : ExtraParameterValues.eh(k); }
        /// <summary>The extra authorization parameters, taking fields added to them.</summary>
        internal ExtraParameterList r() => new ExtraParameterList(this);
        internal sealed class ExtraParameterList
        {
            readonly OAuthClient3 client;
            internal ExtraParameterList(OAuthClient3 client) { this.client = client; }
            public void Add(ResponseField field) { client.ExtraParameterNames.ed(field.B()); client.ExtraParameterValues.ed(field.L()); }
        }
        internal bool EQ(string name) { foreach (string p in ExtraParameterNames) if (n(p, name)) return true; return false; }
        /// <summary>A field of the token response ("" when absent).</summary>
        internal string Ev(string name)
        {
            foreach (ResponseField f in ResponseFields) if (n(f.B(), name)) return f.L();
            return "";
        }
        /// <summary>A member of the selected discovery entry.</summary>
        internal string ER(string name) => DiscoveryDocument.gbf?.z(name)?.cJ() ?? "";
        /// <summary>Splits text at each separator into list.</summary>
        internal static void T(string text, string separator, JsonWriter list)
        {
            foreach (string piece in (text ?? "").Split(new[] { separator }, StringSplitOptions.None)) list.ed(piece);
        }
        /// <summary>The resource extra parameter (discovery), "" when unset.</summary>
        internal string mx() { int k = ExtraParameterNames.FindIndex(p => n(p, "resource")); return k < 0 ? "" : ExtraParameterValues.eh(k); }
        internal void EX(string resource)
        {
            int k = ExtraParameterNames.FindIndex(p => n(p, "resource"));
            if (k < 0) { ExtraParameterNames.ed("resource"); ExtraParameterValues.ed(resource); }
            else ExtraParameterValues.B(k, resource);
        }

        // ---- token fields ----

        internal new void E(string accessToken) => IdToken = accessToken ?? "";
        internal void oN(string value) => RefreshToken = value ?? "";
        internal void of(string value) => TokenType = value ?? "";
        internal void ol(string value) => ExpiresIn = value ?? "";
        internal void v(string code) => AuthorizationCode = code ?? "";

        // ---- request ----

        internal void JA(int scheme) { h = scheme; G = true; }
        internal void JN(string user) => fkt = user ?? "";
        internal void Jp(string password) => fku = password ?? "";
        internal void JJ(string contentType) => fma = contentType ?? "";
        internal string df() => G ? "" : e;
        /// <summary>Clears what the request before sent.</summary>
        internal Task iR() { s = new byte[0]; fma = ""; return Task.FromResult(0); }

        /// <summary>The authorization URL: response type, client, redirect, scope, and the PKCE challenge when asked.</summary>
        internal Task<string> mk()
        {
            StringBuilder url = new StringBuilder(ServerAuthUrl);
            url.Append(ServerAuthUrl.IndexOf('?') < 0 ? '?' : '&');
            url.Append("response_type=").Append(Eo(1) ? "token" : "code");
            url.Append("&client_id=").Append(Uri.EscapeDataString(ClientId));
            if (RedirectUri.Length > 0) url.Append("&redirect_uri=").Append(Uri.EscapeDataString(RedirectUri));
            if (Scope.Length > 0) url.Append("&scope=").Append(Uri.EscapeDataString(Scope));
            if (PkceMode == 0 && t != 0)
            {
                if (CodeVerifier.Length == 0)
                {
                    byte[] random = new byte[32];
                    using (RandomNumberGenerator rng = RandomNumberGenerator.Create()) rng.GetBytes(random);
                    CodeVerifier = Base64Url(random);
                }
                string challenge = CodeVerifier;
                if (t == 1) using (SHA256 sha = SHA256.Create()) challenge = Base64Url(sha.ComputeHash(Encoding.ASCII.GetBytes(CodeVerifier)));
                url.Append("&code_challenge=").Append(challenge).Append("&code_challenge_method=").Append(t == 1 ? "S256" : "plain");
            }
            for (int k = 0; k < ExtraParameterNames.x(); k++)
                url.Append('&').Append(ExtraParameterNames.eh(k)).Append('=').Append(Uri.EscapeDataString(ExtraParameterValues.eh(k)));
            return Task.FromResult(url.ToString());
        }

        /// <summary>A client-assertion JWT (RS256) signed with the key of the ClientAssertionCertificate PFX file.</summary>
        internal string my()
        {
            X509Certificate2 cert = new X509Certificate2(ClientAssertionCertificate, ClientAssertionCertificatePassword, X509KeyStorageFlags.Exportable);
            RSA key = cert.GetRSAPrivateKey();
            if (key == null) throw new ApiException(816, "The client assertion certificate has no RSA private key.");
            long now = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
            string header = "{\"alg\":\"RS256\",\"typ\":\"JWT\",\"x5t\":\"" + Base64Url(cert.GetCertHash()) + "\"}";
            string payload = "{\"aud\":\"" + ServerTokenUrl + "\",\"iss\":\"" + ClientId + "\",\"sub\":\"" + ClientId + "\",\"jti\":\"" + Guid.NewGuid().ToString("N")
                + "\",\"nbf\":" + now + ",\"exp\":" + (now + 600) + (Scope.Length > 0 && GrantType == 4 && ClientAssertionMode == 0 ? ",\"scope\":\"" + Scope + "\"" : "") + "}";
            string signingInput = Base64Url(Encoding.UTF8.GetBytes(header)) + "." + Base64Url(Encoding.UTF8.GetBytes(payload));
            byte[] signature = key.SignData(Encoding.ASCII.GetBytes(signingInput), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            return signingInput + "." + Base64Url(signature);
        }

        static string Base64Url(byte[] data) => Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
    }
}
