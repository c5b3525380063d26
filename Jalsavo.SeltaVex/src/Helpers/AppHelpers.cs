using System.Reflection;
using System.Runtime.CompilerServices;

namespace Jalsavo.SeltaVex.Helpers
{
    public static class AppHelpers
    {
        /// <summary>
        /// Tries to get the current version and returns it in the form of 'Major.Minor.Patch+branch'.
        /// </summary>
        /// <param name="assembly">IO.Assembly.</param>
        /// <returns>String in the form of 'Major.Minor.Patch+branch'.</returns>
        public static string GetCurrentVersion(Assembly assembly)
        {
            // The informational version is preferred because it can carry a +suffix. The assembly
            // version has at most four numeric parts.
            var version = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
                ?? (assembly.GetName().Version?.ToString() ?? "0.0.0"); // 1.39.0.0

            if(version == "0.0.0") // especially for dev machines
                version = "0.0.0+devmachine";

            var versionWithBranch = version.Split("+");

            var rilMajorMinorPatch = versionWithBranch.First().Split(".");

            // The core version needs at least three dot-separated parts. Something like "1.2"
            // throws IndexOutOfRangeException.
            version = $"{rilMajorMinorPatch[0]}.{rilMajorMinorPatch[1]}.{rilMajorMinorPatch[2]}";

            if (versionWithBranch.Length > 1)
                version += $"+{versionWithBranch[1]}";

            return version;
        }

        /// <summary>
        /// Hardware based client ID
        /// </summary>
        public static readonly string ClientId = SystemHelper.GetUniqueHardwareId() ?? "---";

        /// <summary>
        /// GUID Id as String
        /// </summary>        
        public static readonly string SessionId = Guid.NewGuid().ToString().Replace("-","");
    }
}
