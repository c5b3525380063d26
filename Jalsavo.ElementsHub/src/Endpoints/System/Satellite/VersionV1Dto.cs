using System.Runtime.CompilerServices;

namespace Jalsavo.ElementsHub.Endpoints.System.Satellite;

/// <summary>
/// Represents the version information of ELEMENTS Hub.
/// </summary>
public record VersionV1Dto
{
    /// <summary>
    /// ELEMENTS Hub version
    /// </summary>
    public required string Version { get; init; }

    /// <summary>
    /// The operational environment of the service. This value indicates the current deployment stage (e.g., "local", "beta", "release").
    /// </summary>
    public string Environment => "release";
    
    /// <summary>
    /// Versions of additional components, can be either key-value pairs directly providing a version, or a link to an endpoint that returns their version information. Keys are component names, values can be components version or links to other endpoints.
    /// </summary>
    public required Dictionary<string, string> ComponentVersions { get; init; }
}
