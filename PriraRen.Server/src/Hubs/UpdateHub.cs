using Microsoft.AspNetCore.SignalR;

namespace PriraRen.Server.Hubs;

/// <summary>
/// Hub for update notifications; the server sends nothing on it yet.
/// </summary>
public class UpdateHub : Hub
{
}
