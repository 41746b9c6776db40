/*
 * Converts single values between the codes of the legacy program (old) and the current content
 * model (new). Most conversions come in OldToNew/NewToOld pairs of exact string switches that give
 * null for anything they do not know, and a few fall back to a fixed value. Grades pass through a
 * 0 to 15 point value: school grades 1 to 6, BW quarter steps and SL two-digit points are turned
 * into it and back, with the legacy form chosen by the state code. Dates use the dd.MM.yyyy
 * pattern, RemoveTags strips HTML, and the CSV helpers read and write competence-profile items and
 * their grades as semicolon-separated text without a header.
 */
using System.Globalization;
using System.Xml.Serialization;
using Microsoft.Extensions.Options;
using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.TypeConversion;
using PriraRen.Data;
using PriraRen.Server.ContentModel;
using PriraRen.DataXml;
using HtmlAgilityPack;

namespace PriraRen.Server.Tools;

public static class ConverterExtension
{
    public static DateTime? StringToDate(this string s)
    {
        // Returns null for text that is not exactly in "dd.MM.yyyy" form. The current culture is
        // used for parsing, because the format provider is null.
        if (s == null) return null;

        // TryParseExact also rejects surrounding spaces or extra text, because DateTimeStyles.None
        // allows no white space.
        if (DateTime.TryParseExact(s, "dd.MM.yyyy", null, DateTimeStyles.None, out var date))
        {
            return date;
        }
        return null;
    }
    
    public static string? DateToString(this DateTime? date)
    {
        if (date == null) return null;
        // The current culture also applies when formatting, so the "." characters can come out as
        // that culture's date separator.
        return date.Value.ToString("dd.MM.yyyy");
    }
    
    /// <summary>
    /// Uses the same culture-dependent formatting as the nullable overload, for a value that is
    /// always present.
    /// </summary>
    public static string DateToString(this DateTime date)
    {
        return date.ToString("dd.MM.yyyy");
    }
 
    #region Details
    /// <summary>
    /// Example: "SAAR" and "saar" both give "SL"; an unknown shortcut or null gives null.
    /// </summary>
    public static string? OldToNewBundeslandTyp(this string? old)
    {
        // Matching is case-insensitive only in this direction. NewToOldBundeslandTyp returns the
        // mixed-case old spellings, so a round trip does not give back the original old casing.
        return old?.ToLower() switch
        {
            "saar" => "SL",
            "rlp" => "RP",
            "he" => "HE",
            "bw" => "BW",
            "nds" => "NI",
            _ => null
        };
    }

    /// <summary>
    /// Matching is exact and case-sensitive, so only the upper-case codes are recognized; "rp"
    /// gives null.
    /// </summary>
    public static string? NewToOldBundeslandTyp(this string? neu)
    {
        return neu switch
        {
            "SL" => "Saar",
            "RP" => "RLP",
            "HE" => "He",
            "BW" => "BW",
            "NI" => "NDS",
            _ => null 
        }; 
    }
    #endregion

    #region Schueler
    /// <summary>
    /// Only exact matches are recognized, and an unknown code or null gives null. The reverse maps
    /// each label back to the same code, so the seven codes survive a round trip.
    /// </summary>
    public static string? OldToNewReligionLabel(this string? old)
    {
        return old switch
        {
            "R" => "Religion",
            "E" => "Ethik",
            "RKath" => "Katholische Religion",
            "REv" => "Evangelische Religion",
            "RAlev" => "Alevitische Religion",
            "RIslam" => "Islamische Religion",
            "RMenno" => "Mennonitische Religion",
            _ => null
        };
    }
    /// <summary>
    /// Labels must match exactly, including case; any other text gives null.
    /// </summary>
    public static string? NewToOldReligionLabel(this string? neu)
    {
        return neu switch
        {
            "Religion" => "R",
            "Ethik" => "E",
            "Katholische Religion" => "RKath",
            "Evangelische Religion" => "REv",
            "Alevitische Religion" => "RAlev",
            "Islamische Religion" => "RIslam",
            "Mennonitische Religion" => "RMenno",
            _ => null
        };
    }
    
    /// <summary>
    /// The HE variant accepts only three labels. The other religion codes give null here.
    /// </summary>
    public static string? OldToNewHEReligionLabel(this string? old)
    {
        // "RIslam" becomes "Islamunterricht" here but "Islamische Religion" in
        // OldToNewReligionLabel, so the HE labels and the general labels are not interchangeable.
        return old switch
        {
            "R" => "Religion",
            "E" => "Ethik",
            "RIslam" => "Islamunterricht",
            _ => null
        };
    }
    
    
    /// <summary>
    /// Only the three HE labels come back. A general label such as "Katholische Religion" gives
    /// null here.
    /// </summary>
    public static string? NewToOldHEReligionLabel(this string? neu)
    {
        return neu switch
        {
            "Religion" => "R",
            "Ethik" => "E",
            "Islamunterricht" => "RIslam",
            _ => null
        };
    }
    #endregion



    #region Zeugnis
    /// <summary>
    /// Unknown codes and null give null, and the reverse likewise returns null for anything but
    /// these three labels.
    /// </summary>
    public static string? OldToNewSchuelerTyp(this string? old)
    {
        return old switch
        {
            "integ" => "Lernbehindert",
            "geist" => "Geistigbehindert",
            "flexe" => "Schuleingangsphase",
            _ => null
        };
    }
    public static string? NewToOldSchuelerTyp(this string? neu)
    {
        return neu switch
        {
            "Lernbehindert" => "integ",
            "Geistigbehindert" => "geist",
            "Schuleingangsphase" => "flexe",
            _ => null
        };
    }
    
    /// <summary>
    /// Example: "abgan" gives "Abgang", which maps back to "abgan". "norma" is not listed and gives
    /// null, like any unknown code.
    /// </summary>
    public static string? OldToNewZeugnisTyp(this string? old)
    {
        return old switch
        {
            "abgan" => "Abgang",
            "wiede" => "Wiederholung",
            _ => null
        };
    }
    
    /// <summary>
    /// Any other value, null included, maps back to "norma", so "norma" has no new-side
    /// counterpart.
    /// </summary>
    public static string NewToOldZeugnisTyp(this string neu)
    {
        return neu switch
        {
            "Abgang" => "abgan",
            "Wiederholung" => "wiede",
            _ => "norma"
        };
    }

    
    /// <summary>
    /// "Ohne" is not listed and gives null, which NewToOldBeschraenkungTyp writes back as "Ohne".
    /// </summary>
    public static string? OldToNewBeschraenkungTyp(this string? old)
    {
        return old switch
        {
            "Std" => "Standard",
            "StdPlus1" => "StandardPlus1",
            _ => null
        };
    }

    
    /// <summary>
    /// Any other value maps back to "Ohne".
    /// </summary>
    public static string NewToOldBeschraenkungTyp(this string neu)
    {
        return neu switch
        {
            "Standard" => "Std",
            "StandardPlus1" => "StdPlus1",
            _ => "Ohne"
        };
    }
    
    
    /// <summary>
    /// The legacy field is a number. The values 0 to 5 name the six remark types in the order
    /// listed, and null or any other number gives null. Example: 3 gives "Leer", and
    /// NewToOldVersetzungsvermerkTyp turns "Leer" back into 3.
    /// </summary>
    public static string? OldToNewVersetzungsvermerkTyp(this int? old)
    {
        return old switch
        {
            0 => "Versetzt",
            1 => "NichtVersetzt",
            2 => "FreierText",
            3 => "Leer",
            4 => "Verbleib",
            5 => "FreiwilligWiederholen",
            _ => null
        };
    }
    
    
    public static int? NewToOldVersetzungsvermerkTyp(this string? neu)
    {
        return neu switch
        {
            "Versetzt" => 0,
            "NichtVersetzt" => 1,
            "FreierText" => 2,
            "Leer" => 3,
            "Verbleib" => 4,
            "FreiwilligWiederholen" => 5,
            _ => null
        };
    }
    
    // -- Sprachenporfolio ---
    public static string? OldToNewSLSprachenportfolioTyp(this string? old)
    {
        // Saarland language-portfolio types. The reverse restores each of the four codes, and any
        // other value gives null.
        return old switch
        {
            "franz" => "FranzEng",
            "tg" => "Bilingual",
            "tgMitErfolg" => "BilingualMitErfolg",
            "leer" => "Leer",
            _ => null
        };
    }

    public static string? NewToOldSLSprachenportfolioTyp(this string? neu)
    {
        return neu switch
        {
            "FranzEng" => "franz",
            "Bilingual" => "tg",
            "BilingualMitErfolg" => "tgMitErfolg",
            "Leer" => "leer",
            _ => null
        };
    }
    
    /// <summary>
    /// RP uses "aus" for "Leer" where Saarland uses "leer", so the new value "Leer" goes back to
    /// the code of whichever state's pair is used.
    /// </summary>
    public static string? OldToNewRPSprachenportfolioTyp(this string? old)
    {
        return old switch
        {
            "blu" => "Bilingual",
            "aus" => "Leer",
            _ => null
        };
    }

    public static string? NewToOldRPSprachenportfolioTyp(this string? neu)
    {
        return neu switch
        {
            "Bilingual" => "blu",
            "Leer" => "aus",
            _ => null
        };
    }

    /// <summary>
    /// Language codes of the RP portfolio; the reverse restores the same two-letter codes.
    /// </summary>
    public static string? OldToNewRPSprachenportfolioSprache(this string? old)
    {
        return old switch
        {
            "fr" => "Franzoesisch",
            "en" => "Englisch",
            "nl" => "Niederlaendisch",
            _ => null
        };
    }

    public static string? NewToOldRPSprachenportfolioSprache(this string? neu)
    {
        return neu switch
        {
            "Franzoesisch" => "fr",
            "Englisch" => "en",
            "Niederlaendisch" => "nl",
            _ => null
        };
    }
    
    
    
    
    /// <summary>
    /// Unlike OldToNewAnlageTyp, this variant keeps "Keine" as a value of its own instead of
    /// turning it into null.
    /// </summary>
    public static string? OldToNewNullableAnlageTyp(this string? old)
    {
        // Example: "Keine" stays "Keine" and comes back as "Keine"; null and unknown codes give
        // null.
        return old switch
        {
            "Keine" => "Keine",
            "Allgm" => "Allgemein",
            "Mehr" => "Mehrere",
            _ => null
        };
    }
    public static string? NewToOldNullableAnlageTyp(this string? neu)
    {
        return neu switch
        {
            "Keine" => "Keine",
            "Allgemein" => "Allgm",
            "Mehrere" => "Mehr",
            _ => null
        };
    }

    
    /// <summary>
    /// Here "Keine" is unknown and gives null, and NewToOldAnlageTyp writes null back as null.
    /// </summary>
    public static string? OldToNewAnlageTyp(this string? old)
    {
        return old switch
        {
            "Allgm" => "Allgemein",
            "Mehr" => "Mehrere",
            _ => null
        };
    }
    public static string? NewToOldAnlageTyp(this string? neu)
    {
        return neu switch
        {
            "Allgemein" => "Allgm",
            "Mehrere" => "Mehr",
            _ => null
        };
    }
    
    /// <summary>
    /// Only "Stern" passes through, unchanged in both directions; every other value becomes null.
    /// </summary>
    public static string? OldToNewGespraechsatzTyp(this string? old)
    {
        return old switch
        {
            "Stern" => "Stern",
            _ => null
        };
    }

    public static string? NewToOldGespraechsatzTyp(this string? neu)
    {
        return neu switch
        {
            "Stern" => "Stern",
            _ => null
        };
    }
    
    
    public static bool? OldToNewVot(this string? old)
    {
        // The result is never null: any value other than "Verbal" gives false. The reverse only
        // writes "Verbal" for true, so false and null both come back as null.
        return old == "Verbal";
    }
    
    public static string? NewToOldVot(this bool? neu)
    {
        return neu == true ? "Verbal" : null;
    }
    
    /// <summary>
    /// Same pattern as OldToNewVot: the result is true only for "Note", false for anything else,
    /// and never null.
    /// </summary>
    public static bool? OldToNewNot(this string? old)
    {
        return old == "Note";
    }
    
    public static string? NewToOldNot(this bool? neu)
    {
        return neu == true ? "Note" : null;
    }

    public static bool? OldToNewProtokollHidden(this bool? old)
    {
        // Inverted and sparse: old true becomes new false, and everything else becomes null, which
        // means the default. NewToOldProtokollHidden reverses this.
        return old == true ? false : null;
    }

    public static bool? NewToOldProtokollHidden(this bool? neu)
    {
        return neu == false ? true : null;
    }

    public static bool? OldToNewProtokollHiddenDefaultTrue(this bool old)
    {
        // Old false becomes new true, and old true becomes null. On the way back, null counts as
        // hidden, so only an explicit true is shown.
        return old ? null : true;
    }

    public static bool NewToOldProtokollHiddenDefaultTrue(this bool? neu)
    {
        return neu != true;
    }

    /// <summary>
    /// The only spelling that changes is "Ganzheitliche_Entwicklung", which loses its underscore on
    /// the new side.
    /// </summary>
    public static string? OldToNewSpsTyp(this string? old)
    {
        return old switch
        {
            "Lernen" => "Lernen",
            "Ganzheitliche_Entwicklung" => "GanzheitlicheEntwicklung",
            "Sprache" => "Sprache",
            "Frei" => "Frei",
            _ => null
        };
    }

    public static string? NewToOldSpsTyp(this string? neu)
    { 
        return neu switch
        {
            "Lernen" => "Lernen",
            "GanzheitlicheEntwicklung" => "Ganzheitliche_Entwicklung",
            "Sprache" => "Sprache",
            "Frei" => "Frei",
            _ => null
        };
    }

    /// <summary>
    /// The new value is the legacy code without its "AbgangszeugnisTyp" prefix, and the reverse
    /// adds the prefix back.
    /// </summary>
    public static string? OldToNewAbgangszeugnisTyp(this string? old)
    {
        return old switch
        {
            "AbgangszeugnisTypKP" => "KP",
            "AbgangszeugnisTypKPVerbal" => "KPVerbal",
            "AbgangszeugnisTypVerbal" => "Verbal",
            "AbgangszeugnisTypNoten" => "Noten",
            _ => null
        };
    }

    public static string? NewToOldAbgangszeugnisTyp(this string? neu)
    { 
        return neu switch
        {
            "KP" => "AbgangszeugnisTypKP",
            "KPVerbal" => "AbgangszeugnisTypKPVerbal",
            "Verbal" => "AbgangszeugnisTypVerbal",
            "Noten" => "AbgangszeugnisTypNoten",
            _ => null
        };
    }
    
    /// <summary>
    /// Matching is exact. "keine" is lower case on the legacy side, so a legacy "Keine" gives null.
    /// </summary>
    public static string? OldToNewBWReligionsunterricht(this string? old)
    {
        return old switch
        {
            "keine" => "Keine",
            "Ev" => "Evangelisch",
            "Rk" => "Katholisch",
            "EvKooperativ" => "EvangelischKooperativ",
            "RkKooperativ" => "KatholischKooperativ",
            "EvRk" => "EvangelischKatholisch",
            "RkEv" => "KatholischEvangelisch",
            "EvRkKooperativ" => "EvangelischKatholischKooperativ",
            "RkEvKooperativ" => "KatholischEvangelischKooperativ",
            "IRU" => "Iru",
            "Syr" => "Syrisch",
            _ => null
        };
    }

    public static string? NewToOldBWReligionsunterricht(this string? neu)
    {
        return neu switch
        {
            "Keine" => "keine",
            "Evangelisch" => "Ev",
            "Katholisch" => "Rk",
            "EvangelischKooperativ" => "EvKooperativ",
            "KatholischKooperativ" => "RkKooperativ",
            "EvangelischKatholisch" => "EvRk",
            "KatholischEvangelisch" => "RkEv",
            "EvangelischKatholischKooperativ" => "EvRkKooperativ",
            "KatholischEvangelischKooperativ" => "RkEvKooperativ",
            "Iru" => "IRU",
            "Syrisch" => "Syr",
            _ => null
        };
    }
    
    /// <summary>
    /// "ja" and "nein" become true and false; any other value, including null, gives null.
    /// </summary>
    public static bool? OldToNewBWGespraechErwuenscht(this string? old)
    {
        return old switch
        {
            "ja" => true,
            "nein" => false,
            _ => null
        };
    }

    public static string? NewToOldBWGespraechErwuenscht(this bool? neu)
    {
        // Example: true gives "ja", false gives "nein", and null stays null.
        return neu != null ? ((bool) neu ? "ja" : "nein") : null;
    }


    /// <summary>
    /// The legacy attachment code "Allgm" becomes the BW supplement type "KP"; all other values
    /// give null in both directions.
    /// </summary>
    public static string? OldToNewBWBeilageTyp(this string? old)
    {
        return old switch
        {
            "Allgm" => "KP",
            _ => null
        };
    }

    public static string? NewToOldBWBeilageTyp(this string? neu)
    {
        return neu switch
        {
            "KP" => "Allgm",
            _ => null
        };
    }


    /// <summary>
    /// The checks run in order, so the prefixes are tested first and the numeric forms last. The BW
    /// check matches the exact de-DE quarter steps "1", "1,25" up to "6", which includes the plain
    /// digits; these land on the same points Wert6To15 gives, so "2" becomes 11 either way. Next, a
    /// leading two-digit value 00 to 15 is read as SL points: "12+" gives Wert 12 with suffix "+".
    /// Otherwise a leading digit 1 to 6 is read as a school grade: "2-" gives Wert 11 with suffix
    /// "-". Null, empty text and anything else give null.
    /// </summary>
    public static Note? OldToNewNoteMitSuffix(this string? old)
    {
        return old switch
        {
            null => null,
            _ when old.StartsWith("attest") => new Note { Typ = "Attest", Suffix = old.Substring(6) },
            _ when old.StartsWith("b") => new Note { Typ = "Befreit", Suffix = old.Substring(1) },
            _ when old.StartsWith("x") => new Note { Typ = "Fachstreichung", Suffix = old.Substring(1) },
            _ when old.StartsWith("n.e.") => new Note { Typ = "NichtErteilt", Suffix = old.Substring(4) },
            _ when old.StartsWith("nf") => new Note { Typ = "NichtFeststellbar", Suffix = old.Substring(2) },
            _ when old.StartsWith("/") => new Note { Typ = "Slash", Suffix = old.Substring(1) },
            _ when old.StartsWith("*") => new Note { Typ = "Stern", Suffix = old.Substring(1) },
            _ when old.StartsWith("teilg") => new Note { Typ = "Teilgenommen", Suffix = old.Substring(5) },
            _ when old.StartsWith("nteil") => new Note { Typ = "NichtTeilgenommen", Suffix = old.Substring(5) },
            _ when Enumerable.Range(4, 21).Select(i => (float)i / 4).Select(i => i.ToString(CultureInfo.GetCultureInfo("de-DE"))).Any(i => old == i) => 
                new Note { Typ = "Wert", Wert = WertBWTo15(float.Parse(old, CultureInfo.GetCultureInfo("de-DE"))), Suffix = "" },
            _ when Enumerable.Range(0, 16).Any(i => old.StartsWith($"{i:00}")) => 
                new Note { Typ = "Wert", Wert = int.Parse(old.Substring(0, 2)), Suffix = old.Substring(2) },
            _ when Enumerable.Range(1, 6).Any(i => old.StartsWith($"{i}")) => 
                new Note { Typ = "Wert", Wert = Wert6To15(int.Parse(old.Substring(0, 1))), Suffix = old.Substring(1) },
            _ => null
        };
    }
    
    /// <summary>
    /// The state code decides the form of a point value. Example: Wert 11 with suffix "-" gives
    /// "11-" for SL, "2" for BW (where the suffix is dropped) and "2-" for any other state. The BW
    /// value is formatted in the current culture and any "." is turned into ",", so 12.5 gives
    /// "1,5". A null Note or an unknown Typ gives null.
    /// </summary>
    public static string? NewToOldNoteMitSuffix(this Note? neu, string iso)
    {
        return neu?.Typ switch
        {
            "Attest" => $"attest{neu.Suffix}",
            "Befreit" => $"b{neu.Suffix}",
            "Fachstreichung" => $"x{neu.Suffix}",
            "NichtErteilt" => $"n.e.{neu.Suffix}",
            "Teilgenommen" => $"teilg{neu.Suffix}",
            "NichtFeststellbar" => $"nf{neu.Suffix}",
            "NichtTeilgenommen" => $"nteil{neu.Suffix}",
            "Slash" => $"/{neu.Suffix}",
            "Stern" => $"*{neu.Suffix}",
            "Wert" => iso == "SL" ? $"{neu.Wert:00}{neu.Suffix}" :  iso == "BW" ? $"{Wert15ToBW(neu.Wert).ToString().Replace(".", ",")}" : $"{Wert15To6(neu.Wert):0}{neu.Suffix}",
            _ => null
        };
    }
// ---- Kopfnoten ----
    public static Note? OldToNewKopfnoteMitSuffix(this string? old)
    {
        // Only the markers b, nf, / and * and a leading school grade 1 to 6 are recognized;
        // everything else, including "attest", gives null. Example: "3+" gives Wert 8 with suffix
        // "+".
        return old switch
        {
            null => null,
            _ when old.StartsWith("b") => new Note { Typ = "Befreit", Suffix = old.Substring(1) },
            _ when old.StartsWith("nf") => new Note { Typ = "NichtFeststellbar", Suffix = old.Substring(2) },
            _ when old.StartsWith("/") => new Note { Typ = "Slash", Suffix = old.Substring(1) },
            _ when old.StartsWith("*") => new Note { Typ = "Stern", Suffix = old.Substring(1) },
            _ when Enumerable.Range(1, 6).Any(i => old.StartsWith($"{i}")) => 
                new Note { Typ = "Wert", Wert = Wert6To15(int.Parse(old.Substring(0, 1))), Suffix = old.Substring(1) },
            _ => null
        };
    }
    
    /// <summary>
    /// A point value always goes back as a school grade, with no state-specific form. Example: Wert
    /// 8 with suffix "+" gives "3+".
    /// </summary>
    public static string? NewToOldKopfnoteMitSuffix(this Note? neu)
    {
        return neu?.Typ switch
        {
            "Befreit" => $"b{neu.Suffix}",
            "NichtFeststellbar" => $"nf{neu.Suffix}",
            "Slash" => $"/{neu.Suffix}",
            "Stern" => $"*{neu.Suffix}",
            "Wert" => $"{Wert15To6(neu.Wert)}{neu.Suffix}",
            _ => null
        };
    }


    /// <summary>
    /// Only the case of the first letter changes. The new values are the area parts of the RLP
    /// religion keys in KPMapping, such as religion_katholisch.
    /// </summary>
    public static string? OldToNewReligionTeilnahmeTyp(this string? old)
    {
        return old switch
        {
            "Katholisch" => "katholisch",
            "Evangelisch" => "evangelisch",
            "Ethik" => "ethik",
            "Sonst" => "sonst",
            _ => null
        };
    }
    
    public static string? NewToOldReligionTeilnahmeTyp(this string? neu)
    {
        return neu switch
        {
            "katholisch" => "Katholisch",
            "evangelisch" => "Evangelisch",
            "ethik" => "Ethik",
            "sonst" => "Sonst",
            _ => null
        };
    }
    
    
    /// <summary>
    /// "Standard" stands for the first language. The new values match the area parts of the RLP
    /// herkunftssprache keys in KPMapping.
    /// </summary>
    public static string? OldToNewHerkunftsspracheTeilnahmeTyp(this string? old)
    {
        return old switch
        {
            "Standard" => "sprache1",
            "Sprache2" => "sprache2",
            "Sprache3" => "sprache3",
            "Sprache4" => "sprache4",
            "Sprache5" => "sprache5",
            _ => null
        };
    }
    
    public static string? NewToOldHerkunftsspracheTeilnahmeTyp(this string? neu)
    {
        return neu switch
        {
            "sprache1" => "Standard",
            "sprache2" => "Sprache2",
            "sprache3" => "Sprache3",
            "sprache4" => "Sprache4",
            "sprache5" => "Sprache5",
            _ => null
        };
    }
    
    public static (bool? IsVisibleOverrideNote , bool? IsVisibleOverrideText) OldToNewHESlaTyp(this string? old)
    {
        // The old "Verbal" value is stored as two visibility overrides, showing the text and
        // hiding the grade. Only that exact pair maps back to "Verbal".
        return old == "Verbal" ? ((bool?)false, (bool?)true) : (null, null);
    }

    public static string? NewToOldHESlaTyp(this Bereich bereich)
    {
        return bereich.IsVisibleOverrideNote == false && bereich.IsVisibleOverrideText == true ? "Verbal" : null;
    }
    
    public static string? OldToNewHEAnlageTyp(this string? old, string anlageFormularTyp)
    {
        // Null counts as "Keine". "Allgemein" depends on the separate form type. Any other
        // combination gives null.
        if (old is null or "Keine") return "Keine";
        if (anlageFormularTyp == "Frei") return "Allgemein";
        return null;
    }
    
    /// <summary>
    /// Anything other than "Keine" and "Allgemein", null included, goes back as "Allgm" with no
    /// form type, which OldToNewHEAnlageTyp reads back as null. A null AnlageTyp therefore does not
    /// return as "Keine"; ZeugnisHook starts new Hessen reports with "Keine".
    /// </summary>
    public static (string? AnlageTyp, string? AnlageFormularTyp ) NewToOldHEAnlageTyp(this string? neu)
    {
        return neu switch
        {
            "Keine" => ("Keine", null),
            "Allgemein" => ("Allgm", "Frei"),
            _ => ("Allgm", null)
        };
    }
    

    public static string? OldToNewHESportLabel(this string? old)
    {
        // Plain "Sport" becomes null, and null maps back to "Sport", so the default label is never
        // stored on the new side.
        return old switch
        {
            "Sport" => null,
            "Schwimmen" => "Schwimmen",
            "SportSchwimmen" => "Sport/Schwimmen",
            _ => null
        };
    }

    public static string? NewToOldHESportLabel(this string? neu)
    {
        return neu switch
        {
            "Schwimmen" => "Schwimmen",
            "Sport/Schwimmen" => "SportSchwimmen",
            _ => "Sport"
        };
    }
    
    /// <summary>
    /// Inverted and sparse like OldToNewProtokollHidden: old true becomes false and everything else
    /// becomes null. NewToOldHEVerbalOpt turns only false back into true.
    /// </summary>
    public static bool? OldToNewHEVerbalOpt(this bool? old)
    {
        return old == true ? false : null;
    }

    public static bool? NewToOldHEVerbalOpt(this bool? neu)
    {
        return neu == false ? true : null;
    }
    #endregion

    #region HTML
    public static string? RemoveTags(this string? s)
    {
        if (s == null) return null;

        // HtmlAgilityPack parses the text leniently, so unclosed or stray tags do not throw.
        // InnerText joins the text of all nodes without separators, so "<p>a</p><p>b</p>" gives
        // "ab".
        var doc = new HtmlDocument();
        doc.LoadHtml(s);

        // InnerText keeps HTML entities such as "&amp;" encoded, because they are not decoded
        // here.
        return doc.DocumentNode.InnerText;
    }
    #endregion

    #region CSV
    public static IEnumerable<KPItem> DeserializeKPItems(this string s)
    {

        // Reads semicolon-separated records without a header, trims fields and skips blank lines.
        // The column layout comes from KPItemClassMapFull, the same map SerializeKPItems writes
        // with.
        var csvConfiguration = new CsvConfiguration(CultureInfo.InvariantCulture) {
            HasHeaderRecord = false,
            Delimiter = ";",
            MissingFieldFound = null,
            BadDataFound = null,
            IgnoreBlankLines = true,
            Quote = '"',
            TrimOptions = TrimOptions.Trim
        };
        var items = new List<KPItem>();
        // Null input reads as an empty CSV and gives an empty list. Missing fields and bad quoting
        // are ignored silently.
        using (var reader = new StringReader(s ?? ""))
        using (var csv = new CsvReader(reader, csvConfiguration, false))
        {
            csv.Context.RegisterClassMap<KPItemClassMapFull>();
            // GetRecords reads lazily, so ToList must run inside the using blocks, before the
            // reader is disposed.
            items = csv.GetRecords<KPItem>().ToList();
        }

        return items;
    }

    public static string SerializeKPItems(this IEnumerable<KPItem> items)
    {
        // Every field is quoted, because ShouldQuote always returns true, so a text that contains
        // ";" or a quote character stays one field.
        var csvConfiguration = new CsvConfiguration(CultureInfo.InvariantCulture)
        {
            HasHeaderRecord = false,
            Delimiter = ";",
            MissingFieldFound = null,
            BadDataFound = x =>
            {
                Console.WriteLine("badData " + x.RawRecord);
            },
            IgnoreBlankLines = true,
            Quote = '"',
            ShouldQuote = x => true,
            TrimOptions = TrimOptions.Trim
        };
        var s = "";
        using (var writer = new StringWriter())
        using (var csv = new CsvWriter(writer, csvConfiguration, false))
        {
            csv.Context.RegisterClassMap<KPItemClassMapFull>();
            csv.WriteRecords(items.ToList());
            // The text is read from the writer before the CsvWriter is disposed. A record still
            // buffered in CsvHelper at that point would be missing from the result.
            s = writer.ToString();
        }

        return s;
    }
    
    
    public static IEnumerable<KPItemBenotung> DeserializeKPItemBenotungen(this string kp, string itemText)
    {

        var csvConfiguration = new CsvConfiguration(CultureInfo.InvariantCulture) {
            HasHeaderRecord = false,
            Delimiter = ";",
            MissingFieldFound = null,
            BadDataFound = null,
            IgnoreBlankLines = true,
            Quote = '"',
            TrimOptions = TrimOptions.Trim
        };
        // Item texts come from itemText, read with the KPItemClassMapTwoColumn map. A null
        // itemText gives no items, so every grade then gets a stub item.
        var items = new List<KPItem>();
        using (var reader = new StringReader(itemText ?? ""))
        using (var csv = new CsvReader(reader, csvConfiguration, false))
        {
            csv.Context.RegisterClassMap<KPItemClassMapTwoColumn>();
            items = csv.GetRecords<KPItem>().ToList();
        }
        
        // A null kp becomes an empty string, which splits into one empty entry; that entry has no
        // ":" and is skipped, so the result is an empty list. Because both sides of the match are
        // parsed as Guid, a guid written in a different letter case still finds its item.
        var split = (kp ?? String.Empty).Split(";");
        // Each entry has the form "guid:grade". Entries that do not split into exactly two parts
        // are skipped. A malformed guid or grade throws. If no item text has the same guid, a stub
        // item that carries only the guid is created instead.
        return split.Select(line => line.Split(":"))
            .Where(split => split.Length == 2)
            .Select(split => new KPItemBenotung
            { 
                Item = items.FirstOrDefault(i => new Guid(i.Guid) == Guid.Parse(split[0])) ?? new KPItem { Guid = split[0]}, 
                Note = int.Parse(split[1])
            }
        ).ToList();
    } 
    
    /// <summary>
    /// Example: grades for guid A 3, guid B none and guid A 2 give "A:2".
    /// </summary>
    public static string SerializeKPItemBenotungen(this IEnumerable<KPItemBenotung> items)
    {
        // Items without a grade are left out. When a guid appears more than once, only the last
        // entry is kept.
        return String.Join(";", items.Where(i => i.Note.HasValue)
            .GroupBy(i => i.Item.Guid)
            .Select(g => g.Last())
            .Select(i => $"{i.Item.Guid}:{i.Note}"));
    }
    
    
    /// <summary>
    /// Writes the texts of graded items with the KPItemClassMapBenotung map, every field quoted as
    /// in SerializeKPItems.
    /// </summary>
    public static string SerializeKPItemTexte(this IEnumerable<KPItemBenotung> items)
    {
        var csvConfiguration = new CsvConfiguration(CultureInfo.InvariantCulture)
        {
            HasHeaderRecord = false,
            Delimiter = ";",
            MissingFieldFound = null,
            BadDataFound = x =>
            {
                Console.WriteLine("badData " + x.RawRecord);
            },
            IgnoreBlankLines = true,
            Quote = '"',
            ShouldQuote = x => true,
            TrimOptions = TrimOptions.Trim
        };
        var s = "";
        using (var writer = new StringWriter())
        using (var csv = new CsvWriter(writer, csvConfiguration, false))
        {
            csv.Context.RegisterClassMap<KPItemClassMapBenotung>();
            // Items with empty text are skipped. When a guid appears more than once, only the last
            // entry is written.
            csv.WriteRecords(items.Where(i => i.Item.Text != String.Empty)
                .GroupBy(i => i.Item.Guid)
                .Select(g => g.Last()));
            s = writer.ToString();
        }

        return s;
    }
    #endregion

    #region Notenliste
    /// <summary>
    /// Maps grades 1 to 5 to 14, 11, 8, 5 and 2, and grade 6 to 0. Every result is one below the
    /// highest value of its three-point band.
    /// </summary>
    private static float Wert6To15(int wert) => wert == 6 ? 0 : (6 - wert) * 3 - 1; 
    
    /// <summary>
    /// Inverse of Wert6To15 by three-point bands. For example 13, 14 and 15 give grade 1, 7 gives
    /// grade 4, and 1 gives grade 6. Any value of 0 or below gives 6, and fractional values are
    /// truncated first.
    /// </summary>
    private static int Wert15To6(float wert) => wert > 0 ? 6 - ((int) wert + 2) / 3 : 6;

    /// <summary>
    /// Table of the quarter steps from 1 to 6 only. Any other value throws
    /// ArgumentOutOfRangeException. Float equality works here because quarters are exact in binary.
    /// </summary>
    private static float WertBWTo15(float wert) =>
        wert switch
        {
            1 => 14,
            1.25f => 13,
            1.5f => 12.5f,
            1.75f => 12,
            2 => 11,
            2.25f => 10,
            2.5f => 9.5f,
            2.75f => 9,
            3 => 8,
            3.25f => 7,
            3.5f => 6.5f,
            3.75f => 6,
            4 => 5,
            4.25f => 4,
            4.5f => 3.5f,
            4.75f => 3,
            5 => 2,
            5.25f => 1,
            5.5f => 0.5f,
            5.75f => 0.25f,
            6 => 0,
            _ => throw new ArgumentOutOfRangeException($"Wert {wert} nicht erlaubt")
        };
    
    /// <summary>
    /// Exact inverse of WertBWTo15. A 15-point value that is not in the table, such as 15 or 11.5,
    /// throws ArgumentOutOfRangeException.
    /// </summary>
    private static float Wert15ToBW(float wert) =>
        wert switch
        {
            14 => 1,
            13 => 1.25f, 
            12.5f => 1.5f,
            12 => 1.75f,
            11 => 2,
            10 => 2.25f,
            9.5f => 2.5f,
            9 => 2.75f,
            8 => 3,
            7 => 3.25f,
            6.5f => 3.5f,
            6 => 3.75f,
            5 => 4,
            4 => 4.25f,
            3.5f => 4.5f,
            3 => 4.75f,
            2 => 5,
            1 => 5.25f,
            0.5f => 5.5f,
            0.25f => 5.75f,
            0 => 6,
            _ => throw new ArgumentOutOfRangeException($"Wert {wert} nicht erlaubt")
        };
    #endregion
    
    
}
