/*
 * Runs one request cycle for the connection. SendLoopAsync stores the requested verb mode in fjy,
 * clears per-attempt state, builds an Authorization value through BuildAuthorizationAsync, and
 * issues the request through Aa. It then reads the error recorded in bci to decide whether to
 * follow a redirect, reissue the request or stop. FollowRedirectAsync uses the location in fks and
 * draws on a retry budget kept by the loop. CompressBodyAsync prepares the body through fmp, and
 * each attempt clears fmp so the body is prepared again. After the loop, fjy returns to 0 and
 * per-request fields are cleared even when an exception was caught; that exception is then
 * rethrown with its original stack.
 */
using System;
using System.Globalization;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;

namespace CloudStorage
{
    internal partial class Http2Connection : TransportBase
    {
        /// <summary>
        /// The result of tB is read first and passed to Jo at the end, so the cl, Fs and M calls
        /// run between Jo(false) and Jo(retry).
        /// </summary>
        private async Task UpdateResponseStateAsync(bool isComplete, long byteCount)
        {
            bool retry = this.tB();
            await this.Jo(false);
            await ((HttpProxyTunnel)this).cl(isComplete);
            ((HttpProxyTunnel)this).Fs(isComplete ? ComponentCore.H : ComponentCore.bbs);
            ((TransferGate)this.btf).M((int)byteCount);
            await this.Jo(retry);
        }

        /// <summary>
        /// Prepares the body through fmp.E only while fmp.c() is still null, then returns fmp.c().
        /// SendLoopAsync clears fmp at the start of every attempt, so each attempt prepares the
        /// body again. Any failure raises error 305 and yields null.
        /// </summary>
        private async Task<ConnectionSettings> CompressBodyAsync()
        {
            if (this.fmp.c() == null)
            {
                try
                {
                    // Prefers the body object fxt, and bty decides whether this method may release
                    // it.
                    ConnectionSettings body = this.fxt;
                    bool ownsBody = this.bty;
                    // With no body object but with fxu content, the raw content is wrapped in a
                    // MemoryContent inside a StreamWrapper, and this method then owns the wrapper.
                    if (body == null && !ByteSegmentFactory.Fp(this.fxu))
                    {
                        body = new StreamWrapper(new MemoryContent(this.fxu));
                        ownsBody = true;
                    }
                    try
                    {
                        await this.fmp.E(this.s, body, this.fkf);
                    }
                    finally
                    {
                        // iY runs only for a body this method owns and only when fkf is false.
                        // Exceptions from iY are swallowed so they cannot replace the outcome of
                        // E.
                        if (ownsBody && !this.fkf && body != null)
                        {
                            try
                            {
                                body.iY();
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                    body = null;
                }
                catch (Exception compressError)
                {
                    this.FireError(305, "Faield to compress the post data: " + ApiException.x(compressError));
                    return null;
                }
            }
            return this.fmp.c();
        }

        /// <summary>
        /// Returns ia() of the prepared body, or 0 when the body is null or any step throws. It may
        /// run CompressBodyAsync as a side effect.
        /// </summary>
        private async Task<int> GetContentLengthAsync()
        {
            int result;
            try
            {
                ConnectionSettings body = await this.CompressBodyAsync();
                result = ((body == null) ? 0 : body.ia());
            }
            catch (Exception)
            {
                result = 0;
            }
            return result;
        }

        /// <summary>
        /// redirectCount is the remaining budget. The result is true only when fks holds a
        /// location, fkr permits following it, the budget is positive and u leaves the outcome
        /// true.
        /// </summary>
        private async Task<bool> FollowRedirectAsync(int redirectCount)
        {
            // An empty location never redirects.
            if (this.fks.Length == 0)
            {
                string statusText = "";
                try
                {
                    statusText = this.cb(this.fla);
                }
                catch (Exception)
                {
                }
                // It records error 151 only when fkr is nonzero, the mode is GET (1), POST (2),
                // HEAD (3) or PATCH (7), and the status text from cb(fla) starts with 3 but is not
                // 304 or 305. For example, "302" records the error, while "304" or "200" does not.
                if (this.fkr != 0 && (this.fjy == 1 || this.fjy == 3 || this.fjy == 2 || this.fjy == 7) && (statusText.StartsWith("3", StringComparison.Ordinal) && !statusText.Equals("304")) && !statusText.Equals("305"))
                {
                    this.B((Exception)null);
                    this.B(new ApiException(151, "HTTP protocol error. Expected header 'redirectlocation' was not found."));
                }
                return false;
            }

            bool shouldRedirect;
            // fkr 1 follows any location. fkr 2 follows only when g parses fks and cp accepts the
            // current j against the parsed URL. Any other value never follows.
            switch (this.fkr)
            {
                case 1:
                    shouldRedirect = true;
                    break;
                case 2:
                    {
                        // Single-element arrays act as output slots for g, seeded with the current
                        // URL, host, port code, scheme and credentials.
                        string[] urls = new string[] { this.j };
                        string[] hosts = new string[] { this.R };
                        int[] codes = new int[] { this.flw };
                        string[] schemes = new string[] { this.fkl };
                        string[] users = new string[] { this.fkt };
                        string[] passwords = new string[] { this.fku };
                        this.g(this.fks, urls, hosts, schemes, users, passwords, codes, true);
                        shouldRedirect = ByteSegmentFactory.cp(this.j, urls[0]);
                        break;
                    }
                default:
                    shouldRedirect = false;
                    break;
            }
            if (!shouldRedirect)
            {
                return false;
            }
            // A budget of zero or below ends redirects with error 310.
            if (!(redirectCount > 0))
            {
                this.B((Exception)null);
                this.B(new ApiException(310, "There were too many redirects."));
                return false;
            }
            // The one-element array lets u veto the redirect by setting it false.
            bool[] outcome = new bool[]
            {
                true
            };
            this.u(this.fks, outcome);
            if (!outcome[0])
            {
                return outcome[0];
            }
            this.B((Exception)null);
            // g applies the location before jj is awaited, and only then is true returned.
            this.g(this.fks, true);
            await this.jj();
            return outcome[0];
        }

        /// <summary>
        /// fli is zeroed in the finally block, so it resets even if SendLoopAsync throws.
        /// SendLoopAsync increments fli on each reissue.
        /// </summary>
        internal async Task ResetRetriesAsync(int index)
        {
            try
            {
                await this.SendLoopAsync(index);
            }
            finally
            {
                this.fli = 0;
            }
        }

        /// <summary>
        /// Does nothing unless G is true. Otherwise it fills e according to scheme h, and leaves e
        /// empty when a scheme's preconditions fail. fms is reset here and set again only on the
        /// Negotiate path.
        /// </summary>
        private async Task BuildAuthorizationAsync(bool verbose)
        {
            if (!this.G)
            {
                return;
            }
            this.fms = false;
            int scheme = ((TransportBase)this).h;
            // With FY set, a Negotiate scheme (5) falls back to NTLM (4) when flj contains "ntlm"
            // in any case. For example, flj "NTLM" selects 4.
            if (this.FY && scheme == 5 && this.flj.ToLower(CultureInfo.InvariantCulture).IndexOf("ntlm", StringComparison.Ordinal) > -1)
            {
                scheme = 4;
            }
            // flm is cleared whenever jt() is false, so NTLM and Negotiate then start from an
            // empty value.
            if (!this.jt())
            {
                this.flm = "";
            }
            switch (scheme)
            {
                case 0:
                    this.e = "";
                    if (this.fkt.Length != 0 || this.fku.Length != 0)
                    {
                        if (verbose)
                        {
                            this.Q("AuthScheme: Basic", "Info");
                        }
                        this.e = "Basic " + ByteSegmentFactory.I(1, this.fkt + ":" + this.fku);
                    }
                    break;
                case 1:
                    this.e = "";
                    // Digest also needs either a non-empty flj or flr. fls receives the
                    // credentials before F and g produce the header.
                    if ((this.fkt.Length != 0 || this.fku.Length != 0) && (this.flj.Length > 0 || this.flr))
                    {
                        if (verbose)
                        {
                            this.Q("AuthScheme: Digest", "Info");
                        }
                        this.fls.M(this.fkt, this.fku);
                        this.fls.F(this.jl, this.mc(), this.mH());
                        this.e = this.fls.g();
                    }
                    break;
                case 4:
                    this.e = "";
                    // NTLM runs when fln is set with an empty flm, or when flj is non-empty. The
                    // result is prefixed with fll.
                    if ((this.fln && this.flm.Length == 0) || this.flj.Length > 0)
                    {
                        if (verbose)
                        {
                            this.Q("AuthScheme: NTLM", "Info");
                        }
                        this.e = this.fll + " " + this.A(this.fll, this.fkt, this.fku, this.R, this.flm);
                        if (verbose)
                        {
                            this.Q(((HttpProxyTunnel)this).D(), "Info");
                        }
                    }
                    break;
                case 5:
                    {
                        this.e = "";
                        // Unless fln is set or flj is non-empty, Negotiate leaves e empty.
                        if (!this.fln && this.flj.Length <= 0)
                        {
                            break;
                        }
                        if (verbose)
                        {
                            this.Q("AuthScheme: Negotiate", "Info");
                        }
                        string negotiateToken = this.Bn();
                        // An empty name from Bn becomes "HTTP/" plus R, for example "HTTP/host"
                        // when R is "host".
                        if (negotiateToken == null || negotiateToken.Length == 0)
                        {
                            negotiateToken = "HTTP/" + this.R;
                        }
                        // The fmt path is taken when FT is set or fmt.J() has a value; otherwise A
                        // builds the token itself.
                        if (this.FT || !ByteSegmentFactory.Fp(this.fmt.J()))
                        {
                            // fku goes to fmt only when both J() and p() are empty.
                            if (ByteSegmentFactory.Fp(this.fmt.J()) && ByteSegmentFactory.Fp(this.fmt.p()))
                            {
                                this.fmt.B(this.fku);
                            }
                            this.fmt.x(negotiateToken);
                            this.fmt.v(this.fkt);
                            // bvu, when present, is preferred over R as the value given to D.
                            if (!ByteSegmentFactory.Fp(this.bvu))
                            {
                                this.fmt.D(this.bvu);
                            }
                            else
                            {
                                this.fmt.D(this.R);
                            }
                            this.fmt.n(true);
                            await this.fmt.mO();
                            this.e = ByteSegmentFactory.Fn(this.fmt.H());
                        }
                        else
                        {
                            this.e = this.A("Negotiate", this.fkt, this.fku, negotiateToken, this.flm);
                            if (verbose)
                            {
                                this.Q(((HttpProxyTunnel)this).D(), "Info");
                            }
                        }
                        // fms is derived from the bare token before the "Negotiate " prefix is
                        // added.
                        this.fms = zq.F(this.e);
                        this.e = "Negotiate " + this.e;
                        negotiateToken = null;
                        break;
                    }
            }
            if (verbose)
            {
                // The header is logged through dm rather than as the raw value.
                string logLine = this.dm(this.e);
                this.Q("Authorization: " + logLine, "Info");
                logLine = null;
            }
        }

        /// <summary>
        /// Mode 0 only awaits hR. Other modes are verb codes. A nonzero fjy means another action is
        /// running, so error 143 is thrown before any state changes.
        /// </summary>
        protected internal async Task SendLoopAsync(int mode)
        {
            if (mode == 0)
            {
                await this.hR();
                return;
            }
            if (this.fjy != 0)
            {
                throw new ApiException(143, "Busy performing other action.");
            }
            this.Q("URL: " + this.mT(), "Info");
            this.V("UseFIPSCompliantAPI: " + ComponentCore.x.ToString(), "Info");
            // fjy keeps the mode for the whole loop, and FollowRedirectAsync reads it.
            this.fjy = mode;
            // retries starts from q and drops by one for each redirect followed.
            int retries = this.q;
            bool needsRetry = false;
            Exception pendingException = null;
            int responseState = 0;
            try
            {
                while (true)
                {
                    // Per-attempt state is reset so values from the previous attempt cannot leak
                    // into this one.
                    this.jd();
                    this.fmo.Clear();
                    this.fmp.B();
                    this.fla = "";
                    this.fks = "";
                    this.jS = "";
                    this.fjz = 0;
                    this.fmg.g();
                    this.xG();
                    try
                    {
                        // Mode 4 skips authorization entirely.
                        if (this.fjy != 4)
                        {
                            await this.BuildAuthorizationAsync(true);
                            this.mQ();
                        }
                        // If the server asked for authentication (flj) or proxy authentication
                        // (flk) but no matching header could be built, error 160 is recorded and
                        // no request is sent.
                        if (this.fjy != 4 && this.flj.Length > 0 && this.e.Length == 0)
                        {
                            string errorMessage = "Server requires authentication but valid authorization credentials could not be found.";
                            this.B(new ApiException(160, errorMessage));
                            errorMessage = null;
                        }
                        else if (this.fjy != 4 && this.flk.Length > 0 && this.fmj.hcf.Length == 0)
                        {
                            string proxyErrorMessage = "Server requires proxy authentication but valid proxy authorization credentials could not be found.";
                            this.B(new ApiException(160, proxyErrorMessage));
                            proxyErrorMessage = null;
                        }
                        else
                        {
                            int authMode = this.fjy;
                            // The second Aa argument is true only for POST, PUT and PATCH.
                            switch (authMode)
                            {
                                case 1:
                                    await this.Aa("GET", false);
                                    break;
                                case 2:
                                    await this.Aa("POST", true);
                                    break;
                                case 5:
                                    await this.Aa("PUT", true);
                                    break;
                                case 3:
                                    await this.Aa("HEAD", false);
                                    break;
                                case 6:
                                    await this.Aa("DELETE", false);
                                    break;
                                case 7:
                                    await this.Aa("PATCH", true);
                                    break;
                                case 4:
                                    this.U();
                                    // Mode 4 calls U and sets responseState to 1. This leaves the
                                    // loop at once and skips V at the end.
                                    responseState = 1;
                                    break;
                            }
                        }
                    }
                    catch (ApiException protocolError)
                    {
                        // An ApiException is wrapped and recorded through B, so the checks below
                        // still run. Other exceptions reach the outer catch.
                        this.B(new ApiException((Exception)protocolError));
                    }
                    if (responseState == 1)
                    {
                        break;
                    }
                    // When the status appears in fmu, Fk holds and mp() is 5, a Negotiate header
                    // is dropped and flj becomes "NTLM" for later authorization.
                    if (this.fmu.Length > 0 && this.fmu.Contains(this.cb(this.fla)) && this.Fk && this.mp() == 5)
                    {
                        if (this.e.ToLower(CultureInfo.InvariantCulture).StartsWith("negotiate", StringComparison.Ordinal))
                        {
                            this.e = "";
                        }
                        this.flj = "NTLM";
                    }
                    // connectionClose starts from i. When i is true, it stays true only if no
                    // Connection header exists or cp does not match it to "close".
                    bool connectionClose = this.i;
                    if (connectionClose)
                    {
                        HeaderEntry connectionHeader = HeaderParser.O(this.fmo, "Connection");
                        connectionClose = (connectionHeader == null || !ByteSegmentFactory.cp(connectionHeader.U(), "close"));
                        connectionHeader = null;
                    }
                    // The flag sits in an array so that cR can change it.
                    bool[] keepAliveFlags = new bool[]
                    {
                        !connectionClose
                    };
                    bool retrying = false;
                    bool reissue = false;
                    if (this.bci != null)
                    {
                        // Codes 151, 157 and 32000 try a redirect and then a reissue. Code 201
                        // forces the keep-alive flag true.
                        int statusCode = this.bci.c();
                        switch (statusCode)
                        {
                            case 151:
                            case 157:
                            case 32000:
                                {
                                    // A followed redirect uses up one retry and resets fli.
                                    // Otherwise, if cR approves, fli grows and the request is
                                    // reissued.
                                    bool authenticated = await this.FollowRedirectAsync(retries);
                                    if (authenticated)
                                    {
                                        retries--;
                                        this.fli = 0;
                                        retrying = true;
                                    }
                                    else if (this.cR(keepAliveFlags))
                                    {
                                        this.fli++;
                                        retrying = true;
                                        reissue = true;
                                    }
                                    break;
                                }
                            case 201:
                                keepAliveFlags[0] = true;
                                break;
                        }
                    }
                    // For example, connectionClose false, flag false and reissue false give true.
                    // A set flag calls O and also forces true.
                    needsRetry = !((connectionClose || keepAliveFlags[0]) | reissue);
                    if (keepAliveFlags[0])
                    {
                        await this.O(false, false);
                        needsRetry = true;
                    }
                    if (needsRetry)
                    {
                        // jj is awaited repeatedly while jt() or Q.c() reports true.
                        while (this.jt() || (((HttpProxyTunnel)this).Q != null && ((HttpProxyTunnel)this).Q.c()))
                        {
                            await this.jj();
                        }
                    }
                    // The loop repeats only after a redirect or a reissue.
                    if (!retrying)
                    {
                        break;
                    }
                    keepAliveFlags = null;
                }
            }
            catch (Exception ex)
            {
                // The exception is held back so cleanup runs first.
                pendingException = ex;
            }
            // Bx uses needsRetry from the last completed pass, even when an exception followed.
            if (needsRetry)
            {
                await this.Bx();
            }
            // Resetting fjy to 0 makes the connection available to the next SendLoopAsync call.
            this.fjy = 0;
            this.jR();
            this.fks = "";
            this.flj = "";
            this.flk = "";
            this.fmp.B();
            this.B();
            if (pendingException != null)
            {
                // ExceptionDispatchInfo rethrows with the original stack trace.
                ExceptionDispatchInfo.Capture(pendingException).Throw();
            }
            // V is skipped only for mode 4.
            if (responseState != 1)
            {
                this.V();
            }
        }
    }
}
