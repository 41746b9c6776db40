using System.Security.Cryptography;
using PriraRen.Server.Config;

namespace PriraRen.Server.Auth;

/// <summary>
/// The key that signs the access tokens: 64 random bytes (Base64), made once and kept in
/// FzConfig.ConfigPath, so that tokens stay valid across restarts.
/// </summary>
public class JwtSecretService
{
    private const string SecretFileName = "jwt-secret.key";

    public JwtSecretService()
    {
        var path = Path.Combine(FzConfig.ConfigPath, SecretFileName);
        JwtSecret = File.Exists(path) ? File.ReadAllText(path).Trim() : string.Empty;
        if (JwtSecret.Length < 32)
        {
            JwtSecret = Convert.ToBase64String(RandomNumberGenerator.GetBytes(64));
            File.WriteAllText(path, JwtSecret);
        }
    }

    public string JwtSecret { get; }
}
