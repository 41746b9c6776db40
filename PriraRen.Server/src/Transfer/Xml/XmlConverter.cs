using PriraRen.DataXml;
using PriraRen.Data.ContentModel;
using PriraRen.Server.ContentModel;
using PriraRen.Server.Tools;
using Newtonsoft.Json;
using System.Xml.Serialization;
using TypeGen.Core;

namespace PriraRen.Server.Transfer.Xml;

public class XmlConverter
{
    private static readonly XmlSerializer slZeugnisSerializer = new XmlSerializer(typeof(SL_Zeugnis));
        
    /// <summary>
    /// Builds the older document from one class. Students, report sets and reports get negative ids
    /// that count down from -1, each kind numbered separately. Reports point at their set and
    /// student through these ids.
    /// </summary>
    public FxmlDocument ConvertToFxml(JahrgangContainer jahrgang, Benutzer benutzer)
    {
        // Keyed by the container instance. Each report can then find the id its student was given
        // in the loop below. A student listed twice makes Add throw.
        var schuelerIdMap = new Dictionary<SchuelerContainer, int>();
        var fxmlDocument = new FxmlDocument();
        var i = 1;
        if (jahrgang.Schuelers != null)
        {
            foreach (var schueler in jahrgang.Schuelers)
            {
                // The map and the converted student must get the same negative id, or the report's
                // schueler_id will not match any student. Example: the third student gets -3.
                schuelerIdMap.Add(schueler, i * (-1));
                fxmlDocument.Schueler.Add(Convert(schueler, (i * (-1))));
                i++;
            }
        }
            
        // Report-set ids restart at -1 because they form their own id space, separate from the
        // students.
        i = 1;
        // Report ids run across all sets and are never reset per set. Example: two sets with three
        // reports each give -1 to -6.
        var j = 1;
        if (jahrgang.Zeugnissaetze != null)
        {
            // Looked up once, before the loop. The filter below compares each set against this
            // one.
            var currentZeugnissatz = jahrgang.GetCurrentZeugnissatz();
            foreach (var zeugnissatz in jahrgang.Zeugnissaetze)
            {
                fxmlDocument.Zeugnissaetze.Add(Convert(zeugnissatz, i * (-1)));
                // Reports are written only when students exist, because each report needs its
                // student's id from the map.
                if (zeugnissatz.Zeugnisse != null && jahrgang.Schuelers != null)
                {
                    foreach (var zeugnis in zeugnissatz.Zeugnisse)
                    {
                        // In the current set, only reports of active students are exported. Every
                        // report in earlier sets is exported, whatever the student's status.
                        if (zeugnissatz.Id != currentZeugnissatz?.Id || zeugnis.Schueler.Content.IsAktiv)
                        {
                            // The map lookup throws if the report's student is not one of this
                            // class's students.
                            fxmlDocument.Zeugnisse.Add(Convert(zeugnis, j * (-1), i * (-1), schuelerIdMap[zeugnis.Schueler]));
                            // j advances only for exported reports, so the report ids stay
                            // gapless.
                            j++;
                        }
                    }
                }

                i++;
            }
        }

        return fxmlDocument;
    }

    /// <summary>
    /// Maps one student to the old student record. Only Rhineland-Palatinate adds a state extension
    /// here.
    /// </summary>
    private Schueler Convert(SchuelerContainer schueler, int id)
    {
        var result = new Schueler();
            
        result.Geburtsdatum = schueler.Content.Geburtsdatum.StringToDate();
        result.Geburtsort = schueler.Content.Geburtsort;
        result.Geschlecht = schueler.Content.Geschlecht;
        result.id = id;
        result.Name = schueler.Content.Name;
        result.Vorname = schueler.Content.Vorname;
        // An active student is marked to be carried forward.
        result.Weiterfuehren = schueler.Content.IsAktiv;
        result.SchuelerTyp = schueler.Content.SchuelerTyp.NewToOldSchuelerTyp();

        // Only Rhineland-Palatinate has student-level extension data, namely the parents' address.
        if (schueler.Jahrgang.Bundesland == BundeslandType.RLP.Iso)
        {
            var rpSchueler = new RP_Schueler() { Data = new RLPSchuelerData()};
            var schuelerData = rpSchueler.Data;
            // Tags are stripped because the old format expects plain text.
            schuelerData.T_AnschriftEltern = schueler.Content.AnschriftEltern.RemoveTags();
            result.Extension = RenvodorXmlWriter.WriteExtension(rpSchueler);
        }

        return result;
    }

    /// <summary>
    /// Maps one report set to the old report header. Each state adds its own extension block. The
    /// state ISO codes are distinct, so at most one branch writes Extension.
    /// </summary>
    private Zeugnissatz Convert(ZeugnissatzContainer zeugnissatz, int id)
    {
        var result = new Zeugnissatz();

        result.id = id;
        result.Schuljahr = zeugnissatz.Schuljahr;
        result.Klassenstufe = zeugnissatz.Klassenstufe;
        result.Halbjahr = zeugnissatz.Halbjahr;
        result.Klassenbezeichnung = zeugnissatz.Content.Klassenbezeichnung;
        result.Bezeichnung_Klassenleiter = zeugnissatz.Content.Klassenleitung;
        result.Bezeichnung_Schulleiter = zeugnissatz.Content.Schulleitung;

        result.RLP_Sprachenportfolio = zeugnissatz.Content.SprachenportfolioSprache.NewToOldRPSprachenportfolioSprache();

        result.Datum_Klassenkonferenz = zeugnissatz.Content.Klassenkonferenzdatum.StringToDate();
        result.Datum_Zeugnisausgabe = zeugnissatz.Content.Zeugnisausgabedatum.StringToDate();
        result.Datum_Wiederbeginn = zeugnissatz.Content.Wiederbeginn.StringToDate();
        result.Uhrzeit_Wiederbeginn = zeugnissatz.Content.WiederbeginnUhrzeit;
            
        // The Saarland settings travel as a school configuration string inside the extension. It
        // starts from the defaults, with only the points system taken from the set.
        if (zeugnissatz.Jahrgang.Bundesland == BundeslandType.Saarland.Iso)
        {
            var slZeugnissatz = new SL_Zeugnissatz { Data = new SL_ZeugnissatzData() };
            slZeugnissatz.Data.ErgaenzendeErlaeuterungen = zeugnissatz.Content.ErgaenzendeErlaeuterungen;
            slZeugnissatz.Data.Zeugnislevel = zeugnissatz.Content.Zeugnislevel;
            var slSchulConfig = SLSchulConfig.DefaultConfig();
            // Is15 selects the points system in the old configuration.
            slSchulConfig.PunkteSystem = zeugnissatz.Content.Is15;
            
            slZeugnissatz.Data.T_Schulkonfiguration = slSchulConfig.AsString();
                
            result.Extension = RenvodorXmlWriter.WriteExtension(slZeugnissatz);
        }

        if (zeugnissatz.Jahrgang.Bundesland == BundeslandType.RLP.Iso)
        {
            // RLP_Zeugnissatz
                
            var rpZeugnissatz = new RP_Zeugnissatz() { Data = new RLP_2_3_4_ZeugnissatzData() };
            rpZeugnissatz.Data.ProtokollDatum = zeugnissatz.Content.ProtokollDatum.StringToDate();
            // False and null both become null, so only a true value is written.
            rpZeugnissatz.Data.DuForm = zeugnissatz.Content.DuForm == true ? true : null;
            // Each competence area's item list is serialised separately. The second key picks the
            // sub-area, for example religion split into catholic, protestant, ethics and other.
            rpZeugnissatz.Data.T_KP_LernArbeitsSozialverhalten = zeugnissatz.GetBereich("sozialLernArbeitsverhalten").Items.SerializeKPItems();
            rpZeugnissatz.Data.T_KP_Religion_Ethik_Katholisch = zeugnissatz.GetBereich("religion", "katholisch").Items.SerializeKPItems();
            rpZeugnissatz.Data.T_KP_Religion_Ethik_Evangelisch = zeugnissatz.GetBereich("religion", "evangelisch").Items.SerializeKPItems();
            rpZeugnissatz.Data.T_KP_Religion_Ethik_Ethik = zeugnissatz.GetBereich("religion", "ethik").Items.SerializeKPItems();
            rpZeugnissatz.Data.T_KP_Religion_Ethik_Sonst =  zeugnissatz.GetBereich("religion", "sonst").Items.SerializeKPItems();
            rpZeugnissatz.Data.T_KP_Deutsch_Sprechen_Zuhoeren = zeugnissatz.GetBereich("deutsch","sprechenZuhoeren").Items.SerializeKPItems();
            rpZeugnissatz.Data.T_KP_Deutsch_Lesen_UmgangTxtMedien = zeugnissatz.GetBereich("deutsch", "lesen").Items.SerializeKPItems();
            rpZeugnissatz.Data.T_KP_Deusch_Texte_Verfassen = zeugnissatz.GetBereich("deutsch", "texteVerfassen").Items.SerializeKPItems();
            rpZeugnissatz.Data.T_KP_Deutsch_Richtig_Schreiben = zeugnissatz.GetBereich("deutsch","rechtschreiben").Items.SerializeKPItems();
            rpZeugnissatz.Data.T_KP_Deutsch_Sprache_Untersuchen = zeugnissatz.GetBereich("deutsch","spracheUntersuchen").Items.SerializeKPItems();
            rpZeugnissatz.Data.T_KP_Mathe_Geometrie = zeugnissatz.GetBereich("mathematik","geometrie").Items.SerializeKPItems();
            rpZeugnissatz.Data.T_KP_Mathe_Zahlen_Rechnen = zeugnissatz.GetBereich("mathematik","zahlenRechnen").Items.SerializeKPItems();
            rpZeugnissatz.Data.T_KP_Mathe_Sachrechnen_Groessen = zeugnissatz.GetBereich("mathematik","sachrechnenGroessen").Items.SerializeKPItems();
            rpZeugnissatz.Data.T_KP_Sachunterricht = zeugnissatz.GetBereich("sachunterricht").Items.SerializeKPItems();
            rpZeugnissatz.Data.T_KP_Musik = zeugnissatz.GetBereich("musik").Items.SerializeKPItems();
            rpZeugnissatz.Data.T_KP_Sport = zeugnissatz.GetBereich("sport").Items.SerializeKPItems();
            rpZeugnissatz.Data.T_KP_BK_Textiles_Werken = zeugnissatz.GetBereich("bildendeKunst").Items.SerializeKPItems();
            rpZeugnissatz.Data.T_KP_Herkunftssprache = zeugnissatz.GetBereich("herkunftssprache","sprache1").Items.SerializeKPItems();
            rpZeugnissatz.Data.T_KP_Herkunftssprache_Sprache2 = zeugnissatz.GetBereich("herkunftssprache","sprache2").Items.SerializeKPItems();
            rpZeugnissatz.Data.T_KP_Herkunftssprache_Sprache3 = zeugnissatz.GetBereich("herkunftssprache","sprache3").Items.SerializeKPItems();
            rpZeugnissatz.Data.T_KP_Herkunftssprache_Sprache4 = zeugnissatz.GetBereich("herkunftssprache","sprache4").Items.SerializeKPItems();
            rpZeugnissatz.Data.T_KP_Herkunftssprache_Sprache5 = zeugnissatz.GetBereich("herkunftssprache","sprache5").Items.SerializeKPItems();
            // The Rhineland-Palatinate configuration also starts from the defaults. Only the item
            // visibility and the active flag come from the set's grid.
            var rpSchulConfig = RPSchulConfig.DefaultConfig();
            rpSchulConfig.KPItemsPublic = zeugnissatz.GetRaster().KPItemsPublic;
            rpSchulConfig.IsKPActive = zeugnissatz.GetRaster().IsKPActive;
            rpZeugnissatz.Data.T_Schulkonfiguration = rpSchulConfig.AsString();

            result.Extension = RenvodorXmlWriter.WriteExtension(rpZeugnissatz);
        }

        if (zeugnissatz.Jahrgang?.Bundesland == BundeslandType.Hessen.Iso)
        {
            // HE_Zeugnissatz

            var heZeugnissatz = new HE_Zeugnissatz() { Data = new HE_ZeugnissatzData() };
            heZeugnissatz.Data.T_KP_AVHSVH = zeugnissatz.GetBereich("sozialLernArbeitsverhalten").Items.SerializeKPItems();
            heZeugnissatz.Data.T_KP_Deutsch_Sprechen_Zuhoeren = zeugnissatz.GetBereich("deutsch","sprechenZuhoeren").Items.SerializeKPItems();
            heZeugnissatz.Data.T_KP_Deutsch_Lesen_UmgangTxtMedien = zeugnissatz.GetBereich("deutsch","lesen").Items.SerializeKPItems();
            heZeugnissatz.Data.T_KP_Deusch_Texte_Verfassen = zeugnissatz.GetBereich("deutsch","texteVerfassen").Items.SerializeKPItems();
            heZeugnissatz.Data.T_KP_Deutsch_Sprache_Untersuchen = zeugnissatz.GetBereich("deutsch", "spracheUntersuchen").Items.SerializeKPItems();
            heZeugnissatz.Data.T_FremdspracheBezeichnung = zeugnissatz.Content.FremdspracheBezeichnung;
            heZeugnissatz.Data.AT_AnlageTyp = zeugnissatz.Content.AnlageTyp.NewToOldAnlageTyp();
            // As with the other flags, only true is written; false and null become null.
            heZeugnissatz.Data.AnlageKeineUnterschriften = zeugnissatz.Content.AnlageKeineUnterschriften == true ? true : null;

			heZeugnissatz.Data.BemerkungDeutschAnlageAktiv = zeugnissatz.Content.BemerkungDeutschAnlageAktiv == true ? true : null;
			heZeugnissatz.Data.BemerkungAsvAnlageAktiv = zeugnissatz.Content.BemerkungAsvAnlageAktiv == true ? true : null; 

            // raster
			if (zeugnissatz.GetRaster().Headers.Count > 0)
            {
                KPColumnDefinition tColumnTitles = new KPColumnDefinition(zeugnissatz.GetRaster().Headers.ToArray());
                heZeugnissatz.Data.T_KPColumnDefinition = tColumnTitles.Serialize();
            }

            result.Extension = RenvodorXmlWriter.WriteExtension(heZeugnissatz);
        }
            
        // Baden-Württemberg splits the social and work behaviour area into four item lists, one
        // per sub-area.
        if (zeugnissatz.Jahrgang?.Bundesland == BundeslandType.BW.Iso)
        {
            // BW_Zeugnissatz

            var bwZeugnissatz = new BW_Zeugnissatz() { Data = new BW_ZeugnissatzData() };

            bwZeugnissatz.Data.T_KP_Sozialverhalten = zeugnissatz.GetBereich("sozialLernArbeitsverhalten", "sozialverhalten").Items.SerializeKPItems();
            bwZeugnissatz.Data.T_KP_ArbeitenLernen_Zusammenarbeit = zeugnissatz.GetBereich("sozialLernArbeitsverhalten", "zusammenarbeit").Items.SerializeKPItems();
            bwZeugnissatz.Data.T_KP_ArbeitenLernen_Eigenstaendig = zeugnissatz.GetBereich("sozialLernArbeitsverhalten", "eigenstaendigesArbeiten").Items.SerializeKPItems();
            bwZeugnissatz.Data.T_KP_ArbeitenLernen_Sorgfalt = zeugnissatz.GetBereich("sozialLernArbeitsverhalten", "sorgfalt").Items.SerializeKPItems();
            bwZeugnissatz.Data.T_KP_Deutsch_Sprechen_Zuhoeren = zeugnissatz.GetBereich("deutsch", "sprechenZuhoeren").Items.SerializeKPItems();
            bwZeugnissatz.Data.T_KP_Deutsch_Texte_Schreiben = zeugnissatz.GetBereich("deutsch", "texteVerfassen").Items.SerializeKPItems();
            bwZeugnissatz.Data.T_KP_Deutsch_Sprache_Untersuchen = zeugnissatz.GetBereich("deutsch", "spracheUntersuchen").Items.SerializeKPItems();
            bwZeugnissatz.Data.T_KP_Deutsch_Lesen = zeugnissatz.GetBereich("deutsch", "lesen").Items.SerializeKPItems();
            bwZeugnissatz.Data.T_KP_Deutsch_Rechtschreiben = zeugnissatz.GetBereich("deutsch", "rechtschreiben").Items.SerializeKPItems();
            bwZeugnissatz.Data.T_KP_Mathe_Zahlen = zeugnissatz.GetBereich("mathematik", "zahlen").Items.SerializeKPItems();
            bwZeugnissatz.Data.T_KP_Mathe_Groessen = zeugnissatz.GetBereich("mathematik", "groessen").Items.SerializeKPItems();
            bwZeugnissatz.Data.T_KP_Mathe_Raum = zeugnissatz.GetBereich("mathematik", "raum").Items.SerializeKPItems();
            bwZeugnissatz.Data.T_KP_Mathe_Daten = zeugnissatz.GetBereich("mathematik", "daten").Items.SerializeKPItems();
			bwZeugnissatz.Data.T_KP_Fremdsprache = zeugnissatz.GetBereich("fremdsprache").Items.SerializeKPItems();
            bwZeugnissatz.Data.T_KP_Sachunterricht = zeugnissatz.GetBereich("sachunterricht").Items.SerializeKPItems();
            bwZeugnissatz.Data.T_KP_Musik = zeugnissatz.GetBereich("musik").Items.SerializeKPItems();
            bwZeugnissatz.Data.T_KP_Kunst = zeugnissatz.GetBereich("bildendeKunst").Items.SerializeKPItems();
            bwZeugnissatz.Data.T_KP_Sport = zeugnissatz.GetBereich("sport").Items.SerializeKPItems();
            bwZeugnissatz.Data.T_KP_Religion = zeugnissatz.GetBereich("religion").Items.SerializeKPItems();

			bwZeugnissatz.Data.EN_BWFremdsprache_Fremdsprachensprache = zeugnissatz.Content.FremdspracheBezeichnung;

			// raster
			if (zeugnissatz.GetRaster().Headers.Count > 0)
            {
                KPColumnDefinition tColumnTitles = new KPColumnDefinition(zeugnissatz.GetRaster().Headers.ToArray());
                bwZeugnissatz.Data.T_KPColumnDefinition = tColumnTitles.Serialize();
            }

            result.Extension = RenvodorXmlWriter.WriteExtension(bwZeugnissatz);
        }

        return result;
    }
    
    /// <summary>
    /// Builds the school header document. The school always gets id -1, and only
    /// Rhineland-Palatinate adds an extension.
    /// </summary>
    public SxmlDocument ConvertToSxml(JahrgangContainer jahrgang)
    {
        var result = new SxmlDocument();
        result.Schule = new Schule();
        result.Schule.Bezeichnung_Klassenleiter = jahrgang.Content.Klassenleitung;
        result.Schule.Bezeichnung_Schulleiter = jahrgang.Content.Schulleitung;
        result.Schule.Bundesland = jahrgang.Bundesland.NewToOldBundeslandTyp();
        result.Schule.id = -1;

        if (jahrgang.Bundesland == BundeslandType.RLP.Iso)
        {
            var rpJahrgang = new RP_Jahrgang() { Data = new RLPSchuleData()};
            var schuleData = rpJahrgang.Data;
            schuleData.T_Schulort = jahrgang.Content.Schulort;
            schuleData.T_ZeugniskopfZeile1 = jahrgang.Content.ZeugniskopfZeile1;
            schuleData.T_ZeugniskopfZeile2 = jahrgang.Content.ZeugniskopfZeile2;
            // Tags are stripped from the school address so the old format gets plain text.
            schuleData.T_AnschriftSchule = jahrgang.Content.AnschriftSchule.RemoveTags();
            schuleData.EmpfehlungAusgabeDatum = jahrgang.Content.Empfehlungausgabedatum.StringToDate();
            result.Schule.Extension = RenvodorXmlWriter.WriteExtension(rpJahrgang);
        }

        return result;
    }
    
    /// <summary>
    /// Maps one report to the old report record. id, zeugnissatzId and schuelerId are the negative
    /// ids assigned in ConvertToFxml. The state part goes into benotung as an extension string.
    /// </summary>
    private Zeugnis Convert(ZeugnisContainer zeugnis, int id, int zeugnissatzId, int schuelerId)
    {
        var result = new Zeugnis();
            
        // A report without a student cannot be exported, so this throws instead of writing an
        // empty student.
        if (zeugnis.Schueler == null)
        {
            throw new InvalidDataException("Schüler ist bei Import aus XML leer!");
        }
        
        result.id = id;
        // The report header reference is the id of the set this report belongs to.
        result.zeugniskopf_id = zeugnissatzId;
        result.Schueler_Gebdat = zeugnis.Schueler.Content.Geburtsdatum.StringToDate();
        result.Schueler_Gebort = zeugnis.Schueler.Content.Geburtsort;
        result.Schueler_Geschlecht = zeugnis.Schueler.Content.Geschlecht;
        result.schueler_id = schuelerId;
        result.Schueler_Name = zeugnis.Content.SchuelerName;
        result.Schueler_Vorname = zeugnis.Content.SchuelerVorname;
        result.Schueler_SchuelerTyp = zeugnis.Content.SchuelerTyp.NewToOldSchuelerTyp();
        result.ZeugnisTyp = zeugnis.Content.ZeugnisTyp.NewToOldZeugnisTyp();
        result.Datum_Zeugnis = zeugnis.Content.Zeugnisausgabedatum.StringToDate();
        // Missing absence counts are written as 0, because the old fields are not nullable.
        result.Fehlstunden_entschuldigt = zeugnis.Content.FehlstundenEntschuldigt ?? default;
        result.Fehlstunden_unentschuldigt = zeugnis.Content.FehlstundenUnentschuldigt ?? default;
        result.Fehltage_entschuldigt = zeugnis.Content.FehltageEntschuldigt ?? default;
        result.Fehltage_unentschuldigt = zeugnis.Content.FehltageUnentschuldigt ?? default;
        result.Status = zeugnis.Content.VersetzungsvermerkTyp.NewToOldVersetzungsvermerkTyp();
        result.Statustext = zeugnis.Content.VersetzungsvermerkText;

        // Layouts are stored as JSON keyed by form key. Entries without a key are dropped. Two
        // layouts with the same key make ToDictionary throw.
        if (zeugnis.Content.Layouts != null)
        {
            result.Layout =
                JsonConvert.SerializeObject(zeugnis.Content.Layouts?.Where(l => l.FormularKey != null).ToDictionary(key => key.FormularKey ?? string.Empty));
        }
            
        // The state comes from the report's set's class. It decides which extension block is built
        // and how grades are mapped.
        var bundesland = zeugnis.Zeugnissatz.Jahrgang.Bundesland;

        // Saarland report. Behaviour and participation use head-grade mapping; subjects use the
        // state-aware grade mapping.
        if (bundesland == BundeslandType.Saarland.Iso) // Saarland
        {
            // SL_Zeugnis
            var slZeugnis = new SL_Zeugnis() { Zeugnis = new SL_ZeugnisZeugnis() };
            SL_ZeugnisZeugnis slZeugnisZeugnis = slZeugnis.Zeugnis;
            // A missing report level is written as 0.
            slZeugnisZeugnis.Zeugnislevel = zeugnis.Content.Zeugnislevel ?? default;
            slZeugnisZeugnis.Schulbesuchsjahr = zeugnis.Content.Schulbesuchsjahr;
            slZeugnisZeugnis.T_FormularTyp = zeugnis.Content.FormularTyp;
            slZeugnisZeugnis.T_Bemerkungen = zeugnis.Content.Bemerkungen.RemoveTags();
            slZeugnisZeugnis.T_Faehigkeiten = zeugnis.Content.BesondereFaehigkeiten.RemoveTags();
            slZeugnisZeugnis.T_Verhalten_Text = zeugnis.GetBereich("sozialLernArbeitsverhalten", "sozialverhalten").Text.RemoveTags();
            slZeugnisZeugnis.T_Mitarbeit_Text = zeugnis.GetBereich("sozialLernArbeitsverhalten", "lernArbeitsverhalten").Text.RemoveTags();
            slZeugnisZeugnis.T_Verbalbeurteilung = zeugnis.GetBereich("fachbezogeneLernLeistungsentwicklung").Text.RemoveTags();
            // The same area supplies both the text and the head grade for behaviour.
            slZeugnisZeugnis.HG_Verhalten = zeugnis.GetBereich("sozialLernArbeitsverhalten", "sozialverhalten").Note.NewToOldKopfnoteMitSuffix();
            slZeugnisZeugnis.HG_Mitarbeit = zeugnis.GetBereich("sozialLernArbeitsverhalten", "lernArbeitsverhalten").Note.NewToOldKopfnoteMitSuffix();
            slZeugnisZeugnis.G_Religion = zeugnis.GetBereich("religion").Note.NewToOldNoteMitSuffix(bundesland);
            slZeugnisZeugnis.G_Deutsch = zeugnis.GetBereich("deutsch").Note.NewToOldNoteMitSuffix(bundesland);
            slZeugnisZeugnis.G_Deutsch_MuendlicheDarstellung
                = zeugnis.GetBereich("deutsch","sprechenZuhoeren").Note.NewToOldNoteMitSuffix(bundesland);
            slZeugnisZeugnis.G_Deutsch_Lesen = zeugnis.GetBereich("deutsch","lesen").Note.NewToOldNoteMitSuffix(bundesland);
            slZeugnisZeugnis.G_Deutsch_SchriftlicheDarstellung
                = zeugnis.GetBereich("deutsch","texteVerfassen").Note.NewToOldNoteMitSuffix(bundesland);
            slZeugnisZeugnis.G_Deutsch_Rechtschreiben = zeugnis.GetBereich("deutsch","rechtschreiben").Note.NewToOldNoteMitSuffix(bundesland);
            slZeugnisZeugnis.G_Sachunterricht = zeugnis.GetBereich("sachunterricht").Note.NewToOldNoteMitSuffix(bundesland);
            slZeugnisZeugnis.G_Mathematik = zeugnis.GetBereich("mathematik").Note.NewToOldNoteMitSuffix(bundesland);
            slZeugnisZeugnis.G_BildendeKunst = zeugnis.GetBereich("bildendeKunst").Note.NewToOldNoteMitSuffix(bundesland);
            slZeugnisZeugnis.G_Musik = zeugnis.GetBereich("musik").Note.NewToOldNoteMitSuffix(bundesland);
            slZeugnisZeugnis.G_Sport = zeugnis.GetBereich("sport").Note.NewToOldNoteMitSuffix(bundesland);
            slZeugnisZeugnis.G_Schrift = zeugnis.GetBereich("schrift").Note.NewToOldNoteMitSuffix(bundesland);
            // The letters of the development report fields do not follow the order of the areas;
            // each field maps to the area named on its line.
            slZeugnisZeugnis.T_EntwicklungsberichtC = zeugnis.GetBereich("entwicklungSozialverhalten").Text.RemoveTags();
            slZeugnisZeugnis.T_EntwicklungsberichtB = zeugnis.GetBereich("entwicklungArbeitshaltung").Text.RemoveTags();
            slZeugnisZeugnis.T_EntwicklungsberichtA = zeugnis.GetBereich("entwicklungLernLeistungsentwicklung").Text.RemoveTags();
            slZeugnisZeugnis.T_EntwicklungsberichtD = zeugnis.GetBereich("entwicklungDenkvermoegen").Text.RemoveTags();
            slZeugnisZeugnis.T_EntwicklungsberichtE = zeugnis.GetBereich("entwicklungAusdrucksfaehigkeit").Text.RemoveTags();
            slZeugnisZeugnis.T_EntwicklungsberichtG = zeugnis.Content.EntwicklungZusammenfassung.RemoveTags();
            slZeugnisZeugnis.BS_Beschraenkung = zeugnis.Content.Beschraenkung.NewToOldBeschraenkungTyp();
            slZeugnisZeugnis.BS_BeschraenkungAnlage = zeugnis.Content.BeschraenkungAnlage.NewToOldBeschraenkungTyp();
            slZeugnisZeugnis.BS_BeschraenkungAnlageFreitext = zeugnis.Content.BeschraenkungAnlageFreitext.NewToOldBeschraenkungTyp();
            slZeugnisZeugnis.FontSizeFactor = zeugnis.Content.FontSizeFactor;
            slZeugnisZeugnis.AnlageFreitextAktiv = zeugnis.Content.AnlageFreitextAktiv;
            slZeugnisZeugnis.T_AnlageFreitext = zeugnis.Content.AnlageFreitext.RemoveTags();
            slZeugnisZeugnis.ErgaenzendeErlaeuterungenAktiv = zeugnis.Content.ErlaeuterungenAktiv;
            slZeugnisZeugnis.T_ErgaenzendeErlaeuterungen = zeugnis.Content.Erlaeuterungen.RemoveTags();
            slZeugnisZeugnis.T_Erziehungsberechtigte = zeugnis.Content.Erziehungsberechtigte.RemoveTags();
            slZeugnisZeugnis.T_Anschrift = zeugnis.Content.Anschrift.RemoveTags();
            slZeugnisZeugnis.T_Teilnehmer = zeugnis.Content.Teilnehmer.RemoveTags();
            slZeugnisZeugnis.T_Gespraechsinhalte = zeugnis.Content.Gespraechsinhalte.RemoveTags();
            slZeugnisZeugnis.T_Vereinbarungen = zeugnis.Content.Vereinbarungen.RemoveTags();
            slZeugnisZeugnis.T_WeitereBesprechungspunkte = zeugnis.Content.WeitereBesprechungspunkte.RemoveTags();
            slZeugnisZeugnis.T_GespraechGefuehrtVon = zeugnis.Content.GespraechGefuehrtVon;
            slZeugnisZeugnis.T_Foerderschullehrer = zeugnis.Content.Foerderschullehrer;
            slZeugnisZeugnis.T_GespraechEinladungAm = zeugnis.Content.GespraechEinladungAm;
            slZeugnisZeugnis.T_GespraechEinladungAnzahl = zeugnis.Content.GespraechEinladungAnzahl;
            slZeugnisZeugnis.T_VorgeseheneGespraechsinhalte = zeugnis.Content.VorgeseheneGespraechsinhalte.RemoveTags();
            slZeugnisZeugnis.T_Lernentwicklungsbericht = zeugnis.Content.Lernentwicklungsbericht.RemoveTags();
            slZeugnisZeugnis.T_SchriftlicheMitteilungHinweise = zeugnis.Content.SchriftlicheMitteilungHinweise.RemoveTags();

            // Sprachenportfolio
            slZeugnisZeugnis.T_BilingualerUnterricht = zeugnis.Content.Sprachenportfolio.NewToOldSLSprachenportfolioTyp();
            // The value "Leer" means no portfolio language. In that case the compulsory French
            // entry is suppressed.
            if (zeugnis.Content.Sprachenportfolio == "Leer")
            {
                slZeugnisZeugnis.SuppressPflichtFranz = true;
            }
                
            // In the old record, the state extension goes into benotung, not Extension.
            result.benotung = RenvodorXmlWriter.WriteExtension(slZeugnis);
        }

        // Rhineland-Palatinate report. Each subject is mapped the same way: grade, text, text and
        // grade visibility overrides, item grades, item texts, protocol text and protocol
        // visibility.
        if (bundesland == BundeslandType.RLP.Iso)
        {
            // RLP_Zeugnis
            var rpZeugnis = new RP_Zeugnis() { Data = new RLP_2_3_4Data()};
            RLP_2_3_4Data rLP_2_3_4Data  = rpZeugnis.Data;
            rLP_2_3_4Data.T_LernArbeitsverhalten = zeugnis.GetBereich("sozialLernArbeitsverhalten", "lernArbeitsverhalten").Text.RemoveTags();
            rLP_2_3_4Data.T_Sozialverhalten = zeugnis.GetBereich("sozialLernArbeitsverhalten", "sozialverhalten").Text.RemoveTags();
            rLP_2_3_4Data.T_LernArbeitsSozialverhalten = zeugnis.GetBereich("sozialLernArbeitsverhalten").Text.RemoveTags();
            rLP_2_3_4Data.G_LernArbeitsSozialverhalten_Note = zeugnis.GetBereich("sozialLernArbeitsverhalten").Note.NewToOldNoteMitSuffix(bundesland);
            rLP_2_3_4Data.T_LernArbeitsSozialverhalten_KP = zeugnis.GetBereich("sozialLernArbeitsverhalten").Items.SerializeKPItemBenotungen();
            rLP_2_3_4Data.T_LernArbeitsSozialverhaltenItemText = zeugnis.GetBereich("sozialLernArbeitsverhalten").Items.SerializeKPItemTexte();
            rLP_2_3_4Data.RE_Religion_Ethik_Titel = zeugnis.GetBereich("religion").Label.NewToOldReligionLabel();
            rLP_2_3_4Data.G_Religion_Ethik_Note = zeugnis.GetBereich("religion").Note.NewToOldNoteMitSuffix(bundesland);
            rLP_2_3_4Data.T_Religion_Ethik = zeugnis.GetBereich("religion").Text.RemoveTags();
            rLP_2_3_4Data.EN_VerbalOptionalTyp_Religion_Ethik_VOT = zeugnis.GetBereich("religion").IsVisibleOverrideText.NewToOldVot();
            rLP_2_3_4Data.EN_VerbalOptionalTyp_Religion_Ethik_NOT = zeugnis.GetBereich("religion").IsVisibleOverrideNote.NewToOldNot();
            rLP_2_3_4Data.T_Religion_Ethik_KP = zeugnis.GetBereich("religion").Items.SerializeKPItemBenotungen();
            rLP_2_3_4Data.T_Religion_EthikItemText = zeugnis.GetBereich("religion").Items.SerializeKPItemTexte();
            // Participation comes from the subject (GetFach), not from the area.
            rLP_2_3_4Data.EN_ReligionTeilnahmeTyp_Religion_Ethik_Teilnahme = zeugnis.GetFach("religion").TeilnahmeBereichKey.NewToOldReligionTeilnahmeTyp();
            rLP_2_3_4Data.T_Religion_Ethik_Protokoll = zeugnis.GetBereich("religion").Zusatztext.RemoveTags();
            rLP_2_3_4Data.Religion_Ethik_ProtokollHidden = zeugnis.GetBereich("religion").IsVisibleOverrideZusatztext.NewToOldProtokollHidden();
            rLP_2_3_4Data.G_Deutsch_Note = zeugnis.GetBereich("deutsch").Note.NewToOldNoteMitSuffix(bundesland);
            rLP_2_3_4Data.T_Deutsch = zeugnis.GetBereich("deutsch").Text.RemoveTags();
            rLP_2_3_4Data.T_Deutsch_Sprechen_Zuhoeren = zeugnis.GetBereich("deutsch","sprechenZuhoeren").Text.RemoveTags();
            rLP_2_3_4Data.T_Deutsch_Lesen_UmgangTxtMedien = zeugnis.GetBereich("deutsch","lesen").Text.RemoveTags();
            rLP_2_3_4Data.T_Deusch_Texte_Verfassen = zeugnis.GetBereich("deutsch","texteVerfassen").Text.RemoveTags();
            rLP_2_3_4Data.T_Deutsch_Richtig_Schreiben = zeugnis.GetBereich("deutsch","rechtschreiben").Text.RemoveTags();
            rLP_2_3_4Data.T_Deutsch_Sprache_Untersuchen = zeugnis.GetBereich("deutsch","spracheUntersuchen").Text.RemoveTags();
            rLP_2_3_4Data.EN_VerbalOptionalTyp_Deutsch_VOT = zeugnis.GetBereich("deutsch").IsVisibleOverrideText.NewToOldVot();
            rLP_2_3_4Data.EN_VerbalOptionalTyp_Deutsch_NOT = zeugnis.GetBereich("deutsch").IsVisibleOverrideNote.NewToOldNot();
            rLP_2_3_4Data.T_Deutsch_KP = zeugnis.GetBereich("deutsch").Items.SerializeKPItemBenotungen();
            rLP_2_3_4Data.T_DeutschItemText = zeugnis.GetBereich("deutsch").Items.SerializeKPItemTexte();
            rLP_2_3_4Data.T_Deutsch_Protokoll = zeugnis.GetBereich("deutsch").Zusatztext.RemoveTags();
            rLP_2_3_4Data.Deutsch_ProtokollHidden = zeugnis.GetBereich("deutsch").IsVisibleOverrideZusatztext.NewToOldProtokollHidden();
            rLP_2_3_4Data.T_Deutsch_Sachunterricht = zeugnis.GetBereich("deutschSachunterricht").Text.RemoveTags();
            rLP_2_3_4Data.G_Mathematik_Note = zeugnis.GetBereich("mathematik").Note.NewToOldNoteMitSuffix(bundesland);
            rLP_2_3_4Data.T_Mathematik = zeugnis.GetBereich("mathematik").Text.RemoveTags();
            rLP_2_3_4Data.T_Mathe_Geometrie = zeugnis.GetBereich("mathematik","geometrie").Text.RemoveTags();
            rLP_2_3_4Data.T_Mathe_Zahlen_Rechnen = zeugnis.GetBereich("mathematik","zahlenRechnen").Text.RemoveTags();
            rLP_2_3_4Data.T_Mathe_Sachrechnen_Groessen = zeugnis.GetBereich("mathematik","sachrechnenGroessen").Text.RemoveTags();
            rLP_2_3_4Data.EN_VerbalOptionalTyp_Mathematik_VOT = zeugnis.GetBereich("mathematik").IsVisibleOverrideText.NewToOldVot();
            rLP_2_3_4Data.EN_VerbalOptionalTyp_Mathematik_NOT = zeugnis.GetBereich("mathematik").IsVisibleOverrideNote.NewToOldNot();
            rLP_2_3_4Data.T_Mathematik_KP = zeugnis.GetBereich("mathematik").Items.SerializeKPItemBenotungen();
            rLP_2_3_4Data.T_MathematikItemText = zeugnis.GetBereich("mathematik").Items.SerializeKPItemTexte();
            rLP_2_3_4Data.T_Mathematik_Protokoll = zeugnis.GetBereich("mathematik").Zusatztext.RemoveTags();
            rLP_2_3_4Data.Mathematik_ProtokollHidden = zeugnis.GetBereich("mathematik").IsVisibleOverrideZusatztext.NewToOldProtokollHidden();
            rLP_2_3_4Data.G_Sachunterricht_Note = zeugnis.GetBereich("sachunterricht").Note.NewToOldNoteMitSuffix(bundesland);
            rLP_2_3_4Data.T_Sachunterricht = zeugnis.GetBereich("sachunterricht").Text.RemoveTags();
            rLP_2_3_4Data.EN_VerbalOptionalTyp_Sachunterricht_VOT = zeugnis.GetBereich("sachunterricht").IsVisibleOverrideText.NewToOldVot();
            rLP_2_3_4Data.EN_VerbalOptionalTyp_Sachunterricht_NOT = zeugnis.GetBereich("sachunterricht").IsVisibleOverrideNote.NewToOldNot();
            rLP_2_3_4Data.T_Sachunterricht_KP = zeugnis.GetBereich("sachunterricht").Items.SerializeKPItemBenotungen();
            rLP_2_3_4Data.T_SachunterrichtItemText = zeugnis.GetBereich("sachunterricht").Items.SerializeKPItemTexte();
            rLP_2_3_4Data.T_Sachunterricht_Protokoll = zeugnis.GetBereich("sachunterricht").Zusatztext.RemoveTags();
            rLP_2_3_4Data.Sachunterricht_ProtokollHidden = zeugnis.GetBereich("sachunterricht").IsVisibleOverrideZusatztext.NewToOldProtokollHidden();
            rLP_2_3_4Data.G_Musik_Note = zeugnis.GetBereich("musik").Note.NewToOldNoteMitSuffix(bundesland);
            rLP_2_3_4Data.T_Musik = zeugnis.GetBereich("musik").Text.RemoveTags();
            rLP_2_3_4Data.EN_VerbalOptionalTyp_Musik_VOT = zeugnis.GetBereich("musik").IsVisibleOverrideText.NewToOldVot();
            rLP_2_3_4Data.EN_VerbalOptionalTyp_Musik_NOT = zeugnis.GetBereich("musik").IsVisibleOverrideNote.NewToOldNot();
            rLP_2_3_4Data.T_Musik_KP = zeugnis.GetBereich("musik").Items.SerializeKPItemBenotungen();
            rLP_2_3_4Data.T_MusikItemText = zeugnis.GetBereich("musik").Items.SerializeKPItemTexte();
            rLP_2_3_4Data.T_Musik_Protokoll = zeugnis.GetBereich("musik").Zusatztext.RemoveTags();
            rLP_2_3_4Data.Musik_ProtokollHidden = zeugnis.GetBereich("musik").IsVisibleOverrideZusatztext.NewToOldProtokollHidden();
            rLP_2_3_4Data.G_Sport_Note = zeugnis.GetBereich("sport").Note.NewToOldNoteMitSuffix(bundesland);
            rLP_2_3_4Data.T_Sport = zeugnis.GetBereich("sport").Text.RemoveTags();
            rLP_2_3_4Data.EN_VerbalOptionalTyp_Sport_VOT = zeugnis.GetBereich("sport").IsVisibleOverrideText.NewToOldVot();
            rLP_2_3_4Data.EN_VerbalOptionalTyp_Sport_NOT = zeugnis.GetBereich("sport").IsVisibleOverrideNote.NewToOldNot();
            rLP_2_3_4Data.T_Sport_KP = zeugnis.GetBereich("sport").Items.SerializeKPItemBenotungen();
            rLP_2_3_4Data.T_SportItemText = zeugnis.GetBereich("sport").Items.SerializeKPItemTexte();
            rLP_2_3_4Data.T_Sport_Protokoll = zeugnis.GetBereich("sport").Zusatztext.RemoveTags();
            rLP_2_3_4Data.Sport_ProtokollHidden = zeugnis.GetBereich("sport").IsVisibleOverrideZusatztext.NewToOldProtokollHidden();
            rLP_2_3_4Data.G_BK_Textiles_Werken_Note = zeugnis.GetBereich("bildendeKunst").Note.NewToOldNoteMitSuffix(bundesland);
            rLP_2_3_4Data.T_BK_Textiles_Werken = zeugnis.GetBereich("bildendeKunst").Text.RemoveTags();
            rLP_2_3_4Data.EN_VerbalOptionalTyp_BK_Textiles_Werken_VOT = zeugnis.GetBereich("bildendeKunst").IsVisibleOverrideText.NewToOldVot();
            rLP_2_3_4Data.EN_VerbalOptionalTyp_BK_Textiles_Werken_NOT = zeugnis.GetBereich("bildendeKunst").IsVisibleOverrideNote.NewToOldNot();
            rLP_2_3_4Data.T_BK_Textiles_Werken_KP = zeugnis.GetBereich("bildendeKunst").Items.SerializeKPItemBenotungen();
            rLP_2_3_4Data.T_BK_Textiles_WerkenItemText = zeugnis.GetBereich("bildendeKunst").Items.SerializeKPItemTexte();
            rLP_2_3_4Data.T_BK_Textiles_Werken_Protokoll = zeugnis.GetBereich("bildendeKunst").Zusatztext.RemoveTags();
            rLP_2_3_4Data.BK_Textiles_Werken_ProtokollHidden  = zeugnis.GetBereich("bildendeKunst").IsVisibleOverrideZusatztext.NewToOldProtokollHidden();
            rLP_2_3_4Data.T_Musik_Sport_BK_Tex_Werk = zeugnis.GetBereich("musikSportBildendeKunst").Text.RemoveTags();
            rLP_2_3_4Data.G_Schrift_Note = zeugnis.GetBereich("schrift").Note.NewToOldNoteMitSuffix(bundesland);
            rLP_2_3_4Data.T_Schrift = zeugnis.GetBereich("schrift").Text.RemoveTags();
            // Unlike the other subjects, the handwriting protocol visibility uses the variant that
            // defaults to true.
            rLP_2_3_4Data.Schrift_ProtokollHidden = zeugnis.GetBereich("schrift").IsVisibleOverrideZusatztext.NewToOldProtokollHiddenDefaultTrue();
            // With no override set, the heritage language counts as not taught.
            rLP_2_3_4Data.Herkunftssprache_Unterrichtet = zeugnis.GetBereich("herkunftssprache").IsVisibleOverride ?? false;
            rLP_2_3_4Data.T_Herkunftssprache_Bezeichnung = zeugnis.GetBereich("herkunftssprache").Label;
            rLP_2_3_4Data.G_Herkunftssprache_Note = zeugnis.GetBereich("herkunftssprache").Note.NewToOldNoteMitSuffix(bundesland);
            rLP_2_3_4Data.T_Herkunftssprache = zeugnis.GetBereich("herkunftssprache").Text.RemoveTags();
            rLP_2_3_4Data.EN_VerbalOptionalTyp_Herkunftssprache_VOT = zeugnis.GetBereich("herkunftssprache").IsVisibleOverrideText.NewToOldVot();
            rLP_2_3_4Data.EN_VerbalOptionalTyp_Herkunftssprache_NOT = zeugnis.GetBereich("herkunftssprache").IsVisibleOverrideNote.NewToOldNot();
            rLP_2_3_4Data.T_Herkunftssprache_KP = zeugnis.GetBereich("herkunftssprache").Items.SerializeKPItemBenotungen();
            rLP_2_3_4Data.T_HerkunftsspracheItemText = zeugnis.GetBereich("herkunftssprache").Items.SerializeKPItemTexte();
            rLP_2_3_4Data.EN_HerkunftsspracheTeilnahmeTyp_Herkunftssprache_Teilnahme = zeugnis.GetFach("herkunftssprache").TeilnahmeBereichKey.NewToOldHerkunftsspracheTeilnahmeTyp();
            rLP_2_3_4Data.T_Herkunftssprache_Protokoll = zeugnis.GetBereich("herkunftssprache").Zusatztext.RemoveTags();
            rLP_2_3_4Data.Herkunftssprache_ProtokollHidden  = zeugnis.GetBereich("herkunftssprache").IsVisibleOverrideZusatztext.NewToOldProtokollHidden();
            rLP_2_3_4Data.Herkunftssprache2_Unterrichtet = zeugnis.GetBereich("herkunftssprache2").IsVisibleOverride;
            rLP_2_3_4Data.T_Herkunftssprache2_Bezeichnung = zeugnis.GetBereich("herkunftssprache2").Label;
            rLP_2_3_4Data.G_Herkunftssprache2_Note = zeugnis.GetBereich("herkunftssprache2").Note.NewToOldNoteMitSuffix(bundesland);
            rLP_2_3_4Data.T_Herkunftssprache2 = zeugnis.GetBereich("herkunftssprache2").Text.RemoveTags();
            rLP_2_3_4Data.EN_VerbalOptionalTyp_Herkunftssprache2_VOT = zeugnis.GetBereich("herkunftssprache2").IsVisibleOverrideText.NewToOldVot();
            rLP_2_3_4Data.EN_VerbalOptionalTyp_Herkunftssprache2_NOT = zeugnis.GetBereich("herkunftssprache2").IsVisibleOverrideNote.NewToOldNot();
            rLP_2_3_4Data.T_Herkunftssprache2_KP = zeugnis.GetBereich("herkunftssprache2").Items.SerializeKPItemBenotungen();
            rLP_2_3_4Data.T_Herkunftssprache2ItemText = zeugnis.GetBereich("herkunftssprache2").Items.SerializeKPItemTexte();
            rLP_2_3_4Data.EN_HerkunftsspracheTeilnahmeTyp_Herkunftssprache2_Teilnahme = zeugnis.GetFach("herkunftssprache2").TeilnahmeBereichKey.NewToOldHerkunftsspracheTeilnahmeTyp();
            rLP_2_3_4Data.T_Herkunftssprache2_Protokoll = zeugnis.GetBereich("herkunftssprache2").Zusatztext.RemoveTags();
            rLP_2_3_4Data.Herkunftssprache2_ProtokollHidden  = zeugnis.GetBereich("herkunftssprache2").IsVisibleOverrideZusatztext.NewToOldProtokollHidden();
            rLP_2_3_4Data.T_Bemerkungen = zeugnis.Content.Bemerkungen.RemoveTags();
            rLP_2_3_4Data.AT_AnlageTyp = zeugnis.Content.AnlageTyp.NewToOldAnlageTyp();
            rLP_2_3_4Data.SS_Sprachenportfolio = zeugnis.Content.Sprachenportfolio.NewToOldRPSprachenportfolioTyp();
            rLP_2_3_4Data.T_BeteiligtePersonen = zeugnis.Content.BeteiligtePersonen.RemoveTags();
            rLP_2_3_4Data.BeteiligtePersonen_ProtokollHidden = zeugnis.Content.BeteiligtePersonenVisibleOverride.NewToOldProtokollHidden();
            rLP_2_3_4Data.T_Protokolltext = zeugnis.Content.Protokolltext.RemoveTags();
            rLP_2_3_4Data.T_Ziel = zeugnis.Content.Ziel.RemoveTags();
            rLP_2_3_4Data.EmpfehlungRealIGS = zeugnis.Content.EmpfehlungRealschule;
            rLP_2_3_4Data.EmpfehlungGymnasium = zeugnis.Content.EmpfehlungGymnasium;
            rLP_2_3_4Data.ProtokollDatum = zeugnis.Content.Protokolldatum.StringToDate();
            rLP_2_3_4Data.EN_GespraechSatzTyp_GespraechSatzTyp = zeugnis.Content.GespraechsatzTyp.NewToOldGespraechsatzTyp();
            rLP_2_3_4Data.EN_SPSTyp_SPSTyp = zeugnis.Content.SpsTyp.NewToOldSpsTyp();
            // These flags write only true; false and null become null.
            rLP_2_3_4Data.UseKPProtokoll = zeugnis.Content.UseKPProtokoll == true ? true : null;
            rLP_2_3_4Data.AbgangUebergangsfrist = zeugnis.Content.AbgangUebergangsfrist == true ? true : null;
            rLP_2_3_4Data.T_KlassenbezeichnungUebergangsfrist = zeugnis.Content.KlassenbezeichnungUebergangsfrist;
            rLP_2_3_4Data.FontSizeFactor = zeugnis.Content.FontSizeFactor;
            rLP_2_3_4Data.T_AbgangszeugnisTyp = zeugnis.Content.AbgangszeugnisTyp.NewToOldAbgangszeugnisTyp();
            rLP_2_3_4Data.T_RLP_Sprachenportfolio = zeugnis.Content.SprachenportfolioSprache.NewToOldRPSprachenportfolioSprache();
            rLP_2_3_4Data.T_SPSTyp_Frei_Text = zeugnis.Content.SpsText;
            // The student signature visibility also uses the variant that defaults to true.
            rLP_2_3_4Data.Unterschrift_Schueler_ProtokollHidden = zeugnis.Content.UnterschriftSchuelerVisibleOverride.NewToOldProtokollHiddenDefaultTrue();
            rLP_2_3_4Data.FontSizeFactor_Protokoll = zeugnis.Content.FontSizeFactorProtokoll;
            rLP_2_3_4Data.Ausnahme_Verbal = zeugnis.Content.AusnahmeVerbal == true ? true : null;

            result.benotung = RenvodorXmlWriter.WriteExtension(rpZeugnis);
        }

        // Hessen report. The German sub-areas each carry text, item grades, item texts and a
        // verbal option.
        if (bundesland == BundeslandType.Hessen.Iso)
        {

            var heZeugnis = new HE_Zeugnis() { Data = new HE_2Bis4HEZeugnis2Bis4() };
            HE_2Bis4HEZeugnis2Bis4 he_2Bis4HEZeugnis2Bis4 = heZeugnis.Data;
            he_2Bis4HEZeugnis2Bis4.T_Verbalbeurteilung = zeugnis.GetBereich("allgemeineBeurteilung").Text.RemoveTags();
            he_2Bis4HEZeugnis2Bis4.T_AVHSVH = zeugnis.GetBereich("sozialLernArbeitsverhalten").Text.RemoveTags();
            he_2Bis4HEZeugnis2Bis4.HG_Arbeitsverhalten = zeugnis.GetBereich("sozialLernArbeitsverhalten","lernArbeitsverhalten").Note.NewToOldKopfnoteMitSuffix();
            he_2Bis4HEZeugnis2Bis4.T_ArbeitsverhaltenText = zeugnis.GetBereich("sozialLernArbeitsverhalten","lernArbeitsverhalten").Text.RemoveTags();
            he_2Bis4HEZeugnis2Bis4.HG_Sozialverhalten = zeugnis.GetBereich("sozialLernArbeitsverhalten","sozialverhalten").Note.NewToOldKopfnoteMitSuffix();
            he_2Bis4HEZeugnis2Bis4.T_SozialverhaltenText = zeugnis.GetBereich("sozialLernArbeitsverhalten","sozialverhalten").Text.RemoveTags();
            he_2Bis4HEZeugnis2Bis4.T_AVHSVH_KP = zeugnis.GetBereich("sozialLernArbeitsverhalten").Items.SerializeKPItemBenotungen();
            he_2Bis4HEZeugnis2Bis4.T_AVHSVHItemText = zeugnis.GetBereich("sozialLernArbeitsverhalten").Items.SerializeKPItemTexte();
            // With no override set, the attachment for the behaviour items is not shown.
            he_2Bis4HEZeugnis2Bis4.AVHSVH_AnlageShown = zeugnis.GetBereich("sozialLernArbeitsverhalten").IsVisibleOverrideItems ?? false;
            he_2Bis4HEZeugnis2Bis4.RE_ReligionEthik = zeugnis.GetBereich("religion").Label.NewToOldHEReligionLabel();
            he_2Bis4HEZeugnis2Bis4.G_Religion = zeugnis.GetBereich("religion").Note.NewToOldNoteMitSuffix(bundesland);
            he_2Bis4HEZeugnis2Bis4.T_ReligionText = zeugnis.GetBereich("religion").Text.RemoveTags();
            he_2Bis4HEZeugnis2Bis4.G_Deutsch = zeugnis.GetBereich("deutsch").Note.NewToOldNoteMitSuffix(bundesland);
            he_2Bis4HEZeugnis2Bis4.T_DeutschText = zeugnis.GetBereich("deutsch").Text.RemoveTags();
            he_2Bis4HEZeugnis2Bis4.T_Deutsch_Sprechen_Zuhoeren = zeugnis.GetBereich("deutsch", "sprechenZuhoeren").Text.RemoveTags();
            he_2Bis4HEZeugnis2Bis4.T_Deutsch_Sprechen_Zuhoeren_KP = zeugnis.GetBereich("deutsch", "sprechenZuhoeren").Items.SerializeKPItemBenotungen();
            he_2Bis4HEZeugnis2Bis4.T_Deutsch_Sprechen_ZuhoerenItemText
                = zeugnis.GetBereich("deutsch", "sprechenZuhoeren").Items.SerializeKPItemTexte();
            he_2Bis4HEZeugnis2Bis4.Deutsch_Sprechen_Zuhoeren_VerbalOpt =
                zeugnis.GetBereich("deutsch", "sprechenZuhoeren").IsVisibleOverrideText.NewToOldHEVerbalOpt();
            he_2Bis4HEZeugnis2Bis4.T_Deusch_Texte_Verfassen = zeugnis.GetBereich("deutsch","texteVerfassen").Text.RemoveTags();
            he_2Bis4HEZeugnis2Bis4.T_Deusch_Texte_Verfassen_KP = zeugnis.GetBereich("deutsch","texteVerfassen").Items.SerializeKPItemBenotungen();
            he_2Bis4HEZeugnis2Bis4.T_Deusch_Texte_VerfassenItemText = zeugnis.GetBereich("deutsch","texteVerfassen").Items.SerializeKPItemTexte();
            he_2Bis4HEZeugnis2Bis4.Deusch_Texte_Verfassen_VerbalOpt = zeugnis.GetBereich("deutsch","texteVerfassen").IsVisibleOverrideText.NewToOldHEVerbalOpt();
            he_2Bis4HEZeugnis2Bis4.T_Deutsch_Lesen_UmgangTxtMedien = zeugnis.GetBereich("deutsch","lesen").Text.RemoveTags();
            he_2Bis4HEZeugnis2Bis4.T_Deutsch_Lesen_UmgangTxtMedien_KP = zeugnis.GetBereich("deutsch","lesen").Items.SerializeKPItemBenotungen();
            he_2Bis4HEZeugnis2Bis4.T_Deutsch_Lesen_UmgangTxtMedienItemText = zeugnis.GetBereich("deutsch","lesen").Items.SerializeKPItemTexte();
            he_2Bis4HEZeugnis2Bis4.Deutsch_Lesen_UmgangTxtMedien_VerbalOpt = zeugnis.GetBereich("deutsch","lesen").IsVisibleOverrideText.NewToOldHEVerbalOpt();
            he_2Bis4HEZeugnis2Bis4.T_Deutsch_Sprache_Untersuchen = zeugnis.GetBereich("deutsch","spracheUntersuchen").Text.RemoveTags();
            he_2Bis4HEZeugnis2Bis4.T_Deutsch_Sprache_Untersuchen_KP = zeugnis.GetBereich("deutsch","spracheUntersuchen").Items.SerializeKPItemBenotungen();
            he_2Bis4HEZeugnis2Bis4.T_Deutsch_Sprache_UntersuchenItemText = zeugnis.GetBereich("deutsch","spracheUntersuchen").Items.SerializeKPItemTexte();
            he_2Bis4HEZeugnis2Bis4.Deutsch_Sprache_Untersuchen_VerbalOpt = zeugnis.GetBereich("deutsch","spracheUntersuchen").IsVisibleOverrideText.NewToOldHEVerbalOpt();
            he_2Bis4HEZeugnis2Bis4.G_Sachunterricht = zeugnis.GetBereich("sachunterricht").Note.NewToOldNoteMitSuffix(bundesland);
            he_2Bis4HEZeugnis2Bis4.T_SachunterrichtText = zeugnis.GetBereich("sachunterricht").Text.RemoveTags();
            he_2Bis4HEZeugnis2Bis4.G_Mathematik = zeugnis.GetBereich("mathematik").Note.NewToOldNoteMitSuffix(bundesland);
            he_2Bis4HEZeugnis2Bis4.T_MathematikText = zeugnis.GetBereich("mathematik").Text.RemoveTags();
            he_2Bis4HEZeugnis2Bis4.G_KuWeGe = zeugnis.GetBereich("bildendeKunst").Note.NewToOldNoteMitSuffix(bundesland);
            he_2Bis4HEZeugnis2Bis4.T_KunstText = zeugnis.GetBereich("bildendeKunst").Text.RemoveTags();
            he_2Bis4HEZeugnis2Bis4.G_Musik = zeugnis.GetBereich("musik").Note.NewToOldNoteMitSuffix(bundesland);
            he_2Bis4HEZeugnis2Bis4.T_MusikText = zeugnis.GetBereich("musik").Text.RemoveTags();
            he_2Bis4HEZeugnis2Bis4.T_SportTyp = zeugnis.GetBereich("sport").Label.NewToOldHESportLabel();
            he_2Bis4HEZeugnis2Bis4.G_Sport = zeugnis.GetBereich("sport").Note.NewToOldNoteMitSuffix(bundesland);
            he_2Bis4HEZeugnis2Bis4.T_SportText = zeugnis.GetBereich("sport").Text.RemoveTags();
            he_2Bis4HEZeugnis2Bis4.T_FremdspracheBezeichnung = zeugnis.GetBereich("fremdsprache").Label;
            he_2Bis4HEZeugnis2Bis4.G_Fremdsprache = zeugnis.GetBereich("fremdsprache").Note.NewToOldNoteMitSuffix(bundesland);
            he_2Bis4HEZeugnis2Bis4.T_EinfFremdspracheText = zeugnis.GetBereich("fremdsprache").Text.RemoveTags();
            he_2Bis4HEZeugnis2Bis4.T_Herkunftssprachbezeichnung = zeugnis.GetBereich("herkunftssprache").Label;
            he_2Bis4HEZeugnis2Bis4.G_Herkunftssprache = zeugnis.GetBereich("herkunftssprache").Note.NewToOldNoteMitSuffix(bundesland);
            he_2Bis4HEZeugnis2Bis4.T_KursHerkunftsspracheText = zeugnis.GetBereich("herkunftssprache").Text.RemoveTags();
            // Elective lessons are hidden only when the heritage language override is explicitly
            // false. When it is null, they stay shown.
            he_2Bis4HEZeugnis2Bis4.Wahlunterricht_Hidden = (zeugnis.GetBereich("herkunftssprache").IsVisibleOverride == false);
            he_2Bis4HEZeugnis2Bis4.T_KursFörderSprachkompetenzText = zeugnis.GetBereich("sprachkompetenz").Text.RemoveTags();
            // Intensive-class subjects are stored as a JSON list of subject and grade pairs, one
            // per area with this key. An empty result gives "[]".
            he_2Bis4HEZeugnis2Bis4.T_IK_Regelunterricht = JsonConvert.SerializeObject(zeugnis.GetBereiche("regelfach").Select(b => new HEFachNote() {Fach = b.Label, Note = b.Note.NewToOldNoteMitSuffix(bundesland)}).ToList());
            he_2Bis4HEZeugnis2Bis4.T_IK_FreiwilligerUnterricht = JsonConvert.SerializeObject(zeugnis.GetBereiche("freiwilligesFach").Select(b => new HEFachNote() {Fach = b.Label, Note = b.Note.NewToOldNoteMitSuffix(bundesland)}).ToList());
            he_2Bis4HEZeugnis2Bis4.G_IK_Hoeren = zeugnis.GetBereich("deutschIntensiv","zuhoeren").Note.NewToOldNoteMitSuffix(bundesland);
            he_2Bis4HEZeugnis2Bis4.G_IK_Lesen = zeugnis.GetBereich("deutschIntensiv","lesen").Note.NewToOldNoteMitSuffix(bundesland);
            he_2Bis4HEZeugnis2Bis4.G_IK_Sprechen = zeugnis.GetBereich("deutschIntensiv","sprechen").Note.NewToOldNoteMitSuffix(bundesland);
            he_2Bis4HEZeugnis2Bis4.G_IK_Schreiben = zeugnis.GetBereich("deutschIntensiv","texteVerfassen").Note.NewToOldNoteMitSuffix(bundesland);
            he_2Bis4HEZeugnis2Bis4.BS_Beschraenkung = zeugnis.Content.Beschraenkung.NewToOldBeschraenkungTyp();
            he_2Bis4HEZeugnis2Bis4.BS_BeschraenkungAnlage = zeugnis.Content.BeschraenkungAnlage.NewToOldBeschraenkungTyp();
            he_2Bis4HEZeugnis2Bis4.FontSizeFactor = zeugnis.Content.FontSizeFactor;
            he_2Bis4HEZeugnis2Bis4.FontSizeFactorAnlage = zeugnis.Content.FontSizeFactorAnlage;
            he_2Bis4HEZeugnis2Bis4.T_Bemerkungen = zeugnis.Content.Bemerkungen.RemoveTags();
            he_2Bis4HEZeugnis2Bis4.T_Teilgenommen = zeugnis.Content.Teilgenommen;
            // The behaviour type comes from the whole area, not from one of its fields.
            he_2Bis4HEZeugnis2Bis4.EN_AVSVTyp_AVSVTyp = zeugnis.GetBereich("sozialLernArbeitsverhalten").NewToOldHESlaTyp();
            // One new attachment type maps to two old fields: the attachment type and the form
            // type.
            var heAnlageTyp = zeugnis.Content.AnlageTyp.NewToOldHEAnlageTyp();
            he_2Bis4HEZeugnis2Bis4.NAT_AnlageTyp = heAnlageTyp.Item1;
            he_2Bis4HEZeugnis2Bis4.EN_AnlageFormulartyp_AnlageFormulartyp = heAnlageTyp.Item2;
            he_2Bis4HEZeugnis2Bis4.T_AnlageFreierText = zeugnis.Content.AnlageFreitext.RemoveTags();
            he_2Bis4HEZeugnis2Bis4.T_BemerkungDeutschAnlage = zeugnis.Content.BemerkungDeutschAnlage.RemoveTags();
            he_2Bis4HEZeugnis2Bis4.T_BemerkungAsvAnlage = zeugnis.Content.BemerkungAsvAnlage.RemoveTags();
            he_2Bis4HEZeugnis2Bis4.T_SchulbesuchsjahrText = zeugnis.Content.SchulbesuchsjahrText;
            he_2Bis4HEZeugnis2Bis4.EN_KlasseLerngruppe_KlasseLerngruppe = zeugnis.Content.KlasseLerngruppe;
            // Only sets the flag for the exact type "Intensiv". For other types the field keeps
            // its default.
            if (zeugnis.Content.SchuelerTyp == "Intensiv")
            {
                he_2Bis4HEZeugnis2Bis4.Intensivklasse = true;
            }
            he_2Bis4HEZeugnis2Bis4.IK_Von = zeugnis.Content.IntensivklasseVon.StringToDate();
            he_2Bis4HEZeugnis2Bis4.IK_Bis = zeugnis.Content.IntensivklasseBis.StringToDate();
            he_2Bis4HEZeugnis2Bis4.EN_IntensivKlasseKurs_IntensivKlasseKurs = zeugnis.Content.IntensivklasseTyp;
            he_2Bis4HEZeugnis2Bis4.T_KlassenstufeFlex = zeugnis.Content.KlassenstufeFlex;

            result.benotung = RenvodorXmlWriter.WriteExtension(heZeugnis);
        }
            
        // Lower Saxony report. The heritage language field receives the area's label, not its
        // text.
        if (bundesland == BundeslandType.NDS.Iso) // Niedersachsen
        {
            // NI_Zeugnis
            var niZeugnis = new NI_Zeugnis() { Data = new NDS_3_4Data()};
            NDS_3_4Data nDS_3_4Data = niZeugnis.Data;
            nDS_3_4Data.T_Arbeitsverhalten = zeugnis.GetBereich("sozialLernArbeitsverhalten","lernArbeitsverhalten").Text.RemoveTags();
            nDS_3_4Data.T_Sozialverhalten = zeugnis.GetBereich("sozialLernArbeitsverhalten","sozialverhalten").Text.RemoveTags();
            nDS_3_4Data.G_Deutsch_Note = zeugnis.GetBereich("deutsch").Note.NewToOldNoteMitSuffix(bundesland);
            nDS_3_4Data.T_Deutsch = zeugnis.GetBereich("deutsch").Text.RemoveTags();
            nDS_3_4Data.T_Deutsch_Lesen_Texte_Umgehen = zeugnis.GetBereich("deutsch","lesen").Text.RemoveTags();
            nDS_3_4Data.T_Deutsch_Schreiben_Texte_Verfassen = zeugnis.GetBereich("deutsch","texteVerfassen").Text.RemoveTags();
            nDS_3_4Data.T_Deutsch_Sprechen_Zuhoeren = zeugnis.GetBereich("deutsch","sprechenZuhoeren").Text.RemoveTags();
            nDS_3_4Data.G_Mathematik_Note = zeugnis.GetBereich("mathematik").Note.NewToOldNoteMitSuffix(bundesland);
            nDS_3_4Data.T_Mathematik = zeugnis.GetBereich("mathematik").Text.RemoveTags();
            nDS_3_4Data.T_Mathe_Zahlen_Operationen = zeugnis.GetBereich("mathematik","zahlenOperationen").Text.RemoveTags();
            nDS_3_4Data.T_Mathe_Groessen_Messen = zeugnis.GetBereich("mathematik","groessenMessen").Text.RemoveTags();
            nDS_3_4Data.T_Mathe_Raum_Form = zeugnis.GetBereich("mathematik","raumForm").Text.RemoveTags();
            nDS_3_4Data.G_Fremdsprache_Note = zeugnis.GetBereich("fremdsprache").Note.NewToOldNoteMitSuffix(bundesland);
            nDS_3_4Data.T_Fremdsprache_Kommunikative_Fertigkeiten = zeugnis.GetBereich("fremdsprache","kommunikativeFertigkeiten").Text.RemoveTags();
            nDS_3_4Data.T_Fremdsprache_Verfuegung_Sprachliche_Mittel = zeugnis.GetBereich("fremdsprache","verfuegungSprachlicheMittel").Text.RemoveTags();
            nDS_3_4Data.T_Fremdsprache_Interkulturelle_Kompetenzen = zeugnis.GetBereich("fremdsprache","interkulturelleKompetenzen").Text.RemoveTags();
            nDS_3_4Data.T_Fremdsprache_Methodenkompetenzen = zeugnis.GetBereich("fremdsprache","methodenkompetenzen").Text.RemoveTags();
            nDS_3_4Data.G_Sachunterricht_Note = zeugnis.GetBereich("sachunterricht").Note.NewToOldNoteMitSuffix(bundesland);
            nDS_3_4Data.T_Sachunterricht = zeugnis.GetBereich("sachunterricht").Text.RemoveTags();
            nDS_3_4Data.T_Sachunterricht_Zeit_Geschichte = zeugnis.GetBereich("sachunterricht","zeitGeschichte").Text.RemoveTags();
            nDS_3_4Data.T_Sachunterricht_Gesellschaft_Politik = zeugnis.GetBereich("sachunterricht","gesellschaftPolitik").Text.RemoveTags();
            nDS_3_4Data.T_Sachunterricht_Raum = zeugnis.GetBereich("sachunterricht","raum").Text.RemoveTags();
            nDS_3_4Data.T_Sachunterricht_Natur = zeugnis.GetBereich("sachunterricht","natur").Text.RemoveTags();
            nDS_3_4Data.T_Sachunterricht_Technik = zeugnis.GetBereich("sachunterricht","technik").Text.RemoveTags();
            nDS_3_4Data.G_Religion_Note = zeugnis.GetBereich("religion").Note.NewToOldNoteMitSuffix(bundesland);
            nDS_3_4Data.T_Religion = zeugnis.GetBereich("religion").Text.RemoveTags();
            nDS_3_4Data.G_Musik_Note = zeugnis.GetBereich("musik").Note.NewToOldNoteMitSuffix(bundesland);
            nDS_3_4Data.T_Musik = zeugnis.GetBereich("musik").Text.RemoveTags();
            nDS_3_4Data.G_Kunst_Note = zeugnis.GetBereich("bildendeKunst").Note.NewToOldNoteMitSuffix(bundesland);
            nDS_3_4Data.T_Kunst = zeugnis.GetBereich("bildendeKunst").Text.RemoveTags();
            nDS_3_4Data.G_Werken_Note = zeugnis.GetBereich("werken").Note.NewToOldNoteMitSuffix(bundesland);
            nDS_3_4Data.T_Werken = zeugnis.GetBereich("werken").Text.RemoveTags();
            nDS_3_4Data.G_Gestalten_Note = zeugnis.GetBereich("gestalten").Note.NewToOldNoteMitSuffix(bundesland);
            nDS_3_4Data.T_Gestalten = zeugnis.GetBereich("gestalten").Text.RemoveTags();
            nDS_3_4Data.G_Sport_Note = zeugnis.GetBereich("sport").Note.NewToOldNoteMitSuffix(bundesland);
            nDS_3_4Data.T_Sport = zeugnis.GetBereich("sport").Text.RemoveTags();
            nDS_3_4Data.G_Herkunftssprache_Note = zeugnis.GetBereich("herkunftssprache").Note.NewToOldNoteMitSuffix(bundesland);
            nDS_3_4Data.T_Herkunftssprache = zeugnis.GetBereich("herkunftssprache").Label;
            nDS_3_4Data.T_WerteNormen = zeugnis.GetBereich("werteNormen").Text.RemoveTags();
            nDS_3_4Data.T_Lernstand_Deutsch_HoerSehverstehen = zeugnis.GetBereich("lernstandDeutsch","hoerverstehen").Text.RemoveTags();
            nDS_3_4Data.T_Lernstand_Deutsch_Leseverstehen = zeugnis.GetBereich("lernstandDeutsch","lesen").Text.RemoveTags();
            nDS_3_4Data.T_Lernstand_Deutsch_Schreiben = zeugnis.GetBereich("lernstandDeutsch","texteVerfassen").Text.RemoveTags();
            nDS_3_4Data.T_Lernstand_Deutsch_Muendlich = zeugnis.GetBereich("lernstandDeutsch","muendlich").Text.RemoveTags();
            // The plain English level field is filled from the listening sub-area.
            nDS_3_4Data.T_Lernstand_Englisch = zeugnis.GetBereich("lernstandEnglisch","hoerverstehen").Text.RemoveTags();
            nDS_3_4Data.T_Lernstand_Englisch_Sprechen = zeugnis.GetBereich("lernstandEnglisch","sprechenZuhoeren").Text.RemoveTags();
            nDS_3_4Data.T_Lernstand_Englisch_Leseverstehen = zeugnis.GetBereich("lernstandEnglisch","lesen").Text.RemoveTags();
            nDS_3_4Data.T_Lernstand_Englisch_Schreiben = zeugnis.GetBereich("lernstandEnglisch","texteVerfassen").Text.RemoveTags();
            nDS_3_4Data.T_Lernstand_Englisch_Sprachmittlung = zeugnis.GetBereich("lernstandEnglisch","sprachermittlung").Text.RemoveTags();
            nDS_3_4Data.T_Lernstand_Mathematik = zeugnis.GetBereich("lernstandMathematik").Text.RemoveTags();
            nDS_3_4Data.T_Lernstand_WeitereFaecher = zeugnis.GetBereich("lernstandWeitereFaecher").Text.RemoveTags();
            nDS_3_4Data.T_Lernstand_Mehrsprachigkeit = zeugnis.GetBereich("lernstandMehrsprachigkeit").Text.RemoveTags();
            nDS_3_4Data.T_Lernstand_Methodenkompetenzen = zeugnis.GetBereich("lernstandMethodenkompetenzen").Text.RemoveTags();
            nDS_3_4Data.T_Freier_Text = zeugnis.GetBereich("bericht").Text.RemoveTags();
            // Subject texts are stored as a JSON list of subject and text pairs, with tags
            // stripped from each text.
            nDS_3_4Data.T_Fachtexte = JsonConvert.SerializeObject(zeugnis.GetBereiche("lernFach").Select(b => new NIFachText() {Fach = b.Label, Text = b.Text.RemoveTags()}).ToList());
            // True only when the type is exactly "Bericht" (a case-sensitive match). Any other
            // value, including null, gives false.
            nDS_3_4Data.Berichtszeugnis = (zeugnis.Content.NormalTyp == "Bericht" ? true : false);
            nDS_3_4Data.T_Lern_Typ = zeugnis.Content.LernTyp;
            nDS_3_4Data.T_Geistig_Typ = zeugnis.Content.GeistigTyp;
            nDS_3_4Data.T_Arbeitsgemeinschaften = zeugnis.Content.Arbeitsgemeinschaften.RemoveTags();
            nDS_3_4Data.T_Interessen = zeugnis.Content.Interessen.RemoveTags();
            nDS_3_4Data.T_Bemerkungen = zeugnis.Content.Bemerkungen.RemoveTags();
            nDS_3_4Data.T_AbgDatum = zeugnis.Content.Abgangsdatum;
            nDS_3_4Data.T_AbgSchuljahr = zeugnis.Content.Abgangsschuljahr;
            nDS_3_4Data.Lernstandsbeschreibung = zeugnis.Content.AnlageLernstandAktiv;
            nDS_3_4Data.FontSizeFactor = zeugnis.Content.FontSizeFactor;
            nDS_3_4Data.Lernstand_FontSizeFactor = zeugnis.Content.FontSizeFactorLernstand;
            nDS_3_4Data.T_Lernstand_Empfehlungen = zeugnis.Content.LernstandEmpfehlungen.RemoveTags();
            nDS_3_4Data.T_Lernstand_SprachfoerderAm = zeugnis.Content.LernstandSprachfoerderAm;
            nDS_3_4Data.T_Lernstand_Sprachfoerderart = zeugnis.Content.LernstandSprachfoerderart;
            nDS_3_4Data.T_Lernstand_AufnahmeAm = zeugnis.Content.LernstandAufnahmeAm;
            nDS_3_4Data.T_Bezeichnung_PaedagogischerMitarbeiter = zeugnis.Content.BezeichnungPaedagogischerMitarbeiter;

            result.benotung = RenvodorXmlWriter.WriteExtension(niZeugnis);
        }

        // Baden-Württemberg report. Each subject has a grade, an attachment text, item grades and
        // item texts, and the visibility of the attachment protocol.
        if (bundesland == BundeslandType.BW.Iso)
        {
            var bwZeugnis = new BW_Zeugnis() { Data = new BW_ZeugnisData()};
            BW_ZeugnisData bW_ZeugnisData = bwZeugnis.Data;
            bW_ZeugnisData.T_Verhalten = zeugnis.GetBereich("sozialLernArbeitsverhalten", "sozialverhalten").Text.RemoveTags();
            bW_ZeugnisData.T_Sozialverhalten_Beilage = zeugnis.GetBereich("sozialLernArbeitsverhalten", "sozialverhalten").Zusatztext.RemoveTags();
            bW_ZeugnisData.T_Sozialverhalten_KP = zeugnis.GetBereich("sozialLernArbeitsverhalten", "sozialverhalten").Items.SerializeKPItemBenotungen();
            bW_ZeugnisData.T_SozialverhaltenItemText = zeugnis.GetBereich("sozialLernArbeitsverhalten", "sozialverhalten").Items.SerializeKPItemTexte();
            bW_ZeugnisData.T_Arbeiten = zeugnis.GetBereich("sozialLernArbeitsverhalten", "arbeitsverhalten").Text.RemoveTags();
            bW_ZeugnisData.T_Lernen = zeugnis.GetBereich("sozialLernArbeitsverhalten", "lernverhalten").Text.RemoveTags();
            // The learning and working behaviour sub-area provides both the general assessment
            // text and the attachment text.
            bW_ZeugnisData.T_Allgemeine_Beurteilung = zeugnis.GetBereich("sozialLernArbeitsverhalten", "lernArbeitsverhalten").Text.RemoveTags();
            bW_ZeugnisData.T_ArbeitenLernen_Beilage = zeugnis.GetBereich("sozialLernArbeitsverhalten", "lernArbeitsverhalten").Zusatztext.RemoveTags();
						bW_ZeugnisData.T_ArbeitenLernen_Zusammenarbeit_KP = zeugnis.GetBereich("sozialLernArbeitsverhalten", "zusammenarbeit").Items.SerializeKPItemBenotungen();
            bW_ZeugnisData.T_ArbeitenLernen_ZusammenarbeitItemText = zeugnis.GetBereich("sozialLernArbeitsverhalten", "zusammenarbeit").Items.SerializeKPItemTexte();
						bW_ZeugnisData.T_ArbeitenLernen_Eigenstaendig_KP = zeugnis.GetBereich("sozialLernArbeitsverhalten", "eigenstaendigesArbeiten").Items.SerializeKPItemBenotungen();
            bW_ZeugnisData.T_ArbeitenLernen_EigenstaendigItemText = zeugnis.GetBereich("sozialLernArbeitsverhalten", "eigenstaendigesArbeiten").Items.SerializeKPItemTexte();
						bW_ZeugnisData.T_ArbeitenLernen_Sorgfalt_KP = zeugnis.GetBereich("sozialLernArbeitsverhalten", "sorgfalt").Items.SerializeKPItemBenotungen();
            bW_ZeugnisData.T_ArbeitenLernen_SorgfaltItemText = zeugnis.GetBereich("sozialLernArbeitsverhalten", "sorgfalt").Items.SerializeKPItemTexte();
						bW_ZeugnisData.G_Deutsch = zeugnis.GetBereich("deutsch").Note.NewToOldNoteMitSuffix(bundesland);
            bW_ZeugnisData.T_Deutsch_Beilage = zeugnis.GetBereich("deutsch").Zusatztext.RemoveTags();
						bW_ZeugnisData.T_Deutsch_Sprechen_Zuhoeren_KP = zeugnis.GetBereich("deutsch","sprechenZuhoeren").Items.SerializeKPItemBenotungen();
            bW_ZeugnisData.T_Deutsch_Sprechen_ZuhoerenItemText = zeugnis.GetBereich("deutsch","sprechenZuhoeren").Items.SerializeKPItemTexte();
						bW_ZeugnisData.T_Deutsch_Texte_Schreiben_KP = zeugnis.GetBereich("deutsch","texteVerfassen").Items.SerializeKPItemBenotungen();
            bW_ZeugnisData.T_Deutsch_Texte_SchreibenItemText = zeugnis.GetBereich("deutsch","texteVerfassen").Items.SerializeKPItemTexte();
						bW_ZeugnisData.T_Deutsch_Lesen_KP = zeugnis.GetBereich("deutsch","lesen").Items.SerializeKPItemBenotungen();
            bW_ZeugnisData.T_Deutsch_LesenItemText = zeugnis.GetBereich("deutsch","lesen").Items.SerializeKPItemTexte();
						bW_ZeugnisData.T_Deutsch_Sprache_Untersuchen_KP = zeugnis.GetBereich("deutsch","spracheUntersuchen").Items.SerializeKPItemBenotungen();
            bW_ZeugnisData.T_Deutsch_Sprache_UntersuchenItemText = zeugnis.GetBereich("deutsch","spracheUntersuchen").Items.SerializeKPItemTexte();
						bW_ZeugnisData.T_Deutsch_Rechtschreiben_KP = zeugnis.GetBereich("deutsch","rechtschreiben").Items.SerializeKPItemBenotungen();
            bW_ZeugnisData.T_Deutsch_RechtschreibenItemText = zeugnis.GetBereich("deutsch","rechtschreiben").Items.SerializeKPItemTexte();
            bW_ZeugnisData.Deutsch_Beilage_ProtokollHidden = zeugnis.GetBereich("deutsch").IsVisibleOverrideZusatztext.NewToOldProtokollHidden();
						bW_ZeugnisData.G_Mathematik = zeugnis.GetBereich("mathematik").Note.NewToOldNoteMitSuffix(bundesland);
            bW_ZeugnisData.T_Mathe_Beilage = zeugnis.GetBereich("mathematik").Zusatztext.RemoveTags();
						bW_ZeugnisData.T_Mathe_Zahlen_KP = zeugnis.GetBereich("mathematik","zahlen").Items.SerializeKPItemBenotungen();
            bW_ZeugnisData.T_Mathe_ZahlenItemText = zeugnis.GetBereich("mathematik","zahlen").Items.SerializeKPItemTexte();
						bW_ZeugnisData.T_Mathe_Groessen_KP = zeugnis.GetBereich("mathematik","groessen").Items.SerializeKPItemBenotungen();
            bW_ZeugnisData.T_Mathe_GroessenItemText = zeugnis.GetBereich("mathematik","groessen").Items.SerializeKPItemTexte();
						bW_ZeugnisData.T_Mathe_Raum_KP = zeugnis.GetBereich("mathematik","raum").Items.SerializeKPItemBenotungen();
            bW_ZeugnisData.T_Mathe_RaumItemText = zeugnis.GetBereich("mathematik","raum").Items.SerializeKPItemTexte();
						bW_ZeugnisData.T_Mathe_Daten_KP = zeugnis.GetBereich("mathematik","daten").Items.SerializeKPItemBenotungen();
            bW_ZeugnisData.T_Mathe_DatenItemText = zeugnis.GetBereich("mathematik","daten").Items.SerializeKPItemTexte();
            bW_ZeugnisData.Mathe_Beilage_ProtokollHidden = zeugnis.GetBereich("mathematik").IsVisibleOverrideZusatztext.NewToOldProtokollHidden();
            bW_ZeugnisData.G_Fremdsprache_Franz = zeugnis.GetBereich("fremdsprache").Note.NewToOldNoteMitSuffix(bundesland);
            bW_ZeugnisData.T_Fremdsprache_Beilage = zeugnis.GetBereich("fremdsprache").Zusatztext.RemoveTags();
						bW_ZeugnisData.T_Fremdsprache_KP = zeugnis.GetBereich("fremdsprache").Items.SerializeKPItemBenotungen();
            bW_ZeugnisData.T_FremdspracheItemText = zeugnis.GetBereich("fremdsprache").Items.SerializeKPItemTexte();
            bW_ZeugnisData.Fremdsprache_Beilage_ProtokollHidden = zeugnis.GetBereich("fremdsprache").IsVisibleOverrideZusatztext.NewToOldProtokollHidden();
            // The science-and-society subject grade is read from the "sachunterricht" area.
            bW_ZeugnisData.G_Mensch_Natur_Kultur = zeugnis.GetBereich("sachunterricht").Note.NewToOldNoteMitSuffix(bundesland);
            bW_ZeugnisData.T_Sachunterricht_Beilage = zeugnis.GetBereich("sachunterricht").Zusatztext.RemoveTags();
						bW_ZeugnisData.T_Sachunterricht_KP = zeugnis.GetBereich("sachunterricht").Items.SerializeKPItemBenotungen();
            bW_ZeugnisData.T_SachunterrichtItemText = zeugnis.GetBereich("sachunterricht").Items.SerializeKPItemTexte();
            bW_ZeugnisData.Sachunterricht_Beilage_ProtokollHidden = zeugnis.GetBereich("sachunterricht").IsVisibleOverrideZusatztext.NewToOldProtokollHidden();
            bW_ZeugnisData.G_Musik = zeugnis.GetBereich("musik").Note.NewToOldNoteMitSuffix(bundesland);
            bW_ZeugnisData.T_Musik_Beilage = zeugnis.GetBereich("musik").Zusatztext.RemoveTags();
						bW_ZeugnisData.T_Musik_KP = zeugnis.GetBereich("musik").Items.SerializeKPItemBenotungen();
            bW_ZeugnisData.T_MusikItemText = zeugnis.GetBereich("musik").Items.SerializeKPItemTexte();
            bW_ZeugnisData.Musik_Beilage_ProtokollHidden = zeugnis.GetBereich("musik").IsVisibleOverrideZusatztext.NewToOldProtokollHidden();
            bW_ZeugnisData.G_Kunst_Werken = zeugnis.GetBereich("bildendeKunst").Note.NewToOldNoteMitSuffix(bundesland);
            bW_ZeugnisData.T_Kunst_Beilage = zeugnis.GetBereich("bildendeKunst").Zusatztext.RemoveTags();
						bW_ZeugnisData.T_Kunst_KP = zeugnis.GetBereich("bildendeKunst").Items.SerializeKPItemBenotungen();
            bW_ZeugnisData.T_KunstItemText = zeugnis.GetBereich("bildendeKunst").Items.SerializeKPItemTexte();
            bW_ZeugnisData.Kunst_Beilage_ProtokollHidden = zeugnis.GetBereich("bildendeKunst").IsVisibleOverrideZusatztext.NewToOldProtokollHidden();
            bW_ZeugnisData.G_Bewegung_Spiel_Sport = zeugnis.GetBereich("sport").Note.NewToOldNoteMitSuffix(bundesland);
            bW_ZeugnisData.T_Sport_Beilage = zeugnis.GetBereich("sport").Zusatztext.RemoveTags();
						bW_ZeugnisData.T_Sport_KP = zeugnis.GetBereich("sport").Items.SerializeKPItemBenotungen();
            bW_ZeugnisData.T_SportItemText = zeugnis.GetBereich("sport").Items.SerializeKPItemTexte();
            bW_ZeugnisData.Sport_Beilage_ProtokollHidden = zeugnis.GetBereich("sport").IsVisibleOverrideZusatztext.NewToOldProtokollHidden();
            bW_ZeugnisData.G_Religion = zeugnis.GetBereich("religion").Note.NewToOldNoteMitSuffix(bundesland);
            bW_ZeugnisData.T_Religion_Beilage = zeugnis.GetBereich("religion").Zusatztext.RemoveTags();
						bW_ZeugnisData.T_Religion_KP = zeugnis.GetBereich("religion").Items.SerializeKPItemBenotungen();
            bW_ZeugnisData.T_ReligionItemText = zeugnis.GetBereich("religion").Items.SerializeKPItemTexte();
            bW_ZeugnisData.Religion_Beilage_ProtokollHidden = zeugnis.GetBereich("religion").IsVisibleOverrideZusatztext.NewToOldProtokollHidden();
            bW_ZeugnisData.G_Schrift_Gestaltung = zeugnis.GetBereich("schrift").Note.NewToOldNoteMitSuffix(bundesland);
            bW_ZeugnisData.T_Schrift_Gestaltung_Text = zeugnis.GetBereich("schrift").Text.RemoveTags();
            bW_ZeugnisData.EN_BWKonfession_Religion_Konfession = zeugnis.Content.Religionsunterricht.NewToOldBWReligionsunterricht();
            bW_ZeugnisData.T_Hinweise = zeugnis.Content.Hinweise.RemoveTags();
            bW_ZeugnisData.T_Bemerkungen = zeugnis.Content.Bemerkungen.RemoveTags();
						bW_ZeugnisData.N_Gespraech = zeugnis.Content.GespraechErwuenscht.NewToOldBWGespraechErwuenscht();
            bW_ZeugnisData.FontSizeFactor = zeugnis.Content.FontSizeFactor;
						bW_ZeugnisData.FontSizeFactorAnlage = zeugnis.Content.FontSizeFactorBeilage;
            bW_ZeugnisData.NAT_AnlageTyp = zeugnis.Content.BeilageTyp.NewToOldBWBeilageTyp();
            result.benotung = RenvodorXmlWriter.WriteExtension(bwZeugnis);
        }
            
        return result;
    }
        
    /// <summary>
    /// Builds the import entry for this class. The class GUID is used when present, otherwise a
    /// fresh one. The same value goes into AlreadyImported and Guid, so the entry counts as already
    /// imported under its own id.
    /// </summary>
    public JahrgangItemData ConvertToJahrgangXml(JahrgangContainer jahrgang, string name, string vorname)
    {
        var result = new JahrgangItemData();
        // A GUID is created on every call, even when the class already has one and it goes unused.
        var guid = Guid.NewGuid().ToString();
        result.AlreadyImported.Add(jahrgang.Guid ?? guid);
        result.Guid = jahrgang.Guid ?? guid;
        // Example: with class lead "A" and school lead "B" for name "N" and first name "V", the
        // title is "Jahrgang A.B - N, V".
        result.Title = $"Jahrgang {jahrgang.Content.Klassenleitung}.{jahrgang.Content.Schulleitung} - {name}, {vorname}";

        return result;
    }
        
    /// <summary>
    /// Builds the transfer record for the class. Only the hash of the password is stored, never the
    /// password itself.
    /// </summary>
    public TransferItemData CreateTransferXml(string password, Benutzer benutzer, JahrgangContainer jahrgang)
    {
        var transferItemData = new TransferItemData();
        transferItemData.DatabaseVersion = 1;
        transferItemData.Guid = Guid.NewGuid();
        transferItemData.Kundennummer = benutzer.Kundennummer;
        var zeugnissatz = jahrgang.GetCurrentZeugnissatz();
        // Halbjahr 0 reads as a half-year report; any other value reads as a full-year report.
        // With no current set, Halbjahr is null, which also gives the full-year text, and the
        // school year and class stay blank. Example: "2023/24 Halbjahreszeugnis Klasse: 3a".
        var info = $"{zeugnissatz?.Schuljahr} {(zeugnissatz?.Halbjahr == 0 ? "Halbjahreszeugnis" : "Jahreszeugnis")} Klasse: {zeugnissatz?.Content?.Klassenbezeichnung}";
        transferItemData.ZeugnisInfo = info;
        // The hash is computed here, so the password is not kept in the returned object.
        transferItemData.PasswordHash = Server.Auth.PasswordHelper.ComputePasswordHash(password);
        return transferItemData;
    }
}
