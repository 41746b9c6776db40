/*
 * Extends the FachKey string constants with seven more subject keys. Inherited constants are
 * reachable through both class names, so HEFachKey.Deutsch and FachKey.Deutsch give the same
 * string. The attribute marks the class for TypeGen's TypeScript export.
 */
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using CsvHelper.Configuration.Attributes;
using TypeGen.Core.TypeAnnotations;

namespace PriraRen.Server.ContentModel
{
    [ExportTsClass]
    public class HEFachKey : FachKey
    {
        public const string AllgemeineBeurteilung = "allgemeineBeurteilung";
        public const string Fremdsprache = "fremdsprache";
        public const string Herkunftssprache = "herkunftssprache";
        public const string Sprachkompetenz = "sprachkompetenz";
        public const string Regelfach = "regelfach";
        public const string FreiwilligesFach = "freiwilligesFach";
        public const string DeutschIntensiv = "deutschIntensiv";
    }
}
