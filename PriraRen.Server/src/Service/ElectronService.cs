/*
 * Keeps one process-wide link between the server and an Electron host over a named pipe, a Windows
 * pipe name or a /tmp path elsewhere, with the pipe id appended. Startup code hands in logger,
 * application lifetime, active flag and pipe id through the internal setters; the pipe id is read
 * when Run's task builds the pipe name. Run waits for one client, then repeatedly pauses, sends a
 * heartbeat and dispatches one received line until a "quit" command arrives, and then stops the
 * host application or exits the process. Outgoing commands are written as JSON lines ending in "|"
 * under a lock.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading.Tasks;

namespace PriraRen.Server.Service
{
    public sealed class ElectronService
    {
        /// <summary>
        /// Lazy creates the single instance once, thread-safely, on first access to Instance.
        /// </summary>
        private static readonly Lazy<ElectronService> lazy =
                new Lazy<ElectronService>(() => new ElectronService());

        public static ElectronService Instance { get { return lazy.Value; } }

        private const string PipeName = @"\\.\PriraRenHost";
        private const string PipeNameNonWin = "/tmp/PriraRenHost";

        readonly object writeLock = new();

        private StreamReader? _reader;
        private StreamWriter? _writer;
        private IHostApplicationLifetime? _lifetime;
        private ILogger<ElectronService>? _logger;
        /// <summary>
        /// False until SetIsElectronActive; BenutzerService checks it before deleting backup
        /// folders.
        /// </summary>
        private bool isElectronActive = false;
        private string pipeId = string.Empty;

        private ElectronService()
        {
        }

        /// <summary>
        /// Set after ServerReady has been sent, so later "ok" commands do not send it again.
        /// </summary>
        public bool IsServerReadySent { get; private set; } = false;

        public bool IsElectronActive
        {
            get { return isElectronActive; }
        }

        public string PipeId
        {
            get { return pipeId; }
        }

        public void ShowErrorMessageBox(string title, string content)
        {
            Write(new Electron.ErrorMessageBox(title, content));
        }

        /// <summary>
        /// Kills every other process in the same session whose name starts with "PriraRen ",
        /// waiting up to 10 seconds for each to exit.
        /// </summary>
        public static void KillPriraRenElectronProcesses()
        {
            // The trailing space makes the prefix match only process names that start with
            // "PriraRen " followed by something more.
            var processNameShort = "PriraRen ";
            // The length check comes first so the range slice cannot throw; "PriraRen" has 8
            // characters, fewer than 9, and is skipped.
            int processNameLength = processNameShort.Length;
            Process currentProcess = Process.GetCurrentProcess();
            // alle Prozesse PriraRen X verschwinden ausser diesem...
            foreach (var process in Process.GetProcesses().
                Where(p => p.ProcessName.Length >= processNameLength
                    && p.ProcessName[..processNameLength] == processNameShort
                    && p.Id != currentProcess.Id
                    && p.SessionId == currentProcess.SessionId)) // Session-ID prüfen
            {
                process.Kill();
                process.WaitForExit(10000);
            }
        }

        public Task Run()
        {
            return Task.Run(async () =>
            {
                // Example: with pipe id "7", the name is "/tmp/PriraRenHost7" outside Windows and
                // "\\.\PriraRenHost7" on Windows.
                var pipeName = (RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? PipeName : PipeNameNonWin) + pipeId;
                // At most one server instance may exist for this name; the stream is disposed when
                // the task ends.
                using var server = new NamedPipeServerStream(pipeName, PipeDirection.InOut, 1);
                _logger?.LogDebug("NamedPipeServer gestartet: {0}", pipeName);
                Console.WriteLine("NamedPipeServer gestartet: " + pipeName);

                await server.WaitForConnectionAsync();

                _logger?.LogDebug("Verbindung zu Electron aufgebaut");
                Console.WriteLine("Verbindung zu Electron aufgebaut");

                try
                {
                    // Until these are set, Write finds null writers and sends nothing, so earlier
                    // messages such as error boxes are dropped.
                    _reader = new StreamReader(server);
                    _writer = new StreamWriter(server);

                    //do-while soll dispatch aufrufen bis es true ist
                    do
                    {
                        // Wichtig: Connection muss offen bleiben, daher Schleife
                        await Task.Delay(100);
                        // Dispatch blocks in ReadLine, so after the 100 ms pause one heartbeat
                        // goes out per line received, not on a fixed clock.
                        Write(new Electron.HeartBeat());

                    } while (!Dispatch());
                }
                catch (IOException e)
                {
                    // A broken pipe ends the loop here and falls through to shutting the
                    // application down.
                    Console.WriteLine("NamedPipeServer:\n" + e);
                }

                //App nach Closed-Event beenden
                if (_lifetime != null)
                    _lifetime.StopApplication();
                else
                    Environment.Exit(0);

            });
        }

        /// <summary>
        /// Returns true only for "quit". An empty line, "ok", an unknown command or a read or parse
        /// error returns false and keeps the loop running; an error also requests an application
        /// stop.
        /// </summary>
        private bool Dispatch()
        {
            try
            {
                var serialized = _reader?.ReadLine();
                if (!string.IsNullOrEmpty(serialized))
                {
                    _logger?.LogTrace("Daten aus der Pipe: {Data}", serialized);
                    var req = JObject.Parse(serialized);
                    switch (req["command"]?.ToString())
                    {
                        case "ok":
                            //nur einmal senden, wenn der Host bereit ist
                            if (!IsServerReadySent && _lifetime != null)
                            {
                                _logger?.LogDebug("Sende ServerReady an Electron-Main");
                                Console.WriteLine("Sende ServerReady an Electron-Main");
                                Write(new Electron.ServerReady());
                                IsServerReadySent = true;
                            }
                            break;
                        case "quit":
                            // Electron is told to close its window before true ends the read loop.
                            Write(new Electron.CloseBrowserWindow());
                            _logger?.LogInformation("Fenster schließen wurde gesendet");
                            return true;
                        default:
                            return false;
                    }
                }
                else
                    _logger?.LogInformation("Keine Daten in der Pipe!?");
            }
            catch (Exception e)
            {
                _logger?.LogError(e, "Fehler beim Lesen des NamedPipeServer Streams");
                _lifetime?.StopApplication();
            }
            return false;
        }

        private void Write(Electron.IElectronCommand cmd)
        {
            // One writer at a time, so the heartbeat and another message never interleave.
            lock (writeLock)
            {
                // Each command becomes one JSON object followed by "|" and a newline; Flush pushes
                // it through the pipe at once.
                _writer?.WriteLine(JObject.FromObject(cmd, Electron.Base.JsonSerializer) + "|");
                _writer?.Flush();
            }
        }

        /// <summary>
        /// Once set, ending the run stops the host application instead of calling Environment.Exit.
        /// </summary>
        internal void SetHostApplicationLifetime(IHostApplicationLifetime lifetime)
        {
            _lifetime = lifetime;
            _logger?.LogDebug("IHostApplicationLifetime gesetzt.");
            Console.WriteLine("IHostApplicationLifetime gesetzt.");
        }

        internal void SetLogger(ILoggerFactory loggerFactory)
        {
            // A null factory leaves the logger null, so logging is skipped and only the console
            // lines appear.
            _logger = loggerFactory?.CreateLogger<ElectronService>();
        }
        internal void SetIsElectronActive(bool isActive)
        {
            isElectronActive = isActive;
        }

        internal void SetPipeId(string pipeId)
        {
            this.pipeId = pipeId;
        }
    }
}
