namespace Jalsavo.DataVault.Entities.Business.Measurements;

/// <summary>
/// Resembles the specific metadata component to a measurement component.
/// </summary>
public interface IMetadata<TComponent>
    where TComponent : IMeasurementComponent<TComponent>
{
    /// <summary>
    /// Gets or sets the measurement unit.
    /// </summary>
    string? Unit { get; set; }

    /// <summary>
    /// Gets or sets the measurement accuracy in percent.
    /// </summary>
    string? Accuracy { get; set; }

    /// <summary>
    /// Gets or sets the environmental conditions, when acquiring the values.
    /// </summary>
    IMeasurementComponent<TComponent>? Environment { get; set; }
}
