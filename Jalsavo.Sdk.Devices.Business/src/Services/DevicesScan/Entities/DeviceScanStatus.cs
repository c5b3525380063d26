namespace Jalsavo.Sdk.Devices.Business.Services.DevicesScan.Entities;

/// <summary>
/// Represents the current status of a device scan process.
/// </summary>
public enum DeviceScanStatus
{
    /// <summary>
    /// No scan or number of errors preventing the current scan from being performed.
    /// </summary>
    Idle,

    /// <summary>
    /// Initializing and preparing for scanning operation until device is ready to start scanning.
    /// </summary>
    WarmingUp,

    /// <summary>
    /// Actively scanning for devices currently.
    /// </summary>
    Scanning,

    /// <summary>
    /// Scan process failed completely or interrupted with too many errors.
    /// </summary>
    Failed,

    /// <summary>
    /// In the process of stopping the current scan.
    /// </summary>
    Stopping,

    /// <summary>
    /// Scan completed successfully and results are available.
    /// </summary>
    Stopped,

    /// <summary>
    /// The scan is being started.
    /// </summary>
    Starting,

    /// <summary>
    /// The scanner is stopping the running scan.
    /// </summary>
    StoppingScan,

    /// <summary>
    /// A device was found.
    /// </summary>
    Found,

    /// <summary>
    /// The scan ended.
    /// </summary>
    Ended,

    /// <summary>
    /// The scan was initiated and discovery is running.
    /// </summary>
    Initiated,

    /// <summary>
    /// The scan was terminated.
    /// </summary>
    Terminated,

    /// <summary>
    /// The scan has started.
    /// </summary>
    Started,
}
