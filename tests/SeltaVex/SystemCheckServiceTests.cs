using Jalsavo.SeltaVex.Services.SystemCheck;
using Jalsavo.SeltaVex.Services.SystemCheck.CheckRepository.ConcreteTests;
using Jalsavo.SeltaVex.Services.SystemCheck.Entities;
using Xunit;

namespace Jalsavo.ElementsHub.Tests.SeltaVex;

public class SystemCheckServiceTests
{
    /// <summary>
    /// Runs the checks as GET /v1/system/checks does and compares them with this machine's state.
    /// </summary>
    [Fact]
    public async Task RunChecks_ReportsThisMachinesUsb3AndMemoryState()
    {
        var service = new SystemCheckService();
        var run = service.SpawnSystemCheckRun();
        service.AddCheck(run, typeof(UsbControllerVersion3AvailableCheck), localizedName: "USB 3");
        service.AddCheck(run, typeof(MinimumMemoryCheck), new SystemCheckOptions { Options = { { "minimum", "8" } } },
            "Minimum Memory");
        service.AddCheck(run, typeof(FreeMemoryCheck),
            new SystemCheckOptions { ErrorIsWarning = true, Options = { { "minimum", "2" } } }, "Free Memory");
        var updates = new List<SystemCheckStatus>();

        await service.RunChecks(run, result =>
        {
            if (result.Check.LocalizedName == "Minimum Memory") updates.Add(result.Status);
        });

        // A USB 3 controller is a PCI xHCI controller (class 0C03, interface 30).
        var hasXhci = Directory.Exists("/sys/bus/pci/devices") && Directory.EnumerateDirectories("/sys/bus/pci/devices")
            .Any(device => File.ReadAllText(Path.Combine(device, "class")).StartsWith("0x0c0330"));
        var memInfo = File.ReadLines("/proc/meminfo").Select(line => line.Split(':'))
            .ToDictionary(parts => parts[0], parts => double.Parse(parts[1].Trim().Split(' ')[0]) / (1024 * 1024));
        SystemCheckStatus[] expected =
        [
            hasXhci ? SystemCheckStatus.Passed : SystemCheckStatus.Failed,
            memInfo["MemTotal"] >= 8 ? SystemCheckStatus.Passed : SystemCheckStatus.Failed,
            memInfo["MemAvailable"] >= 2 ? SystemCheckStatus.Passed : SystemCheckStatus.Warning
        ];
        Assert.Equal(expected, run.Results.Select(result => result.Status));
        Assert.Contains($"Available: {memInfo["MemTotal"]:F1} GiB", run.Results[1].Details);
        Assert.Equal([SystemCheckStatus.Initializing, SystemCheckStatus.Initialized, SystemCheckStatus.Running, expected[1]],
            updates);
    }

    [Theory]
    [InlineData("0", false, SystemCheckStatus.Passed)]
    [InlineData("100000", false, SystemCheckStatus.Failed)]
    [InlineData("100000", true, SystemCheckStatus.Warning)]
    public async Task MemoryCheck_ComparesMemoryWithRequiredGiB(string required, bool errorIsWarning,
        SystemCheckStatus expected)
    {
        var check = new FreeMemoryCheck
        {
            Options = new SystemCheckOptions { ErrorIsWarning = errorIsWarning, Options = { { "minimum", required } } }
        };

        var (status, _) = await check.Run();

        Assert.Equal(expected, status);
    }
}
