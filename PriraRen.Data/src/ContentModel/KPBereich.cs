/*
 * An area inside a KPFach that holds its KPItem list, which starts empty. With opt-in
 * serialization, only the JsonProperty members are written; ExportTsInterface marks the class for
 * TypeScript export.
 */
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using CsvHelper.Configuration.Attributes;
using CsvHelper.Configuration;
using System.Collections.Generic;
using TypeGen.Core.TypeAnnotations;

namespace PriraRen.Server.ContentModel
{
    [JsonObject(MemberSerialization.OptIn), ExportTsInterface]
    public class KPBereich
    {
        [JsonProperty] public string Key { get; set; }
        [JsonProperty] public int Index { get; set; }
        [JsonProperty] public string Label { get; set; }
        [JsonProperty] public int? Version { get; set; }
        [JsonProperty] public List<KPItem> Items { get; set; } = new List<KPItem>();
    }
}
