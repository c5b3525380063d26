using System.Reflection;
using Jalsavo.SeltaVex.Helpers;

namespace Jalsavo.ElementsHub.Base;

/// <summary>
/// Version of the running build.
/// </summary>
public static class VersionInformation
{
    /// <summary>
    /// Major.minor.patch of the running build without a "+suffix", e.g. "1.6.4" for "1.6.4+abc".
    /// </summary>
    public static string VersionRawWithoutSuffix =>
        AppHelpers.GetCurrentVersion(Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).Split('+')[0];
}
