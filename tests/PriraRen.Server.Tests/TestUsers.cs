using System.Net.Http.Json;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using PriraRen.Server.Auth;
using PriraRen.Server.ContentModel;

namespace PriraRen.Server.Tests;

/// <summary>
/// Rows a test writes into the started server's own database, and a sign-in through api/auth/signin.
/// </summary>
public static class TestUsers
{
    public static void AddToDatabase(this ServerFactory factory, params object[] rows)
    {
        using var scope = factory.Services.CreateScope();
        var context = scope.ServiceProvider.GetRequiredService<IApplicationDbContext>();
        foreach (var row in rows)
            context.Add(row);
        context.SaveChanges();
    }

    /// <summary>
    /// An activated account with this e-mail and password.
    /// </summary>
    public static Benutzer NewUser(string email, string password, string? kundennummer = null) => new()
    {
        Id = Guid.NewGuid(),
        Benutzername = email,
        Email = email,
        PasswortHash = PasswordHelper.ComputePasswordHash(password),
        Kundennummer = kundennummer,
        AccountActivated = true,
        HasConfirmedDisclaimer = true,
    };

    /// <summary>
    /// Creates an activated account, signs it in and answers a client that sends its token.
    /// </summary>
    public static async Task<HttpClient> SignedInClientAsync(this ServerFactory factory, string? kundennummer = null, string password = "Geheim-123")
    {
        var email = $"lehrer-{Guid.NewGuid():N}@schule.test";
        factory.AddToDatabase(NewUser(email, password, kundennummer));
        var client = factory.CreateClient();
        var response = await client.PostAsJsonAsync("/api/auth/signin", new { username = email, password });
        response.EnsureSuccessStatusCode();
        var login = JObject.Parse(await response.Content.ReadAsStringAsync());
        client.DefaultRequestHeaders.Authorization = new("Bearer", (string)login["jwtToken"]!);
        return client;
    }
}
