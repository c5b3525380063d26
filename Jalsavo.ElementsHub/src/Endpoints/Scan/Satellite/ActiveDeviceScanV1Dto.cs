/*
 * Carries one device scan to API clients; the identifier, filter and status are required, and the
 * found-device list defaults to empty.
 */
using System;

namespace Jalsavo.ElementsHub.Endpoints.Scan.Satellite
{
    public record ActiveDeviceScanV1Dto
    {
        public required string Identifier { get; init; }

        public required ScanFilterV1Dto ScanFilter { get; init; }

        public required string Status { get; init; }

        public string[] FoundDevices { get; init; } = Array.Empty<string>();
    }
}
