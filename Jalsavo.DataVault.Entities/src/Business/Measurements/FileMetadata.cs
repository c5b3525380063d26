using Jalsavo.DataVault.Entities.Base;

namespace Jalsavo.DataVault.Entities.Business.Measurements;

/// <summary>
/// Describes a file of a measurement.
/// </summary>
public record FileMetadata
{
    /// <summary>
    /// Gets or sets the identifier that links the file to the measurement.
    /// </summary>
    public string? FileIdentifier { get; set; }

    /// <summary>
    /// Gets or sets the mime type of the file.
    /// </summary>
    public string? MimeType { get; set; }

    /// <summary>
    /// Gets or sets the file size in bytes.
    /// </summary>
    public long Size { get; set; }

    /// <summary>
    /// Gets or sets the hash of the file content.
    /// </summary>
    public HashData? Hash { get; set; }
}
