using Microsoft.FeatureManagement;

namespace Jalsavo.SeltaVex.Services.FeatureFlags;

/// <summary>
/// A feature definition provider whose features can also be read and switched directly.
/// </summary>
public interface IExtendedFeatureDefinitionProvider : IFeatureDefinitionProvider
{
    bool IsEnabled(string featureName);

    void SetEnabled(string featureName, bool enabled);

    IEnumerable<string> FeatureNames { get; }
}
