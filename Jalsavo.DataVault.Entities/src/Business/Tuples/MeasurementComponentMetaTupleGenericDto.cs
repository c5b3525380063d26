using Jalsavo.DataVault.Entities.Business.Measurements;
using Jalsavo.DataVault.Entities.Business.Meta;

namespace Jalsavo.DataVault.Entities.Business.Tuples;

/// <summary>
/// Serializable measurement: its root component together with its meta information.
/// </summary>
public record MeasurementComponentMetaTupleGenericDto
{
    /// <summary>
    /// Gets or sets the root measurement component.
    /// </summary>
    public MeasurementComponentGenericDto? Component { get; set; }

    /// <summary>
    /// Gets or sets the meta information of the measurement.
    /// </summary>
    public MeasurementMetaGenericDto? Meta { get; set; }
}
