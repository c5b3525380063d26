/*
 * Builds check runs from check types and executes them. AddCheck creates each check through its
 * parameterless constructor, applies the options and name, and adds a result slot to the run.
 * RunChecks first initializes every check in order, then runs every check in order. Each step goes
 * through a helper thread, and every status change is reported through the optional callback.
 */
using AutomaticInterface;
using Jalsavo.SeltaVex.Helpers;
using Jalsavo.SeltaVex.Services.SystemCheck.CheckRepository;
using Jalsavo.SeltaVex.Services.SystemCheck.Entities;

namespace Jalsavo.SeltaVex.Services.SystemCheck;

[GenerateAutomaticInterface]
public class SystemCheckService : ISystemCheckService
{
    public SystemCheckRun SpawnSystemCheckRun(params Type[]? checkTypes)
    {
        var checkRun = new SystemCheckRun();

        // A null array gives an empty run; calling with no arguments passes an empty array and
        // gives the same result.
        if (checkTypes != null) AddChecks(checkRun, checkTypes);

        return checkRun;
    }

    public void AddChecks(SystemCheckRun checkRun, params Type[] checkTypes)
    {
        foreach (var checkType in checkTypes)
            AddCheck(checkRun, checkType);
    }

    public ISystemCheck AddCheck(SystemCheckRun checkRun, Type checkType, SystemCheckOptions? options = null,
        string? localizedName = null)
    {
        if (!typeof(ISystemCheck).IsAssignableFrom(checkType))
            throw new ArgumentException($"Type {checkType.FullName} does not implement ISystemCheck",
                nameof(checkType));

        // Activator needs a public parameterless constructor; without one it throws before this
        // check is reached.
        if (Activator.CreateInstance(checkType) is not ISystemCheck check)
            throw new InvalidOperationException($"Unable to create an instance of {checkType.FullName}");

        check.Options = options;

        if (localizedName != null) check.LocalizedName = localizedName;

        checkRun.AddSystemCheck(check);

        return check;
    }

    public async Task<bool> RunChecks(SystemCheckRun checkRun, Action<SystemCheckResult>? onCheckUpdated = null)
    {
        // Every check finishes initializing before any check runs. The bool from Initialize is not
        // inspected, so each check still moves to Initialized.
        foreach (var result in checkRun.Results)
        {
            ChangeStatus(result, SystemCheckStatus.Initializing, null, onCheckUpdated);
            await AsyncHelper.RunInThread<bool>(() => result.Check.Initialize());
            ChangeStatus(result, SystemCheckStatus.Initialized, null, onCheckUpdated);
        }

        // The callback fires four times per check: Initializing, Initialized, Running, and finally
        // the status returned by Run.
        foreach (var result in checkRun.Results)
        {
            ChangeStatus(result, SystemCheckStatus.Running, null, onCheckUpdated);
            var (status, details) =
                await AsyncHelper.RunInThread<(SystemCheckStatus, string)>(result.Check.Run);
            ChangeStatus(result, status, details, onCheckUpdated);
        }

        return true;
    }

    private void ChangeStatus(SystemCheckResult checkResult, SystemCheckStatus status, string? details,
        Action<SystemCheckResult>? onCheckUpdated)
    {
        checkResult.Status = status;
        // Passing null clears any earlier details.
        checkResult.Details = details;

        onCheckUpdated?.Invoke(checkResult);
    }
}
