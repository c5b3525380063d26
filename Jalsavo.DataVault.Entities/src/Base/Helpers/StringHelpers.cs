/*
 * Both helpers change only the first character's case using the current culture, for example
 * "hashData" to "HashData"; empty input throws.
 */
namespace Jalsavo.DataVault.Entities.Base.Helpers;

public static class StringHelpers
{
    public static string ToLowerCamelCase(this string value) => string.Concat(value.Substring(0, 1).ToLower(), value.AsSpan(1));

    public static string ToUpperCamelCase(this string value) => string.Concat(value.Substring(0, 1).ToUpper(), value.AsSpan(1));
}
