namespace Jalsavo.Sdk.Porter.Business;

/// <summary>
/// Options of an RAE JSON export.
/// </summary>
public class RaeJsonExportOptions
{
    /// <summary>
    /// Gets or sets the language of the export, e.g. "en-US".
    /// </summary>
    public string? Language { get; set; }

    /// <summary>
    /// Gets or sets whether file contents are written. Without them only the file descriptions are written.
    /// </summary>
    public bool IncludeFiles { get; set; }
}
