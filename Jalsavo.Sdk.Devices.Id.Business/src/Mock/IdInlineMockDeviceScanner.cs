/*
 * Stands in for a real scanner by reporting one fixed id-inline device with serial "12345" each
 * time a scan starts. Start raises StatusChanged with Started and then DeviceFound, stop raises
 * Stopped and then ScanTerminated, and both return completed tasks holding true.
 */
using Jalsavo.Sdk.Devices.Business.Entities;
using Jalsavo.Sdk.Devices.Business.Services.DevicesScan.Entities;
namespace Jalsavo.Sdk.Devices.Id.Business.Mock;

public class IdInlineMockDeviceScanner : DeviceScanner
{
    public IdInlineMockDeviceScanner(ILifecycle lifecycle)
    {
    }

    public override event EventHandler<AvailableDevice>? DeviceFound;
    public override event EventHandler<string>? DeviceLost;
    public override event EventHandler? ClearDeviceList;
    public override event EventHandler<DeviceScanStatus>? StatusChanged;
    public override event EventHandler? ScanTerminated;

    private void UpdateStatus(DeviceScanStatus status) => StatusChanged?.Invoke(this, status);

    // ---- base method implementations ----

    protected override Task<bool> StartScanProcess()
    {
        UpdateStatus(DeviceScanStatus.Started);
        // A new AvailableDevice is built on each start, stamped with the current UTC time, and
        // carries an empty SerialNumbers collection.
        var testDevice = new AvailableDevice
        {
            Discovered = DateTime.UtcNow,
            DeviceClass = "id-inline",
            SerialNumber = "12345",
            SerialNumbers = []
        };

        DeviceFound?.Invoke(this, testDevice);

        return Task.FromResult(true);
    }

    protected override Task<bool> StopScanProcess()
    {
        UpdateStatus(DeviceScanStatus.Stopped);

        ScanTerminated?.Invoke(this, EventArgs.Empty);

        return Task.FromResult(true);
    }
}
