namespace Jalsavo.ElementsHub.Endpoints.ConnectedDevices.Satellite.Definitions;

/// <summary>
/// A command or measurement trigger a connected device offers.
/// </summary>
public record DeviceCommandDefinitionV1Dto
{
    /// <summary>
    /// The unique key of the command.
    /// </summary>
    public required string Identifier { get; init; }

    /// <summary>
    /// A human-readable title of the command.
    /// </summary>
    public string? Title { get; init; }

    /// <summary>
    /// The parameters the command accepts.
    /// </summary>
    public IEnumerable<DeviceCommandParameterDefinitionV1Dto>? Parameters { get; init; }
}
