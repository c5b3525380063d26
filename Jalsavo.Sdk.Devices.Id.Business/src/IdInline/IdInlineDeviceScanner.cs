/*
 * Discovers inline ID cameras and reports each match as an AvailableDevice through the scanner
 * events. A start awaits camera discovery, then walks the discovered list, applying optional
 * case-insensitive substring filters on serial number and IP address. Status moves from Initiated
 * to Scanning. A stop only reports Terminated and raises ScanTerminated.
 */
using Jalsavo.Sdk.Devices.Business.Entities;
using Jalsavo.Sdk.Devices.Business.Services.DevicesScan.Entities;
using Stemmer.Cvb.Driver;
using System;
using System.Threading.Tasks;

namespace Jalsavo.Sdk.Devices.Id.Business.IdInline;

public class IdInlineDeviceScanner : DeviceScanner
{
    /// <summary>
    /// Static, so every scanner instance shares it, and each matching camera overwrites the
    /// previous one.
    /// </summary>
    private static AvailableDevice _availableDevice;

    /// <summary>
    /// The lifecycle argument is accepted but not kept.
    /// </summary>
    public IdInlineDeviceScanner(ILifecycle lifecycle)
    {
    }

    public override event EventHandler<AvailableDevice> DeviceFound;
    public override event EventHandler<string> DeviceLost;
    public override event EventHandler ClearDeviceList;
    public override event EventHandler<DeviceScanStatus> StatusChanged;
    public override event EventHandler ScanTerminated;

    private void UpdateStatus(DeviceScanStatus status) => StatusChanged?.Invoke(this, status);

    protected override async Task<bool> StartScanProcess()
    {
        Console.WriteLine("IdInlineDeviceScanner.StartScanProcess");

        return await StartScanImplementation();
    }

    protected override Task<bool> StopScanProcess()
    {
        UpdateStatus(DeviceScanStatus.Terminated);
        ScanTerminated?.Invoke(this, EventArgs.Empty);
        return Task.FromResult(true);
    }

    private async Task<bool> StartScanImplementation()
    {
        UpdateStatus(DeviceScanStatus.Initiated);
        try
        {
            // Discover cameras
            await IdInlineCommunications.DiscoverCameras();
            // Set only after discovery completes, so a discovery failure leaves the status at
            // Initiated.
            UpdateStatus(DeviceScanStatus.Scanning);
            foreach (DiscoveryInformation info in IdInlineCommunications.DeviceList)
            {
                string serial = info[DiscoveryProperties.DeviceSerialNumber];
                string ip = null;
                // Reading the IP property can throw when the camera does not report it; ip then
                // stays null.
                try
                {
                    ip = info[DiscoveryProperties.DeviceIP];
                }
                catch { /* optional property may not be present */ }

                // Extra filters by partial serial/IP
                string serialFilter = ScanFilter?.SerialNumberFilter;
                string ipFilter = ScanFilter?.IpAddressFilter;
                bool matches = true;
                // Each non-blank filter must match. A null serial or IP fails a set filter. For
                // example, serial "AB1234" passes filter "b12" but fails "x9".
                if (!string.IsNullOrWhiteSpace(serialFilter))
                    matches &= serial?.Contains(serialFilter, StringComparison.OrdinalIgnoreCase) == true;
                if (!string.IsNullOrWhiteSpace(ipFilter))
                    matches &= ip?.Contains(ipFilter, StringComparison.OrdinalIgnoreCase) == true;

                if (matches)
                {
                    // A missing serial is published as "unknown" rather than null.
                    _availableDevice = new AvailableDevice
                    {
                        Discovered = DateTimeOffset.UtcNow,
                        DeviceClass = "id-inline",
                        SerialNumber = serial ?? "unknown",
                        SerialNumbers = Array.Empty<string>()
                    };
                    DeviceFound?.Invoke(this, _availableDevice);
                }
            }
            return true;
        }
        catch (Exception ex)
        {
            // Any exception, from discovery or the loop, ends the scan with false and leaves
            // StatusChanged untouched.
            Console.WriteLine(ex);
            return false;
        }
    }
}
