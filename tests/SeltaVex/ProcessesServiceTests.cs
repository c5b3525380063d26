using System.Collections.Concurrent;
using Jalsavo.SeltaVex.Services.Processes;
using Xunit;

namespace Jalsavo.ElementsHub.Tests.SeltaVex;

public class ProcessesServiceTests
{
    [Fact]
    public async Task StartProcess_HandsEachOutputLineToTheCallback()
    {
        var lines = new ConcurrentQueue<string>();
        var errorLines = new ConcurrentQueue<string>();

        // Running through /bin/sh makes this test need a Unix shell.
        var process = new ProcessesService().StartProcess("/bin/sh", "-c \"sleep 0.1; echo first; echo second; echo error >&2\"",
            outputReceived: lines.Enqueue, errorOutputReceived: errorLines.Enqueue);
        // Polls in 20 ms steps for at most about 10 seconds.
        for (var waited = 0; !process.HasExited && waited < 10000; waited += 20) await Task.Delay(20);

        Assert.Equal(0, process.ExitCode);
        // Standard output and error reach separate callbacks, one line at a time, without the
        // newline.
        Assert.Equal(["first", "second"], lines);
        Assert.Equal(["error"], errorLines);

        // Once the exit handler has disposed the process, closing it again does nothing.
        await Task.Delay(200);
        process.Exit();
        process.Kill();
    }

    [Fact]
    public void StartProcess_MissingProgram_ThrowsApplicationException()
    {
        // A program that cannot be started surfaces as ApplicationException.
        Assert.Throws<ApplicationException>(() => new ProcessesService().StartProcess("/nonexistent/program"));
    }
}
