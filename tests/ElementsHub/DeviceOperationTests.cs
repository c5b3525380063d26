using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Xunit;

namespace Jalsavo.ElementsHub.Tests.ElementsHub;

/// <summary>
/// Jobs 8 and 10 and the trigger list of job 11: what a connected device offers, and a calibration run.
/// </summary>
public class DeviceOperationTests(ServiceFixture service) : IClassFixture<ServiceFixture>
{
    [Theory]
    [InlineData("aesthetix", "linearize", "measure", "white")]
    [InlineData("id-inline", null, "measure", null)]
    public async Task CommandsTriggersAndCalibrationsListPerDevice(string deviceClass, string? command, string trigger, string? calibration)
    {
        var identifier = await service.ConnectAsync(deviceClass);

        // Each list is checked for one expected identifier, and null means the device offers none
        // of that kind.
        foreach (var (list, expected) in new[] { ("commands", command), ("measurement-triggers", trigger), ("calibrations", calibration) })
        {
            var identifiers = (await service.SendAsync(HttpMethod.Get, $"v1/devices/{identifier}/{list}")).EnumerateArray()
                .Select(d => d.GetProperty("identifier").GetString()).ToList();
            if (expected is null) Assert.Empty(identifiers);
            else Assert.Contains(expected, identifiers);
        }
    }

    [Fact]
    public async Task CalibrationRunsAndItsStatusShowsTheNewTime()
    {
        var identifier = await service.ConnectAsync("aesthetix");
        // One second back, so a calibration stamped in the same second still counts as new.
        var before = DateTimeOffset.UtcNow.AddSeconds(-1);

        var result = await service.SendAsync(HttpMethod.Post, $"v1/devices/{identifier}/calibrations",
            new { calibrationKey = "white", parameters = new[] { new { key = "reflectance", value = 0.42 } } });
        Assert.True(result.GetProperty("success").GetBoolean());

        var status = await service.SendAsync(HttpMethod.Get, $"v1/devices/{identifier}/calibrations/status");
        Assert.Equal("AEX8000000", status.GetProperty("deviceSerialNumber").GetString());
        var calibrations = status.GetProperty("calibrations").EnumerateArray().ToDictionary(c => c.GetProperty("calibrationKey").GetString()!);
        Assert.True(calibrations["white"].GetProperty("lastCalibrationTime").GetDateTimeOffset() >= before);
        // Only white ran, so black has no last time, which comes back as JSON null.
        Assert.Equal(JsonValueKind.Null, calibrations["black"].GetProperty("lastCalibrationTime").ValueKind);
        // The result is stored per device class under the data folder, in a file named by the
        // serial number.
        Assert.True(File.Exists(Path.Combine(service.DataDirectory, "aesthetix", "AEX8000000_calibration.json")));

        using var unknown = await service.Client.PostAsJsonAsync($"v1/devices/{identifier}/calibrations", new { calibrationKey = "noSuchCalibration" });
        await DeviceSteps.AssertErrorAsync(unknown, HttpStatusCode.NotFound, "E28");

        using var notConnected = await service.Client.GetAsync("v1/devices/no-such-device/commands");
        // A device that is not connected answers E5 on its sub-resources too.
        await DeviceSteps.AssertErrorAsync(notConnected, HttpStatusCode.NotFound, "E5");
    }
}
