using Jalsavo.DataVault.Entities.Business.Measurements;
using Jalsavo.DataVault.Entities.Business.Meta;

namespace Jalsavo.DataVault.Entities.Business.Tuples;

/// <summary>
/// A measurement: its root component together with its meta information.
/// </summary>
public record MeasurementComponentMetaTuple
{
    /// <summary>
    /// Gets or sets the root measurement component.
    /// </summary>
    public MeasurementComponent Component { get; set; }

    /// <summary>
    /// Gets or sets the meta information of the measurement.
    /// </summary>
    public MeasurementMeta Meta { get; set; }
}
