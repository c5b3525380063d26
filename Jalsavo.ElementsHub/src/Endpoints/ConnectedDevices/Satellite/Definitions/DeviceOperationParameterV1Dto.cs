using System.Text.Json;

namespace Jalsavo.ElementsHub.Endpoints.ConnectedDevices.Satellite.Definitions;

/// <summary>
/// A parameter value handed to a device operation (connect, calibration, measurement).
/// </summary>
public record DeviceOperationParameterV1Dto
{
    /// <summary>
    /// The key of the parameter, as listed in the operation's parameter definitions.
    /// </summary>
    /// <example>ExposureTime</example>
    public required string Key { get; init; }

    /// <summary>
    /// The value of the parameter as any JSON value (string, number, bool, array, object).
    /// </summary>
    public JsonElement? Value { get; init; }
}
