/*
 * Body for starting a scan; only DeviceClass is required, and both filters are optional.
 */
using System.ComponentModel.DataAnnotations;

namespace Jalsavo.ElementsHub.Endpoints.Scan.Satellite;

public record StartScanRequestV1Dto
{
    [Required] public required string DeviceClass { get; init; }
    public string? SerialNumberFilter { get; init; }
    public string? IpAddressFilter { get; init; }
}
