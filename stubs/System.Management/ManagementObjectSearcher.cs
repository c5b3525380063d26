// Stand-in for System.Management (WMI), which only Windows has: answers the WQL queries ElementsHub
// makes (Win32_* classes and the properties it reads) from this machine's /proc and /sys.
// Windows builds use the real System.Management package instead.
namespace System.Management;

/// <summary>
/// Runs a "SELECT … FROM class" query against the classes <see cref="WmiClasses"/> can answer.
/// </summary>
public class ManagementObjectSearcher : IDisposable
{
    private readonly string _query;

    public ManagementObjectSearcher(string queryString) => _query = queryString;

    public ManagementObjectSearcher(string scope, string queryString) => _query = queryString;

    public ManagementObjectCollection Get() => new(WmiClasses.Query(_query));

    public void Dispose()
    {
    }
}
