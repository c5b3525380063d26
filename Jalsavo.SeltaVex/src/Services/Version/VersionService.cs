using System.Reflection;
using AutomaticInterface;

namespace Jalsavo.SeltaVex.Services.Version;

[GenerateAutomaticInterface]
public class VersionService : IVersionService
{
    public string GetCurrentVersion()
    {
        var assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
        var version = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
                      ?? assembly.GetName().Version?.ToString() ?? "0.0.0";

        // A missing version gets a local build suffix so the result still carries build metadata.
        if (version == "0.0.0") version = "0.0.0+devmachine";

        var parts = version.Split("+");
        var numbers = parts.First().Split(".");
        version = $"{numbers[0]}.{numbers[1]}.{numbers[2]}";

        // Keeps only the part after the first '+'.
        if (parts.Length > 1) version = version + "+" + parts[1];

        return version;
    }
}
