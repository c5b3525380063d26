using System.CodeDom.Compiler;

namespace Jalsavo.Sdk.Devices.Business.Services.DevicesImageStreaming;

[GeneratedCode("AutomaticInterface", "")]
public interface IDevicesImageStreamingService
{
    /// <summary>
    /// Starts a new image stream for a device.
    /// Stops and replaces any existing stream for the same device.
    /// </summary>
    /// <param name="deviceId">The identifier of the connected device.</param>
    /// <param name="sourceKey">The key of the video source to stream from.</param>
    /// <param name="exposureTimeMilliseconds">Optional exposure time in milliseconds.</param>
    /// <param name="scaleFactor">Optional scale factor (0.0–1.0).</param>
    /// <param name="mimeType">Optional image MIME type (defaults to image/png).</param>
    /// <param name="quality">Optional JPEG quality (0.0–1.0, default 0.8).</param>
    /// <returns>The created image stream.</returns>
    ImageStream StartStream(string deviceId, string sourceKey, double? exposureTimeMilliseconds = null, double? scaleFactor = 1.0, string? mimeType = null, double? quality = null);

    /// <summary>
    /// Stops an active stream without removing it.
    /// </summary>
    /// <param name="deviceId">The device identifier.</param>
    /// <param name="sourceKey">The video source key.</param>
    /// <returns>True if stopped; false if stream not found.</returns>
    bool StopStream(string deviceId, string sourceKey);

    /// <summary>
    /// Gets a stream by device and source.
    /// </summary>
    ImageStream? GetStream(string deviceId, string sourceKey);

    /// <summary>
    /// Updates an existing stream's configuration.
    /// Properties not specified are left unchanged.
    /// </summary>
    ImageStream? ConfigureStream(string deviceId, string sourceKey, double? exposureTimeMilliseconds = null, double? scaleFactor = null, string? mimeType = null, double? quality = null);

    /// <summary>
    /// Captures a single snapshot outside the streaming loop using a temporary capture session. 
    /// If a stream is running for the same source, it is paused during capture, then resumed. 
    /// </summary>
    Task<(byte[]? Bytes, string? MimeType)> GetSnapshot(string deviceId, string sourceKey);

    /// <summary>
    /// Asynchronously enumerates images for a specific device and optionally a specific source over time.
    /// </summary>
    IAsyncEnumerable<(byte[]? Image, string? MimeType, DateTimeOffset Timestamp)> StreamImages(
        string deviceId,
        string sourceKey,
        CancellationToken cancellationToken);

    /// <summary>
    /// Gets all active streams for a device.
    /// </summary>
    IEnumerable<ImageStream> GetAllStreams();

    /// <summary>
    /// Stops all streams for a device (called when device disconnects).
    /// </summary>
    void StopAllStreamsForDevice(string deviceId);
}
