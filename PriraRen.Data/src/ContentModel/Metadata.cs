/*
 * Plain IMetadata implementation. ContentContext fills these three fields whenever a tracked
 * IMetadata entity is saved.
 */
using TypeGen.Core.TypeAnnotations;

namespace PriraRen.Server.ContentModel
{
    [ExportTsInterface, TsIgnoreBase]
    public class Metadata : IMetadata
    {
        public DateTimeOffset Created { get; set; }
        public DateTimeOffset LastUpdate { get; set; }
        public int UpdateCount { get; set; }
    }
}
