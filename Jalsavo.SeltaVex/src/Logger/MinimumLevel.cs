namespace Jalsavo.SeltaVex.Logger;

/// <summary>
/// Minimum level of log entries written, from most to least verbose.
/// </summary>
public enum MinimumLevel
{
    Verbose,
    Debug,
    Information,
    Warning,
    Error,
    Fatal
}
