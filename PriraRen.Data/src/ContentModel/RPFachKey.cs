/*
 * Declares five Fach key strings as constants on a FachKey subclass, which TypeGen exports as a
 * TypeScript class for client code.
 */
using TypeGen.Core.TypeAnnotations;

namespace PriraRen.Server.ContentModel;

[ExportTsClass]
public class RPFachKey: FachKey
{
    public const string Fremdsprache = "fremdsprache";
    public const string Herkunftssprache = "herkunftssprache";
    public const string Herkunftssprache2 = "herkunftssprache2";
    public const string DeutschSachunterricht = "deutschSachunterricht";
    public const string MusikSportBildendeKunst = "musikSportBildendeKunst";
}
