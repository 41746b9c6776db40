/*
 * Holds a school's license keyed by Kundennummer, built from an XmlSchullizenz, together with its
 * Zeugniskopflizenz entries; the read-only flag and the license lookups are computed from the
 * stored fields.
 */
using PriraRen.Server.License;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations.Schema;
using TypeGen.Core.TypeAnnotations;

namespace PriraRen.Server.ContentModel;

[ExportTsInterface]
[TsIgnoreBase]
public class Schullizenz
{
    [System.ComponentModel.DataAnnotations.Key]
    public string Kundennummer { get; set; } = "";

    [TsType("BundeslandTyp", ImportPath = "../enums/bundesland-typ")]
    public string Bundesland { get; set; } = "SL";

    [JsonIgnore]
    [TsIgnore]
    public ICollection<Zeugniskopflizenz> Zeugniskopflizenzen { get; } = new HashSet<Zeugniskopflizenz>();

    [JsonConstructor]
    private Schullizenz()
    {
        
    }

    public Schullizenz(XmlSchullizenz xmlSchullizenz)
    {
        Bundesland = xmlSchullizenz.Bundesland.Iso;
        Zeugniskopflizenzen = xmlSchullizenz.ZeugniskopfLicenses
            .Select(z => new Zeugniskopflizenz(z))
            .ToList();
        ContentVersion = xmlSchullizenz.ContentVersion;
        Kundennummer = xmlSchullizenz.Kundennummer;
        // Only the date part is kept, and a missing value stays null.
        ReadOnlyRestrictedFrom = (xmlSchullizenz.ReadOnlyRestrictedFrom?.Date);
    }

    public int ContentVersion { get; set; }

    public DateTime? ReadOnlyRestrictedFrom { get; set; }
    [NotMapped]
    public bool IsReadOnlyRestricted => IsReadOnlyRestrictionActive(ReadOnlyRestrictedFrom, DateTime.Now);

    /// <summary>
    /// Compares whole days, not times: a restriction dated today is active even if now is earlier
    /// in that day, and null never restricts.
    /// </summary>
    public static bool IsReadOnlyRestrictionActive(DateTime? readOnlyRestrictedFrom, DateTime now)
    {
        return readOnlyRestrictedFrom.HasValue &&
               (readOnlyRestrictedFrom.Value.Date <= now.Date);
    }

    [NotMapped]
    [TsIgnore]
    [JsonIgnore]
    public Zeugniskopflizenz LatestZeugniskopflizenz => Zeugniskopflizenzen
        .OrderBy(zl => zl.Schuljahr)
        .ThenBy(zl => zl.Halbjahr)
        .LastOrDefault();

    /// <summary>
    /// Returns the last license in Schuljahr-then-Halbjahr order whose year plus halbjahr/2 is at
    /// most the requested one, or null if none qualifies. With int division, halbjahr 2 of year 5
    /// counts as 6 and halbjahr 1 counts as 5.
    /// </summary>
    public Zeugniskopflizenz GetZeugniskopfLicense(int schuljahr, int halbjahr)
    {
        return Zeugniskopflizenzen
            .OrderBy(zl => zl.Schuljahr)
            .ThenBy(zl => zl.Halbjahr)
            .LastOrDefault(zl => schuljahr + (halbjahr / 2) >= zl.Schuljahr + (zl.Halbjahr / 2));
    }
}
