/*
 * Wraps ZeugnisContent in a content container linked to one SchuelerContainer and one
 * ZeugnissatzContainer. For each link only the Guid goes into JSON, and the object reference is
 * set only by the public constructor.
 */
using PriraRen.Server.Jahrgang;
using Newtonsoft.Json;
using TypeGen.Core.TypeAnnotations;

namespace PriraRen.Server.ContentModel
{
    [ExportTsInterface]
    [TsCustomBase("ContentContainerBase", "./content-container-base")]
    [TsIgnoreBase]
    public class ZeugnisContainer : ContentContainerBase<ZeugnisContent>
    {
        [JsonProperty]
        public Guid SchuelerId { get; private set; }

        [JsonIgnore]
        [RenvodorDoNotCopy]
        [TsIgnore]
        public SchuelerContainer Schueler { get; private set; }


        [JsonProperty]
        [RenvodorDoNotCopy]
        public Guid ZeugnissatzId { get; private set; }

        [JsonIgnore]
        [TsIgnore]
        [RenvodorDoNotCopy]
        public ZeugnissatzContainer Zeugnissatz { get; private set; }

        /// <summary>
        /// Newtonsoft deserialization goes through here, so Schueler and Zeugnissatz stay null and
        /// only the ids are restored.
        /// </summary>
        [JsonConstructor]
        private ZeugnisContainer()
        {
            
        }

        public ZeugnisContainer(SchuelerContainer schueler, ZeugnissatzContainer zeugnissatz)
        {
            Schueler = schueler;
            SchuelerId = schueler.Id;

            Zeugnissatz = zeugnissatz;
            ZeugnissatzId = zeugnissatz.Id;
        }
    }
}
