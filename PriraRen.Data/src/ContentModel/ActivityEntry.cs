/*
 * Persistent record of how many users were active at one moment, identified by a Guid primary key
 * marked with the Key attribute.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using TypeGen.Core.TypeAnnotations;

namespace PriraRen.Server.ContentModel
{
    public class ActivityEntry
    {
        [Key]
        public Guid Id { get; set; }
        public DateTimeOffset Timestamp { get; set; }
        public int CountActiveUsers { get; set; }
    }
}
