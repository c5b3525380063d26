/*
 * Holds one FeatureDefinition per feature name in memory only. A feature is on when its EnabledFor
 * list is non-empty, which SetEnabled produces by setting the single AlwaysOn filter. Nothing is
 * loaded or saved, so every change is lost with the instance.
 */
using Microsoft.FeatureManagement;

namespace Jalsavo.SeltaVex.Services.FeatureFlags.Providers;

public class InMemoryFeatureDefinitionProvider : IExtendedFeatureDefinitionProvider
{
    private const string _alwaysOnEnablerName = "AlwaysOn";
    private readonly Dictionary<string, FeatureDefinition> _definitions;

    public InMemoryFeatureDefinitionProvider(IEnumerable<string> features)
    {
        // EnabledFor is not set here, so the starting state depends on that property's default.
        // Duplicate names make ToDictionary throw, uncaught.
        _definitions = features.ToDictionary(f => f, f => new FeatureDefinition { Name = f });
    }

    public void SetEnabled(string featureName, bool enabled)
    {
        if (!_definitions.TryGetValue(featureName, out var definition))
        {
            definition = new FeatureDefinition
            {
                Name = featureName,
                EnabledFor = []
            };
            _definitions[featureName] = definition;
        }

        if (enabled)
        {
            definition.EnabledFor = [new FeatureFilterConfiguration { Name = _alwaysOnEnablerName }];
        }
        else
        {
            definition.EnabledFor = [];
        }
    }

    public bool IsEnabled(string featureName)
    {
        return _definitions.TryGetValue(featureName, out var definition) && definition.EnabledFor.Any();
    }

    public async IAsyncEnumerable<FeatureDefinition> GetAllFeatureDefinitionsAsync()
    {
        foreach (var definition in _definitions.Values)
        {
            yield return definition;
        }

        await Task.CompletedTask;
    }

    public Task<FeatureDefinition?> GetFeatureDefinitionAsync(string featureName)
    {
        _definitions.TryGetValue(featureName, out var definition);
        return Task.FromResult(definition);
    }

    public IEnumerable<string> FeatureNames => _definitions.Keys;
}
