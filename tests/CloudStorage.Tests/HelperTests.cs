/*
 * Unit tests check exact outputs of the library's static helpers and a few stateful objects:
 * string slicing and splitting, byte reads and text encodings, hashing into TextBuffer instances,
 * a request signer, address pattern matching, a cross-thread wait, and Clone on three data types.
 * Each test passes fixed inputs and compares the results with literal expected values, so any
 * change in clamping, formatting or encoding fails an equality check. No state is shared between
 * tests, because each one creates its objects inside its own method.
 */
using System;
using System.Threading;
using CloudStorage;
using nsoftware.async.CloudStorage;
using Xunit;

namespace CloudStorage.Tests
{
    public class HelperTests
    {
        [Fact]
        public void SubstringsAndSplitsClampAndFilter()
        {
            Assert.Equal("bc", ByteSegmentFactory.cc("abcd", 1, 3));
            // An end index far past the four-character input is expected to stop at the string's
            // end rather than throw, and the next case expects an empty string for an index beyond
            // a two-character input.
            Assert.Equal("cd", ByteSegmentFactory.cc("abcd", 2, 99));
            Assert.Equal("", ByteSegmentFactory.cN("ab", 5));
            // Adjacent separators are expected to produce an empty middle entry here, while the
            // next call, given two true flags, expects the padding spaces and the blank piece
            // between the bars to be absent from the result.
            Assert.Equal(new[] { "a", "", "b" }, ByteSegmentFactory.cF("a..b", "."));
            Assert.Equal(new[] { "a", "b" }, ByteSegmentFactory.n(" a | | b ", "|", true, true));
            Assert.Equal("host", ByteSegmentFactory.cJ("host..", new[] { '.' }));
            // Letter case must be ignored by cp but must not be ignored by ValueEquals.
            Assert.True(ByteSegmentFactory.cp("Close", "close") && !ByteSegmentFactory.ValueEquals("A", "a"));
            // Base64Utility.n takes the same four arguments as ByteSegmentFactory.n, and with no
            // padding in the input the two pieces are expected back unchanged.
            Assert.Equal(new[] { "a", "b" }, Base64Utility.n("a|b", "|", true, false));
        }

        [Fact]
        public void BytesNumbersAndEncodings()
        {
            byte[] pkt = { 0xAB, 0xCD, 0x01, 0x00 };
            // The two bytes at offset 0 must combine high byte first: 0xAB * 256 + 0xCD = 0xABCD.
            Assert.Equal(0xABCD, ByteSegmentFactory.I(pkt, 0, 2));
            // A length of 10 from offset 2 runs past the four-byte array, and only the two
            // remaining bytes are expected back.
            Assert.Equal(new byte[] { 0x01, 0x00 }, ByteSegmentFactory.c(pkt, 2, 10));
            // 500 = 1*256 + 15*16 + 4, so the expected text is its lowercase hex form with no
            // padding.
            Assert.Equal("1f4", ByteSegmentFactory.Fj(500));
            Assert.Equal("dTpw", ByteSegmentFactory.I(1, "u:p"));
            Assert.Equal("{\"a\":1}", ByteSegmentFactory.Fn(ByteSegmentFactory.n("eyJhIjoxfQ")));
            Assert.True(ByteSegmentFactory.FY(ByteSegmentFactory.Fv("eyJhIjoxfQ")) && !ByteSegmentFactory.FY(ByteSegmentFactory.Fv("a.b")));
            // Of the four input bytes, the control byte 1 is expected to appear as a dot, while
            // the carriage return and line feed pass through unchanged.
            Assert.Equal("a.\r\n", ByteSegmentFactory.FE(ByteSegmentFactory.v(8, new byte[] { (byte)'a', 1, 13, 10 }, 0, 4, true)));
            // The non-ASCII label must come out in its xn-- Punycode form, and the ASCII label is
            // kept as it is.
            Assert.Equal("xn--bcher-kva.example", ByteSegmentFactory.r("bücher.example"));
            // An unknown charset name must still encode the text so that reading it back as utf-8
            // restores the character, while iso-8859-1 must give the single byte 0xE9.
            Assert.Equal("é", TextCodec.T(TextCodec.M("é", "no-such-charset"), "utf-8"));
            Assert.Equal(new byte[] { 0xE9 }, TextCodec.M("é", "iso-8859-1"));
        }

        [Fact]
        public void GlacierTreeHashAndSigV4Helpers()
        {
            // SHA-256 of "abc", raw into a byte buffer, then hex; hex back to raw
            var data = new TextBuffer();
            data.E("abc");
            var raw = new TextBuffer();
            HeaderUtil.cs(data, raw);
            // The expected count of 32 equals the byte length of a SHA-256 digest.
            Assert.Equal(32, raw.F());
            var hex = new TextBuffer();
            HeaderUtil.M(raw, hex);
            Assert.Equal("ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad", hex.x());
            var back = new TextBuffer();
            HeaderUtil.A(hex, back);
            // Converting the hex back must reproduce the raw bytes exactly, which closes the round
            // trip.
            Assert.Equal(raw.O(), back.O());
            var enc = new TextBuffer();
            // Space, slash and both UTF-8 bytes of ä are all expected to be percent-encoded,
            // including the slash.
            HeaderUtil.p("my vault/ä", enc);
            Assert.Equal("my%20vault%2F%C3%A4", enc.x());
        }

        [Fact]
        public void SigV4SignsTheCanonicalRequest()
        {
            // the documented example of the AWS SigV4 test suite (get-vanilla)
            var signer = new HeaderUtil(null);
            // The first and third strings reappear in the Credential scope of the expected header
            // below.
            signer.S("AKIDEXAMPLE", "wJalrXUtnFEMI/K7MDENG+bPxRfiCYEXAMPLEKEY", "service");
            var headers = new NameValueList { new NameValuePair("X-Amz-Date", "20150830T123600Z") };
            var auth = new TextBuffer();
            // Only the date header is passed in, but the expected SignedHeaders list also holds
            // host, which comes from the URL; the names appear in lowercase and sorted order.
            signer.B(false, "GET", "us-east-1", "https://example.amazonaws.com/", new NameValueList(), headers,
                "e3b0c44298fc1c149afbf4c8996fb92427ae41e4649b934ca495991b7852b855", auth);
            Assert.Equal("AWS4-HMAC-SHA256 Credential=AKIDEXAMPLE/20150830/us-east-1/service/aws4_request, SignedHeaders=host;x-amz-date, "
                + "Signature=5fa00fa31553b73ebf1942676e86291e8372ff2a2260956d9b8aae1d763fbf31", auth.x());
            // O and T are read after signing, and each must begin with the given lines; checking
            // only prefixes leaves the rest of each text unchecked.
            Assert.StartsWith("GET\n/\n\nhost:example.amazonaws.com\nx-amz-date:20150830T123600Z\n", signer.O());
            Assert.StartsWith("AWS4-HMAC-SHA256\n20150830T123600Z\n20150830/us-east-1/service/aws4_request\n", signer.T());
        }

        [Fact]
        public void ClientAddressMatching()
        {
            // An address inside the /8 block is expected to match and one outside it is not; the
            // wildcard pattern must accept an address whose first two parts match it, and an empty
            // pattern matches nothing.
            Assert.True(HostMatcher.D("10.1.2.3", "10.0.0.0/8"));
            Assert.False(HostMatcher.D("11.1.2.3", "10.0.0.0/8"));
            Assert.True(HostMatcher.D("192.168.1.7", "192.168.*"));
            Assert.False(HostMatcher.D("127.0.0.1", ""));
        }

        [Fact]
        public void WaiterWakesBeforeItsTimeout()
        {
            object sync = new object();
            // The helper thread sleeps 100 ms and then calls T on the same object that the main
            // thread passes to K.
            var t = new Thread(() => { Thread.Sleep(100); ThreadWaiter.T(sync); });
            var watch = System.Diagnostics.Stopwatch.StartNew();
            t.Start();
            ThreadWaiter.K(sync, 20000);
            // K is given 20000 ms, so finishing in under 10000 ms shows that the call on the other
            // thread ended the wait early.
            Assert.True(watch.ElapsedMilliseconds < 10000);
            // Joining the helper thread keeps it from outliving the test.
            t.Join();
        }

        [Fact]
        public void ClonesChangeApartFromTheirOriginals()
        {
            var policy = new FourPartText("id", "2024-01-01", "2024-12-31", "r");
            var policyCopy = (FourPartText)policy.Clone();
            // Changing the copy and resetting the original must leave each one unaffected by the
            // other, and Reset is expected to clear the parts to empty strings.
            policyCopy.SetFirstPart("other");
            policy.Reset();
            Assert.Equal(("other", "2024-01-01", "", ""), (policyCopy.GetFirstPart(), policyCopy.GetSecondPart(), policy.GetFirstPart(), policy.GetSecondPart()));

            var summary = new ContentSummary();
            summary.AddTypeQuota(100, "SSD", 40);
            var summaryCopy = (ContentSummary)summary.Clone();
            summary.Reset();
            // Reset on the original must not empty the copy's list, and the copy's entry 0 keeps
            // its name and consumed amount; the 100 argument is not checked.
            summaryCopy.SetCurrentTypeIndex(0);
            Assert.Equal((0, 1, "SSD", 40L), (summary.GetTypeCount(), summaryCopy.GetTypeCount(), summaryCopy.GetCurrentTypeName(), summaryCopy.GetCurrentTypeConsumed()));

            var status = new FileStatus();
            status.SetPathSuffix("a.txt");
            status.SetGroup("staff");
            var statusCopy = (FileStatus)status.Clone();
            statusCopy.SetGroup("other");
            // The original's full path stays empty because only the copy called BuildFullPath,
            // which is expected to join the directory and the suffix.
            statusCopy.BuildFullPath("/dir/");
            Assert.Equal(("staff", "", "other", "/dir/a.txt"), (status.GetGroup(), status.GetFullPath(), statusCopy.GetGroup(), statusCopy.GetFullPath()));
        }
    }
}
