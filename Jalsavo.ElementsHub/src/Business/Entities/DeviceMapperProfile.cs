/*
 * Registers an AutoMapper profile that turns the SDK's Device entity into the DeviceV1Dto sent to
 * callers, copying the identifier, device class, serial numbers and the hardware, firmware,
 * software and component versions member by member.
 */
using AutoMapper;

namespace Jalsavo.ElementsHub.Business.Entities;

public class DeviceMapperProfile : Profile
{
  public DeviceMapperProfile()
  {
    // Each ForMember pairs a DTO property with the entity property of the same name, so a property
    // added to the DTO needs a matching entry here.
    CreateMap<Jalsavo.Sdk.Devices.Business.Entities.Device, DeviceV1Dto>()
      .ForMember(
        dto => dto.Identifier,
        member => member.MapFrom(entity => entity.Identifier))
      .ForMember(
        dto => dto.DeviceClass,
        member => member.MapFrom(entity => entity.DeviceClass))
      .ForMember(
        dto => dto.SerialNumber,
        member => member.MapFrom(entity => entity.SerialNumber))
      .ForMember(
        dto => dto.SerialNumbers,
        member => member.MapFrom(entity => entity.SerialNumbers))
      .ForMember(
        dto => dto.HardwareVersion,
        member => member.MapFrom(entity => entity.HardwareVersion))
      .ForMember(
        dto => dto.FirmwareVersion,
        member => member.MapFrom(entity => entity.FirmwareVersion))
      .ForMember(
        dto => dto.SoftwareVersion,
        member => member.MapFrom(entity => entity.SoftwareVersion))
      .ForMember(
        dto => dto.ComponentVersions,
        member => member.MapFrom(entity => entity.ComponentVersions));
  }
}
