using Xunit;

namespace Jalsavo.ElementsHub.Tests.ElementsHub;

/// <summary>
/// The start job: the program listens, logs to the console and to its log file, and stops cleanly
/// on Ctrl+C.
/// </summary>
public class ServiceStartTests
{
    [Fact]
    public async Task StartsLogsToConsoleAndFileAndStopsCleanlyOnCtrlC()
    {
        var service = new ServiceFixture();
        try
        {
            await service.InitializeAsync();

            Assert.Contains("Initialization completed, starting server...", service.Output);
            var logFile = Assert.Single(Directory.GetFiles(service.AppDataDirectory, "*-elementshub.log", SearchOption.AllDirectories));

            Assert.Equal(0, await service.StopAsync());
            Assert.Contains("ElementsHub stopped.", service.Output);
            var logText = await File.ReadAllTextAsync(logFile);
            Assert.Contains("Initialization completed, starting server...", logText);
            Assert.Contains("ElementsHub stopped.", logText);
        }
        finally
        {
            await service.DisposeAsync();
        }
    }
}
