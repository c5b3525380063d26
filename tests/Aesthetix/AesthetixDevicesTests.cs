using System.Runtime.CompilerServices;
using Jalsavo.Sdk.Devices.Aesthetix.Business;
using Jalsavo.Sdk.Devices.Aesthetix.Business.Mock;
using Jalsavo.Sdk.Devices.Business.Entities;
using Jalsavo.Sdk.Devices.Business.Errors;
using Jalsavo.Sdk.Devices.Business.Services.Devices;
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
            "Jalsavo.Sdk.Devices.Aesthetix.Business", "data", MockFileName));

    /// <summary>
    /// The mock file is copied before the scanner is registered, so the first scan already sees it.
    /// </summary>
    private async Task<ConnectedDevice> ScanAndConnectMock(bool withMockFile)
    {
        if (withMockFile)
        {
            File.Copy(ShippedMockFile(), Path.Combine(_configuration.ServiceSettings.DevicesDataDirectory, MockFileName));
        }

        _scans.RegisterDeviceScanner<AesthetixMockDeviceScanner>("aesthetix");
        _devices.RegisterDeviceClass<AesthetixMockDevice>("aesthetix");

        var scan = await _scans.StartScan(new StartScanRequest { DeviceClass = "aesthetix" });
        AvailableDevice? found = null;
        // Polls for up to 10 s. The assignment inside the lambda keeps the device seen on the last
        // poll.
        Assert.True(SpinWait.SpinUntil(() => (found = _devices.GetAvailableDevices().FirstOrDefault()) != null, 10_000));
        await _scans.StopScan(scan.Identifier);

        Assert.Equal("AEX8000000", found!.SerialNumber);
        return await _devices.ConnectDevice(found.Identifier, []);
    }

    /// <summary>
    /// With the mock file and no parameters the error is E27. Without the file, asking for the
    /// gloss group gives E20.
    /// </summary>
    [Theory]
    [InlineData(true, null, "E27")]
    [InlineData(false, "gloss", "E20")]
    public async Task MockMeasurementErrors(bool withMockFile, string? metricGroupKey, string errorCode)
    {
        var device = await ScanAndConnectMock(withMockFile);

        // No group key means no parameters at all, rather than an empty list.
        var parameters = metricGroupKey == null ? null : new[] { new DeviceOperationParameter { Key = "metricGroupKeys", Value = new object[] { metricGroupKey } } };
        var exception = await Assert.ThrowsAnyAsync<DeviceException>(() => device.ExecuteMeasurement("measure", parameters));

        Assert.Equal(errorCode, exception.ErrorCode);
    }

    [Fact]
    public async Task RealScanEndsWithoutKernel()
    {
        _scans.RegisterDeviceScanner<AesthetixDeviceScanner>("aesthetix");
        _devices.RegisterDeviceClass<AesthetixDevice>("aesthetix");

        // Without a lib folder the start fails with a plain exception; that scan is not listed either.
        await Assert.ThrowsAsync<DirectoryNotFoundException>(() => _scans.StartScan(new StartScanRequest { DeviceClass = "aesthetix" }));
        // A failed start must not leave a scan behind.
        Assert.Empty(_scans.GetActiveScans());

        // A HALCON folder is there, the kernel executable is not.
        var halcon = Directory.CreateDirectory(Path.Combine(_configuration.ServiceSettings.ApplicationDirectory, "lib", "halcon"));
        await File.WriteAllTextAsync(Path.Combine(halcon.FullName, "h-id"), "");

        // Once the folder exists, the failure becomes a DeviceConnectException with its own error
        // code.
        var exception = await Assert.ThrowsAsync<DeviceConnectException>(() => _scans.StartScan(new StartScanRequest { DeviceClass = "aesthetix" }));

        Assert.Equal("E19", exception.ErrorCode);
        Assert.Empty(_scans.GetActiveScans());
    }
}
