namespace Jalsavo.DataVault.Entities.Business.Measurements;

/// <summary>
/// Data of a measurement component that holds a file, e.g. a captured image.
/// </summary>
public record FileBinaryData : IMeasurementData
{
    /// <summary>
    /// Gets the class type.
    /// </summary>
    public string ClassType => nameof(FileBinaryData);

    /// <summary>
    /// Gets the structure version.
    /// </summary>
    public int Version => 1;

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
