/*
 * Launches child processes with standard input, output and error redirected and no window, and
 * keeps the list of those still running. Each ActiveProcess gets an Exited handler that removes it
 * from the list. The list is an immutable snapshot that ImmutableInterlocked replaces atomically,
 * so the exit thread and callers never see a half-updated list. Any failure while setting up or
 * starting a process is rethrown wrapped in an ApplicationException.
 */
using System.Collections.Immutable;
using System.Diagnostics;
using System.Text;
using AutomaticInterface;
using Jalsavo.SeltaVex.Logger;

namespace Jalsavo.SeltaVex.Services.Processes;

[GenerateAutomaticInterface]
public class ProcessesService : IProcessesService
{
    private ImmutableList<ActiveProcess> _activeProcesses = ImmutableList<ActiveProcess>.Empty;

    /// <summary>
    /// The caller gets the current immutable instance, so a returned list never changes afterwards.
    /// </summary>
    public IReadOnlyList<ActiveProcess> GetActiveProcesses()
    {
        return _activeProcesses;
    }

    public ActiveProcess StartProcess(string filename, string arguments = "", string? workingDirectory = null,
        IReadOnlyDictionary<string, string>? environmentVariables = null, bool logProcessStart = true,
        Action<string>? outputReceived = null, Action<string>? errorOutputReceived = null)
    {
        try
        {
            // An empty or whitespace working directory becomes the empty string, which starts the
            // child in the current directory. Standard input uses UTF-8 without a byte-order mark,
            // and EnableRaisingEvents is what lets ActiveProcess receive the exit.
            var process = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = filename,
                    Arguments = arguments,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    RedirectStandardInput = true,
                    StandardInputEncoding = new UTF8Encoding(false),
                    CreateNoWindow = true,
                    WorkingDirectory = string.IsNullOrWhiteSpace(workingDirectory) ? string.Empty : workingDirectory
                },
                EnableRaisingEvents = true
            };

            // Entries are written over the inherited environment, so a key given here replaces the
            // parent's value.
            if (environmentVariables != null)
                foreach (var variable in environmentVariables)
                    process.StartInfo.Environment[variable.Key] = variable.Value;

            var activeProcess = new ActiveProcess(process, outputReceived, errorOutputReceived);

            // The handler unsubscribes itself through the captured variable, so the variable has
            // to exist before the lambda is assigned.
            EventHandler? exitedHandler = null;
            exitedHandler = (_, _) =>
            {
                if (exitedHandler != null) activeProcess.Exited -= exitedHandler;
                // Removing an absent item returns the same list, so this step is harmless if the
                // process was never added.
                ImmutableInterlocked.Update(ref _activeProcesses, processes => processes.Remove(activeProcess));
            };
            activeProcess.Exited += exitedHandler;

            if (logProcessStart) LogLaunchInformation(filename);

            // Start's return value is ignored; the process is listed after starting, and a very
            // fast exit that ran before it was listed takes it off again.
            activeProcess.Start();
            ImmutableInterlocked.Update(ref _activeProcesses, processes => processes.Add(activeProcess));
            if (activeProcess.HasExited) ImmutableInterlocked.Update(ref _activeProcesses, processes => processes.Remove(activeProcess));

            return activeProcess;
        }
        catch (Exception ex)
        {
            throw new ApplicationException("Unable to start process.", ex);
        }
    }

    private static void LogLaunchInformation(string filename)
    {
        FileVersionInfo? versionInfo = null;

        try
        {
            // The extension is lowercased before matching, e.g. "Tool.EXE" gives ".exe". Version
            // info is read only for .exe and .dll files, and any error reading it falls back to
            // the short log line.
            var extension = Path.GetExtension(filename).ToLower();

            if (extension is ".exe" or ".dll") versionInfo = FileVersionInfo.GetVersionInfo(filename);
        }
        catch (Exception)
        {
        }

        if (versionInfo != null)
        {
            // Missing version fields print as <unknown>.
            RLog.Info(
                "Starting process {filename}.\nProduct name:    {productName}\nProduct version: {productVersion}\nFile version:    {fileVersion}\nCompany:         {company}",
                filename, versionInfo.ProductName ?? "<unknown>", versionInfo.ProductVersion ?? "<unknown>",
                versionInfo.FileVersion ?? "<unknown>", versionInfo.CompanyName ?? "<unknown>");
            return;
        }

        RLog.Info("Starting {filename}.", filename);
    }
}
