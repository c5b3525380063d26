/*
 * Describes a calibration that a device offers, as listed by GetCalibrations.
 */
namespace Jalsavo.Sdk.Devices.Business.Entities
{
    public class DeviceCalibrationDefinition
    {
        public required string Identifier { get; init; }

        public required string Title { get; init; }

        public string Description { get; init; }

        public string Category { get; init; }

        public TimeSpan? RecommendedInterval { get; init; }

        public TimeSpan? OverdueInterval { get; init; }

        /// <summary>
        /// Defaults to an empty array, so callers can enumerate it without a null check unless null
        /// is set explicitly.
        /// </summary>
        public IEnumerable<DeviceOperationParameterDefinition> Parameters { get; init; } = Array.Empty<DeviceOperationParameterDefinition>();
    }
}
