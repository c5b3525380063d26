using AutoMapper;

namespace Jalsavo.ElementsHub.Business.Entities;

public class DeviceMapperProfile : Profile
{
  public DeviceMapperProfile()
  {
    // Maps the SDK Device onto the version 1 DTO one member at a time, each from the property of
    // the same name. A new DTO member needs a matching Device property or its own ForMember here.
    CreateMap<Jalsavo.Sdk.Devices.Business.Entities.Device, DeviceV1Dto>()
      .ForMember(
        entity => entity.Identifier,
        member => member.MapFrom(dto => dto.Identifier))
      .ForMember(
        entity => entity.DeviceClass,
        member => member.MapFrom(dto => dto.DeviceClass))
      .ForMember(
        entity => entity.SerialNumber,
        member => member.MapFrom(dto => dto.SerialNumber))
      .ForMember(
        entity => entity.SerialNumbers,
        member => member.MapFrom(dto => dto.SerialNumbers))
      .ForMember(
        entity => entity.HardwareVersion,
        member => member.MapFrom(dto => dto.HardwareVersion))
      .ForMember(
        entity => entity.FirmwareVersion,
        member => member.MapFrom(dto => dto.FirmwareVersion))
      .ForMember(
        entity => entity.SoftwareVersion,
        member => member.MapFrom(dto => dto.SoftwareVersion))
      .ForMember(
        entity => entity.ComponentVersions,
        member => member.MapFrom(dto => dto.ComponentVersions));
  }
}
