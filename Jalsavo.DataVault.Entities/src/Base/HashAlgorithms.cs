namespace Jalsavo.DataVault.Entities.Base;

/// <summary>
/// Describes available hash algorithms.
/// </summary>
public enum HashAlgorithms
{
    /// <summary>
    /// Sha256 algorithm.
    /// </summary>
    Sha256,
}
