using Newtonsoft.Json;
using System.Text.RegularExpressions;

namespace Jalsavo.DataVault.Entities.Base.Helpers;

/// <summary>
/// Provides custom serialization/deserialization for specific types to ensure backward/forward compatibility
/// </summary>
public static class TypeSerializationHelper
{
    /// <summary>
    /// Set by the first registration. Lookups never call Initialize.
    /// </summary>
    private static bool _initialized;

    /// <summary>
    /// Each registration goes into both the full-name map and the cleaned-name map, so a lookup can
    /// fall back from one to the other. Dictionary.Add throws if a name is already registered.
    /// </summary>
    private static readonly Dictionary<string, Func<object, string>> _customSerializers = [];
    private static readonly Dictionary<string, Func<object, string>> _customSerializersShortNames = [];
    private static readonly Dictionary<string, Func<string, object>> _customDeserializers = [];
    private static readonly Dictionary<string, Func<string, object>> _customDeserializersShortNames = [];

    private static void Initialize()
    {
        if (_initialized)
        {
            return;
        }

        _initialized = true;
        new List<double>().Touch();
        new Dictionary<string, object>().Touch();
    }

    /// <summary>
    /// Registers a custom serialization function for a specific type
    /// </summary>
    /// <typeparam name="TValue">The type to register serialization for</typeparam>
    /// <param name="serializeFunction">Function that converts the value to string</param>
    /// <param name="deserializeFunction">Function that converts the string back to the value</param>
    public static void AddCustomSerialization<TValue>(
        Func<object, string> serializeFunction,
        Func<string, object> deserializeFunction)
    {
        Initialize();

        // FullName is null for some types, such as generic type parameters. Name is used then.
        var typeName = typeof(TValue).FullName ?? typeof(TValue).Name;
        var shortTypeName = CleanTypeString(typeName);

        _customSerializers.Add(typeName, serializeFunction);
        _customDeserializers.Add(typeName, deserializeFunction);

        _customSerializersShortNames.Add(shortTypeName, serializeFunction);
        _customDeserializersShortNames.Add(shortTypeName, deserializeFunction);
    }

    /// <summary>
    /// Adds a custom serialization/deserialization function
    /// </summary>
    /// <param name="typeName"></param>
    /// <param name="serializeFunction"></param>
    /// <param name="deserializeFunction"></param>
    public static void AddCustomSerializationByTypeName(
        string typeName,
        Func<object, string> serializeFunction,
        Func<string, object> deserializeFunction)
    {
        Initialize();

        // The name is stored exactly as given and also in cleaned form. Lookups try the exact
        // string first.
        var shortTypeName = CleanTypeString(typeName);

        _customSerializers.Add(typeName, serializeFunction);
        _customDeserializers.Add(typeName, deserializeFunction);

        _customSerializersShortNames.Add(shortTypeName, serializeFunction);
        _customDeserializersShortNames.Add(shortTypeName, deserializeFunction);
    }

    /// <summary>
    /// Checks if a type has custom serialization registered
    /// </summary>
    /// <param name="type">The type to check</param>
    /// <returns>True if custom serialization is registered, false otherwise</returns>
    public static bool HasCustomSerialization(Type type)
    {
        var typeName = type.FullName ?? type.Name;

        if (_customSerializers.ContainsKey(typeName))
        {
            return true;
        }

        var shortTypeName = CleanTypeString(typeName);
        return _customSerializersShortNames.ContainsKey(shortTypeName);
    }

    /// <summary>
    /// Checks if a type has custom deserialization registered
    /// </summary>
    /// <param name="type">The type to check</param>
    /// <returns>True if custom deserialization is registered, false otherwise</returns>
    public static bool HasCustomDeserialization(Type type)
    {
        var typeName = type.FullName ?? type.Name;

        if (_customDeserializers.ContainsKey(typeName))
        {
            return true;
        }

        var shortTypeName = CleanTypeString(typeName);
        return _customDeserializersShortNames.ContainsKey(shortTypeName);
    }

    /// <summary>
    /// Strips assembly, Version, Culture and PublicKeyToken details from a [[...]] generic
    /// argument. Example: System.Collections.Generic.List`1[[System.Double, System.Private.CoreLib,
    /// Version=..., Culture=neutral, PublicKeyToken=...]] becomes
    /// System.Collections.Generic.List`1[[System.Double]].
    /// </summary>
    private static string CleanTypeString(string input)
    {
        var aqnPattern = @"(\[[^\[\],]+)(, [^,\]]+, Version=[^,\]]+)(, Culture=[^,\]]+)(, PublicKeyToken=[^,\]]+)?\]";
        var intermediate = Regex.Replace(input, aqnPattern, "$1]");

        var duplicatePattern = @"(\[\[.*?\])\], \[(\[.*?\]\])";

        // Keep processing until no more changes
        while (Regex.IsMatch(intermediate, duplicatePattern))
        {
            intermediate = Regex.Replace(intermediate, duplicatePattern, "$1,$2");
        }

        return intermediate;
    }

    /// <summary>
    /// Serializes a value using the appropriate method based on type and compatibility needs
    /// </summary>
    /// <param name="value">The value to serialize</param>
    /// <param name="serializerSettings">JSON serializer settings</param>
    /// <returns>The serialized string</returns>
    public static string? SerializeValue(object? value, JsonSerializerSettings serializerSettings)
    {
        // Null yields null, not the JSON text null.
        if (value == null)
        {
            return null;
        }

        var typeName = value.GetType().FullName ?? value.GetType().Name;

        // Check both FullName and Name
        if (_customSerializers.TryGetValue(typeName, out var customSerializer))
        {
            return customSerializer(value);
        }

        typeName = CleanTypeString(typeName);

        // Check if we have an explicit custom serializer for this type
        if (_customSerializersShortNames.TryGetValue(typeName, out customSerializer))
        {
            return customSerializer(value);
        }

        // Default serialization
        return JsonConvert.SerializeObject(value, serializerSettings);
    }

    /// <summary>
    /// Deserializes a value based on its type string and handles backward compatibility
    /// </summary>
    /// <param name="serializedValue">The serialized string value</param>
    /// <param name="typeString">The type information stored with the value</param>
    /// <returns>The deserialized object</returns>
    public static object? DeserializeValue(string? serializedValue, string? typeString)
    {
        // Null text yields null, whatever the type string says.
        if (serializedValue == null)
        {
            return null;
        }

        // First check if there's a custom deserializer for this type
        if (typeString != null)
        {
            if (_customDeserializers.TryGetValue(typeString, out var customDeserializer))
            {
                return customDeserializer(serializedValue);
            }

            var cleanedTypeString = CleanTypeString(typeString);

            // Check if we have an explicit custom deserializer for this type
            if (_customDeserializersShortNames.TryGetValue(cleanedTypeString, out customDeserializer))
            {
                return customDeserializer(serializedValue);
            }
        }

        // Type.GetType returns null for names it cannot resolve. That leads to untyped parsing
        // below.
        var type = string.IsNullOrEmpty(typeString) ? null : Type.GetType(typeString);

        // Special handling for known types that have changed to support backward compatibility
        var result = typeString switch
        {
            "System.Int16" => (object)JsonConvert.DeserializeObject<short>(serializedValue),
            "System.Int32" => (object)JsonConvert.DeserializeObject<int>(serializedValue),
            "System.Int64" => (object)JsonConvert.DeserializeObject<long>(serializedValue),
            _ => null,
        };

        // Without a resolved type, Json.NET chooses the result type itself, for example JObject
        // for an object.
        result ??= type != null ? JsonConvert.DeserializeObject(serializedValue, type) : JsonConvert.DeserializeObject(serializedValue);

        return result;
    }
}
