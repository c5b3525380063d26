using Jalsavo.Sdk.Devices.Business.Entities;
using Jalsavo.Sdk.Devices.Business.Errors;
using Jalsavo.Sdk.Devices.Business.Services.Devices;
using Jalsavo.Sdk.Devices.Business.Services.DevicesCalibration;
using Jalsavo.Sdk.Devices.Business.Services.DevicesCommands;
using Jalsavo.Sdk.Devices.Business.Services.DevicesImageStreaming;
using Jalsavo.Sdk.Devices.Business.Services.DevicesScan.Entities;
using Jalsavo.Sdk.Devices.Id.Business.Mock;
using Xunit;

namespace Jalsavo.ElementsHub.Tests.Devices;

/// <summary>
/// The IdInline mock scanner and device registered with the SDK services under "id-inline", as the
/// program joins them.
/// </summary>
public sealed class IdInlineMockDevicesTests : SdkServices
{
    private const string DeviceClass = "id-inline";

    public IdInlineMockDevicesTests()
    {
        _scans.RegisterDeviceScanner<IdInlineMockDeviceScanner>(DeviceClass);
        // Scanner and device class share one class key, so a device the scanner finds can be
        // connected.
        _devices.RegisterDeviceClass<IdInlineMockDevice>(DeviceClass);
    }

    private async Task<AvailableDevice> Scan()
    {
        var scan = await _scans.StartScan(new StartScanRequest { DeviceClass = DeviceClass });
        Assert.Equal(DeviceScanStatus.Started, _scans.GetScan(scan!.Identifier)!.Status);
        // The mock scanner already reports its one device, serial 12345, right after the scan
        // starts.
        Assert.Equal(["12345"], _scans.GetScan(scan.Identifier)!.FoundDevices);
        return Assert.Single(_devices.GetAvailableDevices());
    }

    private async Task<ConnectedDevice> ScanAndConnect() =>
        await _devices.ConnectDevice((await Scan()).Identifier, [new DeviceOperationParameter { Key = "flipX", Value = true }]);

    [Fact]
    public async Task DisconnectDropsTheDevicesImageStreams()
    {
        var device = await ScanAndConnect();
        var streaming = new DevicesImageStreamingService(_devices);

        streaming.StartStream(device.Identifier, "main");
        await _devices.DisconnectDevice(device.Identifier);
        // A device's streams end with its disconnect, seen by the streaming service through the
        // devices service it was built on.
        Assert.Empty(streaming.GetAllStreams());
    }

    [Fact]
    public async Task CalibrationTheDeviceDoesNotDefineIsRefused()
    {
        var device = await ScanAndConnect();
        var calibrations = new DevicesCalibrationService(_configuration);

        // The IdInline devices define no calibrations, so running one is refused before it starts.
        Assert.Empty(await device.GetCalibrations());
        var error = await Assert.ThrowsAsync<DeviceCalibrationException>(() => calibrations.ExecuteCalibration(device, "tare"));
        Assert.Equal(("E28", ExceptionCategory.NotAvailable), (error.ErrorCode, error.Category));
    }

    [Fact]
    public async Task ExecuteCommandRunsOnTheDevice()
    {
        var device = await ScanAndConnect();
        var commands = new DevicesCommandsService();

        // Any command name runs on the mock device without error.
        await commands.ExecuteCommand(device, "anything", [new DeviceOperationParameter { Key = "value", Value = 1 }]);

        var available = _devices.GetAvailableDevice(device.Identifier)!;
        // Commands need a connected device, so the same device taken as an available device is
        // refused with E11.
        var error = await Assert.ThrowsAsync<DeviceConnectException>(() => commands.ExecuteCommand(available, "anything"));
        Assert.Equal(("E11", ExceptionCategory.NotAllowed), (error.ErrorCode, error.Category));
    }
}
