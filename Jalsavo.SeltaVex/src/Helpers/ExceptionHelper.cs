/*
 * Null guards as extension methods: each throws when the receiver is null, building a default
 * message from the compiler-supplied argument expression and calling member, e.g.
 * user.ThrowIfNull() inside Save gives 'user' cannot be null (called from: Save).
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace Jalsavo.SeltaVex.Helpers;

public static class ExceptionHelper
{

    // Generic method that throws by exception string
    public static void ThrowIfNull<TException>(
        [NotNull] this object? value,
        string? message = null,
        [CallerArgumentExpression("value")] string? paramName = null,
        [CallerMemberName] string? callerMethodName = null
    )
    where TException : Exception
    {
        if (value == null)
        {
            var exceptionMessage = message ?? $"'{paramName}' cannot be null (called from: {callerMethodName}).";
            // TException is built through its constructor taking one string; a type without such a
            // public constructor makes Activator throw instead.
            throw (TException)Activator.CreateInstance(typeof(TException), exceptionMessage)!;
        }
    }

    public static TValue ThrowIfNull<TException, TValue>(
        [NotNull] this TValue? value,
        string? message = null,
        [CallerArgumentExpression("value")] string? paramName = null,
        [CallerMemberName] string? callerMethodName = null
    )
    where TException : Exception
    {
        if (value == null)
        {
            var exceptionMessage = message ?? $"'{paramName}' cannot be null (called from: {callerMethodName}).";
            throw (TException)Activator.CreateInstance(typeof(TException), exceptionMessage)!;
        }
        // Returning the value lets the guard be used inline in an assignment.
        return value;
    }


    // Default method with ArgumentException
    public static void ThrowIfNull(
        [NotNull] this object? value,
        string? message = null,
        [CallerArgumentExpression("value")] string? paramName = null,
        [CallerMemberName] string? callerMethodName = null)
    {
        if (value == null)
        {
            // The caller expression doubles as the exception's parameter name.
            throw new ArgumentException(message ?? $"'{paramName}' cannot be null (called from: {callerMethodName}).", paramName);
        }
    }


}
