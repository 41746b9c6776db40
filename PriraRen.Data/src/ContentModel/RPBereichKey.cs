/*
 * Declares string keys for Bereich entries as constants on a BereichKey subclass, which TypeGen
 * exports as a TypeScript class; the five Sprache keys differ only by their trailing digit.
 */
using TypeGen.Core.TypeAnnotations;

namespace PriraRen.Server.ContentModel;

[ExportTsClass]
public class RPBereichKey : BereichKey
{
    public const string
        Katholisch = "katholisch",
        Evangelisch = "evangelisch",
        Ethik = "ethik",
        Sonst = "sonst",
        Geometrie = "geometrie",
        ZahlenRechnen = "zahlenRechnen",
        SachrechnenGroessen = "sachrechnenGroessen",
        Sprache1 = "sprache1",
        Sprache2 = "sprache2",
        Sprache3 = "sprache3",
        Sprache4 = "sprache4",
        Sprache5 = "sprache5";
}
