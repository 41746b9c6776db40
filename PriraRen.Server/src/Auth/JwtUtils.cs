using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using PriraRen.Server.Config;
using PriraRen.Server.ContentModel;
using PriraRen.Server.Exceptions;
using Microsoft.IdentityModel.Tokens;

namespace PriraRen.Server.Auth;

/// <summary>
/// Access tokens (HS256, 8 hours) carrying the user's id and content encryption key, and refresh
/// tokens (random, 7 days).
/// </summary>
public class JwtUtils
{
    private const string IdClaim = "id";
    private const string EncKeyClaim = "encKey";
    private readonly SymmetricSecurityKey _key;

    public JwtUtils(JwtSecretService secretService)
    {
        _key = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(secretService.JwtSecret));
    }

    public string GenerateJwtToken(Benutzer user, string password)
    {
        return CreateToken(user.Id, FzConfig.GetBase64String(password));
    }

    /// <summary>
    /// A new access token with the key of the old one, which may have expired but must carry this
    /// server's signature and the same user.
    /// </summary>
    public string GenerateRefreshedJwtToken(Benutzer user, string? oldJwtToken)
    {
        var principal = oldJwtToken == null ? null : Validate(oldJwtToken, validateLifetime: false);
        var encKey = principal?.FindFirst(EncKeyClaim)?.Value;
        if (encKey == null || principal!.FindFirst(IdClaim)?.Value != user.Id.ToString())
        {
            throw new InvalidTokenException("INVALID_TOKEN");
        }
        return CreateToken(user.Id, encKey);
    }

    public RefreshToken GenerateRefreshToken(string ipAddress)
    {
        return new RefreshToken
        {
            Token = Convert.ToHexString(RandomNumberGenerator.GetBytes(64)),
            Expires = DateTime.UtcNow.AddDays(7),
            Created = DateTime.UtcNow,
            CreatedByIp = ipAddress
        };
    }

    /// <summary>
    /// Reads the key without checking the token; callers pass a token they made or validated.
    /// </summary>
    public string GetEncKeyFromToken(string jwtToken)
    {
        return new JwtSecurityTokenHandler().ReadJwtToken(jwtToken).Claims.First(c => c.Type == EncKeyClaim).Value;
    }

    /// <summary>
    /// The user id of a valid, unexpired token, else null.
    /// </summary>
    public Guid? ValidateJwtToken(string token)
    {
        var id = Validate(token, validateLifetime: true)?.FindFirst(IdClaim)?.Value;
        return Guid.TryParse(id, out var userId) ? userId : null;
    }

    private string CreateToken(Guid userId, string encKey)
    {
        var handler = new JwtSecurityTokenHandler();
        var token = handler.CreateToken(new SecurityTokenDescriptor
        {
            Subject = new ClaimsIdentity([new Claim(IdClaim, userId.ToString()), new Claim(EncKeyClaim, encKey)]),
            Expires = DateTime.UtcNow.AddHours(8),
            SigningCredentials = new SigningCredentials(_key, SecurityAlgorithms.HmacSha256)
        });
        return handler.WriteToken(token);
    }

    private ClaimsPrincipal? Validate(string token, bool validateLifetime)
    {
        try
        {
            return new JwtSecurityTokenHandler { MapInboundClaims = false }.ValidateToken(token, new TokenValidationParameters
            {
                IssuerSigningKey = _key,
                ValidateIssuerSigningKey = true,
                ValidateIssuer = false,
                ValidateAudience = false,
                ValidateLifetime = validateLifetime
            }, out _);
        }
        catch (Exception)
        {
            return null;
        }
    }
}
