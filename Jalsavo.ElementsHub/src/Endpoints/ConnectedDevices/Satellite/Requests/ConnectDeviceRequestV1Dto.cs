using System.ComponentModel.DataAnnotations;
using Jalsavo.ElementsHub.Endpoints.ConnectedDevices.Satellite.Definitions;

namespace Jalsavo.ElementsHub.Endpoints.ConnectedDevices.Satellite.Requests;

/// <summary>
/// Request to connect an available device.
/// </summary>
public record ConnectDeviceRequestV1Dto
{
    /// <summary>
    /// The identifier of an available device. To find available devices, use: GET v1/available-devices
    /// </summary>
    [Required] public required string DeviceIdentifier { get; init; }

    /// <summary>
    /// Optional connect parameters.
    /// </summary>
    public IEnumerable<DeviceOperationParameterV1Dto>? Parameters { get; init; }
}
