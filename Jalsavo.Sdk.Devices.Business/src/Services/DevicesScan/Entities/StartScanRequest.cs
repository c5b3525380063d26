namespace Jalsavo.Sdk.Devices.Business.Services.DevicesScan.Entities;

/// <summary>
/// Parameters to start an async scan process
/// </summary>
public class StartScanRequest
{
    /// <summary>
    /// The device class key to search for. e.g. "VisionSpectrophotometer"
    /// </summary>
    public required string DeviceClass { get; init; }

    /// <summary>
    /// The device serial number to filter for. Wildcards are not supported. e.g. "CY123456H"
    /// </summary>
    public string? SerialNumberFilter { get; init; }

    /// <summary>
    /// The device IP address to filter for. Wildcards are supported for octets and the last octet. e.g. "192.168.**.*"
    /// </summary>
    public string? IpAddressFilter { get; init; }
}
