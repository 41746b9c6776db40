/*
 * Converts one class, with its students, report sets and reports, into the objects of an older XML
 * format. ConvertToFxml walks the students first and then each set with its reports, handing out
 * negative ids. It passes those ids into the private Convert overloads, so each report points at
 * its set and its student. Each state's extra data is built into a state-specific object and
 * turned by RenvodorXmlWriter.WriteExtension into the Extension field (students, sets, school) or
 * the benotung field (reports). ConvertToSxml, ConvertToJahrgangXml and CreateTransferXml each
 * build a separate record from the same class. No call order between them is needed.
 */
using PriraRen.DataXml;
using PriraRen.Data.ContentModel;
using PriraRen.Server.ContentModel;
using PriraRen.Server.Tools;
using Newtonsoft.Json;
using System.Xml.Serialization;
using TypeGen.Core;

namespace PriraRen.Server.Transfer.Xml;

/// <summary>
/// Holds no instance fields. Each public method builds a new result only from its arguments, so
/// calls on one instance do not affect each other.
/// </summary>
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
        // The loops below append to the document's Schueler, Zeugnissaetze and Zeugnisse lists
        // without creating them, so the new document must already provide these lists.
        var fxmlDocument = new FxmlDocument();
        // i counts from 1 and the id is its negation, so the first student gets -1, the second -2,
        // and so on, in the order the collection enumerates.
        var i = 1;
        // With no student list, the document has no students. The report condition further down
        // also checks Schuelers, so then no reports are written either, even when the sets contain
        // some.
        if (jahrgang.Schuelers != null)
        {
            foreach (var schueler in jahrgang.Schuelers)
            {
                // The map and the converted student must get the same negative id, or the report's
                // schueler_id will not match any student. Example: the third student gets -3.
                schuelerIdMap.Add(schueler, i * (-1));
                // The id passed here becomes the student's id in the old record. It is the same
                // value stored in the map one line above.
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
        // With no set list, the document holds only the students written above. Zeugnissaetze and
        // Zeugnisse stay empty.
        if (jahrgang.Zeugnissaetze != null)
        {
            // Looked up once, before the loop. The filter below compares each set against this
            // one.
            var currentZeugnissatz = jahrgang.GetCurrentZeugnissatz();
            // Sets get ids in enumeration order. Example: three sets become -1, -2 and -3, and
            // every report of the second set receives zeugnissatzId -2.
            foreach (var zeugnissatz in jahrgang.Zeugnissaetze)
            {
                // The set is added before its reports and is written even when its report list is
                // null or all of its reports are filtered out.
                fxmlDocument.Zeugnissaetze.Add(Convert(zeugnissatz, i * (-1)));
                // Reports are written only when students exist, because each report needs its
                // student's id from the map.
                if (zeugnissatz.Zeugnisse != null && jahrgang.Schuelers != null)
                {
                    // The active check runs only for the current set, because the || stops after
                    // the id comparison for the other sets. When GetCurrentZeugnissatz returns
                    // null, each set is compared against a null id.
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

                // i goes up once per set, whether or not any report was exported. This keeps the
                // set id passed to its reports equal to the id given to the set itself.
                i++;
            }
        }

        // The returned document lists students, then sets, then reports, each in the order they
        // were processed above.
        return fxmlDocument;
    }

    /// <summary>
    /// Maps one student to the old student record. Only Rhineland-Palatinate adds a state extension
    /// here.
    /// </summary>
    private Schueler Convert(SchuelerContainer schueler, int id)
    {
        // Fields not assigned below keep the defaults of a new Schueler.
        var result = new Schueler();
            
        // The birth date is stored as a string in the new model. StringToDate converts it to the
        // date form the old field uses.
        result.Geburtsdatum = schueler.Content.Geburtsdatum.StringToDate();
        result.Geburtsort = schueler.Content.Geburtsort;
        result.Geschlecht = schueler.Content.Geschlecht;
        // The caller's negative id, which must match the one in schuelerIdMap so that reports can
        // refer to this student.
        result.id = id;
        result.Name = schueler.Content.Name;
        result.Vorname = schueler.Content.Vorname;
        // An active student is marked to be carried forward.
        result.Weiterfuehren = schueler.Content.IsAktiv;
        // The student type is not copied as is. NewToOldSchuelerTyp maps it to the old format's
        // type.
        result.SchuelerTyp = schueler.Content.SchuelerTyp.NewToOldSchuelerTyp();

        // Only Rhineland-Palatinate has student-level extension data, namely the parents' address.
        if (schueler.Jahrgang.Bundesland == BundeslandType.RLP.Iso)
        {
            // The Data object is created in the initializer, so the alias on the next line points
            // at a live object inside rpSchueler.
            var rpSchueler = new RP_Schueler() { Data = new RLPSchuelerData()};
            // Writes through schuelerData land in rpSchueler.Data. Those are the values the
            // extension writer serialises.
            var schuelerData = rpSchueler.Data;
            // Tags are stripped because the old format expects plain text.
            schuelerData.T_AnschriftEltern = schueler.Content.AnschriftEltern.RemoveTags();
            // Students of any other state leave Extension unset.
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
        // Fields not set below keep the defaults of a new Zeugnissatz.
        var result = new Zeugnissatz();

        // The set's negative id from ConvertToFxml. Reports of this set carry the same value as
        // zeugniskopf_id.
        result.id = id;
        // School year, grade level and half-year come from the container itself. The names and
        // dates below come from its Content.
        result.Schuljahr = zeugnissatz.Schuljahr;
        result.Klassenstufe = zeugnissatz.Klassenstufe;
        result.Halbjahr = zeugnissatz.Halbjahr;
        result.Klassenbezeichnung = zeugnissatz.Content.Klassenbezeichnung;
        result.Bezeichnung_Klassenleiter = zeugnissatz.Content.Klassenleitung;
        result.Bezeichnung_Schulleiter = zeugnissatz.Content.Schulleitung;

        // The portfolio language is written for every state, not only inside the RLP block further
        // down.
        result.RLP_Sprachenportfolio = zeugnissatz.Content.SprachenportfolioSprache.NewToOldRPSprachenportfolioSprache();

        result.Datum_Klassenkonferenz = zeugnissatz.Content.Klassenkonferenzdatum.StringToDate();
        result.Datum_Zeugnisausgabe = zeugnissatz.Content.Zeugnisausgabedatum.StringToDate();
        result.Datum_Wiederbeginn = zeugnissatz.Content.Wiederbeginn.StringToDate();
        result.Uhrzeit_Wiederbeginn = zeugnissatz.Content.WiederbeginnUhrzeit;
            
        // The Saarland settings travel as a school configuration string inside the extension. It
        // starts from the defaults, with only the points system taken from the set.
        if (zeugnissatz.Jahrgang.Bundesland == BundeslandType.Saarland.Iso)
        {
            // Data is created in the initializer, so the assignments below can reach it directly
            // through slZeugnissatz.Data.
            var slZeugnissatz = new SL_Zeugnissatz { Data = new SL_ZeugnissatzData() };
            slZeugnissatz.Data.ErgaenzendeErlaeuterungen = zeugnissatz.Content.ErgaenzendeErlaeuterungen;
            slZeugnissatz.Data.Zeugnislevel = zeugnissatz.Content.Zeugnislevel;
            // DefaultConfig gives a new configuration on each call. Every setting except
            // PunkteSystem keeps its default value.
            var slSchulConfig = SLSchulConfig.DefaultConfig();
            // Is15 selects the points system in the old configuration.
            slSchulConfig.PunkteSystem = zeugnissatz.Content.Is15;
            
            // The configuration object is turned into text with AsString and stored in the
            // extension, not as separate fields.
            slZeugnissatz.Data.T_Schulkonfiguration = slSchulConfig.AsString();
                
            // Sets of other states do not pass through this block, so they get no Saarland
            // extension.
            result.Extension = RenvodorXmlWriter.WriteExtension(slZeugnissatz);
        }

        // This check and the Saarland check above read Jahrgang without a null check, so the set
        // must have a class before this method is called.
        if (zeugnissatz.Jahrgang.Bundesland == BundeslandType.RLP.Iso)
        {
            // RLP_Zeugnissatz
                
            var rpZeugnissatz = new RP_Zeugnissatz() { Data = new RLP_2_3_4_ZeugnissatzData() };
            // The protocol date is set per set here. Reports carry their own Protokolldatum as
            // well.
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
            // The heritage language sub-areas sprache1 to sprache5 fill five fields. sprache1 goes
            // to the field without a number suffix.
            rpZeugnissatz.Data.T_KP_Herkunftssprache = zeugnissatz.GetBereich("herkunftssprache","sprache1").Items.SerializeKPItems();
            rpZeugnissatz.Data.T_KP_Herkunftssprache_Sprache2 = zeugnissatz.GetBereich("herkunftssprache","sprache2").Items.SerializeKPItems();
            rpZeugnissatz.Data.T_KP_Herkunftssprache_Sprache3 = zeugnissatz.GetBereich("herkunftssprache","sprache3").Items.SerializeKPItems();
            rpZeugnissatz.Data.T_KP_Herkunftssprache_Sprache4 = zeugnissatz.GetBereich("herkunftssprache","sprache4").Items.SerializeKPItems();
            rpZeugnissatz.Data.T_KP_Herkunftssprache_Sprache5 = zeugnissatz.GetBereich("herkunftssprache","sprache5").Items.SerializeKPItems();
            // The Rhineland-Palatinate configuration also starts from the defaults. Only the item
            // visibility and the active flag come from the set's grid.
            var rpSchulConfig = RPSchulConfig.DefaultConfig();
            // GetRaster is called once per flag. Both flags are read from the grid of this set.
            rpSchulConfig.KPItemsPublic = zeugnissatz.GetRaster().KPItemsPublic;
            rpSchulConfig.IsKPActive = zeugnissatz.GetRaster().IsKPActive;
            // The configuration is stored as text, like the Saarland one, but built from
            // RPSchulConfig.
            rpZeugnissatz.Data.T_Schulkonfiguration = rpSchulConfig.AsString();

            result.Extension = RenvodorXmlWriter.WriteExtension(rpZeugnissatz);
        }

        // From here on, Jahrgang is read with ?., so a null class simply skips the Hessen and BW
        // blocks. The two checks above have already read it directly.
        if (zeugnissatz.Jahrgang?.Bundesland == BundeslandType.Hessen.Iso)
        {
            // HE_Zeugnissatz

            var heZeugnissatz = new HE_Zeugnissatz() { Data = new HE_ZeugnissatzData() };
            // Hessen stores the behaviour item list under T_KP_AVHSVH. Of the German sub-areas it
            // keeps item lists for four: speaking, reading, writing texts and examining language.
            heZeugnissatz.Data.T_KP_AVHSVH = zeugnissatz.GetBereich("sozialLernArbeitsverhalten").Items.SerializeKPItems();
            heZeugnissatz.Data.T_KP_Deutsch_Sprechen_Zuhoeren = zeugnissatz.GetBereich("deutsch","sprechenZuhoeren").Items.SerializeKPItems();
            heZeugnissatz.Data.T_KP_Deutsch_Lesen_UmgangTxtMedien = zeugnissatz.GetBereich("deutsch","lesen").Items.SerializeKPItems();
            heZeugnissatz.Data.T_KP_Deusch_Texte_Verfassen = zeugnissatz.GetBereich("deutsch","texteVerfassen").Items.SerializeKPItems();
            heZeugnissatz.Data.T_KP_Deutsch_Sprache_Untersuchen = zeugnissatz.GetBereich("deutsch", "spracheUntersuchen").Items.SerializeKPItems();
            // The foreign language name is copied as plain text from the set's Content.
            heZeugnissatz.Data.T_FremdspracheBezeichnung = zeugnissatz.Content.FremdspracheBezeichnung;
            // NewToOldAnlageTyp maps the attachment type. The report conversion uses
            // NewToOldHEAnlageTyp for the Hessen report.
            heZeugnissatz.Data.AT_AnlageTyp = zeugnissatz.Content.AnlageTyp.NewToOldAnlageTyp();
            // As with the other flags, only true is written; false and null become null.
            heZeugnissatz.Data.AnlageKeineUnterschriften = zeugnissatz.Content.AnlageKeineUnterschriften == true ? true : null;

			// The two remark flags follow the same pattern: only true is written, and false or
			// null leave the field null.
			heZeugnissatz.Data.BemerkungDeutschAnlageAktiv = zeugnissatz.Content.BemerkungDeutschAnlageAktiv == true ? true : null;
			heZeugnissatz.Data.BemerkungAsvAnlageAktiv = zeugnissatz.Content.BemerkungAsvAnlageAktiv == true ? true : null; 

            // raster
			if (zeugnissatz.GetRaster().Headers.Count > 0)
            {
                // This is reached only when the grid has at least one header, so with zero headers
                // T_KPColumnDefinition stays unset. The header titles are copied into an array in
                // grid order.
                KPColumnDefinition tColumnTitles = new KPColumnDefinition(zeugnissatz.GetRaster().Headers.ToArray());
                // The column definition is stored in serialised form. Reports get no separate
                // column data.
                heZeugnissatz.Data.T_KPColumnDefinition = tColumnTitles.Serialize();
            }

            // Only a Hessen set gets this extension.
            result.Extension = RenvodorXmlWriter.WriteExtension(heZeugnissatz);
        }
            
        // Baden-Württemberg splits the social and work behaviour area into four item lists, one
        // per sub-area.
        if (zeugnissatz.Jahrgang?.Bundesland == BundeslandType.BW.Iso)
        {
            // BW_Zeugnissatz

            var bwZeugnissatz = new BW_Zeugnissatz() { Data = new BW_ZeugnissatzData() };

            // The BW sub-area keys (sozialverhalten, zusammenarbeit, eigenstaendigesArbeiten,
            // sorgfalt) must match the keys used by the BW report conversion further down.
            // Otherwise item definitions and item grades refer to different areas.
            bwZeugnissatz.Data.T_KP_Sozialverhalten = zeugnissatz.GetBereich("sozialLernArbeitsverhalten", "sozialverhalten").Items.SerializeKPItems();
            bwZeugnissatz.Data.T_KP_ArbeitenLernen_Zusammenarbeit = zeugnissatz.GetBereich("sozialLernArbeitsverhalten", "zusammenarbeit").Items.SerializeKPItems();
            bwZeugnissatz.Data.T_KP_ArbeitenLernen_Eigenstaendig = zeugnissatz.GetBereich("sozialLernArbeitsverhalten", "eigenstaendigesArbeiten").Items.SerializeKPItems();
            bwZeugnissatz.Data.T_KP_ArbeitenLernen_Sorgfalt = zeugnissatz.GetBereich("sozialLernArbeitsverhalten", "sorgfalt").Items.SerializeKPItems();
            bwZeugnissatz.Data.T_KP_Deutsch_Sprechen_Zuhoeren = zeugnissatz.GetBereich("deutsch", "sprechenZuhoeren").Items.SerializeKPItems();
            bwZeugnissatz.Data.T_KP_Deutsch_Texte_Schreiben = zeugnissatz.GetBereich("deutsch", "texteVerfassen").Items.SerializeKPItems();
            bwZeugnissatz.Data.T_KP_Deutsch_Sprache_Untersuchen = zeugnissatz.GetBereich("deutsch", "spracheUntersuchen").Items.SerializeKPItems();
            bwZeugnissatz.Data.T_KP_Deutsch_Lesen = zeugnissatz.GetBereich("deutsch", "lesen").Items.SerializeKPItems();
            bwZeugnissatz.Data.T_KP_Deutsch_Rechtschreiben = zeugnissatz.GetBereich("deutsch", "rechtschreiben").Items.SerializeKPItems();
            // BW uses the maths keys zahlen, groessen, raum and daten, which differ from the RLP
            // keys. GetBereich keys depend on the state's grid.
            bwZeugnissatz.Data.T_KP_Mathe_Zahlen = zeugnissatz.GetBereich("mathematik", "zahlen").Items.SerializeKPItems();
            bwZeugnissatz.Data.T_KP_Mathe_Groessen = zeugnissatz.GetBereich("mathematik", "groessen").Items.SerializeKPItems();
            bwZeugnissatz.Data.T_KP_Mathe_Raum = zeugnissatz.GetBereich("mathematik", "raum").Items.SerializeKPItems();
            bwZeugnissatz.Data.T_KP_Mathe_Daten = zeugnissatz.GetBereich("mathematik", "daten").Items.SerializeKPItems();
			// The foreign language item list is written for BW sets. The RLP set block has no such
			// field.
			bwZeugnissatz.Data.T_KP_Fremdsprache = zeugnissatz.GetBereich("fremdsprache").Items.SerializeKPItems();
            bwZeugnissatz.Data.T_KP_Sachunterricht = zeugnissatz.GetBereich("sachunterricht").Items.SerializeKPItems();
            bwZeugnissatz.Data.T_KP_Musik = zeugnissatz.GetBereich("musik").Items.SerializeKPItems();
            bwZeugnissatz.Data.T_KP_Kunst = zeugnissatz.GetBereich("bildendeKunst").Items.SerializeKPItems();
            bwZeugnissatz.Data.T_KP_Sport = zeugnissatz.GetBereich("sport").Items.SerializeKPItems();
            // Religion is a single item list here. RLP splits it into four sub-areas.
            bwZeugnissatz.Data.T_KP_Religion = zeugnissatz.GetBereich("religion").Items.SerializeKPItems();

			// The foreign language name comes from the same Content field that Hessen uses for
			// T_FremdspracheBezeichnung.
			bwZeugnissatz.Data.EN_BWFremdsprache_Fremdsprachensprache = zeugnissatz.Content.FremdspracheBezeichnung;

			// raster
			if (zeugnissatz.GetRaster().Headers.Count > 0)
            {
                // Same rule as for Hessen: the column definition is written only when the grid has
                // headers.
                KPColumnDefinition tColumnTitles = new KPColumnDefinition(zeugnissatz.GetRaster().Headers.ToArray());
                bwZeugnissatz.Data.T_KPColumnDefinition = tColumnTitles.Serialize();
            }

            // The last of the four state blocks. A set whose state matches none of them gets no
            // Extension.
            result.Extension = RenvodorXmlWriter.WriteExtension(bwZeugnissatz);
        }

        // Whatever was written to Extension by the blocks above is returned together with the
        // common header fields.
        return result;
    }
    
    /// <summary>
    /// Builds the school header document. The school always gets id -1, and only
    /// Rhineland-Palatinate adds an extension.
    /// </summary>
    public SxmlDocument ConvertToSxml(JahrgangContainer jahrgang)
    {
        // The school document is built independently of ConvertToFxml and takes no ids from it.
        var result = new SxmlDocument();
        // Schule is created here before any of its fields is set.
        result.Schule = new Schule();
        // The class and school lead labels come from the class's Content. The set conversion reads
        // the labels of the same name from each set's Content.
        result.Schule.Bezeichnung_Klassenleiter = jahrgang.Content.Klassenleitung;
        result.Schule.Bezeichnung_Schulleiter = jahrgang.Content.Schulleitung;
        // The state code is mapped to the old state type with NewToOldBundeslandTyp.
        result.Schule.Bundesland = jahrgang.Bundesland.NewToOldBundeslandTyp();
        // A fixed id is enough because the document holds exactly one school.
        result.Schule.id = -1;

        if (jahrgang.Bundesland == BundeslandType.RLP.Iso)
        {
            // Data is created in the initializer, and schuleData below is an alias into it.
            var rpJahrgang = new RP_Jahrgang() { Data = new RLPSchuleData()};
            var schuleData = rpJahrgang.Data;
            // The place and the two header lines are copied as is. Only the address on the line
            // after them has tags removed.
            schuleData.T_Schulort = jahrgang.Content.Schulort;
            schuleData.T_ZeugniskopfZeile1 = jahrgang.Content.ZeugniskopfZeile1;
            schuleData.T_ZeugniskopfZeile2 = jahrgang.Content.ZeugniskopfZeile2;
            // Tags are stripped from the school address so the old format gets plain text.
            schuleData.T_AnschriftSchule = jahrgang.Content.AnschriftSchule.RemoveTags();
            // The recommendation date is converted from its stored string with StringToDate.
            schuleData.EmpfehlungAusgabeDatum = jahrgang.Content.Empfehlungausgabedatum.StringToDate();
            // Only an RLP class gets a school extension. For other states, Extension stays unset.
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
        // Fields not set below keep the defaults of a new Zeugnis.
        var result = new Zeugnis();
            
        // A report without a student cannot be exported, so this throws instead of writing an
        // empty student.
        if (zeugnis.Schueler == null)
        {
            // The check comes before any field is set, so no partly filled report is returned.
            throw new InvalidDataException("Schüler ist bei Import aus XML leer!");
        }
        
        // The report id comes from the running counter j in ConvertToFxml. It is unique across all
        // sets of the class.
        result.id = id;
        // The report header reference is the id of the set this report belongs to.
        result.zeugniskopf_id = zeugnissatzId;
        // Birth data is read from the linked student. The name fields further down come from the
        // report's own Content, so the two sources can differ.
        result.Schueler_Gebdat = zeugnis.Schueler.Content.Geburtsdatum.StringToDate();
        result.Schueler_Gebort = zeugnis.Schueler.Content.Geburtsort;
        result.Schueler_Geschlecht = zeugnis.Schueler.Content.Geschlecht;
        // This must be the id given to the same student in ConvertToFxml, or the report refers to
        // no student in the document.
        result.schueler_id = schuelerId;
        result.Schueler_Name = zeugnis.Content.SchuelerName;
        result.Schueler_Vorname = zeugnis.Content.SchuelerVorname;
        // The student type is taken from the report's Content, not from the student record.
        result.Schueler_SchuelerTyp = zeugnis.Content.SchuelerTyp.NewToOldSchuelerTyp();
        // The report type is mapped with NewToOldZeugnisTyp, and the issue date is read from the
        // report's own Content.
        result.ZeugnisTyp = zeugnis.Content.ZeugnisTyp.NewToOldZeugnisTyp();
        result.Datum_Zeugnis = zeugnis.Content.Zeugnisausgabedatum.StringToDate();
        // Missing absence counts are written as 0, because the old fields are not nullable.
        result.Fehlstunden_entschuldigt = zeugnis.Content.FehlstundenEntschuldigt ?? default;
        result.Fehlstunden_unentschuldigt = zeugnis.Content.FehlstundenUnentschuldigt ?? default;
        result.Fehltage_entschuldigt = zeugnis.Content.FehltageEntschuldigt ?? default;
        result.Fehltage_unentschuldigt = zeugnis.Content.FehltageUnentschuldigt ?? default;
        // The promotion note type is mapped to the old status. Its free text is copied as is into
        // Statustext.
        result.Status = zeugnis.Content.VersetzungsvermerkTyp.NewToOldVersetzungsvermerkTyp();
        result.Statustext = zeugnis.Content.VersetzungsvermerkText;

        // Layouts are stored as JSON keyed by form key. Entries without a key are dropped. Two
        // layouts with the same key make ToDictionary throw.
        if (zeugnis.Content.Layouts != null)
        {
            // When Layouts is null, Layout stays unset. Example: three layouts keyed "x", "y" and
            // null give a JSON object with the two properties "x" and "y".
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
            // Alias into slZeugnis.Zeugnis, which the initializer above created. Every write below
            // lands in the object that is serialised at the end.
            SL_ZeugnisZeugnis slZeugnisZeugnis = slZeugnis.Zeugnis;
            // A missing report level is written as 0.
            slZeugnisZeugnis.Zeugnislevel = zeugnis.Content.Zeugnislevel ?? default;
            // The year of school attendance and the form type are copied without mapping.
            slZeugnisZeugnis.Schulbesuchsjahr = zeugnis.Content.Schulbesuchsjahr;
            slZeugnisZeugnis.T_FormularTyp = zeugnis.Content.FormularTyp;
            slZeugnisZeugnis.T_Bemerkungen = zeugnis.Content.Bemerkungen.RemoveTags();
            slZeugnisZeugnis.T_Faehigkeiten = zeugnis.Content.BesondereFaehigkeiten.RemoveTags();
            // The two texts come from the same sub-areas that supply the head grades below.
            slZeugnisZeugnis.T_Verhalten_Text = zeugnis.GetBereich("sozialLernArbeitsverhalten", "sozialverhalten").Text.RemoveTags();
            slZeugnisZeugnis.T_Mitarbeit_Text = zeugnis.GetBereich("sozialLernArbeitsverhalten", "lernArbeitsverhalten").Text.RemoveTags();
            // The verbal assessment is the text of the whole subject-related area, with no
            // sub-key.
            slZeugnisZeugnis.T_Verbalbeurteilung = zeugnis.GetBereich("fachbezogeneLernLeistungsentwicklung").Text.RemoveTags();
            // The same area supplies both the text and the head grade for behaviour.
            slZeugnisZeugnis.HG_Verhalten = zeugnis.GetBereich("sozialLernArbeitsverhalten", "sozialverhalten").Note.NewToOldKopfnoteMitSuffix();
            // Head grades are mapped without the state argument. The subject grades below pass
            // bundesland to NewToOldNoteMitSuffix.
            slZeugnisZeugnis.HG_Mitarbeit = zeugnis.GetBereich("sozialLernArbeitsverhalten", "lernArbeitsverhalten").Note.NewToOldKopfnoteMitSuffix();
            // The grade mapping receives the state code. It is the same bundesland value that
            // chose this block.
            slZeugnisZeugnis.G_Religion = zeugnis.GetBereich("religion").Note.NewToOldNoteMitSuffix(bundesland);
            slZeugnisZeugnis.G_Deutsch = zeugnis.GetBereich("deutsch").Note.NewToOldNoteMitSuffix(bundesland);
            // The German sub-grades are read from the sub-areas. The German grade on the line
            // above is read from the whole area.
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
            // The handwriting grade uses the same state-aware mapping as the subjects.
            slZeugnisZeugnis.G_Schrift = zeugnis.GetBereich("schrift").Note.NewToOldNoteMitSuffix(bundesland);
            // The letters of the development report fields do not follow the order of the areas;
            // each field maps to the area named on its line.
            slZeugnisZeugnis.T_EntwicklungsberichtC = zeugnis.GetBereich("entwicklungSozialverhalten").Text.RemoveTags();
            slZeugnisZeugnis.T_EntwicklungsberichtB = zeugnis.GetBereich("entwicklungArbeitshaltung").Text.RemoveTags();
            slZeugnisZeugnis.T_EntwicklungsberichtA = zeugnis.GetBereich("entwicklungLernLeistungsentwicklung").Text.RemoveTags();
            slZeugnisZeugnis.T_EntwicklungsberichtD = zeugnis.GetBereich("entwicklungDenkvermoegen").Text.RemoveTags();
            slZeugnisZeugnis.T_EntwicklungsberichtE = zeugnis.GetBereich("entwicklungAusdrucksfaehigkeit").Text.RemoveTags();
            // The summary field G is filled from a Content property, not from an area.
            slZeugnisZeugnis.T_EntwicklungsberichtG = zeugnis.Content.EntwicklungZusammenfassung.RemoveTags();
            // All three restriction fields, including the free-text one, are mapped with
            // NewToOldBeschraenkungTyp.
            slZeugnisZeugnis.BS_Beschraenkung = zeugnis.Content.Beschraenkung.NewToOldBeschraenkungTyp();
            slZeugnisZeugnis.BS_BeschraenkungAnlage = zeugnis.Content.BeschraenkungAnlage.NewToOldBeschraenkungTyp();
            slZeugnisZeugnis.BS_BeschraenkungAnlageFreitext = zeugnis.Content.BeschraenkungAnlageFreitext.NewToOldBeschraenkungTyp();
            // The font size factor is copied unchanged.
            slZeugnisZeugnis.FontSizeFactor = zeugnis.Content.FontSizeFactor;
            // Each of these flags is paired with the text set after it. The flag decides whether
            // the text is active, and the text is written either way.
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
            // These four meeting details are copied without tag removal, while the longer texts
            // around them have tags stripped.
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
                // The == test is an exact, case-sensitive match. Any other value, including null,
                // leaves SuppressPflichtFranz at its default.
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
            // Alias into rpZeugnis.Data. The values set through it are what WriteExtension
            // serialises further down.
            RLP_2_3_4Data rpData = rpZeugnis.Data;
            // The two sub-area texts and the whole-area text of behaviour are written as separate
            // fields.
            rpData.T_LernArbeitsverhalten = zeugnis.GetBereich("sozialLernArbeitsverhalten", "lernArbeitsverhalten").Text.RemoveTags();
            rpData.T_Sozialverhalten = zeugnis.GetBereich("sozialLernArbeitsverhalten", "sozialverhalten").Text.RemoveTags();
            rpData.T_LernArbeitsSozialverhalten = zeugnis.GetBereich("sozialLernArbeitsverhalten").Text.RemoveTags();
            // The behaviour grade is taken from the whole area, together with its item grades and
            // item texts.
            rpData.G_LernArbeitsSozialverhalten_Note = zeugnis.GetBereich("sozialLernArbeitsverhalten").Note.NewToOldNoteMitSuffix(bundesland);
            // SerializeKPItemBenotungen stores this report's item grades and SerializeKPItemTexte
            // its item texts. The item definitions sit on the set.
            rpData.T_LernArbeitsSozialverhalten_KP = zeugnis.GetBereich("sozialLernArbeitsverhalten").Items.SerializeKPItemBenotungen();
            rpData.T_LernArbeitsSozialverhaltenItemText = zeugnis.GetBereich("sozialLernArbeitsverhalten").Items.SerializeKPItemTexte();
            // The religion label is mapped to the old title with NewToOldReligionLabel.
            rpData.RE_Religion_Ethik_Titel = zeugnis.GetBereich("religion").Label.NewToOldReligionLabel();
            rpData.G_Religion_Ethik_Note = zeugnis.GetBereich("religion").Note.NewToOldNoteMitSuffix(bundesland);
            rpData.T_Religion_Ethik = zeugnis.GetBereich("religion").Text.RemoveTags();
            // Text and grade visibility are separate overrides. They are mapped with NewToOldVot
            // and NewToOldNot.
            rpData.EN_VerbalOptionalTyp_Religion_Ethik_VOT = zeugnis.GetBereich("religion").IsVisibleOverrideText.NewToOldVot();
            rpData.EN_VerbalOptionalTyp_Religion_Ethik_NOT = zeugnis.GetBereich("religion").IsVisibleOverrideNote.NewToOldNot();
            rpData.T_Religion_Ethik_KP = zeugnis.GetBereich("religion").Items.SerializeKPItemBenotungen();
            rpData.T_Religion_EthikItemText = zeugnis.GetBereich("religion").Items.SerializeKPItemTexte();
            // Participation comes from the subject (GetFach), not from the area.
            rpData.EN_ReligionTeilnahmeTyp_Religion_Ethik_Teilnahme = zeugnis.GetFach("religion").TeilnahmeBereichKey.NewToOldReligionTeilnahmeTyp();
            // The protocol text of each subject comes from the area's Zusatztext.
            rpData.T_Religion_Ethik_Protokoll = zeugnis.GetBereich("religion").Zusatztext.RemoveTags();
            // The hidden flag is derived from the Zusatztext visibility override by
            // NewToOldProtokollHidden.
            rpData.Religion_Ethik_ProtokollHidden = zeugnis.GetBereich("religion").IsVisibleOverrideZusatztext.NewToOldProtokollHidden();
            // German has its whole-area grade and text, five sub-area texts, overrides, items and
            // protocol fields.
            rpData.G_Deutsch_Note = zeugnis.GetBereich("deutsch").Note.NewToOldNoteMitSuffix(bundesland);
            rpData.T_Deutsch = zeugnis.GetBereich("deutsch").Text.RemoveTags();
            rpData.T_Deutsch_Sprechen_Zuhoeren = zeugnis.GetBereich("deutsch","sprechenZuhoeren").Text.RemoveTags();
            rpData.T_Deutsch_Lesen_UmgangTxtMedien = zeugnis.GetBereich("deutsch","lesen").Text.RemoveTags();
            rpData.T_Deusch_Texte_Verfassen = zeugnis.GetBereich("deutsch","texteVerfassen").Text.RemoveTags();
            rpData.T_Deutsch_Richtig_Schreiben = zeugnis.GetBereich("deutsch","rechtschreiben").Text.RemoveTags();
            rpData.T_Deutsch_Sprache_Untersuchen = zeugnis.GetBereich("deutsch","spracheUntersuchen").Text.RemoveTags();
            rpData.EN_VerbalOptionalTyp_Deutsch_VOT = zeugnis.GetBereich("deutsch").IsVisibleOverrideText.NewToOldVot();
            rpData.EN_VerbalOptionalTyp_Deutsch_NOT = zeugnis.GetBereich("deutsch").IsVisibleOverrideNote.NewToOldNot();
            rpData.T_Deutsch_KP = zeugnis.GetBereich("deutsch").Items.SerializeKPItemBenotungen();
            rpData.T_DeutschItemText = zeugnis.GetBereich("deutsch").Items.SerializeKPItemTexte();
            rpData.T_Deutsch_Protokoll = zeugnis.GetBereich("deutsch").Zusatztext.RemoveTags();
            rpData.Deutsch_ProtokollHidden = zeugnis.GetBereich("deutsch").IsVisibleOverrideZusatztext.NewToOldProtokollHidden();
            // The combined German and general studies area supplies only a text, with no grade,
            // items or overrides.
            rpData.T_Deutsch_Sachunterricht = zeugnis.GetBereich("deutschSachunterricht").Text.RemoveTags();
            // Maths follows the same pattern as German, with three sub-area texts.
            rpData.G_Mathematik_Note = zeugnis.GetBereich("mathematik").Note.NewToOldNoteMitSuffix(bundesland);
            rpData.T_Mathematik = zeugnis.GetBereich("mathematik").Text.RemoveTags();
            rpData.T_Mathe_Geometrie = zeugnis.GetBereich("mathematik","geometrie").Text.RemoveTags();
            rpData.T_Mathe_Zahlen_Rechnen = zeugnis.GetBereich("mathematik","zahlenRechnen").Text.RemoveTags();
            rpData.T_Mathe_Sachrechnen_Groessen = zeugnis.GetBereich("mathematik","sachrechnenGroessen").Text.RemoveTags();
            rpData.EN_VerbalOptionalTyp_Mathematik_VOT = zeugnis.GetBereich("mathematik").IsVisibleOverrideText.NewToOldVot();
            rpData.EN_VerbalOptionalTyp_Mathematik_NOT = zeugnis.GetBereich("mathematik").IsVisibleOverrideNote.NewToOldNot();
            rpData.T_Mathematik_KP = zeugnis.GetBereich("mathematik").Items.SerializeKPItemBenotungen();
            rpData.T_MathematikItemText = zeugnis.GetBereich("mathematik").Items.SerializeKPItemTexte();
            rpData.T_Mathematik_Protokoll = zeugnis.GetBereich("mathematik").Zusatztext.RemoveTags();
            rpData.Mathematik_ProtokollHidden = zeugnis.GetBereich("mathematik").IsVisibleOverrideZusatztext.NewToOldProtokollHidden();
            rpData.G_Sachunterricht_Note = zeugnis.GetBereich("sachunterricht").Note.NewToOldNoteMitSuffix(bundesland);
            rpData.T_Sachunterricht = zeugnis.GetBereich("sachunterricht").Text.RemoveTags();
            rpData.EN_VerbalOptionalTyp_Sachunterricht_VOT = zeugnis.GetBereich("sachunterricht").IsVisibleOverrideText.NewToOldVot();
            rpData.EN_VerbalOptionalTyp_Sachunterricht_NOT = zeugnis.GetBereich("sachunterricht").IsVisibleOverrideNote.NewToOldNot();
            rpData.T_Sachunterricht_KP = zeugnis.GetBereich("sachunterricht").Items.SerializeKPItemBenotungen();
            rpData.T_SachunterrichtItemText = zeugnis.GetBereich("sachunterricht").Items.SerializeKPItemTexte();
            rpData.T_Sachunterricht_Protokoll = zeugnis.GetBereich("sachunterricht").Zusatztext.RemoveTags();
            rpData.Sachunterricht_ProtokollHidden = zeugnis.GetBereich("sachunterricht").IsVisibleOverrideZusatztext.NewToOldProtokollHidden();
            rpData.G_Musik_Note = zeugnis.GetBereich("musik").Note.NewToOldNoteMitSuffix(bundesland);
            rpData.T_Musik = zeugnis.GetBereich("musik").Text.RemoveTags();
            rpData.EN_VerbalOptionalTyp_Musik_VOT = zeugnis.GetBereich("musik").IsVisibleOverrideText.NewToOldVot();
            rpData.EN_VerbalOptionalTyp_Musik_NOT = zeugnis.GetBereich("musik").IsVisibleOverrideNote.NewToOldNot();
            rpData.T_Musik_KP = zeugnis.GetBereich("musik").Items.SerializeKPItemBenotungen();
            rpData.T_MusikItemText = zeugnis.GetBereich("musik").Items.SerializeKPItemTexte();
            rpData.T_Musik_Protokoll = zeugnis.GetBereich("musik").Zusatztext.RemoveTags();
            rpData.Musik_ProtokollHidden = zeugnis.GetBereich("musik").IsVisibleOverrideZusatztext.NewToOldProtokollHidden();
            rpData.G_Sport_Note = zeugnis.GetBereich("sport").Note.NewToOldNoteMitSuffix(bundesland);
            rpData.T_Sport = zeugnis.GetBereich("sport").Text.RemoveTags();
            rpData.EN_VerbalOptionalTyp_Sport_VOT = zeugnis.GetBereich("sport").IsVisibleOverrideText.NewToOldVot();
            rpData.EN_VerbalOptionalTyp_Sport_NOT = zeugnis.GetBereich("sport").IsVisibleOverrideNote.NewToOldNot();
            rpData.T_Sport_KP = zeugnis.GetBereich("sport").Items.SerializeKPItemBenotungen();
            rpData.T_SportItemText = zeugnis.GetBereich("sport").Items.SerializeKPItemTexte();
            rpData.T_Sport_Protokoll = zeugnis.GetBereich("sport").Zusatztext.RemoveTags();
            rpData.Sport_ProtokollHidden = zeugnis.GetBereich("sport").IsVisibleOverrideZusatztext.NewToOldProtokollHidden();
            rpData.G_BK_Textiles_Werken_Note = zeugnis.GetBereich("bildendeKunst").Note.NewToOldNoteMitSuffix(bundesland);
            rpData.T_BK_Textiles_Werken = zeugnis.GetBereich("bildendeKunst").Text.RemoveTags();
            rpData.EN_VerbalOptionalTyp_BK_Textiles_Werken_VOT = zeugnis.GetBereich("bildendeKunst").IsVisibleOverrideText.NewToOldVot();
            rpData.EN_VerbalOptionalTyp_BK_Textiles_Werken_NOT = zeugnis.GetBereich("bildendeKunst").IsVisibleOverrideNote.NewToOldNot();
            rpData.T_BK_Textiles_Werken_KP = zeugnis.GetBereich("bildendeKunst").Items.SerializeKPItemBenotungen();
            rpData.T_BK_Textiles_WerkenItemText = zeugnis.GetBereich("bildendeKunst").Items.SerializeKPItemTexte();
            rpData.T_BK_Textiles_Werken_Protokoll = zeugnis.GetBereich("bildendeKunst").Zusatztext.RemoveTags();
            rpData.BK_Textiles_Werken_ProtokollHidden  = zeugnis.GetBereich("bildendeKunst").IsVisibleOverrideZusatztext.NewToOldProtokollHidden();
            // The combined music, sport and art area supplies only a text.
            rpData.T_Musik_Sport_BK_Tex_Werk = zeugnis.GetBereich("musikSportBildendeKunst").Text.RemoveTags();
            // Handwriting has only a grade, a text and the protocol visibility, and no items or
            // overrides.
            rpData.G_Schrift_Note = zeugnis.GetBereich("schrift").Note.NewToOldNoteMitSuffix(bundesland);
            rpData.T_Schrift = zeugnis.GetBereich("schrift").Text.RemoveTags();
            // Unlike the other subjects, the handwriting protocol visibility uses the variant that
            // defaults to true.
            rpData.Schrift_ProtokollHidden = zeugnis.GetBereich("schrift").IsVisibleOverrideZusatztext.NewToOldProtokollHiddenDefaultTrue();
            // With no override set, the heritage language counts as not taught.
            rpData.Herkunftssprache_Unterrichtet = zeugnis.GetBereich("herkunftssprache").IsVisibleOverride ?? false;
            // The heritage language name is the area's label, copied without tag removal.
            rpData.T_Herkunftssprache_Bezeichnung = zeugnis.GetBereich("herkunftssprache").Label;
            rpData.G_Herkunftssprache_Note = zeugnis.GetBereich("herkunftssprache").Note.NewToOldNoteMitSuffix(bundesland);
            rpData.T_Herkunftssprache = zeugnis.GetBereich("herkunftssprache").Text.RemoveTags();
            rpData.EN_VerbalOptionalTyp_Herkunftssprache_VOT = zeugnis.GetBereich("herkunftssprache").IsVisibleOverrideText.NewToOldVot();
            rpData.EN_VerbalOptionalTyp_Herkunftssprache_NOT = zeugnis.GetBereich("herkunftssprache").IsVisibleOverrideNote.NewToOldNot();
            rpData.T_Herkunftssprache_KP = zeugnis.GetBereich("herkunftssprache").Items.SerializeKPItemBenotungen();
            rpData.T_HerkunftsspracheItemText = zeugnis.GetBereich("herkunftssprache").Items.SerializeKPItemTexte();
            // As with religion, participation comes from the subject, mapped by
            // NewToOldHerkunftsspracheTeilnahmeTyp.
            rpData.EN_HerkunftsspracheTeilnahmeTyp_Herkunftssprache_Teilnahme = zeugnis.GetFach("herkunftssprache").TeilnahmeBereichKey.NewToOldHerkunftsspracheTeilnahmeTyp();
            rpData.T_Herkunftssprache_Protokoll = zeugnis.GetBereich("herkunftssprache").Zusatztext.RemoveTags();
            rpData.Herkunftssprache_ProtokollHidden  = zeugnis.GetBereich("herkunftssprache").IsVisibleOverrideZusatztext.NewToOldProtokollHidden();
            // Unlike the first heritage language, the override is passed through without a
            // fallback, so null stays null here.
            rpData.Herkunftssprache2_Unterrichtet = zeugnis.GetBereich("herkunftssprache2").IsVisibleOverride;
            rpData.T_Herkunftssprache2_Bezeichnung = zeugnis.GetBereich("herkunftssprache2").Label;
            rpData.G_Herkunftssprache2_Note = zeugnis.GetBereich("herkunftssprache2").Note.NewToOldNoteMitSuffix(bundesland);
            rpData.T_Herkunftssprache2 = zeugnis.GetBereich("herkunftssprache2").Text.RemoveTags();
            rpData.EN_VerbalOptionalTyp_Herkunftssprache2_VOT = zeugnis.GetBereich("herkunftssprache2").IsVisibleOverrideText.NewToOldVot();
            rpData.EN_VerbalOptionalTyp_Herkunftssprache2_NOT = zeugnis.GetBereich("herkunftssprache2").IsVisibleOverrideNote.NewToOldNot();
            rpData.T_Herkunftssprache2_KP = zeugnis.GetBereich("herkunftssprache2").Items.SerializeKPItemBenotungen();
            rpData.T_Herkunftssprache2ItemText = zeugnis.GetBereich("herkunftssprache2").Items.SerializeKPItemTexte();
            // The second heritage language reads its participation from its own subject key,
            // herkunftssprache2.
            rpData.EN_HerkunftsspracheTeilnahmeTyp_Herkunftssprache2_Teilnahme = zeugnis.GetFach("herkunftssprache2").TeilnahmeBereichKey.NewToOldHerkunftsspracheTeilnahmeTyp();
            rpData.T_Herkunftssprache2_Protokoll = zeugnis.GetBereich("herkunftssprache2").Zusatztext.RemoveTags();
            rpData.Herkunftssprache2_ProtokollHidden  = zeugnis.GetBereich("herkunftssprache2").IsVisibleOverrideZusatztext.NewToOldProtokollHidden();
            // From here, report-wide values are read from Content rather than from areas.
            rpData.T_Bemerkungen = zeugnis.Content.Bemerkungen.RemoveTags();
            rpData.AT_AnlageTyp = zeugnis.Content.AnlageTyp.NewToOldAnlageTyp();
            // RLP maps the portfolio with NewToOldRPSprachenportfolioTyp. The Saarland block uses
            // NewToOldSLSprachenportfolioTyp for the same property.
            rpData.SS_Sprachenportfolio = zeugnis.Content.Sprachenportfolio.NewToOldRPSprachenportfolioTyp();
            rpData.T_BeteiligtePersonen = zeugnis.Content.BeteiligtePersonen.RemoveTags();
            // The visibility of the persons involved uses the plain hidden mapping. The student
            // signature below uses the default-true variant.
            rpData.BeteiligtePersonen_ProtokollHidden = zeugnis.Content.BeteiligtePersonenVisibleOverride.NewToOldProtokollHidden();
            rpData.T_Protokolltext = zeugnis.Content.Protokolltext.RemoveTags();
            rpData.T_Ziel = zeugnis.Content.Ziel.RemoveTags();
            // The two school recommendations are copied as is.
            rpData.EmpfehlungRealIGS = zeugnis.Content.EmpfehlungRealschule;
            rpData.EmpfehlungGymnasium = zeugnis.Content.EmpfehlungGymnasium;
            // The report's own protocol date, converted like the other dates.
            rpData.ProtokollDatum = zeugnis.Content.Protokolldatum.StringToDate();
            rpData.EN_GespraechSatzTyp_GespraechSatzTyp = zeugnis.Content.GespraechsatzTyp.NewToOldGespraechsatzTyp();
            rpData.EN_SPSTyp_SPSTyp = zeugnis.Content.SpsTyp.NewToOldSpsTyp();
            // These flags write only true; false and null become null.
            rpData.UseKPProtokoll = zeugnis.Content.UseKPProtokoll == true ? true : null;
            // The transition flag writes only true, while the class label for the transition
            // period is copied unchanged.
            rpData.AbgangUebergangsfrist = zeugnis.Content.AbgangUebergangsfrist == true ? true : null;
            rpData.T_KlassenbezeichnungUebergangsfrist = zeugnis.Content.KlassenbezeichnungUebergangsfrist;
            // The report and its protocol have separate font size factors. The second one is set
            // further down.
            rpData.FontSizeFactor = zeugnis.Content.FontSizeFactor;
            rpData.T_AbgangszeugnisTyp = zeugnis.Content.AbgangszeugnisTyp.NewToOldAbgangszeugnisTyp();
            // The portfolio language is also written on the set header, and here per report from
            // the report's own Content.
            rpData.T_RLP_Sprachenportfolio = zeugnis.Content.SprachenportfolioSprache.NewToOldRPSprachenportfolioSprache();
            rpData.T_SPSTyp_Frei_Text = zeugnis.Content.SpsText;
            // The student signature visibility also uses the variant that defaults to true.
            rpData.Unterschrift_Schueler_ProtokollHidden = zeugnis.Content.UnterschriftSchuelerVisibleOverride.NewToOldProtokollHiddenDefaultTrue();
            rpData.FontSizeFactor_Protokoll = zeugnis.Content.FontSizeFactorProtokoll;
            // Same true-or-null rule as the flags above.
            rpData.Ausnahme_Verbal = zeugnis.Content.AusnahmeVerbal == true ? true : null;

            // benotung is written by whichever state block matches. A report whose state matches
            // none of the five leaves it unset.
            result.benotung = RenvodorXmlWriter.WriteExtension(rpZeugnis);
        }

        // Hessen report. The German sub-areas each carry text, item grades, item texts and a
        // verbal option.
        if (bundesland == BundeslandType.Hessen.Iso)
        {

            // Data is created in the initializer, and heData on the next line is an alias into it.
            var heZeugnis = new HE_Zeugnis() { Data = new HE_2Bis4HEZeugnis2Bis4() };
            HE_2Bis4HEZeugnis2Bis4 heData = heZeugnis.Data;
            // The general assessment text comes from its own area, allgemeineBeurteilung.
            heData.T_Verbalbeurteilung = zeugnis.GetBereich("allgemeineBeurteilung").Text.RemoveTags();
            // Behaviour supplies a whole-area text, then a head grade and a text for each of its
            // two sub-areas.
            heData.T_AVHSVH = zeugnis.GetBereich("sozialLernArbeitsverhalten").Text.RemoveTags();
            heData.HG_Arbeitsverhalten = zeugnis.GetBereich("sozialLernArbeitsverhalten","lernArbeitsverhalten").Note.NewToOldKopfnoteMitSuffix();
            heData.T_ArbeitsverhaltenText = zeugnis.GetBereich("sozialLernArbeitsverhalten","lernArbeitsverhalten").Text.RemoveTags();
            heData.HG_Sozialverhalten = zeugnis.GetBereich("sozialLernArbeitsverhalten","sozialverhalten").Note.NewToOldKopfnoteMitSuffix();
            heData.T_SozialverhaltenText = zeugnis.GetBereich("sozialLernArbeitsverhalten","sozialverhalten").Text.RemoveTags();
            // The item grades and texts belong to the whole behaviour area, not to its sub-areas.
            heData.T_AVHSVH_KP = zeugnis.GetBereich("sozialLernArbeitsverhalten").Items.SerializeKPItemBenotungen();
            heData.T_AVHSVHItemText = zeugnis.GetBereich("sozialLernArbeitsverhalten").Items.SerializeKPItemTexte();
            // With no override set, the attachment for the behaviour items is not shown.
            heData.AVHSVH_AnlageShown = zeugnis.GetBereich("sozialLernArbeitsverhalten").IsVisibleOverrideItems ?? false;
            // Hessen maps the religion label with its own mapper, NewToOldHEReligionLabel.
            heData.RE_ReligionEthik = zeugnis.GetBereich("religion").Label.NewToOldHEReligionLabel();
            heData.G_Religion = zeugnis.GetBereich("religion").Note.NewToOldNoteMitSuffix(bundesland);
            heData.T_ReligionText = zeugnis.GetBereich("religion").Text.RemoveTags();
            // The German grade and text come from the whole area. The four sub-areas below each
            // add a text, item grades, item texts and a verbal option.
            heData.G_Deutsch = zeugnis.GetBereich("deutsch").Note.NewToOldNoteMitSuffix(bundesland);
            heData.T_DeutschText = zeugnis.GetBereich("deutsch").Text.RemoveTags();
            heData.T_Deutsch_Sprechen_Zuhoeren = zeugnis.GetBereich("deutsch", "sprechenZuhoeren").Text.RemoveTags();
            heData.T_Deutsch_Sprechen_Zuhoeren_KP = zeugnis.GetBereich("deutsch", "sprechenZuhoeren").Items.SerializeKPItemBenotungen();
            heData.T_Deutsch_Sprechen_ZuhoerenItemText
                = zeugnis.GetBereich("deutsch", "sprechenZuhoeren").Items.SerializeKPItemTexte();
            // The verbal option is derived from the text visibility override by
            // NewToOldHEVerbalOpt.
            heData.Deutsch_Sprechen_Zuhoeren_VerbalOpt =
                zeugnis.GetBereich("deutsch", "sprechenZuhoeren").IsVisibleOverrideText.NewToOldHEVerbalOpt();
            heData.T_Deusch_Texte_Verfassen = zeugnis.GetBereich("deutsch","texteVerfassen").Text.RemoveTags();
            heData.T_Deusch_Texte_Verfassen_KP = zeugnis.GetBereich("deutsch","texteVerfassen").Items.SerializeKPItemBenotungen();
            heData.T_Deusch_Texte_VerfassenItemText = zeugnis.GetBereich("deutsch","texteVerfassen").Items.SerializeKPItemTexte();
            heData.Deusch_Texte_Verfassen_VerbalOpt = zeugnis.GetBereich("deutsch","texteVerfassen").IsVisibleOverrideText.NewToOldHEVerbalOpt();
            heData.T_Deutsch_Lesen_UmgangTxtMedien = zeugnis.GetBereich("deutsch","lesen").Text.RemoveTags();
            heData.T_Deutsch_Lesen_UmgangTxtMedien_KP = zeugnis.GetBereich("deutsch","lesen").Items.SerializeKPItemBenotungen();
            heData.T_Deutsch_Lesen_UmgangTxtMedienItemText = zeugnis.GetBereich("deutsch","lesen").Items.SerializeKPItemTexte();
            heData.Deutsch_Lesen_UmgangTxtMedien_VerbalOpt = zeugnis.GetBereich("deutsch","lesen").IsVisibleOverrideText.NewToOldHEVerbalOpt();
            heData.T_Deutsch_Sprache_Untersuchen = zeugnis.GetBereich("deutsch","spracheUntersuchen").Text.RemoveTags();
            heData.T_Deutsch_Sprache_Untersuchen_KP = zeugnis.GetBereich("deutsch","spracheUntersuchen").Items.SerializeKPItemBenotungen();
            heData.T_Deutsch_Sprache_UntersuchenItemText = zeugnis.GetBereich("deutsch","spracheUntersuchen").Items.SerializeKPItemTexte();
            heData.Deutsch_Sprache_Untersuchen_VerbalOpt = zeugnis.GetBereich("deutsch","spracheUntersuchen").IsVisibleOverrideText.NewToOldHEVerbalOpt();
            // General studies and maths carry only a grade and a text.
            heData.G_Sachunterricht = zeugnis.GetBereich("sachunterricht").Note.NewToOldNoteMitSuffix(bundesland);
            heData.T_SachunterrichtText = zeugnis.GetBereich("sachunterricht").Text.RemoveTags();
            heData.G_Mathematik = zeugnis.GetBereich("mathematik").Note.NewToOldNoteMitSuffix(bundesland);
            heData.T_MathematikText = zeugnis.GetBereich("mathematik").Text.RemoveTags();
            // The art grade is read from the bildendeKunst area.
            heData.G_KuWeGe = zeugnis.GetBereich("bildendeKunst").Note.NewToOldNoteMitSuffix(bundesland);
            heData.T_KunstText = zeugnis.GetBereich("bildendeKunst").Text.RemoveTags();
            heData.G_Musik = zeugnis.GetBereich("musik").Note.NewToOldNoteMitSuffix(bundesland);
            heData.T_MusikText = zeugnis.GetBereich("musik").Text.RemoveTags();
            // The sport label is mapped to the old sport type.
            heData.T_SportTyp = zeugnis.GetBereich("sport").Label.NewToOldHESportLabel();
            heData.G_Sport = zeugnis.GetBereich("sport").Note.NewToOldNoteMitSuffix(bundesland);
            heData.T_SportText = zeugnis.GetBereich("sport").Text.RemoveTags();
            // The foreign language name is the area's label, copied unchanged.
            heData.T_FremdspracheBezeichnung = zeugnis.GetBereich("fremdsprache").Label;
            heData.G_Fremdsprache = zeugnis.GetBereich("fremdsprache").Note.NewToOldNoteMitSuffix(bundesland);
            heData.T_EinfFremdspracheText = zeugnis.GetBereich("fremdsprache").Text.RemoveTags();
            // The heritage language name is also the raw label.
            heData.T_Herkunftssprachbezeichnung = zeugnis.GetBereich("herkunftssprache").Label;
            heData.G_Herkunftssprache = zeugnis.GetBereich("herkunftssprache").Note.NewToOldNoteMitSuffix(bundesland);
            heData.T_KursHerkunftsspracheText = zeugnis.GetBereich("herkunftssprache").Text.RemoveTags();
            // Elective lessons are hidden only when the heritage language override is explicitly
            // false. When it is null, they stay shown.
            heData.Wahlunterricht_Hidden = (zeugnis.GetBereich("herkunftssprache").IsVisibleOverride == false);
            // The language support course text comes from the sprachkompetenz area.
            heData.T_KursFörderSprachkompetenzText = zeugnis.GetBereich("sprachkompetenz").Text.RemoveTags();
            // Intensive-class subjects are stored as a JSON list of subject and grade pairs, one
            // per area with this key. An empty result gives "[]".
            heData.T_IK_Regelunterricht = JsonConvert.SerializeObject(zeugnis.GetBereiche("regelfach").Select(b => new HEFachNote() {Fach = b.Label, Note = b.Note.NewToOldNoteMitSuffix(bundesland)}).ToList());
            // Same form as the regular-subject list. Example: two areas with key freiwilligesFach
            // give a JSON list of two entries, each with Fach and Note.
            heData.T_IK_FreiwilligerUnterricht = JsonConvert.SerializeObject(zeugnis.GetBereiche("freiwilligesFach").Select(b => new HEFachNote() {Fach = b.Label, Note = b.Note.NewToOldNoteMitSuffix(bundesland)}).ToList());
            // The intensive German grades come from four sub-areas of deutschIntensiv, with their
            // own keys.
            heData.G_IK_Hoeren = zeugnis.GetBereich("deutschIntensiv","zuhoeren").Note.NewToOldNoteMitSuffix(bundesland);
            heData.G_IK_Lesen = zeugnis.GetBereich("deutschIntensiv","lesen").Note.NewToOldNoteMitSuffix(bundesland);
            heData.G_IK_Sprechen = zeugnis.GetBereich("deutschIntensiv","sprechen").Note.NewToOldNoteMitSuffix(bundesland);
            heData.G_IK_Schreiben = zeugnis.GetBereich("deutschIntensiv","texteVerfassen").Note.NewToOldNoteMitSuffix(bundesland);
            // The two restriction fields are mapped like in the Saarland block, without the
            // free-text variant.
            heData.BS_Beschraenkung = zeugnis.Content.Beschraenkung.NewToOldBeschraenkungTyp();
            heData.BS_BeschraenkungAnlage = zeugnis.Content.BeschraenkungAnlage.NewToOldBeschraenkungTyp();
            // Separate font size factors for the report and its attachment.
            heData.FontSizeFactor = zeugnis.Content.FontSizeFactor;
            heData.FontSizeFactorAnlage = zeugnis.Content.FontSizeFactorAnlage;
            heData.T_Bemerkungen = zeugnis.Content.Bemerkungen.RemoveTags();
            // The participation text is copied without tag removal.
            heData.T_Teilgenommen = zeugnis.Content.Teilgenommen;
            // The behaviour type comes from the whole area, not from one of its fields.
            heData.EN_AVSVTyp_AVSVTyp = zeugnis.GetBereich("sozialLernArbeitsverhalten").NewToOldHESlaTyp();
            // One new attachment type maps to two old fields: the attachment type and the form
            // type.
            var heAnlageTyp = zeugnis.Content.AnlageTyp.NewToOldHEAnlageTyp();
            // Item1 of the mapped pair fills the attachment type.
            heData.NAT_AnlageTyp = heAnlageTyp.Item1;
            // Item2 of the same pair fills the attachment form type.
            heData.EN_AnlageFormulartyp_AnlageFormulartyp = heAnlageTyp.Item2;
            // The three attachment texts have tags removed.
            heData.T_AnlageFreierText = zeugnis.Content.AnlageFreitext.RemoveTags();
            heData.T_BemerkungDeutschAnlage = zeugnis.Content.BemerkungDeutschAnlage.RemoveTags();
            heData.T_BemerkungAsvAnlage = zeugnis.Content.BemerkungAsvAnlage.RemoveTags();
            heData.T_SchulbesuchsjahrText = zeugnis.Content.SchulbesuchsjahrText;
            // The class or learning group value is copied as is.
            heData.EN_KlasseLerngruppe_KlasseLerngruppe = zeugnis.Content.KlasseLerngruppe;
            // Only sets the flag for the exact type "Intensiv". For other types the field keeps
            // its default.
            if (zeugnis.Content.SchuelerTyp == "Intensiv")
            {
                heData.Intensivklasse = true;
            }
            // The intensive class period is converted from its two stored date strings.
            heData.IK_Von = zeugnis.Content.IntensivklasseVon.StringToDate();
            heData.IK_Bis = zeugnis.Content.IntensivklasseBis.StringToDate();
            // The intensive class type is copied as is. The flexible grade level follows it.
            heData.EN_IntensivKlasseKurs_IntensivKlasseKurs = zeugnis.Content.IntensivklasseTyp;
            heData.T_KlassenstufeFlex = zeugnis.Content.KlassenstufeFlex;

            // Only a Hessen report gets this extension.
            result.benotung = RenvodorXmlWriter.WriteExtension(heZeugnis);
        }
            
        // Lower Saxony report. The heritage language field receives the area's label, not its
        // text.
        if (bundesland == BundeslandType.NDS.Iso) // Niedersachsen
        {
            // NI_Zeugnis
            var niZeugnis = new NI_Zeugnis() { Data = new NDS_3_4Data()};
            // Alias into niZeugnis.Data, which the initializer created.
            NDS_3_4Data niData = niZeugnis.Data;
            // The two behaviour texts come from sub-areas. No behaviour grade is written for this
            // state.
            niData.T_Arbeitsverhalten = zeugnis.GetBereich("sozialLernArbeitsverhalten","lernArbeitsverhalten").Text.RemoveTags();
            niData.T_Sozialverhalten = zeugnis.GetBereich("sozialLernArbeitsverhalten","sozialverhalten").Text.RemoveTags();
            // German has a grade, a whole-area text and three sub-area texts.
            niData.G_Deutsch_Note = zeugnis.GetBereich("deutsch").Note.NewToOldNoteMitSuffix(bundesland);
            niData.T_Deutsch = zeugnis.GetBereich("deutsch").Text.RemoveTags();
            niData.T_Deutsch_Lesen_Texte_Umgehen = zeugnis.GetBereich("deutsch","lesen").Text.RemoveTags();
            niData.T_Deutsch_Schreiben_Texte_Verfassen = zeugnis.GetBereich("deutsch","texteVerfassen").Text.RemoveTags();
            niData.T_Deutsch_Sprechen_Zuhoeren = zeugnis.GetBereich("deutsch","sprechenZuhoeren").Text.RemoveTags();
            niData.G_Mathematik_Note = zeugnis.GetBereich("mathematik").Note.NewToOldNoteMitSuffix(bundesland);
            niData.T_Mathematik = zeugnis.GetBereich("mathematik").Text.RemoveTags();
            // The maths sub-area keys here (zahlenOperationen, groessenMessen, raumForm) differ
            // from those of the other states.
            niData.T_Mathe_Zahlen_Operationen = zeugnis.GetBereich("mathematik","zahlenOperationen").Text.RemoveTags();
            niData.T_Mathe_Groessen_Messen = zeugnis.GetBereich("mathematik","groessenMessen").Text.RemoveTags();
            niData.T_Mathe_Raum_Form = zeugnis.GetBereich("mathematik","raumForm").Text.RemoveTags();
            // The foreign language grade comes from the whole area, and its four sub-areas supply
            // only texts.
            niData.G_Fremdsprache_Note = zeugnis.GetBereich("fremdsprache").Note.NewToOldNoteMitSuffix(bundesland);
            niData.T_Fremdsprache_Kommunikative_Fertigkeiten = zeugnis.GetBereich("fremdsprache","kommunikativeFertigkeiten").Text.RemoveTags();
            niData.T_Fremdsprache_Verfuegung_Sprachliche_Mittel = zeugnis.GetBereich("fremdsprache","verfuegungSprachlicheMittel").Text.RemoveTags();
            niData.T_Fremdsprache_Interkulturelle_Kompetenzen = zeugnis.GetBereich("fremdsprache","interkulturelleKompetenzen").Text.RemoveTags();
            niData.T_Fremdsprache_Methodenkompetenzen = zeugnis.GetBereich("fremdsprache","methodenkompetenzen").Text.RemoveTags();
            niData.G_Sachunterricht_Note = zeugnis.GetBereich("sachunterricht").Note.NewToOldNoteMitSuffix(bundesland);
            niData.T_Sachunterricht = zeugnis.GetBereich("sachunterricht").Text.RemoveTags();
            // General studies splits into five sub-area texts after the whole-area grade and text.
            niData.T_Sachunterricht_Zeit_Geschichte = zeugnis.GetBereich("sachunterricht","zeitGeschichte").Text.RemoveTags();
            niData.T_Sachunterricht_Gesellschaft_Politik = zeugnis.GetBereich("sachunterricht","gesellschaftPolitik").Text.RemoveTags();
            niData.T_Sachunterricht_Raum = zeugnis.GetBereich("sachunterricht","raum").Text.RemoveTags();
            niData.T_Sachunterricht_Natur = zeugnis.GetBereich("sachunterricht","natur").Text.RemoveTags();
            niData.T_Sachunterricht_Technik = zeugnis.GetBereich("sachunterricht","technik").Text.RemoveTags();
            niData.G_Religion_Note = zeugnis.GetBereich("religion").Note.NewToOldNoteMitSuffix(bundesland);
            niData.T_Religion = zeugnis.GetBereich("religion").Text.RemoveTags();
            niData.G_Musik_Note = zeugnis.GetBereich("musik").Note.NewToOldNoteMitSuffix(bundesland);
            niData.T_Musik = zeugnis.GetBereich("musik").Text.RemoveTags();
            niData.G_Kunst_Note = zeugnis.GetBereich("bildendeKunst").Note.NewToOldNoteMitSuffix(bundesland);
            niData.T_Kunst = zeugnis.GetBereich("bildendeKunst").Text.RemoveTags();
            // Crafts and design are separate areas, each with a grade and a text.
            niData.G_Werken_Note = zeugnis.GetBereich("werken").Note.NewToOldNoteMitSuffix(bundesland);
            niData.T_Werken = zeugnis.GetBereich("werken").Text.RemoveTags();
            niData.G_Gestalten_Note = zeugnis.GetBereich("gestalten").Note.NewToOldNoteMitSuffix(bundesland);
            niData.T_Gestalten = zeugnis.GetBereich("gestalten").Text.RemoveTags();
            niData.G_Sport_Note = zeugnis.GetBereich("sport").Note.NewToOldNoteMitSuffix(bundesland);
            niData.T_Sport = zeugnis.GetBereich("sport").Text.RemoveTags();
            niData.G_Herkunftssprache_Note = zeugnis.GetBereich("herkunftssprache").Note.NewToOldNoteMitSuffix(bundesland);
            niData.T_Herkunftssprache = zeugnis.GetBereich("herkunftssprache").Label;
            // Values and norms supply only a text, with no grade.
            niData.T_WerteNormen = zeugnis.GetBereich("werteNormen").Text.RemoveTags();
            // The learning level texts for German come from four sub-areas of lernstandDeutsch.
            niData.T_Lernstand_Deutsch_HoerSehverstehen = zeugnis.GetBereich("lernstandDeutsch","hoerverstehen").Text.RemoveTags();
            niData.T_Lernstand_Deutsch_Leseverstehen = zeugnis.GetBereich("lernstandDeutsch","lesen").Text.RemoveTags();
            niData.T_Lernstand_Deutsch_Schreiben = zeugnis.GetBereich("lernstandDeutsch","texteVerfassen").Text.RemoveTags();
            niData.T_Lernstand_Deutsch_Muendlich = zeugnis.GetBereich("lernstandDeutsch","muendlich").Text.RemoveTags();
            // The plain English level field is filled from the listening sub-area.
            niData.T_Lernstand_Englisch = zeugnis.GetBereich("lernstandEnglisch","hoerverstehen").Text.RemoveTags();
            // The key of the last English sub-area is used as written, sprachermittlung.
            niData.T_Lernstand_Englisch_Sprechen = zeugnis.GetBereich("lernstandEnglisch","sprechenZuhoeren").Text.RemoveTags();
            niData.T_Lernstand_Englisch_Leseverstehen = zeugnis.GetBereich("lernstandEnglisch","lesen").Text.RemoveTags();
            niData.T_Lernstand_Englisch_Schreiben = zeugnis.GetBereich("lernstandEnglisch","texteVerfassen").Text.RemoveTags();
            niData.T_Lernstand_Englisch_Sprachmittlung = zeugnis.GetBereich("lernstandEnglisch","sprachermittlung").Text.RemoveTags();
            // Maths, other subjects, multilingualism and methods each have a single learning level
            // text.
            niData.T_Lernstand_Mathematik = zeugnis.GetBereich("lernstandMathematik").Text.RemoveTags();
            niData.T_Lernstand_WeitereFaecher = zeugnis.GetBereich("lernstandWeitereFaecher").Text.RemoveTags();
            niData.T_Lernstand_Mehrsprachigkeit = zeugnis.GetBereich("lernstandMehrsprachigkeit").Text.RemoveTags();
            niData.T_Lernstand_Methodenkompetenzen = zeugnis.GetBereich("lernstandMethodenkompetenzen").Text.RemoveTags();
            // The free text comes from the bericht area.
            niData.T_Freier_Text = zeugnis.GetBereich("bericht").Text.RemoveTags();
            // Subject texts are stored as a JSON list of subject and text pairs, with tags
            // stripped from each text.
            niData.T_Fachtexte = JsonConvert.SerializeObject(zeugnis.GetBereiche("lernFach").Select(b => new NIFachText() {Fach = b.Label, Text = b.Text.RemoveTags()}).ToList());
            // True only when the type is exactly "Bericht" (a case-sensitive match). Any other
            // value, including null, gives false.
            niData.Berichtszeugnis = (zeugnis.Content.NormalTyp == "Bericht" ? true : false);
            // The learning and mental type values are copied as is.
            niData.T_Lern_Typ = zeugnis.Content.LernTyp;
            niData.T_Geistig_Typ = zeugnis.Content.GeistigTyp;
            // Working groups, interests and remarks have tags removed.
            niData.T_Arbeitsgemeinschaften = zeugnis.Content.Arbeitsgemeinschaften.RemoveTags();
            niData.T_Interessen = zeugnis.Content.Interessen.RemoveTags();
            niData.T_Bemerkungen = zeugnis.Content.Bemerkungen.RemoveTags();
            // Leaving date and leaving school year are copied as stored, without StringToDate.
            niData.T_AbgDatum = zeugnis.Content.Abgangsdatum;
            niData.T_AbgSchuljahr = zeugnis.Content.Abgangsschuljahr;
            // The learning level description flag comes from AnlageLernstandAktiv.
            niData.Lernstandsbeschreibung = zeugnis.Content.AnlageLernstandAktiv;
            // Report and learning level have separate font size factors.
            niData.FontSizeFactor = zeugnis.Content.FontSizeFactor;
            niData.Lernstand_FontSizeFactor = zeugnis.Content.FontSizeFactorLernstand;
            // Only the recommendations have tags removed. The support and admission fields below
            // are copied as is.
            niData.T_Lernstand_Empfehlungen = zeugnis.Content.LernstandEmpfehlungen.RemoveTags();
            niData.T_Lernstand_SprachfoerderAm = zeugnis.Content.LernstandSprachfoerderAm;
            niData.T_Lernstand_Sprachfoerderart = zeugnis.Content.LernstandSprachfoerderart;
            niData.T_Lernstand_AufnahmeAm = zeugnis.Content.LernstandAufnahmeAm;
            niData.T_Bezeichnung_PaedagogischerMitarbeiter = zeugnis.Content.BezeichnungPaedagogischerMitarbeiter;

            // Only an NDS report gets this extension.
            result.benotung = RenvodorXmlWriter.WriteExtension(niZeugnis);
        }

        // Baden-Württemberg report. Each subject has a grade, an attachment text, item grades and
        // item texts, and the visibility of the attachment protocol.
        if (bundesland == BundeslandType.BW.Iso)
        {
            // Data is created in the initializer, and bwData is an alias into it.
            var bwZeugnis = new BW_Zeugnis() { Data = new BW_ZeugnisData()};
            BW_ZeugnisData bwData = bwZeugnis.Data;
            // Social behaviour supplies its report text, its attachment text from Zusatztext, and
            // its item grades and texts.
            bwData.T_Verhalten = zeugnis.GetBereich("sozialLernArbeitsverhalten", "sozialverhalten").Text.RemoveTags();
            bwData.T_Sozialverhalten_Beilage = zeugnis.GetBereich("sozialLernArbeitsverhalten", "sozialverhalten").Zusatztext.RemoveTags();
            bwData.T_Sozialverhalten_KP = zeugnis.GetBereich("sozialLernArbeitsverhalten", "sozialverhalten").Items.SerializeKPItemBenotungen();
            bwData.T_SozialverhaltenItemText = zeugnis.GetBereich("sozialLernArbeitsverhalten", "sozialverhalten").Items.SerializeKPItemTexte();
            // Working and learning behaviour have one text each, with no items.
            bwData.T_Arbeiten = zeugnis.GetBereich("sozialLernArbeitsverhalten", "arbeitsverhalten").Text.RemoveTags();
            bwData.T_Lernen = zeugnis.GetBereich("sozialLernArbeitsverhalten", "lernverhalten").Text.RemoveTags();
            // The learning and working behaviour sub-area provides both the general assessment
            // text and the attachment text.
            bwData.T_Allgemeine_Beurteilung = zeugnis.GetBereich("sozialLernArbeitsverhalten", "lernArbeitsverhalten").Text.RemoveTags();
            bwData.T_ArbeitenLernen_Beilage = zeugnis.GetBereich("sozialLernArbeitsverhalten", "lernArbeitsverhalten").Zusatztext.RemoveTags();
						// The three sub-areas collaboration, independent work and care supply only
						// item grades and texts. They use the same keys as the BW set block.
						bwData.T_ArbeitenLernen_Zusammenarbeit_KP = zeugnis.GetBereich("sozialLernArbeitsverhalten", "zusammenarbeit").Items.SerializeKPItemBenotungen();
            bwData.T_ArbeitenLernen_ZusammenarbeitItemText = zeugnis.GetBereich("sozialLernArbeitsverhalten", "zusammenarbeit").Items.SerializeKPItemTexte();
						bwData.T_ArbeitenLernen_Eigenstaendig_KP = zeugnis.GetBereich("sozialLernArbeitsverhalten", "eigenstaendigesArbeiten").Items.SerializeKPItemBenotungen();
            bwData.T_ArbeitenLernen_EigenstaendigItemText = zeugnis.GetBereich("sozialLernArbeitsverhalten", "eigenstaendigesArbeiten").Items.SerializeKPItemTexte();
						bwData.T_ArbeitenLernen_Sorgfalt_KP = zeugnis.GetBereich("sozialLernArbeitsverhalten", "sorgfalt").Items.SerializeKPItemBenotungen();
            bwData.T_ArbeitenLernen_SorgfaltItemText = zeugnis.GetBereich("sozialLernArbeitsverhalten", "sorgfalt").Items.SerializeKPItemTexte();
						// Each subject from German onwards has a grade, an attachment text,
						// sub-area or area items and a protocol visibility flag.
						bwData.G_Deutsch = zeugnis.GetBereich("deutsch").Note.NewToOldNoteMitSuffix(bundesland);
            bwData.T_Deutsch_Beilage = zeugnis.GetBereich("deutsch").Zusatztext.RemoveTags();
						bwData.T_Deutsch_Sprechen_Zuhoeren_KP = zeugnis.GetBereich("deutsch","sprechenZuhoeren").Items.SerializeKPItemBenotungen();
            bwData.T_Deutsch_Sprechen_ZuhoerenItemText = zeugnis.GetBereich("deutsch","sprechenZuhoeren").Items.SerializeKPItemTexte();
						bwData.T_Deutsch_Texte_Schreiben_KP = zeugnis.GetBereich("deutsch","texteVerfassen").Items.SerializeKPItemBenotungen();
            bwData.T_Deutsch_Texte_SchreibenItemText = zeugnis.GetBereich("deutsch","texteVerfassen").Items.SerializeKPItemTexte();
						bwData.T_Deutsch_Lesen_KP = zeugnis.GetBereich("deutsch","lesen").Items.SerializeKPItemBenotungen();
            bwData.T_Deutsch_LesenItemText = zeugnis.GetBereich("deutsch","lesen").Items.SerializeKPItemTexte();
						bwData.T_Deutsch_Sprache_Untersuchen_KP = zeugnis.GetBereich("deutsch","spracheUntersuchen").Items.SerializeKPItemBenotungen();
            bwData.T_Deutsch_Sprache_UntersuchenItemText = zeugnis.GetBereich("deutsch","spracheUntersuchen").Items.SerializeKPItemTexte();
						bwData.T_Deutsch_Rechtschreiben_KP = zeugnis.GetBereich("deutsch","rechtschreiben").Items.SerializeKPItemBenotungen();
            bwData.T_Deutsch_RechtschreibenItemText = zeugnis.GetBereich("deutsch","rechtschreiben").Items.SerializeKPItemTexte();
            // The German attachment visibility is mapped with NewToOldProtokollHidden, as for the
            // other BW subjects.
            bwData.Deutsch_Beilage_ProtokollHidden = zeugnis.GetBereich("deutsch").IsVisibleOverrideZusatztext.NewToOldProtokollHidden();
						bwData.G_Mathematik = zeugnis.GetBereich("mathematik").Note.NewToOldNoteMitSuffix(bundesland);
            bwData.T_Mathe_Beilage = zeugnis.GetBereich("mathematik").Zusatztext.RemoveTags();
						// The maths item keys zahlen, groessen, raum and daten are the ones the BW
						// set stores item definitions for.
						bwData.T_Mathe_Zahlen_KP = zeugnis.GetBereich("mathematik","zahlen").Items.SerializeKPItemBenotungen();
            bwData.T_Mathe_ZahlenItemText = zeugnis.GetBereich("mathematik","zahlen").Items.SerializeKPItemTexte();
						bwData.T_Mathe_Groessen_KP = zeugnis.GetBereich("mathematik","groessen").Items.SerializeKPItemBenotungen();
            bwData.T_Mathe_GroessenItemText = zeugnis.GetBereich("mathematik","groessen").Items.SerializeKPItemTexte();
						bwData.T_Mathe_Raum_KP = zeugnis.GetBereich("mathematik","raum").Items.SerializeKPItemBenotungen();
            bwData.T_Mathe_RaumItemText = zeugnis.GetBereich("mathematik","raum").Items.SerializeKPItemTexte();
						bwData.T_Mathe_Daten_KP = zeugnis.GetBereich("mathematik","daten").Items.SerializeKPItemBenotungen();
            bwData.T_Mathe_DatenItemText = zeugnis.GetBereich("mathematik","daten").Items.SerializeKPItemTexte();
            bwData.Mathe_Beilage_ProtokollHidden = zeugnis.GetBereich("mathematik").IsVisibleOverrideZusatztext.NewToOldProtokollHidden();
            // The foreign language grade is read from the fremdsprache area.
            bwData.G_Fremdsprache_Franz = zeugnis.GetBereich("fremdsprache").Note.NewToOldNoteMitSuffix(bundesland);
            bwData.T_Fremdsprache_Beilage = zeugnis.GetBereich("fremdsprache").Zusatztext.RemoveTags();
						bwData.T_Fremdsprache_KP = zeugnis.GetBereich("fremdsprache").Items.SerializeKPItemBenotungen();
            bwData.T_FremdspracheItemText = zeugnis.GetBereich("fremdsprache").Items.SerializeKPItemTexte();
            bwData.Fremdsprache_Beilage_ProtokollHidden = zeugnis.GetBereich("fremdsprache").IsVisibleOverrideZusatztext.NewToOldProtokollHidden();
            // The science-and-society subject grade is read from the "sachunterricht" area.
            bwData.G_Mensch_Natur_Kultur = zeugnis.GetBereich("sachunterricht").Note.NewToOldNoteMitSuffix(bundesland);
            bwData.T_Sachunterricht_Beilage = zeugnis.GetBereich("sachunterricht").Zusatztext.RemoveTags();
						bwData.T_Sachunterricht_KP = zeugnis.GetBereich("sachunterricht").Items.SerializeKPItemBenotungen();
            bwData.T_SachunterrichtItemText = zeugnis.GetBereich("sachunterricht").Items.SerializeKPItemTexte();
            bwData.Sachunterricht_Beilage_ProtokollHidden = zeugnis.GetBereich("sachunterricht").IsVisibleOverrideZusatztext.NewToOldProtokollHidden();
            bwData.G_Musik = zeugnis.GetBereich("musik").Note.NewToOldNoteMitSuffix(bundesland);
            bwData.T_Musik_Beilage = zeugnis.GetBereich("musik").Zusatztext.RemoveTags();
						bwData.T_Musik_KP = zeugnis.GetBereich("musik").Items.SerializeKPItemBenotungen();
            bwData.T_MusikItemText = zeugnis.GetBereich("musik").Items.SerializeKPItemTexte();
            bwData.Musik_Beilage_ProtokollHidden = zeugnis.GetBereich("musik").IsVisibleOverrideZusatztext.NewToOldProtokollHidden();
            // The art grade is read from the bildendeKunst area, and the sport grade below from
            // sport.
            bwData.G_Kunst_Werken = zeugnis.GetBereich("bildendeKunst").Note.NewToOldNoteMitSuffix(bundesland);
            bwData.T_Kunst_Beilage = zeugnis.GetBereich("bildendeKunst").Zusatztext.RemoveTags();
						bwData.T_Kunst_KP = zeugnis.GetBereich("bildendeKunst").Items.SerializeKPItemBenotungen();
            bwData.T_KunstItemText = zeugnis.GetBereich("bildendeKunst").Items.SerializeKPItemTexte();
            bwData.Kunst_Beilage_ProtokollHidden = zeugnis.GetBereich("bildendeKunst").IsVisibleOverrideZusatztext.NewToOldProtokollHidden();
            bwData.G_Bewegung_Spiel_Sport = zeugnis.GetBereich("sport").Note.NewToOldNoteMitSuffix(bundesland);
            bwData.T_Sport_Beilage = zeugnis.GetBereich("sport").Zusatztext.RemoveTags();
						bwData.T_Sport_KP = zeugnis.GetBereich("sport").Items.SerializeKPItemBenotungen();
            bwData.T_SportItemText = zeugnis.GetBereich("sport").Items.SerializeKPItemTexte();
            bwData.Sport_Beilage_ProtokollHidden = zeugnis.GetBereich("sport").IsVisibleOverrideZusatztext.NewToOldProtokollHidden();
            bwData.G_Religion = zeugnis.GetBereich("religion").Note.NewToOldNoteMitSuffix(bundesland);
            bwData.T_Religion_Beilage = zeugnis.GetBereich("religion").Zusatztext.RemoveTags();
						bwData.T_Religion_KP = zeugnis.GetBereich("religion").Items.SerializeKPItemBenotungen();
            bwData.T_ReligionItemText = zeugnis.GetBereich("religion").Items.SerializeKPItemTexte();
            bwData.Religion_Beilage_ProtokollHidden = zeugnis.GetBereich("religion").IsVisibleOverrideZusatztext.NewToOldProtokollHidden();
            // Handwriting has only a grade and a text.
            bwData.G_Schrift_Gestaltung = zeugnis.GetBereich("schrift").Note.NewToOldNoteMitSuffix(bundesland);
            bwData.T_Schrift_Gestaltung_Text = zeugnis.GetBereich("schrift").Text.RemoveTags();
            // The religious education choice is mapped to the old denomination type.
            bwData.EN_BWKonfession_Religion_Konfession = zeugnis.Content.Religionsunterricht.NewToOldBWReligionsunterricht();
            bwData.T_Hinweise = zeugnis.Content.Hinweise.RemoveTags();
            bwData.T_Bemerkungen = zeugnis.Content.Bemerkungen.RemoveTags();
						// Whether a meeting is wanted is mapped with
						// NewToOldBWGespraechErwuenscht.
						bwData.N_Gespraech = zeugnis.Content.GespraechErwuenscht.NewToOldBWGespraechErwuenscht();
            bwData.FontSizeFactor = zeugnis.Content.FontSizeFactor;
						// The attachment font size is read from FontSizeFactorBeilage.
						bwData.FontSizeFactorAnlage = zeugnis.Content.FontSizeFactorBeilage;
            // The BW attachment type comes from BeilageTyp, mapped by NewToOldBWBeilageTyp.
            bwData.NAT_AnlageTyp = zeugnis.Content.BeilageTyp.NewToOldBWBeilageTyp();
            // Only a BW report gets this extension.
            result.benotung = RenvodorXmlWriter.WriteExtension(bwZeugnis);
        }
            
        // The common fields are always set. benotung holds the state part or stays unset.
        return result;
    }
        
    /// <summary>
    /// Builds the import entry for this class. The class GUID is used when present, otherwise a
    /// fresh one. The same value goes into AlreadyImported and Guid, so the entry counts as already
    /// imported under its own id.
    /// </summary>
    public JahrgangItemData ConvertToJahrgangXml(JahrgangContainer jahrgang, string name, string vorname)
    {
        // The import entry is built independently of the documents above.
        var result = new JahrgangItemData();
        // A GUID is created on every call, even when the class already has one and it goes unused.
        var guid = Guid.NewGuid().ToString();
        result.AlreadyImported.Add(jahrgang.Guid ?? guid);
        result.Guid = jahrgang.Guid ?? guid;
        // Example: with class lead "A" and school lead "B" for name "N" and first name "V", the
        // title is "Jahrgang A.B - N, V".
        result.Title = $"Jahrgang {jahrgang.Content.Klassenleitung}.{jahrgang.Content.Schulleitung} - {name}, {vorname}";

        // Guid and AlreadyImported hold the same value after the two assignments above.
        return result;
    }
        
    /// <summary>
    /// Builds the transfer record for the class. Only the hash of the password is stored, never the
    /// password itself.
    /// </summary>
    public TransferItemData CreateTransferXml(string password, Benutzer benutzer, JahrgangContainer jahrgang)
    {
        // A new record is created for each call. Nothing is read back from earlier transfers.
        var transferItemData = new TransferItemData();
        // The database version is a fixed value of 1.
        transferItemData.DatabaseVersion = 1;
        // A new Guid is made on every call, so two transfers of the same class get different ids.
        // ConvertToJahrgangXml reuses the class Guid instead.
        transferItemData.Guid = Guid.NewGuid();
        // The customer number is read from the user, so benutzer must not be null.
        transferItemData.Kundennummer = benutzer.Kundennummer;
        // The current set chooses which half-year, school year and class text appear in the
        // summary.
        var zeugnissatz = jahrgang.GetCurrentZeugnissatz();
        // Halbjahr 0 reads as a half-year report; any other value reads as a full-year report.
        // With no current set, Halbjahr is null, which also gives the full-year text, and the
        // school year and class stay blank. Example: "2023/24 Halbjahreszeugnis Klasse: 3a".
        var info = $"{zeugnissatz?.Schuljahr} {(zeugnissatz?.Halbjahr == 0 ? "Halbjahreszeugnis" : "Jahreszeugnis")} Klasse: {zeugnissatz?.Content?.Klassenbezeichnung}";
        // The summary string is stored as built, with any missing parts left empty.
        transferItemData.ZeugnisInfo = info;
        // The hash is computed here, so the password is not kept in the returned object.
        transferItemData.PasswordHash = Server.Auth.PasswordHelper.ComputePasswordHash(password);
        // The returned record holds the customer number, a new Guid, the summary and the hash, and
        // not the password itself.
        return transferItemData;
    }
}
