using System.CodeDom.Compiler;
using Jalsavo.SeltaVex.Services.SystemCheck.CheckRepository;
using Jalsavo.SeltaVex.Services.SystemCheck.Entities;

namespace Jalsavo.SeltaVex.Services.SystemCheck;

/// <summary>
/// Creates system check runs, adds checks to them and runs them.
/// </summary>
[GeneratedCode("AutomaticInterface", "")]
public interface ISystemCheckService
{
    SystemCheckRun SpawnSystemCheckRun(params Type[]? checkTypes);

    void AddChecks(SystemCheckRun checkRun, params Type[] checkTypes);

    ISystemCheck AddCheck(SystemCheckRun checkRun, Type checkType, SystemCheckOptions? options = null,
        string? localizedName = null);

    Task<bool> RunChecks(SystemCheckRun checkRun, Action<SystemCheckResult>? onCheckUpdated = null);
}
