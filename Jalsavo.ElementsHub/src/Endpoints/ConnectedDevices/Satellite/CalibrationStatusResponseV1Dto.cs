using System.Runtime.CompilerServices;

namespace Jalsavo.ElementsHub.Endpoints.ConnectedDevices.Satellite;

/// <summary>
/// Response DTO for device calibration status endpoint.
/// </summary>
public record CalibrationStatusResponseV1Dto
{
    /// <summary>
    /// Gets the device ID.
    /// </summary>
    public required string DeviceId { get; init; }
    
    /// <summary>
    /// Gets the device serial number.
    /// </summary>
    public required string DeviceSerialNumber { get; init; }

    /// <summary>
    /// Gets the list of calibration information with status.
    /// </summary>
    public required List<CalibrationInfoV1Dto> Calibrations { get; init; }
}
