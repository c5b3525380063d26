/*
 * Serves GET v{version}/system/version. It asks the injected version service for the current
 * version string and returns it in a VersionV1Dto with an empty component map.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Jalsavo.ElementsHub.Base.Aspects;
using Jalsavo.ElementsHub.Endpoints.System.Satellite;
using Jalsavo.SeltaVex.Services.Version;

namespace Jalsavo.ElementsHub.Endpoints.System;

/// <summary>
/// Provides version information.
/// </summary>
[ApiController]
[ApiVersion("1.0")]
[Tags("System")]
[Route("v{version:apiVersion}/system")]
public class SystemV1Controller : ControllerBase
{
    private readonly IVersionService _versionService;

    public SystemV1Controller(IVersionService versionService)
    {
        _versionService = versionService;
    }

    /// <summary>
    /// Retrieves the version information of the service.
    /// </summary>
    [HttpGet("version")]
    [Log]
    [ProducesResponseType(typeof(VersionV1Dto), StatusCodes.Status200OK, "application/json")]
    public IActionResult GetVersion()
    {
        // Environment is not set here because the DTO computes it as release. ComponentVersions
        // starts empty, so clients get an empty object rather than null.
        var version = new VersionV1Dto
        {
            Version = _versionService.GetCurrentVersion(),
            ComponentVersions = new Dictionary<string, string>()
        };
        return Ok(version);
    }
}
