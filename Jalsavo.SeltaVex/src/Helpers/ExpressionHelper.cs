using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace Jalsavo.SeltaVex.Helpers;

/// <summary>
/// Builds LINQ filter expressions over an entity property named at runtime, for use in lambdas or
/// query providers.
/// </summary>
public static class ExpressionHelper
{
    /// <summary>
    ///     Creates an expression based on the given property name, operation, and filter values.
    /// </summary>
    /// <typeparam name="TEntity">The entity type whose property is being filtered.</typeparam>
    /// <param name="propertyName">The name of the property to filter on.</param>
    /// <param name="operation">The comparison operation to apply.</param>
    /// <param name="filterValues">A list of values to filter the property by (must match the type of the property).</param>
    /// <returns>An expression representing the filter condition.</returns>
    public static Expression? CreateOperationExpression<TEntity>(string propertyName,
        ExpressionStringOperations operation, params object?[] 
        filterValues)
    {
        // The parameter for the LINQ expression (lambda parameter)
        var parameter = Expression.Parameter(typeof(TEntity), "m");

        // Use the propertyName to dynamically access the property on the entity
        var property = Expression.Property(parameter, propertyName);
        // Stays null when no filter values are given, so an empty params array makes the method
        // return null rather than an always-true or always-false expression.
        Expression resultingExpression = null;

        // Get the type of the property (e.g., int, string, etc.)
        var propertyType = property.Type; 
        
        
        // Each value yields one comparison and the comparisons are joined with OrElse, so passing
        // 1, 2 and 3 with Equals gives m.X == 1 || m.X == 2 || m.X == 3.
        foreach (var filterValue in filterValues)
        {
            // Check if the filterValue is of the same type as the property
            var filterValueType = filterValue?.GetType();
            // A null value has a null type and only matches here if the property type is itself
            // null, so nulls are rejected for nullable properties too.
            if (!IsCompatibleType(propertyType, filterValueType))
            {
                throw new InvalidOperationException(
                    $"The filter value type '{filterValueType}' is not compatible with property type '{propertyType}'.");
            }
            
            // Create a constant expression from the value
            var targetType = Nullable.GetUnderlyingType(propertyType) ?? propertyType;
            // An enum property accepts values of its underlying integral type, and Enum.ToObject
            // turns them back into the enum so the constant's type matches the property.
            var convertedValue = targetType.IsEnum && filterValue != null
                ? Enum.ToObject(targetType, filterValue)
                : Convert.ChangeType(filterValue, targetType);
            // Typing the constant as the property type, nullable included, lets the binary
            // operators compare int? with int? without a separate Convert node.
            var constant = Expression.Constant(convertedValue, propertyType);

            // Create the expression based on the operation
            Expression comparisonExpression = operation switch
            {
                ExpressionStringOperations.LessThan =>
                    Expression.LessThan(property, constant), // Less than comparison
                ExpressionStringOperations.LessThanOrEqual =>
                    Expression.LessThanOrEqual(property, constant), // Less than or equal comparison
                ExpressionStringOperations.Equals =>
                    Expression.Equal(property, constant), // Equality comparison
                ExpressionStringOperations.NotEquals =>
                    Expression.NotEqual(property, constant), // Inequality comparison
                ExpressionStringOperations.GreaterThan =>
                    Expression.GreaterThan(property, constant), // Greater than comparison
                ExpressionStringOperations.GreaterThanOrEqual =>
                    Expression.GreaterThanOrEqual(property, constant), // Greater than or equal comparison
                ExpressionStringOperations.StartsWith => // Check if the property starts with the value (string property)
                    HandleStringComparison(propertyType, property, constant, "StartsWith"),
                ExpressionStringOperations.NotStartsWith => // Check if the property does not start with the value (string property)
                    Expression.Not(HandleStringComparison(propertyType, property, constant, "StartsWith")),
                ExpressionStringOperations.EndsWith => // Check if the property ends with the value (string property)
                    HandleStringComparison(propertyType, property, constant, "EndsWith"),
                ExpressionStringOperations.NotEndsWith => // Check if the property does not end with the value (string property)
                    Expression.Not(HandleStringComparison(propertyType, property, constant, "EndsWith")),
                ExpressionStringOperations.Contains => // Check if the property contains the value (string property)
                    HandleStringComparison(propertyType, property, constant, "Contains"),
                ExpressionStringOperations.NotContains => // Check if the property does not contain the value (string property)
                    Expression.Not(HandleStringComparison(propertyType, property, constant, "Contains")),
                _ => throw new ArgumentException($"Unsupported operation: {operation}", nameof(operation))
            };
            
            // The first comparison starts the chain; later ones are OR-ed onto it left to right.
            resultingExpression = resultingExpression == null ? comparisonExpression : Expression.OrElse(resultingExpression, comparisonExpression);
        }
        return resultingExpression;
    }
    
    /// <summary>
    /// Accepts both T and Nullable&lt;T&gt;, so the check passes for string as well as for nullable
    /// value types wrapping T.
    /// </summary>
    private static void CheckType<T>(Expression expression)
    {
        if (expression.Type != typeof(T) && Nullable.GetUnderlyingType(expression.Type) != typeof(T))
            throw new ArgumentException($"Expected property type {typeof(T)}, but found {expression.Type}");
    }
    
    /// <summary>
    /// Only exact matches are accepted, with no widening: an int value against a long property
    /// returns false even though the conversion would succeed.
    /// </summary>
    private static bool IsCompatibleType(Type propertyType, Type? filterValueType)
    {
        // Exact type match
        if (propertyType == filterValueType)
            return true;

        // Check for nullable types
        if (Nullable.GetUnderlyingType(propertyType) == filterValueType)
            return true;

        // Enums are integral types; allow mapping enum to its underlying type
        if (propertyType.IsEnum && Enum.GetUnderlyingType(propertyType) == filterValueType)
            return true;

        // Optionally, allow mapping nullable enum
        if (Nullable.GetUnderlyingType(propertyType)?.IsEnum == true &&
            Enum.GetUnderlyingType(Nullable.GetUnderlyingType(propertyType)!) == filterValueType)
            return true;

        return false;
    }
    
    /// <summary>
    /// Returns a complete lambda instead of a bare expression, and supports only Contains,
    /// StartsWith and EndsWith.
    /// </summary>
    public static Expression<Func<TEntity, bool>> CreateStringOperationExpressionOld<TEntity>(
        string propertyName, 
        string filterValue, 
        ExpressionStringOperations operations)
    {
        var parameter = Expression.Parameter(typeof(TEntity), "entity");
        var property = Expression.Property(parameter, propertyName);

        // Checked before building the call so a non-string property fails with the property name
        // rather than with a missing-method error from Expression.Call.
        if (property.Type != typeof(string))
        {
            throw new ArgumentException($"Property '{propertyName}' is not of type string.");
        }

        var constant = Expression.Constant(filterValue);
        MethodInfo methodInfo = operations switch
        {
            ExpressionStringOperations.Contains => typeof(string).GetMethod("Contains", [typeof(string)]),
            ExpressionStringOperations.StartsWith => typeof(string).GetMethod("StartsWith", [typeof(string)]),
            ExpressionStringOperations.EndsWith => typeof(string).GetMethod("EndsWith", [typeof(string)]),
            _ => throw new NotSupportedException($"The string operation '{operations}' is not supported.")
        };

        var methodCall = Expression.Call(property, methodInfo, constant);
        return Expression.Lambda<Func<TEntity, bool>>(methodCall, parameter);
    }
    
    /// <summary>
    /// Builds m =&gt; m.Prop.Contains(filterValue) for a single string property.
    /// </summary>
    public static Expression<Func<TEntity, bool>> CreateContainsExpression<TEntity>(string propertyName, string filterValue)
    {
        var parameter = Expression.Parameter(typeof(TEntity), "m");
        var property = Expression.Property(parameter, propertyName);

        if (property.Type != typeof(string))
        {
            throw new ArgumentException($"Property '{propertyName}' is not of type string.");
        }

        var constant = Expression.Constant(filterValue);
        var containsMethod = typeof(string).GetMethod("Contains", [typeof(string)]);
        var containsCall = Expression.Call(property, containsMethod, constant);

        return Expression.Lambda<Func<TEntity, bool>>(containsCall, parameter);
    }
    /// <summary>
    /// Resolves the string method by name with one parameter of the property type, e.g.
    /// string.EndsWith(string), and calls it on the property.
    /// </summary>
    private static Expression HandleStringComparison(Type propertyType, 
        MemberExpression property, 
        ConstantExpression constant, 
        string methodName)
    {
        // Throws before the reflection lookup, so a non-string property never reaches the
        // method-name lookup.
        CheckType<string>(property);
        var methodInfo = propertyType.GetMethod(methodName, [propertyType]); // Method name: e.g., "EndsWith"
        return Expression.Call(property, methodInfo!, constant); // Call `property.EndsWith(value)`
    }
}
