using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using CsvHelper.Configuration.Attributes;
using TypeGen.Core.TypeAnnotations;

namespace PriraRen.Server.ContentModel
{
    /// <summary>
    /// Subject keys as string constants, also exported to TypeScript. Their values must match the
    /// stored data.
    /// </summary>
    [ExportTsClass]
    public class FachKey
    {
        // faktisch nur in NRW verwendet. wird aber explizit in layout berechnung benutzt, wir müssen im AbschlussSek1HE_MitNoten_Report noten ausgeben
        public const string SozialLernArbeitsverhalten = "sozialLernArbeitsverhalten";

        public const string Religion = "religion";
        public const string Sachunterricht = "sachunterricht";
        public const string Mathematik = "mathematik";
        public const string Deutsch = "deutsch";
        public const string BildendeKunst = "bildendeKunst";
        public const string Musik = "musik";
        public const string Sport = "sport";
        public const string Schrift = "schrift";
    }
}
