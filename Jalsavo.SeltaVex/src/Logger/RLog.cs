using Microsoft.Extensions.Logging;
using Jalsavo.SeltaVex.Helpers;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using Serilog.Sinks.File;
using Serilog.Sinks.SystemConsole.Themes;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Runtime;
using System.Runtime.InteropServices;
using static System.Environment;
namespace Jalsavo.SeltaVex.Logger
{
    /// <summary>
    /// Static facade over the global Serilog logger. Initialize must run before any other member,
    /// or writes go to whatever Log.Logger holds at that time.
    /// </summary>
    public static class RLog
    {
        public static string? LogFilename { get; internal set; }

        /// <summary>
        /// True if logging initialize was called and not closed yet.
        /// </summary>
        public static bool IsActive { get; private set; } = false;

        /// <summary>
        /// Initialize logging with RLogOptions.
        /// </summary>
        /// <param name="options">Options for the initial configuration.</param>
        public static void Initialize(RLogOptions options)
        {
            // Set before configuration is built, so IsActive is already true even if the
            // minimum-level switch below throws.
            IsActive = true;


            // The enricher supplies the UtcTimestampTime and UtcTimestampDateTime properties used
            // by both output templates. Without it those placeholders stay unfilled.
            var loggerConfiguration = new LoggerConfiguration()
                .Enrich.With<UtcTimestampEnricher>()
                .Enrich.WithActivityId()
                .MinimumLevel.Override("Microsoft.AspNetCore", LogEventLevel.Warning);

            // Any value outside the six named levels throws ArgumentOutOfRangeException, and no
            // logger is created.
            loggerConfiguration = options.MinimumLevel switch
            {
                MinimumLevel.Verbose => loggerConfiguration.MinimumLevel.Verbose(),
                MinimumLevel.Debug => loggerConfiguration.MinimumLevel.Debug(),
                MinimumLevel.Information => loggerConfiguration.MinimumLevel.Information(),
                MinimumLevel.Warning => loggerConfiguration.MinimumLevel.Warning(),
                MinimumLevel.Error => loggerConfiguration.MinimumLevel.Error(),
                MinimumLevel.Fatal => loggerConfiguration.MinimumLevel.Fatal(),
                _ => throw new ArgumentOutOfRangeException(nameof(options), options.MinimumLevel, "Invalid minimum level.")
            };

            if (options.UseConsole)
            {
                loggerConfiguration = loggerConfiguration.WriteTo.Console(
                    outputTemplate: "[{UtcTimestampTime} {Level:u3}] {Message:lj}{NewLine}{Exception}",
                    theme: AnsiConsoleTheme.Sixteen);
            }

            // File output needs both UseFile and a non-empty LogPath. The directory is not created
            // here, so it must already exist.
            if (options.UseFile && !string.IsNullOrEmpty(options.LogPath))
            {
                // Without a LogFilename the name comes from UTC start time, e.g. 2024-03-05
                // 14:07:09 UTC gives 20240305-140709.log. A null size limit lets the file grow
                // without bound.
                loggerConfiguration = loggerConfiguration.WriteTo.File(
                    Path.Combine(options.LogPath, options.LogFilename ?? $"{DateTime.UtcNow:yyyyMMdd-HHmmss}.log"),
                    outputTemplate: "[{UtcTimestampDateTime} {Level:u3}] {Message:lj}{NewLine}{Exception}",
                    fileSizeLimitBytes: null,
                    hooks: new LogFileLifecycleHook());
            }

            // Replaces the process-wide static logger. Every Info/Error call below and the AddRLog
            // extension read Log.Logger.
            Log.Logger = loggerConfiguration.CreateLogger();

            // Process start time is shown in local time with offset, unlike log entries, which are
            // stamped in UTC.
            Info("Application start: {AppStart}", System.Diagnostics.Process.GetCurrentProcess().StartTime.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss.fff zzz"));
            Info("Command line: {CommandLine}", CommandLine);

            Info("Log filename: {Filename}", LogFilename ?? "");

            // Everything from here on only adds to the startup report. Any exception from these
            // probes is logged as a single error, and the rest of the report is skipped, but
            // initialization still counts as done.
            try
            {
                var assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
                Info("Version: {Version}", AppHelpers.GetCurrentVersion(assembly));

                var osV = Environment.OSVersion;
                // The service pack, when present, is wrapped as " (sp), ". An empty one adds
                // nothing.
                var osInfo = $"{osV.Platform}, {osV.Version}, {(string.IsNullOrEmpty(osV.ServicePack) ? "" : $" ({osV.ServicePack}), ")}{(Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit")}";
                Info("Operating System: {OS} ({OsInfo})", SystemHelper.GetOsInfoWindows(), osInfo);
                Info("OS Architecture: {Architecture}", RuntimeInformation.OSArchitecture);
                Info("OS Description: {Description}", RuntimeInformation.OSDescription);

                Info("Machine name: {MachineName}", MachineName);
                Info("Host ID: {HardwareId}", SystemHelper.GetUniqueHardwareId() ?? "---");
                Info("User name: {UserName} ({UserDomainName})", UserName, UserDomainName);
                Info("Company: {Company}", SystemHelper.GetCompanyName());
                Info("Privileged: {Privileged}", IsPrivilegedProcess);
                Info("System uptime: {Uptime}", TimeSpan.FromMilliseconds(TickCount64));
                Info("Processor: {CPU} ({Count} processors)", SystemHelper.GetProcessorInfoWindows(), ProcessorCount);
                Info("RAM: {RAM:F1} GiB (working set {WorkingSet:F1} GiB)", SystemHelper.GetRamInfoWindows(), WorkingSet / (1024.0 * 1024 * 1024));
                Info("Free Memory: {FreeMemory:F1} GiB", SystemHelper.GetFreeMemoryWindows());
                Info("AV software: {AntiVirusSoftware}", SystemHelper.GetAntivirusName());
                Info("System language: {Language} - {CultureName}", CultureInfo.CurrentUICulture.DisplayName, CultureInfo.CurrentCulture.DisplayName);
                Info("Decimal separator: {Separator}", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
                string seperator = String.Concat(CultureInfo.CurrentCulture.NumberFormat.NumberGroupSeparator.Select(c => $"\\u{(int)c:X4}"));
                Info("Group separator: {Separator}", seperator);
                Info("GPU: {Gpu}", SystemHelper.GetGpuInfo());

                // Run time
                Info("Runtime version: {Version}", Environment.Version);

                Dictionary<string, string> checkPaths = new Dictionary<string, string>()
                {
                    { "Current directory",          CurrentDirectory},
                    // It is not recommended to save the date in the program files folder or any Windows-owned, 
                    // restricted, or privileged folder (e.g. “C:\ProgramData”, etc). Instead, developers are encouraged 
                    // to save data within the LocalApplicationData. This data folder is regularly included in most 
                    // enterprise backups and is the recommended alternative.
                    { "Local application data",     GetFolderPath(SpecialFolder.LocalApplicationData)},

                    // The temporary folder is usually first deleted every time when the system is restarted. 
                    // So it is recommended not saving user data or anything but temporary application caches like chunks 
                    // of downloads in this location
                    { "Temp path",                  Path.GetTempPath()} 
                };
                // Length of the longest label, used to pad the others so the path values line up
                // in a column.
                var longestKey = checkPaths.Keys.Max((key) => key.Length);
                foreach(var checkPath in checkPaths)
                {
                    Info("{Path}:{Spaces} {PathInfo}", checkPath.Key, new string(' ', longestKey - checkPath.Key.Length), checkPath.Value);

                }

                // Each distinct root of the listed paths is reported once. Paths without a root
                // are dropped because DriveInfo would reject them.
                foreach (var drive in checkPaths.Values.Select(Path.GetPathRoot).Distinct().Where(p => !string.IsNullOrEmpty(p)).ToList())
                {
                    var driveInfo = new DriveInfo(drive!);
                    // Sizes are whole MiB after integer division. Percentages divide as double, so
                    // a TotalSize of zero yields a non-finite value rather than an exception.
                    Info(
                        "Disk {Root}: {UserFree} free to user ({UserFreePercent}), {Free} total free ({FreePercent}), {Total} disk total",
                        drive!.Replace(":\\", ""),
                        $"{driveInfo.AvailableFreeSpace / (1024 * 1024):N0} MiB",
                        $"{(double)driveInfo.AvailableFreeSpace / driveInfo.TotalSize:P1}",
                        $"{driveInfo.TotalFreeSpace / (1024 * 1024):N0} MiB",
                        $"{(double)driveInfo.TotalFreeSpace / driveInfo.TotalSize:P1}",
                        $"{driveInfo.TotalSize / (1024 * 1024):N0} MiB");
                }


                // See https://learn.microsoft.com/en-us/dotnet/api/system.runtime.interopservices.runtimeinformation.processarchitecture?view=net-6.0
                Info("Process Architecture: {Architecture}", RuntimeInformation.ProcessArchitecture);

                // See https://docs.microsoft.com/en-us/dotnet/api/system.runtime.interopservices.runtimeinformation.frameworkdescription
                Info("Application Framework: {Framework}", RuntimeInformation.FrameworkDescription);
#if DEBUG
                Info("Build configuration: Debug");
#else
                Info("Build configuration: Release");
#endif

                Info("Debugger attached: {Attached}", Debugger.IsAttached ? "yes" : "no");

                // See https://docs.microsoft.com/en-us/dotnet/api/system.gc.gettotalmemory

                Info("GC Total Memory: {Memory} KiB", GC.GetTotalMemory(false) / 1024);

                // See https://docs.microsoft.com/en-us/dotnet/api/system.runtime.gcsettings.latencymode
                Info("GC Latency Mode: {Mode}", GCSettings.LatencyMode);

                // See https://docs.microsoft.com/en-us/dotnet/api/system.runtime.gcsettings.isservergc
                Info("GC Server: {IsServer}", GCSettings.IsServerGC);
            }
            catch (Exception ex)
            {
                Error(ex, "Unable to load system information.");
            }
        }

        /// <summary>
        /// Disposes resources held by the current logger, ensuring all logged events are processed.
        /// </summary>
        public static void Close()
        {
            // Logged before the flush, so it is the last entry written. Log calls after this no
            // longer reach the closed sinks.
            Info("Log closed.");
            IsActive = false;
            Log.CloseAndFlush();
        }

        /// <summary>
        /// Write an informational log entry.
        /// </summary>
        /// <param name="messageTemplate">Message template describing the event.</param>
        /// <param name="values">Objects positionally formatted into the message template.</param>
        [MessageTemplateFormatMethod("messageTemplate")]
        public static void Info(string messageTemplate, params object?[] values)
        {
            Log.Information(messageTemplate, values);
        }

        /// <summary>
        /// Write an informational log entry with exception attached.
        /// </summary>
        /// <param name="exception">Exception related to the event.</param>
        /// <param name="messageTemplate">Message template describing the event.</param>
        /// <param name="values">Objects positionally formatted into the message template.</param>
        [MessageTemplateFormatMethod("messageTemplate")]
        public static void Info(Exception exception, string messageTemplate, params object?[] values)
        {
            Log.Information(exception, messageTemplate, values);
        }

        /// <summary>
        /// Write a warning log entry.
        /// </summary>             
        /// <param name="messageTemplate">Message template describing the event.</param>
        /// <param name="values">Objects positionally formatted into the message template.</param>
        [MessageTemplateFormatMethod("messageTemplate")]
        public static void Warning(string messageTemplate, params object?[] values)
        {
            Log.Warning(messageTemplate, values);
        }

        /// <summary>
        /// Write a debug log entry with exception attached.
        /// </summary>
        /// <param name="exception">Exception related to the event.</param>
        /// <param name="messageTemplate">Message template describing the event.</param>
        /// <param name="values">Objects positionally formatted into the message template.</param>
        [MessageTemplateFormatMethod("messageTemplate")]
        public static void Debug(Exception exception, string messageTemplate, params object?[] values)
        {
            Log.Debug(exception, messageTemplate, values);
        }

        /// <summary>
        /// Write a debug log entry. Only in Debug configuration.
        /// </summary>
        /// <param name="messageTemplate">Message template describing the event.</param>
        /// <param name="values">Objects positionally formatted into the message template.</param>
        [MessageTemplateFormatMethod("messageTemplate")]
        [Conditional("DEBUG")]
        public static void Debug(string messageTemplate, params object?[] values)
        {
            Log.Debug(messageTemplate, values);
        }

        /// <summary>
        /// Write a warning log entry with exception attached.
        /// </summary>
        /// <param name="exception">Exception related to the event.</param>
        /// <param name="messageTemplate">Message template describing the event.</param>
        /// <param name="values">Objects positionally formatted into the message template.</param>
        [MessageTemplateFormatMethod("messageTemplate")]
        public static void Warning(Exception exception, string messageTemplate, params object?[] values)
        {
            Log.Warning(exception, messageTemplate, values);
        }

        /// <summary>
        /// Write an error log entry.
        /// </summary>
        /// <param name="messageTemplate">Message template describing the event.</param>
        /// <param name="values">Objects positionally formatted into the message template.</param>
        [MessageTemplateFormatMethod("messageTemplate")]
        public static void Error(string messageTemplate, params object?[] values)
        {
            Log.Error(messageTemplate, values);
        }

        /// <summary>
        /// Write a error log entry with exception attached.
        /// </summary>
        /// <param name="exception">Exception related to the event.</param>
        /// <param name="messageTemplate">Message template describing the event.</param>
        /// <param name="values">Objects positionally formatted into the message template.</param>
        [MessageTemplateFormatMethod("messageTemplate")]
        public static void Error(Exception exception, string messageTemplate, params object?[] values)
        {
            Log.Error(exception, messageTemplate, values);
        }

        /// <summary>
        /// Write a critical log entry.
        /// </summary>
        /// <param name="messageTemplate">Message template describing the event.</param>
        /// <param name="values">Objects positionally formatted into the message template.</param>
        [MessageTemplateFormatMethod("messageTemplate")]
        public static void Fatal(string messageTemplate, params object?[] values)
        {
            Log.Fatal(messageTemplate, values);
        }

        /// <summary>
        /// Write a critical log entry with exception attached.
        /// </summary>
        /// <param name="exception">Exception related to the event.</param>
        /// <param name="messageTemplate">Message template describing the event.</param>
        /// <param name="values">Objects positionally formatted into the message template.</param>
        [MessageTemplateFormatMethod("messageTemplate")]
        public static void Fatal(Exception exception, string messageTemplate, params object?[] values)
        {
            Log.Fatal(exception, messageTemplate, values);
        }
    }
}
