// Stand-in for the Stemmer Imaging Common Vision Blox (CVB) .NET SDK, namespace Stemmer.Cvb (vendor assemblies,
// not served). It holds only the members the IdInline camera path calls. No CVB runtime is present here, so
// discovery finds no camera and opening one fails.
using Stemmer.Cvb.Driver;
using Stemmer.Cvb.GenApi;

namespace Stemmer.Cvb;

/// <summary>Finds and opens cameras.</summary>
public static class DeviceFactory
{
    /// <summary>Without a CVB runtime no camera is ever discovered.</summary>
    public static IEnumerable<DiscoveryInformation> Discover() => [];

    /// <summary>Without a CVB runtime no camera can be opened.</summary>
    public static Device Open(DiscoveryInformation info, AcquisitionStack stack) =>
        throw new NotSupportedException("Common Vision Blox is not available: no camera can be opened.");
}

/// <summary>Acquisition stack to open a device with.</summary>
public enum AcquisitionStack
{
    PreferVin
}

/// <summary>How a device's image description is refreshed.</summary>
public enum DeviceUpdateMode
{
    UpdateDeviceImage
}

/// <summary>An opened camera. Only <see cref="DeviceFactory.Open"/> creates one, and it always fails here.</summary>
public class Device : IDisposable
{
    private Device()
    {
    }

    public IReadOnlyDictionary<string, NodeMap> NodeMaps { get; } = new Dictionary<string, NodeMap>();

    public ImageRect ImageRect { get; } = new();

    public Driver.Stream Stream => throw new NotSupportedException("Common Vision Blox is not available.");

    public void Dispose()
    {
    }
}

/// <summary>The device's image area.</summary>
public class ImageRect
{
    public void Update(DeviceUpdateMode mode)
    {
    }
}

/// <summary>A time span in microseconds.</summary>
public readonly struct UsTimeSpan(long microseconds)
{
    private readonly long _microseconds = microseconds;

    public static explicit operator UsTimeSpan(TimeSpan span) => new(span.Ticks / 10);
}

/// <summary>An acquired image.</summary>
public class Image
{
    public IReadOnlyList<ImagePlane> Planes { get; init; } = [];
}

/// <summary>One plane of an image.</summary>
public class ImagePlane(IntPtr basePtr)
{
    public LinearAccessData GetLinearAccess() => new(basePtr);
}

/// <summary>Linear memory access to an image plane.</summary>
public readonly struct LinearAccessData(IntPtr basePtr)
{
    public IntPtr BasePtr { get; } = basePtr;
}
