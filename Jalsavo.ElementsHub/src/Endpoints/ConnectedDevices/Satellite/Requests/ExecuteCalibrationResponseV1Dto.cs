namespace Jalsavo.ElementsHub.Endpoints.ConnectedDevices.Satellite.Requests;

/// <summary>
/// Result of a calibration run.
/// </summary>
public record ExecuteCalibrationResponseV1Dto
{
    /// <summary>
    /// The identifier of the calibration that ran.
    /// </summary>
    public required string CalibrationKey { get; init; }

    /// <summary>
    /// Whether the calibration succeeded.
    /// </summary>
    public bool Success { get; init; }
}
