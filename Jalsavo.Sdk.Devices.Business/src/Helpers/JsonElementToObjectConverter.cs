/*
 * Used as an AutoMapper value converter, it turns a JsonElement member into plain .NET values:
 * strings, booleans, null, numbers, object arrays and string-keyed dictionaries. Any other source
 * value passes through unchanged. Convert handles the top-level element and hands arrays and
 * objects to ConvertArray and ConvertObject, which recurse through ConvertJsonElement.
 */
using AutoMapper;

using System.Text.Json;

namespace Jalsavo.Sdk.Devices.Business.Helpers
{
    public class JsonElementToObjectConverter : IValueConverter<object?, object?>
    {
        public object? Convert(object? sourceMember, ResolutionContext context)
        {
            if (sourceMember is not JsonElement jsonElement)
            {
                return sourceMember;
            }

            // A top-level number becomes a decimal, so 1.5 maps to 1.5m. A number that doesn't fit
            // a decimal is returned as the original JsonElement.
            return jsonElement.ValueKind switch
            {
                JsonValueKind.String => jsonElement.GetString(),
                JsonValueKind.Number => jsonElement.TryGetDecimal(out decimal dec) ? dec : sourceMember,
                JsonValueKind.True => true,
                JsonValueKind.False => false,
                JsonValueKind.Null => null,
                JsonValueKind.Array => ConvertArray(jsonElement),
                JsonValueKind.Object => ConvertObject(jsonElement),
                _ => sourceMember
            };
        }

        private static object ConvertArray(JsonElement arrayElement)
        {
            var list = new List<object?>();
            foreach (var item in arrayElement.EnumerateArray())
            {
                list.Add(ConvertJsonElement(item));
            }
            return list.ToArray();
        }

        private static object ConvertObject(JsonElement objectElement)
        {
            var dict = new Dictionary<string, object?>();
            foreach (var property in objectElement.EnumerateObject())
            {
                // Indexer assignment means a repeated property name keeps its last value.
                dict[property.Name] = ConvertJsonElement(property.Value);
            }
            return dict;
        }

        private static object? ConvertJsonElement(JsonElement element)
        {
            // Nested numbers become doubles instead, so [1.5] maps to an object array holding
            // 1.5d. A nested number that fails TryGetDouble becomes null.
            return element.ValueKind switch
            {
                JsonValueKind.String => element.GetString(),
                JsonValueKind.Number => element.TryGetDouble(out double number) ? number : null,
                JsonValueKind.True => true,
                JsonValueKind.False => false,
                JsonValueKind.Null => null,
                JsonValueKind.Array => ConvertArray(element),
                JsonValueKind.Object => ConvertObject(element),
                _ => null
            };
        }
    }
}
