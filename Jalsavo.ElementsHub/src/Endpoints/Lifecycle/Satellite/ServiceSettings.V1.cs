using System.ComponentModel.DataAnnotations;

namespace Jalsavo.ElementsHub.Endpoints.Lifecycle.Satellite;

/// <summary>
/// Service settings configured through a web ui.
/// </summary>
public record ServiceSettingsV1Dto
{
    /// <summary>
    /// The data directory.
    /// </summary>
    [Required]
    public required string DataDirectory { get; init; }

    /// <summary>
    /// The logs directory.
    /// </summary>
    [Required]
    public required string LogDirectory { get; init; }
}
