// Stand-in for the desktop shell (Electron) that hosts the server. With --server <PriraRen.Server.dll> it starts the
// server as the shell does (dotnet <dll> --iselectronactive --serverport N --pipeid ID, in the dll's folder). It
// connects to the pipe the server opens for that id, prints every command it receives (one JSON line each; the
// server ends each message with "|"), answers each heartbeat with {"command":"ok"} and sends {"command":"quit"}
// when a line is typed on stdin or after --quit-after seconds. It ends when the server closes the pipe.
//   dotnet ElectronHost.dll --pipeid ID [--serverport N] [--server PATH] [--quit-after SECONDS]
using System.Diagnostics;
using System.IO.Pipes;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

string? Arg(string name) => Array.IndexOf(args, name) is var i and >= 0 && i + 1 < args.Length ? args[i + 1] : null;

var pipeId = Arg("--pipeid") ?? Guid.NewGuid().ToString("N");
Process? server = null;
if (Arg("--server") is { } dll)
{
    var start = new ProcessStartInfo("dotnet") { WorkingDirectory = Path.GetDirectoryName(Path.GetFullPath(dll)) };
    foreach (var a in new[] { Path.GetFullPath(dll), "--iselectronactive", "--serverport", Arg("--serverport") ?? "5002", "--pipeid", pipeId })
        start.ArgumentList.Add(a);
    server = Process.Start(start);
}

// The names the server gives its pipe (ElectronService: PipeName / PipeNameNonWin followed by the id).
var pipeName = (OperatingSystem.IsWindows() ? @"\\.\PriraRenHost" : "/tmp/PriraRenHost") + pipeId;
using var pipe = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut);
pipe.Connect(120_000);
Console.WriteLine("Verbunden mit " + pipeName);
var writer = new StreamWriter(pipe, new UTF8Encoding(false)) { AutoFlush = true };
void Send(string command)
{
    lock (writer)
        writer.WriteLine(new JsonObject { ["command"] = command }.ToJsonString());
}

_ = Task.Run(() =>
{
    if (Console.ReadLine() != null)
        Send("quit");
});
if (Arg("--quit-after") is { } seconds)
    _ = Task.Delay(TimeSpan.FromSeconds(double.Parse(seconds))).ContinueWith(_ => Send("quit"));

var options = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
var reader = new StreamReader(pipe, Encoding.UTF8);
var message = new StringBuilder();
try
{
    int c;
    while ((c = reader.Read()) >= 0)
    {
        if (c != '|')
        {
            message.Append((char)c);
            continue;
        }
        var command = JsonNode.Parse(message.ToString())!;
        message.Clear();
        Console.WriteLine(command.ToJsonString(options));
        if ((string?)command["command"] == "heartbeat")
            Send("ok");
    }
}
catch (IOException)
{
    // The server closed the pipe while an answer was still unread.
}
Console.WriteLine("Pipe geschlossen");
server?.WaitForExit();
