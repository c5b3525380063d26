using Microsoft.Extensions.Configuration;
using Jalsavo.SeltaVex.Logger;
using Jalsavo.Sdk.Devices.Aesthetix.Business;
using Jalsavo.Sdk.Devices.Aesthetix.Business.Mock;
using Jalsavo.Sdk.Devices.Business.Services.Devices;
using Jalsavo.Sdk.Devices.Business.Services.DevicesConfiguration;
using Jalsavo.Sdk.Devices.Business.Services.DevicesScan;
using Jalsavo.Sdk.Devices.Business.Services.Lifecycle;
using Jalsavo.Sdk.Devices.Id.Business.IdInline;
using Jalsavo.Sdk.Devices.Id.Business.Mock;

namespace Jalsavo.ElementsHub.Business.Core;

/// <summary>
/// Sets the devices service up at start (folders, device classes) and shuts its lifecycle down at
/// the end.
/// </summary>
public class AppService : IAppService
{
    /// <summary>
    /// Product name shown in the logs and the API documentation.
    /// </summary>
    public static string ProductName => "ElementsHub";

    /// <summary>
    /// The product's folder under the user's local application data; logs and device data go below
    /// it.
    /// </summary>
    public static string LocalAppData =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData,
            Environment.SpecialFolderOption.Create), ProductName);

    private readonly IConfiguration _configuration;
    private readonly IDevicesConfigurationService _devicesConfigurationService;
    private readonly ILifecycleService _lifecycleService;
    private readonly IDevicesService _devicesService;
    private readonly IDevicesScanService _devicesScanService;

    /// <summary>
    /// Taking the devices and scan services here creates them, so they subscribe to the lifecycle
    /// events before anything raises them.
    /// </summary>
    public AppService(IConfiguration configuration,
                      IDevicesConfigurationService devicesConfigurationService,
                      ILifecycleService lifecycleService,
                      IDevicesService devicesService,
                      IDevicesScanService devicesScanService)
    {
        _configuration = configuration;
        _devicesConfigurationService = devicesConfigurationService;
        _lifecycleService = lifecycleService;
        _devicesService = devicesService;
        _devicesScanService = devicesScanService;
    }

    public string AppProductName => ProductName;

    /// <summary>
    /// Default folders until a client sets its own through the lifecycle endpoint: the program's
    /// folder, and Devices/Data and Devices/Logs under <see cref="LocalAppData"/>.
    /// </summary>
    public void Initialize()
    {
        _devicesConfigurationService.Initialize(AppContext.BaseDirectory,
                                                Path.Combine(LocalAppData, "Devices", "Data"),
                                                Path.Combine(LocalAppData, "Devices", "Logs"));
        RegisterDeviceClasses();
    }

    public async Task Shutdown()
    {
        await _lifecycleService.ShutdownService();
    }

    /// <summary>
    /// Mock and real classes share the class names, so only one set is registered, chosen by the
    /// UseMockDevices setting.
    /// </summary>
    public void RegisterDeviceClasses()
    {
        if (_configuration.GetValue<bool>("UseMockDevices"))
        {
            RLog.Info("Registering mock devices.");
            _devicesScanService.RegisterDeviceScanner<AesthetixMockDeviceScanner>("aesthetix");
            _devicesScanService.RegisterDeviceScanner<AesthetixMockDeviceScanner>("aesthetix-inline");
            _devicesScanService.RegisterDeviceScanner<IdInlineMockDeviceScanner>("id-inline");
            _devicesService.RegisterDeviceClass<AesthetixMockDevice>("aesthetix");
            _devicesService.RegisterDeviceClass<AesthetixMockDevice>("aesthetix-inline");
            _devicesService.RegisterDeviceClass<IdInlineMockDevice>("id-inline");
        }
        else
        {
            _devicesScanService.RegisterDeviceScanner<AesthetixDeviceScanner>("aesthetix");
            _devicesScanService.RegisterDeviceScanner<AesthetixDeviceScanner>("aesthetix-inline");
            _devicesScanService.RegisterDeviceScanner<IdInlineDeviceScanner>("id-inline");
            _devicesService.RegisterDeviceClass<AesthetixDevice>("aesthetix");
            _devicesService.RegisterDeviceClass<AesthetixDevice>("aesthetix-inline");
            _devicesService.RegisterDeviceClass<IdInlineDevice>("id-inline");
        }
    }
}
