using Jalsavo.SeltaVex.Events;

namespace Jalsavo.Sdk.Devices.Business.Entities;

/// <summary>
/// Exposes the lifecycle events and settings of a service.
/// </summary>
public interface ILifecycle
{
    /// <summary>
    /// Event raised when the service is initialized.
    /// </summary>
    event AsyncEventHandler? Initialize;

    /// <summary>
    /// Event raised when the service is shut down.
    /// </summary>
    event AsyncEventHandler? Shutdown;

    /// <summary>
    /// Gets the current service settings.
    /// </summary>
    ServiceSettings? ServiceSettings { get; }
}
