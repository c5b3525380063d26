using Jalsavo.Sdk.Devices.Business.Services.Devices;
using Jalsavo.Sdk.Devices.Business.Services.DevicesConfiguration;
using Jalsavo.Sdk.Devices.Business.Services.DevicesScan;
using Jalsavo.Sdk.Devices.Business.Services.Lifecycle;

namespace Jalsavo.ElementsHub.Tests.Devices;

/// <summary>
/// The SDK's configuration, lifecycle, device and scan services over a fresh temporary folder, joined
/// as the program joins them.
/// </summary>
public abstract class SdkServices : IDisposable
{
    /// <summary>
    /// A unique folder per test instance keeps tests from sharing configuration or calibration
    /// files.
    /// </summary>
    protected readonly string _root = Path.Combine(Path.GetTempPath(), "sdk-tests-" + Guid.NewGuid().ToString("N"));
    protected readonly DevicesConfigurationService _configuration = new();
    protected readonly LifecycleService _lifecycle;
    protected readonly DevicesService _devices;
    protected readonly DevicesScanService _scans;

    protected SdkServices()
    {
        _configuration.Initialize(Path.Combine(_root, "app"), Path.Combine(_root, "data"), Path.Combine(_root, "logs"));
        // Lifecycle builds on configuration, devices on lifecycle, and scans on both, so they must
        // be created in this order.
        _lifecycle = new LifecycleService(_configuration);
        _devices = new DevicesService(_lifecycle);
        _scans = new DevicesScanService(_lifecycle, _devices);
    }

    public void Dispose() => Directory.Delete(_root, true);
}
