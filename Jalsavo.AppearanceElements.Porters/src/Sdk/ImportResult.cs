namespace Jalsavo.Sdk.Porter.Business;

/// <summary>
/// The result of importing one measurement. It is sent to clients as it is, so a failure is kept as
/// its message.
/// </summary>
public class ImportResult
{
    /// <summary>
    /// Gets or sets whether the measurement was imported.
    /// </summary>
    public bool Successful { get; set; }

    /// <summary>
    /// Gets or sets the identifier of the measurement.
    /// </summary>
    public string? MeasurementIdentifier { get; set; }

    /// <summary>
    /// Gets or sets the message of the error that made the import fail.
    /// </summary>
    public string? ErrorMessage { get; set; }
}
