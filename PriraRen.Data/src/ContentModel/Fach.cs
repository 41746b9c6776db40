/*
 * Serializable subject entry with a key, a position, the key of its participation area and its
 * Bereich list. Only the JsonProperty members are written.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace PriraRen.Server.ContentModel
{
    [JsonObject(MemberSerialization.OptIn)]
    public class Fach
    {
        [JsonProperty] public string Key { get; set; }
        [JsonProperty] public int Index { get; set; }
        [JsonProperty] public string TeilnahmeBereichKey { get; set; }
        [JsonProperty] public List<Bereich> Bereiche { get; set; }
    }
}
