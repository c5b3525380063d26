using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Jalsavo.ElementsHub.Base.Aspects;

namespace Jalsavo.ElementsHub.Endpoints.Logs;

/// <summary>
/// Controller endpoint to download the logs
/// </summary>
[ApiController]
[ApiVersion("1.0")]
[Tags("Logs")]
[Route("v{version:apiVersion}")]
public class LogsV1Controller : ControllerBase
{
    /// <summary>
    /// Downloads the debug file
    /// </summary>
    [Route("logs")]
    [HttpGet]
    [Log]
    public IActionResult GetLogs()
    {
        // Get the log file path from RLog
        var logFilePath = Jalsavo.SeltaVex.Logger.RLog.LogFilename;

        IActionResult result;
        if (string.IsNullOrEmpty(logFilePath) || !global::System.IO.File.Exists(logFilePath))
        {
            result = NotFound("Log file not found.");
        }
        else
        {
            // Return the log file as a download
            var fileStream = new global::System.IO.FileStream(logFilePath, global::System.IO.FileMode.Open, global::System.IO.FileAccess.Read, global::System.IO.FileShare.ReadWrite);
            result = File(fileStream, "text/plain", global::System.IO.Path.GetFileName(logFilePath), enableRangeProcessing: true);
        }

        return result;
    }
}
