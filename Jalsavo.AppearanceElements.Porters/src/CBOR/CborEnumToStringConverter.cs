/*
 * Converts enum values to CBOR text strings by member name and parses those strings back on read.
 */
using PeterO.Cbor;
using System;

namespace Jalsavo.AppearanceElements.Porters.Base.CBOR;
public class CborEnumToStringConverter<TEnum> : ICBORToFromConverter<TEnum> where TEnum : struct, Enum
{
    public TEnum FromCBORObject(CBORObject obj)
    {
        // Parsing is case-sensitive and throws on an unknown name.
        return Enum.Parse<TEnum>(obj.AsString());
    }

    public CBORObject ToCBORObject(TEnum value)
    {
        return CBORObject.FromObject(value.ToString());
    }
}
