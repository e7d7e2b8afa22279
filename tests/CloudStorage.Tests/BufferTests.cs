using System.Text;
using CloudStorage;
using Xunit;

namespace CloudStorage.Tests
{
    public class BufferTests
    {
        [Fact]
        public void RequestLineAndHeaderCutting()
        {
            var b = new TextBuffer();
            b.E("GET /?code=x HTTP/1.1");
            Assert.True(b.mO("GET ") && b.I(" ", 5) >= 0);
            b.U(4, b.mY(" "));
            Assert.Equal("/?code=x", b.x());
            b.E("Content-Length: 42");
            b.mp(16);
            Assert.Equal(42, b.E());
            b.E("When ");
            b.H(5);
            b.x(" GB.");
            Assert.Equal("When 5 GB.", b.x());
            b.E("a=b&c=d");
            int q = b.mF('&');
            Assert.Equal("c=d", b.mQ(q + 1));
            b.U(0, q);
            Assert.Equal("a=b", b.x());
            b.E("  /folder/ ");
            b.c();
            Assert.True(b.mx("/") && b.mO("/") && !b.mw("/FOLDER/") && b.mm("/FOLDER/"));
            b.E("x/y/z");
            b.p("/", "");
            Assert.Equal("xyz", b.x());
        }

        [Fact]
        public void NumbersAreReadLikeAtoi()
        {
            var b = new TextBuffer();
            b.E(" 202 Accepted");
            Assert.Equal(202, b.E());
            b.E("bytes");
            Assert.Equal(0, b.E());
            b.E("-7x");
            Assert.Equal(-7L, b.k());
        }

        [Fact]
        public void BytesGatherAndEncode()
        {
            // request data arriving in pieces is gathered (O(bytes) appends), bodies are read back as bytes
            var b = new TextBuffer();
            b.O(new byte[] { (byte)'a', 0xFF });
            b.O(new byte[] { (byte)'=' });
            b.v(new byte[] { 1, 2, 3 }, 1);
            Assert.Equal(new byte[] { (byte)'a', 0xFF, (byte)'=', 1 }, b.O());
            Assert.True(ByteSegmentFactory.FZ(b.O()) && !ByteSegmentFactory.FZ(new byte[] { (byte)'a' }));
            b.p(b.O());
            Assert.Equal("a%FF%3D%01", b.x());
            var np = new TextBuffer2();
            np.W("/x/a");
            np.Assign(0, np.LastIndexOf('/') + 1);
            np.Append("b");
            Assert.Equal("/x/b", np.A());
        }

        [Fact]
        public void QuerySplitTrimAndCase()
        {
            var b = new TextBuffer2();
            b.W("https://h/p?x=1&y=2");
            int q = b.th('?');
            Assert.Equal("x=1&y=2", b.tA(q + 1));
            b.W(0, q);
            Assert.Equal("https://h/p", b.A());
            b.W("/a/b/leaf");
            b.x(b.tG('/') + 1);
            Assert.Equal("leaf", b.A());
            b.W("path/not_found/..");
            b.tr('.');
            Assert.Equal("path/not_found/", b.A());
            var a = new TextBuffer();
            a.E("\"v\"");
            a.md('"');
            a.x("[");
            a.F(3);
            Assert.Equal("v[3", a.x());
            b.W("\t C:\\dir \t");
            b.to("\t ");
            b.n("\\", "/");
            Assert.Equal("C:/dir", b.A());
            b.W("File.TXT");
            b.M();
            Assert.True(b.F("file.txt") && b.tt("file") && b.tU(".txt") && b.ty("e.t"));
        }

        [Fact]
        public void Printf_FormatsAsTheEnginesWriteIt()
        {
            var b = new TextBuffer2();
            b.y("bytes=%lld-%lld", new object[] { 0L, 99L });
            b.q(" %s|%5d|%-3s|%04x|%%", new object[] { "a", 42, "b", 255 });
            Assert.Equal("bytes=0-99 a|   42|b  |00ff|%", b.A());
            var a = new TextBuffer();
            a.O("Server Error [%s]", new object[] { "500" });
            a.k(": %s", new object[] { "oops" });
            Assert.Equal("Server Error [500]: oops", a.x());
        }

        [Fact]
        public void UrlEncodingRoundTrips()
        {
            var b = new TextBuffer2();
            b.tx("a b/ü&=~");
            Assert.Equal("a%20b%2F%C3%BC%26%3D~", b.A());
            b.ro();
            Assert.Equal("a b/ü&=~", b.A());
            var a = new TextBuffer();
            a.E("x+y%2");
            a.UrlDecode();
            Assert.Equal("x y%2", a.x());
        }

        [Fact]
        public void ByteBuffer_PacketAndTextMaps()
        {
            var p = new ByteBuffer();
            p.I((byte)0x12);
            p.I(0x1234);
            p.n(new byte[] { 1, 2, 3, 4 }, 1, 3);
            Assert.Equal(new byte[] { 0x12, 0x34, 2, 3 }, p.F());
            Assert.Equal(4, p.L());
            p.F(new byte[] { 9, 8, 7 }, 2);
            Assert.Equal(new byte[] { 9, 8 }, p.F());
            Assert.True(ByteBuffer.U(null, new byte[0]) && !ByteBuffer.U(new byte[] { 1 }, new byte[] { 2 }));
            var body = new ByteBuffer3();
            body.F("{\"n\":\"é\"");
            body.k(5);
            Assert.Equal("{\"n\":\"é\"5", Encoding.UTF8.GetString(body.B()));
            body.O("x");
            Assert.Equal(1, body.D());
        }
    }
}
