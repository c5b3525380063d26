using Jalsavo.SeltaVex.Services.SystemCheck.Entities;

namespace Jalsavo.SeltaVex.Services.SystemCheck.CheckRepository;

/// <summary>
/// A system check the system check service can initialize and run.
/// </summary>
public interface ISystemCheck
{
    string LocalizedName { get; set; }

    SystemCheckOptions? Options { get; set; }

    Task<bool> Initialize();

    /// <summary>
    /// Runs the check and returns its outcome with a readable detail text.
    /// </summary>
    Task<(SystemCheckStatus, string)> Run();
}
