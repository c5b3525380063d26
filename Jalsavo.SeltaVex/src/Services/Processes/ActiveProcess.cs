/*
 * Wraps a Process, forwards each line of standard output and error to optional callbacks, and
 * reports the exit once. Start launches the process and both asynchronous line readers. When the
 * OS reports the exit, the handler drains output, unhooks the handlers, records ExitCode, raises
 * Exited and disposes the Process. Exit asks the process to close its main window and Kill ends it
 * forcibly, and both do nothing once it has exited. The Exited path only runs if the Process has
 * EnableRaisingEvents set.
 */
using System.Diagnostics;
using Jalsavo.SeltaVex.Logger;

namespace Jalsavo.SeltaVex.Services.Processes;

public class ActiveProcess
{
    private readonly Process _process;
    private readonly Action<string>? _outputReceived;
    private readonly Action<string>? _errorOutputReceived;
    /// <summary>
    /// The handler delegates are kept in fields so the same instances can be unsubscribed at exit.
    /// </summary>
    private readonly DataReceivedEventHandler? _outputHandler;
    private readonly DataReceivedEventHandler? _errorHandler;

    public event EventHandler? Exited;

    public string Filename { get; }

    public bool IsRunning { get; private set; }

    public bool HasExited { get; private set; }

    public int? ExitCode { get; private set; }

    public ActiveProcess(Process process, Action<string>? outputReceived = null,
        Action<string>? errorOutputReceived = null)
    {
        _process = process;
        _outputReceived = outputReceived;
        _errorOutputReceived = errorOutputReceived;
        Filename = _process.StartInfo.FileName;

        if (outputReceived != null)
        {
            _outputHandler = (_, args) =>
            {
                // A null Data marks the end of the stream and is not forwarded.
                if (args.Data != null) outputReceived(args.Data);
            };
            _process.OutputDataReceived += _outputHandler;
        }

        if (errorOutputReceived != null)
        {
            _errorHandler = (_, args) =>
            {
                if (args.Data != null) errorOutputReceived(args.Data);
            };
            _process.ErrorDataReceived += _errorHandler;
        }

        _process.Exited += ProcessExited;
    }

    /// <summary>
    /// Runs on the process exit thread. The output still buffered is delivered first, then handlers
    /// are detached before disposal so no callbacks arrive afterwards.
    /// </summary>
    private void ProcessExited(object? sender, EventArgs e)
    {
        _process.WaitForExit();
        _process.Exited -= ProcessExited;
        DeregisterOutputHandlers();

        IsRunning = false;
        HasExited = true;
        // ExitCode has to be read here, before the Process is disposed below.
        ExitCode = _process.ExitCode;

        // A throwing subscriber is only logged, so disposal and the closing log line still happen.
        try
        {
            Exited?.Invoke(this, EventArgs.Empty);
        }
        catch (Exception ex)
        {
            RLog.Error(ex, "Error invoking Exited event.");
        }

        _process.Dispose();
        RLog.Info("{filename} closed.", Filename);
    }

    public bool Start()
    {
        // A second Start while running returns false and leaves the process untouched.
        if (IsRunning) return false;

        IsRunning = true;
        var started = _process.Start();

        // Reader failures are logged rather than thrown, so the caller still gets Start's result.
        try
        {
            _process.BeginErrorReadLine();
        }
        catch (Exception ex)
        {
            RLog.Error(ex, "Unable to begin error read.");
        }

        try
        {
            _process.BeginOutputReadLine();
        }
        catch (Exception ex)
        {
            RLog.Error(ex, "Unable to begin output read.");
        }

        return started;
    }

    /// <summary>
    /// Each step has its own try, so one failure does not stop the rest. For example, cancelling a
    /// reader that was never begun throws.
    /// </summary>
    private void DeregisterOutputHandlers()
    {
        try
        {
            if (_outputHandler != null) _process.OutputDataReceived -= _outputHandler;
        }
        catch
        {
        }

        try
        {
            if (_errorHandler != null) _process.ErrorDataReceived -= _errorHandler;
        }
        catch
        {
        }

        try
        {
            _process.CancelOutputRead();
        }
        catch
        {
        }

        try
        {
            _process.CancelErrorRead();
        }
        catch
        {
        }
    }

    public void Exit()
    {
        // HasExited is read first: once set, the exit handler may have disposed the process.
        if (HasExited || _process.HasExited) return;

        RLog.Info("Closing {filename}...", Filename);
        // CloseMainWindow only posts a close request, so the process may keep running; Kill is the
        // forcible alternative.
        _process.CloseMainWindow();
    }

    public void Kill()
    {
        if (HasExited || _process.HasExited) return;

        RLog.Info("Forcefully closing {filename}...", Filename);
        _process.Kill();
    }
}
