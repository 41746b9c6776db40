/*
 * A text entry exported as a TypeScript interface and holding an optional gender, a syntax number
 * and text.
 */
using Newtonsoft.Json;
using TypeGen.Core.TypeAnnotations;

namespace TextbausteinEditor.Json;

[ExportTsInterface]
public class Beurteilung
{
    [TsNull]
    public string Geschlecht { get; set; }
    public int Syntax { get; set; }
    [TsNull]
    public string BV { get; set; }
    /// <summary>
    /// Hidden from JSON and TypeScript, which stops serialization looping between group and
    /// entries.
    /// </summary>
    [TsIgnore]
    [JsonIgnore]
    public Gruppe Gruppe { get; set; } = new Gruppe();
    public string Text { get; set; } = "";
}
