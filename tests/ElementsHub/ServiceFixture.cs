// ServiceFixture: starts the real ElementsHub program as a child process, the way a user does, for HTTP tests.
//
// Usage (xunit class fixture; one program per test class):
//     public class MyTests(ServiceFixture service) : IClassFixture<ServiceFixture> { ... }
//
// API
//     HttpClient  Client          client on BaseAddress; does NOT follow redirects (test 302s directly).
//     Uri         BaseAddress     http://127.0.0.1:<free port>/ (loopback only).
//     string      RootDirectory   fresh temp folder of this run, deleted at the end.
//     string      DataDirectory   RootDirectory/data  - not created; pass it to POST /v1/lifecycle/initialize
//     string      LogDirectory    RootDirectory/logs  - not created; pass it to POST /v1/lifecycle/initialize
//     string      AppDataDirectory RootDirectory/appdata - the program's local app data (XDG_DATA_HOME /
//                                 LOCALAPPDATA of the child), so its own log file and the default devices
//                                 data/log folders of AppService.Initialize land below it, not in the user's home.
//     string      ProgramPath     the Jalsavo.ElementsHub.dll that runs (set by InitializeAsync).
//     string      Output          everything the program wrote to stdout/stderr so far.
//     Task<int>   StopAsync()     stops the program as Ctrl+C does (SIGINT; Kill on Windows), waits for it to end
//                                 and returns its exit code; called again it returns the same code.
//     object?     CreateLifecycleSettings() the {dataDirectory, logDirectory} body for lifecycle/initialize.
//
// The program run is the built Jalsavo.ElementsHub.dll of 005 (bin/<Debug|Release>/net10.0, built by the tests
// project's reference to 005), started with `dotnet <dll> --urls http://127.0.0.1:<port> --UseMockDevices true`
// in 005's project folder, which is the content root `dotnet run --project Jalsavo.ElementsHub` uses
// (appsettings.json, wwwroot).
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using Xunit;

namespace Jalsavo.ElementsHub.Tests.ElementsHub;

/// <summary>
/// Runs the ElementsHub program with mock devices for the tests of one class.
/// </summary>
public class ServiceFixture : IAsyncLifetime
{
    private const string ProjectFolder = "Jalsavo.ElementsHub";
    private const string ProgramFile = "Jalsavo.ElementsHub.dll";

    private readonly StringBuilder _output = new();
    private Process? _process;
    private int? _exitCode;

    public ServiceFixture()
    {
        RootDirectory = Path.Combine(Path.GetTempPath(), "elementshub-tests-" + Guid.NewGuid().ToString("N"));
        DataDirectory = Path.Combine(RootDirectory, "data");
        LogDirectory = Path.Combine(RootDirectory, "logs");
        AppDataDirectory = Path.Combine(RootDirectory, "appdata");
        BaseAddress = new Uri($"http://127.0.0.1:{GetFreePort()}/");
        Client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false })
        {
            BaseAddress = BaseAddress,
            Timeout = TimeSpan.FromSeconds(60)
        };
    }

    public Uri BaseAddress { get; }
    public HttpClient Client { get; }
    public string RootDirectory { get; }
    public string DataDirectory { get; }
    public string LogDirectory { get; }
    public string AppDataDirectory { get; }
    public string ProgramPath { get; private set; } = "";

    public string Output
    {
        get { lock (_output) { return _output.ToString(); } }
    }

    public object CreateLifecycleSettings() => new { dataDirectory = DataDirectory, logDirectory = LogDirectory };

    public async Task InitializeAsync()
    {
        Directory.CreateDirectory(AppDataDirectory);
        var projectDirectory = FindProjectDirectory();
        var startInfo = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
        {
            WorkingDirectory = projectDirectory,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false
        };
        ProgramPath = FindProgram(projectDirectory);
        startInfo.ArgumentList.Add(ProgramPath);
        startInfo.ArgumentList.Add("--urls");
        startInfo.ArgumentList.Add(BaseAddress.ToString().TrimEnd('/'));
        startInfo.ArgumentList.Add("--UseMockDevices");
        startInfo.ArgumentList.Add("true");
        startInfo.Environment["XDG_DATA_HOME"] = AppDataDirectory;
        startInfo.Environment["LOCALAPPDATA"] = AppDataDirectory;
        startInfo.Environment.Remove("ASPNETCORE_URLS");
        startInfo.Environment.Remove("ASPNETCORE_ENVIRONMENT");

        _process = new Process { StartInfo = startInfo };
        _process.OutputDataReceived += (_, e) => Append(e.Data);
        _process.ErrorDataReceived += (_, e) => Append(e.Data);
        _process.Start();
        _process.BeginOutputReadLine();
        _process.BeginErrorReadLine();

        // Answers as soon as Kestrel listens; any HTTP status counts.
        var deadline = DateTime.UtcNow.AddSeconds(90);
        while (true)
        {
            if (_process.HasExited)
            {
                throw new InvalidOperationException($"ElementsHub exited with {_process.ExitCode} before answering:\n{Output}");
            }

            try
            {
                using var probe = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };
                using var response = await probe.GetAsync(new Uri(BaseAddress, "v1/system/version"));
                return;
            }
            catch (Exception) when (DateTime.UtcNow < deadline)
            {
                await Task.Delay(250);
            }
            catch (Exception ex)
            {
                throw new TimeoutException($"ElementsHub did not answer on {BaseAddress}:\n{Output}", ex);
            }
        }
    }

    public async Task<int> StopAsync()
    {
        if (_exitCode is not null || _process is null)
        {
            return _exitCode ?? -1;
        }

        if (!_process.HasExited)
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows) || kill(_process.Id, 2 /* SIGINT */) != 0)
            {
                _process.Kill(true);
            }

            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(30));
            try
            {
                await _process.WaitForExitAsync(cts.Token);
            }
            catch (OperationCanceledException)
            {
                _process.Kill(true);
                await _process.WaitForExitAsync();
                Append("[fixture] ElementsHub did not stop within 30 s and was killed.");
            }
        }

        // Drains the redirected output.
        _process.WaitForExit();
        _exitCode = _process.ExitCode;
        return _exitCode.Value;
    }

    public async Task DisposeAsync()
    {
        await StopAsync();
        _process?.Dispose();
        Client.Dispose();
        try
        {
            Directory.Delete(RootDirectory, true);
        }
        catch (IOException)
        {
        }
        catch (UnauthorizedAccessException)
        {
        }
    }

    private void Append(string? line)
    {
        if (line is null)
        {
            return;
        }

        lock (_output)
        {
            _output.AppendLine(line);
        }
    }

    private static int GetFreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>
    /// 005's project folder, found above the test binaries (tests/bin/...).
    /// </summary>
    private static string FindProjectDirectory()
    {
        for (var directory = new DirectoryInfo(AppContext.BaseDirectory); directory is not null; directory = directory.Parent)
        {
            var candidate = Path.Combine(directory.FullName, ProjectFolder);
            if (Directory.Exists(candidate))
            {
                return candidate;
            }
        }

        throw new DirectoryNotFoundException($"{ProjectFolder} not found above {AppContext.BaseDirectory}.");
    }

    /// <summary>
    /// The program built in the tests' own configuration by the tests project's reference to 005.
    /// </summary>
    private static string FindProgram(string projectDirectory)
    {
#if DEBUG
        const string configuration = "Debug";
#else
        const string configuration = "Release";
#endif
        return Path.Combine(projectDirectory, "bin", configuration, "net10.0", ProgramFile);
    }

    [DllImport("libc", SetLastError = true)]
    private static extern int kill(int pid, int sig);
}
