using CloudStorage;
using Xunit;

namespace CloudStorage.Tests
{
    public class TextBufferTests
    {
        [Fact]
        public void BuildA_AssignAppendAndCutKeepTheRightText()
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
        }
    }
}
