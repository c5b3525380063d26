namespace Jalsavo.DataVault.Entities.Business.Measurements;

/// <summary>
/// Resembles the data object of a measurement component.
/// </summary>
public interface IMeasurementData
{
    /// <summary>
    /// Gets the class type.
    /// </summary>
    string ClassType { get; }

    /// <summary>
    /// Gets the structure version.
    /// </summary>
    int Version { get; }

    /// <summary>
    /// Gets or sets the component value.
    /// </summary>
    object Value { get; set; }
}
