/*
 * Registers AutoMapper maps from system-check entities to their V1 DTOs. A run's Results map into
 * the DTO's Runs through the result map declared first.
 */
using Jalsavo.SeltaVex.Services.SystemCheck.Entities;
using AutoMapper;

namespace Jalsavo.ElementsHub.Endpoints.SystemCheck;

public class SystemCheckDtoMapperProfile : Profile
{
    public SystemCheckDtoMapperProfile()
    {
        CreateMap<SystemCheckResult, SystemCheckResultDtoV1>()
            .ForMember(dto => dto.Status, _ => { })
            .ForMember(dto => dto.RunIdentifier, member => member.MapFrom(entity => entity.RunIdentifier))
            .ForMember(dto => dto.Details, member => member.MapFrom(entity => entity.Details));

        // Runs has only a getter, so the mapped results must go into the list the DTO already
        // holds.
        CreateMap<SystemCheckRun, SystemCheckRunDtoV1>()
            .ForMember(dto => dto.Passed, member => member.MapFrom(entity => entity.Passed))
            .ForMember(dto => dto.Runs, member => member.MapFrom(entity => entity.Results));
    }
}
