namespace Jalsavo.Sdk.Devices.Business.Entities;

/// <summary>
/// Defines the settings for the Devices service, including directory paths for application, device data, and device logs.
/// </summary>
public record ServiceSettings
{
    /// <summary>
    /// Directory where the devices web app is executed.
    /// </summary>
    public required string ApplicationDirectory { get; init; }

    /// <summary>
    /// Directory where the Devices service stores configuration files, calibrations for each device.
    /// </summary>
    public required string DevicesDataDirectory { get; init; }

    /// <summary>
    /// Directory where the Devices service stores log files for each device.
    /// </summary>
    public required string DevicesLogDirectory { get; init; }

    /// <summary>
    /// Gets the data directory path for a specific device.
    /// </summary>
    public string GetDataDirectoryForDevice(string deviceKey) => Path.Combine(DevicesDataDirectory, deviceKey);

    /// <summary>
    /// Gets the log directory path for a specific device.
    /// </summary>
    public string GetLogDirectoryForDevice(string deviceKey) => Path.Combine(DevicesLogDirectory, deviceKey);
}
