/*
 * Raises the Initialize and Shutdown events that the services subscribe to, and tracks two flags
 * so that repeated calls behave predictably. Initializing again logs a warning but still raises
 * Initialize. Shutting down again returns false without raising Shutdown. ServiceSettings is read
 * from the configuration service on every access.
 */
#nullable disable
using System;
using System.Threading.Tasks;
using Jalsavo.SeltaVex.Events;
using Jalsavo.SeltaVex.Logger;
using Jalsavo.Sdk.Devices.Business.Entities;
using Jalsavo.Sdk.Devices.Business.Services.DevicesConfiguration;

namespace Jalsavo.Sdk.Devices.Business.Services.Lifecycle;

public class LifecycleService : ILifecycleService, ILifecycle
{
    private readonly IDevicesConfigurationService _devicesConfigurationService;
    private bool _isInitialized;
    private bool _isShutDown;

    public LifecycleService(IDevicesConfigurationService devicesConfigurationService) => _devicesConfigurationService = devicesConfigurationService;

    public event AsyncEventHandler Initialize;
    public event AsyncEventHandler Shutdown;
    public ServiceSettings ServiceSettings => _devicesConfigurationService.ServiceSettings;

    /// <summary>
    /// Initialize is raised on every call, including repeats. Clearing _isShutDown here lets a
    /// later ShutdownService run its handlers again.
    /// </summary>
    public async Task<bool> InitializeService()
    {
        RLog.Info("Lifecycle: Initializing service...");

        if (_isInitialized)
        {
            RLog.Warning("Lifecycle: Service already initialized. Triggering reinitialize...");
        }

        _isInitialized = true;
        _isShutDown = false;

        if (Initialize != null)
        {
            await Initialize.InvokeAsync(this);
        }

        return true;
    }

    /// <summary>
    /// A second call without an Initialize in between returns false and skips the handlers. A
    /// shutdown before any initialize still raises Shutdown.
    /// </summary>
    public async Task<bool> ShutdownService()
    {
        RLog.Info("Lifecycle: Shutting down service...");

        if (_isShutDown)
        {
            RLog.Warning("Lifecycle: Services already shut down. Skipping service shutdown procedure.");
            return false;
        }

        _isInitialized = false;
        _isShutDown = true;

        if (Shutdown != null)
        {
            await Shutdown.InvokeAsync(this);
        }

        return true;
    }
}
