/*
 * Checks FileLogger's append and overwrite modes with a unique name in the temp folder, and that a
 * write into a missing folder is swallowed.
 */
using System;
using System.IO;
using Xunit;

public class FileLoggerTests
{
    [Fact]
    public void WriteLog_AppendsOrStartsAnewInTempByDefaultAndIgnoresFailures()
    {
        string logFile = Guid.NewGuid() + ".txt";
        string path = Path.Combine(Path.GetTempPath(), logFile);
        FileLogger.WriteFile("first", logFile, true);
        FileLogger.WriteLog("second", logFile, true, "");
        // Substring(24) drops the 23-character timestamp and the space after it, leaving only the
        // message.
        Assert.Equal(new[] { "first", "second" }, Array.ConvertAll(File.ReadAllLines(path), line => line.Substring(24)));
        FileLogger.WriteLog("third", logFile, false, Path.GetTempPath());
        Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3} third$", File.ReadAllLines(path)[0]);
        Assert.Single(File.ReadAllLines(path));
        File.Delete(path);
        // The folder lies under a deleted file and so cannot exist; the call only has to return
        // without throwing.
        FileLogger.WriteLog("lost", logFile, true, Path.Combine(path, "missing"));
    }
}
