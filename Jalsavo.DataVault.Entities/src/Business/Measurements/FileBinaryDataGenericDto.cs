namespace Jalsavo.DataVault.Entities.Business.Measurements;

/// <summary>
/// Serializable file binary data.
/// </summary>
public record FileBinaryDataGenericDto : IMeasurementData
{
    /// <summary>
    /// Gets or sets the class type.
    /// </summary>
    public string ClassType { get; set; } = nameof(FileBinaryData);

    /// <summary>
    /// Gets or sets the structure version.
    /// </summary>
    public int Version { get; set; } = 1;

    /// <summary>
    /// Gets or sets the file content.
    /// </summary>
    public byte[]? BinaryData { get; set; }

    /// <summary>
    /// Gets or sets the mime type of the file.
    /// </summary>
    public string? MimeType { get; set; }

    /// <summary>
    /// Gets or sets the identifier that links the file to the measurement.
    /// </summary>
    public string? FileIdentifier { get; set; }

    /// <summary>
    /// The component value is the file content.
    /// </summary>
    object IMeasurementData.Value
    {
        get => BinaryData;
        set => BinaryData = (byte[]?)value;
    }
}
