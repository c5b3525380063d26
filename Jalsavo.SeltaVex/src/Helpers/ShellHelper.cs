/*
 * Runs external processes, opens files through the operating system, and matches MIME types
 * against wildcard patterns. StartProcess attaches handlers to both redirected streams, collects
 * each line and optionally forwards it to caller callbacks. It finishes only once the process has
 * exited and both streams have signalled their end. Start failures come back inside the returned
 * tuple rather than as exceptions.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Threading.Tasks;

namespace Jalsavo.SeltaVex.Helpers;

public static class ShellHelper
{
    public static async Task<bool> CommandExists(string command, string versionArgument)
    {
        // A missing executable makes StartProcess catch the start failure and return int.MinValue
        // with an exception, so this yields false instead of throwing.
        var (exitCode, _, _, exception) = await StartProcess(command, versionArgument);
        return exitCode == 0 && exception == null;
    }

    public static string? ContainsMimeType(IEnumerable<string> mimeTypeList, string mimeType)
    {
        foreach (var mt in mimeTypeList)
        {
            if (mt.EndsWith('*') && mimeType.StartsWith(mt[..^1])) return mimeType;
            if (mimeType == mt) return mimeType;
        }

        return null;
    }

    public static async Task<(int ExitCode, string? Output, string? Error, Exception? Exception)> StartProcess(
        string filename, 
        string arguments = "",
        Action<string>? outputReceived = null,
        Action<string>? errorOutputReceived = null)
    {
        try
        {
            using var process = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = filename,  // Specify the command (e.g., "git", "ls", "ping")
                    Arguments = arguments,  // Specify the arguments for the command
                    UseShellExecute = false, // Do not use shell execution
                    RedirectStandardOutput = true, // Capture the standard output
                    RedirectStandardError = true,  // Capture the standard error
                    CreateNoWindow = true // Don't show a window if this is a GUI application
                }
            };
            var outputBuilder = new StringBuilder();
            var errorBuilder = new StringBuilder();

            var outputCloseEvent = new TaskCompletionSource<bool>();
            var errorCloseEvent = new TaskCompletionSource<bool>();

            if(outputReceived == null)
                process.OutputDataReceived += (_, args) =>
                {
                    // A null line marks the end of the stream, and completing the source here is
                    // what lets the final wait finish.
                    if (args.Data == null)
                    {
                        outputCloseEvent.SetResult(true);
                        return;
                    }

                    // Handlers fire on background threads, so each append and the final reads
                    // share one lock per builder.
                    lock (outputBuilder) outputBuilder.AppendLine(args.Data);
                };
            else
                process.OutputDataReceived += (_, args) =>
                {
                    if (args.Data == null)
                    {
                        outputCloseEvent.SetResult(true);
                        return;
                    }

                    lock (outputBuilder) outputBuilder.AppendLine(args.Data);

                    outputReceived(args.Data);
                };
            if(errorOutputReceived == null)
                process.ErrorDataReceived += (_, args) =>
                {
                    if (args.Data == null)
                    {
                        errorCloseEvent.SetResult(true);
                        return;
                    }

                    lock (errorBuilder) errorBuilder.AppendLine(args.Data);
                };
            else
                process.ErrorDataReceived += (_, args) =>
                {
                    if (args.Data == null)
                    {
                        errorCloseEvent.SetResult(true);
                        return;
                    }

                    lock (errorBuilder) errorBuilder.AppendLine(args.Data);
                    errorOutputReceived(args.Data);
                };
            
            process.Start();

            process.BeginErrorReadLine();
            process.BeginOutputReadLine();
            
            // Waiting for exit alone is not enough, because buffered lines can still arrive
            // afterwards, so both end-of-stream signals are awaited before the builders are read.
            await Task.WhenAll(Task.Run(process.WaitForExit), outputCloseEvent.Task, errorCloseEvent.Task);
            
            string resultOutput, resultError;
            lock(outputBuilder) resultOutput = outputBuilder.ToString().Trim();
            lock(errorBuilder) resultError = errorBuilder.ToString().Trim();
            
            return (process.ExitCode, resultOutput, resultError, null);
        }
        catch (Exception ex)
        {
            // On any failure, Output is null, Error holds the full exception text and the exit
            // code is int.MinValue.
            return (int.MinValue, null, ex.ToString(), ex);
        }
    }

    /// <summary>
    /// Hands the file to the application the operating system associates with it, without waiting
    /// for it; false means the start call did not throw.
    /// </summary>
    public static bool ExecuteFile(string filename)
    {
        try
        {
            // Use ProcessStartInfo with UseShellExecute = true to open the file with its associated application
            Process.Start(new ProcessStartInfo
            {
                FileName = filename,   // The file to open
                UseShellExecute = true  // Ensure this is true to open the file with the default application
            });
            return false; // No error occurred
        }
        catch (Exception)
        {
            // Return 'true' to indicate that an error occurred
            return true;
        }
    }
}
