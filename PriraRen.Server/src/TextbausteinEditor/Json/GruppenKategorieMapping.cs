/*
 * Pairs one Gruppe with one Kategorie; both default to new instances rather than null.
 */
using TypeGen.Core.TypeAnnotations;

namespace TextbausteinEditor.Json;

[ExportTsInterface]
public class GruppenKategorieMapping
{
    public Gruppe Gruppe { get; set; } = new Gruppe();
    public Kategorie Kategorie { get; set; } = new Kategorie();
}
