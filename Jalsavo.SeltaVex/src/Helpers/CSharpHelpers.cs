/*
 * Touch forces a use of any instance by reading its runtime type, so a null receiver throws
 * NullReferenceException.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace Jalsavo.SeltaVex.Helpers;
public static class CSharpHelpers
{
    public static void Touch(this object instance)
    {
        _ = instance.GetType();
    }
}
