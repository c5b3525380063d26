using Jalsavo.Sdk.Devices.Business.Services.DevicesScan.Entities;

namespace Jalsavo.Sdk.Devices.Business.Entities;

/// <summary>
///     Defines the contract for scanning and managing available devices, including starting and stopping scans, handling
///     device discovery events, and querying scan status.
/// </summary>
/// <remarks>
///     This service is typically used in scenarios where devices can be dynamically discovered or removed from the
///     environment. All operations are asynchronous and thread-safe. Event handlers allow clients to react to changes in
///     device availability, scan progress, and errors during scanning. Implementations should ensure proper cleanup of
///     resources and handle device connectivity changes gracefully. This service does not guarantee the presence or
///     identity of physical devices; it abstracts device discovery and state monitoring for higher-level operations
///     .
/// </remarks>
public abstract class DeviceScanner : IDeviceScanner
{
    /// <summary>
    /// Empty until the first StartScan call; StopScan leaves the last value in place.
    /// </summary>
    public string ScanIdentifier { get; private set; } = string.Empty;

    protected ScanFilter? ScanFilter { get; private set; }

    public Task<bool> StartScan(string scanIdentifier, ScanFilter? scanFilter)
    {
        // Both values are stored before StartScanProcess runs so the implementation can read them;
        // a second call overwrites them with no check for a running scan.
        ScanIdentifier = scanIdentifier;
        ScanFilter = scanFilter;

        return StartScanProcess();
    }

    /// <summary>
    /// Implementations read ScanIdentifier and ScanFilter as set by StartScan; ScanFilter may be
    /// null.
    /// </summary>
    protected abstract Task<bool> StartScanProcess();

    public Task<bool> StopScan()
    {
        return StopScanProcess();
    }

    protected abstract Task<bool> StopScanProcess();

    // Exposed Events

    public abstract event EventHandler<AvailableDevice>? DeviceFound;

    public abstract event EventHandler<string?>? DeviceLost;

    public abstract event EventHandler? ClearDeviceList;

    public abstract event EventHandler<DeviceScanStatus>? StatusChanged;

    public abstract event EventHandler? ScanTerminated;
}
