using AutoMapper;
using Jalsavo.DataVault.Entities.Base;
using Jalsavo.DataVault.Entities.Business.Meta;
using Jalsavo.DataVault.Entities.Business.Measurements;
using Jalsavo.DataVault.Entities.Business.Tuples;
using Jalsavo.DataVault.Entities.Business.Vaults;

namespace Jalsavo.DataVault.Entities.Converters;

/// <summary>
/// Single point for converting between stored entities and generic transfer objects through one
/// shared AutoMapper configuration.
/// </summary>
public static class GenericDtoConverters
{
    /// <summary>
    /// The configuration is built once per process and shared by all conversions, so the profile
    /// must hold every mapping used below.
    /// </summary>
    private static readonly MapperConfiguration _mapperConfiguration = new MapperConfiguration(config =>
    {
        config.AddProfile<GenericDtoMapperProfile>();
        // With AllowNullCollections, null collections stay null instead of becoming empty ones.
        config.AllowNullCollections = true;
    });

    /// <summary>
    /// One mapper instance serves every call and is created when the class is first used.
    /// </summary>
    private static readonly IMapper _mapper = _mapperConfiguration.CreateMapper();

    /// <summary>
    /// Converts a VaultEntity to a VaultGenericDto.
    /// </summary>
    /// <param name="vault">The VaultEntity to be converted.</param>
    /// <returns>A VaultGenericDto representation of the VaultEntity.</returns>
    public static VaultGenericDto? ToGenericDto(this Vault vault)
    {
        // The destination is declared nullable so a null source can map to null instead of a new
        // empty object.
        return _mapper.Map<Vault, VaultGenericDto?>(vault);
    }

    /// <summary>
    /// Converts a VaultGenericDto to a VaultEntity.
    /// </summary>
    /// <param name="vaultDto">The VaultGenericDto to be converted.</param>
    /// <returns>A VaultEntity representation of the VaultGenericDto.</returns>
    public static Vault? ToEntity(this VaultGenericDto? vaultDto)
    {
        // Reverse of ToGenericDto for vaults, using the same profile.
        return _mapper.Map<VaultGenericDto?, Vault>(vaultDto);
    }

    /// <summary>
    /// Converts a MeasurementMetaEntity to a MeasurementMetaGenericDto.
    /// </summary>
    /// <param name="measurementMeta">The MeasurementMetaEntity to be converted.</param>
    /// <returns>A MeasurementMetaGenericDto representation of the MeasurementMetaEntity.</returns>
    public static MeasurementMetaGenericDto? ToGenericDto(this MeasurementMeta measurementMeta)
    {
        return _mapper.Map<MeasurementMeta, MeasurementMetaGenericDto?>(measurementMeta);
    }

    /// <summary>
    /// Converts a MeasurementMetaGenericDto to a MeasurementMetaEntity.
    /// </summary>
    /// <param name="measurementMetaDto">The MeasurementMetaGenericDto to be converted.</param>
    /// <returns>A MeasurementMetaEntity representation of the MeasurementMetaGenericDto.</returns>
    public static MeasurementMeta? ToEntity(this MeasurementMetaGenericDto? measurementMetaDto)
    {
        return _mapper.Map<MeasurementMetaGenericDto?, MeasurementMeta>(measurementMetaDto);
    }

    /// <summary>
    /// Converts a MeasurementComponent to a MeasurementComponentGenericDto.
    /// </summary>
    /// <param name="measurementComponent">The measurementComponent to be converted.</param>
    /// <returns>A MeasurementComponentGenericDto representation of the measurementComponent.</returns>
    public static MeasurementComponentGenericDto? ToGenericDto(this MeasurementComponent? measurementComponent)
    {
        return _mapper.Map<MeasurementComponent, MeasurementComponentGenericDto?>(measurementComponent);
    }

    /// <summary>
    /// Converts a MeasurementComponentGenericDto to a MeasurementComponent.
    /// </summary>
    /// <param name="measurementComponentDto">The MeasurementComponentGenericDto to be converted.</param>
    /// <returns>A MeasurementComponent representation of the measurementComponentDto.</returns>
    public static MeasurementComponent? ToEntity(this MeasurementComponentGenericDto? measurementComponentDto)
    {
        return _mapper.Map<MeasurementComponentGenericDto?, MeasurementComponent>(measurementComponentDto);
    }

    /// <summary>
    /// Converts a MeasurementComponentMetaTuple to a MeasurementComponentMetaTupleGenericDto.
    /// </summary>
    /// <param name="measurementComponentMetaTuple">The MeasurementComponentMetaTuple to be converted.</param>
    /// <returns>A MeasurementComponentMetaTupleGenericDto representation of the MeasurementComponentMetaTuple.</returns>
    public static MeasurementComponentMetaTupleGenericDto? ToGenericDto(this MeasurementComponentMetaTuple measurementComponentMetaTuple)
    {
        return _mapper.Map<MeasurementComponentMetaTuple, MeasurementComponentMetaTupleGenericDto?>(measurementComponentMetaTuple);
    }

    /// <summary>
    /// Converts a MeasurementComponentMetaTupleGenericDto to a MeasurementComponentMetaTuple.
    /// </summary>
    /// <param name="measurementComponentMetaTupleDto">The MeasurementComponentMetaTupleGenericDto to be converted.</param>
    /// <returns>A MeasurementComponentMetaTuple representation of the MeasurementComponentMetaTupleGenericDto.</returns>
    public static MeasurementComponentMetaTuple? ToEntity(this MeasurementComponentMetaTupleGenericDto? measurementComponentMetaTupleDto)
    {
        return _mapper.Map<MeasurementComponentMetaTupleGenericDto?, MeasurementComponentMetaTuple>(measurementComponentMetaTupleDto);
    }

    /// <summary>
    /// Hash data maps through the same shared profile as the other types.
    /// </summary>
    public static HashDataGenericDto? ToGenericDto(this HashData hashData)
    {
        return _mapper.Map<HashData, HashDataGenericDto?>(hashData);
    }

    public static HashData? ToEntity(this HashDataGenericDto? dto)
    {
        return _mapper.Map<HashDataGenericDto?, HashData>(dto);
    }

    /// <summary>
    /// The Business.Measurements qualifier in the signature names the same types the mapper call
    /// uses.
    /// </summary>
    public static Business.Measurements.FileMetadataGenericDto? ToGenericDto(this Business.Measurements.FileMetadata entity)
    {
        return _mapper.Map<FileMetadata, FileMetadataGenericDto?>(entity);
    }

    public static Business.Measurements.FileMetadata? ToEntity(this FileMetadataGenericDto? dto)
    {
        return _mapper.Map<FileMetadataGenericDto?, FileMetadata>(dto);
    }

    public static Business.Measurements.FileReferenceDataGenericDto? ToGenericDto(this Business.Measurements.FileReferenceData entity)
    {
        return _mapper.Map<FileReferenceData, FileReferenceDataGenericDto?>(entity);
    }

    public static FileReferenceData? ToEntity(this FileReferenceDataGenericDto? dto)
    {
        return _mapper.Map<FileReferenceDataGenericDto?, FileReferenceData>(dto);
    }
}
