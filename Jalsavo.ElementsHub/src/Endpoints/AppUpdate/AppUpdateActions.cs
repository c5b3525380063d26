/*
 * Update actions a caller can request, each with an explicit integer value.
 */
using JetBrains.Annotations;

namespace Jalsavo.ElementsHub.Endpoints.AppUpdate;

[PublicAPI]
public enum AppUpdateActions
{
    Check = 0,
    Download = 1,
    ApplyAndRestart = 2
}
