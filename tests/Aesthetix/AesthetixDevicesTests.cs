using System.Buffers.Binary;
using System.Runtime.CompilerServices;
using Jalsavo.AppearanceElements.Porters.Business;
using Jalsavo.DataVault.Entities.Business.Measurements;
using Jalsavo.Sdk.Devices.Aesthetix.Business;
using Jalsavo.Sdk.Devices.Aesthetix.Business.Mock;
using Jalsavo.Sdk.Devices.Business.Entities;
using Jalsavo.Sdk.Devices.Business.Errors;
using Jalsavo.Sdk.Devices.Business.Services.Devices;
using Jalsavo.Sdk.Devices.Business.Services.DevicesCommands;
using Jalsavo.Sdk.Devices.Business.Services.DevicesScan.Entities;
using Jalsavo.ElementsHub.Tests.Devices;
using Xunit;

namespace Jalsavo.ElementsHub.Tests.Aesthetix;

/// <summary>
/// The Aesthetix device classes registered with the SDK services as the program joins them.
/// </summary>
public sealed class AesthetixDevicesTests : SdkServices
{
    private const string MockFileName = "aesthetix-mock.rae";

    /// <summary>
    /// The mock file the project ships beside part 001.
    /// </summary>
    private static string ShippedMockFile([CallerFilePath] string sourceFile = "") =>
        Path.GetFullPath(Path.Combine(Path.GetDirectoryName(sourceFile)!, "..", "..",
            "001_JalsavoSdkDevicesAesthetixBusine", "data", MockFileName));

    private async Task<ConnectedDevice> ScanAndConnectMock(bool withMockFile = true)
    {
        if (withMockFile)
        {
            File.Copy(ShippedMockFile(), Path.Combine(_configuration.ServiceSettings.DevicesDataDirectory, MockFileName));
        }

        _scans.RegisterDeviceScanner<AesthetixMockDeviceScanner>("aesthetix");
        _devices.RegisterDeviceClass<AesthetixMockDevice>("aesthetix");

        var scan = await _scans.StartScan(new StartScanRequest { DeviceClass = "aesthetix" });
        AvailableDevice? found = null;
        Assert.True(SpinWait.SpinUntil(() => (found = _devices.GetAvailableDevices().FirstOrDefault()) != null, 10_000));
        await _scans.StopScan(scan.Identifier);

        Assert.Equal("AEX8000000", found!.SerialNumber);
        return await _devices.ConnectDevice(found.Identifier, []);
    }

    [Fact]
    public async Task MockScanConnectsDeviceWithDefinitions()
    {
        var device = await ScanAndConnectMock(withMockFile: false);

        Assert.Same(device, _devices.GetConnectedDevice(device.Identifier));
        Assert.Equal(["updateCalibrationValues", "linearize"], (await device.GetCommands()).Select(c => c.Identifier));
        var trigger = Assert.Single(await device.GetMeasurementTriggers());
        Assert.Equal("measure", trigger.Identifier);
        Assert.Contains(trigger.Parameters, p => p.Key == "metricGroupKeys");
        Assert.Equal(["white", "black", "height"], (await device.GetCalibrations()).Select(c => c.Identifier));
    }

    [Fact]
    public async Task MockMeasurementReturnsTheShippedComponent()
    {
        var device = await ScanAndConnectMock();

        var measurement = await new DevicesCommandsService().ExecuteMeasurement(device, "measure",
            [new DeviceOperationParameter { Key = "metricGroupKeys", Value = new List<object> { "gloss" } }]);

        var (_, shipped) = await new RaeFileImporter().ImportMeasurementsFromByteArray(await File.ReadAllBytesAsync(ShippedMockFile()));
        var expected = shipped.First().Component;
        Assert.Equal("Aesthetix Result", measurement.Name);
        Assert.Equal("AEX8000000", measurement.Source.DeviceIdentifier);
        Assert.Equal(expected.Components.Select(c => c.Name), measurement.Components.Select(c => c.Name));
        Assert.Equal(87.4, Assert.IsType<SingleMeasurementData>(measurement.Components.Single(c => c.Name == "gloss").Data).Value);
        Assert.Equal(expected.Components.Single(c => c.Type == MeasurementTypes.File).Data,
            measurement.Components.Single(c => c.Name == "Hdr_Image").Data, (a, b) => ((FileBinaryData)a).BinaryData.SequenceEqual(((FileBinaryData)b).BinaryData));
    }

    [Theory]
    [InlineData(true, null, "E27")]
    [InlineData(false, "gloss", "E20")]
    public async Task MockMeasurementErrors(bool withMockFile, string? metricGroupKey, string errorCode)
    {
        var device = await ScanAndConnectMock(withMockFile);

        var parameters = metricGroupKey == null ? null : new[] { new DeviceOperationParameter { Key = "metricGroupKeys", Value = new object[] { metricGroupKey } } };
        var exception = await Assert.ThrowsAnyAsync<DeviceException>(() => device.ExecuteMeasurement("measure", parameters));

        Assert.Equal(errorCode, exception.ErrorCode);
    }

    [Fact]
    public async Task MockImageIsPngOfTheDrawnSize()
    {
        var device = await ScanAndConnectMock(withMockFile: false);

        var (image, mimeType) = await new DevicesCommandsService().GetImage(device, "aspec", 50);

        Assert.Equal("image/png", mimeType);
        Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 0x0D, 0x0A, 0x1A, 0x0A }, image![..8]);
        // IHDR: width and height follow the 8-byte signature and the 8-byte chunk header.
        Assert.Equal(2592, BinaryPrimitives.ReadInt32BigEndian(image.AsSpan(16)));
        Assert.Equal(1944, BinaryPrimitives.ReadInt32BigEndian(image.AsSpan(20)));
    }

    [Fact]
    public async Task RealScanEndsWithoutKernel()
    {
        // A HALCON folder is there, the kernel executable is not.
        var halcon = Directory.CreateDirectory(Path.Combine(_configuration.ServiceSettings.ApplicationDirectory, "lib", "halcon"));
        await File.WriteAllTextAsync(Path.Combine(halcon.FullName, "h-id"), "");
        _scans.RegisterDeviceScanner<AesthetixDeviceScanner>("aesthetix");
        _devices.RegisterDeviceClass<AesthetixDevice>("aesthetix");

        var exception = await Assert.ThrowsAsync<DeviceConnectException>(() => _scans.StartScan(new StartScanRequest { DeviceClass = "aesthetix" }));

        Assert.Equal("E19", exception.ErrorCode);
    }
}
