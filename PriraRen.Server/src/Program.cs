/*
 * Starts the server process. It first ends earlier copies running in the same session, then parses
 * the command line. It configures the Electron bridge before the web host is built and run. A
 * parse failure leaves the host unstarted, and exceptions from either phase are logged, not
 * rethrown.
 */
using System;
using System.Diagnostics;
using System.Linq;
using CommandLine;
using PriraRen.Server.Config;
using PriraRen.Server.Service;
using log4net;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;

namespace PriraRen.Server
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            // Set before any logger is created, so the log path is already known when logging
            // starts.
            log4net.GlobalContext.Properties["LogPath"] = FzConfig.LogPath;
            // processname is cut off after 15 characters, so this has to start with the string
            const string processNameShort = "PriraRen.S";
            var processNameLength = processNameShort.Length;
            try
            {
                var currentProcess = Process.GetCurrentProcess();
                // The length check comes before Substring, so names shorter than the prefix are
                // skipped instead of throwing. Comparing session ids leaves other users' instances
                // running.
                var processes = Process.GetProcesses().Where(p => p.ProcessName.Length >= processNameLength &&
                                                                  p.ProcessName.Substring(0, processNameLength) == processNameShort &&
                                                                  p.Id != currentProcess.Id &&
                                                                  p.SessionId == currentProcess.SessionId);
                // The catch sits outside the loop, so one failing Kill stops the remaining
                // processes from being ended.
                foreach (var process in processes)
                {
                    process.Kill();
                    // Waits up to ten seconds per process, which gives a killed instance time to
                    // exit before this one starts.
                    process.WaitForExit(10000);
                }
            }
            catch (Exception e)
            {
                var log = LogManager.GetLogger("Program.cs");
                log.Error(e);
            }

            try
            {
                var parser = new Parser(s =>
                {
                    s.CaseInsensitiveEnumValues = true;
                    s.CaseSensitive = false;
                    s.EnableDashDash = true;
                    // Unknown arguments are tolerated because the same args also go to the host
                    // builder, which may read its own switches.
                    s.IgnoreUnknownArguments = true;
                });

                // WithParsed runs only on successful parsing; otherwise Main returns without
                // starting the server.
                parser.ParseArguments<Options>(args).WithParsed(o =>
                {
                    CreateHostBuilder(args, o).Build().Run();
                });
            }
            catch (Exception e)
            {
                var log = LogManager.GetLogger("Program.cs");
                log.Error(e);
            }
        }

        public static IHostBuilder CreateHostBuilder(string[] args, Options options) 
            => Host.CreateDefaultBuilder(args)
                   .ConfigureWebHostDefaults(webBuilder =>
                   {
                       if (options.IsElectronActive)
                       {
                           ElectronService.Instance.SetIsElectronActive(true);
                           ElectronService.Instance.SetPipeId(options.PipeId);
                       }
                       else
                           ElectronService.Instance.SetIsElectronActive(false);
                       // Started only after SetPipeId, so the pipe name always carries the given id.
                       ElectronService.Instance.Run();
                        string environment = Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT") ?? "Desktop";
                        string listeningInterface;
                        if (environment.Equals("Docker"))
                        {
                          listeningInterface = $"http://*:{options.ServerPort}";
                        }
                        else
                        {
                          listeningInterface = $"http://localhost:{options.ServerPort}";
                        }
                       webBuilder.UseUrls(listeningInterface);
                       webBuilder.UseStartup<Startup>();
                   })
                   .ConfigureAppConfiguration((builder) => {
                        string env = Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT");
                        // Later sources override earlier ones: appsettings.json is required, the
                        // environment file is optional, and environment variables win. If the
                        // variable is unset, the optional name becomes appsettings..json.
                        builder.AddJsonFile("appsettings.json", optional: false, reloadOnChange: true);
                        builder.AddJsonFile($"appsettings.{env}.json", optional: true, reloadOnChange: true);
                        builder.AddEnvironmentVariables();
                   }
                );
    }

    public class Options
    {
        [Option]
        public bool IsElectronActive { get; set; } = false;

        [Option]
        public int ServerPort { get; set; } = 5002;

        /// <summary>
        /// Used only when IsElectronActive is set; otherwise it is never passed on.
        /// </summary>
        [Option]
        public string PipeId { get; set; } = string.Empty;
    }
}
