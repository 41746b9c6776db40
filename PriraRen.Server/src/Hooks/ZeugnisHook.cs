/*
 * Fills in and carries over the state-dependent parts of a report's content. InitForBundesland
 * walks the per-state table of subjects and areas in order and asks the container for each one, so
 * a new report starts with that set; it then applies the few RLP and Hessen defaults.
 * CopyForBundesland runs on a report whose content was already copied from its predecessor, and it
 * corrects only the values that must not carry over. Both methods resolve the state string with
 * BundeslandType.Parse and compare the result with the BundeslandType values, so one state string
 * drives both steps.
 */
using PriraRen.Data.ContentModel;
using PriraRen.Server.ContentModel;
using PriraRen.Server.Tools;

namespace PriraRen.Server.Hooks;

/// <summary>
/// State-specific adjustments of a report's content, applied before the caller saves it with
/// UpdateContentString. A null or unknown state leaves the content as it is.
/// </summary>
public static class ZeugnisHook
{
    // Fächer und Bereiche, mit denen ein Zeugnis des Landes beginnt (wie sie der Import der Altdaten anlegt);
    // ein Bereich null ist der Bereich des ganzen Fachs.
    private static readonly Dictionary<BundeslandType, (string Fach, string?[] Bereiche)[]> Faecher = new()
    {
        [BundeslandType.Saarland] =
        [
            (FachKey.SozialLernArbeitsverhalten, [BereichKey.Sozialverhalten, BereichKey.LernArbeitsverhalten]),
            (SLFachKey.FachbezogeneLernLeistungsentwicklung, [null]), (FachKey.Religion, [null]),
            (FachKey.Deutsch, [null, BereichKey.SprechenZuhoeren, BereichKey.Lesen, BereichKey.TexteVerfassen, BereichKey.Rechtschreiben]),
            (FachKey.Sachunterricht, [null]), (FachKey.Mathematik, [null]), (FachKey.BildendeKunst, [null]), (FachKey.Musik, [null]),
            (FachKey.Sport, [null]), (FachKey.Schrift, [null]), (SLFachKey.EntwicklungSozialverhalten, [null]),
            (SLFachKey.EntwicklungArbeitshaltung, [null]), (SLFachKey.EntwicklungLernLeistungsentwicklung, [null]),
            (SLFachKey.EntwicklungDenkvermoegen, [null]), (SLFachKey.EntwicklungAusdrucksfaehigkeit, [null]),
        ],
        [BundeslandType.RLP] =
        [
            (FachKey.SozialLernArbeitsverhalten, [null, BereichKey.LernArbeitsverhalten, BereichKey.Sozialverhalten]),
            (FachKey.Religion, [null]),
            (FachKey.Deutsch, [null, BereichKey.SprechenZuhoeren, BereichKey.Lesen, BereichKey.TexteVerfassen, BereichKey.Rechtschreiben, BereichKey.SpracheUntersuchen]),
            (RPFachKey.DeutschSachunterricht, [null]),
            (FachKey.Mathematik, [null, RPBereichKey.Geometrie, RPBereichKey.ZahlenRechnen, RPBereichKey.SachrechnenGroessen]),
            (FachKey.Sachunterricht, [null]), (FachKey.Musik, [null]), (FachKey.Sport, [null]), (FachKey.BildendeKunst, [null]),
            (RPFachKey.MusikSportBildendeKunst, [null]), (FachKey.Schrift, [null]), (RPFachKey.Herkunftssprache, [null]),
            (RPFachKey.Herkunftssprache2, [null]),
        ],
        [BundeslandType.Hessen] =
        [
            (HEFachKey.AllgemeineBeurteilung, [null]),
            (FachKey.SozialLernArbeitsverhalten, [null, BereichKey.LernArbeitsverhalten, BereichKey.Sozialverhalten]),
            (FachKey.Religion, [null]),
            (FachKey.Deutsch, [null, BereichKey.SprechenZuhoeren, BereichKey.TexteVerfassen, BereichKey.Lesen, BereichKey.SpracheUntersuchen]),
            (FachKey.Sachunterricht, [null]), (FachKey.Mathematik, [null]), (FachKey.BildendeKunst, [null]), (FachKey.Musik, [null]),
            (FachKey.Sport, [null]), (HEFachKey.Fremdsprache, [null]), (HEFachKey.Herkunftssprache, [null]), (HEFachKey.Sprachkompetenz, [null]),
            (HEFachKey.DeutschIntensiv, [HEBereichKey.Zuhoeren, BereichKey.Lesen, HEBereichKey.Sprechen, BereichKey.TexteVerfassen]),
        ],
        [BundeslandType.NDS] =
        [
            (FachKey.SozialLernArbeitsverhalten, [BereichKey.LernArbeitsverhalten, BereichKey.Sozialverhalten]),
            (FachKey.Deutsch, [null, BereichKey.Lesen, BereichKey.TexteVerfassen, BereichKey.SprechenZuhoeren]),
            (FachKey.Mathematik, [null, NIBereichKey.ZahlenOperationen, NIBereichKey.GroessenMessen, NIBereichKey.RaumForm]),
            (NIFachKey.Fremdsprache, [null, NIBereichKey.KommunikativeFertigkeiten, NIBereichKey.VerfuegungSprachlicheMittel, NIBereichKey.InterkulturelleKompetenzen, NIBereichKey.Methodenkompetenzen]),
            (FachKey.Sachunterricht, [null, NIBereichKey.ZeitGeschichte, NIBereichKey.GesellschaftPolitik, NIBereichKey.Raum, NIBereichKey.Natur, NIBereichKey.Technik]),
            (FachKey.Religion, [null]), (FachKey.Musik, [null]), (FachKey.BildendeKunst, [null]), (NIFachKey.Werken, [null]),
            (NIFachKey.Gestalten, [null]), (FachKey.Sport, [null]), (NIFachKey.Herkunftssprache, [null]), (NIFachKey.WerteNormen, [null]),
            (NIFachKey.LernstandDeutsch, [NIBereichKey.Hoerverstehen, BereichKey.Lesen, BereichKey.TexteVerfassen, NIBereichKey.Muendlich]),
            (NIFachKey.LernstandEnglisch, [NIBereichKey.Hoerverstehen, BereichKey.SprechenZuhoeren, BereichKey.Lesen, BereichKey.TexteVerfassen, NIBereichKey.Sprachermittlung]),
            (NIFachKey.LernstandMathematik, [null]), (NIFachKey.LernstandWeitereFaecher, [null]), (NIFachKey.LernstandMehrsprachigkeit, [null]),
            (NIFachKey.LernstandMethodenkompetenzen, [null]), (NIFachKey.Bericht, [null]),
        ],
        [BundeslandType.BW] =
        [
            (FachKey.SozialLernArbeitsverhalten, [BereichKey.Sozialverhalten, BereichKey.Arbeitsverhalten, BereichKey.Lernverhalten, BereichKey.LernArbeitsverhalten,
                BWBereichKey.Zusammenarbeit, BWBereichKey.EigenstaendigesArbeiten, BWBereichKey.Sorgfalt]),
            (FachKey.Deutsch, [null, BereichKey.SprechenZuhoeren, BereichKey.TexteVerfassen, BereichKey.Lesen, BereichKey.SpracheUntersuchen, BereichKey.Rechtschreiben]),
            (FachKey.Mathematik, [null, BWBereichKey.Zahlen, BWBereichKey.Groessen, BWBereichKey.Raum, BWBereichKey.Daten]),
            (BWFachKey.Fremdsprache, [null]), (FachKey.Sachunterricht, [null]), (FachKey.Musik, [null]), (FachKey.BildendeKunst, [null]),
            (FachKey.Sport, [null]), (FachKey.Religion, [null]), (FachKey.Schrift, [null]),
        ],
    };

    /// <summary>
    /// Gives a new report the subjects and areas of its state, and the defaults that the import gives a
    /// legacy report without these values (the export writes null back as another value).
    /// </summary>
    public static void InitForBundesland(string? bundesland, ZeugnisContainer zeugnis)
    {
        var land = BundeslandType.Parse(bundesland!);
        // A state without an entry in Faecher returns here, before anything is changed, so such a
        // report gets neither subjects nor the defaults below.
        if (!Faecher.TryGetValue(land, out var faecher))
            return;

        // Pairs are requested subject by subject in table order, and a null area stands for the
        // whole subject. For Saarland and NDS the first subject is requested only through its
        // named areas. The returned area is not used; the loop relies on GetBereich to add each
        // requested area to the report.
        foreach (var (fach, bereiche) in faecher)
            foreach (var bereich in bereiche)
                zeugnis.GetBereich(fach, bereich);

        if (land == BundeslandType.RLP)
        {
            // For RLP, the Schrift area's extra text and the student's signature start out
            // switched visible by their overrides.
            zeugnis.GetBereich(FachKey.Schrift).IsVisibleOverrideZusatztext = true;
            zeugnis.Content.UnterschriftSchuelerVisibleOverride = true;
        }
        else if (land == BundeslandType.Hessen)
        {
            // NewToOldHEAnlageTyp would write a null AnlageTyp back as "Allgm", while
            // OldToNewHEAnlageTyp turns a missing legacy value into "Keine". Setting "Keine" here
            // gives a new Hessen report the same value as an imported one.
            zeugnis.Content.AnlageTyp = "Keine";
        }
    }

    /// <summary>
    /// Called after the whole content was copied: the Saarland attendance year counts on with the school
    /// year, and the dates that belong to the old report (invitation, protocol, leaving) are cleared.
    /// </summary>
    public static void CopyForBundesland(string? bundesland, ZeugnisContainer vorgaenger, ZeugnisContainer neu)
    {
        // Only the fields listed for each state are touched; every other copied value stays as the
        // predecessor had it.
        var land = BundeslandType.Parse(bundesland!);
        var content = neu.Content;
        if (land == BundeslandType.Saarland)
        {
            // This is the difference of the two school years. Without a Zeugnissatz on the
            // predecessor, the new year is subtracted from itself, which gives 0. Example: a
            // predecessor Schuljahr one below the new one gives jahre 1, so a Schulbesuchsjahr of
            // 2 becomes 3.
            var jahre = neu.Zeugnissatz.Schuljahr - (vorgaenger.Zeugnissatz?.Schuljahr ?? neu.Zeugnissatz.Schuljahr);
            // Only a forward move counts. A copy into the same or an earlier school year, or a
            // report with no attendance year, keeps the copied value.
            if (jahre > 0 && content.Schulbesuchsjahr != null)
                content.Schulbesuchsjahr += jahre;
            // The invitation date is cleared for Saarland even when the attendance year was not
            // advanced.
            content.GespraechEinladungAm = null;
        }
        else if (land == BundeslandType.RLP)
        {
            content.Protokolldatum = null;
        }
        else if (land == BundeslandType.NDS)
        {
            // Both leaving fields are cleared together, so a copied NDS report carries neither the
            // leaving date nor the leaving school year.
            content.Abgangsdatum = null;
            content.Abgangsschuljahr = null;
        }
    }
}
