/*
 * Defines a single KPItem and the CsvHelper maps that read or write it as three columns (Guid,
 * Gruppe, Text) or as two (Guid, Text).
 */
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using CsvHelper.Configuration.Attributes;
using CsvHelper.Configuration;
using System.Linq;
using TypeGen.Core.TypeAnnotations;

namespace PriraRen.Server.ContentModel
{
    [JsonObject(MemberSerialization.OptIn), ExportTsInterface]
    public class KPItem
    {
        [JsonProperty, Index(1)] public string Gruppe { get; set; }
        /// <summary>
        /// Typ, Sort and Key are kept out of JSON by opt-in serialization, out of the Entity
        /// Framework mapping, and out of CSV through Ignore.
        /// </summary>
        [NotMapped, Ignore] public string Typ { get; set; }
        [NotMapped, Ignore] public int Sort { get; set; }
        [NotMapped, Ignore] public string Key { get; set; }
        /// <summary>
        /// Each new item gets a fresh Guid string unless deserialization sets one.
        /// </summary>
        [JsonProperty, Index(0)] public string Guid { get; set; } = System.Guid.NewGuid().ToString();
        [JsonProperty, Index(2)] public string Text { get; set; } = string.Empty;
    }

    public sealed class KPItemClassMapFull : ClassMap<KPItem>
    {
        public KPItemClassMapFull()
        {
            Map(m => m.Guid).Index(0);
            Map(m => m.Gruppe).Index(1);
            Map(m => m.Text).Index(2);
        }
    }

    /// <summary>
    /// With two-column files, Gruppe is never mapped, so it stays null on items read this way.
    /// </summary>
    public sealed class KPItemClassMapTwoColumn : ClassMap<KPItem>
    {
        public KPItemClassMapTwoColumn()
        {
            Map(m => m.Guid).Index(0);
            Map(m => m.Text).Index(1);
        }
    }
}
