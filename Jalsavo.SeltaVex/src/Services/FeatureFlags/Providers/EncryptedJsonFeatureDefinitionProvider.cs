/*
 * Keeps one FeatureDefinition per feature name in a dictionary. A feature counts as on when its
 * EnabledFor list holds the single AlwaysOn filter, and off when the list is empty. The
 * constructor reads the set of enabled names from an AES-encrypted JSON file and builds
 * definitions for the given names. Each SetEnabled call rewrites that file with the current
 * enabled set. The async lookup methods serve feature management from the same dictionary.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Microsoft.FeatureManagement;
using Jalsavo.SeltaVex.Logger;

namespace Jalsavo.SeltaVex.Services.FeatureFlags.Providers;

public class EncryptedJsonFeatureDefinitionProvider : IExtendedFeatureDefinitionProvider
{
    private const string _alwaysOnEnablerName = "AlwaysOn";
    private const string _encryptionKey = "<encryption-key>";
    private readonly string _filePath;
    /// <summary>
    /// Starts empty, so the provider still answers (with no features) if the constructor's try
    /// block throws, for example on duplicate names in features.
    /// </summary>
    private readonly Dictionary<string, FeatureDefinition> _definitions = new();

    public EncryptedJsonFeatureDefinitionProvider(string filePath, IEnumerable<string> features)
    {
        try
        {
            _filePath = filePath;

            // A missing or unreadable file yields an empty set, so every feature starts off.
            var enabledFeatures = LoadFromFile();

            // Names in the file that are not in features get no definition, so they drop out of
            // the file on the next SaveToFile.
            _definitions = features.ToDictionary(feature => feature, feature =>
                new FeatureDefinition
                {
                    Name = feature,
                    EnabledFor = !enabledFeatures.Contains(feature) ? []
                    : [new FeatureFilterConfiguration { Name = _alwaysOnEnablerName }]
                });
        }
        catch (Exception ex)
        {
            RLog.Error(ex, $"Error initializing feature definitions from file {_filePath}.");
        }
    }

    public void SetEnabled(string featureName, bool enabled)
    {
        // Unknown names are added rather than rejected, so they are persisted too.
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

        // Saves after every change. A failed save is only logged, and the change stays in memory.
        SaveToFile();
    }

    public bool IsEnabled(string featureName)
    {
        return _definitions.TryGetValue(featureName, out var definition) && definition.EnabledFor.Any();
    }

    public async IAsyncEnumerable<FeatureDefinition> GetAllFeatureDefinitionsAsync()
    {
        // Yields the live dictionary values, so adding a new name through SetEnabled while a
        // caller is still enumerating makes the next step throw InvalidOperationException.
        foreach (var definition in _definitions.Values)
        {
            yield return definition;
        }

        await Task.CompletedTask;
    }

    public Task<FeatureDefinition?> GetFeatureDefinitionAsync(string featureName)
    {
        // An unknown name gives a null result.
        _definitions.TryGetValue(featureName, out var definition);
        return Task.FromResult(definition);
    }

    public IEnumerable<string> FeatureNames => _definitions.Keys;

    private HashSet<string> LoadFromFile()
    {
        if (!File.Exists(_filePath))
        {
            return [];
        }

        try
        {
            var json = Decrypt(File.ReadAllText(_filePath));
            // A file holding the JSON literal null also yields an empty set.
            return JsonSerializer.Deserialize<HashSet<string>>(json) ?? [];
        }
        catch (Exception ex)
        {
            RLog.Error(ex, $"Error loading enabled features from file {_filePath}");
            return [];
        }
    }

    private void SaveToFile()
    {
        try
        {
            // Example: with A and C enabled and B off, the file receives the encrypted form of a
            // JSON array holding "A" and "C", in set order.
            var enabledFeatures = _definitions.Where(pair => pair.Value.EnabledFor.Any())
                 .Select(pair => pair.Key)
                 .ToHashSet();

            var json = JsonSerializer.Serialize(enabledFeatures);
            var enc = Encrypt(json);

            File.WriteAllText(_filePath, enc);
        }
        catch (Exception ex)
        {
            RLog.Error(ex, $"Error saving enabled features to file {_filePath}");
        }
    }

    private static string Encrypt(string plainText)
    {
        using var aes = Aes.Create();
        using var sha256 = SHA256.Create();
        // SHA-256 turns the constant into a 32-byte key, so AES runs with a 256-bit key. Decrypt
        // derives the same key and IV, which lets it reverse this output. The default PKCS7
        // padding rounds up to whole 16-byte blocks, so 10 bytes of JSON become 16 bytes of
        // ciphertext before Base64.
        aes.Key = sha256.ComputeHash(Encoding.UTF8.GetBytes(_encryptionKey));
        aes.IV = new byte[16];

        using var encryptor = aes.CreateEncryptor(aes.Key, aes.IV);
        var plainBytes = Encoding.UTF8.GetBytes(plainText);
        var cipherBytes = encryptor.TransformFinalBlock(plainBytes, 0, plainBytes.Length);
        return Convert.ToBase64String(cipherBytes);
    }

    private static string Decrypt(string cipherText)
    {
        using var aes = Aes.Create();
        using var sha256 = SHA256.Create();
        aes.Key = sha256.ComputeHash(Encoding.UTF8.GetBytes(_encryptionKey));
        aes.IV = new byte[16];

        using var decryptor = aes.CreateDecryptor(aes.Key, aes.IV);
        // Non-Base64 text throws FormatException, and a wrong key or damaged data usually throws
        // CryptographicException on padding. LoadFromFile catches both.
        var cipherBytes = Convert.FromBase64String(cipherText);
        var plainBytes = decryptor.TransformFinalBlock(cipherBytes, 0, cipherBytes.Length);
        return Encoding.UTF8.GetString(plainBytes);
    }
}
