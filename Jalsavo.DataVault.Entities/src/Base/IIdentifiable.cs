namespace Jalsavo.DataVault.Entities.Base;

/// <summary>
/// Used for items that can be identified with an Identifier.
/// </summary>
public interface IIdentifiable
{
    /// <summary>
    /// Gets or sets the identifier.
    /// </summary>
    string Identifier { get; set; }

    /// <summary>
    /// Gets or sets the version.
    /// </summary>
    int? Version { get; set; }

    /// <summary>
    /// Gets or sets the identifier of the source entity.
    /// </summary>
    string? SourceIdentifier { get; set; }
}
