// Stand-in for System.Management (WMI): the result set of a query.
using System.Collections;

namespace System.Management;

public class ManagementObjectCollection : IEnumerable, IDisposable
{
    private readonly IReadOnlyList<ManagementObject> _objects;

    internal ManagementObjectCollection(IReadOnlyList<ManagementObject> objects) => _objects = objects;

    public int Count => _objects.Count;

    public ManagementObjectEnumerator GetEnumerator() => new(_objects);

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    public void Dispose()
    {
    }

    public class ManagementObjectEnumerator : IEnumerator
    {
        private readonly IReadOnlyList<ManagementObject> _objects;
        private int _index = -1;

        internal ManagementObjectEnumerator(IReadOnlyList<ManagementObject> objects) => _objects = objects;

        public ManagementBaseObject Current => _objects[_index];

        object IEnumerator.Current => Current;

        public bool MoveNext() => ++_index < _objects.Count;

        public void Reset() => _index = -1;
    }
}
