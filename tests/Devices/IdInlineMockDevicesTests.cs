using System.Buffers.Binary;
using Jalsavo.DataVault.Entities.Business.Measurements;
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
        _devices.RegisterDeviceClass<IdInlineMockDevice>(DeviceClass);
    }

    private async Task<AvailableDevice> Scan()
    {
        var scan = await _scans.StartScan(new StartScanRequest { DeviceClass = DeviceClass });
        Assert.Equal(DeviceScanStatus.Started, _scans.GetScan(scan!.Identifier)!.Status);
        Assert.Equal(["12345"], _scans.GetScan(scan.Identifier)!.FoundDevices);
        return Assert.Single(_devices.GetAvailableDevices());
    }

    private async Task<ConnectedDevice> ScanAndConnect() =>
        await _devices.ConnectDevice((await Scan()).Identifier, [new DeviceOperationParameter { Key = "flipX", Value = true }]);

    [Fact]
    public async Task ScanFindsDeviceThatConnectsWithTriggers()
    {
        var available = await Scan();
        Assert.Equal(DeviceClass, available.DeviceClass);
        Assert.Equal("12345", available.SerialNumber);

        var device = await _devices.ConnectDevice(available.Identifier, []);

        Assert.IsType<IdInlineMockDevice>(device);
        Assert.Same(device, _devices.GetConnectedDevice(available.Identifier));
        Assert.Same(device, await _devices.ConnectDevice(available.Identifier, []));
        Assert.Equal(["12345"], device.SerialNumbers);
        var triggers = (await device.GetMeasurementTriggers()).ToList();
        Assert.Equal(["tare", "measure"], triggers.Select(t => t.Identifier));
        Assert.Equal(["align", "expose", "includeAttachments"], triggers[1].Parameters.Select(p => p.Key));
        Assert.All(triggers[1].Parameters, p => Assert.Equal(DeviceOperationParameterTypes.Boolean, p.Type));
    }

    [Fact]
    public async Task MeasureReturnsTheMockValues()
    {
        var device = await ScanAndConnect();

        var measurement = await new DevicesCommandsService().ExecuteMeasurement(device, "measure", [new DeviceOperationParameter { Key = "align", Value = false }]);

        Assert.Equal(MeasurementTypes.Container, measurement!.Type);
        var components = measurement.Components.ToDictionary(c => c.Name);
        Assert.Equal("image", ((FileBinaryData)components["image.id"].Data).FileIdentifier);
        Assert.Equal([0x89, (byte)'P', (byte)'N', (byte)'G'], ((FileBinaryData)components["image.id"].Data).BinaryData!.Take(4));
        Assert.Equal(0.90, ((SingleMeasurementData)components["haze.id:avg"].Data).Value);
        Assert.Equal(0.50, ((SingleMeasurementData)components["sharpness.id:avg"].Data).Value);
        Assert.Equal(0.20, ((SingleMeasurementData)components["clarity.id:avg"].Data).Value);
        Assert.Equal(42.00, ((SingleMeasurementData)components["waviness.id:avg"].Data).Value);
        Assert.Equal(0.40, ((SingleMeasurementData)components["transmission.id:avg"].Data).Value);
        Assert.Equal(MeasurementTypes.Collection, components["roi.rect.id.haze"].Type);
        Assert.Equal([0.90, 0.92, 0.96, 0.97], (double[])((SingleMeasurementData)components["roi.rect.id.haze"].Data).Value);
    }

    private static void AssertBmp(byte[] image, string mimeType)
    {
        Assert.Equal("image/Bmp", mimeType);
        Assert.Equal("BM"u8.ToArray(), image.Take(2));
        Assert.Equal(1280, BinaryPrimitives.ReadInt32LittleEndian(image.AsSpan(18)));
        Assert.Equal(1024, BinaryPrimitives.ReadInt32LittleEndian(image.AsSpan(22)));
    }

    [Fact]
    public async Task ImageIsBmpOfTheDrawnSize()
    {
        var device = await ScanAndConnect();

        var (image, mimeType) = await new DevicesCommandsService().GetImage(device, "main", null);

        AssertBmp(image!, mimeType!);
    }

    [Fact]
    public async Task ImageStreamStartsConfiguresStreamsAndStops()
    {
        var device = await ScanAndConnect();
        var streaming = new DevicesImageStreamingService(_devices);

        var stream = streaming.StartStream(device.Identifier, "main");
        Assert.Equal("image/png", stream.MimeType);
        Assert.Same(stream, streaming.ConfigureStream(device.Identifier, "main", 20, 0.5, "image/bmp", 0.9));
        Assert.Equal((20, 0.5, "image/bmp", 0.9), (stream.ExposureTimeMilliseconds, stream.ScaleFactor, stream.MimeType, stream.Quality));

        var (snapshot, snapshotMime) = await streaming.GetSnapshot(device.Identifier, "main");
        AssertBmp(snapshot!, snapshotMime!);
        Assert.Same(snapshot, stream.LastImageData);

        using var cancellation = new CancellationTokenSource();
        var frames = 0;
        await foreach (var (image, mimeType, timestamp) in streaming.StreamImages(device.Identifier, "main", cancellation.Token))
        {
            AssertBmp(image!, mimeType!);
            if (++frames == 2)
            {
                break;
            }
        }

        Assert.True(streaming.StopStream(device.Identifier, "main"));
        Assert.False(streaming.StopStream(device.Identifier, "main"));
        var error = Assert.Throws<DeviceImageException>(() => streaming.ConfigureStream(device.Identifier, "main", 10));
        Assert.Equal("E37", error.ErrorCode);

        // A disconnect drops the streams the device still has.
        streaming.StartStream(device.Identifier, "other");
        await _devices.DisconnectDevice(device.Identifier);
        Assert.Empty(streaming.GetAllStreams());
    }

    [Fact]
    public async Task CalibrationIsRecordedAndReadBackFromTheDataDirectory()
    {
        var device = await ScanAndConnect();
        var calibrations = new DevicesCalibrationService(_configuration);

        // The IdInline devices define no calibrations, so running one is refused before it starts.
        Assert.Empty(await device.GetCalibrations());
        var error = await Assert.ThrowsAsync<DeviceCalibrationException>(() => calibrations.ExecuteCalibration(device, "tare"));
        Assert.Equal(("E28", ExceptionCategory.NotAvailable), (error.ErrorCode, error.Category));
        Assert.Null(await calibrations.GetCalibrationStatus(device.SerialNumber, device.DeviceClass));

        await calibrations.RecordCalibration(device.SerialNumber, device.DeviceClass, "white", TimeSpan.FromDays(2), TimeSpan.FromDays(7));

        Assert.True(File.Exists(Path.Combine(_root, "data", DeviceClass, "12345_calibration.json")));
        var status = await calibrations.GetCalibrationStatus(device.SerialNumber, device.DeviceClass);
        var white = Assert.Single(status!.Calibrations).Value;
        Assert.Equal(CalibrationStatus.CalibrationValid, white.Status);
        Assert.Equal(TimeSpan.FromDays(7), white.OverdueInterval);
    }

    [Fact]
    public async Task ExecuteCommandRunsOnTheDevice()
    {
        var device = await ScanAndConnect();
        var commands = new DevicesCommandsService();

        await commands.ExecuteCommand(device, "anything", [new DeviceOperationParameter { Key = "value", Value = 1 }]);

        var available = _devices.GetAvailableDevice(device.Identifier)!;
        var error = await Assert.ThrowsAsync<DeviceConnectException>(() => commands.ExecuteCommand(available, "anything"));
        Assert.Equal(("E11", ExceptionCategory.NotAllowed), (error.ErrorCode, error.Category));
    }

    [Fact]
    public async Task DisconnectRemovesTheConnectedDevice()
    {
        var device = await ScanAndConnect();
        string? disconnected = null;
        _devices.DeviceDisconnected += (_, identifier) => disconnected = identifier;

        Assert.True(await _devices.DisconnectDevice(device.Identifier));

        Assert.Equal(device.Identifier, disconnected);
        Assert.Empty(_devices.GetConnectedDevices());
        Assert.NotNull(_devices.GetAvailableDevice(device.Identifier));
    }
}
