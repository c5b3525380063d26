using Jalsavo.SeltaVex.Logger;
using Xunit;

namespace Jalsavo.ElementsHub.Tests.SeltaVex;

public class RLogTests
{
    [Fact]
    public void Initialize_WritesEntriesFromMinimumLevelOnToTheNamedLogFile()
    {
        // A fresh directory for each run, removed in the finally block even when an assertion
        // fails.
        var logPath = Path.Combine(Path.GetTempPath(), "seltavex-logs-" + Guid.NewGuid().ToString("N"));
        try
        {
            RLog.Initialize(new RLogOptions
            {
                MinimumLevel = MinimumLevel.Warning, UseConsole = false, LogPath = logPath, LogFilename = "test.log"
            });
            RLog.Info("entry below minimum level");
            RLog.Warning("entry at minimum level");
            RLog.Error("entry above minimum level");
            RLog.Close();

            // LogFilename is the full path: LogPath joined with the file name given.
            Assert.Equal(Path.Combine(logPath, "test.log"), RLog.LogFilename);
            var text = File.ReadAllText(RLog.LogFilename!);
            Assert.DoesNotContain("entry below minimum level", text);
            // Each entry carries its three-letter level before "] " and the message.
            Assert.Contains("WRN] entry at minimum level", text);
            Assert.Contains("ERR] entry above minimum level", text);
        }
        finally
        {
            if (Directory.Exists(logPath)) Directory.Delete(logPath, true);
        }
    }
}
