/*
 * Holds a numeric grade with a type and a suffix; Newtonsoft serializes only the three properties
 * marked JsonProperty.
 */
using Newtonsoft.Json;

namespace PriraRen.Server.ContentModel;

[JsonObject(MemberSerialization.OptIn)]
public class Note
{
    [JsonProperty] public float Wert { get; set; }
    [JsonProperty] public string Typ { get; set; }
    [JsonProperty] public string Suffix { get; set; }
}
