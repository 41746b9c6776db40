/*
 * Data shape for an option in a report's Jahrgang selection, exported by TypeGen as a TypeScript
 * interface; every string defaults to empty rather than null.
 */
using PriraRen.Server.ContentModel;
using PriraRen.Server.Lizenz;
using Microsoft.EntityFrameworkCore;
using TypeGen.Core.TypeAnnotations;

namespace PriraRen.Server.Reports
{
    [ExportTsInterface]
    public class ReportJahrgangSelectionOptionDto
    {
        public string Id { get; set; } = string.Empty;
        public string Rufname { get; set; } = string.Empty;
        public string Klassenbezeichnung { get; set; } = string.Empty;
        public string Label { get; internal set; } = string.Empty;

    }
}
