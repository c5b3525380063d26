/*
 * Simulates discovery of a single Aesthetix device. Starting a scan reports Scanning and Found,
 * then after one second raises DeviceFound with a fixed device; stopping reports Stopping and, one
 * second later, Ended. A static flag shared by all scanner instances refuses a second start until
 * a stop clears it, and the mock device created by the scan is kept in a static field.
 */
using Jalsavo.SeltaVex.Helpers;
using Jalsavo.Sdk.Devices.Aesthetix.Business.Errors;
using Jalsavo.Sdk.Devices.Business.Entities;
using Jalsavo.Sdk.Devices.Business.Errors;
using Jalsavo.Sdk.Devices.Business.Services.DevicesScan.Entities;

namespace Jalsavo.Sdk.Devices.Aesthetix.Business.Mock;

public class AesthetixMockDeviceScanner(ILifecycle lifecycle) : DeviceScanner
{
    #region static services

    // Track whether any Aesthetix Kernel has yet to complete scanning
    //
    // If any scan is still running, no new instance is to be created
    private static bool _isScanning;

    private static AesthetixMockDevice _aesthetixInstance;

    #endregion

    #region implementation of DeviceScannerBase

    public override event EventHandler<AvailableDevice> DeviceFound;
    public override event EventHandler<string> DeviceLost;
    public override event EventHandler ClearDeviceList;
    public override event EventHandler<DeviceScanStatus> StatusChanged;
    public override event EventHandler ScanTerminated;

    private DeviceScanStatus _status;

    private void UpdateStatus(DeviceScanStatus status)
    {
        _status = status;
        StatusChanged?.Invoke(this, status);
    }

    protected override Task<bool> StartScanProcess()
    {
        if (_isScanning)
            throw new DeviceScanException(AesthetixErrorCodes.E13UnableToStartMultipleKernelScans,
                "Multiple instances of Aesthetix Kernel scans are not allowed.", ExceptionCategory.TechnicalIssue);

        _isScanning = true;

        // The scan runs in the background without being awaited, so this returns true before
        // DeviceFound is raised. The flag is set first, so a second start during that time is
        // rejected.
        AsyncHelper.RunAndForget(StartScanImplementation());

        return Task.FromResult(true);
    }

    protected override async Task<bool> StopScanProcess()
    {
        try
        {
            return await StopScanImplementation();
        }
        catch (Exception e)
        {
            throw new DeviceScanException(AesthetixErrorCodes.E14ErrorWhileStoppingTheScan,
                "Unable to stop the device scan properly.", e, ExceptionCategory.TechnicalIssue);
        }
        finally
        {
            // The finally block clears the flag and raises ScanTerminated even when stopping
            // fails, so a new scan can start after any completed stop call.
            _isScanning = false;
            ScanTerminated?.Invoke(this, EventArgs.Empty);
        }
    }

    private async Task<bool> StartScanImplementation()
    {
        UpdateStatus(DeviceScanStatus.Scanning);

        // Serial AEX8000000 and class aesthetix are fixed, and the same values are copied into the
        // AvailableDevice reported below.
        _aesthetixInstance = new AesthetixMockDevice(lifecycle)
        {
            DeviceClass = "aesthetix",
            SerialNumber = "AEX8000000",
            SerialNumbers = []
        };

        UpdateStatus(DeviceScanStatus.Found);

        await Task.Delay(1000);

        var device = new AvailableDevice
        {
            Discovered = DateTime.UtcNow,
            DeviceClass = _aesthetixInstance.DeviceClass,
            SerialNumber = _aesthetixInstance.SerialNumber,
            SerialNumbers = [],
        };

        DeviceFound?.Invoke(this, device);

        return true;
    }

    private async Task<bool> StopScanImplementation()
    {
        UpdateStatus(DeviceScanStatus.Stopping);
        await Task.Delay(1000);
        UpdateStatus(DeviceScanStatus.Ended);
        return true;
    }

    #endregion
}
