/*
 * An attribute whose entry hook logs every frame of the current call stack, then starts a
 * stopwatch.
 */
using System.Diagnostics;
using Jalsavo.SeltaVex.Logger;

namespace Jalsavo.ElementsHub.Base.Aspects;

[AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method
    | AttributeTargets.Module | AttributeTargets.Assembly)]
class LogStacktraceAttribute : LogAttribute
{
    public void OnEntry()
    {
        // Captured inside OnEntry, so the first frame logged is OnEntry itself.
        var stackTrace = new StackTrace();
        RLog.Info("Stack trace:");
        foreach (var frame in stackTrace.GetFrames())
        {
            var methodInfo = frame.GetMethod();
            // A frame without method info logs empty name and type.
            RLog.Info($"Method: {methodInfo?.Name}, Type: {methodInfo?.DeclaringType}");
        }
        Stopwatch = Stopwatch.StartNew();
    }
}
