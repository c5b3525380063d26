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
public interface IDeviceScanner
{
    /// <summary>
    ///     Scan start a scan associated with a scan identifier
    /// </summary>
    /// <param name="scanIdentifier">The scan identifier to retreive.</param>
    /// <param name="scanFilter">The filter that new scans must adopt.</param>
    /// <returns>True if no previous scan is in progress and a new one could be started; otherwise, false.</returns>
    Task<bool> StartScan(string scanIdentifier, ScanFilter? scanFilter);

    /// <summary>
    ///     Attempts to stop an active scan.
    /// </summary>
    /// <returns>True if the scan was successfully stopped; otherwise, false.</returns>
    Task<bool> StopScan();

    /// <summary>
    /// Gets the identifier for the current device scan operation.
    /// </summary>
    string ScanIdentifier { get; }

    // Exposed Events

    event EventHandler<AvailableDevice>? DeviceFound;

    /// <summary>
    /// The payload is a nullable string, so handlers must accept null.
    /// </summary>
    event EventHandler<string?>? DeviceLost;

    /// <summary>
    /// Carries no payload; handlers drop the whole list at once, unlike the one-at-a-time removal
    /// signalled by DeviceLost.
    /// </summary>
    event EventHandler? ClearDeviceList;

    /// <summary>
    /// Carries the new DeviceScanStatus value rather than the previous one.
    /// </summary>
    event EventHandler<DeviceScanStatus>? StatusChanged;

    /// <summary>
    /// Carries no payload; a handler that needs to know which scan ended reads ScanIdentifier on
    /// the scanner.
    /// </summary>
    event EventHandler? ScanTerminated;
}
