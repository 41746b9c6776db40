/*
 * Declares the string keys of one set of Bereich entries as public constants on a BereichKey
 * subclass. TypeGen's ExportTsClass attribute exports the class to TypeScript, so client code sees
 * the same constant names and values.
 */
using TypeGen.Core.TypeAnnotations;

namespace PriraRen.Server.ContentModel;

[ExportTsClass]
public class NIBereichKey : BereichKey
{
    public const string
        Hoerverstehen = "hoerverstehen",
        Muendlich = "muendlich",
        Sprachermittlung = "sprachermittlung",
        ZahlenOperationen = "zahlenOperationen",
        GroessenMessen = "groessenMessen",
        RaumForm = "raumForm",
        DatenZufall = "datenZufall",
        ZeitGeschichte = "zeitGeschichte",
        GesellschaftPolitik = "gesellschaftPolitik",
        Raum = "raum",
        Natur = "natur",
        Technik = "technik",
        KommunikativeFertigkeiten = "kommunikativeFertigkeiten",
        VerfuegungSprachlicheMittel = "verfuegungSprachlicheMittel",
        InterkulturelleKompetenzen = "interkulturelleKompetenzen",
        Methodenkompetenzen = "methodenkompetenzen";
}
