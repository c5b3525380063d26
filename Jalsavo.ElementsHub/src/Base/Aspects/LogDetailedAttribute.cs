/*
 * An attribute whose entry hook logs the qualified method name and then starts a stopwatch.
 */
using System.Diagnostics;
using Jalsavo.SeltaVex.Logger;

namespace Jalsavo.ElementsHub.Base.Aspects;

[AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method
    | AttributeTargets.Module | AttributeTargets.Assembly)]
class LogDetailedAttribute : LogAttribute
{
    public void OnEntry()
    {
        // Produces a name such as "Foo.Bar", or "UnknownMethod" when the declaring type is null.
        var prefix = Method?.DeclaringType != null ? Method?.DeclaringType.Name + '.' + Method.Name : "UnknownMethod";
        RLog.Info(prefix + ": Entering");

        // Starts timing after the entry message is logged.
        Stopwatch = Stopwatch.StartNew();
    }
}
