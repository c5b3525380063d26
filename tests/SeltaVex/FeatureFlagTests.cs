using Jalsavo.SeltaVex.Services.FeatureFlags;
using Jalsavo.SeltaVex.Services.FeatureFlags.Providers;
using Microsoft.FeatureManagement;
using Xunit;

namespace Jalsavo.ElementsHub.Tests.SeltaVex;

public class FeatureFlagTests : IDisposable
{
    /// <summary>
    /// A new file name for each test instance, so runs never read each other's flags.
    /// </summary>
    private readonly string _filePath = Path.Combine(Path.GetTempPath(), $"seltavex-features-{Guid.NewGuid():N}");

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task SetEnabled_IsReadBackByServiceAndFeatureManager(bool encrypted)
    {
        string[] features = ["Alpha", "Beta"];
        IExtendedFeatureDefinitionProvider provider = encrypted
            ? new EncryptedJsonFeatureDefinitionProvider(_filePath, features)
            : new InMemoryFeatureDefinitionProvider(features);
        var manager = new FeatureManager(provider, new FeatureManagementOptions());
        var service = new FeatureFlagService(provider, manager);

        service.SetEnabled("Alpha", true);
        service.SetEnabled("Beta", true);
        // The last setting of a feature wins.
        service.SetEnabled("Beta", false);

        // Features come back in the order given to the provider.
        Assert.Equal(features, service.GetFeatures());
        Assert.True(service.IsEnabled("Alpha"));
        Assert.False(service.IsEnabled("Beta"));
        Assert.True(await manager.IsEnabledAsync("Alpha"));
        Assert.False(await manager.IsEnabledAsync("Beta"));
    }

    [Fact]
    public void EncryptedProvider_LoadsEnabledFeaturesFromItsFile()
    {
        // Written through one instance and read through a fresh one, so only the file carries the
        // state.
        new EncryptedJsonFeatureDefinitionProvider(_filePath, ["Alpha", "Beta"]).SetEnabled("Alpha", true);

        var reloaded = new EncryptedJsonFeatureDefinitionProvider(_filePath, ["Alpha", "Beta"]);

        Assert.True(reloaded.IsEnabled("Alpha"));
        Assert.False(reloaded.IsEnabled("Beta"));
    }

    /// <summary>
    /// File.Delete does nothing for a missing file, as in the in-memory case.
    /// </summary>
    public void Dispose() => File.Delete(_filePath);
}
