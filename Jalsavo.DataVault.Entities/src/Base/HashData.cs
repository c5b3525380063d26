using System.Diagnostics.CodeAnalysis;

namespace Jalsavo.DataVault.Entities.Base;

/// <summary>
/// Hash data holder.
/// </summary>
public record HashData
{
    /// <summary>
    /// Gets used hash algorithm.
    /// </summary>
    public required HashAlgorithms Algorithm { get; init; }

    /// <summary>
    /// Gets hash itself.
    /// </summary>
    public required string Hash { get; init; }
}
