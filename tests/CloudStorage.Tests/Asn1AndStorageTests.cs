using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using CloudStorage;
using Xunit;

namespace CloudStorage.Tests
{
    public class Asn1AndStorageTests
    {
        /// <summary>
        /// Two hex digits per byte, so "0A1B" gives { 0x0A, 0x1B }; an odd last digit is dropped.
        /// </summary>
        static byte[] Hex(string hex) => Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();
        /// <summary>
        /// Uppercase with no separators, so every expected string below is written that way.
        /// </summary>
        static string Hex(byte[] data) => BitConverter.ToString(data).Replace("-", "");

        static string Der(Action<Asn1Writer> write)
        {
            var writer = new Asn1Writer();
            write(writer);
            return Hex(writer.hn());
        }

        [Fact]
        public void DerWriterEncodesIntegersOidsLengthsAndNesting()
        {
            // DER integers are minimal two's complement: 128 needs a leading 00 because 80 alone
            // would read as negative, and -129 is FF7F.
            Assert.Equal("020100", Der(w => w.jD(0)));
            Assert.Equal("02017F", Der(w => w.jD(127)));
            Assert.Equal("02020080", Der(w => w.jD(128)));
            Assert.Equal("0202FF7F", Der(w => w.jD(-129)));
            Assert.Equal("0203010000", Der(w => w.jD(65536)));
            // The first two arcs share one byte (40*1+2 = 0x2A). 840 = 6*128+72 is written as 86
            // 48, with the high bit set on every byte but the last. That gives 0x0B content bytes
            // in all.
            Assert.Equal("060B2A864886F70D010C0A0102", Der(w => w.jv("1.2.840.113549.1.12.10.1.2")));
            // 40*2+5 = 85 = 0x55.
            Assert.Equal("0603550403", Der(w => w.jv("2.5.4.3")));
            // Only tag and length are compared. 127 fits the short form 7F, 128 needs 81 80, and
            // 300 = 0x012C needs 82 01 2C.
            Assert.Equal("047F", Der(w => w.F(new byte[127], 4)).Substring(0, 4));
            Assert.Equal("048180", Der(w => w.F(new byte[128], 4)).Substring(0, 6));
            Assert.Equal("0482012C", Der(w => w.F(new byte[300], 4)).Substring(0, 8));
            // constructed elements close in order; the outer tag wraps the whole output; BIT STRING gets its pad octet
            Assert.Equal("3109020101A0040402010A", Der(w => { w.jD(1); w.RD(160); w.F(new byte[] { 1, 10 }, 4); w.hF(); w.p(49); }));
            // The outer 30 0A holds 30 03 02 01 05, then 03 03 00 AB CD.
            Assert.Equal("300A3003020105030300ABCD", Der(w => { w.hz(); w.hz(); w.jD(5); w.ok(); w.E(new byte[] { 0xAB, 0xCD }, 3); w.ok(); }));
            // An object identifier needs at least two arcs.
            Assert.Throws<ApiException2>(() => new Asn1Writer().jv("1"));
        }

        /// <summary>
        /// Encode writes nothing; the test only reads through this list.
        /// </summary>
        sealed class ContentInfos : Asn1SequenceOf
        {
            protected internal override Asn1Sequence NewElement() => new Asn1ContentInfo();
            public override void Encode(Asn1Writer writer) { }
        }

        [Fact]
        public void DerReaderChecksTagsLengthsAndKeepsContent()
        {
            var oid = new Asn1ObjectIdentifier();
            // The result is the offset just past the element: 2 header bytes plus 11 content bytes
            // is 13, and the trailing FF is not consumed.
            Assert.Equal(13, oid.ji(Hex("060B2A864886F70D010C0A0102FF"), 0));
            Assert.True(oid.m);
            Assert.Equal("1.2.840.113549.1.12.10.1.2", oid.w);
            var large = new Asn1ObjectIdentifier();
            // Reading starts at offset 1, so the end is 1+5. The bytes 88 37 give 8*128+55 = 1079
            // = 80+999, which yields arc 2 then 999.
            Assert.Equal(1 + 5, large.ji(Hex("00060388370A"), 1));
            Assert.Equal("2.999.10", large.w);
            var wrongTag = new Asn1OctetString();
            // A failed read returns 0 and leaves m false.
            Assert.Equal(0, wrongTag.ji(Hex("020101"), 0));
            Assert.False(wrongTag.m);
            // In turn: a length past the data, the indefinite form 80, no content after a
            // long-form length, and no length at all.
            foreach (string bad in new[] { "040501", "0480", "048101", "04" })
            {
                var cut = new Asn1OctetString();
                Assert.Equal(0, cut.ji(Hex(bad), 0));
                Assert.False(cut.m);
            }
            // ContentInfo { id-data, [0] { OCTET STRING "hi" } } read and written back as it was, trailing bytes left alone
            string contentInfo = "3011" + "06092A864886F70D010701" + "A0040402" + "6869";
            var info = new Asn1ContentInfo();
            Assert.Equal(19, info.ji(Hex(contentInfo + "0500"), 0));
            Assert.True(info.m);
            var writer = new Asn1Writer();
            info.Encode(writer);
            Assert.Equal(contentInfo, Hex(writer.hn()));
            // 0x31 stands where the SEQUENCE tag 0x30 is expected.
            Assert.False(new Asn1ContentInfo().ji(Hex("3105020101"), 0) > 0);
            // SEQUENCE OF reads each element; a bad element fails the list
            var list = new ContentInfos();
            // 30 06 holds two 3-byte elements, 30 01 02 and 30 01 00, so reading ends at 8.
            Assert.Equal(8, list.ji(Hex("3006300102" + "300100"), 0));
            Assert.True(list.m && list.k.Count == 2);
            // The second element carries tag 04, not a SEQUENCE.
            list.ji(Hex("30053001020401"), 0);
            Assert.False(list.m);
        }

        [Fact]
        public void RequestUrlsFollowProviderHostingAndEncoding()
        {
            var generic = new GenericStorageClient(null, null);
            var url = new TextBuffer2();
            generic.D("bkt", "dir/a b+c.txt", url);
            // Space and '+' in the key are percent-encoded, while '/' stays as a path separator.
            Assert.Equal("https://bkt.s3.us-east-1.amazonaws.com/dir/a%20b%2Bc.txt", url.A());
            generic.D("", "", url);
            // With no bucket, the host drops the bucket label.
            Assert.Equal("https://s3.us-east-1.amazonaws.com/", url.A());
            var ibm = new IbmStorageCore(null, null);
            ibm.GetConfigValue(new RequestArgs("Region=eu-de"));
            ibm.GetConfigValue(new RequestArgs("UseSSL=false"));
            ibm.GetConfigValue(new RequestArgs("UseVirtualHosting=False"));
            ibm.D("bkt", "k", url);
            Assert.Equal("http://s3.eu-de.cloud-object-storage.appdomain.cloud/bkt/k", url.A());
            // A setting without '=' reads back; the value comes back as "False", not as it was
            // written.
            Assert.Equal("False", ibm.GetConfigValue(new RequestArgs("UseSSL")));
            var linode = new LinodeStorageCore(null, null);
            linode.D("bkt", "", url);
            Assert.Equal("https://bkt.us-east-1.linodeobjects.com/", url.A());
            linode.cD("append", "");
            linode.cD("prefix", "a b/");
            // A parameter with an empty value appears as its bare name, and a '/' in a value
            // becomes %2F, unlike in the key at 523.
            Assert.Equal("http://h/?append&prefix=a%20b%2F", linode.RequestUrl("http://h/"));
            // names a provider does not serve, and names nobody serves, raise 202
            Assert.Equal(202, Assert.Throws<ApiException2>(() => generic.GetConfigValue(new RequestArgs("StorageClass"))).F());
            Assert.Equal(202, Assert.Throws<ApiException2>(() => linode.GetConfigValue(new RequestArgs("NoSuchSetting=1"))).F());
            var bucket = new TextBuffer2();
            var key = new TextBuffer2();
            ReplaceFlag.S("/bkt/dir/sub/", bucket, key, true);
            // Leading and trailing slashes are dropped from both parts.
            Assert.Equal("bkt|dir/sub", bucket.A() + "|" + key.A());
        }

        /// <summary>A local HTTP endpoint that records each request and answers from a script.</summary>
        sealed class LocalService : IDisposable
        {
            readonly HttpListener listener = new HttpListener();
            public readonly List<string> Requests = new List<string>();
            public readonly List<string> Authorizations = new List<string>();
            public Func<string, (int, string, string)> Answer;
            public readonly string Url;

            public LocalService()
            {
                // HttpListener cannot choose a port itself, so a TcpListener on port 0 gets a free
                // one from the OS and releases it.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                Url = "http://127.0.0.1:" + port;
                // HttpListener prefixes must end with '/'.
                listener.Prefixes.Add(Url + "/");
                listener.Start();
                Task.Run(() =>
                {
                    while (true)
                    {
                        HttpListenerContext context;
                        // GetContext throws once Dispose closes the listener, and that ends this
                        // loop.
                        try { context = listener.GetContext(); } catch { return; }
                        // Answer matches on "METHOD rawurl body". TrimEnd drops the trailing space
                        // when the body is empty.
                        string line = context.Request.HttpMethod + " " + context.Request.RawUrl + " " + new StreamReader(context.Request.InputStream).ReadToEnd();
                        lock (Requests) { Requests.Add(line.TrimEnd()); Authorizations.Add(context.Request.Headers["Authorization"] ?? ""); }
                        (int status, string etag, string body) = Answer(line);
                        context.Response.StatusCode = status;
                        if (etag != null) context.Response.AddHeader("ETag", etag);
                        byte[] data = Encoding.UTF8.GetBytes(body ?? "");
                        context.Response.OutputStream.Write(data, 0, data.Length);
                        context.Response.Close();
                    }
                });
            }

            public void Dispose() => listener.Close();
        }

        const string Ns = " xmlns=\"http://s3.amazonaws.com/doc/2006-03-01/\"";

        [Fact]
        public void ProviderJobsSendSignedS3Requests()
        {
            using (var service = new LocalService())
            {
                service.Answer = line =>
                {
                    // First page: truncated, and it holds the folder key "docs/" itself, which the
                    // expected items at 613 leave out.
                    if (line.StartsWith("GET /bkt/?prefix=docs%2F&delimiter=%2F "))
                        return (200, null, "<ListBucketResult" + Ns + "><IsTruncated>true</IsTruncated><Contents><Key>docs/</Key></Contents><Contents><Key>docs/a.txt</Key><Size>3</Size></Contents></ListBucketResult>");
                    // The next page is expected to start after the last key of the first page.
                    if (line.StartsWith("GET /bkt/?") && line.Contains("marker=docs%2Fa.txt"))
                        return (200, null, "<ListBucketResult" + Ns + "><IsTruncated>false</IsTruncated><CommonPrefixes><Prefix>docs/sub/</Prefix></CommonPrefixes></ListBucketResult>");
                    if (line.StartsWith("HEAD /bkt/docs/new.txt")) return (200, null, "");
                    if (line.StartsWith("GET /nobkt/")) return (404, null, "<Error><Code>NoSuchBucket</Code><Message>The specified bucket does not exist</Message></Error>");
                    if (line.StartsWith("POST /bkt/big?uploads")) return (200, null, "<InitiateMultipartUploadResult" + Ns + "><UploadId>u1</UploadId></InitiateMultipartUploadResult>");
                    // "PUT /bkt/big?partNumber=" is 24 characters, so line[24] is the single-digit
                    // part number, giving "e1" and "e2".
                    if (line.StartsWith("PUT /bkt/big?partNumber=")) return (200, "\"e" + line[24] + "\"", "");
                    return (200, null, "");
                };
                var provider = new IbmStorageProvider(null, null, null);
                provider.GetConfigValue(new RequestArgs("URL=" + service.Url));
                provider.GetConfigValue(new RequestArgs("UseVirtualHosting=false"));
                provider.x("AKID");
                provider.mY("secret");

                provider.TransferFolder("/bkt/docs", false);
                Assert.Equal(new[] { "docs/a.txt", "docs/sub/" }, provider.GetItems().Cast<StorageItem>().Select(i => i.n()));
                Assert.Equal("", provider.c());
                // The credential scope stays us-east-1 even with a custom URL.
                Assert.StartsWith("AWS4-HMAC-SHA256 Credential=AKID/", service.Authorizations[0]);
                Assert.Contains("/us-east-1/s3/aws4_request, SignedHeaders=host;x-amz-content-sha256;x-amz-date, Signature=", service.Authorizations[0]);

                provider.DeleteFile("bkt/docs/a b.txt");
                Assert.Equal("DELETE /bkt/docs/a%20b.txt", service.Requests.Last());
                // HEAD answers 200 for this key, and the create is expected to fail with 608.
                Assert.Equal(608, Assert.Throws<ApiException2>(() => provider.CreateFile("bkt/docs/new.txt", false)).F());
                var failure = Assert.Throws<ApiException2>(() => provider.DeleteFolder("nobkt/x"));
                Assert.Equal(404, failure.F());
                // The message joins the Code and Message elements of the XML error body.
                Assert.Equal("NoSuchBucket: The specified bucket does not exist", failure.Message);

                provider.c("bkt");
                int before = service.Requests.Count;
                byte[] chunk = Encoding.ASCII.GetBytes("abcdef");
                // Only the first 2 bytes go out as part 1, so part numbers are the index plus 1.
                // Completion carries the ETags XML-escaped.
                provider.UploadChunk("big", 0, chunk, 2, false);
                provider.UploadChunk("big", 1, chunk, 6, true);
                Assert.Equal(new[]
                {
                    "POST /bkt/big?uploads",
                    "PUT /bkt/big?partNumber=1&uploadId=u1 ab",
                    "PUT /bkt/big?partNumber=2&uploadId=u1 abcdef",
                    "POST /bkt/big?uploadId=u1 <CompleteMultipartUpload><Part><PartNumber>1</PartNumber><ETag>&quot;e1&quot;</ETag></Part><Part><PartNumber>2</PartNumber><ETag>&quot;e2&quot;</ETag></Part></CompleteMultipartUpload>",
                }, service.Requests.Skip(before));
                Assert.Empty(provider.GetTransfers());
            }
        }
    }
}
