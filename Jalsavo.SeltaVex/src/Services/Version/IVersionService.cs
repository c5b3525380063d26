using System.CodeDom.Compiler;

namespace Jalsavo.SeltaVex.Services.Version;

/// <summary>
/// Gives the application's version.
/// </summary>
[GeneratedCode("AutomaticInterface", "")]
public interface IVersionService
{
    string GetCurrentVersion();
}
