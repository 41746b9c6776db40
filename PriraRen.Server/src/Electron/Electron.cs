/*
 * Defines the command messages sent to the Electron host. Each command carries a fixed command
 * string and its own id. One shared serializer writes them in compact camelCase JSON.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Electron;

internal class Base : IElectronCommand
{
    public Base(string command)
    {
        Command = command;
        // Every instance gets a new random id, even for identical commands.
        Id = Guid.NewGuid().ToString();
    }

    public string Command { get; set; }
    public string Id { get; set; }

    /// <summary>
    /// Null and default values are omitted, so a command without Title or Content is written with
    /// only command and id.
    /// </summary>
    internal static readonly JsonSerializer JsonSerializer = new JsonSerializer
    {
        ContractResolver = new CamelCasePropertyNamesContractResolver(),
        NullValueHandling = NullValueHandling.Ignore,
        DefaultValueHandling = DefaultValueHandling.Ignore,
        Formatting = Formatting.None
    };
}

internal class HeartBeat : Base
{
    public HeartBeat() : base("heartbeat")
    {
    }
}

internal class ErrorMessageBox : Base
{
    public ErrorMessageBox(string title, string content) : base("show-error-box")
    {
        Title = title;
        Content = content;
    }

    public string Title { get; set; }
    public string Content { get; set; }
}

internal class CloseBrowserWindow : Base
{
    public CloseBrowserWindow() : base("close-browser-window")
    {
    }
}

internal class ServerReady : Base
{
    public ServerReady() : base("server-ready")
    {
    }
}
