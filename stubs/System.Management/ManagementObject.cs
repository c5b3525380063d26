// Stand-in for System.Management (WMI): one instance of a WMI class with its properties.
namespace System.Management;

public class ManagementObject
{
    private readonly IReadOnlyDictionary<string, object?> _properties;

    internal ManagementObject(IReadOnlyDictionary<string, object?> properties) => _properties = properties;

    /// <summary>
    /// The property's value, or null when this machine has none for it. WMI names are case-insensitive.
    /// </summary>
    public object? this[string propertyName] =>
        _properties.FirstOrDefault(p => string.Equals(p.Key, propertyName, StringComparison.OrdinalIgnoreCase)).Value;
}

/// <summary>
/// Thrown for a query the stand-in does not answer, as WMI does for an invalid class.
/// </summary>
public class ManagementException : SystemException
{
    public ManagementException(string message) : base(message)
    {
    }
}
