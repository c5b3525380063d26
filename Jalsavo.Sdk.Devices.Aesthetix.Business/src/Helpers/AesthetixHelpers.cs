/*
 * Turns a loosely typed value into a MetricIds array. It accepts a typed array, a List<object>, an
 * object[] or a System.Text.Json array element. Each item goes through ToMetricId, and items it
 * cannot convert are dropped. Any other input returns null.
 */
using Newtonsoft.Json.Linq;
using Jalsavo.Sdk.Devices.Aesthetix.Models;
using System;
using System.Text.Json;

namespace Jalsavo.Sdk.Devices.Aesthetix.Business.Helpers
{
    public static class AesthetixHelpers
    {
        public static MetricIds[]? ParseMetricIdsArray(object? value)
        {
            // The same array instance is returned, not a copy.
            if (value is MetricIds[] directArray)
            {
                return directArray;
            }

            // Only an exact List<object> matches; a JArray or List<MetricIds> falls through to
            // null.
            if (value is System.Collections.Generic.List<object> list)
            {
                return list.Select(x => x.ToMetricId()).Where(x => x.HasValue).Select(x => x!.Value).ToArray();
            }
            if (value is object[] objArray)
            {
                return objArray.Select(x => x.ToMetricId()).Where(x => x.HasValue).Select(x => x!.Value).ToArray();
            }
            // A JsonElement that is not an array returns null.
            if (value is JsonElement jsonElement && jsonElement.ValueKind == JsonValueKind.Array)
            {
                var result = new System.Collections.Generic.List<MetricIds>();
                foreach (var item in jsonElement.EnumerateArray())
                {
                    // Numbers that are not Int32, such as 1.5, and items of other kinds are
                    // skipped.
                    MetricIds? id = item.ValueKind switch
                    {
                        JsonValueKind.String => item.GetString().ToMetricId(),
                        JsonValueKind.Number when item.TryGetInt32(out int num) => num.ToMetricId(),
                        _ => null
                    };
                    if (id.HasValue)
                    {
                        result.Add(id.Value);
                    }
                }
                return result.ToArray();
            }

            return null;
        }

        internal static MetricIds? ToMetricId(this object? obj)
        {
            // Strings parse case-insensitively and also accept numeric text. Numeric casts are not
            // checked against defined members, and a double truncates, so 2.9 gives 2.
            return obj switch
            {
                MetricIds m => m,
                string s when Enum.TryParse<MetricIds>(s, true, out var parsed) => parsed,
                int i => (MetricIds)i,
                long l => (MetricIds)(int)l,
                double d => (MetricIds)(int)d,
                _ => null
            };
        }
    }
}
