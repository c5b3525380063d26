/*
 * Lets callers check, switch and list feature flags. Every method passes straight through to the
 * extended feature definition provider, so flag state lives in and is read from that provider,
 * with nothing cached here.
 */
using Microsoft.FeatureManagement;

namespace Jalsavo.SeltaVex.Services.FeatureFlags;

public class FeatureFlagService : IFeatureFlagService
{
    private readonly IExtendedFeatureDefinitionProvider _provider;
    private readonly IFeatureManager _manager;

    public FeatureFlagService(IExtendedFeatureDefinitionProvider provider, IFeatureManager manager)
    {
        _provider = provider;
        _manager = manager;
    }

    public bool IsEnabled(string featureName)
    {
        return _provider.IsEnabled(featureName);
    }

    public void SetEnabled(string featureName, bool enabled)
    {
        _provider.SetEnabled(featureName, enabled);
    }

    public IEnumerable<string> GetFeatures()
    {
        return _provider.FeatureNames;
    }
}
