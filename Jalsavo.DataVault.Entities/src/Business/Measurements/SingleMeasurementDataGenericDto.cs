namespace Jalsavo.DataVault.Entities.Business.Measurements;

/// <summary>
/// Serializable single measurement data. The value is held as serialized text together with the
/// name of its type (see TypeSerializationHelper), so it comes back with its own type.
/// </summary>
public record SingleMeasurementDataGenericDto : IMeasurementData
{
    /// <summary>
    /// Gets or sets the class type.
    /// </summary>
    public string ClassType { get; set; } = nameof(SingleMeasurementData);

    /// <summary>
    /// Gets or sets the structure version.
    /// </summary>
    public int Version { get; set; } = 1;

    /// <summary>
    /// Gets or sets the serialized value.
    /// </summary>
    public object Value { get; set; }

    /// <summary>
    /// Gets or sets the type name of the serialized value.
    /// </summary>
    public string? ValueType { get; set; }
}
