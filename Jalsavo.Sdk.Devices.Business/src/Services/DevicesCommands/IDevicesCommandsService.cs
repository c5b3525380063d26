using System.CodeDom.Compiler;
using Jalsavo.DataVault.Entities.Business.Measurements;
using Jalsavo.Sdk.Devices.Business.Entities;

namespace Jalsavo.Sdk.Devices.Business.Services.DevicesCommands;

/// <summary>
/// Defines the contract for managing device command operations and execution tracking.
/// This service handles the execution of device-specific commands and maintains
/// command execution records for auditing, progress tracking, and result storage.
/// </summary>
[GeneratedCode("AutomaticInterface", "")]
public interface IDevicesCommandsService
{
    /// <summary>
    /// Executes a command on the specified device with optional parameters.
    /// </summary>
    Task ExecuteCommand(Device device, string commandKey, IEnumerable<DeviceOperationParameter>? parameters = null);

    /// <summary>
    /// Executes a measurement on the specified device asynchronously.
    /// </summary>
    Task<MeasurementComponent?> ExecuteMeasurement(Device device, string measurementKey, IEnumerable<DeviceOperationParameter>? parameters = null);

    /// <summary>
    /// Grab Image from the specified device asynchronously.
    /// </summary>
    /// <param name="device">Device that will grab the image if applicable.</param>
    /// <param name="sourceKey">Identifier of the source the image must be grabbed.</param>
    /// <param name="exposureMs">Optional exposure value to try to apply prior grabbing. If none is specified, devicee auto-exposure algorithm must be used.</param>
    /// <returns>Grabbed image along with its mime type.</returns>
    Task<(byte[]? Image, string? MimeType)> GetImage(Device device, string sourceKey, double? exposureMs);
}
