/*
 * Describes a command or measurement trigger listed by a device.
 */
namespace Jalsavo.Sdk.Devices.Business.Entities
{
    public record DeviceCommandDefinition
    {
        public required string Identifier { get; init; }

        public required string Title { get; init; }

        public required string Category { get; init; }

        /// <summary>
        /// Record equality compares this list by reference, so separately built lists with equal
        /// items compare unequal.
        /// </summary>
        public List<DeviceOperationParameterDefinition> Parameters { get; init; } = new List<DeviceOperationParameterDefinition>();
    }
}
