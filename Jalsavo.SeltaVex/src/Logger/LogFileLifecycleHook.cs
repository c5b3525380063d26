/*
 * Stores the path of each log file Serilog opens in RLog.LogFilename, and logs that path only when
 * an earlier file had already been recorded.
 */
using System.Text;
using Serilog.Sinks.File;

namespace Jalsavo.SeltaVex.Logger;

public class LogFileLifecycleHook : FileLifecycleHooks
{
    public override Stream OnFileOpened(Stream underlyingStream,
        Encoding encoding)
    {
        var reopened = !string.IsNullOrEmpty(RLog.LogFilename);
        RLog.LogFilename = (underlyingStream as FileStream)?.Name;
        if (reopened) RLog.Info("Log filename: " + RLog.LogFilename);

        return base.OnFileOpened(underlyingStream, encoding);
    }
}
