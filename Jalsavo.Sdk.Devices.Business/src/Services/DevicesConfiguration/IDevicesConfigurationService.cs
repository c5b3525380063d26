using Jalsavo.Sdk.Devices.Business.Entities;

namespace Jalsavo.Sdk.Devices.Business.Services.DevicesConfiguration;

/// <summary>
/// Provides access to path configuration settings for the Devices service.
/// </summary>
public interface IDevicesConfigurationService
{
    /// <summary>
    /// Gets the current service configuration settings.
    /// </summary>
    ServiceSettings? ServiceSettings { get; }

    /// <summary>
    /// Initializes service settings with application path information.
    /// Called during service initialization with paths provided by the host application.
    /// </summary>
    void Initialize(string applicationDirectory, string devicesDataDirectory, string devicesLogDirectory);

    /// <summary>
    /// Updates service settings with new data and log directory paths.
    /// Called when paths are changed via the API endpoint.
    /// </summary>
    void UpdatePaths(string devicesDataDirectory, string devicesLogDirectory);
}
