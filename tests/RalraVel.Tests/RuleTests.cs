using Xunit;

namespace RalraVel.Tests;

/// <summary>
/// The rules the replies and the log rest on: the reply shapes JSONManager builds, how a reply is
/// judged a failure, and the INI file behind the log and backupinfo.ibi.
/// </summary>
public class RuleTests
{
    [Fact]
    public void DataReply_PutsHeaderBeforeObjectData_OrReversedBeforeArrayData()
    {
        Assert.Equal("{\"command\":\"response\",\"op\":\"GVM\",\"result\":\"1\",\"node\":\"pve\",\"vm\":\"100\",\"data\":{\"name\":\"a/b\",\"n\":7}}",
            JSONManager.PrepareDataToSend("GVM", "pve", "100", null, null, "{\"data\":{\"name\":\"a/b\",\"n\":7}}"));
        // With array data the header keys come out reversed (node, result, op, command), and a
        // null vm adds no key.
        Assert.Equal("{\"node\":\"pve\",\"result\":\"1\",\"op\":\"GLSNOST\",\"command\":\"response\",\"data\":[{\"used\":1}]}",
            JSONManager.PrepareDataToSend("GLSNOST", "pve", null, null, null, "{\"data\":[{\"used\":1}]}"));
        Assert.Equal("{\"command\":\"response\",\"op\":\"BKVM\",\"result\":\"1\",\"node\":\"pve\",\"vm\":\"100\",\"warnings\":[{\"code\":\"1\"},{\"code\":\"3\"}]}",
            JSONManager.PrepareDataToSend("BKVM", "pve", "100", null, null, null, new[] { 1, 3 }));
        // Data that does not parse gives an empty string, not an error reply.
        Assert.Equal("", JSONManager.PrepareDataToSend("GVM", null, null, null, null, "{\"data\":"));
    }

    [Fact]
    public void ErrorAndStatusLines_HaveTheirShapes()
    {
        Assert.Equal("{\"command\":\"response\",\"op\":\"REVM\",\"result\":\"0\",\"error\":\"say \\\"x\\\"\",\"errorcode\":\"20\"}",
            JSONManager.PrepareErrorToSend("REVM", 20, "say \"x\""));
        // Progress is rounded: 42.6 is sent as "43".
        Assert.Equal("{\"command\":\"PROGOP\",\"op\":\"BKVM\",\"status\":\"23\",\"node\":\"pve\",\"progress\":\"43\",\"bytesended\":\"5\",\"bytetosend\":\"9\"}",
            JSONManager.PrepareToSendProgress("BKVM", "pve", null, null, 23, 42.6, 5, 9));
        // With no op and no node there is no status line at all.
        Assert.Null(JSONManager.PrepareToSendStatus(null, null, null, null, 1));
    }

    [Theory]
    [InlineData("", true, 0, null)]
    [InlineData("{bad", true, 0, null)]
    [InlineData("{\"result\":\"0\",\"error\":\"e\",\"errorcode\":\"7\"}", true, 7, "e")]
    [InlineData("{\"result\":\"1\"}", false, 0, null)]
    [InlineData("{\"data\":1}", false, 0, null)]
    public void ReplyIsFailure_WhenEmptyUnparseableOrResultZero(string reply, bool failed, int code, string message)
    {
        Assert.Equal(failed, JSONManager.JsonResultHasError(reply, out int errorCode, out string errorMessage));
        Assert.Equal(code, errorCode);
        Assert.Equal(message, errorMessage);
    }

    [Fact]
    public void IniFile_ReadsWhatItWrote_WithWindowsProfileRules()
    {
        string dir = Directory.CreateTempSubdirectory("ralravel").FullName;
        try
        {
            string file = Path.Combine(dir, "sub", "backupinfo.ibi");
            var ini = new IniFile(file, true);
            ini.IniWriteValue("CONFIG", "Type", "F");
            ini.IniWriteValue("CONFIG", "Last", "1");
            ini.IniWriteValue("001", "Date", "x=[1]\r\nnext è€");
            ini.IniWriteValue("config", "TYPE", "I");
            ini.IniWriteValue("CONFIG", "Empty", "");

            Assert.Equal("I", ini.IniReadValue("Config", "type"));
            Assert.Equal("x=[1] next è€", ini.IniReadValue("001", "Date"));
            Assert.Equal("dflt", ini.IniReadValue("CONFIG", "Missing", "dflt"));
            // A key stored with an empty value reads back as the default.
            Assert.Equal("dflt", ini.IniReadValue("CONFIG", "Empty", "dflt"));
            // Section and key keep their first spelling, because names match case-insensitively.
            // The CRLF became a space, and '=', '[' and ']' are stored as character entities.
            Assert.Equal("[CONFIG]\r\nType=I\r\nLast=1\r\nEmpty=\r\n[001]\r\nDate=x&#61;&#91;1&#93; next è€\r\n",
                File.ReadAllText(file, System.Text.Encoding.Unicode));
            // The file is UTF-16 little-endian with a byte-order mark.
            Assert.Equal(new byte[] { 0xFF, 0xFE }, File.ReadAllBytes(file)[..2]);

            ini.IniWriteValue("CONFIG", "Long", new string('a', 300));
            // Reads are capped at 254 characters, whatever length was written.
            Assert.Equal(254, ini.IniReadValue("CONFIG", "Long").Length);
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }

    [Fact]
    public void Log_AWarningAfterAnError_LeavesTheResultFailure()
    {
        string dir = Directory.CreateTempSubdirectory("ralravel").FullName;
        try
        {
            var log = new Log(dir);
            var status = new IniFile(log.GetFileName, true);
            log.WriteWarning("first");
            Assert.Equal("WithWarnings", status.IniReadValue("Status", "Result", null));
            log.WriteError("3", "failed");
            log.WriteWarning("snapshot not removed");
            // A warning after an error keeps Result at Failure but is still counted, so Warnings
            // is 2.
            Assert.Equal(("Failure", "2"), (status.IniReadValue("Status", "Result", null), status.IniReadValue("Status", "Warnings", null)));
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }
}
