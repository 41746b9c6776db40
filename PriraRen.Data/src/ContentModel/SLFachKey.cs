/*
 * Declares six Fach key strings as constants on a FachKey subclass exported by TypeGen; five share
 * the "entwicklung" prefix, so their values differ only after it.
 */
using TypeGen.Core.TypeAnnotations;

namespace PriraRen.Server.ContentModel;

[ExportTsClass]
public class SLFachKey : FachKey
{
    public const string FachbezogeneLernLeistungsentwicklung = "fachbezogeneLernLeistungsentwicklung",
        EntwicklungSozialverhalten = "entwicklungSozialverhalten",
        EntwicklungArbeitshaltung = "entwicklungArbeitshaltung",
        EntwicklungLernLeistungsentwicklung = "entwicklungLernLeistungsentwicklung",
        EntwicklungDenkvermoegen = "entwicklungDenkvermoegen",
        EntwicklungAusdrucksfaehigkeit = "entwicklungAusdrucksfaehigkeit";
}
