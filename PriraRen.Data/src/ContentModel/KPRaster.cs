/*
 * Root of a KP grid: headers, flags and the Faecher tree of KPFach, KPBereich and KPItem.
 * ContentContext stores it as JSON in BenutzerKPRaster and detects changes only by Version, so an
 * edit is noticed only together with a new Version. Id is not a JsonProperty, so it is left out of
 * that JSON.
 */
using PriraRen.Server.ContentModel;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using TypeGen.Core.TypeAnnotations;

namespace PriraRen.Server.ContentModel
{    
    [Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.OptIn)]
    [ExportTsInterface]
    public class KPRaster
    {
        [Newtonsoft.Json.JsonProperty]
        public bool KPItemsPublic {get; set;}
        [Newtonsoft.Json.JsonProperty] 
        public bool? IsKPActive { get; set; }= null;

        [Key]
        public Guid Id { get; set; }
        [Newtonsoft.Json.JsonProperty] public string Version { get; set; } = Guid.Empty.ToString();
        [Newtonsoft.Json.JsonProperty] public List<string >Headers { get; set; } = new ();
        [Newtonsoft.Json.JsonProperty] public int? HeadersVersion { get; set; } = null;
        [Newtonsoft.Json.JsonProperty] public List<KPFach> Faecher { get; set; } = new();

        
    }
}
