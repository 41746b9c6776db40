using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;

namespace PriraRen.Server.Tests;

/// <summary>
/// Starts the server through its own Program and Startup under the test host, in a fresh data folder.
/// Environment variables given here stay set while the server runs (Startup and FzConfig read them).
/// </summary>
public class ServerFactory : WebApplicationFactory<Startup>
{
    private readonly Dictionary<string, string?> _savedEnvironment = new();

    public string BasePath { get; } = Path.Combine(Path.GetTempPath(), "priraren-test-" + Guid.NewGuid().ToString("N"));

    public ServerFactory(params (string Name, string Value)[] environment)
    {
        foreach (var (name, value) in environment.Append(("FzConfig__BasePath", BasePath)))
        {
            _savedEnvironment[name] = Environment.GetEnvironmentVariable(name);
            Environment.SetEnvironmentVariable(name, value);
        }
    }

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        builder.UseEnvironment(Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT") ?? "Desktop");
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        foreach (var (name, value) in _savedEnvironment)
            Environment.SetEnvironmentVariable(name, value);
    }
}
