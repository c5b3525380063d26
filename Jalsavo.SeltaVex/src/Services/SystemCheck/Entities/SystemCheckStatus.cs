namespace Jalsavo.SeltaVex.Services.SystemCheck.Entities;

/// <summary>
/// Progress and outcome of one system check; a check starts as NotStarted until its run begins.
/// </summary>
public enum SystemCheckStatus
{
    NotStarted,
    Initializing,
    Initialized,
    Running,
    Passed,
    Warning,
    Failed
}
