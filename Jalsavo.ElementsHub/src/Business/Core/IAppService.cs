/*
 * Contract for app startup, shutdown, product name and device-class registration.
 */
namespace Jalsavo.ElementsHub.Business.Core;

public interface IAppService
{
    string AppProductName { get; }

    void Initialize();
    Task Shutdown();
    void RegisterDeviceClasses();
}
