namespace Jalsavo.DataVault.Entities.Business.Measurements;

/// <summary>
/// Data of a measurement component that holds one value, e.g. a number or an array of numbers.
/// </summary>
public record SingleMeasurementData : IMeasurementData
{
    /// <summary>
    /// Gets the class type.
    /// </summary>
    public string ClassType => nameof(SingleMeasurementData);

    /// <summary>
    /// Gets the structure version.
    /// </summary>
    public int Version => 1;

    /// <summary>
    /// Gets or sets the component value.
    /// </summary>
    public object Value { get; set; }
}
