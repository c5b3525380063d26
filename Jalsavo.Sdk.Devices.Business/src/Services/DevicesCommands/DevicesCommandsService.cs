using AutomaticInterface;

using Jalsavo.DataVault.Entities.Business.Measurements;
using Jalsavo.Sdk.Devices.Business.Entities;

namespace Jalsavo.Sdk.Devices.Business.Services.DevicesCommands;

/// <summary>
/// Service for executing commands and measurements on devices
/// </summary>
[GenerateAutomaticInterface]
public class DevicesCommandsService : IDevicesCommandsService
{
    /// <inheritdoc/>
    public Task ExecuteCommand(
        Device device,
        string commandKey,
        IEnumerable<DeviceOperationParameter>? parameters = null)
        => device.ExecuteCommand(commandKey, parameters);

    /// <inheritdoc/>
    public Task<MeasurementComponent> ExecuteMeasurement(
        Device device,
        string measurementKey,
        IEnumerable<DeviceOperationParameter>? parameters = null)
        => device.ExecuteMeasurement(measurementKey, parameters);

    /// <inheritdoc/>
    public Task<(byte[] Image, string MimeType)> GetImage(Device device, string sourceKey, double? exposureMs)
        => device.GetImage(sourceKey, exposureMs, 1);
}
