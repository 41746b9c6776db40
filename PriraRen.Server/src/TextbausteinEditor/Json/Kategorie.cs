/*
 * A Kategorie exported as a TypeScript interface; unlike Gruppe, its ID is serialized.
 */
using TypeGen.Core.TypeAnnotations;

namespace TextbausteinEditor.Json;

[ExportTsInterface]
public class Kategorie
{
    public string Bezeichnung { get; set; } = "";
    public bool Pflicht { get; set; }
    [TsNull]
    public string Bundesland { get; set; }
    public int ID { get; set; }
}
