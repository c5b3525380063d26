/*
 * Collects one result per added check. Passed is true only when every result's status is Passed,
 * which includes an empty run.
 */
using Jalsavo.SeltaVex.Services.SystemCheck.CheckRepository;

namespace Jalsavo.SeltaVex.Services.SystemCheck.Entities;

public class SystemCheckRun
{
    public bool Passed => Results.All(result => result.Status == SystemCheckStatus.Passed);

    public void AddSystemCheck(ISystemCheck systemCheck)
    {
        var result = new SystemCheckResult { Check = systemCheck };
        Results.Add(result);
    }

    public List<SystemCheckResult> Results { get; } = new();
}
