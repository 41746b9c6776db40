/*
 * Declares string keys for Fach entries as constants on a FachKey subclass, which TypeGen exports
 * as a TypeScript class.
 */
using TypeGen.Core.TypeAnnotations;

namespace PriraRen.Server.ContentModel;

[ExportTsClass]
public class NIFachKey : FachKey
{
        /// <summary>
        /// Fremdsprache and Herkunftssprache have the same strings as on RPFachKey, so a key string
        /// alone does not show which subclass it came from.
        /// </summary>
        public const string Fremdsprache = "fremdsprache",
            Werken = "werken",
            Gestalten = "gestalten",
            Herkunftssprache = "herkunftssprache",
            WerteNormen = "werteNormen",
            personaleBildung = "personaleBildung",
            LernFach = "lernFach",
            LernstandDeutsch = "lernstandDeutsch",
            LernstandEnglisch = "lernstandEnglisch",
            LernstandMathematik = "lernstandMathematik",
            LernstandWeitereFaecher = "lernstandWeitereFaecher",
            LernstandMehrsprachigkeit = "lernstandMehrsprachigkeit",
            LernstandMethodenkompetenzen = "lernstandMethodenkompetenzen",
            Bericht = "bericht";
}
