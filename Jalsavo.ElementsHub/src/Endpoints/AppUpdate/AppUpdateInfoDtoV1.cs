/*
 * Holds the update state that the app-update endpoints return: the running version, any offered
 * version, and the update, restart and install-mode flags.
 */
namespace Jalsavo.ElementsHub.Endpoints.AppUpdate
{
    public class AppUpdateInfoDtoV1
    {
        public required string CurrentVersion { get; init; }
        public string? AvailableVersion { get; init; }

        public bool UpdateAvailable { get; init; }
        public bool UpdateDownloaded { get; init; }
        public bool PendingRestart { get; init; }

        public bool Portable { get; init; }
        public bool Installed { get; init; }
    }
}
