namespace Jalsavo.SeltaVex.Helpers;

/// <summary>
/// Comparison operations <see cref="ExpressionHelper"/> builds filter expressions for. The string
/// operations apply to string properties only.
/// </summary>
public enum ExpressionStringOperations
{
    LessThan,
    LessThanOrEqual,
    Equals,
    NotEquals,
    GreaterThan,
    GreaterThanOrEqual,
    StartsWith,
    NotStartsWith,
    EndsWith,
    NotEndsWith,
    Contains,
    NotContains
}
