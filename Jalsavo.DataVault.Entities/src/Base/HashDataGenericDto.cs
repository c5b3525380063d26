using Newtonsoft.Json;
using System.Diagnostics.CodeAnalysis;

namespace Jalsavo.DataVault.Entities.Base;

/// <summary>
/// Hash data holder.
/// </summary>
public record HashDataGenericDto
{
    /// <summary>
    /// Gets used hash algorithm.
    /// </summary>
    [JsonProperty("alg")]
    public required HashAlgorithms Algorithm { get; init; }

    /// <summary>
    /// Gets hash itself.
    /// </summary>
    [JsonProperty("hash")]
    public required string Hash { get; init; }
}
