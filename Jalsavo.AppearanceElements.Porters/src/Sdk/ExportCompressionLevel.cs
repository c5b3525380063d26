namespace Jalsavo.Sdk.Porter.Business;

/// <summary>
/// Compression levels of an exported file.
/// </summary>
public enum ExportCompressionLevel
{
    /// <summary>
    /// Strong compression, to the same smallest size as <see cref="Highest"/>.
    /// </summary>
    High,

    /// <summary>
    /// Compression balanced between speed and size.
    /// </summary>
    Medium,

    /// <summary>
    /// The balanced level, the same as <see cref="Medium"/>.
    /// </summary>
    Balanced = Medium,

    /// <summary>
    /// The smallest size.
    /// </summary>
    Highest,
}
