/*
 * Tracks open image streams per device and source, forwarding start, stop, configure, snapshot and
 * streaming calls to the connected device. Each stream is an ImageStream held in a concurrent
 * dictionary under a "deviceId:sourceKey" key. StartStream adds it, while StopStream,
 * StopAllStreamsForDevice or a device's DeviceDisconnected event removes it and stops it on the
 * device. ConfigureStream, GetSnapshot and StreamImages need an existing entry and find it through
 * GetStream, which refreshes its last-access time.
 */
using System.Collections.Concurrent;

using AutomaticInterface;

using Jalsavo.Sdk.Devices.Business.Entities;
using Jalsavo.Sdk.Devices.Business.Errors;
using Jalsavo.Sdk.Devices.Business.Services.Devices;


namespace Jalsavo.Sdk.Devices.Business.Services.DevicesImageStreaming;

/// <summary>
/// Service to manage image streaming for devices
/// </summary>
[GenerateAutomaticInterface]
public class DevicesImageStreamingService : IDevicesImageStreamingService
{
    private readonly IDevicesService _devicesService;
    /// <summary>
    /// Keys come from GetStreamKey, and values are removed with TryRemove, so a stream is stopped
    /// on the device by at most one remover.
    /// </summary>
    private readonly ConcurrentDictionary<string, ImageStream> _activeStreams = [];

    /// <summary>
    /// Initializes a new instance of the <see cref="DevicesImageStreamingService"/> class
    /// </summary>
    /// <param name="devicesService">The devices service instance</param>
    public DevicesImageStreamingService(
        IDevicesService devicesService)
    {
        _devicesService = devicesService;

        // Lets a device disconnect clear that device's streams without any call to StopStream.
        devicesService.DeviceDisconnected += this.OnDeviceDisconnected;
    }

    private void OnDeviceDisconnected(object? sender, string deviceId)
    {
        // Stop all image streams for this device
        this.StopAllStreamsForDevice(deviceId);
    }

    /// <inheritdoc />
    public ImageStream StartStream(
        string deviceId,
        string sourceKey,
        double? exposureTimeMilliseconds = null,
        double? scaleFactor = 1,
        string? mimeType = null,
        double? quality = null)
    {
        // Only devices the devices service reports as connected can stream; otherwise a connect
        // error is thrown and nothing is recorded.
        ConnectedDevice? device = _devicesService.GetConnectedDevice(deviceId);

        if (device == null)
        {
            throw new DeviceConnectException(
                DeviceSdkErrorCodes.E6UnableToConnectDeviceNotAvailable,
                $"Device '{deviceId}' is not connected.",
                ExceptionCategory.NotAvailable);
        }

        string streamKey = GetStreamKey(deviceId, sourceKey);

        // The stored record fills in defaults (scale 1.0, image/png, quality 0.85), but the device
        // is given the arguments as passed, nulls included.
        ImageStream stream = new()
        {
            DeviceId = deviceId,
            SourceKey = sourceKey,
            Device = device,
            ExposureTimeMilliseconds = exposureTimeMilliseconds,
            ScaleFactor = scaleFactor ?? 1.0,
            MimeType = mimeType ?? "image/png",
            Quality = quality ?? 0.85,
        };

        device.StartImageStream(
            sourceKey,
            exposureTimeMilliseconds,
            scaleFactor,
            mimeType,
            quality);
        // Listed only once the device has started it, and overwrites any entry for the same device
        // and source.
        _activeStreams[streamKey] = stream;

        return stream;
    }

    /// <inheritdoc />
    public bool StopStream(string deviceId, string sourceKey)
    {
        string streamKey = GetStreamKey(deviceId, sourceKey);

        // Returns false without touching the device when the pair isn't tracked.
        if (_activeStreams.TryRemove(streamKey, out ImageStream? stream))
        {
            stream.Device.StopImageStream(sourceKey);

            return true;
        }

        return false;
    }

    /// <inheritdoc />
    public ImageStream? GetStream(string deviceId, string sourceKey)
    {
        string streamKey = GetStreamKey(deviceId, sourceKey);

        _ = _activeStreams.TryGetValue(streamKey, out ImageStream? stream);

        // Every lookup through here counts as an access, including lookups from ConfigureStream,
        // GetSnapshot and StreamImages.
        if (stream != null)
        {
            // Update last accessed time
            stream.LastAccessedAt = DateTimeOffset.UtcNow;
        }

        return stream;
    }

    /// <inheritdoc />
    public ImageStream ConfigureStream(
        string deviceId,
        string sourceKey,
        double? exposureTimeMilliseconds = null,
        double? scaleFactor = null,
        string? mimeType = null,
        double? quality = null)
    {
        // Fails with a not-found error before anything is sent to the device when no stream was
        // started for this pair.
        ImageStream? stream = this.GetStream(deviceId, sourceKey)
            ?? throw new DeviceImageException(
                DeviceSdkErrorCodes.E37ImageStreamNotFound,
                $"Image stream for device '{deviceId}' and source '{sourceKey}' not found.",
                ExceptionCategory.NotAvailable);

        // Update stream settings
        if (exposureTimeMilliseconds.HasValue)
        {
            stream.ExposureTimeMilliseconds = exposureTimeMilliseconds.Value;
        }

        if (scaleFactor.HasValue)
        {
            stream.ScaleFactor = scaleFactor.Value;
        }

        // An empty MIME type leaves the stored one unchanged, though the device still receives it
        // as given.
        if (!string.IsNullOrEmpty(mimeType))
        {
            stream.MimeType = mimeType;
        }

        if (quality.HasValue)
        {
            stream.Quality = quality.Value;
        }

        // Apply configuration to the device
        stream.Device.ConfigureImageStream(sourceKey, exposureTimeMilliseconds, scaleFactor, mimeType, quality);

        return stream;
    }

    /// <inheritdoc />
    public async Task<(byte[] Bytes, string MimeType)> GetSnapshot(string deviceId, string sourceKey)
    {
        ImageStream? stream = this.GetStream(deviceId, sourceKey)
            ?? throw new DeviceImageException(
                DeviceSdkErrorCodes.E37ImageStreamNotFound,
                $"Image stream for device '{deviceId}' and source '{sourceKey}' not found.",
                ExceptionCategory.NotAvailable);

        (byte[] Bytes, string MimeType) imageData = await stream.Device.GetImageStreamSnapshot(sourceKey);

        // Cache the result and update timestamp
        stream.LastImageData = imageData.Bytes;
        stream.LastImageMimeType = imageData.MimeType;
        // The time is taken after the snapshot returns, so it records when the image reached this
        // service.
        stream.LastImageTimestamp = DateTimeOffset.UtcNow;

        return imageData;
    }

    /// <inheritdoc />
    public IAsyncEnumerable<(byte[] Image, string MimeType, DateTimeOffset Timestamp)> StreamImages(
        string deviceId,
        string sourceKey,
        CancellationToken cancellationToken)
    {
        // StreamImages isn't an iterator itself, so a missing stream throws at call time rather
        // than on first enumeration.
        ImageStream? stream = this.GetStream(deviceId, sourceKey)
            ?? throw new DeviceImageException(
                DeviceSdkErrorCodes.E37ImageStreamNotFound,
                $"Image stream for device '{deviceId}' and source '{sourceKey}' not found.",
                ExceptionCategory.NotAvailable);

        return stream.Device.StreamImages(sourceKey, cancellationToken);
    }

    /// <inheritdoc />
    public IEnumerable<ImageStream> GetAllStreams() => _activeStreams.Values;

    /// <inheritdoc />
    public void StopAllStreamsForDevice(string deviceId)
    {
        // Keys are copied to a list first. The trailing colon keeps device cam1 from matching
        // cam10:rgb, since only keys beginning with cam1: qualify.
        List<string> streamsToRemove = [.. _activeStreams.Keys.Where(key => key.StartsWith($"{deviceId}:"))];

        foreach (string key in streamsToRemove)
        {
            // TryRemove skips keys removed elsewhere in the meantime, so a stream already removed
            // by StopStream isn't stopped twice.
            if (_activeStreams.TryRemove(key, out ImageStream? stream))
            {
                stream.Device.StopImageStream(stream.SourceKey);
            }
        }
    }

    /// <summary>
    /// For example, device cam1 and source rgb give cam1:rgb.
    /// </summary>
    private static string GetStreamKey(string deviceId, string sourceKey)
    {
        return $"{deviceId}:{sourceKey}";
    }
}
