using System.Net;
using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using System.Text.Json;
using Xunit;

namespace Jalsavo.ElementsHub.Tests.ElementsHub;

/// <summary>
/// The steps the device tests share, taken over HTTP as a user takes them: initialise the service on the
/// fixture's folders, scan for a mock device, connect it.
/// </summary>
public static class DeviceSteps
{
    /// <summary>
    /// The two mock families with the serial number their mock scanner reports.
    /// </summary>
    public static TheoryData<string, string> MockDevices => new()
    {
        { "aesthetix", "AEX8000000" },
        { "id-inline", "12345" }
    };

    /// <summary>
    /// The two mock device classes.
    /// </summary>
    public static TheoryData<string> MockClasses => new() { "aesthetix", "id-inline" };

    /// <summary>
    /// POST lifecycle/initialize with the fixture's folders, with the Aesthetix mock's measurement file placed
    /// in the data folder where the mock reads it.
    /// </summary>
    public static async Task InitializeLifecycleAsync(this ServiceFixture service)
    {
        using var response = await service.Client.PostAsJsonAsync("v1/lifecycle/initialize", service.CreateLifecycleSettings());
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        File.Copy(FindMockFile(), Path.Combine(service.DataDirectory, "aesthetix-mock.rae"), true);
    }

    /// <summary>
    /// Identifier of the available device of this class, found by a scan that is stopped again.
    /// </summary>
    public static async Task<string> FindAsync(this ServiceFixture service, string deviceClass)
    {
        await service.InitializeLifecycleAsync();
        var found = await AvailableOfClassAsync(service, deviceClass);
        if (found is not null)
        {
            return found;
        }

        var scan = await service.SendAsync(HttpMethod.Post, "v1/device-scans", new { deviceClass });
        var scanId = scan.GetProperty("identifier").GetString();
        try
        {
            for (var i = 0; i < 100 && found is null; i++)
            {
                await Task.Delay(100);
                found = await AvailableOfClassAsync(service, deviceClass);
            }
        }
        finally
        {
            using var _ = await service.Client.DeleteAsync($"v1/device-scans/{scanId}");
        }

        return found ?? throw new TimeoutException($"No {deviceClass} device found.");
    }

    /// <summary>
    /// Identifier of the connected device of this class, scanned for and connected if need be.
    /// </summary>
    public static async Task<string> ConnectAsync(this ServiceFixture service, string deviceClass)
    {
        var identifier = await service.FindAsync(deviceClass);
        var device = await service.SendAsync(HttpMethod.Post, "v1/devices", new { deviceIdentifier = identifier });
        return device.GetProperty("identifier").GetString()!;
    }

    /// <summary>
    /// Sends a request (a JSON body, or the content given) that must answer 200 and returns its JSON body.
    /// </summary>
    public static async Task<JsonElement> SendAsync(this ServiceFixture service, HttpMethod method, string uri, object? body = null)
    {
        using var request = new HttpRequestMessage(method, uri);
        if (body is not null)
        {
            request.Content = body as HttpContent ?? JsonContent.Create(body);
        }

        using var response = await service.Client.SendAsync(request);
        var text = await response.Content.ReadAsStringAsync();
        Assert.True(response.StatusCode == HttpStatusCode.OK, $"{method} {uri}: {(int)response.StatusCode} {text}");
        return JsonDocument.Parse(text).RootElement.Clone();
    }

    /// <summary>
    /// Asserts an ErrorInfo answer with this status and error code.
    /// </summary>
    public static async Task AssertErrorAsync(HttpResponseMessage response, HttpStatusCode status, string errorCode)
    {
        var text = await response.Content.ReadAsStringAsync();
        Assert.True(response.StatusCode == status, $"{(int)response.StatusCode} {text}");
        Assert.Equal(errorCode, JsonDocument.Parse(text).RootElement.GetProperty("errorCode").GetString());
    }

    private static async Task<string?> AvailableOfClassAsync(ServiceFixture service, string deviceClass)
    {
        var devices = await service.SendAsync(HttpMethod.Get, "v1/available-devices");
        return devices.EnumerateArray()
            .Where(device => device.GetProperty("deviceClass").GetString() == deviceClass)
            .Select(device => device.GetProperty("identifier").GetString())
            .FirstOrDefault();
    }

    /// <summary>
    /// The aesthetix-mock.rae that part 001 ships.
    /// </summary>
    private static string FindMockFile([CallerFilePath] string sourceFile = "") =>
        Path.GetFullPath(Path.Combine(Path.GetDirectoryName(sourceFile)!, "..", "..",
            "Jalsavo.Sdk.Devices.Aesthetix.Business", "data", "aesthetix-mock.rae"));
}
