/*
 * Decides whether a Jahrgang counts as archived, either by its manual flag or, for Hessen,
 * automatically once a deadline derived from its newest Schuljahr has passed, and lets that
 * automatic archive be lifted for a limited time. The unlock flow runs from a Base64 request code
 * naming the Jahrgang, to a signed JWT carrying the Jahrgang id and a day count, to
 * ApplyUnlockToken, which stores TemporaryUnlockUntil. The ArchiveDisabled setting turns the
 * archive checks off. Tokens are signed and checked with a key that comes from configuration or a
 * key file, or is generated once and written to that file.
 */
using System;
using System.Security.Claims;
using System.Text;
using PriraRen.Data.ContentModel;
using PriraRen.Server.Auth;
using PriraRen.Server.Config;
using PriraRen.Server.ContentModel;
using Microsoft.Extensions.Configuration;
using Microsoft.IdentityModel.Tokens;
using System.IdentityModel.Tokens.Jwt;

namespace PriraRen.Server.Service;

public class ArchiveService
{
    /// <summary>
    /// The issuer written into every unlock token, which validation then requires.
    /// </summary>
    private const string TokenIssuer = "fze-archive";
    private const string ClaimJahrgangId = "jahrgangId";
    private const string ClaimRequestCode = "requestCode";
    private const string ClaimValidDays = "validDays";
    private const string ArchiveUnlockSigningKeyConfigKey = "ArchiveUnlockSigningKey";
    private const string ArchiveUnlockSigningKeyFileName = "ArchiveUnlockSigningKey";
    /// <summary>
    /// The default unlock length in days, also used when a token's validDays claim is missing or
    /// not positive.
    /// </summary>
    private const int DefaultUnlockDays = 14;
    private readonly IApplicationDbContext _context;
    private readonly IConfiguration _configuration;
    private readonly JwtSecretService _jwtSecretService;

    public ArchiveService(
        IApplicationDbContext context,
        IConfiguration configuration,
        JwtSecretService jwtSecretService)
    {
        _context = context;
        _configuration = configuration;
        _jwtSecretService = jwtSecretService;
    }

    public bool IsArchiveAdmin(string username)
    {
        // The admin list is read from configuration on each call rather than cached in the
        // service.
        return AdminUsersConfiguration.IsAdminUser(AdminUsersConfiguration.GetConfiguredAdminUsers(_configuration), username);
    }

    /// <summary>
    /// Prüft, ob ein Jahrgang automatisch basierend auf Hessen-Fristen archiviert werden soll.
    /// Hessen: ab dem 1. August zwei Jahre nach Beginn des neuesten Schuljahres.
    /// </summary>
    public bool IsHessenAutoArchived(JahrgangContainer jahrgang)
    {
        // With ArchiveDisabled set nothing is auto-archived, and Jahrgänge of other Bundesländer
        // never are.
        if (_configuration.GetValue<bool>("ArchiveDisabled")) return false;
        if (jahrgang.Bundesland != BundeslandType.Hessen.Iso)
            return false;

        // Without any Zeugnissatz there is no year to count from, so the Jahrgang is not
        // auto-archived.
        var newestSchuljahrStart = GetNewestSchuljahrStart(jahrgang);
        if (newestSchuljahrStart == null)
            return false;

        // The deadline is midnight UTC on 1 August two years after the newest start year. A newest
        // Schuljahr of Y archives from 1 August of Y + 2 onward.
        var archiveDate = new DateTime(
            newestSchuljahrStart.Value + 2, 8, 1,
            0, 0, 0, DateTimeKind.Utc);

        return DateTime.UtcNow >= archiveDate;
    }

    public static bool IsTemporarilyUnlocked(JahrgangContainer jahrgang)
    {
        // The unlock is active only while its end time lies in the future. A null end time means
        // it was never unlocked.
        return jahrgang.TemporaryUnlockUntil != null && jahrgang.TemporaryUnlockUntil > DateTime.UtcNow;
    }

    /// <summary>
    /// Prüft ob ein Jahrgang effektiv archiviert ist (manuell oder Hessen-automatisch).
    /// Berücksichtigt eine zeitlich begrenzte Freischaltung.
    /// </summary>
    public bool IsEffectivelyArchived(JahrgangContainer jahrgang)
    {
        if (_configuration.GetValue<bool>("ArchiveDisabled")) return false;
        // A temporary unlock lifts only the Hessen automatic archive. A manually archived Jahrgang
        // stays archived whatever TemporaryUnlockUntil says.
        if (IsHessenAutoArchived(jahrgang) && !IsTemporarilyUnlocked(jahrgang))
            return true;
        return jahrgang.IsArchived;
    }

    /// <summary>
    /// Ermittelt den Grund der Archivierung.
    /// </summary>
    public string? GetArchiveReason(JahrgangContainer jahrgang)
    {
        if (_configuration.GetValue<bool>("ArchiveDisabled")) return null;
        // Checks in the same order as IsEffectivelyArchived, so the reason matches its result.
        // auto_hessen wins over manual when both apply.
        if (IsHessenAutoArchived(jahrgang) && !IsTemporarilyUnlocked(jahrgang))
            return "auto_hessen";
        if (jahrgang.IsArchived)
            return "manual";
        return null;
    }

    /// <summary>
    /// Archiviert einen Jahrgang manuell.
    /// </summary>
    public void ArchiveManually(Guid jahrgangId)
    {
        // First throws if no Jahrgang has this id. ArchivedAt records when the manual flag was
        // set.
        var jahrgang = _context.Jahrgaenge.First(j => j.Id == jahrgangId);
        jahrgang.IsArchived = true;
        jahrgang.ArchivedAt = DateTime.UtcNow;
        _context.SaveChanges();
    }

    /// <summary>
    /// Hebt die manuelle Archivierung auf. Hessen-Jahrgänge können nicht wiederhergestellt werden.
    /// </summary>
    public void RestoreManually(Guid jahrgangId)
    {
        var jahrgang = _context.Jahrgaenge.First(j => j.Id == jahrgangId);
        // Hessen Jahrgänge are refused before anything is changed. Their automatic archive does
        // not depend on IsArchived.
        if (jahrgang.Bundesland == BundeslandType.Hessen.Iso)
            throw new InvalidOperationException("Hessen-Jahrgänge können nicht manuell wiederhergestellt werden.");

        jahrgang.IsArchived = false;
        jahrgang.ArchivedAt = null;
        _context.SaveChanges();
    }

    /// <summary>
    /// Erzeugt einen Anforderungscode für die Wiederfreischaltung.
    /// </summary>
    public static string GenerateUnlockRequestCode(Guid jahrgangId)
    {
        // The code is the Base64 of the UTF-8 text fze-unlock: followed by the Guid, so
        // ParseUnlockRequestCode can read the Guid back.
        return Convert.ToBase64String(Encoding.UTF8.GetBytes($"fze-unlock:{jahrgangId}"));
    }

    public static Guid? ParseUnlockRequestCode(string requestCode)
    {
        try
        {
            // Invalid Base64 throws and is caught below. Text without the prefix, or with a
            // malformed Guid after it, also yields null.
            var decoded = Encoding.UTF8.GetString(Convert.FromBase64String(requestCode));
            if (!decoded.StartsWith("fze-unlock:"))
                return null;

            var guidStr = decoded.Substring("fze-unlock:".Length);
            return Guid.TryParse(guidStr, out var id) ? id : null;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Erzeugt einen zeitlich begrenzten Freischaltungs-Token (Standard: 14 Tage).
    /// </summary>
    public string GenerateUnlockToken(Guid jahrgangId, int validDays = DefaultUnlockDays)
    {
        // Signs with HMAC-SHA256 using the key from GetArchiveUnlockSigningKey. Validation
        // resolves the key the same way, so if the resolved key changes, earlier tokens stop
        // validating.
        var key = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(GetArchiveUnlockSigningKey()));
        var credentials = new SigningCredentials(key, SecurityAlgorithms.HmacSha256);

        var requestCode = GenerateUnlockRequestCode(jahrgangId);
        // The validDays claim lets ApplyUnlockToken grant the same number of days. The validation
        // methods read only the Jahrgang id and the day count.
        var claims = new List<Claim>
        {
            new(ClaimJahrgangId, jahrgangId.ToString()),
            new(ClaimRequestCode, requestCode),
            new(ClaimValidDays, validDays.ToString())
        };

        // No audience is set, matching the validation parameters. Expiry equals the unlock length,
        // so with the default a token can be applied for 14 days after it is issued.
        var token = new JwtSecurityToken(
            issuer: TokenIssuer,
            claims: claims,
            expires: DateTime.UtcNow.AddDays(validDays),
            signingCredentials: credentials);

        var handler = new JwtSecurityTokenHandler();
        return handler.WriteToken(token);
    }

    /// <summary>
    /// Gibt die JahrgangId aus einem Freischaltungs-Token zurück, oder null wenn ungültig.
    /// </summary>
    public Guid? ValidateUnlockToken(string token)
    {
        try
        {
            var key = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(GetArchiveUnlockSigningKey()));
            var handler = new JwtSecurityTokenHandler();
            // Checks issuer, signature and expiry with five minutes of clock tolerance. Any
            // failure, such as a malformed token or a different key, throws and becomes null
            // below.
            var principal = handler.ValidateToken(token, new TokenValidationParameters
            {
                ValidateIssuer = true,
                ValidIssuer = TokenIssuer,
                ValidateIssuerSigningKey = true,
                ValidateAudience = false,
                ValidateLifetime = true,
                IssuerSigningKey = key,
                ClockSkew = TimeSpan.FromMinutes(5)
            }, out _);

            var jahrgangIdClaim = principal.FindFirst(ClaimJahrgangId)?.Value;
            // A valid token whose jahrgangId claim is missing or is not a Guid also yields null.
            return Guid.TryParse(jahrgangIdClaim, out var id) ? id : null;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Runs the same validation as ValidateUnlockToken and also returns the day count to grant.
    /// </summary>
    private (Guid? jahrgangId, int validDays) ValidateUnlockTokenWithDays(string token)
    {
        try
        {
            var key = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(GetArchiveUnlockSigningKey()));
            var handler = new JwtSecurityTokenHandler();
            var principal = handler.ValidateToken(token, new TokenValidationParameters
            {
                ValidateIssuer = true,
                ValidIssuer = TokenIssuer,
                ValidateIssuerSigningKey = true,
                ValidateAudience = false,
                ValidateLifetime = true,
                IssuerSigningKey = key,
                ClockSkew = TimeSpan.FromMinutes(5)
            }, out _);

            var jahrgangIdClaim = principal.FindFirst(ClaimJahrgangId)?.Value;
            var jahrgangId = Guid.TryParse(jahrgangIdClaim, out var id) ? id : (Guid?)null;

            var validDaysClaim = principal.FindFirst(ClaimValidDays)?.Value;
            // A missing, non-numeric, zero or negative claim falls back to the default. For
            // example, a claim of 0 gives 14 days.
            var validDays = int.TryParse(validDaysClaim, out var d) && d > 0 ? d : DefaultUnlockDays;

            return (jahrgangId, validDays);
        }
        catch
        {
            // A failed validation returns a null id, which ApplyUnlockToken treats as a rejection,
            // so the day count is then unused.
            return (null, DefaultUnlockDays);
        }
    }

    /// <summary>
    /// Validiert einen Freischaltungs-Token und setzt die temporäre Freischaltung im Jahrgang.
    /// Gibt das Ende der Freischaltung zurück, oder null wenn sie nicht möglich war.
    /// </summary>
    public DateTime? ApplyUnlockToken(string token)
    {
        var (jahrgangId, validDays) = ValidateUnlockTokenWithDays(token);
        if (jahrgangId == null)
            return null;

        // A token for a Jahrgang that is not found returns null instead of throwing.
        var jahrgang = _context.Jahrgaenge.FirstOrDefault(j => j.Id == jahrgangId.Value);
        if (jahrgang == null)
            return null;

        // The window starts when the token is applied, not when it was issued. A 14-day token
        // applied on its tenth day still unlocks for 14 days from now.
        jahrgang.TemporaryUnlockUntil = DateTime.UtcNow.AddDays(validDays);
        _context.SaveChanges();
        return jahrgang.TemporaryUnlockUntil;
    }

    private static int? GetNewestSchuljahrStart(JahrgangContainer jahrgang)
    {
        if (jahrgang.Zeugnissaetze == null || !jahrgang.Zeugnissaetze.Any())
            return null;

        // Newest means the highest Schuljahr value among the Zeugnissätze.
        return jahrgang.Zeugnissaetze.Max(zs => zs.Schuljahr);
    }

    private string GetArchiveUnlockSigningKey()
    {
        // The key is resolved in this order: the configured value, then the trimmed contents of
        // the key file in the config path, then a new key written to that file so later calls and
        // restarts reuse it.
        var configuredKey = _configuration[ArchiveUnlockSigningKeyConfigKey];
        if (!string.IsNullOrWhiteSpace(configuredKey))
        {
            return configuredKey;
        }

        var keyFilePath = Path.Combine(FzConfig.ConfigPath, ArchiveUnlockSigningKeyFileName);
        if (File.Exists(keyFilePath))
        {
            var storedKey = File.ReadAllText(keyFilePath).Trim();
            if (!string.IsNullOrWhiteSpace(storedKey))
            {
                return storedKey;
            }
        }

        // A new key reuses the JWT secret when one is set, otherwise it is 32 random bytes in
        // Base64. A key file that exists but is blank is overwritten here.
        var generatedKey = !string.IsNullOrWhiteSpace(_jwtSecretService.JwtSecret)
            ? _jwtSecretService.JwtSecret
            : Convert.ToBase64String(System.Security.Cryptography.RandomNumberGenerator.GetBytes(32));

        Directory.CreateDirectory(FzConfig.ConfigPath);
        File.WriteAllText(keyFilePath, generatedKey);

        return generatedKey;
    }
}
