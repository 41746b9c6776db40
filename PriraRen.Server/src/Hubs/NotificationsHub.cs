using Microsoft.AspNetCore.SignalR;

namespace PriraRen.Server.Hubs;

/// <summary>
/// Pushes session and maintenance events (OtherSessionStarted, Maintenance*) to the clients.
/// </summary>
public class NotificationsHub : Hub
{
}
