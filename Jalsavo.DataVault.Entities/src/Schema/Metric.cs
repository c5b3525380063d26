namespace Schema;

/// <summary>
/// A metric of a measurement bundle, keyed like the manual values and thresholds of a reference.
/// </summary>
public class Metric
{
    /// <summary>
    /// Gets or sets the metric key.
    /// </summary>
    public string Key { get; set; } = "";

    /// <summary>
    /// Gets or sets the metric value.
    /// </summary>
    public double? Value { get; set; }
}
