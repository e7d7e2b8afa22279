/*
 * Handles a browser's redirect to a local listener in an OAuth authorization flow and answers it
 * over raw HTTP. cq takes the raw URL and query, parses the name/value pairs into ResponseFields,
 * and records the consent, token, code or error fields according to PkceMode and Eo(1). It then
 * builds a status line, headers and body, writes them to the connection and calls Listener.r. For
 * requests whose path is "/" it also calls Listener.k(false) and LocalListener.E(). HttpConnection
 * collects incoming bytes, spots a GET request line or a Content-Length header, and passes the
 * request target or the collected body to its owning server's D method.
 */
using System;
using System.Windows.Forms;
using System.Net.Sockets;
using System.Net;
using System.Security.AccessControl;
using System.Text;
using System.Threading.Tasks;
using nsoftware.CloudStorage;
using System.Globalization;

namespace CloudStorage
{
    partial class OAuthClient3 : Http2Connection
    {
        /// <summary>
        /// Forwards the connect event only when gub is set; nothing else happens here.
        /// </summary>
        internal override async Task FireConnected(int Port, string Address)
        {
            if (gub != null) gub.FireConnected(Port, Address);
        }

        internal override async Task FireDisconnected(int Port, string Address)
        {
            // Tn is awaited before gub is notified, so the forwarded disconnect event follows that
            // call's completion.
            await Tn(Port, Address);
            if (gub != null)
            {
                gub.FireDisconnected(Port, Address);
            }
        }

        internal override async Task cq(string ConnectionId, string RawUrl, string Query)
        {
            // When bmb is set and ThreadWaiter.l() returns a different object, the request goes to
            // guo.x and lU, and no response is written from this method.
            if (bmb != null && !object.ReferenceEquals(ThreadWaiter.l(), bmb))
            {
                guo.x(ConnectionId, RawUrl, Query);
                lU();
                return;
            }

            // Display reponse
            string html;

            string path = RawUrl;
            string queryString = "";
            // A non-empty Query is used as is, and path then stays the whole RawUrl. Only an empty
            // Query makes the code look for a '?' in RawUrl.
            if (Query.Length > 0)
            {
                queryString = Query;
            }
            else
            {
                int queryStart = RawUrl.IndexOf("?", StringComparison.Ordinal);
                // The check needs queryStart greater than zero, so a '?' at index 0 leaves path as
                // the whole RawUrl and queryString empty.
                if (queryStart > 0)
                {
                    path = ByteSegmentFactory.cc(RawUrl, 0, queryStart);
                    queryString = ByteSegmentFactory.cN(RawUrl, queryStart + 1);
                }
            }

            // Check if it is Code or Token
            // In code flow, there will be "code" name value pair in the query string
            // In token flow, there will be "access_token" name value pair in the query string
            bool hasToken = false;
            JsonWriter queryParams = new JsonWriter();
            T(queryString, "&", queryParams);
            // Clearing first keeps fields from an earlier redirect out of this one's results.
            ResponseFields.Clear();
            JsonWriter pairBuffer = new JsonWriter();
            for (int pairIndex = 0; pairIndex < queryParams.x(); pairIndex++)
            {
                pairBuffer.O();
                T(queryParams.eh(pairIndex), "=", pairBuffer);
                // Entries for which pairBuffer.x() is not 2 are skipped and never reach
                // ResponseFields.
                if (pairBuffer.x() != 2)
                {
                    continue;
                }

                // Only the second element is passed through ByteSegmentFactory.W before storing;
                // the name is stored unchanged.
                pairBuffer.B(1, ByteSegmentFactory.W(pairBuffer.eh(1)));
                ResponseFields.Add(new ResponseField(pairBuffer.eh(0), pairBuffer.eh(1), false));
            }
            // In PkceMode 4, keys are lowercased with the invariant culture and only four keys are
            // read: tenant, admin_consent, error and error_description. Here hasToken is true only
            // when admin_consent passes the cp check against "true".
            if (PkceMode == 4)
            {
                for (int paramIndex = 0; paramIndex < ResponseFields.Count; paramIndex++)
                {
                    string key = ((ResponseField)ResponseFields[paramIndex]).B().ToLower(CultureInfo.InvariantCulture);
                    string value = ((ResponseField)ResponseFields[paramIndex]).L();
                    if (key.Equals("tenant"))
                    {
                        mR = value;
                    }
                    else if (key.Equals("admin_consent"))
                    {
                        hasToken = ByteSegmentFactory.cp(value, "true");
                        gvp = hasToken;
                    }
                    else if (key.Equals("error"))
                    {
                        gvq = value;
                    }
                    else if (key.Equals("error_description"))
                    {
                        gvr = value;
                    }
                }
            }
            else
            {
                if (Eo(1))
                {
                    // Browsers keep the part of a URL after '#' on the client, so the first
                    // request arrives with no query. The page returned here sends that fragment
                    // back as the query of a request to /nsoftwareURLFragmentResolver.
                    if (Query.Length == 0 && !path.Equals("/nsoftwareURLFragmentResolver"))
                    {
                        html = "<!DOCTYPE html>\n" +
                            "<html lang=\"en\">\n" +
                            "    <HEAD>\n" +
                            "      <script>\n" +
                            "          window.onload = function(e) {\n" +
                            "              var url = window.location.href\n" +
                            "              var pos = url.indexOf('#')\n" +
                            "              var para = url.substring(pos + 1)\n" +
                            "              var getUrl = '" + (Listener.BC() ? "https://" : "http://") + ListenerHost + ":" + Listener.jP() + "/nsoftwareURLFragmentResolver?' + para\n" +
                            "              var http = new(this.XMLHttpRequest || ActiveXObject)('MSXML2.XMLHTTP.3.0');\n" +
                            "              http.open('GET', getUrl, true);\n" +
                            "              http.send(null);\n" +
                            "          }\n" +
                            "      </script>\n" +
                            "    </HEAD>\n" +
                            "    <body><h3 style='color:green;margin:30px'>OAuth Get Authorization Successful!</h3></body>\n" +
                            "</HTML>";
                        string header = "HTTP/1.1 200 OK\r\n" + "Content-Length: " + html.Length + "\r\n" + "Content-Type: text/html\r\n";
                        header += "\r\n" + html;

                        await Listener.O(ConnectionId, ByteSegmentFactory.Fv(header));
                        // Returning here skips field handling; the follow-up request to the
                        // resolver path is what carries the values.
                        return;
                    }
                    else
                    {
                        // Resetting path to "/" keeps the resolver request from being answered
                        // with 404 by the isNotFound check below.
                        path = "/";
                        for (int tokenIndex = 0; tokenIndex < ResponseFields.Count; tokenIndex++)
                        {
                            string tokenKey = ((ResponseField)ResponseFields[tokenIndex]).B().ToLower(CultureInfo.InvariantCulture);
                            string tokenValue = ((ResponseField)ResponseFields[tokenIndex]).L();
                            // Only access_token sets hasToken. The other matched keys go to their
                            // setters without changing hasToken.
                            if (tokenKey.Equals("access_token"))
                            {
                                E(tokenValue);
                                hasToken = true;
                            }
                            else if (tokenKey.Equals("refresh_token"))
                            {
                                oN(tokenValue);
                            }
                            else if (tokenKey.Equals("token_type"))
                            {
                                of(tokenValue);
                            }
                            else if (tokenKey.Equals("expires_in"))
                            {
                                ol(tokenValue);
                            }
                            else if (tokenKey.Equals("code"))
                            {
                                v(tokenValue);
                            }
                        }
                    }
                }
                else
                {
                    for (int codeIndex = 0; codeIndex < ResponseFields.Count; codeIndex++)
                    {
                        string Name = ((ResponseField)ResponseFields[codeIndex]).B();
                        // The loop stops at the first field that n matches against "code", so any
                        // later code field is ignored.
                        if (n(Name, "code"))
                        {
                            AuthorizationCode = ((ResponseField)ResponseFields[codeIndex]).L();
                            hasToken = true;
                            break;
                        }
                    }
                }
            }

            bool isNotFound = false;
            // Any path other than "/" is answered with 404; for example "/favicon.ico" gives
            // isNotFound true.
            if (path != null && !path.Equals("/"))
            {
                isNotFound = true;
            }

            // d and gus are filled from A only while they are empty. d becomes the body when a
            // token or code was found, and gus becomes the body otherwise.
            if (d.Length == 0)
            {
                d = await A(gwc, gwd);
            }

            if (gus.Length == 0)
            {
                gus = await A(md, mv);
            }

            // Error fields are read only when nothing set hasToken. There is no break, so a later
            // duplicate name overwrites an earlier value.
            if (!hasToken)
            {
                for (int errorIndex = 0; errorIndex < ResponseFields.Count; errorIndex++)
                {
                    string Name = ((ResponseField)ResponseFields[errorIndex]).B();
                    if (n(Name, "error"))
                    {
                        AuthorizationError = ((ResponseField)ResponseFields[errorIndex]).L();
                    }
                    else if (n(Name, "error_description"))
                    {
                        ErrorDescription = ((ResponseField)ResponseFields[errorIndex]).L();
                    }
                }
            }

            // Response to browser. We send the success page only if locahost queryString is "access_token" or "code".
            string[] headers = { "Content-Type: text/html\r\n" };
            string[] bodies = { hasToken ? d : gus };
            if (isNotFound)
            {
                headers[0] = "HTTP/1.1 404 Not Found\r\nConnection: Close\r\n";
                // A 404 replaces both the header and the body chosen above, whatever hasToken is.
                bodies[0] = "Not Found";
            }

            StringBuilder loggedQuery = new StringBuilder();
            for (int logIndex = 0; logIndex < ResponseFields.Count; logIndex++)
            {
                // Only field names are logged, with every value masked; for example, code and
                // state log as "code=***&state=***".
                if (loggedQuery.Length > 0) loggedQuery.Append('&');
                loggedQuery.Append(((ResponseField)ResponseFields[logIndex]).B()).Append("=***");
            }
            Fc("Redirecting to the embedded web server with the QueryString: " + loggedQuery);

            // headers and bodies are passed as one-element arrays and read back afterwards, so
            // whatever E leaves in headers[0] and bodies[0] is what gets sent.
            E(path, queryString, headers, bodies);

            string response = headers[0];
            // The header is normalized so it always forms a full response. The default
            // "Content-Type: text/html\r\n" becomes "HTTP/1.1 200 OK\r\nContent-Type:
            // text/html\r\nContent-Length: N\r\n", where N is the body length.
            if (!response.StartsWith("HTTP/", StringComparison.Ordinal))
            {
                response = "HTTP/1.1 200 OK\r\n" + response;
            }

            if (!response.EndsWith("\r\n", StringComparison.Ordinal))
            {
                response += "\r\n";
            }

            // The search is ordinal and case-sensitive, so a length header is added only when this
            // exact spelling is absent.
            if (response.IndexOf("Content-Length", StringComparison.Ordinal) < 0)
            {
                response += "Content-Length: " + bodies[0].Length + "\r\n";
            }

            response += "\r\n" + bodies[0];

            await Listener.O(ConnectionId, ByteSegmentFactory.FH(response));
            await Listener.r(ConnectionId);

            // For a 404 the connection is still written and passed to Listener.r, but Listener.k
            // and LocalListener.E are not called.
            if (!isNotFound)
            {
                Listener.k(false);
                await ((LocalListener)Listener).E();
            }
        }
    }

    internal sealed class HttpConnection : ServerConnection
    {
        bool isReadingBody = false;
        TextBuffer bodyBuffer = new TextBuffer();
        /// <summary>
        /// Taken from the Content-Length header. While it is zero, the body is never handed to the
        /// owner.
        /// </summary>
        int contentLength = 0;
        TextBuffer requestBuffer = new TextBuffer();
        zT owner = null;
        
        internal HttpConnection(zT server, Socket socket, object state, String name) : base(server, socket, state, name) 
        { 
            owner = server; 
        }

        public async Task ProcessDataAsync(Byte[] Data, bool ParseHeaders)
        {
            if (isReadingBody)
            {
                bodyBuffer.O(Data);
                // The body goes to owner.D with path "/" once bodyBuffer.F() reaches
                // contentLength. Requiring contentLength > 0 keeps a missing header from
                // delivering an empty body.
                if (bodyBuffer.F() >= contentLength && contentLength > 0)
                {
                    await owner.D(w, "/", bodyBuffer.x());
                }
            }
            else
            {
                // When ParseHeaders is false, Data is only appended and nothing is parsed.
                requestBuffer.O(Data);
                if (ParseHeaders)
                {
                    if (requestBuffer.mO("GET "))
                    {
                        // Index 5 is one past the four characters of "GET ". If no space follows
                        // there yet, the method returns without reaching requestBuffer.T().
                        if (requestBuffer.F() > 5 && requestBuffer.I(" ", 5) >= 0)
                        {
                            requestBuffer.U(4, requestBuffer.mY(" "));
                            // The request target goes to the owner as the raw URL with an empty
                            // query. Any query handling is left to cq, which looks for a '?' in
                            // RawUrl.
                            await owner.D(w, requestBuffer.x(), "");
                        }
                        else
                            return;
                    }
                    if (requestBuffer.mO("Content-Length:"))
                    {
                        // 16 is the length of "Content-Length:" plus the space that follows it.
                        requestBuffer.mp(16);
                        contentLength = requestBuffer.E();
                    }
                    // Body mode starts only when requestBuffer.F() is 0 and a positive length was
                    // read, and cl(false) is awaited right after the switch.
                    if (requestBuffer.F() == 0 && contentLength > 0)
                    {
                        isReadingBody = true;
                        await cl(false);
                    }
                    requestBuffer.T();
                }
            }
        }
    }
}
