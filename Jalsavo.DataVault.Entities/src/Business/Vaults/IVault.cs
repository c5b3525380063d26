using Jalsavo.DataVault.Entities.Base;

namespace Jalsavo.DataVault.Entities.Business.Vaults;

/// <summary>
/// Includes all required vault information.
/// </summary>
public interface IVault : IIdentifiable
{
    /// <summary>
    /// Gets or sets the owner identifier.
    /// </summary>
    string? Owner { get; set; }

    /// <summary>
    /// Gets or sets the vault name.
    /// </summary>
    string Name { get; set; }
}
