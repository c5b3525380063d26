/*
 * Pulls an error code, the letter E followed by digits, out of a string or an enum member's name,
 * falling back to E0 when none is found.
 */
using System.Text.RegularExpressions;

namespace Jalsavo.SeltaVex.Helpers;

public static partial class ErrorHelpers
{
    public static string ExtractErrorNumber(this string input)
    {
        if (string.IsNullOrEmpty(input))
            return "E0"; // "Invalid or empty input"
            
        // Only the first match counts, so "IoE12E7" gives "E12".
        var match = ErrorCodeRegex().Match(input);
        if (!match.Success)
            return "E0"; //"{Error} number not found", input
        
        return match.Value;
    }
    
    public static string ExtractErrorNumber(this Enum enumValue)
    {
        if (enumValue == null)
        {
            throw new ArgumentNullException(nameof(enumValue), "Enum value cannot be null.");
        }
        
        return ExtractErrorNumber(enumValue.ToString());
    }

    [GeneratedRegex(@"E\d+")]
    private static partial Regex ErrorCodeRegex();
}
