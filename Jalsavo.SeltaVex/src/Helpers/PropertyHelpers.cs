/*
 * Extends Type with a lookup of a public instance property by name that ignores letter case; it
 * returns null when nothing matches.
 */
using System.Reflection;

namespace Jalsavo.SeltaVex.Helpers;

public static class PropertyHelpers
{
    public static PropertyInfo? GetPropertyCaseInsensitive(
        this Type type,
        string propertyName)
    {
        return type.GetProperty(
            propertyName,
            BindingFlags.Public |
            BindingFlags.Instance |
            BindingFlags.IgnoreCase);
    }
}
