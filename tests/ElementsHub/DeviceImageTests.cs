using Xunit;

namespace Jalsavo.ElementsHub.Tests.ElementsHub;

/// <summary>
/// Job 9, single image: the image bytes come back with the device's mime type.
/// </summary>
public class DeviceImageTests(ServiceFixture service) : IClassFixture<ServiceFixture>
{
    [Theory]
    [InlineData("aesthetix", "image/png", new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' })]
    [InlineData("id-inline", "image/bmp", new byte[] { (byte)'B', (byte)'M' })]
    public async Task ImageComesBackWithTheDevicesMimeType(string deviceClass, string mimeType, byte[] signature)
    {
        var identifier = await service.ConnectAsync(deviceClass);

        using var response = await service.Client.GetAsync($"v1/devices/{identifier}/images/camera?exposureTimeMilliseconds=10");
        var image = await response.Content.ReadAsByteArrayAsync();

        Assert.True(response.IsSuccessStatusCode, $"{(int)response.StatusCode}");
        // Compared ignoring case, since media types are case-insensitive.
        Assert.Equal(mimeType, response.Content.Headers.ContentType?.MediaType, ignoreCase: true);
        Assert.Equal(signature, image.Take(signature.Length));
    }
}
