using Jalsavo.Sdk.Devices.Business.Entities;
using Jalsavo.Sdk.Devices.Business.Errors;
using Jalsavo.Sdk.Devices.Business.Services.Devices;
using Jalsavo.Sdk.Devices.Business.Services.DevicesCalibration;
using Jalsavo.Sdk.Devices.Business.Services.DevicesScan.Entities;
using Jalsavo.Sdk.Devices.Id.Business.IdInline;
using Jalsavo.Sdk.Devices.Id.Business.Mock;
using Xunit;

namespace Jalsavo.ElementsHub.Tests.Devices;

/// <summary>
/// The rules of the SDK's device, scan, lifecycle and calibration services.
/// </summary>
public sealed class DevicesServicesRulesTests : SdkServices
{
    public DevicesServicesRulesTests()
    {
        // Only the scanner is registered here. Each test registers its own device class, or none.
        _scans.RegisterDeviceScanner<IdInlineMockDeviceScanner>("id-inline");
    }

    private static void AssertError(DeviceException error, string errorCode, ExceptionCategory category) =>
        Assert.Equal((errorCode, category), (error.ErrorCode, error.Category));

    [Fact]
    public async Task UnregisteredDeviceClassIsRefusedOnConnect()
    {
        await _scans.StartScan(new StartScanRequest { DeviceClass = "id-inline" });
        var available = Assert.Single(_devices.GetAvailableDevices());

        // The scan found the device, but no device class is registered for id-inline, so
        // connecting fails with E7 and nothing is listed as connected.
        var error = await Assert.ThrowsAsync<DeviceConnectException>(() => _devices.ConnectDevice(available.Identifier, []));

        AssertError(error, "E7", ExceptionCategory.NotAvailable);
        Assert.Empty(_devices.GetConnectedDevices());
    }

    [Fact]
    public async Task DisconnectingADeviceThatIsNotConnectedIsRefused()
    {
        await _scans.StartScan(new StartScanRequest { DeviceClass = "id-inline" });
        var available = Assert.Single(_devices.GetAvailableDevices());

        // A device that was found but never connected counts as not available for disconnect.
        var error = await Assert.ThrowsAsync<DeviceDisconnectException>(() => _devices.DisconnectDevice(available.Identifier));

        AssertError(error, "E10", ExceptionCategory.NotAvailable);
    }

    [Fact]
    public async Task LifecycleRerunsInitializeButShutsDownOnce()
    {
        _devices.RegisterDeviceClass<IdInlineMockDevice>("id-inline");
        var initialized = 0;
        var shutDown = 0;
        _lifecycle.Initialize += (_, _) => { initialized++; return Task.CompletedTask; };
        _lifecycle.Shutdown += (_, _) => { shutDown++; return Task.CompletedTask; };

        // Initialize runs its handlers on every call, so two calls count two.
        Assert.True(await _lifecycle.InitializeService());
        Assert.True(await _lifecycle.InitializeService());
        Assert.Equal(2, initialized);

        var scan = await _scans.StartScan(new StartScanRequest { DeviceClass = "id-inline" });
        var connected = await _devices.ConnectDevice(Assert.Single(_devices.GetAvailableDevices()).Identifier, []);

        // Shutdown stops the scans and forgets the found devices; connected devices stay listed.
        Assert.True(await _lifecycle.ShutdownService());
        Assert.Empty(_scans.GetActiveScans());
        Assert.Null(_scans.GetScan(scan!.Identifier));
        Assert.Empty(_devices.GetAvailableDevices());
        Assert.Same(connected, Assert.Single(_devices.GetConnectedDevices()));

        // A second shutdown answers false and does not raise Shutdown again.
        Assert.False(await _lifecycle.ShutdownService());
        Assert.Equal(1, shutDown);
    }

    [Fact]
    public async Task RealIdInlineOpensNoCameraHere()
    {
        _devices.RegisterDeviceClass<IdInlineDevice>("id-inline");

        // The mock scanner's device 12345 is no camera the real device can open.
        await _scans.StartScan(new StartScanRequest { DeviceClass = "id-inline" });
        var available = Assert.Single(_devices.GetAvailableDevices());
        var error = await Assert.ThrowsAsync<DeviceConnectException>(() => _devices.ConnectDevice(available.Identifier, []));
        // The failure is operational, not a missing class: the real class is registered but cannot
        // open this device.
        Assert.Equal(ExceptionCategory.Operational, error.Category);
        Assert.Empty(_devices.GetConnectedDevices());
    }

    [Theory]
    [InlineData(1, CalibrationStatus.CalibrationValid)]
    [InlineData(3, CalibrationStatus.CalibrationRecommended)]
    [InlineData(8, CalibrationStatus.CalibrationOverdue)]
    public async Task CalibrationStatusFollowsItsIntervals(int daysAgo, CalibrationStatus expected)
    {
        var calibrations = new DevicesCalibrationService(_configuration);
        var data = new DeviceCalibrationData { DeviceSerialNumber = "12345", DeviceClass = "id-inline" };
        // White becomes recommended after 2 days and overdue after 7, so 1 day ago is valid, 3
        // days recommended and 8 overdue.
        data.RecordCalibration("white", DateTimeOffset.UtcNow.AddDays(-daysAgo), TimeSpan.FromDays(2), TimeSpan.FromDays(7));
        data.RecordCalibration("black", DateTimeOffset.UtcNow.AddDays(-daysAgo));
        await calibrations.SaveCalibrationData(data);

        var status = await calibrations.GetCalibrationStatus("12345", "id-inline");

        Assert.Equal(expected, status!.Calibrations["white"].Status);
        // Without intervals a recorded calibration stays valid.
        Assert.Equal(CalibrationStatus.CalibrationValid, status.Calibrations["black"].Status);
    }
}
