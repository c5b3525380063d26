/*
 * Turns the two generic measurement DTOs into nested string-keyed dictionaries of plain values,
 * and rebuilds typed objects from such dictionaries. ToDictionaryFromObject reads each public
 * property of the runtime type and hands it to ProcessValue. ProcessValue recurses through lists,
 * dictionaries and nested objects, and writes enums as text, dates as UTC round-trip strings and
 * nested IMeasurementData with a "class" entry. FromDictionary goes the other way by reflection:
 * it picks a conversion from each property's type and recurses for nested dictionaries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Jalsavo.DataVault.Entities.Base.Helpers;
using Jalsavo.DataVault.Entities.Business.Measurements;
using Jalsavo.DataVault.Entities.Business.Tuples;

namespace Jalsavo.DataVault.Entities.Converters;

public static class GenericDictionaryConverters
{
    /// <summary>
    /// Converts a MeasurementComponentGenericDto model to a Dictionary with string keys.
    /// </summary>
    /// <param name="dto">The MeasurementComponentGenericDto to be converted.</param>
    /// <returns>A Dictionary representing the MeasurementComponentGenericDto with string keys.</returns>
    public static Dictionary<string, object?>? ToDictionary(this MeasurementComponentGenericDto dto)
    {
        // Both overloads share the same reflection walk, so a null dto gives null rather than an
        // empty dictionary.
        return ToDictionaryFromObject(dto);
    }

    /// <summary>
    /// Converts a MeasurementComponentMetaTupleGenericDto model to a Dictionary with string keys.
    /// </summary>
    /// <param name="dto">The MeasurementComponentMetaTupleGenericDto to be converted.</param>
    /// <returns>A Dictionary representing the MeasurementComponentMetaTupleGenericDto with string keys.</returns>
    public static Dictionary<string, object?>? ToDictionary(this MeasurementComponentMetaTupleGenericDto dto)
    {
        return ToDictionaryFromObject(dto);
    }

    /// <summary>
    /// Properties come from the runtime type, not the declared one, so a derived DTO's extra
    /// properties are included. Each key is the property name passed through ToLowerCamelCase. If
    /// two names give the same key, the later one overwrites the earlier.
    /// </summary>
    private static Dictionary<string, object?>? ToDictionaryFromObject(object? dto)
    {
        if (dto == null)
            return null;

        var dict = new Dictionary<string, object?>();

        foreach (var prop in dto.GetType().GetProperties())
        {
            var value = prop.GetValue(dto);
            var propType = prop.PropertyType;
            var key = prop.Name.ToLowerCamelCase();
            // The declared property type is passed so that the array check can use it. List and
            // dictionary elements get no declared type, so ProcessValue falls back to their
            // runtime type.
            dict[key] = ProcessValue(value, propType);
        }

        return dict;
    }

    private static object? ProcessValue(object? value, System.Type? declaredType = null)
    {
        if (value == null)
            return null;
        // Order matters here: arrays implement IList, so the array check must come before the list
        // check, or a byte[] would become a list of boxed bytes. Any non-generic array is returned
        // unchanged, not only byte[].
        var valueType = value.GetType();

        // If declaredType is not provided, use the runtime type
        declaredType ??= valueType;

        // If declaredType is an array (byte[]), always return as-is
        if (declaredType is { IsArray: true, IsGenericType: false })
            return value;

        // Enums
        if (value is Enum @enum)
            return @enum.ToString().ToLowerCamelCase();

        // Dictionaries
        if (value is IDictionary dictionary)
            return ProcessDictionary(dictionary);

        // Lists
        if (value is IList list)
            return ProcessList(list);

        // Nested GenericDtos
        if (value is IMeasurementData measurementData)
        {
            // The result cannot be null here because measurementData is non-null.
            var dict = ToDictionaryFromObject(measurementData);
            // Only the simple type name is stored, without the namespace; FromDictionary later
            // finds the type by this Name. A property whose key is also "class" is overwritten by
            // this entry.
            dict["class"] = valueType.Name;
            return dict;
        }

        // DateTimeOffset, DateTime, TimeSpan and strings
        switch (value)
        {
            case DateTimeOffset dateTimeOffset:
                // The value is shifted to UTC before formatting, so 14:00 at +02:00 is written as
                // 12:00 with a +00:00 offset.
                return dateTimeOffset.ToUniversalTime().ToString("o");
            case DateTime dt:
                // ToUniversalTime treats an Unspecified kind as local time. The result has Utc
                // kind, so the "o" text ends in Z.
                return dt.ToUniversalTime().ToString("o");
            case TimeSpan ts:
                // The "c" format is the constant [-][d.]hh:mm:ss[.fffffff] form, which
                // TimeSpan.Parse in FromDictionary reads back.
                return ts.ToString("c");
            case string:
                return value;
        }

        // Fallback for primitives and other types
        if (valueType.IsPrimitive || value is decimal || value is System.Guid)
            return value;

        // Fallback: try to serialize as dictionary if possible
        return ToDictionaryFromObject(value);
    }

    /// <summary>
    /// The element count and order are kept, and null elements stay null.
    /// </summary>
    private static List<object?> ProcessList(IList list)
    {
        var result = new List<object?>(list.Count);
        foreach (var item in list)
        {
            result.Add(ProcessValue(item));
        }

        return result;
    }

    /// <summary>
    /// Keys are copied unchanged, without camel-casing, and only the values are converted. The
    /// result is typed Dictionary&lt;object?, object?&gt;, so FromDictionary treats it as
    /// IDictionary, not as a nested object.
    /// </summary>
    private static Dictionary<object?, object?> ProcessDictionary(IDictionary dict)
    {
        var result = new Dictionary<object?, object?>();
        foreach (DictionaryEntry entry in dict)
        {
            result[entry.Key] = ProcessValue(entry.Value);
        }

        return result;
    }

    /// <summary>
    /// The instance comes from Activator.CreateInstance, so targetType needs a parameterless
    /// constructor. A null dict or a null targetType returns null.
    /// </summary>
    public static object? FromDictionary(Dictionary<string, object?>? dict, System.Type targetType)
    {
        if (dict == null || targetType == null) return null;

        var instance = Activator.CreateInstance(targetType);
        var properties = targetType.GetProperties();

        // The "type" text is converted to upper camel case because Enum.Parse is case-sensitive
        // here. An unknown name throws.
        if (instance is MeasurementComponentGenericDto componentDto)
        {
            if (dict.TryGetValue("type", out var typeString))
            {
                if (typeString is string typeStr)
                {
                    var type = System.Enum.Parse(typeof(MeasurementTypes), typeStr.ToUpperCamelCase());
                    if (type is MeasurementTypes measurementType)
                    {
                        componentDto.Type = measurementType;
                    }
                }
            }
        }

        foreach (var prop in properties)
        {
            // The exact property name is tried first, then its lower-camel form, so both
            // PascalCase input and ToDictionary output are accepted. A missing key or a null value
            // leaves the property at its constructed default.
            var keyName = dict.ContainsKey(prop.Name)
                ? prop.Name
                : prop.Name.ToLowerCamelCase();
            if (dict.TryGetValue(keyName, out var value) && value != null)
            {
                // Unwrapping Nullable<T> means a property such as int? is converted as int.
                var propType = Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;
                // Check for byte[] before checking IList; the JSON form carries it as base64 text.
                if (propType == typeof(byte[]))
                {
                    // A string is decoded from base64. Any other value, such as the byte[] that
                    // ToDictionary passes through, is assigned as it is.
                    prop.SetValue(instance, value is string base64 ? Convert.FromBase64String(base64) : value);
                }
                else if (propType.IsArray)
                {
                    // Dictionary elements are rebuilt as objects; elements of any other kind are
                    // converted to the element type.
                    if (value is IList<object?> array)
                    {
                        // A value that is not an IList<object?> skips this branch, and the
                        // property keeps its default. The List<object?> that ProcessList builds
                        // does qualify.
                        var elementType = propType.GetElementType();
                        if (elementType != null)
                        {
                            var typedArray = System.Array.CreateInstance(elementType, array.Count);
                            for (var i = 0; i < array.Count; i++)
                            {
                                // Each element is either rebuilt as an object from its dictionary
                                // or converted by ChangeType. For example, a long 5 stored in an
                                // int[] becomes int 5.
                                typedArray.SetValue(
                                    array[i] is Dictionary<string, object?> element
                                        ? FromDictionary(element, elementType)
                                        : Convert.ChangeType(array[i], elementType),
                                    i);
                            }

                            prop.SetValue(instance, typedArray);
                        }
                    }
                }
                else if (typeof(IList).IsAssignableFrom(propType))
                {
                    // For a generic list, such as List<double>, the element type is the first type
                    // argument. The list type itself must be constructible with no arguments.
                    var elementType = propType.IsGenericType ? propType.GetGenericArguments()[0] : propType.GetElementType();
                    var typedList = (IList)Activator.CreateInstance(propType);
                    // The value must be a List<object?>, which is the shape ProcessList produces.
                    foreach (var item in (List<object?>)value)
                    {
                        typedList?.Add(item is Dictionary<string, object?> element
                            ? FromDictionary(element, elementType)
                            : Convert.ChangeType(item, elementType));
                    }

                    prop.SetValue(instance, typedList);
                }
                // Nested IMeasurementData (e.g., SingleMeasurementDataGenericDto)
                else if (typeof(IMeasurementData).IsAssignableFrom(propType))
                {
                    var dictValue = value as Dictionary<string, object?>;
                    string? typeDiscriminator = null;
                    // The "class" entry written by ToDictionary names the concrete type to build.
                    if (dictValue != null && dictValue.TryGetValue("class", out var discObj))
                        typeDiscriminator = discObj?.ToString();

                    // The type is searched by simple Name among all types in the assembly that
                    // holds MeasurementComponentGenericDto, and the first match is taken.
                    var measurementDataType = typeof(MeasurementComponentGenericDto).Assembly
                        .GetTypes()
                        .FirstOrDefault(dType => dType.Name == typeDiscriminator)!;

                    var nestedObj = FromDictionary(dictValue, measurementDataType);
                    prop.SetValue(instance, nestedObj);
                }
                else if (propType.IsEnum)
                {
                    // The text is converted to upper camel case before the case-sensitive parse,
                    // which reverses the lower-camel text that ToDictionary writes for enums.
                    prop.SetValue(instance, System.Enum.Parse(propType, value.ToString().ToUpperCamelCase()));
                }
                else if (propType == typeof(DateTimeOffset) || propType == typeof(DateTimeOffset?))
                {
                    // The value is parsed and normalised to UTC, which matches the UTC "o" text
                    // that ToDictionary writes.
                    prop.SetValue(instance, DateTimeOffset.Parse(value.ToString()!).ToUniversalTime());
                }
                else if (propType == typeof(DateTime) || propType == typeof(DateTime?))
                {
                    prop.SetValue(instance, DateTime.Parse(value.ToString()!).ToUniversalTime());
                }
                else if (propType == typeof(System.TimeSpan) || propType == typeof(System.TimeSpan?))
                {
                    prop.SetValue(instance, System.TimeSpan.Parse(value.ToString()!));
                }
                else if (propType == typeof(object))
                {
                    // An object-typed property receives the raw value; nested dictionaries are not
                    // rebuilt into objects.
                    prop.SetValue(instance, value);
                }
                else if (typeof(IDictionary).IsAssignableFrom(propType) && value is IDictionary entries)
                {
                    // Keys and values are converted to the dictionary's own argument types.
                    var typedDictionary = (IDictionary)Activator.CreateInstance(propType)!;
                    // Argument 0 is the key type and argument 1 the value type. Each entry is
                    // converted with ChangeType, so a key "3" becomes int 3 in a Dictionary<int,
                    // ...>.
                    var argumentTypes = propType.GetGenericArguments();
                    foreach (DictionaryEntry entry in entries)
                    {
                        typedDictionary[Convert.ChangeType(entry.Key, argumentTypes[0])!] = Convert.ChangeType(entry.Value, argumentTypes[1]);
                    }

                    prop.SetValue(instance, typedDictionary);
                }
                // Only dictionaries are nested objects; other values such as decimals and Guids are
                // converted below.
                else if (value is Dictionary<string, object?> nestedValue && !propType.IsPrimitive && propType != typeof(string))
                {
                    // Only a string-keyed dictionary reaches this branch, and it is rebuilt as an
                    // instance of the property's own type.
                    var nestedObj = FromDictionary(nestedValue, propType);
                    prop.SetValue(instance, nestedObj);
                }
                else
                {
                    try
                    {
                        // Convert.ChangeType handles primitives, decimals, strings and values of the
                        // property's own type; a failure is rethrown with the property name.
                        var typedValue = System.Convert.ChangeType(value, propType);
                        prop.SetValue(instance, typedValue);
                    }
                    catch (System.InvalidCastException)
                    {
                        // The new exception adds the value, its type and the property name, but it
                        // does not keep the original exception as its inner exception.
                        throw new System.InvalidCastException(
                            $"Cannot convert value '{value}' of type '{value.GetType()}' to property '{prop.Name}' of type '{propType}'."
                        );
                    }

                    prop.SetValue(instance, System.Convert.ChangeType(value, propType));
                }
            }
        }

        // The result is returned as object, so the caller casts it to targetType.
        return instance;
    }
}
