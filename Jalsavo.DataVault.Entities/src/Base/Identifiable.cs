using System.Diagnostics.CodeAnalysis;

namespace Jalsavo.DataVault.Entities.Base;

/// <summary>
/// Used for items that can be identified with an Identifier.
/// </summary>
public abstract record Identifiable : IIdentifiable
{
    /// <summary>
    /// Gets or sets the identifier.
    /// </summary>
    public string Identifier { get; set; }

    /// <summary>
    /// Gets or sets the version.
    /// </summary>
    public int? Version { get; set; }

    /// <summary>
    /// Gets or sets the identifier of the source entity.
    /// </summary>
    public string SourceIdentifier { get; set; }
}
