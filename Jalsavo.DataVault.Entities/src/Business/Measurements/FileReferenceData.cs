namespace Jalsavo.DataVault.Entities.Business.Measurements;

/// <summary>
/// Data of a measurement component that links to a file of the original device.
/// </summary>
public record FileReferenceData : IMeasurementData
{
    /// <summary>
    /// Gets the class type.
    /// </summary>
    public string ClassType => nameof(FileReferenceData);

    /// <summary>
    /// Gets the structure version.
    /// </summary>
    public int Version => 1;

    /// <summary>
    /// Gets or sets the identifier of the linked file.
    /// </summary>
    public string? FileIdentifier { get; set; }

    /// <summary>
    /// The component value is the file identifier.
    /// </summary>
    object IMeasurementData.Value
    {
        get => FileIdentifier;
        set => FileIdentifier = (string?)value;
    }
}
