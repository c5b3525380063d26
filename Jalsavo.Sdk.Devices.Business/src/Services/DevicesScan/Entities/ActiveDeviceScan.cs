using System.Collections.Immutable;

using Jalsavo.Sdk.Devices.Business.Entities;


namespace Jalsavo.Sdk.Devices.Business.Services.DevicesScan.Entities;

/// <summary>
/// Represents an active device scan operation for Scan management and tracking
/// </summary>
public record ActiveDeviceScan
{
    /// <summary>
    /// The scan identifier
    /// </summary>
    public string Identifier { get; } = Guid.NewGuid().ToString().Replace("-", "");

    /// <summary>
    /// The device scanner scanning
    /// </summary>
    public required IDeviceScanner DeviceScanner { get; init; }

    /// <summary>
    /// The device scan request filter
    /// </summary>
    public required ScanFilter ScanFilter { get; init; }

    /// <summary>
    /// Gets or sets the current status of the device scan operation.
    /// </summary>
    public DeviceScanStatus Status { get; set; }

    /// <summary>
    /// The list of devices found during the scan operation
    /// </summary>
    public ImmutableList<string> FoundDevices { get; init; } = ImmutableList<string>.Empty;
}
