namespace Jalsavo.DataVault.Entities.Business.Measurements;

/// <summary>
/// Source of a measurement component.
/// </summary>
public record MeasurementSource : IMeasurementSource
{
    /// <summary>
    /// Gets or sets the source device identifier.
    /// </summary>
    public string? DeviceIdentifier { get; set; }

    /// <summary>
    /// Gets or sets the location name.
    /// </summary>
    public string? LocationName { get; set; }

    /// <summary>
    /// Gets or sets the latitude.
    /// </summary>
    public string? Latitude { get; set; }

    /// <summary>
    /// Gets or sets the longitude.
    /// </summary>
    public string? Longitude { get; set; }
}
