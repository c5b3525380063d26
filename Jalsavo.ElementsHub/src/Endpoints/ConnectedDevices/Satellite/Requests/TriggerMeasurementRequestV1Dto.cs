using System.ComponentModel.DataAnnotations;
using Jalsavo.ElementsHub.Endpoints.ConnectedDevices.Satellite.Definitions;

namespace Jalsavo.ElementsHub.Endpoints.ConnectedDevices.Satellite.Requests;

/// <summary>
/// Request to trigger a measurement on a connected device.
/// </summary>
public record TriggerMeasurementRequestV1Dto
{
    /// <summary>
    /// The identifier of a measurement trigger. To find the triggers, use: GET v1/devices/{deviceId}/measurement-triggers
    /// </summary>
    [Required] public required string MeasurementKey { get; init; }

    /// <summary>
    /// The container format of the result: 0 = RAE binary, 1 = RAE JSON.
    /// </summary>
    public MeasurementContainerFormats ContainerFormat { get; init; }

    /// <summary>
    /// Optional measurement parameters.
    /// </summary>
    public IEnumerable<DeviceOperationParameterV1Dto>? Parameters { get; init; }
}
