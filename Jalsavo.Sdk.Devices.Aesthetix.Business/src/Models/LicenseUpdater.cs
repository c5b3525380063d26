// Stand-in for the Aesthetix kernel's licence updater. The real one downloads the latest HALCON licence from a
// licence server that can't be had here; this one always refuses and makes no licence file.

using Jalsavo.SeltaVex.Logger;

namespace Jalsavo.Sdk.Devices.Aesthetix.Models;

/// <summary>
/// Fetches the latest hardware licence of the kernel.
/// </summary>
public class LicenseUpdater
{
    /// <summary>
    /// Downloads the latest licence file to the given path. The licence server can't be reached, so the download
    /// never succeeds and no file is written.
    /// </summary>
    /// <param name="licenseFilePath">Where the licence file would be written.</param>
    /// <returns>Always false.</returns>
    public Task<bool> DownloadLatestLicenseFile(string licenseFilePath)
    {
        RLog.Warning("The licence server is not available. No licence was written to {path}.", licenseFilePath);

        return Task.FromResult(false);
    }
}
