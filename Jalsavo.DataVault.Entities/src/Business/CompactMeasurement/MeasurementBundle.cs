/*
 * Named metric bundle; Name must be set when it is created, and record equality compares Metrics
 * and ComparisonConfig by reference.
 */
using Schema;

namespace Jalsavo.DataVault.Entities.Business.CompactMeasurement;

public record MeasurementBundle
{
    public string Identifier { get; set; }
    public required string Name { get; set; }     
    public DateTime LastAccessed { get; set; }
    public List<Metric> Metrics { get; set; }   = new List<Metric>();
    public ComparisonConfig? ComparisonConfig { get; set; }
}
