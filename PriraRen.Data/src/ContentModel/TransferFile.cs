/*
 * Stores a file's bytes with its name and owning Benutzer; the bytes and the owner object are
 * hidden from JSON and TypeScript, which leaves only the ids and the name.
 */
using Newtonsoft.Json;
using TypeGen.Core.TypeAnnotations;
using System.ComponentModel.DataAnnotations;

namespace PriraRen.Server.ContentModel
{
    [ExportTsInterface]
    [TsIgnoreBase]
    public class TransferFile : IBenutzerDependent
    {
        [JsonIgnore]
        [TsIgnore]
        public byte[] TransferData { get; set; }

        [JsonIgnore]
        [TsIgnore]
        public Benutzer Besitzer { get; set; }

        public Guid BesitzerId { get; set; }

        [Key]
        public Guid Id { get; set; } = Guid.NewGuid();
        public string FileName { get; set; } = string.Empty;
    }
}
