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
            Assert.Equal("cd", ByteSegmentFactory.cc("abcd", 2, 99));
            Assert.Equal("", ByteSegmentFactory.cN("ab", 5));
            Assert.Equal(new[] { "a", "", "b" }, ByteSegmentFactory.cF("a..b", "."));
            Assert.Equal(new[] { "a", "b" }, ByteSegmentFactory.n(" a | | b ", "|", true, true));
            Assert.Equal("host", ByteSegmentFactory.cJ("host..", new[] { '.' }));
            Assert.True(ByteSegmentFactory.cp("Close", "close") && !ByteSegmentFactory.ValueEquals("A", "a"));
            Assert.Equal(new[] { "a", "b" }, Base64Utility.n("a|b", "|", true, false));
        }

        [Fact]
        public void BytesNumbersAndEncodings()
        {
            byte[] pkt = { 0xAB, 0xCD, 0x01, 0x00 };
            Assert.Equal(0xABCD, ByteSegmentFactory.I(pkt, 0, 2));
            Assert.Equal(new byte[] { 0x01, 0x00 }, ByteSegmentFactory.c(pkt, 2, 10));
            Assert.Equal("1f4", ByteSegmentFactory.Fj(500));
            Assert.Equal("dTpw", ByteSegmentFactory.I(1, "u:p"));
            Assert.Equal("{\"a\":1}", ByteSegmentFactory.Fn(ByteSegmentFactory.n("eyJhIjoxfQ")));
            Assert.True(ByteSegmentFactory.FY(ByteSegmentFactory.Fv("eyJhIjoxfQ")) && !ByteSegmentFactory.FY(ByteSegmentFactory.Fv("a.b")));
            Assert.Equal("a.\r\n", ByteSegmentFactory.FE(ByteSegmentFactory.v(8, new byte[] { (byte)'a', 1, 13, 10 }, 0, 4, true)));
            Assert.Equal("xn--bcher-kva.example", ByteSegmentFactory.r("bücher.example"));
            Assert.Equal("é", TextCodec.T(TextCodec.M("é", "no-such-charset"), "utf-8"));
            Assert.Equal(new byte[] { 0xE9 }, TextCodec.M("é", "iso-8859-1"));
        }

        [Fact]
        public void ClientAddressMatching()
        {
            Assert.True(HostMatcher.D("10.1.2.3", "10.0.0.0/8"));
            Assert.False(HostMatcher.D("11.1.2.3", "10.0.0.0/8"));
            Assert.True(HostMatcher.D("192.168.1.7", "192.168.*"));
            Assert.False(HostMatcher.D("127.0.0.1", ""));
        }

        [Fact]
        public void WaiterWakesBeforeItsTimeout()
        {
            object sync = new object();
            var t = new Thread(() => { Thread.Sleep(100); ThreadWaiter.T(sync); });
            var watch = System.Diagnostics.Stopwatch.StartNew();
            t.Start();
            ThreadWaiter.K(sync, 20000);
            Assert.True(watch.ElapsedMilliseconds < 10000);
            t.Join();
        }

        [Fact]
        public void ErrorsKeepTheirCodeAndCause()
        {
            var inner = new ApiException(603, "denied");
            Assert.Equal(603, new ApiException(inner).c());
            Assert.Equal(0, new ApiException(new InvalidOperationException("x")).GetCode());
            var wrapped = new ApiException(new System.IO.IOException("reset"), 301, "Send failed");
            Assert.Equal("Send failed (reset)", ApiException.x(wrapped));
            var pub = new CloudStorageException(inner, "GoogleDrive");
            Assert.Equal("denied", pub.Message);
            Assert.Same(inner, pub.InnerException);
            Assert.Equal(202, ApiException2.J(new ApiException2(202, "bad")));
        }

        [Fact]
        public void LicenceLookupMakesNoKey()
        {
            int state = -1;
            Assert.Null(LicenseKeyLookup.B(42, typeof(HelperTests), ref state));
            Assert.Contains("No license key found.", LicenseKeyLookup.GetLicenseInfo(42, typeof(HelperTests), null, ""));
            Assert.Null(new LicenseBlob(null).LicenseKey);
            Assert.Equal("ABC", new LicenseBlob(System.Text.Encoding.Default.GetBytes("ABC\0")).LicenseKey);
        }
    }
}
