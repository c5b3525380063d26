using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using Xunit;

namespace Jalsavo.ElementsHub.Tests.ElementsHub;

/// <summary>
/// Jobs 11 and 12: a measurement comes back as a RAE binary file and as RAE JSON, and the binary file decodes
/// to the same measurement.
/// </summary>
public class DeviceMeasurementTests(ServiceFixture service) : IClassFixture<ServiceFixture>
{
    private static readonly object[] Parameters = [new { key = "metricGroupKeys", value = new[] { "gloss" } }];

    [Theory]
    [InlineData("aesthetix", "gloss=87.4")]
    [InlineData("id-inline", "haze.id:avg=0.9")]
    public async Task MeasurementComesBackAsRaeBinaryAndJsonAndDecodesToTheSameValues(string deviceClass, string measuredValue)
    {
        var identifier = await service.ConnectAsync(deviceClass);
        // The first trigger the device lists serves as the measurement key.
        var measurementKey = (await service.SendAsync(HttpMethod.Get, $"v1/devices/{identifier}/measurement-triggers"))[0].GetProperty("identifier").GetString();

        // Format 0 asks for the RAE binary file, and format 1 below asks for RAE JSON.
        using var binary = await service.Client.PostAsJsonAsync($"v1/devices/{identifier}/measurement-triggers",
            new { measurementKey, containerFormat = 0, parameters = Parameters });
        Assert.Equal(HttpStatusCode.OK, binary.StatusCode);
        Assert.Equal("application/octet-stream", binary.Content.Headers.ContentType?.MediaType);
        var file = await binary.Content.ReadAsByteArrayAsync();

        using var json = await service.Client.PostAsJsonAsync($"v1/devices/{identifier}/measurement-triggers",
            new { measurementKey, containerFormat = 1, parameters = Parameters });
        Assert.Equal(HttpStatusCode.OK, json.StatusCode);
        Assert.Equal("application/json", json.Content.Headers.ContentType?.MediaType);
        var jsonFile = await json.Content.ReadAsByteArrayAsync();

        // Both files go through the decode endpoint and must each hold exactly one measurement.
        var fromBinary = Assert.Single((await DecodeAsync(file)).GetProperty("measurements").EnumerateArray()).GetProperty("component");
        var fromJson = Assert.Single((await DecodeAsync(jsonFile)).GetProperty("measurements").EnumerateArray()).GetProperty("component");
        // Values read as name=raw JSON, so a number shows unquoted, as in gloss=87.4.
        Assert.Contains(measuredValue, Values(fromBinary));
        // The decoded binary must carry the same values as the JSON, in the same order.
        Assert.Equal(Values(fromJson), Values(fromBinary));
    }

    [Fact]
    public async Task UnknownTriggerFormatOrFileAnswersItsError()
    {
        var identifier = await service.ConnectAsync("id-inline");
        var measurementKey = (await service.SendAsync(HttpMethod.Get, $"v1/devices/{identifier}/measurement-triggers"))[0].GetProperty("identifier").GetString();

        using var unknownTrigger = await service.Client.PostAsJsonAsync($"v1/devices/{identifier}/measurement-triggers",
            new { measurementKey = "noSuchTrigger", containerFormat = 0 });
        // An unknown trigger is not found (E15). A known trigger with an unknown format is a bad
        // request (E16).
        await DeviceSteps.AssertErrorAsync(unknownTrigger, HttpStatusCode.NotFound, "E15");
        using var unknownFormat = await service.Client.PostAsJsonAsync($"v1/devices/{identifier}/measurement-triggers",
            new { measurementKey, containerFormat = 7 });
        await DeviceSteps.AssertErrorAsync(unknownFormat, HttpStatusCode.BadRequest, "E16");

        using var content = new MultipartFormDataContent { { new ByteArrayContent("not a RAE file"u8.ToArray()), "file", "broken.rae" } };
        using var broken = await service.Client.PostAsync("v1/measurements/decode", content);
        // Bytes that are no RAE file are refused as a bad request.
        Assert.Equal(HttpStatusCode.BadRequest, broken.StatusCode);
    }

    private async Task<JsonElement> DecodeAsync(byte[] file)
    {
        var part = new ByteArrayContent(file);
        // The part is sent as octet-stream, the type the binary answer came with.
        part.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
        using var content = new MultipartFormDataContent { { part, "file", "measurement.rae" } };
        return await service.SendAsync(HttpMethod.Post, "v1/measurements/decode", content);
    }

    /// <summary>
    /// Name and value of every component below the root, as JSON text.
    /// </summary>
    private static List<string> Values(JsonElement component) =>
        component.TryGetProperty("components", out var components) && components.ValueKind == JsonValueKind.Array
            ? components.EnumerateArray().SelectMany(c => Values(c).Prepend($"{c.GetProperty("name")}={Data(c)}")).ToList()
            : [];

    /// <summary>
    /// The raw JSON of data.value, or empty when there is no data object; a number 0.9 gives 0.9
    /// and a string gives it quoted.
    /// </summary>
    private static string Data(JsonElement component) =>
        component.TryGetProperty("data", out var data) && data.ValueKind == JsonValueKind.Object && data.TryGetProperty("value", out var value)
            ? value.GetRawText()
            : "";
}
