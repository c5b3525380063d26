/*
 * Per-check settings: an error-as-warning flag plus free-form string options.
 */
namespace Jalsavo.SeltaVex.Services.SystemCheck.Entities;

public class SystemCheckOptions
{
    public bool ErrorIsWarning { get; set; }

    public Dictionary<string, string> Options { get; } = new();
}
