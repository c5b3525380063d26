using System.Net;
using Xunit;

namespace Jalsavo.ElementsHub.Tests.ElementsHub;

/// <summary>
/// Job 6, available devices: found devices list with their details; unknown id or property answer 404.
/// </summary>
public class DeviceAvailableTests(ServiceFixture service) : IClassFixture<ServiceFixture>
{
    [Theory]
    [MemberData(nameof(DeviceSteps.MockDevices), MemberType = typeof(DeviceSteps))]
    public async Task FoundDeviceListsWithItsDetails(string deviceClass, string serialNumber)
    {
        var identifier = await service.FindAsync(deviceClass);

        var listed = Assert.Single((await service.SendAsync(HttpMethod.Get, "v1/available-devices")).EnumerateArray(),
            d => d.GetProperty("identifier").GetString() == identifier);
        Assert.Equal(deviceClass, listed.GetProperty("deviceClass").GetString());
        Assert.True(DateTimeOffset.TryParse(listed.GetProperty("discovered").GetString(), out _));
        // The upper-case id still finds the device, since ids are matched regardless of case.
        var device = await service.SendAsync(HttpMethod.Get, $"v1/available-devices/{identifier.ToUpperInvariant()}");
        Assert.Equal(serialNumber, device.GetProperty("serialNumber").GetString());
        // A single property comes back as plain text, not quoted JSON. SerialNumber with a capital
        // S still finds it.
        Assert.Equal(serialNumber, await service.Client.GetStringAsync($"v1/available-devices/{identifier}/SerialNumber"));
    }

    [Fact]
    public async Task UnknownIdOrPropertyAnswers404()
    {
        var identifier = await service.FindAsync("id-inline");

        using var unknownId = await service.Client.GetAsync("v1/available-devices/no-such-device");
        // E3 is for an unknown device, and E4 for an unknown property of a known device.
        await DeviceSteps.AssertErrorAsync(unknownId, HttpStatusCode.NotFound, "E3");
        using var unknownProperty = await service.Client.GetAsync($"v1/available-devices/{identifier}/noSuchProperty");
        await DeviceSteps.AssertErrorAsync(unknownProperty, HttpStatusCode.NotFound, "E4");
    }
}
