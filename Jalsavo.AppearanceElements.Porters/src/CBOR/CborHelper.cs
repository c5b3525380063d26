/*
 * Turns a decoded CBOR value into plain .NET objects, recursing through nested containers. Maps
 * become string-keyed dictionaries, arrays become lists, and numbers become int, long or a
 * floating-point value. Text, booleans and byte strings map directly to their .NET counterparts.
 */
using PeterO.Cbor;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalsavo.AppearanceElements.Porters.Base.CBOR;

public static class CborHelper
{
    public static object ConvertToDictionary(CBORObject cbor)
    {
        // Handle CBOR numbers (float, double, integer, etc.)
        if (cbor.IsNumber)
        {
            var number = cbor.AsNumber();

            // Integers are checked first, because nearly every integer also fits in a double.
            if (number.IsInteger())
            {
                // Integer values land in the smallest type that fits: 5 becomes int, 2^40 becomes
                // long, and integers beyond the long range fall through to the floating-point
                // checks below.
                if (number.CanFitInInt32())
                {
                    return number.ToInt32Checked();
                }

                if (number.CanFitInInt64())
                {
                    return number.ToInt64Checked();
                }
            }

            if (number.CanFitInDouble())
            {
                return cbor.AsDouble();
            }

            return number.CanFitInSingle() ? cbor.AsSingle() : cbor.AsDouble();
        }

        switch (cbor.Type)
        {
            case CBORType.Map:
                var dict = new Dictionary<string, object>();
                // Keys are read with AsString, which throws for any key that is not a text string,
                // such as an integer key.
                foreach (var key in cbor.Keys)
                {
                    dict[key.AsString()] = ConvertToDictionary(cbor[key]);

                }
                return dict;

            case CBORType.Array:
                return cbor.Values.Select(item => ConvertToDictionary(item))
                                  .ToList();

            case CBORType.TextString:
                return cbor.AsString();

            case CBORType.Boolean:
                return cbor.AsBoolean();

            case CBORType.ByteString:
                return cbor.GetByteString();

            // Remaining types are handed to the library's generic conversion.
            default:
                return cbor.ToObject<object>();
        }
    }

}
