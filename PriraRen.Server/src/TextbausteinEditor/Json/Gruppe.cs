/*
 * Groups Beurteilung entries under optional Note and Klassenstufe bounds, exported as a TypeScript
 * interface, with the collection starting empty.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using TypeGen.Core.TypeAnnotations;

namespace TextbausteinEditor.Json;

[ExportTsInterface]
public class Gruppe
{
    [TsNull]
    public int? Note { get; set; }
    [TsNull]
    public int? KlassenstufeMin { get; set; }
    [TsNull]
    public int? KlassenstufeMax { get; set; }
    /// <summary>
    /// Excluded from JSON, so the id stays server-side.
    /// </summary>
    [JsonIgnore]
    public int ID { get; set; }
    public ICollection<Beurteilung> Beurteilungen { get; set; } = new List<Beurteilung>();
}
