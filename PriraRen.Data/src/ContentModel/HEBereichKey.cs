/*
 * Adds two Bereich key strings to the inherited BereichKey constants. ExportTsClass marks the
 * class for TypeScript export through TypeGen.
 */
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using CsvHelper.Configuration.Attributes;
using CsvHelper.Configuration;
using TypeGen.Core.TypeAnnotations;

namespace PriraRen.Server.ContentModel
{
    [ExportTsClass]
    public class HEBereichKey : BereichKey
    {
        public const string Sprechen = "sprechen";
        public const string Zuhoeren = "zuhoeren";
    }
}
