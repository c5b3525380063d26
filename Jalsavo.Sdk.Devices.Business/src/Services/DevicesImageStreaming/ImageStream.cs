using Jalsavo.Sdk.Devices.Business.Entities;

namespace Jalsavo.Sdk.Devices.Business.Services.DevicesImageStreaming;

/// <summary>
/// Helper class for managing image streaming state
/// </summary>
public class ImageStream
{
    /// <summary>
    /// The device ID
    /// </summary>
    public required string DeviceId { get; init; }

    /// <summary>
    /// The source key identifying which image source
    /// </summary>
    public required string SourceKey { get; init; }

    /// <summary>
    /// The device instance
    /// </summary>
    public required Business.Entities.Device Device { get; init; }

    /// <summary>
    /// When the stream was started
    /// </summary>
    public DateTimeOffset StartedAt { get; init; } = DateTimeOffset.UtcNow;

    /// <summary>
    /// Last accessed timestamp
    /// </summary>
    public DateTimeOffset LastAccessedAt { get; set; } = DateTimeOffset.UtcNow;

    /// <summary>
    /// The exposure time in milliseconds used for image capture, or null to use default
    /// </summary>
    public double? ExposureTimeMilliseconds { get; set; }

    /// <summary>
    /// The scale factor of output image relative to camera's native image size
    /// </summary>
    public double ScaleFactor { get; set; } = 1.0;

    /// <summary>
    /// The mime type used to encode the image content in ImageData
    /// </summary>
    public string MimeType { get; set; } = "image/png";

    /// <summary>
    /// The image compression quality from 0.0 to 1.0
    /// </summary>
    public double Quality { get; set; } = 0.85;

    /// <summary>
    /// Last captured image data
    /// </summary>
    public byte[]? LastImageData { get; set; }

    /// <summary>
    /// Timestamp for <see cref="LastImageData"/>
    /// </summary>
    public DateTimeOffset? LastImageTimestamp { get; set; }

    /// <summary>
    /// Mime type of <see cref="LastImageData"/>
    /// </summary>
    public string? LastImageMimeType { get; set; }
}
