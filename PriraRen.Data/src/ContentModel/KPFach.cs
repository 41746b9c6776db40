/*
 * The subject level of a KPRaster: key, position, label and its KPBereich list, which starts
 * empty. Serialization is opt-in, and ExportTsInterface marks the class for TypeScript export.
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
    public class KPFach
    {
        [JsonProperty] public string Key { get; set; }
        [JsonProperty] public int Index { get; set; }
        [JsonProperty] public string Label { get; set; }
        [JsonProperty] public List<KPBereich> Bereiche { get; set; } = new List<KPBereich>();
    }
}
