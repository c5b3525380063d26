using System.Net;
using System.Net.Http.Json;
using Xunit;

namespace Jalsavo.ElementsHub.Tests.ElementsHub;

/// <summary>
/// Job 7, connect / disconnect: the device is created from its registered class, connected, listed with its
/// connect time and removed again.
/// </summary>
public class DeviceConnectTests(ServiceFixture service) : IClassFixture<ServiceFixture>
{
    [Theory]
    [MemberData(nameof(DeviceSteps.MockDevices), MemberType = typeof(DeviceSteps))]
    public async Task DeviceConnectsListsReadsAndDisconnects(string deviceClass, string serialNumber)
    {
        var identifier = await service.FindAsync(deviceClass);
        // One second back, so a connect time stamped in the same second still falls in range.
        var before = DateTimeOffset.UtcNow.AddSeconds(-1);

        // Ids are looked up lower-cased, so the upper-case form names the same device throughout.
        var connected = await service.SendAsync(HttpMethod.Post, "v1/devices", new
        {
            deviceIdentifier = identifier.ToUpperInvariant(),
            parameters = new object[] { new { key = "flipX", value = true }, new { key = "metricGroupKeys", value = new[] { "gloss" } } }
        });
        // The answer gives the id in its stored form, not the upper-case form that was sent.
        Assert.Equal(identifier, connected.GetProperty("identifier").GetString());
        Assert.Equal(deviceClass, connected.GetProperty("deviceClass").GetString());

        var listed = Assert.Single((await service.SendAsync(HttpMethod.Get, "v1/devices")).EnumerateArray(),
            d => d.GetProperty("identifier").GetString() == identifier);
        Assert.InRange(DateTimeOffset.Parse(listed.GetProperty("connectTime").GetString()!), before, DateTimeOffset.UtcNow);
        Assert.Equal(serialNumber, await service.Client.GetStringAsync($"v1/devices/{identifier}/serialNumber"));
        using var unknownProperty = await service.Client.GetAsync($"v1/devices/{identifier}/noSuchProperty");
        await DeviceSteps.AssertErrorAsync(unknownProperty, HttpStatusCode.NotFound, "E4");

        // Disconnect answers true, and afterwards the device is unknown with E5.
        Assert.True((await service.SendAsync(HttpMethod.Delete, $"v1/devices/{identifier.ToUpperInvariant()}")).GetBoolean());
        using var gone = await service.Client.GetAsync($"v1/devices/{identifier}");
        await DeviceSteps.AssertErrorAsync(gone, HttpStatusCode.NotFound, "E5");
    }

    [Fact]
    public async Task ConnectingAnUnknownIdAnswersE6()
    {
        // Initialized first, so the only reason left to refuse is the unknown id, answered with E6
        // rather than E3.
        await service.InitializeLifecycleAsync();
        using var response = await service.Client.PostAsJsonAsync("v1/devices", new { deviceIdentifier = "no-such-device" });
        await DeviceSteps.AssertErrorAsync(response, HttpStatusCode.NotFound, "E6");
    }
}
