using System.ComponentModel.DataAnnotations;

namespace PriraRen.Server.ContentModel;

/// <summary>
/// Singleton state for server maintenance/scheduled restart
/// </summary>
public class MaintenanceModeState
{
    /// <summary>
    /// Fixed key of the only state row. Reads and writes are expected to use this Id.
    /// </summary>
    public const int SingletonId = 1;
    
    /// <summary>
    /// Defaults to the singleton key, so a new instance targets the same row.
    /// </summary>
    public int Id { get; set; } = SingletonId;
    
    /// <summary>
    /// Is a maintenance restart scheduled?
    /// </summary>
    public bool IsScheduled { get; set; }
    
    /// <summary>
    /// Is maintenance mode currently active?
    /// </summary>
    public bool IsActive { get; set; }
    
    /// <summary>
    /// Maintenance message (configurable, max ~255 chars)
    /// </summary>
    [Required, MaxLength(255)]
    public string Message { get; set; } = string.Empty;
    
    /// <summary>
    /// Scheduled activation time (if applicable)
    /// </summary>
    public DateTimeOffset? ActivateAtUtc { get; set; }
    
    /// <summary>
    /// When maintenance mode was activated
    /// </summary>
    public DateTimeOffset? ActivatedAtUtc { get; set; }
    
    /// <summary>
    /// When maintenance mode was deactivated
    /// </summary>
    public DateTimeOffset? DeactivatedAtUtc { get; set; }
    
    /// <summary>
    /// User who scheduled maintenance
    /// </summary>
    [MaxLength(100)]
    public string? ScheduledBy { get; set; }
    
    /// <summary>
    /// User who deactivated maintenance
    /// </summary>
    [MaxLength(100)]
    public string? DeactivatedBy { get; set; }
}
