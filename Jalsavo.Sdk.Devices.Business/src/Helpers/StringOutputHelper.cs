using Jalsavo.Sdk.Devices.Business.Entities;

namespace Jalsavo.Sdk.Devices.Business.Helpers;

/// <summary>
/// Helper methods for handling string output from device operations
/// </summary>
public static class StringOutputHelper
{
    /// <summary>
    /// Converts a collection of operation parameters to a human-readable string
    /// </summary>
    public static string ToHumanReadableString(this IEnumerable<DeviceOperationParameter> parameters)
    {
        // Keys A=1 and B=2 give "A: 1, B: 2" once the trailing ", " is trimmed; an empty
        // collection gives "".
        return parameters.Aggregate(string.Empty, (current, parameter) => $"{current}{parameter.Key}: {parameter.Value}, ").Trim().TrimEnd(',');
    }
}
