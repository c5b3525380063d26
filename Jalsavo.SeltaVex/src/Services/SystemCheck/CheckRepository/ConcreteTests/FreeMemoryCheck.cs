/*
 * Reads a memory figure from SystemHelper.GetFreeMemoryWindows, compares it in GiB with the first
 * option value, and reports Passed, or Warning or Failed by ErrorIsWarning, plus a one-line
 * summary.
 */
using System.Globalization;
using Jalsavo.SeltaVex.Helpers;
using Jalsavo.SeltaVex.Services.SystemCheck.Entities;

namespace Jalsavo.SeltaVex.Services.SystemCheck.CheckRepository.ConcreteTests;

public class FreeMemoryCheck : BaseSystemCheck
{
    public override string Name => "FreeMemoryCheck";

    public override Task<bool> Initialize()
    {
        return Task.FromResult(true);
    }

    public override Task<(SystemCheckStatus, string)> Run()
    {
        var available = SystemHelper.GetFreeMemoryWindows();
        // Threshold in GiB, default 2, with a dot decimal ("2.5") on every locale; non-numeric text
        // throws.
        var required = Convert.ToDouble(Options?.Options.FirstOrDefault().Value ?? "2", CultureInfo.InvariantCulture);
        // Equality passes, and F1 rounding can print 2.0 against 2.0 for a failing 1.96.
        var passed = available >= required;
        var details =
            $"{(passed ? PassedSymbol : FailedSymbol)} Available: {available:F1} GiB, Required: {required:F1} GiB";

        // A null Options counts as not a warning, so a shortfall then fails.
        var status = passed
            ? SystemCheckStatus.Passed
            : Options?.ErrorIsWarning == true
                ? SystemCheckStatus.Warning
                : SystemCheckStatus.Failed;

        return Task.FromResult((status, details));
    }
}
