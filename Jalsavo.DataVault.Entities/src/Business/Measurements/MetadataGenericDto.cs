namespace Jalsavo.DataVault.Entities.Business.Measurements;

/// <summary>
/// Serializable metadata of a measurement component.
/// </summary>
public record MetadataGenericDto
{
    /// <summary>
    /// Gets or sets the measurement unit.
    /// </summary>
    public string? Unit { get; set; }

    /// <summary>
    /// Gets or sets the measurement accuracy in percent.
    /// </summary>
    public string? Accuracy { get; set; }

    /// <summary>
    /// Gets or sets the environmental conditions, when acquiring the values.
    /// </summary>
    public MeasurementComponentGenericDto? Environment { get; set; }
}
