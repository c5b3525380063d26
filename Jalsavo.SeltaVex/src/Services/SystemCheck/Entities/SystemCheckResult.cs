/*
 * Holds one check's current status and details within a run; each instance takes the next number
 * from a static counter as its RunIdentifier.
 */
using Jalsavo.SeltaVex.Services.SystemCheck.CheckRepository;

namespace Jalsavo.SeltaVex.Services.SystemCheck.Entities;

public class SystemCheckResult
{
    private static int _runIdentifierCount;

    public required ISystemCheck Check { get; set; }

    public SystemCheckStatus Status { get; set; }

    public string? Details { get; set; }

    public int RunIdentifier { get; } = ++_runIdentifierCount;
}
