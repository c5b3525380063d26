/*
 * Lists the values of a type's public const fields, inherited ones included, as strings, turning a
 * null constant into an empty string.
 */
using System.Reflection;

namespace Jalsavo.SeltaVex.Helpers;

public class ReflectionHelper
{
    public static string[] GetConstantValues<T>()
        => typeof(T)
            .GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)
            .Where(f => f is { IsLiteral: true, IsInitOnly: false })
            .Select(f => f.GetRawConstantValue()?.ToString() ?? string.Empty)
            .ToArray();
}
