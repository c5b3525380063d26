using Jalsavo.DataVault.Entities.Base;

namespace Jalsavo.DataVault.Entities.Business.Vaults;

/// <summary>
/// Includes all required vault information.
/// </summary>
public record Vault : Identifiable, IVault
{
    /// <summary>
    /// Gets or sets the owner identifier.
    /// </summary>
    public string? Owner { get; set; }

    /// <summary>
    /// Gets or sets the vault name.
    /// </summary>
    public string Name { get; set; }
}
