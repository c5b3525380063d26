using System;

namespace Jalsavo.SeltaVex.Helpers;

/// <summary>
/// Produces IDs from random GUIDs.
/// </summary>
public static class IdHelpers
{
    /// <summary>
    /// Creates a new string-based unique ID. This emulates Firestores unique IDs.
    /// </summary>
    public static string GetUniqueId()
    {
        // The "N"-style result is 32 lowercase hex characters with no separators.
        return Guid.NewGuid().ToString().Replace("-", ""); // Remove dashes to get a 32-character hexadecimal string
    }
}
