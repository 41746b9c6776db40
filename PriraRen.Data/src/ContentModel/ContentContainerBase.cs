/*
 * Abstract base entity for containers that keep their payload as a JSON string, with identity
 * based only on a Guid.
 */
using System.ComponentModel.DataAnnotations;
using TypeGen.Core.TypeAnnotations;

namespace PriraRen.Server.ContentModel
{
    [ExportTsInterface]
    [TsCustomBase("Metadata", "./metadata")]
    public abstract class ContentContainerBase : Metadata
    {
        /// <summary>
        /// Equality and hashing use only Id, so hash sets treat two instances with the same Id as
        /// one; comparing with null or a non-container gives false.
        /// </summary>
        public override int GetHashCode() => Id.GetHashCode();
        public override bool Equals(object? obj) => Id == (obj as ContentContainerBase)?.Id;

        [Key]
        public Guid Id { get; set; } = Guid.NewGuid();

        [TsType(TsPrimaryType.String)]
        public string ContentString { get; set; } = "{}";
    }
}
