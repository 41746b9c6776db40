using Microsoft.AspNetCore.SignalR;

namespace PriraRen.Server.Hubs;

/// <summary>
/// Pushes the steps of password recovery and account activation to the requesting client.
/// </summary>
public class PasswordRecoveryHub : Hub
{
}
