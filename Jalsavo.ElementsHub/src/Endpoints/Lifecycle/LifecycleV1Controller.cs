using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Jalsavo.ElementsHub.Base.Aspects;
using Jalsavo.Sdk.Devices.Business.Services.DevicesConfiguration;
using Jalsavo.Sdk.Devices.Business.Services.Lifecycle;

namespace Jalsavo.ElementsHub.Endpoints.Lifecycle;

/// <summary>
/// Controller for managing lifecycle operations of devices.
/// </summary>
[ApiController]
[ApiVersion("1.0")]
[Tags("Lifecycle")]
[Route("v{version:apiVersion}/lifecycle")]
public class LifecycleV1Controller : ControllerBase
{
    #region Private fields ////////////////////////////////////////////////////////////////////////////////////////////

    /// <summary>
    /// Holds a instance to the lifecycle service.
    /// </summary>
    private ILifecycleService _lifecycleService;

    /// <summary>
    /// Holds a instance to the device configuration service.
    /// </summary>
    private IDevicesConfigurationService _devicesConfigurationService;

    #endregion ///////////////////////////////////////////////////////////////////////////////////////////////////////

    /// <summary>
    /// Constructor for the LifecycleV1Controller.
    /// </summary>
    /// <param name="lifecycleService">Injected lifecycle service instance to be used.</param>
    /// <param name="devicesConfigurationService">Injected configuration service instance to be used.</param>
    public LifecycleV1Controller(ILifecycleService lifecycleService,
                                 IDevicesConfigurationService devicesConfigurationService)
    {
        // Both services come from dependency injection and are kept unchanged; ASP.NET Core
        // creates a controller per request by default.
        _lifecycleService = lifecycleService;
        _devicesConfigurationService = devicesConfigurationService;
    }


    /// <summary>
    /// Initializes services. Receives a json input from the client containing the service settings.
    /// </summary>
    /// <param name="settings">ServiceSettings object containing user settable data directories for device configuration.</param>
    /// <returns>Information string if the operation was successful.</returns>
    [HttpPost("initialize")]
    [Log]
    public async Task<ActionResult> InitializeServices(Satellite.ServiceSettingsV1Dto settings)
    {
        // Register update paths
        _devicesConfigurationService.UpdatePaths(settings.DataDirectory, settings.LogDirectory);

        // Wait for initialization to complete
        await _lifecycleService.InitializeService();

        // Reached only after both awaited steps finish; an exception from either propagates
        // instead of this message. Paths are registered before initialization starts. Because of
        // ApiController, a body missing either required directory, or giving an empty one, gets a
        // 400 before this action runs.
        return Ok("Initialization complete.");
    }

    /// <summary>
    /// Shuts down services.
    /// </summary>
    /// <returns>Information string if the operation was successful.</returns>
    [HttpPost("shutdown")]
    [Log]
    public async Task<ActionResult> ShutdownServices()
    {
        // Wait for shutdown to complete
        await _lifecycleService.ShutdownService();

        // Returned only once ShutdownService has completed; a failure surfaces as an exception,
        // not this message.
        return Ok("Service shutdown complete.");
    }

}
