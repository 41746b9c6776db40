/*
 * Lists, per state, the competence-profile keys together with the area names the profile server
 * knows them by, and derives two views from that one table. NewToOldKPBereich resolves a single
 * key: an unknown state gives null through GetValueOrDefault, and an unknown key gives the default
 * tuple, whose Alt is null. The four state getters instead turn the keys into subjects with their
 * areas, splitting each key at the underscore and grouping on the subject while keeping the table
 * order. Saarland has no entry, so no competence-profile subjects exist for it here.
 */
using PriraRen.Data.ContentModel;

namespace PriraRen.Server.Koennensprofil;

/// <summary>
/// One subject of a state's competence profile and its areas; a null area means the subject is a
/// single area.
/// </summary>
public class AvailableKpiBereich
{
    /// <summary>
    /// Holds the subject part of a table key, the text before its underscore.
    /// </summary>
    public string Key { get; set; } = string.Empty;
    /// <summary>
    /// Filled with one entry per table key of this subject, in table order.
    /// </summary>
    public IEnumerable<string?> Bereiche { get; set; } = [];
}

/// <summary>
/// Catalogue of the competence-profile subjects and areas per state ("fach" or "fach_bereich"), each
/// with the area name the profile server uses: the field name of the legacy program where it had one
/// (see ImportService and XmlConverter); Lower Saxony had none and uses its keys as they are.
/// </summary>
public static class KPMapping
{
    /// <summary>
    /// Keys should stay unique per state, because NewToOldKPBereich takes the first match while
    /// Faecher lists every key. The order of the entries is the order of subjects and areas that
    /// the getters return. For NDS each key is paired with itself, so the lookup gives the key back
    /// unchanged.
    /// </summary>
    private static readonly Dictionary<BundeslandType, (string Key, string Alt)[]> Bereiche = new()
    {
        [BundeslandType.RLP] =
        [
            ("sozialLernArbeitsverhalten", "T_KP_LernArbeitsSozialverhalten"),
            ("religion_katholisch", "T_KP_Religion_Ethik_Katholisch"),
            ("religion_evangelisch", "T_KP_Religion_Ethik_Evangelisch"),
            ("religion_ethik", "T_KP_Religion_Ethik_Ethik"),
            ("religion_sonst", "T_KP_Religion_Ethik_Sonst"),
            ("deutsch_sprechenZuhoeren", "T_KP_Deutsch_Sprechen_Zuhoeren"),
            ("deutsch_lesen", "T_KP_Deutsch_Lesen_UmgangTxtMedien"),
            ("deutsch_texteVerfassen", "T_KP_Deusch_Texte_Verfassen"),
            ("deutsch_rechtschreiben", "T_KP_Deutsch_Richtig_Schreiben"),
            ("deutsch_spracheUntersuchen", "T_KP_Deutsch_Sprache_Untersuchen"),
            ("mathematik_geometrie", "T_KP_Mathe_Geometrie"),
            ("mathematik_zahlenRechnen", "T_KP_Mathe_Zahlen_Rechnen"),
            ("mathematik_sachrechnenGroessen", "T_KP_Mathe_Sachrechnen_Groessen"),
            ("sachunterricht", "T_KP_Sachunterricht"),
            ("musik", "T_KP_Musik"),
            ("sport", "T_KP_Sport"),
            ("bildendeKunst", "T_KP_BK_Textiles_Werken"),
            ("herkunftssprache_sprache1", "T_KP_Herkunftssprache"),
            ("herkunftssprache_sprache2", "T_KP_Herkunftssprache_Sprache2"),
            ("herkunftssprache_sprache3", "T_KP_Herkunftssprache_Sprache3"),
            ("herkunftssprache_sprache4", "T_KP_Herkunftssprache_Sprache4"),
            ("herkunftssprache_sprache5", "T_KP_Herkunftssprache_Sprache5"),
        ],
        [BundeslandType.Hessen] =
        [
            ("sozialLernArbeitsverhalten", "T_KP_AVHSVH"),
            ("deutsch_sprechenZuhoeren", "T_KP_Deutsch_Sprechen_Zuhoeren"),
            ("deutsch_lesen", "T_KP_Deutsch_Lesen_UmgangTxtMedien"),
            ("deutsch_texteVerfassen", "T_KP_Deusch_Texte_Verfassen"),
            ("deutsch_spracheUntersuchen", "T_KP_Deutsch_Sprache_Untersuchen"),
        ],
        [BundeslandType.BW] =
        [
            ("sozialLernArbeitsverhalten_sozialverhalten", "T_KP_Sozialverhalten"),
            ("sozialLernArbeitsverhalten_zusammenarbeit", "T_KP_ArbeitenLernen_Zusammenarbeit"),
            ("sozialLernArbeitsverhalten_eigenstaendigesArbeiten", "T_KP_ArbeitenLernen_Eigenstaendig"),
            ("sozialLernArbeitsverhalten_sorgfalt", "T_KP_ArbeitenLernen_Sorgfalt"),
            ("deutsch_sprechenZuhoeren", "T_KP_Deutsch_Sprechen_Zuhoeren"),
            ("deutsch_texteVerfassen", "T_KP_Deutsch_Texte_Schreiben"),
            ("deutsch_spracheUntersuchen", "T_KP_Deutsch_Sprache_Untersuchen"),
            ("deutsch_lesen", "T_KP_Deutsch_Lesen"),
            ("deutsch_rechtschreiben", "T_KP_Deutsch_Rechtschreiben"),
            ("mathematik_zahlen", "T_KP_Mathe_Zahlen"),
            ("mathematik_groessen", "T_KP_Mathe_Groessen"),
            ("mathematik_raum", "T_KP_Mathe_Raum"),
            ("mathematik_daten", "T_KP_Mathe_Daten"),
            ("fremdsprache", "T_KP_Fremdsprache"),
            ("sachunterricht", "T_KP_Sachunterricht"),
            ("musik", "T_KP_Musik"),
            ("bildendeKunst", "T_KP_Kunst"),
            ("sport", "T_KP_Sport"),
            ("religion", "T_KP_Religion"),
        ],
        [BundeslandType.NDS] = new[]
        {
            "sozialLernArbeitsverhalten_lernArbeitsverhalten", "sozialLernArbeitsverhalten_sozialverhalten",
            "deutsch_sprechenZuhoeren", "deutsch_lesen", "deutsch_texteVerfassen",
            "mathematik_zahlenOperationen", "mathematik_groessenMessen", "mathematik_raumForm", "mathematik_datenZufall",
            "fremdsprache_kommunikativeFertigkeiten", "fremdsprache_verfuegungSprachlicheMittel",
            "fremdsprache_interkulturelleKompetenzen", "fremdsprache_methodenkompetenzen",
            "sachunterricht_zeitGeschichte", "sachunterricht_gesellschaftPolitik", "sachunterricht_raum",
            "sachunterricht_natur", "sachunterricht_technik",
            "religion", "musik", "bildendeKunst", "werken", "gestalten", "sport",
        }.Select(k => (k, k)).ToArray(),
    };

    /// <summary>
    /// Each getter builds its list anew from the table on every call.
    /// </summary>
    public static IEnumerable<AvailableKpiBereich> GetRlpKpBereiche(string klassenstufe) => Faecher(BundeslandType.RLP);

    public static IEnumerable<AvailableKpiBereich> GetHeKpBereiche() => Faecher(BundeslandType.Hessen);

    public static IEnumerable<AvailableKpiBereich> GetBwKpBereiche() => Faecher(BundeslandType.BW);

    public static IEnumerable<AvailableKpiBereich> GetNdsKpBereiche() => Faecher(BundeslandType.NDS);

    /// <summary>
    /// The server's area name of "fach" or "fach_bereich" in a state (shortcut or ISO code, any case);
    /// null when the state has no such area.
    /// </summary>
    public static string? NewToOldKPBereich(string fachBereich, string? bundesland) =>
        Bereiche.GetValueOrDefault(BundeslandType.Parse(bundesland))?.FirstOrDefault(b => b.Key == fachBereich).Alt;

    /// <summary>
    /// Example for RLP: the five religion_ keys form one subject, religion, with the areas
    /// katholisch, evangelisch, ethik and sonst, while sozialLernArbeitsverhalten forms a subject
    /// whose only area is null. GroupBy keeps subjects in order of first appearance and areas in
    /// table order. Only the first two parts of a key are used. Indexing the dictionary throws
    /// KeyNotFoundException for a state that is not in it.
    /// </summary>
    private static IEnumerable<AvailableKpiBereich> Faecher(BundeslandType bundesland) => Bereiche[bundesland]
        .Select(b => b.Key.Split('_'))
        .GroupBy(k => k[0], k => k.Length > 1 ? k[1] : null)
        .Select(g => new AvailableKpiBereich { Key = g.Key, Bereiche = g.ToList() });
}
