/*
 * Filter shape sent back for an active scan; only DeviceClass must be set.
 */
using System.ComponentModel.DataAnnotations;

namespace Jalsavo.ElementsHub.Endpoints.Scan.Satellite;

public record ScanFilterV1Dto
{
    [Required] public required string DeviceClass { get; init; }

    public string SerialNumberFilter { get; init; }

    public string IpAddressFilter { get; init; }
}
