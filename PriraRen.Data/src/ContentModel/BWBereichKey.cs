/*
 * String constants naming assessment areas, which TypeGen exports as TypeScript classes so server
 * and client can use the same keys. BereichKey holds one set of keys and BWBereichKey adds more
 * through inheritance. Because static members are inherited, a base constant can also be read
 * through the derived name, so BWBereichKey.Lesen resolves to the base value.
 */
using TypeGen.Core.TypeAnnotations;

namespace PriraRen.Server.ContentModel
{
    [ExportTsClass]
    public class BereichKey
    {
        /// <summary>
        /// Code comparing against these keys sees the camelCase values, not the field names; for
        /// example, Lesen is "lesen".
        /// </summary>
        public const string Sozialverhalten = "sozialverhalten";
        public const string LernArbeitsverhalten = "lernArbeitsverhalten";
        public const string Arbeitsverhalten = "arbeitsverhalten";
        public const string Lernverhalten = "lernverhalten";

        public const string SprechenZuhoeren = "sprechenZuhoeren";
        public const string Lesen = "lesen";
        public const string TexteVerfassen = "texteVerfassen";
        public const string Rechtschreiben = "rechtschreiben";
        public const string SpracheUntersuchen = "spracheUntersuchen";
    }

    [ExportTsClass]
    public class BWBereichKey : BereichKey
    {
        public const string Zusammenarbeit = "zusammenarbeit";
        public const string EigenstaendigesArbeiten = "eigenstaendigesArbeiten";
        public const string Sorgfalt = "sorgfalt";

        public const string Zahlen = "zahlen";
        public const string Groessen = "groessen";
        public const string Raum = "raum";
        public const string Daten = "daten";
    }
}
