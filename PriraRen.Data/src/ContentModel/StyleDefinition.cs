/*
 * Describes a named font style for TypeGen export; every string starts empty rather than null, and
 * FontSize starts at 16 with no unit set.
 */
using TypeGen.Core.TypeAnnotations;

namespace PriraRen.Server.ContentModel
{
    [ExportTsInterface]
    [TsIgnoreBase]
    public class StyleDefinition
    {
        public string FontString { get; set; } = string.Empty;
        public double FontSize { get; set; } = 16;
        public string FontSizeUnit { get; set; } = string.Empty;
        public string FontWeight { get; set; } = string.Empty;
        public string FontFamily { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
    }
}
