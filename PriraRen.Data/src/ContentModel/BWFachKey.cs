/*
 * String constants for subject keys, exported to TypeScript by TypeGen; inheriting from FachKey
 * lets BWFachKey also expose that class's constants.
 */
using TypeGen.Core.TypeAnnotations;

namespace PriraRen.Server.ContentModel
{
    [ExportTsClass]
    public class BWFachKey : FachKey
    {
        public const string Lernen = "lernen";
        public const string AllgemeineBeurteilung = "allgemeineBeurteilung";
        public const string Fremdsprache = "fremdsprache";
    }
}
