/*
 * Wraps a Velopack UpdateManager to check a release feed, download the newest release and apply it
 * by shutting the host down. The calls must run in order. CheckForUpdates creates the manager and
 * stores NewVersion, DownloadUpdate needs both and sets UpdateDownloaded, and ApplyUpdate needs
 * all three before it stops the application. A later check resets UpdateDownloaded only when it
 * finds a different target version.
 */
using AutomaticInterface;
using Microsoft.Extensions.Hosting;
using Jalsavo.SeltaVex.Logger;
using Velopack;

namespace Jalsavo.ElementsHub.Base.AppUpdate;

/// <summary>
/// The interface this class implements is generated from its public members by this attribute.
/// </summary>
[GenerateAutomaticInterface]
public class AppUpdateService : IAppUpdateService
{
    // ### Members #############################################################

    private IHostApplicationLifetime _hostApplicationLifetime;
    private string _updateUrl = "";
    private const string _changelogUrl = "https://changelog.example/products/elements-hub";

    /// <summary>
    /// Created lazily on first initialization and then kept; it stays null until CanBeUpdated or
    /// CheckForUpdates runs.
    /// </summary>
    private UpdateManager? _updateManager;

    // ### Constructor #########################################################
    public AppUpdateService(IHostApplicationLifetime hostApplicationLifetime)
    {
        _hostApplicationLifetime = hostApplicationLifetime;
        _updateUrl = "https://elements-hub-release.example";
    }

    // ### Properties ##########################################################

    public UpdateInfo? NewVersion { get; private set; }
    /// <summary>
    /// This and the next flag read false while the manager is still null.
    /// </summary>
    public bool Portable => _updateManager?.IsPortable ?? false;
    public bool Installed => _updateManager?.IsInstalled ?? false;
    public bool UpdateDownloaded { get; private set; }
    public bool UpdateAvailable { get; private set; }
    /// <summary>
    /// True when the manager reports a release waiting to be applied on restart.
    /// </summary>
    public bool PendingRestart => _updateManager?.UpdatePendingRestart is not null;
    public bool CanBeUpdated
    {
        get
        {
            // Reading this property has a side effect: it creates the manager if it does not exist
            // yet.
            InitializeUpdateManager();
            return Installed || Portable;
        }
    }

    // ### Methods #############################################################

    private void InitializeUpdateManager()
    {
        // Puts the operating-system label in place of the placeholder token. The URL is read only
        // when the manager is first created, so later edits have no effect.
        _updateUrl = _updateUrl.Replace("###operatingSystem###", Jalsavo.SeltaVex.Helpers.OperatingSystemHelper.GetOperatingSystemLabel());

        if (_updateManager is null)
        {
            _updateManager = new UpdateManager(_updateUrl);
        }
    }
    public async Task<bool> CheckForUpdates()
    {
        try
        {
            // Store old update info.
            var oldUpdateInfo = this.NewVersion;

            InitializeUpdateManager();

            if (!CanBeUpdated)
            {
                RLog.Info("App updates: Software is not installed, no update check possible.");
                return false;
            }

            RLog.Info("App updates: Checking for updates...");
            this.NewVersion = await _updateManager!.CheckForUpdatesAsync();
            this.UpdateAvailable = this.NewVersion is not null;

            if (this.NewVersion is null)
            {
                RLog.Info("App updates: No updates found.");

                var changelogUrlNoUpdates = $"{_changelogUrl}/versions/{VersionInformation.VersionRawWithoutSuffix}";
                RLog.Info("Changelog: {changelogUrl}", changelogUrlNoUpdates);

                return false;
            }

            // If a new update was found, reset the downloaded flag.
            if (oldUpdateInfo?.TargetFullRelease.Version != this.NewVersion.TargetFullRelease.Version)
            {
                this.UpdateDownloaded = false;
            }

            RLog.Warning("App updates: Version {version} available.", this.NewVersion.TargetFullRelease.Version);

            // With current version 1.2.0 and target 1.3.0, this gives the changelog base followed
            // by /versions/1.3.0?from=1.2.0.
            var changelogUrl = $"{_changelogUrl}/versions/{this.NewVersion.TargetFullRelease.Version}?from={VersionInformation.VersionRawWithoutSuffix}";
            RLog.Info("Changelog: {changelogUrl}", changelogUrl);
            return true;
        }
        catch (Exception ex)
        {
            RLog.Warning(ex, "App updates: Update check failed.");
            return false;
        }
    }

    public async Task<bool> DownloadUpdate()
    {
        if (_updateManager is null || this.NewVersion is null)
        {
            return false;
        }

        RLog.Info("App updates: Downloading version {version}...", this.NewVersion.TargetFullRelease.Version);
        // The progress callback logs only percentages that are multiples of ten, such as 0, 10 and
        // 100.
        await _updateManager.DownloadUpdatesAsync(this.NewVersion, (value) => { if (value % 10 == 0) { RLog.Info("{percent,-3}%", value); } });
        RLog.Info("App updates: Version {version} downloaded.", this.NewVersion.TargetFullRelease.Version);

        this.UpdateDownloaded = true;

        return true;
    }

    public async Task<bool> ApplyUpdate()
    {
        if (_updateManager is null || this.NewVersion is null || !this.UpdateDownloaded)
        {
            return false;
        }

        RLog.Info("App updates: Updating to version {version}...", this.NewVersion.TargetFullRelease.Version);
        // Waits for this process to exit, then applies the release without silent mode and
        // restarts the app. Stopping the host right after lets that exit happen.
        _updateManager.WaitExitThenApplyUpdates(this.NewVersion.TargetFullRelease, false, true);

        RLog.Info("App updates: Version {version} applied, shutting down...", this.NewVersion.TargetFullRelease.Version);
        _hostApplicationLifetime.StopApplication();

        return true;
    }

}
