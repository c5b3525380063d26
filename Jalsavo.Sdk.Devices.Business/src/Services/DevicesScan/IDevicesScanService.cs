using System.CodeDom.Compiler;
using Jalsavo.Sdk.Devices.Business.Entities;
using Jalsavo.Sdk.Devices.Business.Services.DevicesScan.Entities;

namespace Jalsavo.Sdk.Devices.Business.Services.DevicesScan;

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
[GeneratedCode("AutomaticInterface", "")]
public interface IDevicesScanService
{
    // *** Common ***

    /// <summary>
    /// Initialize the service by resetting all states and discarding any running operations
    /// </summary>
    Task InitializeService();

    /// <summary>
    /// Shutdown the service by making sure all devices are disposed properly
    /// </summary>
    Task<bool> ShutdownService();

    // *** Device scanning ***

    /// <summary>
    /// Register a device scanner class.
    /// </summary>
    void RegisterDeviceScanner<TScanner>(string className) where TScanner : IDeviceScanner;

    /// <summary>
    ///     Start a scan with a given id that will scan for a specific device class.
    /// </summary>
    /// <param name="request">The scan request parameters.</param>
    Task<ActiveDeviceScan?> StartScan(StartScanRequest request);

    /// <summary>
    ///     Stops an active device scan.
    /// </summary>
    Task<ActiveDeviceScan?> StopScan(string identifier);

    /// <summary>
    ///     Retreive a device scan information.
    /// </summary>
    ActiveDeviceScan? GetScan(string identifier);

    /// <summary>
    ///     Retreive all active device scan information.
    /// </summary>
    List<ActiveDeviceScan> GetActiveScans();

    // *** Device scan object management ***

    /// <summary>
    ///     Set the status of a device scan.
    /// </summary>
    bool ChangeStatus(string identifier, DeviceScanStatus status);

    /// <summary>
    ///     Add an available device to the list of devices found during an active scan.
    /// </summary>
    bool AddFoundDevice(string scanIdentifier, AvailableDevice availableDevice);

    /// <summary>
    ///     Remove an available device to the list of devices found during an active scan.
    /// </summary>
    bool RemoveFoundDevice(string scanIdentifier, string identifier);
}
