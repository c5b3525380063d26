using System.Collections.Generic;

namespace Jalsavo.SeltaVex.Helpers
{
    public static class EnumHelpers
    {
        /// <summary>
        /// Converts the provided enum value into a lower camel case string representation.
        /// </summary>
        /// <param name="enumValue">Enum value to convert into lower camelcase string representation.</param>
        /// <returns>Lower camelcase string representation of the provided enum value.</returns>
        public static string ToLowerCamelCase<T>(this T enumValue) where T : Enum
        {
            var str = enumValue.ToString();
            // Only the first character is lowercased, e.g. ErrorCode becomes errorCode. Flag
            // combinations like "A, B" become "a, B".
            return string.IsNullOrEmpty(str) ? str : char.ToLower(str[0]) + str[1..];
        }

        /// <summary>
        /// Attempts to convert all provided string values into enum values and
        /// returns a flag indicating whether all values could successfully be converted.
        /// </summary>
        /// <typeparam name="TEnum">Enum type to try convert to.</typeparam>
        /// <param name="keys">Input as list of strings to convert for the provided enum.</param>
        /// <param name="values">List of converted enum values from the input list of strings.</param>
        /// <param name="invalidKeys">List of input strings which could not be converted into the provided enum.</param>
        /// <param name="ignoreCase">Flag to indicate whether the input string should be taken into account and bypass casing issues (default is set to true).</param>
        /// <returns>Returns True if all input strings were converted into the provided enum; Fale if at least one input string could not be converted into the provided enum.</returns>
        public static bool TryToEnumList<TEnum>(IEnumerable<string> keys, out List<TEnum> values, out List<string> invalidKeys, bool ignoreCase = true) where TEnum : struct, Enum
        {
            values = new List<TEnum>();
            invalidKeys = new List<string>();

            // A null input gives empty lists and counts as success.
            if (keys == null)
                return true;

            foreach (var key in keys)
            {
                // Blank and whitespace-only keys are always invalid. A null key is recorded as an
                // empty string.
                if (string.IsNullOrWhiteSpace(key))
                {
                    invalidKeys.Add(key ?? string.Empty);
                }
                else if (Enum.TryParse(key, ignoreCase, out TEnum val))
                {
                    values.Add(val);
                }
                else
                {
                    invalidKeys.Add(key);
                }
            }

            // value is true if invalid keys is empty
            return invalidKeys.Count == 0;
        }
    }
}
