/*
 * Holds one count of active users at a point in time, keyed by a Guid.
 */
using System.ComponentModel.DataAnnotations;

namespace PriraRen.Server.ContentModel
{
    public class DailyActivityEntry
    {
        [Key]
        public Guid Id { get; set; }
        public DateTimeOffset Timestamp { get; set; }
        public int CountActiveUsers { get; set; }
    }
}
