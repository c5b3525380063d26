using System.CodeDom.Compiler;
using Jalsavo.Sdk.Devices.Business.Entities;

namespace Jalsavo.Sdk.Devices.Business.Services.DevicesCalibration;

/// <summary>
/// Defines the contract for managing device calibration operations and data storage.
/// This service handles the execution of device-specific calibration procedures and
/// the persistence of calibration data per device serial number.
/// </summary>
[GeneratedCode("AutomaticInterface", "")]
public interface IDevicesCalibrationService
{
    /// <summary>
    /// Executes a specific calibration procedure for the specified device.
    /// </summary>
    Task ExecuteCalibration(Device device, string calibrationKey, IEnumerable<DeviceOperationParameter>? parameters = null);

    /// <summary>
    /// Saves calibration data for a device to local storage.
    /// Calibration data is stored per device serial number and contains version-specific
    /// calibration information that can be used to restore device calibration state.
    /// </summary>
    /// <param name="calibrationData">Calibration data to save.</param>
    Task SaveCalibrationData(DeviceCalibrationData calibrationData);

    /// <summary>
    /// Loads calibration data for a device from local storage.
    /// </summary>
    /// <param name="deviceSerialNumber">The device serial number to load calibration data for.</param>
    /// <param name="deviceClass">The class ID of the device requesting the calibration data.</param>
    /// <returns>Calibration data for the specified device, or null if no calibration data exists.</returns>
    Task<DeviceCalibrationData?> LoadCalibrationData(string deviceSerialNumber, string deviceClass);

    /// <summary>
    /// Records that a calibration has been performed, potentially updating timestamps and intervals.
    /// </summary>
    /// <param name="deviceSerialNumber">The device serial number.</param>
    /// <param name="deviceClass">The class ID of the device.</param>
    /// <param name="calibrationKey">The key of the calibration that was performed.</param>
    /// <param name="recommendedInterval">Optional recommended interval from server (if provided, stores it as a calibration requirement).</param>
    /// <param name="overdueInterval">Optional overdue interval from server (if provided, stores it as a calibration requirement).</param>
    Task RecordCalibration(string deviceSerialNumber, string deviceClass, string calibrationKey, TimeSpan? recommendedInterval = null, TimeSpan? overdueInterval = null);

    /// <summary>
    /// Gets the calibration status for a device based on local calibration data only.
    /// </summary>
    /// <param name="deviceSerialNumber">The device serial number.</param>
    /// <param name="deviceClass">The class ID of the device.</param>
    /// <returns>Calibration data if exists, null if no calibration data exists.</returns>
    Task<DeviceCalibrationData?> GetCalibrationStatus(string deviceSerialNumber, string deviceClass);
}
