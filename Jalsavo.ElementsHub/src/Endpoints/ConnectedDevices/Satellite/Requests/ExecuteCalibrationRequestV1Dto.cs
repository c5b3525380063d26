using System.ComponentModel.DataAnnotations;
using Jalsavo.ElementsHub.Endpoints.ConnectedDevices.Satellite.Definitions;

namespace Jalsavo.ElementsHub.Endpoints.ConnectedDevices.Satellite.Requests;

/// <summary>
/// Request to run a calibration on a connected device.
/// </summary>
public record ExecuteCalibrationRequestV1Dto
{
    /// <summary>
    /// The identifier of a calibration. To find the calibrations, use: GET v1/devices/{deviceId}/calibrations
    /// </summary>
    [Required] public required string CalibrationKey { get; init; }

    /// <summary>
    /// Optional calibration parameters.
    /// </summary>
    public IEnumerable<DeviceOperationParameterV1Dto>? Parameters { get; init; }
}
