namespace Jalsavo.Sdk.Porter.Business;

/// <summary>
/// The result of exporting one measurement.
/// </summary>
public class ExportResult
{
    /// <summary>
    /// Gets or sets whether the measurement was exported.
    /// </summary>
    public bool Successful { get; set; }

    /// <summary>
    /// Gets or sets the identifier of the measurement.
    /// </summary>
    public string? MeasurementIdentifier { get; set; }

    /// <summary>
    /// Gets or sets the exception that made the export fail.
    /// </summary>
    public Exception? Exception { get; set; }
}
