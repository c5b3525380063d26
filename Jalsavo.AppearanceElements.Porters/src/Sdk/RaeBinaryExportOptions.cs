namespace Jalsavo.Sdk.Porter.Business;

/// <summary>
/// Options of an RAE binary export.
/// </summary>
public class RaeBinaryExportOptions
{
    /// <summary>
    /// Gets or sets the language of the export, e.g. "en-US".
    /// </summary>
    public string? Language { get; set; }

    /// <summary>
    /// Gets or sets whether file contents are written. Without them only the file descriptions are written.
    /// </summary>
    public bool IncludeFiles { get; set; }

    /// <summary>
    /// Gets or sets the compression level.
    /// </summary>
    public ExportCompressionLevel CompressionLevel { get; set; }
}
