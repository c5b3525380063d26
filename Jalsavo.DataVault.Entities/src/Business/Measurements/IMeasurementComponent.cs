using Jalsavo.DataVault.Entities.Base;

namespace Jalsavo.DataVault.Entities.Business.Measurements;

/// <summary>
/// Resembles a measurement component, so either a measurement or a metadata wrapper.
/// </summary>
/// <typeparam name="TComponent">The used measurement component type.</typeparam>
public interface IMeasurementComponent<TComponent> : IIdentifiable
    where TComponent : IMeasurementComponent<TComponent>
{
    /// <summary>
    /// Gets or sets the measurement type.
    /// </summary>
    MeasurementTypes Type { get; set; }

    /// <summary>
    /// Gets or sets the measurement name.
    /// </summary>
    string Name { get; set; }

    /// <summary>
    /// Gets or sets the measurement timestamp.
    /// </summary>
    DateTimeOffset? Timestamp { get; set; }

    /// <summary>
    /// Gets or sets the source timestamp.
    /// </summary>
    DateTimeOffset? SourceTimestamp { get; set; }

    /// <summary>
    /// Gets or sets the measurement data object.
    /// </summary>
    IMeasurementData Data { get; set; }

    /// <summary>
    /// Gets or sets the metadata object.
    /// </summary>
    IMetadata<TComponent> Metadata { get; set; }

    /// <summary>
    /// Gets or sets the measurement source object.
    /// </summary>
    IMeasurementSource Source { get; set; }

    /// <summary>
    /// Gets or sets sub ordinate measurement components.
    /// </summary>
    List<TComponent> Components { get; set; }

    /// <summary>
    /// Gets or sets the signature of the source component. This does not include the identifier and version of this component.
    /// </summary>
    string SourceSignature { get; set; }

    /// <summary>
    /// Gets or sets the signature of this component. This includes the identifier and version of this component.
    /// </summary>
    string Signature { get; set; }
}
