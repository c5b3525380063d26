/*
 * Copies property values between objects by matching public property names, either into a new TOut
 * or onto an existing instance.
 */
using System;
using System.Linq;
using System.Reflection;

namespace Jalsavo.DataVault.Entities.Helpers;

public static class RecordHelper
{
    /// <summary>
    /// A null input gives null. Otherwise TOut is created with its parameterless constructor.
    /// </summary>
    public static TOut? CopyRecord<TIn, TOut>(TIn? input) where TIn : class where TOut : class
    {
        if (input == null) return null;

        var output = Activator.CreateInstance<TOut>();

        // Properties are read from the declared type TIn, so a derived input's extra properties
        // are ignored.
        var inputType = typeof(TIn);
        var outputType = typeof(TOut);

        var inputProperties = inputType.GetProperties();
        var outputProperties = outputType.GetProperties();

        foreach (var inputProperty in inputProperties)
        {
            var outputProperty = outputProperties.FirstOrDefault(p => p.Name == inputProperty.Name);

            // A property with no same-named match in TOut is skipped.
            outputProperty?.SetValue(output, inputProperty.GetValue(input));
        }

        return output;
    }

    public static TSelf Apply<TSelf, TOther>(this TSelf self, TOther other) 
        where TSelf : class 
        where TOther : class
    {
        // A null source returns self unchanged.
        if (other == null) return self;

        var selfType = typeof(TSelf);
        var otherType = typeof(TOther);

        var selfProperties = selfType.GetProperties();
        var otherProperties = otherType.GetProperties();

        foreach (var selfProperty in selfProperties)
        {
            var otherProperty = otherProperties.FirstOrDefault(p => p.Name == selfProperty.Name);

            // Only properties that share a name and that self can write are copied. A null value
            // in other overwrites the value in self.
            if (otherProperty == null || !selfProperty.CanWrite) continue;

            var otherValue = otherProperty.GetValue(other);
            selfProperty.SetValue(self, otherValue);
        }

        // The same instance is returned, so calls can be chained.
        return self;
    }
}
