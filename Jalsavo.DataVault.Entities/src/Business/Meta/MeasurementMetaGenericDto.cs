using Jalsavo.DataVault.Entities.Base;
using Jalsavo.DataVault.Entities.Business.Measurements;

namespace Jalsavo.DataVault.Entities.Business.Meta;

/// <summary>
/// Serializable measurement information.
/// </summary>
public record MeasurementMetaGenericDto : IdentifiableGenericDto
{
    /// <summary>
    /// Gets or sets the measurement identifier.
    /// </summary>
    public string? MeasurementIdentifier { get; set; }

    /// <summary>
    /// Gets or sets the module identifiers.
    /// </summary>
    public string? ModuleIdentifier { get; set; }

    /// <summary>
    /// Gets or sets the measurement type.
    /// </summary>
    public MeasurementTypes? MeasurementType { get; set; }

    /// <summary>
    /// Gets or sets the measurement timestamp.
    /// </summary>
    public DateTimeOffset? Timestamp { get; set; }

    /// <summary>
    /// Gets or sets the source timestamp.
    /// </summary>
    public DateTimeOffset? SourceTimestamp { get; set; }

    /// <summary>
    /// Gets or sets the index number.
    /// </summary>
    public int? Index { get; set; }

    /// <summary>
    /// Gets or sets the measurement name.
    /// </summary>
    public string? Name { get; set; }

    /// <summary>
    /// Gets or sets the project name.
    /// </summary>
    public string? Project { get; set; }

    /// <summary>
    /// Gets or sets a batch designation.
    /// </summary>
    public string? Batch { get; set; }

    /// <summary>
    /// Gets or sets the customer name.
    /// </summary>
    public string? Customer { get; set; }

    /// <summary>
    /// Gets or sets additional comments.
    /// </summary>
    public string? Comments { get; set; }

    /// <summary>
    /// Gets or sets additional tags.
    /// </summary>
    public string[]? Tags { get; set; }

    /// <summary>
    /// A text field for search terms.
    /// </summary>
    public string? SearchableText { get; set; }
}
