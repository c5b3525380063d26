/*
 * Holds the directory settings shared by the device services. Initialize records all three
 * directories, then UpdatePaths creates the data and log directories if they are missing and swaps
 * in a copy of the settings with the new paths.
 */
using Jalsavo.Sdk.Devices.Business.Entities;


namespace Jalsavo.Sdk.Devices.Business.Services.DevicesConfiguration;

/// <summary>
/// DevicesConfigurationService
/// </summary>
public class DevicesConfigurationService : IDevicesConfigurationService
{
    /// <inheritdoc/>
    public ServiceSettings ServiceSettings { get; private set; }

    /// <inheritdoc/>
    public void Initialize(string applicationDirectory, string devicesDataDirectory, string devicesLogDirectory)
    {
        // The settings are assigned before the directories are created, so if creation throws they
        // already hold the new paths.
        this.ServiceSettings = new ServiceSettings
        {
            ApplicationDirectory = applicationDirectory,
            DevicesDataDirectory = devicesDataDirectory,
            DevicesLogDirectory = devicesLogDirectory
        };

        this.UpdatePaths(devicesDataDirectory, devicesLogDirectory);
    }

    /// <inheritdoc/>
    public void UpdatePaths(string devicesDataDirectory, string devicesLogDirectory)
    {
        // Create directories if they don't exist
        if (!Directory.Exists(devicesDataDirectory))
        {
            _ = Directory.CreateDirectory(devicesDataDirectory);
        }

        if (!Directory.Exists(devicesLogDirectory))
        {
            _ = Directory.CreateDirectory(devicesLogDirectory);
        }

        // This is only reached after both directories exist, and the application directory is
        // carried over from the current settings.
        this.ServiceSettings = this.ServiceSettings with
        {
            DevicesDataDirectory = devicesDataDirectory,
            DevicesLogDirectory = devicesLogDirectory
        };
    }
}
