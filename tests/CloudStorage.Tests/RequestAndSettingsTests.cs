using System.IO;
using CloudStorage;
using Xunit;

namespace CloudStorage.Tests
{
    public class RequestAndSettingsTests
    {
        [Fact]
        public void ConfigRequestsParse()
        {
            var get = new CommandRequest("resourceclientcreatedtime[3]");
            Assert.True(get.F("ResourceClientCreatedTime") && get.H());
            Assert.Equal(3, get.F());
            var set = new CommandRequest("Range=bytes=0-9");
            Assert.False(set.IsGet());
            Assert.Equal("bytes=0-9", set.GetRawValue());
            Assert.Equal(-1, set.GetIndex());
            Assert.True(new CommandRequest("X=True").J() && new CommandRequest("X=1").ToBool() && !new CommandRequest("X=no").J());
            Assert.Equal(64000, new CommandRequest("Max= 64000").L());
            var conn = new CommandRequest("CipherSuites[conn1]=all");
            Assert.Equal("conn1", conn.O());
            var inner = conn.c();
            Assert.True(inner.Is("CipherSuites") && inner.O() == null && inner.U() == "all");
        }

        [Fact]
        public void PathsSplitIntoRootAndRest()
        {
            var root = new TextBuffer();
            var rest = new TextBuffer();
            ComponentSettings.J("/bucket/a/b/", root, rest, true);
            Assert.Equal("bucket|a/b", root.x() + "|" + rest.x());
            ComponentSettings.SplitPath("/docs/a/f", root, rest, false);
            Assert.Equal("/docs/a|f", root.x() + "|" + rest.x());
            ComponentSettings.J("onlyroot", root, rest, true);
            Assert.Equal("onlyroot|", root.x() + "|" + rest.x());
            var core = new ComponentCore(null, null);
            Assert.Equal(0, core.s("X-MS-Date", "x-ms-date"));
            Assert.NotEqual(0, core.s("locked", "unlocked"));
        }
    }
}
