/*
 * Base for system checks: subclasses supply Name, Initialize and Run, and the base adds a display
 * name with a fallback, options, and a numeric identity.
 */
using Jalsavo.SeltaVex.Services.SystemCheck.Entities;

namespace Jalsavo.SeltaVex.Services.SystemCheck.CheckRepository;

public abstract class BaseSystemCheck : ISystemCheck
{
    protected const string PassedSymbol = "☑\uFE0F";
    protected const string FailedSymbol = "❌";

    private static int _identifierCount;

    private string? _localizedName;

    public abstract string Name { get; }

    public abstract Task<bool> Initialize();

    public abstract Task<(SystemCheckStatus, string)> Run();

    public string LocalizedName
    {
        // Until it is set, or after it is set to null, the display name is Name.
        get => _localizedName ?? Name;
        set => _localizedName = value;
    }

    public SystemCheckOptions? Options { get; set; }

    /// <summary>
    /// Each construction increments a shared static counter, so instances of any subclass are
    /// numbered 1, 2, 3 and so on.
    /// </summary>
    public int Identifier { get; } = ++_identifierCount;
}
