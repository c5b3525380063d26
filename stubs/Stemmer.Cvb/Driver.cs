// Stand-in for the Stemmer Imaging Common Vision Blox (CVB) .NET SDK, namespace Stemmer.Cvb.Driver (vendor
// assemblies, not served): discovery entries and the acquisition stream, with only the members the IdInline
// camera path calls. No CVB runtime is present here, so no entry is ever discovered and no stream runs.
namespace Stemmer.Cvb.Driver;

/// <summary>Keys of the properties a discovery entry carries.</summary>
public enum DiscoveryProperties
{
    DeviceUsedDriverType,
    DeviceSerialNumber,
    DeviceIP
}

/// <summary>One discovered camera.</summary>
public class DiscoveryInformation
{
    private readonly Dictionary<DiscoveryProperties, string> _properties = new();

    private readonly Dictionary<string, string> _parameters = new();

    /// <summary>A property the entry lacks throws, as a real entry does.</summary>
    public string this[DiscoveryProperties property] => _properties[property];

    public void SetParameter(string name, string value) => _parameters[name] = value;
}

/// <summary>Result of waiting for an image.</summary>
public enum WaitStatus
{
    Ok
}

/// <summary>A camera's acquisition stream. Only an opened <see cref="Device"/> hands one out.</summary>
public class Stream : IDisposable
{
    private const string NotAvailable = "Common Vision Blox is not available.";

    public void Start() => throw new NotSupportedException(NotAvailable);

    public void Abort()
    {
    }

    public Image WaitFor(UsTimeSpan timeout, out WaitStatus status) => throw new NotSupportedException(NotAvailable);

    public void Dispose()
    {
    }
}
