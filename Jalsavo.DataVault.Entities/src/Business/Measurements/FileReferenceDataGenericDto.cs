namespace Jalsavo.DataVault.Entities.Business.Measurements;

/// <summary>
/// Serializable file reference data.
/// </summary>
public record FileReferenceDataGenericDto : IMeasurementData
{
    /// <summary>
    /// Gets or sets the class type.
    /// </summary>
    public string ClassType { get; set; } = nameof(FileReferenceData);

    /// <summary>
    /// Gets or sets the structure version.
    /// </summary>
    public int Version { get; set; } = 1;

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
