/*
 * Configures AutoMapper to turn an available-device entity into its DTO, reusing the
 * Device-to-DeviceV1Dto map for shared members and writing the discovery timestamp as an ISO 8601
 * round-trip ("O") string.
 */
using AutoMapper;
using Jalsavo.ElementsHub.Business.Entities;
using Jalsavo.Sdk.Devices.Business.Entities;
using Jalsavo.Sdk.Devices.Business.Services.Devices;

namespace Jalsavo.ElementsHub.Endpoints.AvailableDevices.Satellite
{
    /// <summary>
    /// Available device mapper profile for mapping
    /// <see cref="Sdk.Devices.Business.Entities.AvailableDevice"/> to
    /// <see cref="AvailableDeviceV1Dto"/>.
    /// </summary>
    public class AvailableDeviceMapperProfile : Profile
    {
        public AvailableDeviceMapperProfile()
        {
            // IncludeBase only works if a Device-to-DeviceV1Dto map is registered in the same
            // configuration.
            CreateMap<AvailableDevice, AvailableDeviceV1Dto>()
                .IncludeBase<Device, DeviceV1Dto>()
                .ForMember(dto => dto.Discovered, member => member
                    .MapFrom(entity => entity.Discovered.ToString("O")));
        }
    }
}
