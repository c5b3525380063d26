namespace EnumExtensions;

/// <summary>
/// A text for an enum member, e.g. [StringValue("E1 - Device scan not found")].
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public sealed class StringValueAttribute : Attribute
{
    public StringValueAttribute(string value)
    {
        Value = value;
    }

    public string Value { get; }
}
