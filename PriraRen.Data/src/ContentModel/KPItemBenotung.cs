/*
 * Pairs a KPItem with an optional Note. The CSV map reads or writes only the item's Guid and Text,
 * so Note is not one of the CSV columns.
 */
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using CsvHelper.Configuration.Attributes;
using CsvHelper.Configuration;

namespace PriraRen.Server.ContentModel
{
    public sealed class KPItemClassMapBenotung : ClassMap<KPItemBenotung>
    {
        public KPItemClassMapBenotung()
        {
            Map(m => m.Item.Guid).Index(0);
            Map(m => m.Item.Text).Index(1);
        }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class KPItemBenotung
    {
        [JsonProperty] public KPItem         Item  { get; set; } = new KPItem();
        [JsonProperty] public int?           Note  { get; set; }  
    }
}
