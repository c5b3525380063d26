using Jalsavo.Sdk.Porter.Business;

using Jalsavo.DataVault.Entities.Business.Tuples;

namespace Jalsavo.ElementsHub.Endpoints.Measurements;

/// <summary>
/// Describes one uploaded measurement file: its client filename and byte size, the import status
/// list for auditing, and the decoded measurement tuples.
/// </summary>
public record DecodedMeasurementResponse
{
    /// <summary>
    /// The original filename uploaded by the client
    /// </summary>
    public required string FileName { get; init; }
    /// <summary>
    /// Size of the uploaded file in bytes
    /// </summary>
    public required long FileSize { get; init; }
    /// <summary>
    /// Status of the import  for auditability
    /// </summary>
    public required List<ImportResult> ImportResults { get; init; }
    /// <summary>
    /// Decoded measurements
    /// </summary>
    public required List<MeasurementComponentMetaTuple> Measurements { get; init; }

}
