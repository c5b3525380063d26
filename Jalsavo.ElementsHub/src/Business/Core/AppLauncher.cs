/*
 * Prepares and starts the web host in steps. Launch fixes the culture to en-US and sets up RLog
 * from the configured level. ConfigureKestrel picks the listening URL and registers the device,
 * system and app services as singletons, along with the mapper, controllers, API versioning and
 * Swagger generation. UseSwagger orders the generated document by tag, adds one UI endpoint per
 * API version and redirects the site root to the UI. The only shared state is _appService.
 * Initialize must set it before UseSwagger builds the UI options, because that step reads the
 * product name from it.
 */
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Jalsavo.ElementsHub.Base.Aspects;
using Jalsavo.ElementsHub.Business.OutputFormatters;
using Jalsavo.ElementsHub.Host;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ApiExplorer;
using Jalsavo.SeltaVex;
using Jalsavo.SeltaVex.Helpers;
using Swashbuckle.AspNetCore.SwaggerGen;
using Microsoft.OpenApi.Models;
using static Jalsavo.SeltaVex.Logger.RLog;
using Jalsavo.SeltaVex.Logger;
using Microsoft.AspNetCore.Localization;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.Options;
using Jalsavo.ElementsHub.Base.AppUpdate;
using Jalsavo.ElementsHub.Business.Mapper;
using Jalsavo.SeltaVex.Services.Processes;
using Jalsavo.SeltaVex.Services.SystemCheck;
using Jalsavo.SeltaVex.Services.Version;
using Jalsavo.Sdk.Devices.Business.Entities;
using Jalsavo.Sdk.Devices.Business.Services.Devices;
using Jalsavo.Sdk.Devices.Business.Services.DevicesCalibration;
using Jalsavo.Sdk.Devices.Business.Services.DevicesCommands;
using Jalsavo.Sdk.Devices.Business.Services.DevicesConfiguration;
using Jalsavo.Sdk.Devices.Business.Services.DevicesImageStreaming;
using Jalsavo.Sdk.Devices.Business.Services.DevicesScan;
using Jalsavo.Sdk.Devices.Business.Services.Lifecycle;
using Jalsavo.AppearanceElements.Porters.Business;

namespace Jalsavo.ElementsHub.Business.Core;

public static class AppLauncher {
    /// <summary>
    /// Used only when no "urls" value is configured and every probe in IsPortInUse succeeds.
    /// Otherwise a free port chosen by the OS is used instead.
    /// </summary>
    private const int _defaultPortNumber = 42042;

    /// <summary>
    /// Read only in UseSwagger, where it supplies the product name for each Swagger UI endpoint
    /// title.
    /// </summary>
    private static IAppService _appService;

    public static void Initialize(IAppService appService) {
        _appService = appService;
    }

    [Log]
    public static void Launch(string[] args, ConfigurationManager configuration) {
        // Sets both the static defaults and the current thread to en-US, so number and date
        // formatting does not depend on the machine's locale.
        CultureInfo.CurrentCulture = new CultureInfo("en-US");
        CultureInfo.CurrentUICulture = CultureInfo.CurrentCulture;
        Thread.CurrentThread.CurrentCulture = CultureInfo.CurrentCulture;
        Thread.CurrentThread.CurrentUICulture = CultureInfo.CurrentCulture;

        InitializeLogging(configuration);
    }

    [Log]
    private static void InitializeLogging(ConfigurationManager configuration) {
        // Gives each app version its own log folder under LocalAppData\Logs. The executing
        // assembly is used when there is no entry assembly.
        var logPath = Path.Combine(AppService.LocalAppData, "Logs",
            AppHelpers.GetCurrentVersion(Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()));

        // This is null when the key is missing. Lowercasing lets values such as "Warning" or
        // "WARNING" match the cases below.
        var rawLevel = configuration["Logging:LogLevel:Default"]?.ToLowerInvariant();

        // A missing or unrecognised value falls through to Information.
        var minimumLevel = rawLevel switch {
            "verbose" => MinimumLevel.Verbose,
            "debug" => MinimumLevel.Debug,
            "information" => MinimumLevel.Information,
            "warning" => MinimumLevel.Warning,
            "error" => MinimumLevel.Error,
            "fatal" => MinimumLevel.Fatal,
            _ => MinimumLevel.Information
        };

        // Sets a floor at Information. "verbose" and "debug" both end up as Information, while
        // "warning" stays Warning, so configuration can only raise the threshold.
        if (minimumLevel < MinimumLevel.Information) {
            minimumLevel = MinimumLevel.Information;
        }

        // The file name comes from the UTC start time. A start at 14:05:09 UTC gives a name ending
        // in "-140509-elementshub.log", so each run gets its own file unless two runs start in the
        // same second.
        var options = new RLogOptions {
            UseConsole = true,
            UseFile = true,
            MinimumLevel = minimumLevel,
            LogPath = logPath,
            LogFilename = $"{DateTime.UtcNow:yyyyMMdd-HHmmss}-elementshub.log"
        };

        RLog.Initialize(options);
    }

    /// <summary>
    /// Chooses the port and registers everything the controllers and services take: the services
    /// as singletons (they keep state and subscribe to lifecycle events in their constructors), the
    /// mapper, the controllers with the image formatter, API versioning and Swagger.
    /// </summary>
    [Log]
    public static void ConfigureKestrel(WebApplicationBuilder webApplicationBuilder) {
        // Only chooses URLs through WebHost.UseUrls. Services are registered afterwards and do not
        // depend on the result.
        TrySelectFreePortIfDefaultInUse(webApplicationBuilder);

        var services = webApplicationBuilder.Services;

        // One lifecycle instance serves both interfaces.
        services.AddSingleton<IDevicesConfigurationService, DevicesConfigurationService>();
        services.AddSingleton<LifecycleService>();
        // Both factories resolve the concrete LifecycleService singleton, so ILifecycleService and
        // ILifecycle return the same object. Registering each interface with its own
        // implementation type would create separate instances.
        services.AddSingleton<ILifecycleService>(provider => provider.GetRequiredService<LifecycleService>());
        services.AddSingleton<ILifecycle>(provider => provider.GetRequiredService<LifecycleService>());
        services.AddSingleton<IDevicesService, DevicesService>();
        services.AddSingleton<IDevicesScanService, DevicesScanService>();
        services.AddSingleton<IDevicesImageStreamingService, DevicesImageStreamingService>();
        services.AddSingleton<IDevicesCalibrationService, DevicesCalibrationService>();
        services.AddSingleton<IDevicesCommandsService, DevicesCommandsService>();

        services.AddSingleton<IAppUpdateService, AppUpdateService>();
        services.AddSingleton<IProcessesService, ProcessesService>();
        services.AddSingleton<IVersionService, VersionService>();
        services.AddSingleton<ISystemCheckService, SystemCheckService>();
        services.AddSingleton<RaeFileImporter>();
        services.AddSingleton<IAppService, AppService>();

        MapperRegistration.Register(services);

        // Inserting at index 0 puts ImageOutputFormatter ahead of the built-in formatters, so
        // content negotiation consults it first.
        services.AddControllers(options => options.OutputFormatters.Insert(0, new ImageOutputFormatter()));
        services.AddApiVersioning();
        services.AddVersionedApiExplorer(options => {
            // Group names read "v1"; routes are documented as /v1/... instead of /v{version}/...
            options.GroupNameFormat = "'v'VVV";
            options.SubstituteApiVersionInUrl = true;
        });
        // The options system runs ConfigureSwaggerOptions when it builds SwaggerGenOptions, which
        // happens after everything above is registered.
        services.AddTransient<IConfigureOptions<SwaggerGenOptions>, ConfigureSwaggerOptions>();
        services.AddSwaggerGen(options => options.OperationFilter<SwaggerDefaultValues>());
    }

    /// <summary>
    /// Called from ConfigureKestrel. Returns without binding when a "urls" configuration value is
    /// set, so an explicit setting always wins over the default and fallback ports.
    /// </summary>
    private static void TrySelectFreePortIfDefaultInUse(WebApplicationBuilder webApplicationBuilder) {
        // A listener that cannot bind throws SocketException. The port counts as in use if any of
        // the four binds fails: IPv4 loopback, IPv4 any, IPv6 loopback or IPv6 any. It counts as
        // free only if all four succeed.
        bool IsPortInUse(int port) {
            try {
                // Check IPv4 endpoints
                var listener = new TcpListener(IPAddress.Loopback, port);
                listener.Start();
                listener.Stop();

                listener = new TcpListener(IPAddress.Any, port);
                listener.Start();
                listener.Stop();

                // Check IPv6 endpoints
                listener = new TcpListener(IPAddress.IPv6Loopback, port);
                listener.Start();
                listener.Stop();

                listener = new TcpListener(IPAddress.IPv6Any, port);
                listener.Start();
                listener.Stop();

                return false;
            }
            catch (SocketException) {
                return true;
            }
        }

        // Filled in by "--urls" on the command line, as the hint below suggests, or by any other
        // configuration source that supplies the key.
        var configuredUrls = webApplicationBuilder.Configuration["urls"];
        if (!string.IsNullOrWhiteSpace(configuredUrls)) {
            Info("Using provided URLs {configuredUrls}.", configuredUrls);
            return;
        }

        // The finally block makes sure the binding hints are logged on every path except the early
        // return for configured URLs, including when probing throws something other than
        // SocketException.
        try {
            // Check if the default port is in use
            if (!IsPortInUse(_defaultPortNumber)) {
                Info(
                    "Default port {defaultPortNumber} is not in use and no explicit port was provided. Selecting default port {freePort}.",
                    _defaultPortNumber, _defaultPortNumber);
                // Binds to localhost only, so the default setup is not reachable from other
                // machines.
                webApplicationBuilder.WebHost.UseUrls($"http://localhost:{_defaultPortNumber}");
            }
            else {
                // Find a random free port
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                var port = ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();

                Warning("Default port {defaultPortNumber} is in use and no explicit port was provided. Selecting free port {freePort}.",
                    _defaultPortNumber, port);
                webApplicationBuilder.WebHost.UseUrls($"http://localhost:{port}");
            }
        }
        finally {
            Info("You can change the binding URL by specifying the command-line parameter \"--urls http://localhost:42042\".");
            Info("Use \"localhost\" to allow access from the local machine only.");
            Info("Use \"0.0.0.0\" to allow access from all network interfaces.");
            Info("Use a specific IP address to restrict access to a single network interface.");
        }
    }

    [Log]
    public static void UseSwagger(WebApplication webApplication) {
        webApplication.UseSwagger(c => {
            c.PreSerializeFilters.Add((apiDocument, _) => {
                // Tags listed here rank from 1 to 12 in this order. Any other tag, and any path
                // with no tags, gets 999 and sorts after them.
                var order = 1;
                var tagOrder = new Dictionary<string, int> {
                    { "Lifecycle", order++ },
                    { "Scans", order++ },
                    { "AvailableDevices", order++ },
                    { "ConnectedDevices", order++ },
                    { "Calibrations", order++ },
                    { "Measurements", order++ },
                    { "Commands", order++ },
                    { "Images", order++ },
                    { "ImageStreams", order++ },
                    { "System", order++ },
                    { "SystemCheck", order++ },
                    { "AppUpdates", order }
                };

                if (apiDocument.Paths is not null) {
                    // Each path is ranked by the first tag found across its operations. A path
                    // tagged "Scans" ranks 2 and comes before one tagged "System" at 10. Paths
                    // with equal rank are then ordered by their route string.
                    var sortedPaths = apiDocument.Paths
                        .OrderBy(path => tagOrder.GetValueOrDefault(
                            path.Value.Operations
                                .SelectMany(op => op.Value.Tags ?? new List<OpenApiTag>())
                                .Select(tag => tag.Name)
                                .FirstOrDefault() ?? "", 999))
                        .ThenBy(path => path.Key); // Secondary sort for consistent ordering within groups

                    // The query was built over the old collection, so replacing the property
                    // before the loop still enumerates every original path. They are re-added in
                    // sorted order.
                    apiDocument.Paths = new OpenApiPaths();
                    foreach (var path in sortedPaths) {
                        apiDocument.Paths.Add(path.Key, path.Value);
                    }
                }
            });
        });

        webApplication.UseSwaggerUI(options => {
            var apiVersionDescriptionProvider =
                webApplication.Services.GetRequiredService<IApiVersionDescriptionProvider>();

            // Adds one UI entry per version group. Group "v1" becomes /swagger/v1/swagger.json,
            // titled with the product name followed by "v1".
            foreach (var apiVersionDescription in apiVersionDescriptionProvider.ApiVersionDescriptions) {
                options.SwaggerEndpoint(
                    "/swagger/" + apiVersionDescription.GroupName + "/swagger.json", _appService.AppProductName + " " + apiVersionDescription.GroupName);
            }
        });

        // Redirect to swagger
        webApplication.Use(async (context, next) => {
            // Only the exact root path is redirected to the Swagger UI. Every other request
            // continues down the pipeline.
            if (context.Request.Path == "/") {
                context.Response.Redirect("/swagger/");
                return;
            }

            await next();
        });
    }
}
