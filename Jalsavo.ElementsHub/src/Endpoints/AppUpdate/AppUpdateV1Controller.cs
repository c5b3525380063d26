/*
 * Exposes the app-update service over HTTP, so clients can read its state or drive it through a
 * check, a download, and an apply-and-restart. The service keeps its state between requests.
 * Download and apply are refused until NewVersion is set, and apply is also refused until
 * UpdateDownloaded is true, so clients are expected to call check, then download, then apply. Both
 * endpoints build the same response from the service's properties after their call finishes.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Jalsavo.ElementsHub.Base.Aspects;
using Jalsavo.ElementsHub.Base;
using Jalsavo.ElementsHub.Base.AppUpdate;
using Velopack;

namespace Jalsavo.ElementsHub.Endpoints.AppUpdate
{
    [ApiController]
    [ApiVersion("1.0")]
    [Tags("AppUpdates")]
    [Route("v{version:apiVersion}/app-updates")]
    public class AppUpdateV1Controller : ControllerBase
    {
        private readonly IAppUpdateService mAppUpdateService;

        public AppUpdateV1Controller(IAppUpdateService appUpdateService)
        {
            this.mAppUpdateService = appUpdateService;
        }

        /// <summary>
        /// Retrieves the current state of app updates.
        /// </summary>
        /// <returns>An <see cref="IActionResult"/> containing the current update state.</returns>
        [Log]
        [Route("info")]
        [HttpGet]
        [ProducesResponseType(typeof(AppUpdateInfoDtoV1), 200, "application/json")]
        public async Task<IActionResult> GetUpdateInfo()
        {
            // Each GET runs a check first, so the reported state comes from a fresh check and not
            // from whatever the last action left.
            await mAppUpdateService.CheckForUpdates();

            var targetRelease = mAppUpdateService.NewVersion;

            // AvailableVersion falls back to "-" when NewVersion is null, so clients always get a
            // string; with no release found, the JSON shows "-".
            var response = new AppUpdateInfoDtoV1()
            {
                CurrentVersion = VersionInformation.VersionRawWithoutSuffix,
                AvailableVersion = targetRelease?.TargetFullRelease.Version.ToFullString() ?? "-",
                UpdateAvailable = mAppUpdateService.UpdateAvailable,
                UpdateDownloaded = mAppUpdateService.UpdateDownloaded,
                PendingRestart = mAppUpdateService.PendingRestart,
                Installed = mAppUpdateService.Installed,
                Portable = mAppUpdateService.Portable
            };

            return Ok(response);
        }

        /// <summary>
        /// Executes an update action (download, apply, or check).
        /// </summary>
        /// <param name="action">The update action to perform.</param>
        /// <returns>An <see cref="IActionResult"/> containing the updated state or an error message.</returns>
        /// <response code="400">A required step before applying the update is missing.</response>
        [Log]
        [Route("action")]
        [HttpPost]
        [ProducesResponseType(typeof(AppUpdateInfoDtoV1), 200, "application/json")]
        public async Task<IActionResult> ExecuteUpdateAction(AppUpdateActions action)
        {
            // Check is exempt because it is the only action this method lets run without
            // NewVersion set; every other value must pass the guards below.
            if (action != AppUpdateActions.Check)
            {
                if (mAppUpdateService.NewVersion == null)
                    return BadRequest("There is no new version available for update. Have you performed the update check first?");

                // A missing download is answered with 424 Failed Dependency instead of 400, so
                // clients can tell it apart from the missing-check case above.
                if (action == AppUpdateActions.ApplyAndRestart && mAppUpdateService.UpdateDownloaded == false)
                    return StatusCode(StatusCodes.Status424FailedDependency, "Update is not downloaded. Please download the update first.");
            }


            switch (action)
            {
                case AppUpdateActions.Download:
                    await mAppUpdateService.DownloadUpdate();
                    break;
                case AppUpdateActions.ApplyAndRestart:
                    await mAppUpdateService.ApplyUpdate();
                    break;
                case AppUpdateActions.Check:
                    await mAppUpdateService.CheckForUpdates();
                    break;
                // Any undefined enum value hits the guard above first: if NewVersion is null, the
                // client gets the "no new version" 400; otherwise it ends up here.
                default:
                    return BadRequest($"Unknown action \"{action}\".");
            }

            // The state is read after the awaited action, so it shows what the service holds once
            // that action has completed.
            var response = new AppUpdateInfoDtoV1()
            {
                CurrentVersion = VersionInformation.VersionRawWithoutSuffix,
                AvailableVersion = mAppUpdateService.NewVersion?.TargetFullRelease.Version.ToFullString() ?? "-",
                UpdateAvailable = mAppUpdateService.UpdateAvailable,
                UpdateDownloaded = mAppUpdateService.UpdateDownloaded,
                PendingRestart = mAppUpdateService.PendingRestart,
                Installed = mAppUpdateService.Installed,
                Portable = mAppUpdateService.Portable
            };

            return Ok(response);
        }
    }
}
