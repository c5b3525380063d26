namespace Jalsavo.SeltaVex.Services.FeatureFlags;

/// <summary>
/// Reads and switches feature flags.
/// </summary>
public interface IFeatureFlagService
{
    bool IsEnabled(string featureName);

    void SetEnabled(string featureName, bool enabled);

    IEnumerable<string> GetFeatures();
}
