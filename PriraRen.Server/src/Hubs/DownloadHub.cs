using Microsoft.AspNetCore.SignalR;

namespace PriraRen.Server.Hubs;

/// <summary>
/// Pushes the progress of licence downloads to the requesting client.
/// </summary>
public class DownloadHub : Hub
{
}
