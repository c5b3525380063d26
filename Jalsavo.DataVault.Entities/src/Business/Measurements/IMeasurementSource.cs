namespace Jalsavo.DataVault.Entities.Business.Measurements;

/// <summary>
/// Resembles the specific measurement source component.
/// </summary>
public interface IMeasurementSource
{
    /// <summary>
    /// Gets or sets the source device identifier.
    /// </summary>
    string? DeviceIdentifier { get; set; }
    
    /// <summary>
    /// Gets or sets the location name.
    /// </summary>
    string? LocationName { get; set; }
    
    /// <summary>
    /// Gets or sets the latitude.
    /// </summary>
    string? Latitude { get; set; }
    
    /// <summary>
    /// Gets or sets the longitude.
    /// </summary>
    string? Longitude { get; set; }
}
