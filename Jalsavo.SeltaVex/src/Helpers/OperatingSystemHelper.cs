using System.Runtime.InteropServices;

namespace Jalsavo.SeltaVex.Helpers;

/// <summary>
/// Maps the runtime platform to a fixed lowercase label.
/// </summary>
public static class OperatingSystemHelper
{
    /// <summary>
    /// Returns a label with the operating system as a string.
    /// </summary>
    public static string GetOperatingSystemLabel()
    {
        // Checked in order; anything other than Windows, Linux or macOS falls through to
        // "unknown".
        if(RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) return "windows";
        if(RuntimeInformation.IsOSPlatform(OSPlatform.Linux)) return "linux";
        return RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? "macos" : "unknown";
    } 
}
