/*
 * Configures AutoMapper maps that turn device entities into V1 DTOs, plus one reverse map that
 * turns incoming parameter DTOs back into entities. Connected devices reuse the base device map,
 * and operation definitions nest their parameter maps. Calibration intervals are sent as whole
 * seconds rather than time spans.
 */
using AutoMapper;
using Jalsavo.Sdk.Devices.Business.Entities;
using Jalsavo.ElementsHub.Endpoints.ConnectedDevices.Satellite.Definitions;
using Jalsavo.Sdk.Devices.Business.Helpers;
using Jalsavo.SeltaVex.Helpers;
using System.Text.Json;
using Jalsavo.ElementsHub.Business.Entities;

namespace Jalsavo.ElementsHub.Endpoints.ConnectedDevices.Satellite;

public class ConnectedDeviceMapperProfile : Profile
{
    /// <summary>
    /// Static, so every instance of this profile shares one converter for parameter values.
    /// </summary>
    private static readonly JsonElementToObjectConverter _jsonElementConverter = new JsonElementToObjectConverter();

    public ConnectedDeviceMapperProfile()
    {
        // IncludeBase pulls in the Device to DeviceV1Dto member setup, so that base map must be
        // registered in the same configuration. ConnectTime is sent as the text that ToUtcString
        // produces.
        CreateMap<ConnectedDevice, ConnectedDeviceV1Dto>()
            .IncludeBase<Jalsavo.Sdk.Devices.Business.Entities.Device, DeviceV1Dto>()
            .ForMember(dto => dto.ConnectTime, member => member.MapFrom(entity => entity.ConnectTime.ToUtcString()));

        CreateMap<DeviceCommandDefinition, DeviceCommandDefinitionV1Dto>()
            .ForMember(dto => dto.Identifier, member => member.MapFrom(entity => entity.Identifier))
            .ForMember(dto => dto.Title, member => member.MapFrom(entity => entity.Title))
            .ForMember(dto => dto.Parameters, member => member.MapFrom(entity => entity.Parameters));

        CreateMap<DeviceCalibrationDefinition, DeviceCalibrationDefinitionV1Dto>()
           .ForMember(dto => dto.Identifier, member => member.MapFrom(entity => entity.Identifier))
           .ForMember(dto => dto.Title, member => member.MapFrom(entity => entity.Title))
           .ForMember(dto => dto.Description, member => member.MapFrom(entity => entity.Description))
           .ForMember(dto => dto.Category, member => member.MapFrom(entity => entity.Category))
           .ForMember(dto => dto.Parameters, member => member.MapFrom(entity => entity.Parameters));

        // Type goes out as its ToString text, so the DTO never carries the entity's own Type
        // value.
        CreateMap<DeviceOperationParameterDefinition, DeviceCommandParameterDefinitionV1Dto>()
            .ForMember(dto => dto.Key, member => member.MapFrom(entity => entity.Key))
            .ForMember(dto => dto.Type, member => member.MapFrom(entity => entity.Type.ToString()))
            .ForMember(dto => dto.Description, member => member.MapFrom(entity => entity.Description));

        CreateMap<DeviceOperationParameter, DeviceOperationParameterV1Dto>()
            .ForMember(dto => dto.Key, member => member.MapFrom(entity => entity.Key))
            .ForMember(dto => dto.Value, member => member.MapFrom(entity => entity.Value));

        // Inbound direction: Value goes through the shared converter instead of being assigned
        // directly.
        CreateMap<DeviceOperationParameterV1Dto, DeviceOperationParameter>()
            .ForMember(entity => entity.Key, member => member.MapFrom(dto => dto.Key))
            .ForMember(entity => entity.Value, member => member.ConvertUsing(_jsonElementConverter, dto => dto.Value));

        // Relies on AutoMapper matching members by name, since no member is configured.
        CreateMap<CalibrationStatus, CalibrationStatusV1Dto>();

        // Convert.ToInt32 rounds half to even, so 90.5 seconds gives 90 and 91.5 gives 92. It
        // throws OverflowException past int range, about 68 years. A null interval stays null, and
        // the overdue value is in seconds despite its member name.
        CreateMap<CalibrationInfo, CalibrationInfoV1Dto>()
            .ForMember(dto => dto.RecommendedIntervalSeconds, member => member.MapFrom(entity => entity.RecommendedInterval.HasValue ? Convert.ToInt32(entity.RecommendedInterval.Value.TotalSeconds) : (int?)null))
            .ForMember(dto => dto.OverdueIntervalDaysSeconds, member => member.MapFrom(entity => entity.OverdueInterval.HasValue ? Convert.ToInt32(entity.OverdueInterval.Value.TotalSeconds) : (int?)null));
    }
}
