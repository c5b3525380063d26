using System.CodeDom.Compiler;
using Velopack;

namespace Jalsavo.ElementsHub.Base.AppUpdate;

/// <summary>
/// Checks for, downloads and applies updates of the installed application.
/// </summary>
[GeneratedCode("AutomaticInterface", "")]
public interface IAppUpdateService
{
    UpdateInfo? NewVersion { get; }
    bool Portable { get; }
    bool Installed { get; }
    bool UpdateDownloaded { get; }
    bool UpdateAvailable { get; }
    bool PendingRestart { get; }
    bool CanBeUpdated { get; }
    Task<bool> CheckForUpdates();
    Task<bool> DownloadUpdate();
    Task<bool> ApplyUpdate();
}
