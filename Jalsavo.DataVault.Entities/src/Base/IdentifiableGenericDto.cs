using Newtonsoft.Json;

namespace Jalsavo.DataVault.Entities.Base;

/// <summary>
/// Used for serializable items that can be identified with an Identifier.
/// </summary>
public record IdentifiableGenericDto : IIdentifiable
{
    /// <summary>
    /// Gets or sets the identifier.
    /// </summary>
    [JsonProperty("id")]
    public string? Identifier { get; set; }

    /// <summary>
    /// Gets or sets the version.
    /// </summary>
    [JsonProperty("ver")]
    public int? Version { get; set; }

    /// <summary>
    /// Gets or sets the identifier of the source entity.
    /// </summary>
    [JsonProperty("srcId")]
    public string? SourceIdentifier { get; set; }
}
