/*
 * Runs device calibrations and keeps a per-device record of when each calibration was last done,
 * stored as indented camel-case JSON. ExecuteCalibration checks the key against the device's own
 * definitions, runs the calibration, then calls RecordCalibration. RecordCalibration loads the
 * existing record through LoadCalibrationData, adds the current UTC time and writes the record
 * back with SaveCalibrationData. The file lives in the data directory the configuration service
 * gives for the device class, so that service's ServiceSettings must be set up before any of these
 * calls.
 */
using System.Text.Json;

using AutomaticInterface;

using Jalsavo.Sdk.Devices.Business.Entities;
using Jalsavo.Sdk.Devices.Business.Errors;
using Jalsavo.Sdk.Devices.Business.Services.DevicesConfiguration;


namespace Jalsavo.Sdk.Devices.Business.Services.DevicesCalibration;

/// <summary>
/// Service for device calibration management.
/// Handles calibration status tracking, persistence, and validation for Jalsavo devices.
/// </summary>
[GenerateAutomaticInterface]
public class DevicesCalibrationService(IDevicesConfigurationService configurationService) : IDevicesCalibrationService
{
    private IDevicesConfigurationService _configurationService = configurationService;

    private const string _calibrationFileName = "calibration.json";

    /// <inheritdoc />
    public async Task ExecuteCalibration(Device device, string calibrationKey, IEnumerable<DeviceOperationParameter>? parameters = null)
    {
        IEnumerable<DeviceCalibrationDefinition> definitions = await device.GetCalibrations();

        // Matching is an exact, case-sensitive string comparison on the definition identifier, and
        // the first match supplies the intervals recorded afterwards.
        DeviceCalibrationDefinition? calibration = definitions.FirstOrDefault(definition => definition.Identifier == calibrationKey);
        if (calibration == null)
        {
            throw new DeviceCalibrationException(
                DevicesSdkErrorCodes.E28CalibrationNotFound,
                $"The calibration key \"{calibrationKey}\" was not found in the available calibrations of the device \"{device.Identifier}\" ({device.SerialNumber}).",
                ExceptionCategory.NotAvailable);
        }

        // Execute the calibration
        await device.ExecuteCalibration(calibrationKey, parameters);

        // Automatically record the calibration after successful execution
        await this.RecordCalibration(
            device.SerialNumber,
            device.DeviceClass,
            calibrationKey, calibration.RecommendedInterval, calibration.OverdueInterval);
    }

    /// <inheritdoc />
    public async Task SaveCalibrationData(DeviceCalibrationData calibrationData)
    {
        // The directory is created on demand, so saving works even if the class directory was
        // never made by the configuration service.
        string dataDirectory = _configurationService.ServiceSettings.GetDataDirectoryForDevice(calibrationData.DeviceClass);

        // Ensure directory exists
        if (!Directory.Exists(dataDirectory))
        {
            _ = Directory.CreateDirectory(dataDirectory);
        }

        // There is one file per serial number within a class directory, e.g. serial CY123456H
        // gives CY123456H_calibration.json, and each save replaces the whole file.
        string filePath = Path.Combine(dataDirectory, $"{calibrationData.DeviceSerialNumber}_{_calibrationFileName}");

        JsonSerializerOptions options = new()
        {
            WriteIndented = true,
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase
        };

        string jsonContent = JsonSerializer.Serialize(calibrationData, options);
        await File.WriteAllTextAsync(filePath, jsonContent);
    }

    /// <inheritdoc />
    public async Task<DeviceCalibrationData?> LoadCalibrationData(string deviceSerialNumber, string deviceClass)
    {
        // This must build the same path as SaveCalibrationData, or saved records would never be
        // found again.
        string filePath = Path.Combine(_configurationService.ServiceSettings.GetDataDirectoryForDevice(deviceClass), $"{deviceSerialNumber}_{_calibrationFileName}");

        if (!File.Exists(filePath))
        {
            return null;
        }

        // The catch covers both reading and deserializing, so callers see an unreadable or
        // malformed file the same way as no file.
        try
        {
            string jsonContent = await File.ReadAllTextAsync(filePath);

            JsonSerializerOptions options = new()
            {
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase
            };

            DeviceCalibrationData? calibrationData = JsonSerializer.Deserialize<DeviceCalibrationData>(jsonContent, options);

            // Update statuses after loading
            calibrationData?.UpdateAllStatuses();

            return calibrationData;
        }
        catch
        {
            // Return null if deserialization fails
            return null;
        }
    }

    /// <inheritdoc />
    public async Task RecordCalibration(
        string deviceSerialNumber,
        string deviceClass,
        string calibrationKey,
        TimeSpan? recommendedInterval = null,
        TimeSpan? overdueInterval = null)
    {
        // Because a failed load returns null, an unreadable existing file is replaced by a new
        // record that holds only this calibration.
        DeviceCalibrationData? calibrationData = await this.LoadCalibrationData(deviceSerialNumber, deviceClass);

        if (calibrationData == null)
        {
            calibrationData = new DeviceCalibrationData
            {
                DeviceSerialNumber = deviceSerialNumber,
                DeviceClass = deviceClass,
                Calibrations = []
            };
        }

        // Record the calibration
        calibrationData.RecordCalibration(calibrationKey, DateTimeOffset.UtcNow, recommendedInterval, overdueInterval);

        // Save the updated data
        await this.SaveCalibrationData(calibrationData);
    }

    /// <inheritdoc />
    public async Task<DeviceCalibrationData?> GetCalibrationStatus(string deviceSerialNumber, string deviceClass)
    {
        // Gives the same result as LoadCalibrationData, including null when no record exists or
        // the file can't be read.
        return await this.LoadCalibrationData(deviceSerialNumber, deviceClass);
    }
}
