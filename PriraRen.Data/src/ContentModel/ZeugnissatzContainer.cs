using Newtonsoft.Json;
using TypeGen.Core.TypeAnnotations;

namespace PriraRen.Server.ContentModel
{
    /// <summary>
    /// One report-card set of a class year: a school year, a half (0 = Halbjahr, 1 = Jahr) and a grade.
    /// </summary>
    [ExportTsInterface]
    [TsCustomBase("ContentContainerBase", "./content-container-base")]
    [TsIgnoreBase]
    public class ZeugnissatzContainer : ContentContainerBase<ZeugnissatzContent>
    {
        [JsonProperty]
        public Guid JahrgangId { get; private set; }

        /// <summary>
        /// Navigation only; JahrgangId carries the link in JSON.
        /// </summary>
        [JsonIgnore]
        [TsIgnore]
        public JahrgangContainer Jahrgang { get; private set; }

        public int Schuljahr { get; set; }
        public int Halbjahr { get; set; }
        public int Klassenstufe { get; set; }

        [JsonIgnore]
        [TsIgnore]
        public ICollection<ZeugnisContainer> Zeugnisse { get; } = new HashSet<ZeugnisContainer>();

        /// <summary>
        /// Used by deserialization, which fills JahrgangId but leaves Jahrgang null.
        /// </summary>
        [JsonConstructor]
        private ZeugnissatzContainer()
        {
        }

        public ZeugnissatzContainer(JahrgangContainer jahrgang, int schuljahr, int halbjahr, int klassenstufe)
        {
            Jahrgang = jahrgang;
            JahrgangId = jahrgang.Id;
            Schuljahr = schuljahr;
            Halbjahr = halbjahr;
            Klassenstufe = klassenstufe;
        }

        /// <summary>
        /// Grade and half as one code, e.g. "3_2" for the year report of grade 3.
        /// </summary>
        public string GetKlassenstufeCode()
        {
            return Klassenstufe + "_" + (Halbjahr + 1);
        }
    }
}
