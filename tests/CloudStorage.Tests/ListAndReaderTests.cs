using CloudStorage;
using Xunit;

namespace CloudStorage.Tests
{
    public class ListAndReaderTests
    {
        [Fact]
        public void ContentSummaryKeepsTypeQuotasInOrder()
        {
            var s = new ContentSummary();
            s.AddTypeQuota(100, "SSD", 40);
            s.AddTypeQuota(200, "DISK", 10);
            Assert.Equal(2, s.GetTypeCount());
            s.SetCurrentTypeIndex(1);
            Assert.Equal("DISK", s.GetCurrentTypeName());
            Assert.Equal(200, s.GetCurrentTypeQuota());
            Assert.Equal(10, s.GetCurrentTypeConsumed());
            s.Reset();
            Assert.Equal(0, s.GetTypeCount());
        }

        [Fact]
        public void HeaderLinesSplitWithContinuations()
        {
            // the way the engines read OtherHeaders: CRLF pieces, skip empty, name up to the colon
            var reader = new HeaderReader();
            reader.hN("X-A: 1\r\n\r\nX-B: two\r\n  more\r\n", "\r\n");
            reader.D(true);
            var headers = new NameValueList();
            HeaderEntry2 h = null;
            var line = new TextBuffer();
            while (reader.g())
            {
                line.E(reader.v());
                int colon = line.mF(':');
                if (colon >= 0) { h = new HeaderEntry2(); h.c(line.x(), colon); line.mp(colon + 1); line.c(); h.B(line.x()); headers.Add(h); }
                else if (h != null) { line.c(); h.k(" "); h.k(line.x()); }
            }
            Assert.Equal(2, headers.Count);
            var second = (NameValuePair)headers[1];
            Assert.Equal("X-B", second.F());
            Assert.Equal("two more", second.E());
            var keep = new LineReader();
            keep.F("a,,b,", ",");
            Assert.Equal(new[] { "a", "", "b" }, new[] { keep.k(), keep.k(), keep.k() });
            Assert.False(keep.T());
        }

        [Fact]
        public void ListsInsertReadAndConvert()
        {
            var headers = new NameValueList { "x", "200" };
            headers.RemoveAt(1);
            headers.RemoveAt(0);
            headers.x(":status", 0);
            headers.x("200", 1);
            Assert.Equal(0, headers.IndexOf(":status"));
            var state = new StringList();
            state.O("id");
            state.O(" 12 ");
            state.O("x");
            Assert.Equal(12, state.D(1));
            Assert.Equal(0, state.D(2));
            state.k(0, "/id");
            Assert.Equal("/id", state.F(0));
            var e = new HeaderEntry("Content-Type", "text/plain");
            Assert.True(e.r("content-type") && e.T("CONTENT-TYPE"));
        }
    }
}
