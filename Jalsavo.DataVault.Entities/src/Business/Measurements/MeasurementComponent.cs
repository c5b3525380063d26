using Jalsavo.DataVault.Entities.Base;

namespace Jalsavo.DataVault.Entities.Business.Measurements;

/// <summary>
/// A measurement component: a measured value, a file or a wrapper of sub ordinate components.
/// </summary>
public record MeasurementComponent : Identifiable, IMeasurementComponent<MeasurementComponent>
{
    /// <summary>
    /// Gets or sets the measurement type.
    /// </summary>
    public MeasurementTypes Type { get; set; }

    /// <summary>
    /// Gets or sets the measurement name.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Gets or sets the measurement timestamp.
    /// </summary>
    public DateTimeOffset? Timestamp { get; set; }

    /// <summary>
    /// Gets or sets the source timestamp.
    /// </summary>
    public DateTimeOffset? SourceTimestamp { get; set; }

    /// <summary>
    /// Gets or sets the measurement data object.
    /// </summary>
    public IMeasurementData Data { get; set; }

    /// <summary>
    /// Gets or sets the metadata object.
    /// </summary>
    public IMetadata<MeasurementComponent> Metadata { get; set; }

    /// <summary>
    /// Gets or sets the measurement source object.
    /// </summary>
    public IMeasurementSource Source { get; set; }

    /// <summary>
    /// Gets or sets sub ordinate measurement components.
    /// </summary>
    public List<MeasurementComponent> Components { get; set; }

    /// <summary>
    /// Gets or sets the signature of the source component. This does not include the identifier and version of this component.
    /// </summary>
    public string SourceSignature { get; set; }

    /// <summary>
    /// Gets or sets the signature of this component. This includes the identifier and version of this component.
    /// </summary>
    public string Signature { get; set; }
}
