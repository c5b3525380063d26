// Stand-in for System.Management (WMI): the result set of a query.
using System.Collections;

namespace System.Management;

public class ManagementObjectCollection : IEnumerable, IDisposable
{
    private readonly IReadOnlyList<ManagementObject> _objects;

    internal ManagementObjectCollection(IReadOnlyList<ManagementObject> objects) => _objects = objects;

    /// <summary>
    /// Typed, so <c>foreach (var item in …)</c> can read the items' properties.
    /// </summary>
    public IEnumerator<ManagementObject> GetEnumerator() => _objects.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    public void Dispose()
    {
    }
}
