using System.Diagnostics;
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Xunit;

namespace Jalsavo.ElementsHub.Tests.ElementsHub;

/// <summary>
/// The system jobs of the running program over HTTP: documentation, app page, lifecycle, version,
/// system checks, error handling, app updates and logs.
/// </summary>
public class ServiceSystemJobsTests(ServiceFixture service) : IClassFixture<ServiceFixture>
{
    /// <summary>
    /// The tag order of AppLauncher.UseSwagger; tags not in it ("Logs") come last.
    /// </summary>
    private static readonly string[] TagOrder =
    [
        "Lifecycle", "Scans", "AvailableDevices", "ConnectedDevices", "Calibrations", "Measurements", "Commands",
        "Images", "ImageStreams", "System", "SystemCheck", "AppUpdates"
    ];

    [Fact]
    public async Task SwaggerListsEveryEndpointInTagOrderAndRootRedirectsToIt()
    {
        using var root = await service.Client.GetAsync("/");
        Assert.Equal(HttpStatusCode.Redirect, root.StatusCode);
        // Compared by OriginalString, so the redirect must give this relative path, trailing slash
        // included.
        Assert.Equal("/swagger/", root.Headers.Location?.OriginalString);

        using var ui = await service.Client.GetAsync("/swagger/index.html");
        Assert.Equal(HttpStatusCode.OK, ui.StatusCode);

        using var document = JsonDocument.Parse(await service.Client.GetStringAsync("/swagger/v1/swagger.json"));
        var paths = document.RootElement.GetProperty("paths").EnumerateObject().ToList();
        string[] expected =
        [
            "/v1/lifecycle/initialize", "/v1/lifecycle/shutdown",
            "/v1/device-scans", "/v1/device-scans/{scanId}", "/v1/device-scans/{scanId}/{propertyName}",
            "/v1/available-devices", "/v1/available-devices/{deviceId}", "/v1/available-devices/{deviceId}/{propertyName}",
            "/v1/devices", "/v1/devices/{deviceId}", "/v1/devices/{deviceId}/{propertyName}",
            "/v1/devices/{deviceId}/calibrations", "/v1/devices/{deviceId}/calibrations/status",
            "/v1/devices/{deviceId}/measurement-triggers", "/v1/measurements/decode",
            "/v1/devices/{deviceId}/commands", "/v1/devices/{deviceId}/images/{sourceKey}",
            "/v1/devices/{deviceId}/image-streams", "/v1/devices/{deviceId}/image-streams/{sourceKey}",
            "/v1/devices/{deviceId}/image-streams/{sourceKey}/start", "/v1/devices/{deviceId}/image-streams/{sourceKey}/configure",
            "/v1/devices/{deviceId}/image-streams/{sourceKey}/snapshot", "/v1/devices/{deviceId}/image-streams/{sourceKey}/stream",
            "/v1/system/version", "/v1/system/checks", "/v1/system/errors/raise-exception",
            "/v1/app-updates/info", "/v1/app-updates/action", "/v1/logs"
        ];
        // Both sides are sorted, so document order is not checked here, but a missing, extra or
        // renamed path fails.
        Assert.Equal(expected.Order(), paths.Select(path => path.Name).Order());

        var ranks = paths.Select(path =>
        {
            // A path is ranked by the first tag of its first operation only; other operations
            // under the same path are not looked at.
            var tag = path.Value.EnumerateObject().First().Value.GetProperty("tags")[0].GetString();
            var rank = Array.IndexOf(TagOrder, tag);
            // Tags missing from TagOrder all rank just after the last listed tag, which is how
            // "Logs" ends up last.
            return rank < 0 ? TagOrder.Length : rank;
        }).ToList();
        // Ranks must never decrease, so the paths appear grouped in TagOrder sequence; the order
        // within one tag is free.
        Assert.Equal(ranks.Order(), ranks);
    }

    [Fact]
    public async Task AppRedirectsToItsPageFromWwwroot()
    {
        using var app = await service.Client.GetAsync("/app");
        Assert.Equal(HttpStatusCode.Redirect, app.StatusCode);
        Assert.Equal("/app/index.html", app.Headers.Location?.OriginalString);

        using var page = await service.Client.GetAsync("/app/index.html");
        Assert.Equal(HttpStatusCode.OK, page.StatusCode);
        // Only the media type is compared, so a charset parameter on the header does not matter.
        Assert.Equal("text/html", page.Content.Headers.ContentType?.MediaType);
        Assert.Contains("ElementsHub", await page.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task LifecycleInitializeCreatesTheFoldersAndShutdownStopsScansAndClearsFoundDevices()
    {
        using var initialize = await service.Client.PostAsJsonAsync("/v1/lifecycle/initialize", service.CreateLifecycleSettings());
        Assert.Equal(HttpStatusCode.OK, initialize.StatusCode);
        Assert.Equal("Initialization complete.", await initialize.Content.ReadAsStringAsync());
        Assert.True(Directory.Exists(service.DataDirectory));
        Assert.True(Directory.Exists(service.LogDirectory));
        // A found device and a running scan are set up first, so the empty lists after shutdown
        // show something was cleared rather than never filled.
        await service.FindAsync("id-inline");
        await service.SendAsync(HttpMethod.Post, "v1/device-scans", new { deviceClass = "id-inline" });

        using var shutdown = await service.Client.PostAsync("/v1/lifecycle/shutdown", null);
        Assert.Equal(HttpStatusCode.OK, shutdown.StatusCode);
        Assert.Equal("Service shutdown complete.", await shutdown.Content.ReadAsStringAsync());
        Assert.Empty((await service.SendAsync(HttpMethod.Get, "v1/device-scans")).EnumerateArray());
        Assert.Empty((await service.SendAsync(HttpMethod.Get, "v1/available-devices")).EnumerateArray());
    }

    [Fact]
    public async Task VersionIsTheRunningBuilds()
    {
        using var document = JsonDocument.Parse(await service.Client.GetStringAsync("/v1/system/version"));

        // The full product version is expected here, including anything after '+'.
        var built = FileVersionInfo.GetVersionInfo(service.ProgramPath).ProductVersion!;
        Assert.Equal(built, document.RootElement.GetProperty("version").GetString());
    }

    [Fact]
    public async Task SystemChecksRunTheThreeChecks()
    {
        using var response = await service.Client.GetAsync("/v1/system/checks");
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);

        using var document = JsonDocument.Parse(await response.Content.ReadAsStringAsync());
        var runs = document.RootElement.GetProperty("runs").EnumerateArray().ToList();
        // Exactly three checks; any status outside these three names fails.
        Assert.Equal(3, runs.Count);
        Assert.All(runs, run => Assert.Contains(run.GetProperty("status").GetString(), new[] { "Passed", "Warning", "Failed" }));
    }

    /// <summary>
    /// Only the device and unhandled cases name an exception type; the other two rows need the
    /// property absent or null.
    /// </summary>
    [Theory]
    [InlineData("device", HttpStatusCode.FailedDependency, "E31", "DeviceConnectException")]
    [InlineData("unhandled", HttpStatusCode.InternalServerError, "E30", "ApplicationException")]
    [InlineData("notFound", HttpStatusCode.NotFound, "E31", null)]
    [InlineData("other", HttpStatusCode.BadRequest, "E31", null)]
    public async Task RaiseExceptionAnswersWithItsStatusAndErrorInfo(string errorType, HttpStatusCode status, string errorCode, string? exceptionType)
    {
        using var response = await service.Client.PostAsync($"/v1/system/errors/raise-exception?errorType={errorType}", null);
        Assert.Equal(status, response.StatusCode);

        using var document = JsonDocument.Parse(await response.Content.ReadAsStringAsync());
        var error = document.RootElement;
        // The body repeats the response status as a number.
        Assert.Equal((int)status, error.GetProperty("httpStatusCode").GetInt32());
        Assert.Equal(errorCode, error.GetProperty("errorCode").GetString());
        Assert.False(string.IsNullOrEmpty(error.GetProperty("message").GetString()));
        // A missing property and a JSON null both read as null here.
        Assert.Equal(exceptionType, error.TryGetProperty("exceptionType", out var type) ? type.GetString() : null);
    }

    [Fact]
    public async Task AppUpdatesSayNotInstalledAndRefuseADownloadBeforeACheckFinds()
    {
        using var document = JsonDocument.Parse(await service.Client.GetStringAsync("/v1/app-updates/info"));
        var info = document.RootElement;
        Assert.False(info.GetProperty("installed").GetBoolean());
        Assert.False(info.GetProperty("updateAvailable").GetBoolean());
        // "-" stands for no known available version while nothing is installed and no check has
        // run.
        Assert.Equal("-", info.GetProperty("availableVersion").GetString());
        // The update info drops the part after '+', so a product version "2.1.0+5f3c" is expected
        // as "2.1.0".
        var built = FileVersionInfo.GetVersionInfo(service.ProgramPath).ProductVersion!.Split('+')[0];
        Assert.Equal(built, info.GetProperty("currentVersion").GetString());

        using var download = await service.Client.PostAsync("/v1/app-updates/action?action=Download", null);
        // A download before any check has found an update is refused with 400.
        Assert.Equal(HttpStatusCode.BadRequest, download.StatusCode);
    }

    [Fact]
    public async Task LogsReturnThisRunsLogFile()
    {
        using var response = await service.Client.GetAsync("/v1/logs");
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal("text/plain", response.Content.Headers.ContentType?.MediaType);

        var text = await response.Content.ReadAsStringAsync();
        // BaseAddress ends with '/', which the log line need not have; the address ties the file
        // to this run.
        Assert.Contains(service.BaseAddress.ToString().TrimEnd('/'), text);
        Assert.Contains("Initialization completed, starting server...", text);
    }
}
