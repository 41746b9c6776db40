using System.Text.Json.Serialization;
using TypeGen.Core.TypeAnnotations;

namespace PriraRen.Server.Dto;

/// <summary>
/// Phase of the maintenance mode; travels as a number.
/// </summary>
public enum MaintenanceModePhase
{
    Inactive = 0,
    Scheduled = 1,
    Active = 2
}

/// <summary>
/// Current maintenance state. The JSON names are fixed so that the minimal mode, which serialises
/// with System.Text.Json defaults, answers in the same camelCase as MVC and SignalR.
/// </summary>
[ExportTsInterface]
public class MaintenanceModeStatusDto
{
    [JsonPropertyName("isEnabled")]
    public bool IsEnabled { get; set; }

    [JsonPropertyName("phase")]
    public MaintenanceModePhase Phase { get; set; }

    [JsonPropertyName("message")]
    public string Message { get; set; } = string.Empty;

    [JsonPropertyName("activateAtUtc")]
    public DateTimeOffset? ActivateAtUtc { get; set; }
}

/// <summary>
/// Body of a 503 answer while maintenance blocks a request; Code is always "maintenance_mode".
/// </summary>
[ExportTsInterface]
public class MaintenanceModeErrorDto : MaintenanceModeStatusDto
{
    [JsonPropertyName("code")]
    public string Code { get; set; } = string.Empty;

    [JsonPropertyName("retryAfterSeconds")]
    public int? RetryAfterSeconds { get; set; }
}

/// <summary>
/// Body of POST api/maintenance/schedule.
/// </summary>
[ExportTsInterface]
public class ScheduleMaintenanceModeRequest
{
    public int CountdownSeconds { get; set; }
    public string? Message { get; set; }
}
