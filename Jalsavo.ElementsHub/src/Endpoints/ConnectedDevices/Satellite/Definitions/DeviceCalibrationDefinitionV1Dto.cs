namespace Jalsavo.ElementsHub.Endpoints.ConnectedDevices.Satellite.Definitions;

/// <summary>
/// A calibration a connected device offers.
/// </summary>
public record DeviceCalibrationDefinitionV1Dto
{
    /// <summary>
    /// The unique key of the calibration.
    /// </summary>
    public required string Identifier { get; init; }

    /// <summary>
    /// A human-readable title of the calibration.
    /// </summary>
    public string? Title { get; init; }

    /// <summary>
    /// A optional human-readable description of the calibration.
    /// </summary>
    public string? Description { get; init; }

    /// <summary>
    /// The category the calibration belongs to.
    /// </summary>
    public string? Category { get; init; }

    /// <summary>
    /// The parameters the calibration accepts.
    /// </summary>
    public IEnumerable<DeviceCommandParameterDefinitionV1Dto>? Parameters { get; init; }
}
