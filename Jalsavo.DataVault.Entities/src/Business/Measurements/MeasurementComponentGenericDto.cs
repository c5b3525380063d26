using Jalsavo.DataVault.Entities.Base;

namespace Jalsavo.DataVault.Entities.Business.Measurements;

/// <summary>
/// Serializable measurement component.
/// </summary>
public record MeasurementComponentGenericDto : IdentifiableGenericDto
{
    /// <summary>
    /// Gets or sets the measurement type.
    /// </summary>
    public MeasurementTypes Type { get; set; }

    /// <summary>
    /// Gets or sets the measurement name.
    /// </summary>
    public string? Name { get; set; }

    /// <summary>
    /// Gets or sets the measurement timestamp.
    /// </summary>
    public DateTimeOffset? Timestamp { get; set; }

    /// <summary>
    /// Gets or sets the source timestamp.
    /// </summary>
    public DateTimeOffset? SourceTimestamp { get; set; }

    /// <summary>
    /// Gets or sets the measurement data object, one of the data GenericDtos.
    /// </summary>
    public IMeasurementData? Data { get; set; }

    /// <summary>
    /// Gets or sets the metadata object.
    /// </summary>
    public MetadataGenericDto? Metadata { get; set; }

    /// <summary>
    /// Gets or sets the measurement source object.
    /// </summary>
    public MeasurementSourceGenericDto? Source { get; set; }

    /// <summary>
    /// Gets or sets sub ordinate measurement components.
    /// </summary>
    public List<MeasurementComponentGenericDto>? Components { get; set; }

    /// <summary>
    /// Gets or sets the signature of the source component.
    /// </summary>
    public string? SourceSignature { get; set; }

    /// <summary>
    /// Gets or sets the signature of this component.
    /// </summary>
    public string? Signature { get; set; }
}
