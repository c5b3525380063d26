/*
 * Sets up AutoMapper conversions for the v1 scan endpoints. Start requests map inward from DTO to
 * entity. Scan filters and active scans map outward from entity to DTO, with each member named
 * explicitly.
 */
using AutoMapper;
using Jalsavo.Sdk.Devices.Business.Services.DevicesScan.Entities;
using StartScanRequest = Jalsavo.Sdk.Devices.Business.Services.DevicesScan.Entities.StartScanRequest;

namespace Jalsavo.ElementsHub.Endpoints.Scan.Satellite;

public class DeviceScanMapperProfile : Profile
{
    public DeviceScanMapperProfile()
    {
        // Only the inbound direction is defined, so a StartScanRequest cannot be mapped back into
        // a StartScanRequestV1Dto.
        CreateMap<StartScanRequestV1Dto, StartScanRequest>()
            .ForMember(entity => entity.DeviceClass, member => member.MapFrom(dto => dto.DeviceClass))
            .ForMember(entity => entity.SerialNumberFilter, member => member.MapFrom(dto => dto.SerialNumberFilter))
            .ForMember(entity => entity.IpAddressFilter, member => member.MapFrom(dto => dto.IpAddressFilter));

        CreateMap<ScanFilter, ScanFilterV1Dto>()
            .ForMember(dto => dto.DeviceClass, member => member.MapFrom(entity => entity.DeviceClass))
            .ForMember(dto => dto.SerialNumberFilter, member => member.MapFrom(entity => entity.SerialNumberFilter))
            .ForMember(dto => dto.IpAddressFilter, member => member.MapFrom(entity => entity.IpAddressFilter));

        // The nested ScanFilter member is converted with the ScanFilter map above. FoundDevices is
        // copied into an array when the mapping runs.
        CreateMap<ActiveDeviceScan, ActiveDeviceScanV1Dto>()
            .ForMember(dto => dto.Identifier, member => member.MapFrom(entity => entity.Identifier))
            .ForMember(dto => dto.ScanFilter, member => member.MapFrom(entity => entity.ScanFilter))
            .ForMember(dto => dto.Status, member => member.MapFrom(entity => entity.Status))
            .ForMember(dto => dto.FoundDevices, member => member.MapFrom(entity => entity.FoundDevices.ToArray()));
    }
}
