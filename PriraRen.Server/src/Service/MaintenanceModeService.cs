/*
 * Runs a web-only maintenance mode whose state lives in one database row (Id 1) and moves from
 * inactive to scheduled to active. Admins schedule a countdown or disable the mode. The switch
 * from scheduled to active happens lazily, whenever status is read or
 * ProcessScheduledActivationAsync runs, and every transition is broadcast to all SignalR clients.
 * Request blocking, login checks and error payloads all read that status, while a fixed list of
 * paths and the configured admin users are let through. A separate minimal mode, switched on by
 * configuration or environment variable, is checked first by the database-touching public methods
 * and reports the mode as active without touching the database or hub.
 */
using PriraRen.Server.ContentModel;
using PriraRen.Server.Hubs;
using PriraRen.Server.Dto;
using PriraRen.Server.Exceptions;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;

namespace PriraRen.Server.Service;

public class MaintenanceModeService
{
    /// <summary>
    /// Serves as the message of a freshly created or disabled row, of every inactive status, and of
    /// a schedule given no message.
    /// </summary>
    public const string DefaultMaintenanceMessage =
        "Wartungsmodus wird in wenigen Augenblicken aktiv. Bitte haben Sie ein paar Minuten Geduld.";
    /// <summary>
    /// Replaces the stored message in error payloads once the phase is Active, and is the last
    /// fallback for the minimal-mode message.
    /// </summary>
    public const string ActiveMaintenanceMessage =
        "Wartungen in Arbeit. Bitte haben Sie ein paar Minuten Geduld.";
    /// <summary>
    /// These environment variables are read on every call, not cached, so changing them takes
    /// effect without a restart.
    /// </summary>
    public const string MinimalModeEnabledEnvVar = "FZE_MAINTENANCE_MINIMAL_MODE";
    public const string MinimalModeMessageEnvVar = "FZE_MAINTENANCE_MESSAGE";
    public const string MinimalModeRetryAfterSecondsEnvVar = "FZE_MAINTENANCE_RETRY_AFTER_SECONDS";
    public const string MinimalModeUnavailableMessage =
        "Der Wartungs-Minimalmodus ist aktiv. Dieser Vorgang bleibt bis zum Abschluss des Upgrades gesperrt.";
    /// <summary>
    /// A configured emergency secret equal to this value is treated as unset, so it never
    /// validates.
    /// </summary>
    private const string PlaceholderEmergencyDisableSecret = "SET_THIS_IN_PRODUCTION";

    private readonly IConfiguration _configuration;
    /// <summary>
    /// The scope factory and hub context are optional. Without them, only minimal-mode paths work,
    /// and any step that needs the database or a broadcast throws InvalidOperationException.
    /// </summary>
    private readonly IServiceScopeFactory? _scopeFactory;
    private readonly ILogger<MaintenanceModeService> _logger;
    private readonly IHubContext<NotificationsHub>? _hubContext;
    private readonly ElectronService _electronService;
    /// <summary>
    /// Read once in the constructor, so later configuration changes to the admin list are not seen
    /// by this instance.
    /// </summary>
    private readonly string[] _adminUsers;

    public MaintenanceModeService(
        IConfiguration configuration,
        ILogger<MaintenanceModeService> logger,
        IServiceScopeFactory? scopeFactory = null,
        IHubContext<NotificationsHub>? hubContext = null)
    {
        _configuration = configuration;
        _scopeFactory = scopeFactory;
        _logger = logger;
        _hubContext = hubContext;
        _electronService = ElectronService.Instance;
        _adminUsers = AdminUsersConfiguration.GetConfiguredAdminUsers(_configuration);

        _logger.LogInformation(
            "MaintenanceModeService initialized with {AdminCount} configured admin users",
            _adminUsers.Length);
    }

    public bool IsEnabledForCurrentHost()
    {
        // Maintenance mode is web-only.
        return !_electronService.IsElectronActive;
    }

    public bool IsMaintenanceMinimalModeEnabled()
    {
        // `&&` binds tighter than `||`, so this is either the config flag or the env var parsed as
        // a bool. An env value such as "1" or "yes" fails bool.TryParse and counts as false. On an
        // Electron host the whole result is false.
        return IsEnabledForCurrentHost()
            && (_configuration.GetValue<bool>("MaintenanceMinimalModeEnabled")
                || bool.TryParse(
                    Environment.GetEnvironmentVariable(MinimalModeEnabledEnvVar),
                    out var enabled)
                && enabled);
    }

    public static string GetMinimalModeUnavailableMessage()
    {
        return MinimalModeUnavailableMessage;
    }

    public bool IsMaintenanceAdmin(string username)
    {
        return AdminUsersConfiguration.IsAdminUser(_adminUsers, username);
    }

    public async Task<bool> IsMaintenanceAdminAsync(Benutzer? user)
    {
        // A null user is never an admin.
        return await Task.FromResult(user != null && IsMaintenanceAdmin(user.Benutzername));
    }

    public async Task<bool> CanLoginAsync(string username, CancellationToken cancellationToken = default)
    {
        // Minimal mode refuses everyone, admins included. On Electron, login is always allowed.
        // Otherwise only the Active phase refuses non-admins, so logins still work while a
        // countdown runs.
        if (IsMaintenanceMinimalModeEnabled())
        {
            return false;
        }

        if (!IsEnabledForCurrentHost())
        {
            return true;
        }

        // Reading the status may itself promote a due schedule to Active, save it and broadcast
        // it.
        var status = await GetStatusAsync(cancellationToken);
        return status.Phase != MaintenanceModePhase.Active || IsMaintenanceAdmin(username);
    }

    public async Task<MaintenanceModeStatusDto> GetStatusAsync(CancellationToken cancellationToken = default)
    {
        if (IsMaintenanceMinimalModeEnabled())
        {
            return CreateMinimalModeStatus();
        }

        if (!IsEnabledForCurrentHost())
        {
            return CreateInactiveStatus(false);
        }

        // Each call opens its own scope and context, which are released when the method returns.
        using var scope = CreateDbScope(out var context);
        var state = await GetTrackedStateAsync(context, cancellationToken);
        // No row means maintenance was never scheduled. Reads report inactive without creating the
        // row.
        if (state == null)
        {
            return CreateInactiveStatus();
        }

        // For example, if ActivateAtUtc lies 30 seconds in the past, the row is saved as active
        // and MaintenanceActivated is broadcast before Active is returned.
        await PromoteScheduledModeIfDueAsync(state, context, cancellationToken);
        return MapToStatus(state);
    }

    /// <summary>
    /// Returns true only when this call performed the promotion; false for minimal mode, an
    /// Electron host, a missing row or a schedule not yet due.
    /// </summary>
    public async Task<bool> ProcessScheduledActivationAsync(CancellationToken cancellationToken = default)
    {
        if (IsMaintenanceMinimalModeEnabled())
        {
            return false;
        }

        if (!IsEnabledForCurrentHost())
        {
            return false;
        }

        using var scope = CreateDbScope(out var context);
        var state = await GetTrackedStateAsync(context, cancellationToken);
        if (state == null)
        {
            return false;
        }

        return await PromoteScheduledModeIfDueAsync(state, context, cancellationToken);
    }

    public async Task<MaintenanceModeStatusDto> ScheduleAsync(
        int countdownSeconds,
        string? message,
        string? scheduledBy,
        CancellationToken cancellationToken = default)
    {
        if (IsMaintenanceMinimalModeEnabled())
        {
            throw new InvalidOperationException(MinimalModeUnavailableMessage);
        }

        // A countdown of 0 or less is rejected as a client error.
        if (countdownSeconds < 1)
        {
            throw new ClientException("Der Countdown muss mindestens eine Sekunde betragen.");
        }

        using var scope = CreateDbScope(out var context);
        // Scheduling overwrites the row unconditionally. Even an active mode drops back to
        // Scheduled with the new countdown, and earlier activation and deactivation data is
        // cleared.
        var state = await GetOrCreateStateAsync(context, cancellationToken);
        state.IsScheduled = true;
        state.IsActive = false;
        // For example, countdownSeconds 120 puts activation two minutes after now.
        state.ActivateAtUtc = DateTimeOffset.UtcNow.AddSeconds(countdownSeconds);
        state.ActivatedAtUtc = null;
        state.DeactivatedAtUtc = null;
        state.ScheduledBy = scheduledBy;
        state.DeactivatedBy = null;
        state.Message = NormalizeMaintenanceMessage(message);

        // The row is saved before the broadcast, so a failed save sends nothing to clients.
        await context.SaveChangesAsync(cancellationToken);

        var status = MapToStatus(state);
        await GetHubContextOrThrow().Clients.All.SendAsync("MaintenanceScheduled", status, cancellationToken);
        _logger.LogInformation(
            "Maintenance mode scheduled by {User} for {ActivateAtUtc}",
            scheduledBy,
            state.ActivateAtUtc);

        return status;
    }

    public async Task<MaintenanceModeStatusDto> DisableAsync(
        string? deactivatedBy,
        CancellationToken cancellationToken = default)
    {
        if (IsMaintenanceMinimalModeEnabled())
        {
            throw new InvalidOperationException(MinimalModeUnavailableMessage);
        }

        using var scope = CreateDbScope(out var context);
        // Disabling also creates the row if none exists yet, so the deactivation is always
        // recorded.
        var state = await GetOrCreateStateAsync(context, cancellationToken);
        // Captured before the reset, so clients are only notified when something was actually
        // scheduled or active.
        var hadActiveState = state.IsActive || state.IsScheduled;

        state.IsScheduled = false;
        state.IsActive = false;
        state.ActivateAtUtc = null;
        state.ActivatedAtUtc = null;
        state.DeactivatedAtUtc = DateTimeOffset.UtcNow;
        state.DeactivatedBy = deactivatedBy;
        state.Message = DefaultMaintenanceMessage;

        await context.SaveChangesAsync(cancellationToken);

        if (hadActiveState)
        {
            await GetHubContextOrThrow().Clients.All.SendAsync(
                "MaintenanceDisabled",
                CreateInactiveStatus(),
                cancellationToken);
        }

        _logger.LogInformation(
            "Maintenance mode disabled by {User}",
            deactivatedBy ?? "emergency");

        // The returned status is inactive whatever the prior state was.
        return CreateInactiveStatus();
    }

    public async Task<bool> IsEmergencyDisableSecretValidAsync(string? secret)
    {
        if (IsMaintenanceMinimalModeEnabled())
        {
            return false;
        }

        // An empty, whitespace-only or placeholder configuration never validates. Otherwise the
        // secret must match exactly, case included. In minimal mode this always returns false.
        var configured = _configuration["MaintenanceEmergencyDisableSecret"];
        return await Task.FromResult(
            !string.IsNullOrWhiteSpace(configured)
            && !string.Equals(configured, PlaceholderEmergencyDisableSecret, StringComparison.Ordinal)
            && string.Equals(configured, secret, StringComparison.Ordinal));
    }

    public async Task<bool> ShouldBlockRequestAsync(HttpContext context, CancellationToken cancellationToken = default)
    {
        if (IsMaintenanceMinimalModeEnabled())
        {
            // In minimal mode, every path outside the allowed list is blocked without any database
            // lookup.
            return !IsAllowedDuringMaintenance(context.Request.Path);
        }

        if (!IsEnabledForCurrentHost() || IsAllowedDuringMaintenance(context.Request.Path))
        {
            return false;
        }

        // Only the Active phase blocks; a running countdown lets requests through.
        var status = await GetStatusAsync(cancellationToken);
        if (status.Phase != MaintenanceModePhase.Active)
        {
            return false;
        }

        return true;
    }

    public async Task<MaintenanceModeErrorDto> CreateErrorDtoAsync(CancellationToken cancellationToken = default)
    {
        if (IsMaintenanceMinimalModeEnabled())
        {
            return CreateMinimalModeErrorDto();
        }

        var status = await GetStatusAsync(cancellationToken);

        // Scheduled gives the seconds left until activation, rounded up with a minimum of 1; for
        // example, 12.3 seconds left gives 13. Active gives a fixed 300 and inactive gives null.
        int? retryAfter = status.Phase switch
        {
            MaintenanceModePhase.Scheduled when status.ActivateAtUtc.HasValue =>
                Math.Max(1, (int)Math.Ceiling((status.ActivateAtUtc.Value - DateTimeOffset.UtcNow).TotalSeconds)),
            MaintenanceModePhase.Active => 300,
            _ => null
        };

        // Once Active, the stored custom message is replaced by ActiveMaintenanceMessage; in other
        // phases the stored message is passed through.
        return new MaintenanceModeErrorDto
        {
            Code = "maintenance_mode",
            IsEnabled = status.IsEnabled,
            Phase = status.Phase,
            Message = status.Phase == MaintenanceModePhase.Active
                ? ActiveMaintenanceMessage
                : status.Message,
            ActivateAtUtc = status.ActivateAtUtc,
            RetryAfterSeconds = retryAfter
        };
    }

    /// <summary>
    /// Compares case-insensitively. "/hc" and the entries below must match exactly, so a trailing
    /// slash or extra segment is not let through, while the three prefixes allow any path that
    /// starts with them.
    /// </summary>
    private static bool IsAllowedDuringMaintenance(PathString path)
    {
        // A null path becomes empty, matches nothing and is therefore blocked.
        var normalizedPath = path.Value ?? string.Empty;

        if (string.Equals(normalizedPath, "/hc", StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        if (normalizedPath.StartsWith("/signalr_", StringComparison.OrdinalIgnoreCase)
            || normalizedPath.StartsWith("/api/maintenance", StringComparison.OrdinalIgnoreCase)
            || normalizedPath.StartsWith("/api/passwordrecovery", StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        return normalizedPath.Equals("/api/auth/signin", StringComparison.OrdinalIgnoreCase)
            || normalizedPath.Equals("/api/auth/refresh-token", StringComparison.OrdinalIgnoreCase)
            || normalizedPath.Equals("/api/auth/registerconnectionid", StringComparison.OrdinalIgnoreCase)
            || normalizedPath.Equals("/api/version/isDbVersionCompatible", StringComparison.OrdinalIgnoreCase)
            || normalizedPath.Equals("/api/update/checkForLicenseUpdate", StringComparison.OrdinalIgnoreCase)
            || normalizedPath.Equals("/api/lizenz/getLizenz", StringComparison.OrdinalIgnoreCase)
            || normalizedPath.Equals("/api/info", StringComparison.OrdinalIgnoreCase)
            || normalizedPath.Equals("/api/news/published", StringComparison.OrdinalIgnoreCase)
            || normalizedPath.Equals("/api/onclose/logout", StringComparison.OrdinalIgnoreCase);
    }

    private static string NormalizeMaintenanceMessage(string? message)
    {
        if (string.IsNullOrWhiteSpace(message))
        {
            return DefaultMaintenanceMessage;
        }

        var normalized = message.Trim();
        // The message is trimmed and cut to 255 characters; for example, a 300-character message
        // keeps only its first 255.
        return normalized.Length <= 255 ? normalized : normalized[..255];
    }

    private static async Task<MaintenanceModeState?> GetTrackedStateAsync(
        IApplicationDbContext context,
        CancellationToken cancellationToken)
    {
        // The single state row is found by Id 1. The returned entity is tracked, so changes to it
        // are written by the next SaveChangesAsync on the same context.
        return await context.MaintenanceModeStates
            .FirstOrDefaultAsync(state => state.Id == 1, cancellationToken);
    }

    private static async Task<MaintenanceModeState> GetOrCreateStateAsync(
        IApplicationDbContext context,
        CancellationToken cancellationToken)
    {
        var state = await GetTrackedStateAsync(context, cancellationToken);
        if (state != null)
        {
            return state;
        }

        // The new row is saved at once, so callers get a persisted, tracked row to modify.
        state = new MaintenanceModeState
        {
            Message = DefaultMaintenanceMessage
        };
        context.MaintenanceModeStates.Add(state);
        await context.SaveChangesAsync(cancellationToken);
        return state;
    }

    private async Task<bool> PromoteScheduledModeIfDueAsync(
        MaintenanceModeState state,
        IApplicationDbContext context,
        CancellationToken cancellationToken)
    {
        // Promotion needs a row that is not active, is scheduled, and has an activation time at or
        // before now.
        if (state.IsActive || !state.IsScheduled || state.ActivateAtUtc == null || state.ActivateAtUtc > DateTimeOffset.UtcNow)
        {
            return false;
        }

        state.IsScheduled = false;
        state.IsActive = true;
        state.ActivatedAtUtc = DateTimeOffset.UtcNow;
        // Saved before logging and broadcasting, so clients are told only about a state that has
        // been stored.
        await context.SaveChangesAsync(cancellationToken);

        _logger.LogInformation(
            "Maintenance mode activated automatically at {ActivatedAtUtc}",
            state.ActivatedAtUtc);

        await GetHubContextOrThrow().Clients.All.SendAsync(
            "MaintenanceActivated",
            MapToStatus(state),
            cancellationToken);

        return true;
    }

    /// <summary>
    /// If both flags are set, Active wins over Scheduled. IsEnabled is always true because this is
    /// reached only on a web host.
    /// </summary>
    private static MaintenanceModeStatusDto MapToStatus(MaintenanceModeState state)
    {
        var phase = MaintenanceModePhase.Inactive;
        if (state.IsActive)
        {
            phase = MaintenanceModePhase.Active;
        }
        else if (state.IsScheduled)
        {
            phase = MaintenanceModePhase.Scheduled;
        }

        return new MaintenanceModeStatusDto
        {
            IsEnabled = true,
            Phase = phase,
            Message = state.Message,
            ActivateAtUtc = state.ActivateAtUtc
        };
    }

    /// <summary>
    /// isEnabled is false only for the Electron-host case.
    /// </summary>
    private static MaintenanceModeStatusDto CreateInactiveStatus(bool isEnabled = true)
    {
        return new MaintenanceModeStatusDto
        {
            IsEnabled = isEnabled,
            Phase = MaintenanceModePhase.Inactive,
            Message = DefaultMaintenanceMessage
        };
    }

    private string GetMinimalModeMessage()
    {
        // The environment variable wins, then configuration, then ActiveMaintenanceMessage.
        return Environment.GetEnvironmentVariable(MinimalModeMessageEnvVar)
            ?? _configuration.GetValue<string>("MaintenanceMinimalModeMessage")
            ?? ActiveMaintenanceMessage;
    }

    private int? GetMinimalModeRetryAfterSeconds()
    {
        // A parsable environment value wins even when it is 0 or negative. An unparsable one falls
        // through to configuration and then to 300.
        var envValue = Environment.GetEnvironmentVariable(MinimalModeRetryAfterSecondsEnvVar);
        if (int.TryParse(envValue, out var envSeconds))
        {
            return envSeconds;
        }

        return _configuration.GetValue<int?>("MaintenanceMinimalModeRetryAfterSeconds") ?? 300;
    }

    private MaintenanceModeStatusDto CreateMinimalModeStatus()
    {
        // ActivateAtUtc is left unset, so minimal-mode payloads never carry an activation time.
        return new MaintenanceModeStatusDto
        {
            IsEnabled = true,
            Phase = MaintenanceModePhase.Active,
            Message = GetMinimalModeMessage()
        };
    }

    private MaintenanceModeErrorDto CreateMinimalModeErrorDto()
    {
        var status = CreateMinimalModeStatus();
        return new MaintenanceModeErrorDto
        {
            Code = "maintenance_mode",
            IsEnabled = status.IsEnabled,
            Phase = status.Phase,
            Message = status.Message,
            ActivateAtUtc = status.ActivateAtUtc,
            RetryAfterSeconds = GetMinimalModeRetryAfterSeconds()
        };
    }

    private IServiceScope CreateDbScope(out IApplicationDbContext context)
    {
        // Reached only outside minimal mode; without an injected factory, it throws instead of
        // touching the database.
        var scopeFactory = _scopeFactory
            ?? throw new InvalidOperationException("Maintenance mode service requires a scope factory outside minimal mode.");
        var scope = scopeFactory.CreateScope();
        context = scope.ServiceProvider.GetRequiredService<IApplicationDbContext>();
        return scope;
    }

    private IHubContext<NotificationsHub> GetHubContextOrThrow()
    {
        return _hubContext
            ?? throw new InvalidOperationException("Maintenance mode service requires a hub context outside minimal mode.");
    }
}
