using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Xunit;

namespace Jalsavo.ElementsHub.Tests.ElementsHub;

/// <summary>
/// Job 5, device scans: a scan of each mock class reports its device, lists, reads and stops.
/// </summary>
public class DeviceScanTests(ServiceFixture service) : IClassFixture<ServiceFixture>
{
    [Theory]
    [MemberData(nameof(DeviceSteps.MockDevices), MemberType = typeof(DeviceSteps))]
    public async Task ScanReportsItsDeviceListsReadsAndStops(string deviceClass, string serialNumber)
    {
        await service.InitializeLifecycleAsync();
        var scan = await service.SendAsync(HttpMethod.Post, "v1/device-scans", new { deviceClass });
        var scanId = scan.GetProperty("identifier").GetString();
        Assert.Equal(deviceClass, scan.GetProperty("scanFilter").GetProperty("deviceClass").GetString());

        JsonElement listed = default;
        // Devices are reported while the scan runs, so this polls up to 50 times at 100 ms, about
        // 5 seconds, before the assertion below fails.
        for (var i = 0; i < 50; i++)
        {
            listed = (await service.SendAsync(HttpMethod.Get, "v1/device-scans")).EnumerateArray()
                .Single(s => s.GetProperty("identifier").GetString() == scanId);
            if (listed.GetProperty("foundDevices").EnumerateArray().Any(d => d.GetString() == serialNumber)) break;
            await Task.Delay(100);
        }

        Assert.Contains(serialNumber, listed.GetProperty("foundDevices").EnumerateArray().Select(d => d.GetString()));
        Assert.False(string.IsNullOrEmpty(listed.GetProperty("status").GetString()));
        Assert.Equal(scanId, (await service.SendAsync(HttpMethod.Get, $"v1/device-scans/{scanId}")).GetProperty("identifier").GetString());
        var filter = await service.SendAsync(HttpMethod.Get, $"v1/device-scans/{scanId}/scanFilter");
        Assert.Equal(deviceClass, filter.GetProperty("deviceClass").GetString());
        // A found device also shows up among the available devices.
        Assert.Contains((await service.SendAsync(HttpMethod.Get, "v1/available-devices")).EnumerateArray(),
            d => d.GetProperty("serialNumber").GetString() == serialNumber);

        // Stopping a scan removes it, and it then answers E1.
        await service.SendAsync(HttpMethod.Delete, $"v1/device-scans/{scanId}");
        using var stopped = await service.Client.GetAsync($"v1/device-scans/{scanId}");
        await DeviceSteps.AssertErrorAsync(stopped, HttpStatusCode.NotFound, "E1");
    }

    [Fact]
    public async Task UnknownClassScanOrPropertyAnswersItsError()
    {
        await service.InitializeLifecycleAsync();
        using var unknownClass = await service.Client.PostAsJsonAsync("v1/device-scans", new { deviceClass = "no-such-class" });
        // An unregistered device class answers E12, and no scan starts.
        await DeviceSteps.AssertErrorAsync(unknownClass, HttpStatusCode.NotFound, "E12");

        var scanId = (await service.SendAsync(HttpMethod.Post, "v1/device-scans", new { deviceClass = "id-inline" })).GetProperty("identifier").GetString();
        using var unknownProperty = await service.Client.GetAsync($"v1/device-scans/{scanId}/noSuchProperty");
        // A known scan with an unknown property answers E2, while E1 is kept for an unknown scan.
        await DeviceSteps.AssertErrorAsync(unknownProperty, HttpStatusCode.NotFound, "E2");
        // Stopped so the scan does not outlive this test in the service the class shares.
        await service.SendAsync(HttpMethod.Delete, $"v1/device-scans/{scanId}");
    }
}
