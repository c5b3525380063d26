/*
 * Returns a copy with one character replaced, e.g. "abc", 1, 'x' gives "axc"; an index outside the
 * string, or any index on empty input, throws.
 */
using System;

namespace Jalsavo.SeltaVex.Helpers;

public static class StringHelpers
{
    public static string ReplaceCharAtIndex(this string input, int index, char newChar)
    {
        ArgumentNullException.ThrowIfNull(input);
        if (index < 0 || index >= input.Length)
            throw new ArgumentOutOfRangeException(nameof(index));

        return input[..index] + newChar + input[(index + 1)..];
    }
}
