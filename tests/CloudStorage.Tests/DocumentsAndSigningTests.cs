using System;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using CloudStorage;
using Xunit;

namespace CloudStorage.Tests
{
    public class DocumentsAndSigningTests
    {
        const string DohAnswer = "{\"Status\": 0,\"TC\": false,\"RD\": true,\"RA\": true,\"AD\": false,\"CD\": false," +
            "\"Question\":[{\"name\": \"example.com.\",\"type\": 1}]," +
            "\"Answer\":[{\"name\": \"example.com.\",\"type\": 1,\"TTL\": 3599,\"data\": \"93.184.216.34\"}," +
            "{\"name\": \"example.com.\",\"type\": 16,\"TTL\": 60,\"data\": \"\\\"v=spf1 -all\\\" \\u00e9\"}]," +
            "\"Comment\": \"Response from 127.0.0.1.\"}";

        [Fact]
        public void JsonReaderSelectsPathsAndNodesAsDnsClientReadsThem()
        {
            var reader = new JsonReader(null, null);
            reader.B(DohAnswer); reader.U(true); reader.I(1);
            reader.pX().Wait();
            reader.q("/json/Status");
            Assert.Equal(0, int.Parse(reader.T()));
            Assert.True(reader.x("/json/RD") && reader.T().Equals("true"));
            Assert.False(reader.x("/json/Authority"));
            Assert.Equal("true", reader.T()); // a failed test keeps the selection
            Assert.True(reader.x("/json/Question"));
            // Question is an array, and L gives its element count.
            Assert.Equal(1, reader.L()); // an array
            JsonNode answers = reader.x("/json/Answer") ? reader.q() : new JsonNode();
            Assert.Equal(2, answers.z());
            // Numbers come back as their literal text.
            Assert.Equal("3599", answers.cs(0).z("TTL").cJ());
            Assert.Equal("\"v=spf1 -all\" \u00e9", answers.cs(1).z("data").cJ());
            // A member that is absent reads as an empty string, not null.
            Assert.Equal("", answers.cs(1).z("missing").cJ());
            // Array steps in paths are 1-based: [2] is the second answer, while [0] and [3] throw.
            reader.q("/json/Answer/[2]/type");
            Assert.Equal("16", reader.T());
            Assert.True(reader.M("/json/Comment").Result);
            Assert.Equal("Response from 127.0.0.1.", reader.T());
            Assert.Throws<ApiException>(() => reader.q("/json/Answer/[3]"));
            Assert.Throws<ApiException>(() => reader.q("/json/Answer/[0]"));
        }

        [Fact]
        public void JsonReaderWritesAndWalksShareJsonAsFileShareClient()
        {
            var builder = new JsonReader(null, null);
            builder.ResetAsync().Wait();
            builder.BeginObjectAsync().Wait();
            builder.WriteNameAsync("properties").Wait();
            builder.BeginObjectAsync().Wait();
            // The last argument sets quoting: 3 writes the value bare (100), while 2 quotes and
            // escapes it.
            builder.WriteValueAsync("shareQuota", "100", 3).Wait();
            builder.WriteNameAsync("metadata").Wait();
            builder.BeginObjectAsync().Wait();
            builder.WriteValueAsync("a", "x\"y\\z\n", 2).Wait();
            builder.WriteValueAsync("b", "2", 2).Wait();
            builder.EndObjectAsync().Wait();
            builder.EndObjectAsync().Wait();
            builder.EndObjectAsync().Wait();
            // The quote, backslash and newline in "a" are escaped in the output text.
            Assert.Equal("{\"properties\":{\"shareQuota\":100,\"metadata\":{\"a\":\"x\\\"y\\\\z\\n\",\"b\":\"2\"}}}", builder.GetText());

            var parser = new JsonReader(null, null);
            parser.ResetAsync().Wait();
            parser.SetBuildTree(true); parser.SetInputMode(3);
            parser.SetInput("{\"value\":[{\"id\":\"/s/1\",\"name\":\"docs\",\"etag\":\"\\\"0x1\\\"\",\"properties\":{\"shareQuota\":5,\"metadata\":{\"k\":\"v\"}}}],\"nextLink\":\"https://h/x?a=1&b=2\"}");
            parser.ParseAsync().Wait();
            parser.SelectPath("/json/value");
            JsonNode share = parser.GetSelectedNode().GetFirstChild();
            // Array elements have an empty name, and the single share has no next sibling.
            Assert.Equal("", share.GetName());
            Assert.Null(share.GetNext());
            var seen = new StringBuilder();
            for (JsonNode n = share.GetFirstChild(); n != null; n = n.GetNext()) seen.Append(n.GetName()).Append('=').Append(n.GetValue()).Append(';');
            // For an object member, GetValue gives the compact JSON of its subtree. For a string
            // member it gives the unescaped text.
            Assert.Equal("id=/s/1;name=docs;etag=\"0x1\";properties={\"shareQuota\":5,\"metadata\":{\"k\":\"v\"}};", seen.ToString());
            // The chain goes from the fourth member (properties), to its second member (metadata),
            // to that member's first key.
            Assert.Equal("k", share.GetFirstChild().GetNext().GetNext().GetNext().GetFirstChild().GetNext().GetFirstChild().GetName());
            Assert.True(parser.TrySelectPathAsync("/json/nextLink").Result);
            // The selected text comes back unescaped, with the & kept literally.
            Assert.Equal("https://h/x?a=1&b=2", parser.GetSelectedText());
        }

        [Fact]
        public void JsonParserGivesRawOrUnquotedTextAndRejectsBadInput()
        {
            // CloudGlacierCore: raw text, it drops null and the quotes itself
            var glacier = new JsonParser(null, null);
            glacier.O(); glacier.S(true);
            // In this mode the values stay as raw JSON text: quotes, the \/ escape and null are
            // all kept as written.
            glacier.vS("{\"code\":\"Bad\\/Req\",\"Marker\":null,\"JobList\":[{},{},{}]}").Wait();
            glacier.vn("/json/code");
            Assert.Equal("\"Bad\\/Req\"", glacier.FU());
            glacier.vn("/json/Marker");
            Assert.Equal("null", glacier.FU());
            glacier.vn("/json/JobList");
            // FT gives the array's element count. An index past the end gives false from vv rather
            // than throwing.
            Assert.Equal(3, glacier.FT());
            Assert.False(glacier.vv("/json/JobList/[4]"));
            // OAuthClient3: unquoted values, the token response walked from the root's first member
            var token = new JsonParser(null, null);
            token.k(); token.S(true); token.r(true);
            token.vS(" {\"access_token\":\"ya29.a\\u0041\",\"expires_in\":3599,\"token_type\":\"Bearer\"}\r\n").Wait();
            token.vn("/");
            var fields = new StringBuilder();
            // The walk runs from the root's first member through its siblings (A, then M). f.cJ()
            // gives each value unquoted.
            for (JsonNode f = token.gbf.A(); f != null; f = f.M()) fields.Append(new ResponseField(f.F(), f.cJ(), false).B()).Append('=').Append(f.cJ()).Append(';');
            Assert.Equal("access_token=ya29.aA;expires_in=3599;token_type=Bearer;", fields.ToString());
            token.vn("/json/token_type");
            Assert.Equal("Bearer", token.FU());
            // In order: a trailing comma, a missing colon, a missing array comma, an unterminated
            // string, a misspelt literal, two top-level values, and empty input. Each must throw.
            foreach (string bad in new[] { "{\"a\":1,}", "{\"a\" 1}", "[1 2]", "{\"a\":\"x}", "{\"a\":tru}", "{} {}", "" })
                Assert.Throws<ApiException>(() => token.vS(bad).Wait());
        }

        [Fact]
        public void XmlBodyWriterWritesComplianceBody()
        {
            var writer = new XmlBodyWriter();
            // D(false) leaves out the XML declaration, which a fresh writer puts first.
            writer.D(false);
            writer.I("BucketComplianceConfiguration");
            writer.E("Status", "enabled");
            Assert.False(writer.ty("disabled"));
            // < and & in element text are written as entity references.
            writer.E("LockTime", "a<b&c");
            writer.B("RetentionDays", 30);
            writer.J("BucketComplianceConfiguration");
            Assert.Equal("<BucketComplianceConfiguration><Status>enabled</Status><LockTime>a&lt;b&amp;c</LockTime><RetentionDays>30</RetentionDays></BucketComplianceConfiguration>", writer.A());
            var declared = new XmlBodyWriter();
            declared.E("LegalHold", "ON");
            Assert.Equal("<?xml version=\"1.0\" encoding=\"UTF-8\"?><LegalHold>ON</LegalHold>", declared.A());
        }

        [Fact]
        public void BatchBodyIsWrittenAndResponsePartsAreRead()
        {
            var batch = new BatchRequest(null, null);
            batch.k(2);
            batch.JB("multipart/mixed");
            for (int i = 0; i < 2; i++)
            {
                batch.cp().Add(batch.cu());
                batch.r(i, "application/http");
                batch.A(i, 4);
                batch.y(i, Encoding.ASCII.GetBytes("DELETE /c/b" + i + " HTTP/1.1\r\nContent-Length: 0\r\n"));
            }
            batch.cs().Wait();
            var type = (HeaderEntry)batch.ce()[0];
            // The boundary is batch_ plus a 36-character GUID made per body, so it is read back
            // rather than predicted.
            Match m = Regex.Match(type.U(), "^multipart/mixed; boundary=(batch_[0-9a-f-]{36})$");
            Assert.True(type.r("content-type") && m.Success);
            string b = m.Groups[1].Value, part = "Content-Type: application/http\r\nContent-Transfer-Encoding: binary\r\n\r\n";
            // Each part is: delimiter line, the part headers, a blank line, then the request bytes
            // and a CRLF. The body ends with the closing --boundary-- line.
            Assert.Equal("--" + b + "\r\n" + part + "DELETE /c/b0 HTTP/1.1\r\nContent-Length: 0\r\n\r\n--" + b + "\r\n" + part +
                "DELETE /c/b1 HTTP/1.1\r\nContent-Length: 0\r\n\r\n--" + b + "--\r\n", batch.cy());

            // the response as BlobClient hands it over: status line, headers, blank line, body
            string body = "--batchresponse_1\r\nContent-Type: application/http\r\nContent-ID: 0\r\n\r\nHTTP/1.1 202 Accepted\r\nx-ms-version: 2023-11-03\r\n\r\n" +
                "--batchresponse_1\r\nContent-Type: application/http\r\nContent-ID: 1\r\n\r\nHTTP/1.1 404 The specified blob does not exist.\r\nx-ms-error-code: BlobNotFound\r\n\r\n--batchresponse_1--";
            var response = new BatchRequest(null, null);
            response.k(256);
            // The input has a status line and headers; the boundary comes from the Content-Type
            // parameter.
            response.JJ(Encoding.ASCII.GetBytes("HTTP/1.1 202 Accepted\r\nContent-Type: multipart/mixed; boundary=batchresponse_1\r\n\r\n" + body));
            response.W().Wait();
            Assert.Equal(2, response.cA());
            // rC gives the part's status line and headers, without the blank line that follows
            // them.
            Assert.Equal("HTTP/1.1 202 Accepted\r\nx-ms-version: 2023-11-03\r\n", response.Jy(0).rC());
            Assert.StartsWith("HTTP/1.1 404 The specified blob does not exist.\r\n", response.Jy(1).rC());
            // no boundary parameter: the first delimiter line gives it
            response.JJ(Encoding.ASCII.GetBytes(body));
            response.W().Wait();
            Assert.Equal(2, response.cA());
            Assert.Equal("HTTP/1.1 404 The specified blob does not exist.\r\nx-ms-error-code: BlobNotFound\r\n", response.Jy(1).rC());
        }

        static string Hmac(string key, string text)
        {
            using (var h = new HMACSHA256(Convert.FromBase64String(key))) return Convert.ToBase64String(h.ComputeHash(Encoding.UTF8.GetBytes(text)));
        }

        [Fact]
        public void SharedKeySignatureCoversCanonicalRequest()
        {
            // The account key is base64. Both the signer and the Hmac helper use its decoded
            // bytes.
            string key = Convert.ToBase64String(Encoding.ASCII.GetBytes("secret-key-bytes"));
            var signer = new SignatureBuilder(null);
            signer.SetCredentials("acct", key);
            signer.SetContentLength(10);
            var query = new NameValueList { new NameValuePair("timeout", "30"), new NameValuePair("comp", "range") };
            var headers = new NameValueList
            {
                new NameValuePair("x-ms-version", "2022-11-02"), new NameValuePair("X-Ms-Write", " update "),
                new NameValuePair("Content-Type", "text/plain"), new NameValuePair("x-ms-date", "Sun, 11 Oct 2009 21:49:13 GMT"),
                new NameValuePair("x-ms-range", "bytes=0-9"), new NameValuePair("Accept", "*/*"),
            };
            var auth = new TextBuffer();
            signer.Sign("PUT", "https://acct.file.core.windows.net/docs/my%20dir/a.txt?comp=range&timeout=30", query, headers, auth);
            // After the verb come the 11 standard header slots of the Shared Key format, and only
            // Content-Length and Content-Type are filled. Then the x-ms- headers follow,
            // lower-cased, sorted and value-trimmed, with Accept left out. Last is the canonical
            // resource, with the path kept percent-encoded and query names sorted.
            string expected = "PUT\n\n\n10\n\ntext/plain\n\n\n\n\n\n\n" +
                "x-ms-date:Sun, 11 Oct 2009 21:49:13 GMT\nx-ms-range:bytes=0-9\nx-ms-version:2022-11-02\nx-ms-write:update\n" +
                "/acct/docs/my%20dir/a.txt\ncomp:range\ntimeout:30";
            Assert.Equal(expected, signer.GetLastStringToSign());
            Assert.Equal("SharedKey acct:" + Hmac(key, expected), auth.x());

            // the length is used once; a request without a date gets x-ms-date
            var bare = new NameValueList();
            // The verb is upper-cased. "comp" and "COMP" merge into one lower-cased name whose
            // values are sorted and comma-joined. Against this URL the resource becomes
            // /acct/acct, because the account is prefixed to a path that already starts with it.
            signer.Sign("get", "http://127.0.0.1:10000/acct", new NameValueList { new NameValuePair("comp", "list"), new NameValuePair("COMP", "a") }, bare, auth);
            var date = (NameValuePair)bare[0];
            Assert.Equal("x-ms-date", date.GetName());
            Assert.True(DateTime.TryParse(date.GetValue(), out _));
            Assert.Equal("GET\n\n\n\n\n\n\n\n\n\n\n\nx-ms-date:" + date.GetValue() + "\n/acct/acct\ncomp:a,list", signer.GetLastStringToSign());
        }

        [Fact]
        public void SasSignatureAndEncodedPaths()
        {
            string key = Convert.ToBase64String(new byte[] { 1, 2, 3, 4 });
            var signer = new SignatureBuilder(null);
            signer.SetCredentials("acct", key);
            var query = new NameValueList { new NameValuePair("sv", "2022-11-02"), new NameValuePair("sp", "r"), new NameValuePair("se", "2030-01-01"), new NameValuePair("sr", "f") };
            var sig = new TextBuffer();
            signer.SignSas("file", "docs/a/b.txt", query, sig);
            // One line per SAS field in fixed order (permissions, start, expiry, resource, then
            // identifier, IP, protocol, version and the response-header fields). Fields the query
            // lacks stay empty; 13 fields give 12 newlines.
            string expected = "r\n\n2030-01-01\n/file/acct/docs/a/b.txt\n\n\n\n2022-11-02\n\n\n\n\n";
            Assert.Equal(expected, signer.GetLastStringToSign());
            Assert.Equal(Hmac(key, expected), sig.x());
            signer.Reset();
            Assert.Equal("", signer.GetLastStringToSign());

            var url = new TextBuffer();
            url.E("https://acct.blob.core.windows.net/c/");
            // Each path character is encoded: space becomes %20, ü becomes its UTF-8 %C3%BC, +
            // becomes %2B and ? becomes %3F. "/" is kept, and AppendEncodedPath keeps doubled
            // slashes.
            SignatureBuilder.F("a b/\u00fc+c?.txt", url);
            SignatureBuilder.AppendEncodedPath("//x", url);
            Assert.Equal("https://acct.blob.core.windows.net/c/a%20b/%C3%BC%2Bc%3F.txt//x", url.x());
        }

        [Fact]
        public void OAuth2ConfigBuildsAuthorizationUrl()
        {
            var client = new OAuthClient2(null, null, null);
            client.F("https://127.0.0.1/o/oauth2/auth", "https://127.0.0.1/token", "https://www.googleapis.com/auth/cloud-platform");
            OAuth2Config config = client.k();
            // k returns the same config object on every call, so settings made on it stick.
            Assert.Same(config, client.k());
            config.SetClientId("id 1"); config.SetRedirectUri("http://localhost:7777/"); config.SetAccessTypeMode(1);
            // Each query value is percent-encoded. Access type mode 1 adds access_type=offline.
            Assert.Equal("https://127.0.0.1/o/oauth2/auth?response_type=code&client_id=id%201&redirect_uri=http%3A%2F%2Flocalhost%3A7777%2F" +
                "&scope=https%3A%2F%2Fwww.googleapis.com%2Fauth%2Fcloud-platform&access_type=offline", config.BuildAuthorizationUrl());
            config.SetAccessTypeMode(2); config.SetScope("files");
            // Mode 2 also puts offline_access at the front of the scope.
            Assert.EndsWith("&scope=offline_access%20files&access_type=offline", config.BuildAuthorizationUrl());
            config.SetExpiresIn(2);
            // Once SetExpiresIn(2) is set, building the URL throws ApiException2.
            Assert.Throws<ApiException2>(() => config.BuildAuthorizationUrl());
        }
    }
}
