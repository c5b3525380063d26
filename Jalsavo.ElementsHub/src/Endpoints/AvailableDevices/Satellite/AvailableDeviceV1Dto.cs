using Jalsavo.ElementsHub.Business.Entities;
using System.Text.Json.Serialization;


namespace Jalsavo.ElementsHub.Endpoints.AvailableDevices.Satellite
{
    /// <summary>
    /// Available device dto.
    /// </summary>
    public record class AvailableDeviceV1Dto : DeviceV1Dto
    {
        /// <summary>
        /// The timestamp when the device was discovered.
        /// </summary>
        /// Consists of a date and a time. Format is ISO 8601.
        public string Discovered { get; init; } = null!;
    }
}
