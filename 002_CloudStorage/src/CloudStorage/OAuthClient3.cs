/*
 * Obtains OAuth tokens by building a form-encoded token request in El, sending it through D, and
 * storing the JSON fields of the reply. M gets an authorization code first when needed, by
 * launching a browser and waiting on a local listener for the redirect. After a first code
 * exchange that yields a token, mm queries a discovery endpoint for the service whose capability
 * and API version match, then calls El(true) again with the discovered resource id. The three
 * Ensure methods do nothing unless EE(IdToken) is true, so calls after a successful exchange send
 * no requests.
 */
namespace CloudStorage {
    using System;
    using System.Windows.Forms;
    using System.Threading.Tasks;
    internal partial class OAuthClient3 : Http2Connection {
        /// <summary>
        /// Builds the token request body for the current GrantType and isRefreshing flag, then
        /// posts it via D. GrantType 4 uses assertion bodies; every other value uses the
        /// authorization-code or refresh-token body.
        /// </summary>
        async Task El(bool isRefreshing) {

            // Validate required values as needed.
            if (!(this.GrantType == 4)) {
                if (EE(this.ClientId)) throw new ApiException(803, "The ClientId property must be set before calling this method.");
                // A refresh only needs RefreshToken, so the code check is skipped when
                // isRefreshing is true.
                if (!isRefreshing && EE(this.AuthorizationCode)) throw new ApiException(809, "No AuthorizationCode specified.");
            }
            if (EE(this.ServerTokenUrl)) throw new ApiException(810, "The ServerTokenURL property must be set before calling this method.");

            // Build the request body.
            TextBuffer request = new TextBuffer();
            if (this.GrantType == 4) {
                // Only ClientAssertionMode values 1 and 0 write anything here; any other value
                // leaves the body empty before the extra parameters.
                if (this.ClientAssertionMode == 1) {
                    // Client Credentials Grant
                    request.x("scope=");
                    request.mU(this.Scope);
                    request.x("&client_id=");
                    request.mU(this.ClientId);
                    request.x("&client_assertion_type=");
                    request.mU("urn:ietf:params:oauth:client-assertion-type:jwt-bearer");
                    request.x("&client_assertion=");
                    request.mU(this.ClientAssertion);
                    // The default grant_type is appended only when EQ("grant_type") returns false.
                    if (!EQ("grant_type")) {
                        request.x("&grant_type=client_credentials");
                    }
                }
                else if (this.ClientAssertionMode == 0) {
                    request.x("assertion=");
                    request.mU(this.ClientAssertion);
                    if (!EQ("grant_type")) {
                        request.x("&grant_type=");
                        request.mU("urn:ietf:params:oauth:grant-type:jwt-bearer");
                    }
                }
            }
            else {
                if (isRefreshing) {
                    // Refresh Token Grant
                    request.x("refresh_token=");
                    request.mU(this.RefreshToken);
                }
                else {
                    request.x("code=");
                    request.mU(this.AuthorizationCode);
                    // redirect_uri is sent when one is set or when RedirectUriRequired is true,
                    // even if the URI is empty.
                    if (this.RedirectUri.Length > 0 || this.RedirectUriRequired) {
                        request.x("&redirect_uri=");
                        request.mU(this.RedirectUri);
                    }
                }
                // When ClientAuthMethod is 1, ClientId and ClientSecret go to JN and Jp after
                // JA(0) and stay out of the body. Any other value writes them as body fields.
                if (this.ClientAuthMethod == 1) {
                    JA(0);
                    JN(this.ClientId);
                    Jp(this.ClientSecret);
                } else {
                    request.x("&client_id=");
                    request.mU(this.ClientId);
                    if (!EE(this.ClientSecret)) {
                        request.x("&client_secret=");
                        request.mU(this.ClientSecret);
                    }
                    else {
                        // Auto-generate a client assertion JWT for confidential clients if possible.
                        if (this.ClientAssertionMode == 1 && !ByteSegmentFactory.Fp(this.ClientAssertionCertificate)) {
                            string clientAssertionJWT = "";
                            Exception ex = null;
                            try {
                                clientAssertionJWT = my();
                            }
                            catch (Exception e) {
                                ex = e;
                            }
                            // The JWT is stored in ClientAssertion only when my() returned a
                            // non-empty value.
                            if (clientAssertionJWT.Length > 0) {
                                this.ClientAssertion = clientAssertionJWT;
                                request.x("&client_assertion_type=");
                                request.mU("urn:ietf:params:oauth:client-assertion-type:jwt-bearer");
                                request.x("&client_assertion=");
                                request.mU(clientAssertionJWT);
                            }
                            clientAssertionJWT = null;
                        }
                    }
                }
                // code_verifier is added only to the first code exchange, and only when PkceMode
                // is 0 and t is nonzero.
                if (!isRefreshing && this.PkceMode == 0 && this.t != 0) {
                    request.x("&code_verifier=");
                    request.mU(this.CodeVerifier);
                }
                if (!EQ("grant_type")) {
                    request.x("&grant_type=" + (isRefreshing ? "refresh_token" : "authorization_code"));
                }
            }

            // When both discovery settings are present and EE reports mx() as empty, EX is given
            // the discovery base URL before the request.
            if (!EE(this.ServiceCapability) && !EE(this.ServiceApiVersion) && EE(this.mx())) {
                EX("https://api.office.com/discovery/");
            }

            // Set any additional required parameters.
            for (int i = 0; i < this.ExtraParameterNames.x(); i++) {
                request.x("&");
                request.x(this.ExtraParameterNames.eh(i));
                request.x("=");
                request.mU(this.ExtraParameterValues.eh(i));
            }

            // Send the request.
            await D(this.ServerTokenUrl, request.x(), true);

            // Once a token is available, resolve the service endpoint through discovery if requested.
            if (!isRefreshing && !EE(this.IdToken) && !EE(this.ServiceCapability) && !EE(this.ServiceApiVersion)) {
                await mm();
            }
        }

        /// <summary>
        /// Gets the effective service endpoint from the Office 365 Common Endpoint.
        /// </summary>
        async Task mm() {
            // A send failure is held rather than thrown at once, so a response body that did
            // arrive can still be parsed.
            ApiException retryException = null;

            // The previous header value is restored in finally, so the bearer value is used only
            // for this one discovery request, even if it fails.
            string oldHeader = df();
            try {
                await iR();
                jQ("Bearer " + ByteSegmentFactory.y(3, this.IdToken));
                g("https://api.office.com/discovery/v2.0/me/services", false);
                await ResetRetriesAsync(1);
            }
            catch (ApiException exc) {
                retryException = exc;
            }
            finally {
                jQ(oldHeader);
            }

            String resultXML = this.Serializer.E(xF());
            // The held exception is thrown immediately only when there is no response text to
            // inspect.
            if (retryException != null && EE(resultXML)) {
                throw retryException;
            }
            resultXML = resultXML.Trim();

            String serviceResourceId = null;

            if (resultXML.StartsWith("{", StringComparison.Ordinal)) {
                DiscoveryDocument.k();
                DiscoveryDocument.S(true);
                DiscoveryDocument.r(true);
                await DiscoveryDocument.vS(resultXML);

                // JSON array elements are addressed 1-based. If FT() returns 3, the paths are
                // "/json/value/[1]" through "/json/value/[3]", and the first element whose
                // capability and serviceApiVersion both match wins.
                String jsonBase = "/json/value";
                if (DiscoveryDocument.vv(jsonBase)) { // value element exists
                DiscoveryDocument.vn(jsonBase);
                    int numReturned = DiscoveryDocument.FT();
                    for (int i = 1; i <= numReturned; i++) {
                        String jsonPath = jsonBase + "/[" + i + "]";
                        DiscoveryDocument.vn(jsonPath);
                        String capability = ER("capability");
                        String serviceApiVersion = ER("serviceApiVersion");
                        if (ByteSegmentFactory.cp(capability, this.ServiceCapability) && ByteSegmentFactory.cp(serviceApiVersion, this.ServiceApiVersion)) {
                            this.ServiceEndpointUri = ER("serviceEndpointUri");
                            serviceResourceId = ER("serviceResourceId");
                            break;
                        }
                    }
                }
            }
            else {
                throw new ApiException(0x32b, "Unexpected response: " + resultXML);
            }
            // Even after a match, a send failure captured earlier still ends the call with that
            // exception.
            if (retryException != null) throw retryException;

            // The matched resource id is passed to EX before a refresh-style El(true) call, which
            // requests a token again.
            if (!EE(serviceResourceId)) {
                EX(serviceResourceId);
                await El(true);
            }
            else {
                // Unable to determine effective endpoint for the requested capability and API version.
                throw new ApiException(0x32c, "An Office 365 service matching the specified capability and API version could not be found.");
            }
        }

        /// <summary>
        /// Sends requestBody as form-encoded content to actionUri and loads every top-level field
        /// of the JSON reply into ResponseFields. It then copies the known token fields and, if
        /// checkErrors is set, turns an OAuth error field into an exception.
        /// </summary>
        async Task D(string actionUri, string requestBody, bool checkErrors) {
            ApiException retryException = null;
            try {
                Jc(ByteSegmentFactory.FH(requestBody));
                JJ("application/x-www-form-urlencoded");
                g(actionUri, false);
                await ResetRetriesAsync(2);
            }
            catch (ApiException exc) {
                retryException = exc;
            }
            // If the send failed and there is no response text, the original exception is rethrown
            // unchanged.
            String resultXML = this.Serializer.E(xF());
            if (retryException != null && EE(resultXML)) {
                throw retryException;
            }
            // Clearing first means ResponseFields only ever holds the fields of the latest reply.
            this.ResponseFields.Clear();

            resultXML = resultXML.Trim();

            if (resultXML.StartsWith("{", StringComparison.Ordinal)) {
                DiscoveryDocument.k();
                DiscoveryDocument.S(true);
                DiscoveryDocument.r(true);
                await DiscoveryDocument.vS(resultXML);

                DiscoveryDocument.vn("/");
                // Walks the root's children by following M() from the first node A(), adding one
                // ResponseField per node in document order.
                JsonNode f = DiscoveryDocument.gbf.A();
                while (f != null) {
                    this.ResponseFields.Add(new ResponseField(f.F(), f.cJ(), false));
                    f = f.M();
                }
                f = null;
            }
            else {
                throw new ApiException(0x32b, "Unexpected response: " + resultXML);
            }

            ResponseField pZ;
            for (int i = 0; i < this.ResponseFields.Count; i++) {
                pZ = (ResponseField)this.ResponseFields[i];
                // Field names are compared after invariant lowercasing, so "Access_Token" matches
                // as well.
                if (!pZ.y()) {
                    String nameString = pZ.B().ToLower(System.Globalization.CultureInfo.InvariantCulture);
                    if (nameString.Equals("access_token")) {
                        E(pZ.L());

                        // Save the ID token claims in a format that can be parsed by other APIs.
                        String[] tokenParts = ByteSegmentFactory.cF(this.IdToken, ".");
                        if (tokenParts.Length == 3 && ByteSegmentFactory.FY(ByteSegmentFactory.Fv(tokenParts[1]))) {
                            // Restores base64 padding stripped by base64url. A 22-character
                            // payload (22 % 4 = 2) becomes 24 with "==", and a 23-character one
                            // becomes 24 with "=". A length with remainder 1 is left as is.
                            if (tokenParts[1].Length % 4 == 2) {
                                tokenParts[1] += "==";
                            } else if (tokenParts[1].Length % 4 == 3) {
                                tokenParts[1] += "=";
                            }
                            try {
                                this.TokenPayload = ByteSegmentFactory.Fn(ByteSegmentFactory.n(tokenParts[1]));
                            } catch (Exception) {
                                // A payload that fails to decode skips only the TokenDocument
                                // load; the loop moves on to the next field.
                                continue;
                            }
                            TokenDocument.k();
                            TokenDocument.S(true);
                            TokenDocument.r(true);
                            await TokenDocument.vS(this.TokenPayload);
                        }
                        tokenParts = null;
                    }
                    else if (nameString.Equals("refresh_token")) {
                        oN(pZ.L());
                    }
                    else if (nameString.Equals("token_type")) {
                        of(pZ.L());
                    }
                    else if (nameString.Equals("expires_in")) {
                        ol(pZ.L());
                    }
                    nameString = null;
                }
                pZ = null;
            }

            // The captured send failure takes priority over any "error" field in the body.
            if (checkErrors) { // OAuth2 token error
            if (retryException != null) throw retryException;
                String errorString = Ev("error");
                if (!EE(errorString)) {
                    // Only PkceMode 4 adds error_description to the message.
                    if (this.PkceMode == 4) {
                        String errorDescription = Ev("error_description");
                        throw new ApiException(0x32b, "Error: " + errorString + (errorDescription.Length > 0 ? ", description: " + errorDescription : ""));
                    }
                    throw new ApiException(0x32b, "Error: " + errorString);
                }
                errorString = null;
            }
        }

        /// <summary>
        /// Obtains an authorization code interactively: it prepares a redirect URI, launches the
        /// browser, then waits on the local listener until it stops or the timeout passes. When
        /// forceLaunch is false and there is no active listener, it throws 809.
        /// </summary>
        async Task M(bool forceLaunch, bool useDefaultRedirect) {
            this.AuthorizationError = "";
            this.ErrorDescription = "";
            if (!mP()) throw new ApiException(816, "AllowLaunchBrowser is false, launch browser failed.");

            if (EE(this.RedirectUri) || useDefaultRedirect) {
                if (!((LocalListener)this.Listener).k()) await mz();
                if (EE(this.RedirectUri)) this.RedirectUri = (W() ? "https" : "http") + "://" + this.ListenerHost + ":" + this.Listener.jP().ToString();
            }

            // The first call keeps the caller's AuthorizationUrl; later calls replace it with the
            // result of mk().
            if (this.i) {
                this.AuthorizationUrl = await mk();
            }
            this.i = true;

            // The one-element arrays let U replace both values in place; the results are read back
            // from index 0.
            string[] stateConfig = {OAuthClient3.Oz()};
            // GrantType 3 blanks the launch value, so no browser is opened.
            if (this.GrantType == 3) stateConfig[0] = "";

            string[] uriRef = {this.AuthorizationUrl};
            U(uriRef, stateConfig);
            this.AuthorizationUrl = uriRef[0];

            if (!EE(stateConfig[0])) {
                Fc("Launching a browser with the authorization URL: " + this.AuthorizationUrl);
                OAuthClient3.A(stateConfig[0], this.AuthorizationUrl, true, this.BrowserOptions);
            }

            if (((LocalListener)this.Listener).k()) {
                this.Listener.k(true);
                // With TimeoutSeconds 60 and TimeoutTick 1000, the deadline is Clock.D() plus
                // 60000 in Clock units.
                if (this.TimeoutSeconds > 0) this.TimeoutDeadline = Clock.D() + this.TimeoutSeconds * this.TimeoutTick;
                // Each await of jj lets the listener handle traffic. The loop ends when F() turns
                // false, CloseListenerOnRedirect is set, or the deadline passes, which throws 201
                // after mH().
                while (this.Listener.F() && !this.CloseListenerOnRedirect) {
                    await this.Listener.jj();
                    if (this.CloseListenerOnRedirect) {
                        this.Listener.k(false);
                    }
                    if (this.TimeoutSeconds > 0 && Clock.D() > this.TimeoutDeadline) {
                        this.Listener.k(false);
                        await mH();
                        throw new ApiException(201, "Timeout.");
                    }
                }

                // AuthorizationError and ErrorDescription were reset at entry, so any value here
                // came from this wait.
                if (!EE(this.AuthorizationError)) {
                    String errorMessage = "Error obtaining authorization code: " + this.AuthorizationError + ".";
                    if (!EE(this.ErrorDescription)) errorMessage += "\nDescription: " + this.ErrorDescription;
                    throw new ApiException(812, errorMessage);
                }
                else if (!this.ReuseListener)
                    await mH();
            }
            else if (!forceLaunch) {
                throw new ApiException(809, "The AuthorizationCode property must be set before calling this method.");
            }
        }

        /// <summary>
        /// Runs M only when EE reports no AuthorizationCode, then exchanges the code through
        /// El(false). Because M is called with forceLaunch false, having no active listener results
        /// in error 809.
        /// </summary>
        internal async Task EnsureAccessToken() {
            if (!EE(this.IdToken)) return;

            if (EE(this.AuthorizationCode)) {
                await M(false, false);
            }
            await El(false);
        }

        /// <summary>
        /// Never launches a browser. When EE reports no AuthorizationCode, it refreshes
        /// AuthorizationUrl as M does and throws 809, so the property already holds the mk() result
        /// when the exception surfaces.
        /// </summary>
        async Task EnsureAccessTokenFromCode() {
            if (!EE(this.IdToken)) return;

            if (EE(this.AuthorizationCode)) {
                if (this.i) {
                    this.AuthorizationUrl = await mk();
                }
                this.i = true;
                throw new ApiException(809, "The AuthorizationCode property must be set before calling this method.");
            }
            await El(false);
        }

        /// <summary>
        /// Replaces ClientAssertion with a fresh value from my() on each call that reaches this
        /// point. El writes that assertion into the body only under GrantType 4; other grant types
        /// still need an AuthorizationCode.
        /// </summary>
        async Task EnsureAccessTokenWithAssertion() {
            if (!EE(this.IdToken)) return;

            this.ClientAssertion = my();
            await El(false);
        }
    }
}
