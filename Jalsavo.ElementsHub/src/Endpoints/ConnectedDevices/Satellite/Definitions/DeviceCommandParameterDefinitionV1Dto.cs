using System.ComponentModel;

namespace Jalsavo.ElementsHub.Endpoints.ConnectedDevices.Satellite.Definitions
{
    /// <summary>
    /// Record class, so two definitions with the same Key, Type and Description compare equal. Only
    /// Description may be left out.
    /// </summary>
    public record class DeviceCommandParameterDefinitionV1Dto
    {
        /// <summary>
        /// The unique key of the command parameter.
        /// </summary>
        public required string Key { get; init; }

        /// <summary>
        /// The type of the parameter (e.g. Float).
        /// </summary>
        /// <example>Float</example>
        public required string Type { get; init; }

        /// <summary>
        /// A optional human-readable description of the parameter.
        /// </summary>
        public string? Description { get; init; }
    }
}
