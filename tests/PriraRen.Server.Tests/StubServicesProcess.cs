using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace PriraRen.Server.Tests;

/// <summary>
/// Runs the stand-ins of stubs/Services as their own process on a free port, with a fresh data folder, and points
/// the server's outside hosts at them (FzConfig__ServicesUrl) until disposed.
/// </summary>
public sealed class StubServicesProcess : IDisposable
{
    private readonly Process _process;

    public string Url { get; }
    public string DataPath { get; } = Path.Combine(Path.GetTempPath(), "priraren-stubs-" + Guid.NewGuid().ToString("N"));

    public StubServicesProcess()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        Url = $"http://localhost:{port}/";

        var start = new ProcessStartInfo("dotnet", Path.Combine(RepositoryRoot, "stubs/Services/bin/Debug/net10.0/StubServices.dll"))
        {
            WorkingDirectory = Path.Combine(RepositoryRoot, "stubs/Services"),
            RedirectStandardOutput = true,
        };
        start.Environment["STUBS_URL"] = Url.TrimEnd('/');
        start.Environment["STUBS_DATA"] = DataPath;
        _process = Process.Start(start)!;
        _process.BeginOutputReadLine();

        using var client = new HttpClient();
        for (var i = 0; ; i++)
        {
            try
            {
                client.GetStringAsync(Url).GetAwaiter().GetResult();
                break;
            }
            catch (HttpRequestException) when (i < 100)
            {
                Thread.Sleep(100);
            }
        }
        Environment.SetEnvironmentVariable("FzConfig__ServicesUrl", Url);
    }

    public static string RepositoryRoot
    {
        get
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "PriraRen.sln")))
                dir = dir.Parent!;
            return dir.FullName;
        }
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("FzConfig__ServicesUrl", null);
        _process.Kill(true);
        _process.WaitForExit();
    }
}

/// <summary>
/// The server with the stand-ins for one test class: the stand-ins start first, so the server talks to them.
/// </summary>
public class StubbedServer : IDisposable
{
    public StubServicesProcess Stubs { get; } = new();
    public ServerFactory Factory { get; }

    public StubbedServer(params (string Name, string Value)[] environment) => Factory = new ServerFactory(environment);

    public void Dispose()
    {
        Factory.Dispose();
        Stubs.Dispose();
    }
}
