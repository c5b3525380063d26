using Serilog.Events;

namespace Jalsavo.SeltaVex.Logger
{
    /// <summary>
    /// Options to configure the initial logging configuration.
    /// Output goes to Console and Log.
    /// </summary>
    public class RLogOptions
    {
        /// <summary>
        /// Minimum logging level.
        /// </summary>
        public MinimumLevel MinimumLevel { get; init; }

        /// <summary>
        /// Output to console.
        /// </summary>
        public bool UseConsole { get; init; } = true;

        /// <summary>
        /// Output to file if LogPath is set.
        /// </summary>
        public bool UseFile { get; init; } = true;

        /// <summary>
        /// Path to write log to, e.g.: c:\temp\logs
        /// Make sure all subdirectories already exist.
        /// Does nothing if <see cref="UseFile"/> is false.
        /// </summary>
        public string? LogPath { get; init; }

        /// <summary>
        /// Filename of logfile as well as log sink name ("Filename"). Can be modified later on.
        /// If not set the filename is generated from DateTime.UtcNow
        /// Does nothing if <see cref="UseFile"/> is false.
        /// </summary>
        public string? LogFilename { get; init; }
    }
}
