using System.CodeDom.Compiler;

namespace Jalsavo.SeltaVex.Services.Processes;

/// <summary>
/// Starts external processes and keeps track of the ones still running.
/// </summary>
[GeneratedCode("AutomaticInterface", "")]
public interface IProcessesService
{
    IReadOnlyList<ActiveProcess> GetActiveProcesses();

    ActiveProcess StartProcess(string filename, string arguments = "", string? workingDirectory = null,
        IReadOnlyDictionary<string, string>? environmentVariables = null, bool logProcessStart = true,
        Action<string>? outputReceived = null, Action<string>? errorOutputReceived = null);
}
