using System.Net;
using System.Text.Json;
using Xunit;

namespace Jalsavo.ElementsHub.Tests.ElementsHub;

/// <summary>
/// Job 13, image streams: a stream starts, configures, gives a snapshot and SSE frames, lists and stops.
/// </summary>
public class DeviceImageStreamTests(ServiceFixture service) : IClassFixture<ServiceFixture>
{
    [Theory]
    [MemberData(nameof(DeviceSteps.MockClasses), MemberType = typeof(DeviceSteps))]
    public async Task StreamStartsConfiguresGivesFramesListsAndStops(string deviceClass)
    {
        var identifier = await service.ConnectAsync(deviceClass);
        var streams = $"v1/devices/{identifier}/image-streams";

        // The source key, live, comes from the path. Start and configure both answer the stream's
        // current settings.
        var started = await service.SendAsync(HttpMethod.Post, $"{streams}/live/start", new { scaleFactor = 0.5, mimeType = "image/png" });
        Assert.Equal("active", started.GetProperty("status").GetString());
        Assert.Equal(0.5, started.GetProperty("scaleFactor").GetDouble());
        var configured = await service.SendAsync(HttpMethod.Post, $"{streams}/live/configure", new { exposureTimeMilliseconds = 20 });
        Assert.Equal(20, configured.GetProperty("exposureTimeMilliseconds").GetDouble());

        using (var snapshot = await service.Client.GetAsync($"{streams}/live/snapshot"))
        {
            Assert.Equal(HttpStatusCode.OK, snapshot.StatusCode);
            Assert.StartsWith("image/", snapshot.Content.Headers.ContentType?.MediaType);
            Assert.NotEmpty(await snapshot.Content.ReadAsByteArrayAsync());
        }

        // Headers-only read, since an event stream keeps the response open and reading it whole
        // would not return.
        using (var request = new HttpRequestMessage(HttpMethod.Get, $"{streams}/live/stream"))
        using (var stream = await service.Client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead))
        {
            Assert.Equal("text/event-stream", stream.Content.Headers.ContentType?.MediaType);
            using var reader = new StreamReader(await stream.Content.ReadAsStreamAsync());
            string? line;
            // Skips event names, comments and blank lines up to the first data line, stopping at
            // the end of the stream.
            while ((line = await reader.ReadLineAsync()) is not null && !line.StartsWith("data: "))
            {
            }

            // Each frame is JSON carrying the mime type and the image as Base64.
            var frame = JsonDocument.Parse(line!["data: ".Length..]).RootElement;
            Assert.StartsWith("image/", frame.GetProperty("mimeType").GetString());
            Assert.NotEmpty(Convert.FromBase64String(frame.GetProperty("image").GetString()!));
        }

        Assert.Contains((await service.SendAsync(HttpMethod.Get, streams)).EnumerateArray(), s => s.GetProperty("sourceKey").GetString() == "live");
        Assert.True((await service.SendAsync(HttpMethod.Delete, $"{streams}/live")).GetBoolean());
        Assert.Empty((await service.SendAsync(HttpMethod.Get, streams)).EnumerateArray());
        // Stopping the same stream a second time answers E37.
        using var stopped = await service.Client.DeleteAsync($"{streams}/live");
        await DeviceSteps.AssertErrorAsync(stopped, HttpStatusCode.NotFound, "E37");
    }
}
