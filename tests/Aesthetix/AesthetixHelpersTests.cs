using System.Text.Json;
using Jalsavo.Sdk.Devices.Aesthetix.Business.Helpers;
using Jalsavo.Sdk.Devices.Aesthetix.Models;
using Xunit;

namespace Jalsavo.ElementsHub.Tests.Aesthetix;

/// <summary>
/// Metric group keys as clients send them, read by AesthetixHelpers (items go through ToMetricId).
/// </summary>
public class AesthetixHelpersTests
{
    public static TheoryData<object?, MetricIds[]?> MetricGroupKeys => new()
    {
        { new[] { MetricIds.Sparkle }, new[] { MetricIds.Sparkle } },
        // Names ignore case, numbers are cast (a double truncated), unreadable items are dropped.
        { new List<object> { "gloss", "HAZE", 2, 3L, 4.9, "nonsense", true }, new[] { MetricIds.Gloss, MetricIds.Haze, MetricIds.VisualGloss, MetricIds.Sharpness, MetricIds.Haze } },
        { new object[] { "ScratchRadial", MetricIds.Cell }, new[] { MetricIds.ScratchRadial, MetricIds.Cell } },
        { JsonDocument.Parse("""["contrastHaze", 1, true, "x"]""").RootElement, new[] { MetricIds.ContrastHaze, MetricIds.Grit } },
        { JsonDocument.Parse("\"gloss\"").RootElement, null },
    };

    [Theory]
    [MemberData(nameof(MetricGroupKeys))]
    public void ParseMetricIdsArray(object? value, MetricIds[]? expected)
    {
        Assert.Equal(expected, AesthetixHelpers.ParseMetricIdsArray(value));
    }
}
