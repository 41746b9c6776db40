/*
 * Maps school-report XML documents onto plain classes for System.Xml.Serialization.XmlSerializer,
 * binding each public property to one child element through the name in its XmlElement attribute.
 * BW_Zeugnis and HE_Zeugnis read a DocumentElement root, and BW_Zeugnissatz reads a NewDataSet
 * root. Each wrapper holds a single Data element whose children fill the matching data class. Text
 * fields stay strings, so no grade or text is parsed or checked here; only the nullable int and
 * bool members are converted. Elements in the input that no property maps are skipped when
 * reading.
 */
using System.Xml.Serialization;

namespace PriraRen.DataXml
{
    #region Baden-Württemberg
    /// <summary>
    /// Holds the children of one Data element under a DocumentElement root. Most members are
    /// strings copied as-is to and from element text. The FontSizeFactor and ProtokollHidden
    /// members are nullable value types, each paired with a ShouldSerialize method so that an unset
    /// value writes no element. A property whose element is absent from the input keeps its default
    /// of null.
    /// </summary>
    public class BW_ZeugnisData {

        /// <summary>
        /// The ElementName strings are the contract with the XML, and XML names are case-sensitive.
        /// Changing one, even only its casing, makes reading silently leave that property null and
        /// makes writing emit an element the other side won't match.
        /// </summary>
        [XmlElement(ElementName="T_Verhalten")]
        public string T_Verhalten { get; set; }

        [XmlElement(ElementName="T_Arbeiten")]
        public string T_Arbeiten { get; set; }

        [XmlElement(ElementName="T_Lernen")]
        public string T_Lernen { get; set; }

        /// <summary>
        /// An absent element leaves this null, while an empty &lt;G_Religion/&gt; gives an empty
        /// string, so code that tests only for null treats the two cases differently; the same
        /// holds for every string member.
        /// </summary>
        [XmlElement(ElementName="G_Religion")]
        public string G_Religion { get; set; }

        [XmlElement(ElementName="EN_BWKonfession_Religion_Konfession")]
        public string EN_BWKonfession_Religion_Konfession { get; set; }

        [XmlElement(ElementName="G_Deutsch")]
        public string G_Deutsch { get; set; }

        [XmlElement(ElementName="G_Mathematik")]
        public string G_Mathematik { get; set; }

        [XmlElement(ElementName="G_Fremdsprache_Franz")]
        public string G_Fremdsprache_Franz { get; set; }

        [XmlElement(ElementName="G_Mensch_Natur_Kultur")]
        public string G_Mensch_Natur_Kultur { get; set; }

        [XmlElement(ElementName="G_Kunst_Werken")]
        public string G_Kunst_Werken { get; set; }

        [XmlElement(ElementName="G_Musik")]
        public string G_Musik { get; set; }

        [XmlElement(ElementName="G_Bewegung_Spiel_Sport")]
        public string G_Bewegung_Spiel_Sport { get; set; }

        [XmlElement(ElementName="G_Schrift_Gestaltung")]
        public string G_Schrift_Gestaltung { get; set; }

        [XmlElement(ElementName="T_Schrift_Gestaltung_Text")]
        public string T_Schrift_Gestaltung_Text { get; set; }

        [XmlElement(ElementName="T_Allgemeine_Beurteilung")]
        public string T_Allgemeine_Beurteilung { get; set; }

        [XmlElement(ElementName="T_Hinweise")]
        public string T_Hinweise { get; set; }

        [XmlElement(ElementName="T_Bemerkungen")]
        public string T_Bemerkungen { get; set; }

        [XmlElement(ElementName="N_Gespraech")]
        public string N_Gespraech { get; set; }

        [XmlElement(ElementName="SZ_Seitenzahl")]
        public string SZ_Seitenzahl { get; set; }

        [XmlElement(ElementName="BS_Beschraenkung")]
        public string BS_Beschraenkung { get; set; }

        [XmlElement(ElementName="NAT_AnlageTyp")]
        public string NAT_AnlageTyp { get; set; }

        /// <summary>
        /// XmlSerializer finds this method by the ShouldSerialize prefix plus the exact property
        /// name and calls it before writing; false, here meaning the value is null, omits the
        /// FontSizeFactorAnlage element. Renaming the property without renaming the method breaks
        /// the pairing, and being virtual, a subclass can change the rule.
        /// </summary>
        public virtual bool ShouldSerializeFontSizeFactorAnlage() { return FontSizeFactorAnlage != null; }
        /// <summary>
        /// When reading, the element text must be a valid xs:int such as 12; text like 1.5 makes
        /// Deserialize throw an InvalidOperationException.
        /// </summary>
        [XmlElement(ElementName="FontSizeFactorAnlage")]
        public System.Nullable<int> FontSizeFactorAnlage { get; set; }

        [XmlElement(ElementName="BS_BeschraenkungAnlage")]
        public string BS_BeschraenkungAnlage { get; set; }

        /// <summary>
        /// From here each area has an ItemText element and a _KP element, and most also have a
        /// _Beilage element; the class does not link them, so keeping a pair consistent is up to
        /// whatever fills it.
        /// </summary>
        [XmlElement(ElementName="T_Deutsch_Sprechen_ZuhoerenItemText")]
        public string T_Deutsch_Sprechen_ZuhoerenItemText { get; set; }

        [XmlElement(ElementName="T_Deutsch_Sprechen_Zuhoeren_KP")]
        public string T_Deutsch_Sprechen_Zuhoeren_KP { get; set; }

        /// <summary>
        /// The element name spells schreiben in lowercase while the property uses Schreiben; only
        /// the attribute value reaches the XML, so the lowercase form must stay for existing
        /// documents to load.
        /// </summary>
        [XmlElement(ElementName="T_Deutsch_Texte_schreibenItemText")]
        public string T_Deutsch_Texte_SchreibenItemText { get; set; }

        [XmlElement(ElementName="T_Deutsch_Texte_schreiben_KP")]
        public string T_Deutsch_Texte_Schreiben_KP { get; set; }

        [XmlElement(ElementName="T_Deutsch_LesenItemText")]
        public string T_Deutsch_LesenItemText { get; set; }

        [XmlElement(ElementName="T_Deutsch_Lesen_KP")]
        public string T_Deutsch_Lesen_KP { get; set; }

        /// <summary>
        /// Same case mismatch as above: the XML uses untersuchen, the property Untersuchen.
        /// </summary>
        [XmlElement(ElementName="T_Deutsch_Sprache_untersuchenItemText")]
        public string T_Deutsch_Sprache_UntersuchenItemText { get; set; }

        [XmlElement(ElementName="T_Deutsch_Sprache_untersuchen_KP")]
        public string T_Deutsch_Sprache_Untersuchen_KP { get; set; }

        [XmlElement(ElementName="T_Deutsch_RechtschreibenItemText")]
        public string T_Deutsch_RechtschreibenItemText { get; set; }

        [XmlElement(ElementName="T_Deutsch_Rechtschreiben_KP")]
        public string T_Deutsch_Rechtschreiben_KP { get; set; }

        [XmlElement(ElementName="T_Deutsch_Beilage")]
        public string T_Deutsch_Beilage { get; set; }

        /// <summary>
        /// Same pattern as FontSizeFactorAnlage: null writes no FontSizeFactor element, and reading
        /// needs integer text.
        /// </summary>
        public virtual bool ShouldSerializeFontSizeFactor() { return FontSizeFactor != null; }
        [XmlElement(ElementName="FontSizeFactor")]
        public System.Nullable<int> FontSizeFactor { get; set; }

        [XmlElement(ElementName="T_Sozialverhalten_Beilage")]
        public string T_Sozialverhalten_Beilage { get; set; }

        [XmlElement(ElementName="T_Sozialverhalten_KP")]
        public string T_Sozialverhalten_KP { get; set; }

        [XmlElement(ElementName="T_SozialverhaltenItemText")]
        public string T_SozialverhaltenItemText { get; set; }

        [XmlElement(ElementName="T_ArbeitenLernen_Zusammenarbeit_KP")]
        public string T_ArbeitenLernen_Zusammenarbeit_KP { get; set; }

        [XmlElement(ElementName="T_ArbeitenLernen_ZusammenarbeitItemText")]
        public string T_ArbeitenLernen_ZusammenarbeitItemText { get; set; }

        [XmlElement(ElementName="T_ArbeitenLernen_Eigenstaendig_KP")]
        public string T_ArbeitenLernen_Eigenstaendig_KP { get; set; }

        [XmlElement(ElementName="T_ArbeitenLernen_EigenstaendigItemText")]
        public string T_ArbeitenLernen_EigenstaendigItemText { get; set; }

        [XmlElement(ElementName="T_ArbeitenLernen_Sorgfalt_KP")]
        public string T_ArbeitenLernen_Sorgfalt_KP { get; set; }

        [XmlElement(ElementName="T_ArbeitenLernen_SorgfaltItemText")]
        public string T_ArbeitenLernen_SorgfaltItemText { get; set; }

        [XmlElement(ElementName="T_ArbeitenLernen_Beilage")]
        public string T_ArbeitenLernen_Beilage { get; set; }

        [XmlElement(ElementName="T_Mathe_Zahlen_KP")]
        public string T_Mathe_Zahlen_KP { get; set; }

        [XmlElement(ElementName="T_Mathe_ZahlenItemText")]
        public string T_Mathe_ZahlenItemText { get; set; }

        [XmlElement(ElementName="T_Mathe_Groessen_KP")]
        public string T_Mathe_Groessen_KP { get; set; }

        [XmlElement(ElementName="T_Mathe_GroessenItemText")]
        public string T_Mathe_GroessenItemText { get; set; }

        [XmlElement(ElementName="T_Mathe_Raum_KP")]
        public string T_Mathe_Raum_KP { get; set; }

        [XmlElement(ElementName="T_Mathe_RaumItemText")]
        public string T_Mathe_RaumItemText { get; set; }

        [XmlElement(ElementName="T_Mathe_Daten_KP")]
        public string T_Mathe_Daten_KP { get; set; }

        [XmlElement(ElementName="T_Mathe_DatenItemText")]
        public string T_Mathe_DatenItemText { get; set; }

        [XmlElement(ElementName="T_Fremdsprache_KP")]
        public string T_Fremdsprache_KP { get; set; }

        [XmlElement(ElementName="T_FremdspracheItemText")]
        public string T_FremdspracheItemText { get; set; }

        [XmlElement(ElementName="T_Sachunterricht_KP")]
        public string T_Sachunterricht_KP { get; set; }

        [XmlElement(ElementName="T_SachunterrichtItemText")]
        public string T_SachunterrichtItemText { get; set; }

        [XmlElement(ElementName="T_Musik_KP")]
        public string T_Musik_KP { get; set; }

        [XmlElement(ElementName="T_MusikItemText")]
        public string T_MusikItemText { get; set; }

        [XmlElement(ElementName="T_Kunst_KP")]
        public string T_Kunst_KP { get; set; }

        [XmlElement(ElementName="T_KunstItemText")]
        public string T_KunstItemText { get; set; }

        [XmlElement(ElementName="T_Sport_KP")]
        public string T_Sport_KP { get; set; }

        [XmlElement(ElementName="T_SportItemText")]
        public string T_SportItemText { get; set; }

        [XmlElement(ElementName="T_Religion_KP")]
        public string T_Religion_KP { get; set; }

        [XmlElement(ElementName="T_ReligionItemText")]
        public string T_ReligionItemText { get; set; }

        [XmlElement(ElementName="T_Mathe_Beilage")]
        public string T_Mathe_Beilage { get; set; }

        [XmlElement(ElementName="T_Fremdsprache_Beilage")]
        public string T_Fremdsprache_Beilage { get; set; }

        [XmlElement(ElementName="T_Sachunterricht_Beilage")]
        public string T_Sachunterricht_Beilage { get; set; }

        [XmlElement(ElementName="T_Musik_Beilage")]
        public string T_Musik_Beilage { get; set; }

        [XmlElement(ElementName="T_Kunst_Beilage")]
        public string T_Kunst_Beilage { get; set; }

        [XmlElement(ElementName="T_Sport_Beilage")]
        public string T_Sport_Beilage { get; set; }

        [XmlElement(ElementName="T_Religion_Beilage")]
        public string T_Religion_Beilage { get; set; }

        /// <summary>
        /// Each of the eight ProtokollHidden flags pairs a Nullable&lt;bool&gt; with its own
        /// ShouldSerialize method, so null means no element and only an explicit true or false is
        /// written. Reading accepts xs:boolean text only, true, false, 1 or 0, so True with a
        /// capital letter makes Deserialize throw.
        /// </summary>
        public virtual bool ShouldSerializeReligion_Beilage_ProtokollHidden() { return Religion_Beilage_ProtokollHidden != null; }
        [XmlElement(ElementName="Religion_Beilage_ProtokollHidden")]
        public System.Nullable<bool> Religion_Beilage_ProtokollHidden { get; set; }

        public virtual bool ShouldSerializeSport_Beilage_ProtokollHidden() { return Sport_Beilage_ProtokollHidden != null; }
        [XmlElement(ElementName="Sport_Beilage_ProtokollHidden")]
        public System.Nullable<bool> Sport_Beilage_ProtokollHidden { get; set; }

        public virtual bool ShouldSerializeKunst_Beilage_ProtokollHidden() { return Kunst_Beilage_ProtokollHidden != null; }
        [XmlElement(ElementName="Kunst_Beilage_ProtokollHidden")]
        public System.Nullable<bool> Kunst_Beilage_ProtokollHidden { get; set; }

        public virtual bool ShouldSerializeMusik_Beilage_ProtokollHidden() { return Musik_Beilage_ProtokollHidden != null; }
        [XmlElement(ElementName="Musik_Beilage_ProtokollHidden")]
        public System.Nullable<bool> Musik_Beilage_ProtokollHidden { get; set; }

        public virtual bool ShouldSerializeSachunterricht_Beilage_ProtokollHidden() { return Sachunterricht_Beilage_ProtokollHidden != null; }
        [XmlElement(ElementName="Sachunterricht_Beilage_ProtokollHidden")]
        public System.Nullable<bool> Sachunterricht_Beilage_ProtokollHidden { get; set; }

        public virtual bool ShouldSerializeFremdsprache_Beilage_ProtokollHidden() { return Fremdsprache_Beilage_ProtokollHidden != null; }
        [XmlElement(ElementName="Fremdsprache_Beilage_ProtokollHidden")]
        public System.Nullable<bool> Fremdsprache_Beilage_ProtokollHidden { get; set; }

        public virtual bool ShouldSerializeMathe_Beilage_ProtokollHidden() { return Mathe_Beilage_ProtokollHidden != null; }
        [XmlElement(ElementName="Mathe_Beilage_ProtokollHidden")]
        public System.Nullable<bool> Mathe_Beilage_ProtokollHidden { get; set; }

        /// <summary>
        /// Last of the eight flag pairs; a new flag needs both the property and a matching
        /// ShouldSerialize method, or a null value is not kept out of the output the way these are.
        /// </summary>
        public virtual bool ShouldSerializeDeutsch_Beilage_ProtokollHidden() { return Deutsch_Beilage_ProtokollHidden != null; }
        [XmlElement(ElementName="Deutsch_Beilage_ProtokollHidden")]
        public System.Nullable<bool> Deutsch_Beilage_ProtokollHidden { get; set; }
    }

    /// <summary>
    /// The XML root must be named DocumentElement. HE_Zeugnis uses the same root name, so the root
    /// alone does not say which wrapper fits; the caller picks the type, and a serializer for the
    /// wrong one reads the document without error but leaves unmatched properties null.
    /// </summary>
    [XmlRoot(ElementName="DocumentElement")]
    public class BW_Zeugnis {

        /// <summary>
        /// Data stays null when the input has no Data element, so readers need to test it before
        /// use; when writing, a null Data yields an empty DocumentElement.
        /// </summary>
        [XmlElement(ElementName="Data")]
        public BW_ZeugnisData Data { get; set; }
    }
    #endregion
    #region Baden-Württemberg - DataSet-Export

    /// <summary>
    /// Reads a NewDataSet root; a document with any other root, including DocumentElement, makes
    /// Deserialize throw an InvalidOperationException.
    /// </summary>
    [XmlRoot(ElementName="NewDataSet")]
    public class BW_Zeugnissatz {

        [XmlElement(ElementName="Data")]
        public BW_ZeugnissatzData Data { get; set; }
    }

    /// <summary>
    /// Names its elements T_KP_ followed by the area, while BW_ZeugnisData uses the area followed
    /// by _KP, and the two classes share no element name. Either class therefore reads the other's
    /// Data element with every property left null.
    /// </summary>
    public class BW_ZeugnissatzData {

        [XmlElement(ElementName="T_KP_Deutsch_Sprechen_Zuhoeren")]
        public string T_KP_Deutsch_Sprechen_Zuhoeren { get; set; }

        /// <summary>
        /// The XML keeps lowercase schreiben while the property has Schreiben; the next member does
        /// the same with untersuchen.
        /// </summary>
        [XmlElement(ElementName="T_KP_Deutsch_Texte_schreiben")]
        public string T_KP_Deutsch_Texte_Schreiben { get; set; }

        [XmlElement(ElementName="T_KP_Deutsch_Sprache_untersuchen")]
        public string T_KP_Deutsch_Sprache_Untersuchen { get; set; }

        [XmlElement(ElementName="T_KP_Deutsch_Lesen")]
        public string T_KP_Deutsch_Lesen { get; set; }

        /// <summary>
        /// Kept as one string; any structure inside it is not parsed by this class.
        /// </summary>
        [XmlElement(ElementName="T_KPColumnDefinition")]
        public string T_KPColumnDefinition { get; set; }

        [XmlElement(ElementName="T_KP_Deutsch_Rechtschreiben")]
        public string T_KP_Deutsch_Rechtschreiben { get; set; }

        /// <summary>
        /// The only member here outside the T_KP_ naming scheme besides T_KPColumnDefinition; the
        /// BW_ZeugnisData class has no element of this name.
        /// </summary>
        [XmlElement(ElementName="EN_BWFremdsprache_Fremdsprachensprache")]
        public string EN_BWFremdsprache_Fremdsprachensprache { get; set; }

        [XmlElement(ElementName="T_KP_Sozialverhalten")]
        public string T_KP_Sozialverhalten { get; set; }

        [XmlElement(ElementName="T_KP_ArbeitenLernen_Zusammenarbeit")]
        public string T_KP_ArbeitenLernen_Zusammenarbeit { get; set; }

        [XmlElement(ElementName="T_KP_ArbeitenLernen_Eigenstaendig")]
        public string T_KP_ArbeitenLernen_Eigenstaendig { get; set; }

        [XmlElement(ElementName="T_KP_ArbeitenLernen_Sorgfalt")]
        public string T_KP_ArbeitenLernen_Sorgfalt { get; set; }

        [XmlElement(ElementName="T_KP_Mathe_Zahlen")]
        public string T_KP_Mathe_Zahlen { get; set; }

        [XmlElement(ElementName="T_KP_Mathe_Groessen")]
        public string T_KP_Mathe_Groessen { get; set; }

        [XmlElement(ElementName="T_KP_Mathe_Raum")]
        public string T_KP_Mathe_Raum { get; set; }

        [XmlElement(ElementName="T_KP_Mathe_Daten")]
        public string T_KP_Mathe_Daten { get; set; }

        [XmlElement(ElementName="T_KP_Fremdsprache")]
        public string T_KP_Fremdsprache { get; set; }

        [XmlElement(ElementName="T_KP_Sachunterricht")]
        public string T_KP_Sachunterricht { get; set; }

        [XmlElement(ElementName="T_KP_Musik")]
        public string T_KP_Musik { get; set; }

        [XmlElement(ElementName="T_KP_Kunst")]
        public string T_KP_Kunst { get; set; }

        [XmlElement(ElementName="T_KP_Sport")]
        public string T_KP_Sport { get; set; }

        /// <summary>
        /// Last mapped element; a T_KP_ element added to the XML later is skipped on reading until
        /// a property with that ElementName is added.
        /// </summary>
        [XmlElement(ElementName="T_KP_Religion")]
        public string T_KP_Religion { get; set; }

    }
    #endregion
    #region Hessen 2-4 HE

    /// <summary>
    /// Same DocumentElement and Data shape as BW_Zeugnis, but Data is typed HE_2Bis4HEZeugnis2Bis4,
    /// so the children of Data are mapped by that type's members rather than by BW_ZeugnisData.
    /// </summary>
    [XmlRoot(ElementName="DocumentElement")]
    public class HE_Zeugnis {

        /// <summary>
        /// As with BW_Zeugnis, a missing Data element leaves this property null.
        /// </summary>
        [XmlElement(ElementName="Data")]
        public HE_2Bis4HEZeugnis2Bis4 Data { get; set; }
    }
    #endregion

}
