using Jalsavo.Sdk.Devices.Business.Entities;

namespace Jalsavo.Sdk.Devices.Business.Services.Lifecycle;

/// <summary>
/// Extends the <see cref="ILifecycle"/> interface with service-specific methods.
/// Provides methods for explicitly initializing and shutting down service instances.
/// </summary>
public interface ILifecycleService : ILifecycle
{
    /// <summary>
    /// Initializes the service and all registered components.
    /// Call this method after configuring the DI container to start the service.
    /// </summary>
    /// <returns>True if initialization succeeds; otherwise, false.</returns>
    Task<bool> InitializeService();

    /// <summary>
    /// Shuts down the service and all registered components.
    /// Call this method when the service is no longer needed to ensure proper cleanup.
    /// </summary>
    /// <returns>True if shutdown succeeds; otherwise, false.</returns>
    Task<bool> ShutdownService();
}
