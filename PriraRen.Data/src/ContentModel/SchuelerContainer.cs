/*
 * Wraps SchuelerContent in a content container tied to one JahrgangContainer and keeps both that
 * object and its Id; only the Id reaches JSON and the TypeScript interface.
 */
using PriraRen.Server.Jahrgang;
using Newtonsoft.Json;
using TypeGen.Core.TypeAnnotations;

namespace PriraRen.Server.ContentModel
{
    [ExportTsInterface]
    [TsCustomBase("ContentContainerBase", "./content-container-base")]
    [TsIgnoreBase]
    public class SchuelerContainer : ContentContainerBase<SchuelerContent>
    {
        [JsonProperty]
        public Guid JahrgangId { get; private set; }

        [JsonIgnore]
        [TsIgnore]
        public JahrgangContainer Jahrgang { get; private set; }

        /// <summary>
        /// Newtonsoft uses this constructor when deserializing, which leaves Jahrgang null and
        /// restores only JahrgangId.
        /// </summary>
        [JsonConstructor]
        private SchuelerContainer()
        {
            
        }

        /// <summary>
        /// A null jahrgang throws a NullReferenceException when its Id is read.
        /// </summary>
        public SchuelerContainer(JahrgangContainer jahrgang)
        {
            Jahrgang = jahrgang;
            JahrgangId = jahrgang.Id;
        }
    }
}
