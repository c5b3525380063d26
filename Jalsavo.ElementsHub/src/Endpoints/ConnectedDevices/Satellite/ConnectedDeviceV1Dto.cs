using Jalsavo.ElementsHub.Business.Entities;

namespace Jalsavo.ElementsHub.Endpoints.ConnectedDevices.Satellite;

/// <summary>
/// Connected device dto.
/// </summary>
public record ConnectedDeviceV1Dto : DeviceV1Dto
{
    /// <summary>
    /// The timestamp when the device was connected, in UTC. Format is ISO 8601.
    /// </summary>
    public string ConnectTime { get; init; } = null!;
}
