/*
 * Defines an AutoMapper map from the version 1 service settings DTO to the SDK ServiceSettings
 * entity, pairing up the two directory values.
 */
using AutoMapper;

namespace Jalsavo.ElementsHub.Endpoints.Lifecycle.Satellite;

/// <summary>
/// Lifecycle context mapper profile.
/// </summary>
public class LifecycleMapperProfile : Profile
{
    /// <summary>
    /// Constructor.
    /// </summary>
    public LifecycleMapperProfile()
    {
        // The explicit ForMember calls are needed because the entity names carry a Devices prefix,
        // so convention matching would not pair DataDirectory with DevicesDataDirectory.
        CreateMap<ServiceSettingsV1Dto, Jalsavo.Sdk.Devices.Business.Entities.ServiceSettings>()
            .ForMember(entity => entity.DevicesDataDirectory,
                       member => member.MapFrom(dto => dto.DataDirectory))
            .ForMember(entity => entity.DevicesLogDirectory,
                       member => member.MapFrom(dto => dto.LogDirectory))
            ;
    }
}
