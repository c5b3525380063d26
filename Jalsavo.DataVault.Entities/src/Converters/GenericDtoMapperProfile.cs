/*
 * AutoMapper profile that pairs each entity with its GenericDto twin so that records can be turned
 * into serializable trees and back. Most pairs are mapped both ways with ReverseMap. Members
 * declared by interface (components, metadata, sources) get a one-way map from the interface and a
 * reverse map that builds a concrete record through As. A single measurement value becomes text
 * plus its full type name, so its two directions are written by hand. Data is declared as
 * IMeasurementData on both sides, so one catch-all map dispatches on the runtime type; any other
 * type is passed on as the same object.
 */
using AutoMapper;
using Jalsavo.DataVault.Entities.Base;
using Jalsavo.DataVault.Entities.Base.Helpers;
using Jalsavo.DataVault.Entities.Business.Meta;
using Jalsavo.DataVault.Entities.Business.Measurements;
using Jalsavo.DataVault.Entities.Business.Tuples;
using Jalsavo.DataVault.Entities.Business.Vaults;
using Newtonsoft.Json;

namespace Jalsavo.DataVault.Entities.Converters;

/// <summary>
/// Maps every entity to its GenericDto and back.
/// </summary>
public class GenericDtoMapperProfile : Profile
{
    /// <summary>
    /// Settings for values that have no custom serialization.
    /// </summary>
    private static readonly JsonSerializerSettings _valueSerializerSettings = new();

    public GenericDtoMapperProfile()
    {
        CreateMap<HashData, HashDataGenericDto>().ReverseMap();
        CreateMap<Vault, VaultGenericDto>().ReverseMap();
        CreateMap<MeasurementMeta, MeasurementMetaGenericDto>().ReverseMap();
        CreateMap<MeasurementComponentMetaTuple, MeasurementComponentMetaTupleGenericDto>().ReverseMap();
        CreateMap<FileMetadata, FileMetadataGenericDto>().ReverseMap();

        // Components, also where they are only known by their interface (metadata environment).
        CreateMap<MeasurementComponent, MeasurementComponentGenericDto>().ReverseMap();
        CreateMap<IMeasurementComponent<MeasurementComponent>, MeasurementComponentGenericDto>();
        // Metadata.Environment is declared as this interface, so As makes the mapper build a
        // MeasurementComponent through the map above, since an interface has no concrete type to
        // build.
        CreateMap<MeasurementComponentGenericDto, IMeasurementComponent<MeasurementComponent>>().As<MeasurementComponent>();

        CreateMap<IMetadata<MeasurementComponent>, MetadataGenericDto>();
        CreateMap<MetadataGenericDto, Metadata>();
        // As reuses the map to Metadata on the previous line, so that map has to stay registered.
        CreateMap<MetadataGenericDto, IMetadata<MeasurementComponent>>().As<Metadata>();

        CreateMap<IMeasurementSource, MeasurementSourceGenericDto>();
        CreateMap<MeasurementSourceGenericDto, MeasurementSource>();
        // As relies on the map to MeasurementSource on the previous line, just as metadata does.
        CreateMap<MeasurementSourceGenericDto, IMeasurementSource>().As<MeasurementSource>();

        // The value is stored as text plus its type name, so it is read back with its own type.
        CreateMap<SingleMeasurementData, SingleMeasurementDataGenericDto>()
            .ForMember(dto => dto.Value, options => options.MapFrom((data, _) =>
                TypeSerializationHelper.SerializeValue(data.Value, _valueSerializerSettings)))
            .ForMember(dto => dto.ValueType, options => options.MapFrom((data, _) =>
                data.Value?.GetType().FullName));
        // dto.Value is read with "as string", so a value that is not text reaches DeserializeValue
        // as null.
        CreateMap<SingleMeasurementDataGenericDto, SingleMeasurementData>()
            .ForMember(data => data.Value, options => options.MapFrom((dto, _) =>
                TypeSerializationHelper.DeserializeValue(dto.Value as string, dto.ValueType)));
        CreateMap<FileBinaryData, FileBinaryDataGenericDto>().ReverseMap();
        CreateMap<FileReferenceData, FileReferenceDataGenericDto>().ReverseMap();

        // Data is declared as IMeasurementData on both sides, so the runtime type picks the twin.
        CreateMap<IMeasurementData, IMeasurementData>().ConvertUsing((source, _, context) => source switch
        {
            SingleMeasurementData data => context.Mapper.Map<SingleMeasurementDataGenericDto>(data),
            SingleMeasurementDataGenericDto dto => context.Mapper.Map<SingleMeasurementData>(dto),
            FileBinaryData data => context.Mapper.Map<FileBinaryDataGenericDto>(data),
            FileBinaryDataGenericDto dto => context.Mapper.Map<FileBinaryData>(dto),
            FileReferenceData data => context.Mapper.Map<FileReferenceDataGenericDto>(data),
            FileReferenceDataGenericDto dto => context.Mapper.Map<FileReferenceData>(dto),
            _ => source,
        });
    }
}
