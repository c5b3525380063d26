/*
 * Mutable classes describe how a bundle is compared against references, each carrying per-metric
 * thresholds and, when manual, its own values.
 */
namespace Jalsavo.DataVault.Entities.Business.CompactMeasurement;

public class ComparisonConfig
{
    public string BundleId { get; set; } = "";
    public List<ReferenceConfig> References { get; set; } = new();
}

public class ReferenceConfig
{
    /// <summary>
    /// Each new instance gets a fresh random GUID string unless a caller overwrites it.
    /// </summary>
    public string Id { get; set; } = Guid.NewGuid().ToString();
    public string? MeasurementId { get; set; }
    public string Name { get; set; } = "";
    public int Order { get; set; }
    public bool IsActive { get; set; }
    public bool IsManual { get; set; }
    public Dictionary<string, double> ManualValues { get; set; } = new();  // For manual: metricKey → value
    public Dictionary<string, ThresholdConfig> Thresholds { get; set; } = new();
}

/// <summary>
/// Four independent bounds; nothing here enforces lower below upper or warning inside error.
/// </summary>
public class ThresholdConfig
{
    public double WarningLower { get; set; }
    public double WarningUpper { get; set; }
    public double ErrorLower { get; set; }
    public double ErrorUpper { get; set; }
}
